/*
 * Wraps one flag that turns RTK corrections on or off, set directly or decoded from JSON.
 */
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct RtkCorrectionsMessage : IMessage
    {
        public MessageType Type => MessageType.RtkCorrections;

        public bool RtkEnabled { get; set; }

        public RtkCorrectionsMessage(byte[] message)
        {
            // Only RtkEnabled is kept; a payload lacking it decodes as false.
            var rtkCorrectionsMessage = JsonSerializer.Deserialize<RtkCorrectionsMessage>(MessageQueue.TextEncoding.GetString(message));
            RtkEnabled = rtkCorrectionsMessage.RtkEnabled;
        }

        public RtkCorrectionsMessage(bool enabled)
        {
            RtkEnabled = enabled;
        }
    }
}
