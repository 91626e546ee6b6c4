/*
 * Wraps one flag that turns NTRIP corrections on or off, set directly or decoded from JSON.
 */
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct NtripCorrectionsMessage : IMessage
    {
        public MessageType Type => MessageType.NtripCorrections;
        public bool NtripEnabled { get; set; }

        public NtripCorrectionsMessage(byte[] message)
        {
            // Only NtripEnabled is copied; a payload without it decodes as false.
            var ntripCorrectionsMessage = JsonSerializer.Deserialize<NtripCorrectionsMessage>(MessageQueue.TextEncoding.GetString(message));
            NtripEnabled = ntripCorrectionsMessage.NtripEnabled;
        }

        public NtripCorrectionsMessage(bool enabled)
        {
            NtripEnabled = enabled;
        }
    }
}
