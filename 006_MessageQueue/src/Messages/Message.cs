/*
 * A general message that carries its Type and Direction as data, with an untyped Data payload; the
 * single-argument constructor makes a GET request with no data.
 */
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct Message : IMessage
    {
        public MessageType Type { get; set; }
        public MessageDirection Direction { get; set; }
        /// <summary>
        /// Arrives as a JsonElement when the message is decoded.
        /// </summary>
        public object Data { get; set; }

        public Message(byte[] message)
        {
            // Unlike the fixed-type messages, Type here has a setter, so the decoded JSON decides
            // the message type.
            var msg = JsonSerializer.Deserialize<Message>(MessageQueue.TextEncoding.GetString(message));
            Type = msg.Type;
            Direction = msg.Direction;
            Data = msg.Data;
        }

        public Message(MessageType type)
        {
            Type = type;
            Direction = MessageDirection.GET;
            Data = null;
        }

        public Message(MessageDirection direction, MessageType type, object data = null)
        {
            Type = type;
            Direction = direction;
            Data = data;
        }

    }
}
