/*
 * Reads the firmware version from a six-byte reply that holds three big-endian 16-bit numbers.
 */
using System;

namespace CalraNo.Messages
{
    public class GetFirmwareMessage : PCADLMessageBase
    {
        public GetFirmwareMessage() : base(Command.GetFirmware, 6)
        {

        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Each pair is joined high byte first, so 0x00,0x02,0x00,0x0A,0x01,0x00 gives Major 2,
            // Minor 10, Build 256.
            Major = response[0] << 8 | response[1] << 0;
            Minor = response[2] << 8 | response[3] << 0;
            Build = response[4] << 8 | response[5] << 0;

            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
