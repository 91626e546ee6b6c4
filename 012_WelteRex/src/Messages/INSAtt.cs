/*
 * Decodes an attitude message into roll, pitch, heading and an INS status.
 */
using System;

namespace WelteRex.Messages
{
    public class INSAtt
    {
        public readonly double roll;
        public readonly double pitch;
        public readonly double heading;
        public readonly Models.INSStatus status;

        public INSAtt(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.INSAtt)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            // The first 12 bytes are passed over so that roll starts at the right place; changing
            // this width shifts every field after it.
            message.skip(12);
            roll = message.getDouble();
            pitch = message.getDouble();
            heading = message.getDouble();
            status = message.getEnum<Models.INSStatus>();
        }
       
    }
}
