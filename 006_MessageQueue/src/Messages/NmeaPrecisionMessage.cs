/*
 * Carries one integer Precision under the NmeaPrecision type, set directly or decoded from a JSON
 * payload.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct NmeaPrecisionMessage : IMessage
    {
        public MessageType Type => MessageType.NmeaPrecision;
        public int Precision { get; set; }

        public NmeaPrecisionMessage(byte[] message)
        {
            // The decoded copy is built through the default struct constructor, so a missing
            // Precision reads as 0.
            var precisionMessage = JsonSerializer.Deserialize<NmeaPrecisionMessage>(MessageQueue.TextEncoding.GetString(message));
            Precision = precisionMessage.Precision;
        }

        public NmeaPrecisionMessage(int precision)
        {
            Precision = precision;
        }
    }
}
