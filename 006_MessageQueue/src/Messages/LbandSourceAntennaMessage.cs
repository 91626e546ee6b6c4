/*
 * Carries only the LBandSourceAntenna type; the message has no payload fields.
 */
using System;

namespace MessageQueue.Messages
{
    public class LbandSourceAntennaMessage : IMessage
    {
        public MessageType Type => MessageType.LBandSourceAntenna;
    }
}
