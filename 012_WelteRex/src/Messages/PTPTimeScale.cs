/*
 * Decodes a PTP time scale message into one time scale value; a wrong message ID throws
 * ArgumentException before anything is read.
 */
using System;

namespace WelteRex.Messages
{
    public class PTPTimeScale
    {
        public readonly TimeScaleEnum PtpTimeScale;
        public PTPTimeScale(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.PTPTimeScale)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.messageID.ToString());
            }

            PtpTimeScale = message.getEnum<TimeScaleEnum>();
        }
    }
}
