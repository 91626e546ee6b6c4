/*
 * Wraps one interference detection on/off State under the InterferenceDetection type, set directly
 * or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct InterferenceDetectionStatusMessage : IMessage
    {
        public MessageType Type => MessageType.InterferenceDetection;
        public bool State { get; set; }
        public InterferenceDetectionStatusMessage(byte[] message)
        {
            // Only State is taken from the decoded value; a payload lacking it yields false.
            State = JsonSerializer.Deserialize<InterferenceDetectionStatusMessage>
                (MessageQueue.TextEncoding.GetString(message)).State;
        }

        public InterferenceDetectionStatusMessage(bool state)
        {
            State = state;
        }
    }
}
