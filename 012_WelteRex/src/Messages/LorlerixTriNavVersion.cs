/*
 * Decodes a version NBF message into a Version value, where 0 is V3 and 1 is V4, followed by the
 * navPoint number.
 */
using System;

namespace WelteRex.Messages
{
    public class LorlerixTriNavVersion
    {
        public readonly Version version;
        public readonly UInt32 navPoint;
        public LorlerixTriNavVersion(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.LorlerixTriNavVersion) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }
            this.version = message.getEnum<Version>();
            this.navPoint = message.getULong();
        }

        public enum Version
        {
            V3 = 0,
            V4 = 1
        }
    }
}
