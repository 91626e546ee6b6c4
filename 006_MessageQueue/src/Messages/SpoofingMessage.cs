/*
 * Carries a spoofing flag under the SpoofingDetection type. The byte constructor JSON-decodes a
 * MessageQueue.TextEncoding payload and copies the flag, and the other constructor sets it
 * directly.
 */
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct SpoofingMessage : IMessage
    {
        public MessageType Type => MessageType.SpoofingDetection;

        public bool Spoofing { get; set; }

        public SpoofingMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<SpoofingMessage>(MessageQueue.TextEncoding.GetString(message));
            Spoofing = value.Spoofing;
        }

        public SpoofingMessage(bool spoofing)
        {
            Spoofing = spoofing;
        }
    }

}
