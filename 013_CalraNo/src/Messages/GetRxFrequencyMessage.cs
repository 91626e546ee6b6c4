/*
 * Reads a receive frequency, either for a given channel or for the one in use. The five-byte reply
 * holds a status byte followed by a 32-bit big-endian value.
 */
using System;

namespace CalraNo.Messages
{
    public class GetRxFrequencyMessage : PCADLMessageBase
    {
        /// <summary>
        /// The channel byte is the only payload. The parameterless constructor below sends the
        /// current-frequency command with no payload.
        /// </summary>
        public GetRxFrequencyMessage(byte channel) : base(Command.GetRxFrequencyByChannel, 5, new byte[] { channel })
        {
        }

        public GetRxFrequencyMessage() : base(Command.GetCurrentRxFrequency, 5)
        {
        }

        public int Frequency { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            switch(response[0])
            {
                case 0x00:
                    {
                        // Only a zero status fills Frequency; for example, bytes
                        // 0x1A,0xD2,0x74,0x80 give 450000000.
                        Frequency = response[1] << 24 | response[2] << 16 | response[3] << 8 | response[4] << 0;
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x02:
                    {
                        return new IO.ManagerCommandResponse(false, "Channel is not programmed");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown error occurred");
                    }
            }
        }
    }
}
