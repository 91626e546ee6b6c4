/*
 * Decodes a PPP source message into one source ID.
 */
using System;

namespace WelteRex.Messages
{
    public class PPPSource
    {
        public SourceID source;

        public PPPSource(NBFMessage message)
        {
            message.restartRead();

            if (message.messageID != MessageID.PPPSource)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            source = message.getEnum<SourceID>();
        }

        /// <summary>
        /// Codes are not contiguous, and Auto uses 100, well apart from the rest, so new codes
        /// can't be found by counting on from the last member.
        /// </summary>
        public enum SourceID
        {
            None = 0,
            TerraStar = 1,
            Lorlerix = 2,
            Ultra = 5,
            Apex = 7,
            TerraStarL = 8,
            TerraStarC = 10,
            Auto = 100
        }
    }
}
