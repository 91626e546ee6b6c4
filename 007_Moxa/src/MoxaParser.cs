using System.Text;
using System.Text.RegularExpressions;
using Models;
using System;

namespace Moxa
{
    public class MoxaParser
    {
        /// <summary>
        /// The checks run in order and the first match wins. More specific menu headers come before
        /// the generic "Port \d", because a port menu header also contains "Port 1". "disconnect"
        /// is tested before the save texts, and both save texts map to 0x12.
        /// </summary>
        public static byte IdentifyPattern(byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            if (Regex.IsMatch(text, "username:"))
                return 0x01;
            if (Regex.IsMatch(text, "password:"))
                return 0x02;
            if (Regex.IsMatch(text, $@"<<\sMain\smenu\s>>"))
                return 0x03;
            if (Regex.IsMatch(text, $@"<<\sMain\smenu->Serial\ssettings\s>>"))
                return 0x04;
            if (Regex.IsMatch(text, $@"<<\sMain menu->Serial\ssettings->Port\s\d\s>>"))
                return 0x05;
            if (Regex.IsMatch(text, $@"Port\s\d"))
                return 0x06;
            if (Regex.IsMatch(text, $@"Baud\srate\s\("))
                return 0x07;
            if (Regex.IsMatch(text, $@"Data\sbits\s\("))
                return 0x08;
            if (Regex.IsMatch(text, $@"Stop\sbits\s\("))
                return 0x09;
            if (Regex.IsMatch(text, $@"Parity\s\("))
                return 0x10;
            if (Regex.IsMatch(text, $@"Interface\s\("))
                return 0x11;
            if (Regex.IsMatch(text, $@"disconnect"))
                return 0x13;
            if (Regex.IsMatch(text, $@"Save\schange"))
                return 0x12;
            if (Regex.IsMatch(text, $@"Ready\sto\srestart"))
                return 0x12;

            return 0x99;
        }

        public static bool IsKeysPattern(byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            return Regex.IsMatch(text, "Key\\sin\\syour\\sselection:") ||
                   Regex.IsMatch(text, "Press\\sany\\skey\\sto\\scontinue");
        }

        /// <summary>
        /// Reads a "v" port view into a SerialPort. Lines split on '\r' after NUL and '\n' become
        /// spaces. Example: "Baud rate: 9600" gives Baudrate 9600, and "Interface: RS-485" gives
        /// "RS485" for the enum. A line with a field name but no ':' or a bad value throws.
        /// </summary>
        public static SerialPort ParseSerialPortConfiguration(byte[] data)
        {
            var configuration = new SerialPort();
            foreach (var splitLine in Encoding.ASCII.GetString(data).Replace('\0', ' ').Replace('\n', ' ').Trim().Split('\r'))
            {
                // Only the first digit is used, so "Port 3" gives ICOM3.
                if (Regex.IsMatch(splitLine, "Port \\d"))
                {
                    configuration.Port = Enum.Parse<Models.Port>(
                        "ICOM" +
                        Regex.Match(splitLine, @"Port ([0-9])", RegexOptions.IgnoreCase).Groups[1].Value,
                        true);
                    continue;
                }

                var sline = splitLine.Split(':');
                if (Regex.IsMatch(sline[0], "Baud rate"))
                    configuration.Baudrate = uint.Parse(sline[1]);
                if (Regex.IsMatch(sline[0], "Data bits"))
                    configuration.Databits = uint.Parse(sline[1]);
                if (Regex.IsMatch(sline[0], "Stop bits"))
                    configuration.Stopbits = uint.Parse(sline[1]);
                if (Regex.IsMatch(sline[0], "Parity"))
                    configuration.Parity = Enum.Parse<Parity>(sline[1], true);
                if (Regex.IsMatch(sline[0], "Interface"))
                {
                    var protoString = sline[1].Replace("-", string.Empty).Trim();
                    configuration.Protocol = Enum.Parse<Protocol>(protoString, true);
                }

            }
            return configuration;
        }
    }
}
