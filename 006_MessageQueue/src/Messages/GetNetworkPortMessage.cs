/*
 * Asks for network port settings, either for all ports or for one Port; the GetAll flag records
 * which.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class GetNetworkPortMessage : IMessage
    {
        public MessageType Type => MessageType.GetNetworkPort;
        public bool GetAll { get; set; }
        public Port Port { get; set; }

        /// <summary>
        /// The serializer builds the temporary through the parameterless constructor, so a payload
        /// without a GetAll field decodes as GetAll true.
        /// </summary>
        public GetNetworkPortMessage(byte[] message) 
        {
            var temp = JsonSerializer.Deserialize<GetNetworkPortMessage>
                (MessageQueue.TextEncoding.GetString(message));
            GetAll = temp.GetAll;
            Port = temp.Port;
        }

        public GetNetworkPortMessage() => GetAll = true;

        public GetNetworkPortMessage(Port port)
        {
            GetAll = false;
            Port = port;
        }
    }
}
