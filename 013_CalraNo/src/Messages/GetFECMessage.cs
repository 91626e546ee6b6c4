/*
 * Reads the FEC setting from a one-byte reply.
 */
using System;

namespace CalraNo.Messages
{
    public class GetFECMessage : PCADLMessageBase
    {
        public GetFECMessage() : base(Command.GetFEC, 1)
        {

        }

        public bool Enabled { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Only 0x00 means disabled; any non-zero byte counts as enabled.
            Enabled = response[0] == 0x00 ? false : true;
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
