/*
 * Carries one integer Dqi value under the NmeaDqi type, set directly or decoded from a JSON
 * payload.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct NmeaDqiMessage : IMessage
    {
        public MessageType Type => MessageType.NmeaDqi;
        public int Dqi { get; set; }

        public NmeaDqiMessage(byte[] message)
        {
            // A payload without Dqi decodes as 0.
            var dqiMessage = JsonSerializer.Deserialize<NmeaDqiMessage>(MessageQueue.TextEncoding.GetString(message));
            Dqi = dqiMessage.Dqi;
        }

        public NmeaDqiMessage(int dqi)
        {
            Dqi = dqi;
        }
    }
}
