/*
 * Switches a port's interface between RS232 and RS485 by opening the interface prompt with "8"
 * from the port menu and sending the matching key.
 */
using System;
using Models;
using System.Collections.Generic;
using IO;

namespace Moxa.Messages
{
    public class SetProtocol : MoxaMessageBase
    {
        public SetProtocol(int port, Protocol protocol)
        {
            // The port menu is expected back after the choice, the same pattern the second step
            // waited for.
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "8", ExpectedPattern = ExpectedPatternTypes.ProtocolSettingsPattern},
                new MessageStruct() {Message = SelectProtocol(protocol), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
            };

        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "The MOXA not operate correctly.");
            return new ManagerCommandResponse(true, "");
        }

        /// <summary>
        /// RS232 maps to "0" and RS485 to "1"; any other Protocol member gives an empty string, so
        /// only a carriage return goes out.
        /// </summary>
        private string SelectProtocol(Protocol protocol)
        {
            switch (protocol)
            {
                case Protocol.RS232: return "0";
                case Protocol.RS485: return "1";
                default: return string.Empty;

            }
        }
    }
}
