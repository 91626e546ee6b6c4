/*
 * Wraps one flag that turns RAIM on or off, set directly or decoded from a JSON payload.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct RaimModeMessage : IMessage
    {
        public MessageType Type => MessageType.Raimmode;
        public bool IsEnabled { get; set; }


        public RaimModeMessage(byte[] message) 
        {
            // Only IsEnabled is copied; if the payload omits it, the result is false.
            var raimMessage = JsonSerializer.Deserialize<RaimModeMessage>(MessageQueue.TextEncoding.GetString(message));
            IsEnabled = raimMessage.IsEnabled;
        }

        public RaimModeMessage(bool state)
        {
            IsEnabled = state;
        }
    }
}
