/*
 * Mutable message for correction settings whose Type the sender chooses through SetType, unlike
 * the fixed Type of the other messages. It holds L-band and SBAS settings and either a single
 * command or a list of commands.
 */
using System;
using MessageQueue;
using Models;
using RabbitMQ.Client;
using System.Collections.Generic;

namespace MessageQueue.Messages
{
    public class CorrectionsMessage : IMessage
    {
        public MessageType Type { get; set; }
        public LBandMode LBMode { get; set; }
        public bool SbasEnabled { get; set; }
        public LBandManBeam ManBeam { get; set; }
        public double UserBeam { get; set; }
        public string Command { get; set; }

        public List<string> Commands { get; set; }

        public CorrectionsMessage()
        {
            
        }

        /// <summary>
        /// Ignores its argument and returns the Type already set.
        /// </summary>
        public MessageType GetType(byte[] message) 
        {
            return Type;
        }

        /// <summary>
        /// Appends to Commands and creates the list on first use, so repeated calls accumulate
        /// rather than replace.
        /// </summary>
        public void SetCommands(List<string> commands)
        {
            if (Commands == null)
                Commands = new List<string>();
            foreach(var command in commands)
            {
                Commands.Add(command);
            }
        }

        public void SetType(MessageType type)
        {
            Type = type;
        }
    }
}
