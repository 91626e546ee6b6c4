/*
 * Requests I/O stream settings, either all streams (GetAll true) or the one on a given Port, and
 * decodes the same shape from JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class GetStreamMessage : IMessage
    {
        public MessageType Type => MessageType.GetIOStreams;
        public bool GetAll { get; set; }
        public Port Port { get; set; }

        public GetStreamMessage()
        {
            GetAll = true;
        }

        public GetStreamMessage(Port port)
        {
            GetAll = false;
            Port = port;
        }

        /// <summary>
        /// The serializer uses the parameterless constructor, so a payload missing GetAll is read
        /// as a request for all streams.
        /// </summary>
        public GetStreamMessage(byte[] message)
        {
            var streamMessage = JsonSerializer.Deserialize<GetStreamMessage>
                (MessageQueue.TextEncoding.GetString(message));

            GetAll = streamMessage.GetAll;
            Port = streamMessage.Port;
        }
    }
}
