/*
 * Writes the receive frequency for one channel. The payload is the channel byte followed by the
 * frequency as four big-endian bytes, and the one-byte reply is a status code.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CalraNo.Messages
{
    public class SetRxFrequencyMessage : PCADLMessageBase
    {
        public SetRxFrequencyMessage(byte channel, int frequency) : base(Command.SetRxFrequencyByChannel, 1, GetPayload(channel, frequency))
        {

        }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Status 0x00 is success, 0x01 to 0x03 are the device's specific rejections, and any
            // other value is unknown.
            switch(response[0])
            {
                case 0x00:
                    {
                        return new IO.ManagerCommandResponse(true, "");
                    }
                case 0x01:
                    {
                        return new IO.ManagerCommandResponse(false, "Illegal channel number");
                    }
                case 0x02:
                    {
                        return  new IO.ManagerCommandResponse(false, "Frequency out of range");
                    }
                case 0x03:
                    {
                        return new IO.ManagerCommandResponse(false, "No Rx and no bandwidth value");
                    }
                default:
                    {
                        return new IO.ManagerCommandResponse(false, "Unknown Error occurred");
                    }
            }
        }

        private static List<byte> GetPayload(byte channel, int frequency)
        {
            List<byte> payload = new List<byte>();
            payload.Add(channel);
            // BitConverter uses host byte order, so on little-endian machines the bytes are
            // reversed to send the high byte first. Channel 3 with 450000000 gives the payload 03
            // 1A D2 74 80.
            var frequencyBytes = BitConverter.GetBytes(frequency);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(frequencyBytes);
            }

            payload.AddRange(frequencyBytes);

            return payload;
        }
    }
}
