/*
 * Sets the PPS output: a control setting, a polarity and an integer PulseWidth, built from the
 * three values or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct PPSMessage : IMessage
    {
        public MessageType Type => MessageType.PPS;
        public PPSControl Control { get; set; }
        public PPSPolarity PpsPolarity { get; set; }
        public int PulseWidth { get; set; }

        public PPSMessage(byte[] message)
        {
            // All three fields come from the decoded copy; any missing field keeps its default,
            // such as 0 for PulseWidth.
            var pps = JsonSerializer.Deserialize<PPSMessage>(MessageQueue.TextEncoding.GetString(message));
            Control = pps.Control;
            PpsPolarity = pps.PpsPolarity;
            PulseWidth = pps.PulseWidth;
        }

        public PPSMessage(PPSControl control, PPSPolarity polarity, int pulseWidth)
        {
            Control = control;
            PpsPolarity = polarity;
            PulseWidth = pulseWidth;
        }
    }
}
