/*
 * Carries an integer Installed status under the GetMFInstallationStatus type. It is built from a
 * raw int, or from a JSON payload decoded with MessageQueue.TextEncoding.
 */
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct StatusMessage : IMessage
    {
        public MessageType Type => MessageType.GetMFInstallationStatus;

        public int Installed { get; set; }

        public StatusMessage(int status)
        {
            Installed = status;
        }

        public StatusMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<StatusMessage>(MessageQueue.TextEncoding.GetString(message));
            Installed = value.Installed;
        }
    }
}
