/*
 * Decodes a status NBF message into an enabled flag and the sync state read after it. The flag is
 * true only when the first value is exactly 1.
 */
using System;

namespace WelteRex.Messages
{
    public class LorlerixStatus
    {
        public readonly Boolean enabled;
        public readonly Sync locked;
        public LorlerixStatus(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.LorlerixStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }
            this.enabled = message.getEnum() == 1;
            this.locked = message.getEnum<Sync>();
        }

        public enum Sync {
            NoSignal = 0,
            Searching = 1,
            Locked = 2
        }
    }
}
