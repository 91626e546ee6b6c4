/*
 * Decodes a tracking-status NBF message: three dilution values, then a counted list of satellites,
 * each with its own counted list of signals. For each satellite it reads the constellation, a word
 * packing ID and frequency number, a word of flag bits, azimuth, elevation and then the signals,
 * so the loop order mirrors the body layout.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class LorlerixTrackStat
    {
        public readonly float pdop;
        public readonly float hdop;
        public readonly float vdop;
        public readonly List<Satellite> satellites;

        public LorlerixTrackStat(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.LorlerixTrackStat) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }

            this.pdop = message.getFloat();
            this.hdop = message.getFloat();
            this.vdop = message.getFloat();
            int numSats = (int)message.getULong();
            this.satellites = new List<Satellite>();
            for(int i = 0; i < numSats; ++i) {
                var sat = new Satellite();

                sat.constellation = message.getEnum<Constellation>();
                var idAndFreq = message.getULong();
                // The low 16 bits are the satellite ID and the high 16 bits the frequency number;
                // 0x00070012 gives svid 18 and frequencyNumber 7.
                sat.svid = (ushort)(idAndFreq & 0xFFFF);
                sat.frequencyNumber = (int)((idAndFreq >> 16) & 0xFFFF);

                var healthAndAvailable = message.getULong();
                // Only bits 0 and 1 are used: bit 0 sets health and bit 1 sets
                // hasElevationAzimuth. The azimuth and elevation floats are read either way, so
                // the reader stays aligned.
                sat.health = (healthAndAvailable & 0x1) == 0x1;
                sat.hasElevationAzimuth = (healthAndAvailable & 0x2) == 0x2;

                sat.azimuth = message.getFloat();
                sat.elevation = message.getFloat();

                var numSignals = (int)message.getULong();
                sat.signals = new List<Signal>();
                for(int j = 0; j < numSignals; ++j) {
                    var sig = new Signal();

                    sig.signalType = message.getLong();
                    sig.signalToNoise = message.getFloat();

                    sat.signals.Add(sig);
                }
                this.satellites.Add(sat);
            }
        }

        public enum Constellation {
            GPS,
            GLONASS,
            SBAS,
            GALILEO = 5,
            BEIDOU,
            QZSS
        }

        public struct Satellite {
            public Constellation constellation;
            public int svid;
            public int frequencyNumber;
            public bool health;
            public bool hasElevationAzimuth;
            public float azimuth;
            public float elevation;
            public List<Signal> signals;
        }

        public struct Signal {
            public int signalType;
            public float signalToNoise;
        }
    }
}
