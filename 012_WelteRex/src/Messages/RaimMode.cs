/*
 * Decodes an integrity monitoring mode message into one mode value; the ID checked is
 * MessageID.RAIMMODE.
 */
using System;

namespace WelteRex.Messages
{
    public class RaimMode
    {
        /// <summary>
        /// Receiver Autonomous Integrity Monitoring mode
        /// </summary>
        public readonly RAIMMODE Mode;

        public RaimMode(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.RAIMMODE)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            Mode = message.getEnum<RAIMMODE>();
        }

        /// <summary>
        /// DISABLE is 0, so an unset value reads as disabled; the other codes run from 1 to 6
        /// without gaps.
        /// </summary>
        public enum RAIMMODE
        {
            DISABLE = 0,
            USER = 1,
            DEFAULT = 2,
            APPROACH = 3,
            TERMINAL = 4,
            ENROUTE = 5,
            LORLERIX = 6
        }
    }
}
