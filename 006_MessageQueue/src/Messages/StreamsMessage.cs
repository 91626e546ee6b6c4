/*
 * Carries a stream setting for a port: the port plus an optional Data value. DataType is nullable
 * so a message can name a port with no data type. It is rebuilt from JSON or built directly, and
 * the typed constructor refuses two data kinds.
 */
using System;
using System.Text.Json;
using Models;
using static Models.Stream;

namespace MessageQueue.Messages
{
    public struct StreamsMessage : IMessage
    {

        public MessageType Type => MessageType.Streams;

        public Port PortName { get; set; }

        public Data? DataType { get; set; }

        public StreamsMessage(byte[] message)
        {
            var stream = JsonSerializer.Deserialize<StreamsMessage>(MessageQueue.TextEncoding.GetString(message));
            PortName = stream.PortName;
            DataType = stream.DataType;
        }

        public StreamsMessage(Port port, Data data)
        {
            // For example, new StreamsMessage(port, Data.IMU) throws ArgumentException before any
            // field is set. The byte-array constructor makes no such check, so decoded JSON may
            // carry NMEA_OUT or IMU.
            if (data == Data.NMEA_OUT || data == Data.IMU)
            {
                throw new ArgumentException("This message can not be used for NMEA or IMU configuration");
            }
            PortName = port;
            DataType = data;
        }

        /// <summary>
        /// DataType is left null, which a receiver can tell apart from every Data value.
        /// </summary>
        public StreamsMessage(Port port)
        {
            PortName = port;
            DataType = null;
        }
    }
}
