/*
 * Changes a port's parity by opening the parity prompt with "5" from the port menu and sending the
 * key for the chosen Parity.
 */
using System;
using Models;
using System.Collections.Generic;
using IO;

namespace Moxa.Messages
{
    public class SetParity : MoxaMessageBase
    {
        public SetParity(int port, Parity parity)
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "5", ExpectedPattern = ExpectedPatternTypes.ParitySettingsPattern},
                new MessageStruct() {Message = SelectParity(parity), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
            };

        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Fails when the step before last was not verified or the final reply is empty, which
            // is also what follows an exception in the sender.
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "The MOXA not operate correctly.");
            return new ManagerCommandResponse(true, "");
        }

        /// <summary>
        /// NONE, EVEN and ODD map to "0", "1" and "2"; any other Parity member yields an empty
        /// string, so the final step sends only a carriage return.
        /// </summary>
        private string SelectParity(Parity parity)
        {
            switch (parity)
            {
                case Parity.NONE: return "0";
                case Parity.EVEN: return "1";
                case Parity.ODD: return "2";
                default: return string.Empty;

            }
        }
    }
}
