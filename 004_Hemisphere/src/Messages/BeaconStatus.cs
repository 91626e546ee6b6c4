/*
 * Parses a CS0 message whose Body has exactly 14 fields into typed beacon status values. Each
 * field is read at a fixed position: two strings, one double, two single-letter modes and nine
 * integers. A wrong type, field count or unparsable field throws, so no partly filled object is
 * returned.
 */
using System;

namespace Hemisphere.Messages
{
    public class BeaconStatus
    {
        public string Firmware { get; private set; }
        public string Serial { get; private set; }
        public double Frequency { get; private set; }
        public enum Mode { Auto, Manual, Database};
        public Mode FrequencyMode { get; private set; }
        public int MSKBitRate { get; private set; }
        public Mode RTCMRateMode { get; private set; }
        public int SignalStrength { get; private set; }
        public int SignalToNoiseRatio { get; private set; }
        public int MessageThroughPut { get; private set; }
        public int WordErrorRate { get; private set; }
        public int StationID { get; private set; }
        public int Health { get; private set; }
        public int Period { get; private set; }

        public int AutomaticGainControlGain { get; private set; }

        public BeaconStatus(HemisphereMessage message)
        {
            if (message.Type != HemisphereMessage.MessageType.CS0)
            {
                throw new ArgumentException("Incorrect Type of Hemisphere Message", nameof(message));
            }

            // The count is checked before any indexing, so a short or long reply fails with
            // FormatException rather than an index error.
            if (message.Body.Count != 14)
            {
                throw new FormatException();
            }

            Firmware = message.Body[0];
            Serial = message.Body[1];
            // Parsed with the invariant culture, so the decimal separator is always a period.
            Frequency = message.GetDouble(2);
            FrequencyMode = GetMode(message, 3);
            MSKBitRate = message.GetInt(4);
            RTCMRateMode = GetMode(message, 5);
            SignalStrength = message.GetInt(6);
            SignalToNoiseRatio = message.GetInt(7);
            MessageThroughPut = message.GetInt(8);
            WordErrorRate = message.GetInt(9);
            StationID = message.GetInt(10);
            Health = message.GetInt(11);
            Period = message.GetInt(12);
            AutomaticGainControlGain = message.GetInt(13);
        }

        private static Mode GetMode(HemisphereMessage message, int index)
        {
            // Only the first character counts, so "Auto" and "A" both give Auto. An empty field
            // throws IndexOutOfRangeException.
            switch (message.Body[index][0])
            {
                case 'A':
                    return Mode.Auto;
                case 'M':
                    return Mode.Manual;
                case 'D':
                    return Mode.Database;
            }
            throw new FormatException();
        }
    }
}
