/*
 * Reads the current signal strength as a signed 16-bit value sent as two reply bytes.
 */
using System;

namespace CalraNo
{
    public class GetSignalStrengthMessage : PCADLMessageBase
    {
        public GetSignalStrengthMessage() : base(Command.GetCurrentRSSI, 2)
        {
        }

        public int Strength { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // The bytes are joined high byte first and narrowed to short so the sign is kept:
            // 0xFF,0xB0 gives 0xFFB0, which becomes -80.
            Strength = (short)(response[0] << 8 | response[1] << 0);
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
