/*
 * Decodes a time-base NBF message into its primary timing system, then steps over the following 12
 * bytes, which are not decoded.
 */
using System;

namespace WelteRex.Messages
{
    public class SetTimeBase
    {
        public TimingSystem PrimarySystem;
        public SetTimeBase(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.SetTimeBase) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }
            PrimarySystem = message.getEnum<TimingSystem>();
            message.skip(12);
        }

        public enum TimingSystem
        {
            GPS,
            GLONASS,
            GALILEO,
            BEIDOU,
            NAVIC,
            /// <summary>
            /// EXTERNAL is pinned to 98, so AUTO is 99 and NONE is 100.
            /// </summary>
            EXTERNAL = 98,
            AUTO,
            NONE
        }
    }
}
