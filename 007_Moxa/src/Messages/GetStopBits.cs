/*
 * Reads a serial port's stop bit count by walking to the port view and keeping only Stopbits from
 * the parsed configuration.
 */
using System;

namespace Moxa.Messages
{
    public class GetStopBits : MoxaMessageBase
    {
        public uint Stopbits { get; private set; }

        public GetStopBits(int port)
        {
            this.Messages = new System.Collections.Generic.List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "v", ExpectedPattern = ExpectedPatternTypes.PortPattern},
            };

        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // The value after the colon on the Stop bits line must be a whole number, so text such
            // as "1.5" throws out of this method.
            Stopbits = MoxaParser.ParseSerialPortConfiguration(response.ToArray()).Stopbits;
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
