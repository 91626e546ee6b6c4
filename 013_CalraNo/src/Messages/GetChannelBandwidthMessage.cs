/*
 * Queries the channel bandwidth and turns the one-byte reply code into a number.
 */
using System;

namespace CalraNo.Messages
{
    public class GetChannelBandwidthMessage : PCADLMessageBase
    {
        public GetChannelBandwidthMessage() : base(Command.GetChannelBandwidth, 1)
        {

        }

        public int Bandwidth { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Code 0x00 maps to 25000 and 0x01 maps to 12500. Any other code reports failure and
            // leaves Bandwidth at its earlier value, which is 0 for a fresh message.
            switch (response[0])
            {
                case 0x00:
                    {
                        Bandwidth = 25000;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x01:
                    {
                        Bandwidth = 12500;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unrecognised rate");
                    }
            }
        }
    }
}
