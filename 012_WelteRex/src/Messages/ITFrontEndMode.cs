/*
 * Decodes a front-end mode message into a frequency band and a front-end mode, read in that order.
 */
using System;

namespace WelteRex.Messages
{
    public class ITFrontEndMode
    {
        public readonly FrequencyBand frequency;
        public readonly FrontEndMode mode;

        public ITFrontEndMode(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.ITFrontEndMode)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            frequency = message.getEnum<FrequencyBand>();
            mode = message.getEnum<FrontEndMode>();
        }

        /// <summary>
        /// Codes start at 2 and put LBand at 4 before L5 at 5, so they don't line up with
        /// RFPathEnum, where L5 is 4.
        /// </summary>
        public enum FrequencyBand
        {
            L1 = 2,
            L2 = 3,
            LBand = 4,
            L5 = 5
        }

        public enum FrontEndMode
        {
            CIC3 = 0,
            HDR = 1
        }
    }
}
