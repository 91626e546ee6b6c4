/*
 * Decodes an elevation cutoff message into a constellation code and a cutoff angle, read in that
 * order after the message ID is checked.
 */
using System;

namespace WelteRex.Messages
{
    public class ElevationCutoff
    {
        public readonly Constellation constellation;
        public readonly float angle;

        public ElevationCutoff(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.ElevationCutoff)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            constellation = message.getEnum<Constellation>();
            angle = message.getFloat();
        }

        /// <summary>
        /// The numbers are payload codes, not positions, so gaps such as 3 and 4 or 8 must stay and
        /// entries can't be renumbered.
        /// </summary>
        public enum Constellation
        {
           GPS = 0,
	        GLONASS = 1,
	        SBAS = 2,
	        Galileo = 5,
	        BeiDou = 6,
	        QZSS = 7,
	        NavIC = 9,
	        All = 32
        }
    }
}
