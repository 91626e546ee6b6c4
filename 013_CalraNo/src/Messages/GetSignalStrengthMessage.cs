/*
 * Sends the current-RSSI command, parses the reply into Strength, then reports success.
 */
using System;

namespace CalraNo.Messages
{
    public class GetSignalStrengthMessage : PCADLMessageBase
    {
        public int Strength { get; private set; }

        public GetSignalStrengthMessage() : base(Command.GetCurrentRSSI, 2, null) { }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Reads bytes 0 and 1 as a big-endian signed 16-bit value: 0xFF, 0xF6 gives 0xFFF6,
            // which the short cast makes -10.
            Strength = (short)(response[0] << 8 | response[1]);

            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
