/*
 * Builds the framed request for each command and holds the parsed reply. The constructor lays out
 * SOH, the command code, any control bytes and a checksum. It derives the reply identifier by
 * setting the top bit of the command code and records the full reply length. Subclasses only
 * supply these values and implement ParseResponse, which SetResponse calls.
 */
using System;
using System.Collections.Generic;

namespace CalraNo
{
    public abstract class PCADLMessageBase : IPCADLMessage
    {
        const byte SOH = 0x01;

        public byte[] Message { get; private set; }
        public byte ResponseIdentifier { get; private set; }
        public int NoOfResponseBytes { get; private set; }

        public void SetResponse(ReadOnlySpan<byte> response) => Response = ParseResponse(response);

        protected abstract IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response);

        public static byte GenerateChecksum(IEnumerable<byte> data)
        {
            // Starting at -1 and then taking the complement makes the result the negated sum, so
            // all the bytes plus the checksum total zero modulo 256. For 0x01,0x33 the checksum is
            // 0xCC.
            int total = -1;
            foreach (var b in data)
            {
                total += b;
            }

            return Convert.ToByte(~total & 0xFF);
        }

        /// <summary>
        /// Response stays a failure unless SetResponse runs, so a send that never gets a reply
        /// reads as unsuccessful.
        /// </summary>
        public IO.ManagerCommandResponse Response { get; private set; } = new IO.ManagerCommandResponse(false, "No response receieved");

        protected enum Command
        {
            SetBaud = 0x01,
            GetBaud = 0x02,
            SetChannel = 0x03,
            GetChannel = 0x04,
            GetLinkRate = 0x06,
            SetProtocol = 0x07,
            GetProtocol = 0x08,
            SetFEC = 0x09,
            GetFEC = 0x0A,
            GetFirmware = 0x33,
            GetModel = 0x34,
            GetChannelBandwidth = 0x36,
            GetCurrentRSSI = 0x46,
            Reset = 0x1D,
            Program = 0x1E,
            SetRxFrequencyByChannel = 0x39,
            GetRxFrequencyByChannel = 0x3A,
            GetCurrentRxFrequency = 0x3C,
        }

        protected PCADLMessageBase(Command command, int responsePayloadSize, IEnumerable<byte> controlValue = null)
        {
            List<byte> msg = new List<byte>();
            msg.Add(SOH);
            msg.Add((byte)command);

            if (controlValue != null)
            {
                msg.AddRange(controlValue);
            }

            msg.Add(GenerateChecksum(msg));

            Message = msg.ToArray();
            // For example, GetFirmware 0x33 gives the reply identifier 0xB3.
            ResponseIdentifier = (byte)((int)command | 0x80);
            // The three extra bytes are the leading SOH, the identifier and the checksum around
            // the payload, so six payload bytes give nine.
            NoOfResponseBytes = responsePayloadSize + 3;

        }
    }
}
