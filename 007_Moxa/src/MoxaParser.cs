/*
 * Turns console text into pattern codes and a serial port configuration: the two prompt checks
 * tell the manager when its buffer holds a prompt, and the configuration parser reads the port
 * view screen for the Get messages.
 */
using System.Text;
using System.Text.RegularExpressions;
using Models;
using System;

namespace Moxa
{
    public class MoxaParser
    {
        /// <summary>
        /// Checks run in a fixed order and the first match wins, so a text holding several prompts
        /// gets the earliest one listed.
        /// </summary>
        public static byte IdentifyPattern(byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            if (Regex.IsMatch(text, "username:"))
                return (byte)ExpectedPatternTypes.UserNamePattern;
            if (Regex.IsMatch(text, "password:"))
                return (byte)ExpectedPatternTypes.PasswordPattern;
            if (Regex.IsMatch(text, $@"<<\sMain\smenu\s>>"))
                return (byte)ExpectedPatternTypes.MainMenuPattern;
            if (Regex.IsMatch(text, $@"<<\sMain\smenu->Serial\ssettings\s>>"))
                return (byte)ExpectedPatternTypes.SerialSettingsPattern;
            // A header such as "<< Main menu->Serial settings->Port 1 >>" also holds "Port 1", so
            // this check must precede PortPattern; only one-digit port numbers fit.
            if (Regex.IsMatch(text, $@"<<\sMain menu->Serial\ssettings->Port\s\d\s>>"))
                return (byte)ExpectedPatternTypes.PortMenuPattern;
            if (Regex.IsMatch(text, $@"Port\s\d"))
                return (byte)ExpectedPatternTypes.PortPattern;
            if (Regex.IsMatch(text, $@"Baud\srate\s\("))
                return (byte)ExpectedPatternTypes.BaudrateSettingsPattern;
            if (Regex.IsMatch(text, $@"Data\sbits\s\("))
                return (byte)ExpectedPatternTypes.DataBitsSettingsPattern;
            if (Regex.IsMatch(text, $@"Stop\sbits\s\("))
                return (byte)ExpectedPatternTypes.StopBitsSettingsPattern;
            if (Regex.IsMatch(text, $@"Parity\s\("))
                return (byte)ExpectedPatternTypes.ParitySettingsPattern;
            if (Regex.IsMatch(text, $@"Interface\s\("))
                return (byte)ExpectedPatternTypes.ProtocolSettingsPattern;
            if (Regex.IsMatch(text, $@"disconnect"))
                return (byte)ExpectedPatternTypes.QuitPattern;
            if (Regex.IsMatch(text, $@"Save\schange"))
                return (byte)ExpectedPatternTypes.SavePattern;
            if (Regex.IsMatch(text, $@"Ready\sto\srestart"))
                return (byte)ExpectedPatternTypes.SavePattern;

            return (byte)ExpectedPatternTypes.UnexpectedPattern;
        }

        public static bool IsKeysPattern(byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            // Either a menu selection prompt or a press-any-key prompt is enough for the manager
            // to acknowledge its buffer.
            return Regex.IsMatch(text, "Key\\sin\\syour\\sselection:") ||
                   Regex.IsMatch(text, "Press\\sany\\skey\\sto\\scontinue");
        }

        public static SerialPort ParseSerialPortConfiguration(byte[] data)
        {
            var configuration = new SerialPort();
            // NULs and line feeds become spaces, so carriage returns alone split lines: "Port
            // 1\r\nBaud rate : 9600" yields "Port 1" and " Baud rate : 9600".
            foreach (var splitLine in Encoding.ASCII.GetString(data).Replace('\0', ' ').Replace('\n', ' ').Trim().Split('\r'))
            {
                if (Regex.IsMatch(splitLine, "Port \\d"))
                {
                    // "Port 1" becomes "ICOM1", parsed into Models.Port ignoring case; only the
                    // first digit after "Port " is taken.
                    configuration.Port = Enum.Parse<Models.Port>(
                        "ICOM" +
                        Regex.Match(splitLine, @"Port ([0-9])", RegexOptions.IgnoreCase).Groups[1].Value,
                        true);
                    continue;
                }

                // Only the text between the first and second colon is read; a labelled line
                // without a colon throws IndexOutOfRangeException.
                var fields = splitLine.Split(':');
                // uint.Parse accepts surrounding spaces, so " 9600" gives 9600; other text throws.
                if (Regex.IsMatch(fields[0], "Baud rate"))
                    configuration.Baudrate = uint.Parse(fields[1]);
                if (Regex.IsMatch(fields[0], "Data bits"))
                    configuration.Databits = uint.Parse(fields[1]);
                if (Regex.IsMatch(fields[0], "Stop bits"))
                    configuration.Stopbits = uint.Parse(fields[1]);
                if (Regex.IsMatch(fields[0], "Parity"))
                    configuration.Parity = Enum.Parse<Parity>(fields[1], true);
                if (Regex.IsMatch(fields[0], "Interface"))
                {
                    var protoString = fields[1].Replace("-", string.Empty).Trim();
                    configuration.Protocol = Enum.Parse<Protocol>(protoString, true);
                }

            }
            // Any field whose line was absent keeps the default of a new SerialPort.
            return configuration;
        }
    }
}
