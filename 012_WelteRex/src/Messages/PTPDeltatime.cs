/*
 * Decodes a PTP delta-time message into one PTP state value; on a wrong ID the exception's
 * parameter name carries the received message ID as text.
 */
using System;

namespace WelteRex.Messages
{
    public class PTPDeltatime
    {
        public readonly PtpStateEnum PtpState;
        public PTPDeltatime(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.PTPDeltatime)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.messageID.ToString());
            }

            PtpState = message.getEnum<PtpStateEnum>();
        }
    }
}
