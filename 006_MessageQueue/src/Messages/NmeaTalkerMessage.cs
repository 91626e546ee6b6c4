/*
 * Carries one NmeaTalkerID under the NmeaTalker type, set directly or decoded from a JSON payload.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct NmeaTalkerMessage : IMessage
    {
        public MessageType Type => MessageType.NmeaTalker;
        public NmeaTalker.NmeaTalkerID Id { get; set; }

        public NmeaTalkerMessage(byte[] message)
        {
            // An Id missing from the payload decodes as the enum's zero value.
            var talkerMessage = JsonSerializer.Deserialize<NmeaTalkerMessage>(MessageQueue.TextEncoding.GetString(message));

            Id = talkerMessage.Id;
        }

        public NmeaTalkerMessage(NmeaTalker.NmeaTalkerID id)
        {
            Id = id;
        }
    }
}
