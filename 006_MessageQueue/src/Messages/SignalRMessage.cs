/*
 * Base message whose type is set at construction and can be changed later. It carries a single
 * command string and a command list.
 */
using System;
using System.Collections.Generic;

namespace MessageQueue.Messages
{
    public class SignalRMessage : IMessage
    {
        public MessageType Type { get; set; }

        public string Command { get; set; }

        public List<string> Commands { get; set; }


        /// <summary>
        /// Command stays null until it is set, while Commands starts as an empty list that callers
        /// can add to at once.
        /// </summary>
        public SignalRMessage(MessageType type)
        {
            Type = type;
            Commands = new List<string>();
        }

        public MessageType GetType(byte[] message)
        {
            return Type;
        }

        public void SetMessage(MessageType type, byte[] message)
        {
            Type = type;

        }
    }
}
