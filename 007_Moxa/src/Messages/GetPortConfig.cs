/*
 * Reads a port's whole serial configuration in one exchange, keeping the parsed SerialPort rather
 * than a single field; the steps are the same three the single-field readers use.
 */
using System;
using IO;
using Models;

namespace Moxa.Messages
{

    public class GetPortConfig : MoxaMessageBase
    {

        public SerialPort PortConfig { get; private set; }

        public GetPortConfig(int port)
        {
            // Sending "v" from the port menu is expected to return a screen containing "Port" and
            // a digit.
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

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            try
            {
                // When parsing throws, PortConfig keeps its earlier value and the response carries
                // the parse-failure text.
                PortConfig = MoxaParser.ParseSerialPortConfiguration(response.ToArray());
                return new ManagerCommandResponse(true, "");
            }
            catch (Exception)
            {
                return new ManagerCommandResponse(false, "Can not parse port configuration data.");
            }
        }
    }
}
