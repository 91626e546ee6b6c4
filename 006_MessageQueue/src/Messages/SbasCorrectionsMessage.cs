/*
 * Carries SBAS corrections settings, an enabled flag and a mode, as a queue message. One
 * constructor rebuilds it from a JSON byte payload decoded with MessageQueue.TextEncoding and
 * copies both fields. The other sets them directly and defaults the mode to WAAS.
 */
using System;
using System.Text.Json;
using Models;

namespace MessageQueue.Messages
{
    public struct SbasCorrectionsMessage : IMessage
    {
        public MessageType Type => MessageType.SBASCorrections;

        public bool SbasEnabled { get; set; }

        public SBasMode Mode { get; set; }

        public SbasCorrectionsMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<SbasCorrectionsMessage>(MessageQueue.TextEncoding.GetString(message));
            SbasEnabled = value.SbasEnabled;
            Mode = value.Mode;
        }

        public SbasCorrectionsMessage(bool enabled, SBasMode mode = SBasMode.WAAS)
        {
            SbasEnabled = enabled;
            Mode = mode;
        }
    }
}
