/*
 * Carries one PPPMode under the PPPMode message type, set directly or decoded from a JSON payload.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct PPPModeMessage : IMessage
    {
        public MessageType Type => MessageType.PPPMode;
        public PPPMode Mode { get; set; }

        public PPPModeMessage(byte[] message)
        {
            // A Mode missing from the payload decodes as the enum's zero value.
            var msg = JsonSerializer.Deserialize<PPPModeMessage>(MessageQueue.TextEncoding.GetString(message));
            Mode = msg.Mode;
        }

        public PPPModeMessage(PPPMode mode)
        {
            Mode = mode;
        }

    }

}
