/*
 * Test subclass of SignalRMessage that sets Command to a preset string and adds int and string
 * sample properties.
 */
using System.Collections.Generic;

namespace MessageQueue.Messages
{
    public class SignalRTestMessage : SignalRMessage
    {
        public int IntProperty { get; set; }
        public string StringProperty { get; set; }

        public SignalRTestMessage(MessageType type, string message) : base(type)
        {
            
            Command = "PPPSOURCE ";
            // This replaces the list the base constructor already made with a fresh empty one.
            Commands = new List<string>();

        }
    }


}
