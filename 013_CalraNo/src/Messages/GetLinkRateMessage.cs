/*
 * Reads the link rate by turning a one-byte reply code into a rate value. The request has no
 * payload.
 */
using System;

namespace CalraNo.Messages
{
    public class GetLinkRateMessage : PCADLMessageBase
    {
        public GetLinkRateMessage() : base(Command.GetLinkRate, 1)
        {
        }

        public int Rate { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // The codes do not follow the numeric order of the rates. 0x02, 0x03 and 0x04 give
            // 4800, 9600 and 19200, while 0x05 and 0x06 give 8000 and 16000. Codes 0x00, 0x01 and
            // anything above 0x06 report failure and leave Rate unchanged.
            switch (response[0])
            {
                case 0x02:
                    {
                        Rate = 4800;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x03:
                    {
                        Rate = 9600;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x04:
                    {
                        Rate = 19200;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x05:
                    {
                        Rate = 8000;
                        return new IO.ManagerCommandResponse(true, "");

                    }
                case 0x06:
                    {
                        Rate = 16000;
                        return new IO.ManagerCommandResponse(true, "");

                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown data rate");
                    }
            }
        }
    }
}
