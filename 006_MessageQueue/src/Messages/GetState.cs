/*
 * Tags a ModelId with the GetState type; no constructor decodes a payload.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct GetState : IMessage
    {
        public MessageType Type => MessageType.GetState;
        public ModelId Id { get; set; }

    
    }
        
}
