/*
 * Decodes an NMEA format message: which GGA field the format applies to, then the format text,
 * read in that order.
 */
using System;

namespace WelteRex.Messages
{
    public class NMEAFormat
    {
        public readonly Field field;
        public readonly string format;

        public NMEAFormat(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.NMEAFormat)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            field = message.getEnum<Field>();
            format = message.getString(8, true);
        }

        /// <summary>
        /// Codes 0 to 4 and 10 to 13 form two parallel sets, the second without an Age entry; the
        /// gap between them must be kept.
        /// </summary>
        public enum Field
        {
            GGALatitude = 0,
            GGALongitude = 1,
            GGAAltitude = 2,
            GGAUndulation = 3,
            GGAAge = 4,
            GGALongLatitude = 10,
            GGALongLongitude = 11,
            GGALongAltitude = 12,
            GGALongUndulation = 13
        }
    }
}
