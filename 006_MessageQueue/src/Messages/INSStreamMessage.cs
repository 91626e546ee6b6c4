/*
 * Describes an INS stream setting: a Port, a list of message strings and an integer Rate, built
 * directly or decoded from JSON.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct INSStreamMessage : IMessage
    {
        public MessageType Type => MessageType.INSStream;
        public Port Port { get; set; }
        public List<string> Messages { get; set; }
        public int Rate { get; set; }

        public INSStreamMessage(byte[] message)
        {
            var insMessage = JsonSerializer.Deserialize<INSStreamMessage>(MessageQueue.TextEncoding.GetString(message));

            Port = insMessage.Port;
            Messages = insMessage.Messages;
            Rate = insMessage.Rate;
        }

        public INSStreamMessage(Port port, List<string> messages, int rate)
        {
            Port = port;
            // The caller's list is stored by reference, so later changes to it show up in this
            // message.
            Messages = messages;
            Rate = rate;
        }
    }
}
