/*
 * Pairs a TRANSLATION_TYPE with an INSOffset under the INSOffset message type, built from both
 * values or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct INSOffsetMessage : IMessage
    {
        public MessageType Type => MessageType.INSOffset;
        public TRANSLATION_TYPE Translation { get; set; }
        public INSOffset Offset { get; set; }

        public INSOffsetMessage(byte[] message)
        {
            // Deserialization uses the default struct constructor; fields missing from the JSON
            // keep their default values, and the read-only Type is not read.
            var offsetMessage = JsonSerializer.Deserialize<INSOffsetMessage>(MessageQueue.TextEncoding.GetString(message));

            Translation = offsetMessage.Translation;
            Offset = offsetMessage.Offset;
        }

        public INSOffsetMessage(TRANSLATION_TYPE translation, INSOffset offset)
        {
            Translation = translation;
            Offset = offset;
        }
    }
}
