/*
 * Wraps one display-ready flag under the GetDisplayReady type, set directly or decoded from a JSON
 * payload.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct GetDisplayReadyMessage : IMessage
    {
        public MessageType Type => MessageType.GetDisplayReady;
        public bool DisplayState { get; set; }

        public GetDisplayReadyMessage(byte[] message)
        {
            // Deserializing into the struct uses its implicit default constructor, so this
            // constructor is not re-entered.
            DisplayState = JsonSerializer.Deserialize<GetDisplayReadyMessage>
                (MessageQueue.TextEncoding.GetString(message)).DisplayState;
        }

        public GetDisplayReadyMessage(bool state)
        {
            DisplayState = state;
        }
    }
}
