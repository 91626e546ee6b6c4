/*
 * Has the same shape as NmeaMessage, a Port, a list of sentence strings and an integer Rate, under
 * the OtherStream type, given directly or decoded from JSON.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct OtherStreamMessage : IMessage
    {

        public MessageType Type => MessageType.OtherStream;

        public Port Port { get; set; }
        public List<string> OtherSentences { get; set; }
        public int Rate { get; set; }

        public OtherStreamMessage(byte[] message) 
        {
            var otherMessage = JsonSerializer.Deserialize<OtherStreamMessage>(MessageQueue.TextEncoding.GetString(message));

            Port = otherMessage.Port;
            // The list comes from the decoded copy and is null when OtherSentences is absent from
            // the payload.
            OtherSentences = otherMessage.OtherSentences;
            Rate = otherMessage.Rate;
        }

        public OtherStreamMessage(Port port, List<string> sentances, int rate)
        {
            Port = port;
            OtherSentences = sentances;
            Rate = rate;
        }
    }
}
