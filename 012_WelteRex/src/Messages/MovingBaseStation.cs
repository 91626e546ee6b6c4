/*
 * Decodes a moving base station message into one flag, which is true only when the read enum value
 * is exactly 1.
 */
using System;

namespace WelteRex.Messages
{
    public class MovingBaseStation
    {
        public readonly bool enabled;

        public MovingBaseStation(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.MovingBaseStation)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            enabled = message.getEnum() == 1;
        }
    }
}
