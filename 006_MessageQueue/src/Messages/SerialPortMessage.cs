/*
 * Carries a full serial-port configuration as a queue message: port, baud rate, data bits, parity,
 * stop bits and protocol. The byte-array constructor decodes the payload with
 * MessageQueue.TextEncoding, deserialises it as JSON into a temporary instance and copies each
 * property across. The other constructor sets them from its arguments.
 */
using System;
using System.Text.Json;
using Models;

namespace MessageQueue.Messages
{
    public struct SerialPortMessage : IMessage
    {
        public MessageType Type => MessageType.SerialPort;

        public Port PortName { get; set; }

        public Baudrate Baudrate { get; set; }

        public uint Databits { get; set; }

        public Parity Parity { get; set; }

        public uint Stopbits { get; set; }

        public Protocol Protocol { get; set; }

        public SerialPortMessage(byte[] message)
        {
            // A property missing from the JSON keeps its default in the temporary instance, zero
            // or the enum's zero member, and that default is what gets copied.
            var port = JsonSerializer.Deserialize<SerialPortMessage>(MessageQueue.TextEncoding.GetString(message));
            PortName = port.PortName;
            Baudrate = port.Baudrate;
            Databits = port.Databits;
            Parity = port.Parity;
            Stopbits = port.Stopbits;
            Protocol = port.Protocol;
        }

        public SerialPortMessage(Port port, Baudrate baudrate, uint databits, Parity parity, uint stopbits, Protocol protocol)
        {
            PortName = port;
            Baudrate = baudrate;
            Databits = databits;
            Parity = parity;
            Stopbits = stopbits;
            Protocol = protocol;
        }
    }
}
