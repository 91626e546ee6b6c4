/*
 * Carries a heading offset as a double under the HeadingOffset type.
 */
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct HeadingOffsetMessage : IMessage
    {
        public MessageType Type => MessageType.HeadingOffset;
        public double Offset { get; set; }

        public HeadingOffsetMessage(byte[] message)
        {
            // Reads the bytes as UTF-8 directly, not through MessageQueue.TextEncoding as most
            // messages here do.
            var offsetMessage = JsonSerializer.Deserialize<HeadingOffsetMessage>
                (Encoding.UTF8.GetString(message));

            Offset = offsetMessage.Offset;
        }

        public HeadingOffsetMessage(double offset)
        {
            Offset = offset;
        }
    }
}
