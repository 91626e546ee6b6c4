using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    /// <summary>
    /// Carries only a Type, so a payload can be read for its kind before choosing a specific
    /// message type.
    /// </summary>
    public struct Message : IMessage
    {
        public MessageType Type { get; set; }

        /// <summary>
        /// Type here is settable, so it is read from the JSON rather than fixed.
        /// </summary>
        public Message(byte[] message)
        {
            var msg = JsonSerializer.Deserialize<Message>(MessageQueue.TextEncoding.GetString(message));
            Type = msg.Type;
        }

        public Message(MessageType type)
        {
            Type = type;
        }

    }
}
