/*
 * Decodes a heave-window NBF message into FilterLength, the single signed value at the start of
 * its body.
 */
using System;

namespace WelteRex.Messages
{
    public class SetHeaveWindow
    {
        public int FilterLength { get; set; }
        public SetHeaveWindow(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.SetHeaveWindow) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            FilterLength = message.getLong();
        }
    }
}
