/*
 * Rebuilds an ACK message's payload text by rejoining its Body fields with commas. Any other
 * message type throws ArgumentException.
 */
using System;

namespace Hemisphere.Messages
{
    public class Acknowledge
    {
        public string Original { get; private set; }

        public Acknowledge(HemisphereMessage message)
        {
            if (message.Type != HemisphereMessage.MessageType.ACK)
            {
                throw new ArgumentException("Incorrect Type of Hemisphere Message", nameof(message));
            }

            Original = string.Join(',', message.Body);
        }
    }
}
