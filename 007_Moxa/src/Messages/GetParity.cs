/*
 * Reads a serial port's parity by walking to the port view and keeping only the Parity field of
 * the parsed configuration.
 */
using System;
using Models;

namespace Moxa.Messages
{

    public class GetParity : MoxaMessageBase
    {
        public Parity Parity { get; private set; }

        public GetParity(int port)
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
            // The parity text on the screen must name a Parity member, matched without regard to
            // case; a parse exception leaves this method instead of becoming a failed response.
            Parity = MoxaParser.ParseSerialPortConfiguration(response.ToArray()).Parity;
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
