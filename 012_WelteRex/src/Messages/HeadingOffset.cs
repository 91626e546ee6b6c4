/*
 * Decodes a heading offset message into a heading and a pitch float, read in that order after the
 * message ID is checked.
 */
using System;

namespace WelteRex.Messages
{
    public class HeadingOffset
    {
        public readonly float heading;
        public readonly float pitch;

        public HeadingOffset(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.HeadingOffset)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            heading = message.getFloat();
            pitch = message.getFloat();
        }
    }
}
