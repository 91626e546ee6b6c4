/*
 * Pairs a StreamIMU.ModelType with a Port under the IMU message type; the two can be given
 * directly or decoded from JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct IMUMessage : IMessage
    {
        public MessageType Type => MessageType.IMU;
        public StreamIMU.ModelType Model { get; set; }
        public Port Port { get; set; }

        /// <summary>
        /// Both fields are copied from the decoded value.
        /// </summary>
        public IMUMessage(byte[] message)
        {
            // The serializer fills the struct through its implicit default constructor, so this
            // byte[] constructor is not called recursively.
            var temp = JsonSerializer.Deserialize<IMUMessage>
                (MessageQueue.TextEncoding.GetString(message));

            Model = temp.Model;
            Port = temp.Port;
        }

        public IMUMessage(StreamIMU.ModelType model, Port port)
        {
            Model = model;
            Port = port;
        }
    }
}
