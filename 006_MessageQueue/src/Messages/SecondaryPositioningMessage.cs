/*
 * Carries one Active flag under the SecondaryPositioning message type, set through the
 * constructor.
 */
using System;
namespace MessageQueue.Messages
{
    public struct SecondaryPositioningMessage : IMessage
    {
        public MessageType Type => MessageType.SecondaryPositioning;

        public bool Active { get; set; }


        public SecondaryPositioningMessage(bool active)
        {
            Active = active;
        }
    }
}
