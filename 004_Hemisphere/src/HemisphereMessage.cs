/*
 * Decodes one frame's bytes as ASCII, trims the surrounding whitespace including the trailing line
 * ending, and splits the text on commas. When the second field names a MessageType, that becomes
 * Type and the first two fields are removed, so Body holds only the payload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Hemisphere
{
    public class HemisphereMessage
    {
        public enum MessageType
        {
            CS0, ACK, Unknown
        }
        public MessageType Type { get; private set; }
        public List<string> Body { get; private set; }

        public HemisphereMessage(ReadOnlySpan<byte> bytes)
        {
            var str = Encoding.ASCII.GetString(bytes);
            Body = new List<string>(str.Trim().Split(","));
            if (Body.Count >= 2 && Enum.TryParse(Body[1], out MessageType messageType))
            {
                Type = messageType;
                Body.RemoveRange(0, 2);
            }
            else
            {
                Type = MessageType.Unknown;
            }
        }

        public double GetDouble(int index)
        {
            if (double.TryParse(Body[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
            {
                return val;
            }
            // Thrown for unparsable text. An index outside Body throws from the list instead.
            throw new FormatException();
        }

        public int GetInt(int index)
        {
            // Unlike GetDouble, this parse uses the current culture.
            if (int.TryParse(Body[index], out var val))
            {
                return val;
            }
            throw new FormatException();
        }
    }
}
