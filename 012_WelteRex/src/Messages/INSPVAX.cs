/*
 * Decodes an INSPVAX NBF message into a read-only status, roll, pitch, heading and azimuth
 * standard deviation, and throws for any other message ID. Fields are read strictly in sequence,
 * with fixed skips between them, so moving one read shifts every value after it.
 */
using System;
using Models;


namespace WelteRex.Messages
{
    public class INSPVAX
    {
        public readonly double Roll;
        public readonly double Pitch;
        public readonly double Heading;
        public readonly float AzimuthSD;
        public readonly INSStatus Status;

        public INSPVAX(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.INSPVAX)
            {
                throw new ArgumentException(@"Incorrect MessageID of NBF Message", message.messageID.ToString());
            }

            // Status comes first, before any skip, and roll, pitch and heading follow as
            // consecutive doubles.
            Status = message.getEnum<INSStatus>();
            message.skip(56);
            Roll = message.getDouble();
            Pitch = message.getDouble();
            Heading = message.getDouble();
            message.skip(32);
            AzimuthSD = message.getFloat();
        }
    }
}
