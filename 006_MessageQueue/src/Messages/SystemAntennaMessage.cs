/*
 * Holds four antenna on/off flags (GNSS primary, GNSS secondary, L-band voltage and MF voltage)
 * plus a command string and a command list. A new instance starts with an empty command and an
 * empty list. SetMessage then overwrites the four flags from an ASCII JSON payload and leaves
 * Command and Commands as they were.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class SystemAntennaMessage : IMessage
    {
        public MessageType Type => MessageType.SystemAntenna;
        public bool GnssPrimary { get; set; }
        public bool GnssSecondary { get; set; }
        public bool LbandVoltage { get; set; }
        public bool MfVoltage { get; set; }

        public string Command { get; set; }

        public List<string> Commands { get; set; }


        public SystemAntennaMessage()
        {
            Command = string.Empty;
            Commands = new List<string>();
        }

        public void SetMessage(byte[] message)
        {
            // This decodes as ASCII rather than MessageQueue.TextEncoding, so any byte above 127
            // becomes '?' before the JSON is parsed.
            var value = JsonSerializer.Deserialize<SystemAntennaMessage>(Encoding.ASCII.GetString(message));
            GnssPrimary = value.GnssPrimary;
            GnssSecondary = value.GnssSecondary;
            LbandVoltage = value.LbandVoltage;
            MfVoltage = value.MfVoltage;
        }
    }
}
