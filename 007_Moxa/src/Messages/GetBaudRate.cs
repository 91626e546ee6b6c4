/*
 * Reads one serial port's baud rate by walking the console to that port's view screen and parsing
 * the configuration it prints.
 */
using IO;
using Models;
using System;
using System.Collections.Generic;

namespace Moxa.Messages
{
    public class GetBaudRate : MoxaMessageBase
    {

        public uint Bandwidth { get; private set; }
        public GetBaudRate(int port)
        {
            // For port 2 the steps send "3", "2" and "v", each followed by a carriage return; only
            // the screen after "v" reaches ParseResponse, and the others go to VerifyResponse.
            this.Messages = new List<MessageStruct>()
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
                // A parse error yields a failed response instead of an exception, and Bandwidth
                // keeps its earlier value.
                Bandwidth = MoxaParser.ParseSerialPortConfiguration(response.ToArray()).Baudrate;
                return new ManagerCommandResponse(true, "");
            }
            catch (Exception)
            {
                return new ManagerCommandResponse(false, "Can not parse port configuration data.");
            }
        }
    }

}
