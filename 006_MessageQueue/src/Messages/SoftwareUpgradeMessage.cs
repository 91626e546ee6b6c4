/*
 * Carries a software path under the Upgrade message type. It is built from a JSON payload decoded
 * with MessageQueue.TextEncoding, or directly with an empty path as the default.
 */
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct SoftwareUpgradeMessage : IMessage
    {
        public MessageType Type => MessageType.Upgrade;

        public string SoftwarePath { get; set; }

        public SoftwareUpgradeMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<SoftwareUpgradeMessage>(MessageQueue.TextEncoding.GetString(message));
            SoftwarePath = value.SoftwarePath;
        }

        public SoftwareUpgradeMessage(string path = "")
        {
            SoftwarePath = path;
        }
    }
}
