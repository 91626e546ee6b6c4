/*
 * Describes one interference filter: its FILTERID, frequency type, integer status, FILTERMODE, a
 * float filter frequency and a NOTCHWIDTH. The six values are either passed in one constructor
 * call or decoded from a JSON payload and copied field by field.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct InterferenceFilterMessage : IMessage
    {
        public MessageType Type => MessageType.InterferenceFilter;
        public FILTERID FilterId { get; set; }
        public InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public int Status { get; set; }
        public FILTERMODE FilterMode { get; set; }
        public float FilterFrequency { get; set; }
        public NOTCHWIDTH NotchWidth { get; set; }

        public InterferenceFilterMessage(byte[] message)
        {
            var interferenceMessage = JsonSerializer.Deserialize<InterferenceFilterMessage>
                (MessageQueue.TextEncoding.GetString(message));

            // Each field is copied from the decoded value; fields absent from the payload stay at
            // their defaults, such as 0 for Status.
            FilterId = interferenceMessage.FilterId;
            Frequency = interferenceMessage.Frequency;
            Status = interferenceMessage.Status;
            FilterMode = interferenceMessage.FilterMode;
            FilterFrequency = interferenceMessage.FilterFrequency;
            NotchWidth = interferenceMessage.NotchWidth;
        }

        /// <summary>
        /// The parameter type fills Frequency and the parameter frequency fills FilterFrequency;
        /// the names do not line up.
        /// </summary>
        public InterferenceFilterMessage(FILTERID id, InterferenceConfig.FrequencyTypes type,
            int status, FILTERMODE mode, float frequency, NOTCHWIDTH width)
        {
            FilterId = id;
            Frequency = type;
            Status = status;
            FilterMode = mode;
            FilterFrequency = frequency;
            NotchWidth = width;
        }
    }
}
