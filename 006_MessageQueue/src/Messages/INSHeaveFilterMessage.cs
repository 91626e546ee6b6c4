/*
 * Carries one integer heave filter value under the INSHeaveFilter type, given directly or decoded
 * from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct INSHeaveFilterMessage : IMessage
    {
        public MessageType Type => MessageType.INSHeaveFilter;
        public int HeaveFilter { get; set; }
        public INSHeaveFilterMessage(byte[] message)
        {
            // Malformed JSON throws from JsonSerializer; a payload without HeaveFilter leaves the
            // value at 0.
            var insHeaveFilter = JsonSerializer.Deserialize<INSHeaveFilterMessage>
                (MessageQueue.TextEncoding.GetString(message));

            HeaveFilter = insHeaveFilter.HeaveFilter;
        }

        public INSHeaveFilterMessage(int filter)
        {
            HeaveFilter = filter;
        }
    }
}
