/*
 * Sets the protocol by sending the PCADLProtocol value cast to one byte without any check. In the
 * reply, only status byte 0x00 means success and 0x01 is a rejection.
 */
using System;

namespace CalraNo.Messages
{
    public class SetProtocolMessage : PCADLMessageBase
    {
        public SetProtocolMessage(PCADLProtocol protocol) : base(Command.SetProtocol, 1, new byte[] { (byte)protocol })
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
                        return new IO.ManagerCommandResponse(false, "Illegal Protocol Select");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown error occurred");
                    }
            }
        }
    }
}
