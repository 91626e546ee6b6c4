/*
 * Carries one integer PTP time scale under the PtpTimescale type, given directly or decoded from
 * bytes.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct PTPTimeScaleMessage : IMessage
    {
        public MessageType Type => MessageType.PtpTimescale;

        public int TimeScale { get; set; }

        public PTPTimeScaleMessage(byte[] message)
        {
            // Uses MessageQueue.Decode like the other PTP messages; only TimeScale is kept.
            var msg = MessageQueue.Decode<PTPTimeScaleMessage>(message);
            TimeScale = msg.TimeScale;
        }

        public PTPTimeScaleMessage(int timescale)
        {
            TimeScale = timescale;
        }

    }
}
