using System;
using Models;
using WelteRexCommunications;


namespace WelteRex.Messages
{
    public class INSPVAX
    {
        public readonly double Roll;
        public readonly double Pitch;
        public readonly double Heading;
        public readonly float AzimuthSD;
        public readonly INSStatus Status;

        /// <summary>
        /// Rewinds before parsing and rejects any message whose ID is not 1465.
        /// </summary>
        public INSPVAX(NBFMessage message)
        {
            message.RestartRead();
            if ((uint)message.MessageID != 1465)
            {
                throw new ArgumentException(@"Incorrect MessageID of NBF Message", message.MessageID.ToString());
            }

            // Status is the first field of the body, so it is read before any skip.
            Status = message.GetEnum<INSStatus>();
            // Jumps 56 bytes past the fields between status and roll.
            message.Skip(56);
            Roll = message.GetDouble();
            Pitch = message.GetDouble();
            Heading = message.GetDouble();
            // Skips 32 bytes between heading and the azimuth standard deviation.
            message.Skip(32);
            AzimuthSD = message.GetFloat();
        }
    }
}
