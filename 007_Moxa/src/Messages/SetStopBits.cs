/*
 * Changes a port's stop bit count by opening the stop bits prompt with "4" from the port menu and
 * sending the key for one or two bits.
 */
using System;
using Models;
using System.Collections.Generic;
using IO;

namespace Moxa.Messages
{
    public class SetStopBits : MoxaMessageBase
    {
        public SetStopBits(int port, uint stopbits)
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "4", ExpectedPattern = ExpectedPatternTypes.StopBitsSettingsPattern},
                new MessageStruct() {Message = SelectStopbits(stopbits), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
            };

        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Verified reflects only the third step, as each SetVerified replaces the earlier
            // value; an empty final reply means sending failed.
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "The MOXA not operate correctly.");
            return new ManagerCommandResponse(true, "");
        }

        /// <summary>
        /// 1 maps to "0" and 2 to "2"; any other count gives an empty string, so the final step
        /// sends a bare carriage return.
        /// </summary>
        private string SelectStopbits(uint stopbits)
        {
            switch (stopbits)
            {
                case 1: return "0";
                case 2: return "2";
                default: return string.Empty;

            }
        }
    }
}
