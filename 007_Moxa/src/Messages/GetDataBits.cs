/*
 * Reads a serial port's data bit count with the same three-step walk to the port view, keeping
 * only Databits from the parsed configuration.
 */
using System;

namespace Moxa.Messages
{
    public class GetDataBits : MoxaMessageBase
    {
        public uint Databits { get; set; }

        public GetDataBits(int port)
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
            // Parsing is not wrapped in a try here, so a malformed screen throws out of
            // ParseResponse rather than giving a failed response.
            Databits = MoxaParser.ParseSerialPortConfiguration(response.ToArray()).Databits;
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
