/*
 * Decodes a detection-configuration NBF message into one flag, set for any non-zero first value
 * and clear only for zero.
 */
using System;

namespace WelteRex.Messages
{
    public class SKDetectConfig
    {
        public bool Configuration { get; set; }

        public SKDetectConfig(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.SKDetectStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            Configuration = message.getEnum<int>() != 0;
        }
    }
}
