/*
 * Sends a fixed three-byte sequence with no SOH or checksum framing and waits for no framed reply.
 * Its Response is always a success, so CommandMode confirms the switch with a firmware query.
 */
using System;

namespace CalraNo.Messages
{
    public class CommandModeMessage : IPCADLMessage
    {
        static readonly byte[] msg = new byte[] { 0x2B, 0x2B, 0x2B };

        public byte[] Message => msg;
        public byte ResponseIdentifier => 0x00;
        public int NoOfResponseBytes => 0x00;

        public void SetResponse(ReadOnlySpan<byte> response)
        {
        }

        public IO.ManagerCommandResponse Response => new IO.ManagerCommandResponse(true, "Always succeeds");
    }
}
