/*
 * Turns the FEC setting on or off, sending true as 0x01 and false as 0x00.
 */
using System;

namespace CalraNo.Messages
{
    public class SetFECMessage : PCADLMessageBase
    {
        public SetFECMessage(bool value) : base(Command.SetFEC, 1, new byte[] {(byte) (value ? 0x01 : 0x00) })
        {

        }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Only 0x00 succeeds. 0x01 means the device rejected the value, and any other byte is
            // an unknown error.
            switch (response[0])
            {
                case 0x00:
                    {
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x01:
                    {
                        return new IO.ManagerCommandResponse(false, "Illegal FEC");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown error occurred");
                    }
            }
        }
    }
}
