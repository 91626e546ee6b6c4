/*
 * Changes a port's data bit count by opening the data bits prompt from the port menu and sending
 * the key for 7 or 8 bits.
 */
using System;
using Models;
using System.Collections.Generic;
using IO;

namespace Moxa.Messages
{
    public class SetDataBits : MoxaMessageBase
    {
        public SetDataBits(int port, uint databits)
        {
            // The third step's "3" is the same text as the first, but it is sent from the port
            // menu and expected to bring the data bits prompt.
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.DataBitsSettingsPattern},
                new MessageStruct() {Message = SelectDatabits(databits), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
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
        /// Only 7 and 8 have keys, giving "2" and "3"; any other count yields an empty string, so
        /// the final step sends just a carriage return.
        /// </summary>
        private string SelectDatabits(uint stopbits)
        {
            switch (stopbits)
            {
                case 7: return "2";
                case 8: return "3";
                default: return string.Empty;

            }
        }
    }
}
