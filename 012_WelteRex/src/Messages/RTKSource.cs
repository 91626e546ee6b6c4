/*
 * Decodes an RTK source message into a correction type and an ID string, read in that order.
 */
using System;

namespace WelteRex.Messages
{
    public class RTKSource
    {
        public readonly Type type;
        public readonly string id;

        public RTKSource(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.RTKSource)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            type = message.getEnum<Type>();
            id = message.getString(4, true);
        }

        /// <summary>
        /// The codes skip 3 to 9 and 12; they are payload values and must stay as written.
        /// </summary>
        public enum Type
        {
            RTCM = 0,
            RTCA = 1,
            CMR = 2,
            AUTO = 10,
            NONE = 11,
            RTCMv3 = 13,
            WelteRexX = 14
        }
    }
}
