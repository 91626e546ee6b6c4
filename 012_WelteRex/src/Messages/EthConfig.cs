/*
 * Builds a read-only power mode from an EthConfig NBF message. It checks the message ID first,
 * then reads one field at a fixed position.
 */
using System;

namespace WelteRex.Messages
{
    public class EthConfig
    {
        public readonly PowerMode PowerStatus;
        public enum PowerMode
        {
            None = 0,
            Auto = 1,
            Powerdown = 2,
            Normal = 3
        }
        public EthConfig(NBFMessage message)
        {
            // Rewinds first, so the skip below counts from the start of the message.
            message.restartRead();
            if (message.messageID != MessageID.EthConfig)
            {
                throw new ArgumentException(@"Incorrect MessageID of NBF Message", "message");
            }
            message.skip(16);
            PowerStatus = message.getEnum<PowerMode>();
        }
    }
}
