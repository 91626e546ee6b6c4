/*
 * Wraps one upgrade-status flag under the UpgradeStatus message type, set directly or decoded from
 * JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct GetUpgradeStatusMessage : IMessage
    {
        public MessageType Type => MessageType.UpgradeStatus;
        public bool UpgradeStatus { get; set; }
        public GetUpgradeStatusMessage(byte[] message)
        {
            // Only the flag is taken from the decoded value; Type has no setter, so any Type in
            // the JSON is ignored.
            UpgradeStatus = JsonSerializer.Deserialize<GetUpgradeStatusMessage>
                (MessageQueue.TextEncoding.GetString(message)).UpgradeStatus;
        }

        public GetUpgradeStatusMessage(bool state)
        {
            UpgradeStatus = state;
        }
    }
}
