/*
 * Decodes a PTP profile message into one readonly profile value, read right after the message ID
 * check.
 */
using System;

namespace WelteRex.Messages
{
    public class PTPProfile
    {
        public readonly PtpProfileEnum Profile;
        public PTPProfile(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.PTPProfile)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.messageID.ToString());
            }

            Profile = message.getEnum<PtpProfileEnum>();
        }
    }
}
