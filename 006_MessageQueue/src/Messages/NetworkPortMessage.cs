/*
 * Configures a network Port with a protocol plus Socket and Endpoint strings, built from the four
 * values or decoded from JSON.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct NetworkPortMessage : IMessage
    {
        public MessageType Type => MessageType.NetworkPort;
        public Port Port { get; set; }
        public NetworkPort.NetworkProtocol Protocol { get; set; }
        public string Socket { get; set; }
        public string Endpoint { get; set; }

        public NetworkPortMessage(byte[] msg)
        {
            // All four fields are copied from the decoded value; Socket and Endpoint stay null
            // when the payload omits them.
            var networkMessage = JsonSerializer.Deserialize<NetworkPortMessage>(MessageQueue.TextEncoding.GetString(msg));
            Port = networkMessage.Port;
            Protocol = networkMessage.Protocol;
            Socket = networkMessage.Socket;
            Endpoint = networkMessage.Endpoint;
        }

        public NetworkPortMessage(Port port, NetworkPort.NetworkProtocol protocol, string socket, string endpoint)
        {
            Port = port;
            Protocol = protocol;
            Socket = socket;
            Endpoint = endpoint;
        }

    }
}
