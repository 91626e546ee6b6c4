/*
 * Selects a channel by sending its number as the only payload byte, then maps the one-byte status
 * reply. 0x00 succeeds, 0x01 and 0x02 are the device's channel errors, and any other value is
 * reported as unknown.
 */
using System;

namespace CalraNo.Messages
{
    public class SetChannelMessage : PCADLMessageBase
    {
        public SetChannelMessage(byte channel) : base(Command.SetChannel, 1, new byte[] { channel})
        {

        }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            switch (response[0])
            {
                case 0x00:
                    {
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x01:
                    {
                        return new IO.ManagerCommandResponse(false, "Invalid Channel Number");
                    }
                case 0x02:
                    {
                        return  new IO.ManagerCommandResponse(false, "Channel Not Programmed");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown Error Occured");
                    }
            }
        }
    }
}
