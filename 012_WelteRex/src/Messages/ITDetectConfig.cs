/*
 * Decodes an interference detection configuration message into one RF path value.
 */
using System;

namespace WelteRex.Messages
{
    public class ITDetectConfig
    {
        /// <summary>
        /// The property has a public setter, so the decoded path can be changed afterwards.
        /// </summary>
        public RFPathEnum RFPath {get; set;}

        public ITDetectConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.ITDetectConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            this.RFPath = message.getEnum<RFPathEnum>();
        }

        public enum RFPathEnum
        {
            NONE = 0,
            ALL = 1,
            L1 = 2,
            L2 = 3,
            L5 = 4
        }
    }
}
