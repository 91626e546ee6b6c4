/*
 * Carries a Trinav VersionType and a uint NavPoint under the Trinav message type. It is built
 * directly, or from a JSON payload decoded with MessageQueue.TextEncoding with both fields copied.
 */
using System.Text.Json;
using Models;


namespace MessageQueue.Messages
{
    public struct TrinavMessage : IMessage
    {
        public MessageType Type => MessageType.Trinav;

        public Models.Trinav.VersionType Version { get; set; }

        public uint NavPoint { get; set; }


        public TrinavMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<TrinavMessage>(MessageQueue.TextEncoding.GetString(message));
            Version = value.Version;
            NavPoint = value.NavPoint;
        }

        public TrinavMessage(Models.Trinav.VersionType version, uint navPoint)
        {
            Version = version;
            NavPoint = navPoint;
        }
    }
}
