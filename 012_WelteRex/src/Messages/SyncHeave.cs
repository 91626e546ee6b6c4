/*
 * Decodes a heave NBF message into Heave, the single double at the start of its body, after
 * checking the message ID.
 */
using System;

namespace WelteRex.Messages
{
    public class SyncHeave
    {
        public double Heave {get;set;}
        public SyncHeave(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.SYNCHEAVE) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            Heave = message.getDouble();
        }
    }
}
