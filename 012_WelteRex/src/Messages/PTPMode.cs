/*
 * Decodes a PTP mode message into one mode value; on a wrong ID the exception's parameter name
 * carries the received message ID as text.
 */
using System;

namespace WelteRex.Messages
{
    public class PTPMode
    {
        public readonly PtpModeEnum PtpMode;
        public PTPMode(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.PTPMode)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.messageID.ToString());
            }

            PtpMode = message.getEnum<PtpModeEnum>();
        }
    }
}
