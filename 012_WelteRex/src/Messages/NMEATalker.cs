/*
 * Decodes an NMEA talker message into a single talker ID, held in a property with a public setter
 * so it can be changed after decoding.
 */
using Models;
using System;

namespace WelteRex.Messages
{
    public class NMEATalker
    {
        public NmeaTalker.NmeaTalkerID Id { get; set;}

        public NMEATalker(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.NMEATalker)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            this.Id = message.getEnum<NmeaTalker.NmeaTalkerID>();
        }
    }
}
