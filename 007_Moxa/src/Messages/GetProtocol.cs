/*
 * Reads which interface a serial port uses, walking to the port view and keeping only the Protocol
 * of the parsed configuration.
 */
using Models;
using System;

namespace Moxa.Messages
{
    public class GetProtocol : MoxaMessageBase
    {

        /// <summary>
        /// Left at its default until a screen has been parsed.
        /// </summary>
        public Protocol Protocol { get; private set; }
        public GetProtocol(int port)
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
            // The parser strips hyphens from the Interface value, so "RS-485" becomes
            // Protocol.RS485; an unknown interface name throws out of this method.
            Protocol = MoxaParser.ParseSerialPortConfiguration(response.ToArray()).Protocol;
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
