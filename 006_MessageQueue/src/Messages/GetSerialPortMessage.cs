/*
 * Asks for serial port settings for every port or for one Port, with GetAll telling the two apart.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class GetSerialPortMessage : IMessage
    {
        public MessageType Type => MessageType.GetSerialPort;
        public bool GetAll { get; set; }
        public Port Port { get; set; }

        /// <summary>
        /// Decoding runs the parameterless constructor first, so GetAll defaults to true unless the
        /// JSON sets it, and Port stays default when absent.
        /// </summary>
        public GetSerialPortMessage(byte[] message) 
        {
            var temp = JsonSerializer.Deserialize<GetSerialPortMessage>
                (MessageQueue.TextEncoding.GetString(message));
            GetAll = temp.GetAll;
            Port = temp.Port;
        }

        public GetSerialPortMessage() => GetAll = true;

        public GetSerialPortMessage(Port port)
        {
            GetAll = false;
            Port = port;
        }
    }
}
