/*
 * Carries one integer PTP profile under the PtpProfile type, given directly or decoded from bytes.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct PTPProfileMessage : IMessage
    {
        public MessageType Type => MessageType.PtpProfile;

        public int Profile { get; set; }

        public PTPProfileMessage(byte[] message)
        {
            // Goes through the shared MessageQueue.Decode helper; only Profile is kept.
            var msg = MessageQueue.Decode<PTPProfileMessage>(message);
            Profile = msg.Profile;
        }

        public PTPProfileMessage(int profile)
        {
            Profile = profile;
        }
    }
}
