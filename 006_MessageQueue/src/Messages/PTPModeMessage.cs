/*
 * Carries one bool Mode under the PtpMode type.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct PTPModeMessage : IMessage
    {
        public MessageType Type => MessageType.PtpMode;

        public bool Mode { get; set; }

        public PTPModeMessage(byte[] message)
        {
            // Decoding is delegated to MessageQueue.Decode, unlike the direct JsonSerializer calls
            // in most other messages.
            var msg = MessageQueue.Decode<PTPModeMessage>(message);
            Mode = msg.Mode;
        }

        public PTPModeMessage(bool mode)
        {
            Mode = mode;
        }

    }
}
