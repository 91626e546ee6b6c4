/*
 * Decodes an extended attitude message; status comes first here, unlike INSAtt, followed by roll,
 * pitch, heading and an azimuth standard deviation.
 */
using System;

namespace WelteRex.Messages
{
    public class INSAttX
    {
        public readonly double Roll;
        public readonly double Pitch;
        public readonly double Heading;
        public readonly float AzimuthSD;
        public readonly Models.INSStatus Status;
       

        public INSAttX(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.INSAttX)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            Status = message.getEnum<Models.INSStatus>();
            // The skips of 4 and 8 bytes keep the reads aligned with the payload, so reordering or
            // removing any read moves every later field.
            message.skip(4);
            Roll = message.getDouble();
            Pitch = message.getDouble();
            Heading = message.getDouble();
            message.skip(8);
            AzimuthSD = message.getFloat();
        }

       
    }
}
