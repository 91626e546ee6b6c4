/*
 * Changes a port's baud rate by walking to the baud rate prompt and sending the key for the
 * requested speed, after which the port menu is expected back.
 */
using System;
using Models;
using System.Collections.Generic;
using IO;

namespace Moxa.Messages
{
    public class SetBaudRate : MoxaMessageBase
    {
        public SetBaudRate(int port, uint baudrate)
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct() {Message = "3", ExpectedPattern = ExpectedPatternTypes.SerialSettingsPattern},
                new MessageStruct() {Message = port.ToString(), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
                new MessageStruct() {Message = "2", ExpectedPattern = ExpectedPatternTypes.BaudrateSettingsPattern},
                new MessageStruct() {Message = SelectBaudrate(baudrate), ExpectedPattern = ExpectedPatternTypes.PortMenuPattern},
            };

        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Verified holds only the third step's outcome, because each SetVerified call
            // overwrites it; an empty final reply is what the sender passes after an exception.
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "The MOXA not operate correctly.");
            return new ManagerCommandResponse(true, "");
        }

        /// <summary>
        /// Maps each supported rate to its menu key, e.g. 9600 gives "c" so the last step sends
        /// "c\r"; any other rate gives an empty string and only a carriage return is sent.
        /// </summary>
        private string SelectBaudrate(uint baudrate)
        {
            switch (baudrate)
            {
                case 1200: return "7";
                case 2400: return "9";
                case 4800: return "a";
                case 9600: return "c";
                case 19200: return "d";
                case 38400: return "e";
                case 57600: return "f";
                case 115200: return "g";
                case 230400: return "h";
                case 460800: return "i";
                default: return string.Empty;

            }
        }
    }
}
