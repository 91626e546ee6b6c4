/*
 * Decodes a tracking status message into a list of beams. A count comes first, then that many
 * fixed-layout beam records; each record's 16-bit status word is split into a tracking state and
 * five flags. Beams with an empty name are read in full but not kept.
 */
using System;
using System.Collections.Generic;
using Models;

namespace WelteRex.Messages
{
    public class LBandTrackStat
    {
        public List<Beam> beams;

        public LBandTrackStat(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.LBandTrackStat)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            uint count = message.getULong();
            beams = new List<Beam>();
            for (uint i = 0; i < count; ++i)
            {
                Beam beam = new Beam();
                beam.beamName = message.getString(8, true);
                beam.frequency = message.getULong();
                beam.baudRate = message.getUShort();
                beam.serviceID = message.getUShort();
                // Bits 0–1 give trackingState, bit 6 bitTimingLock, bit 7 phaseLock, bit 8
                // dcOffsetUnlock, bit 9 agcUnlock and bit 15 error; other bits are ignored.
                // Example: 0x00C2 gives state 2 with both locks set.
                ushort status = message.getUShort();
                beam.trackingState = status & 3;
                beam.bitTimingLock = (status & 64) == 64;
                beam.phaseLock = (status & 128) == 128;
                beam.dcOffsetUnlock = (status & 256) == 256;
                beam.agcUnlock = (status & 512) == 512;
                beam.error = (status & 32768) == 32768;
                // The 2 skipped bytes keep doppler aligned; removing the skip shifts every later
                // float and counter.
                message.skip(2);
                beam.doppler = message.getFloat();
                beam.signalStrength = message.getFloat();
                beam.standardDeviation = message.getFloat();
                beam.lockTime = message.getFloat();
                beam.uniqueWordBits = message.getULong();
                beam.badUniqueWordBits = message.getULong();
                beam.badUniqueWords = message.getULong();
                beam.viterbiSymbols = message.getULong();
                beam.correctedViterbiSymbols = message.getULong();
                beam.bitErrorRate = message.getFloat();

                // The whole record has already been read, so dropping an unnamed beam doesn't
                // disturb the next one; the list can end up shorter than count.
                if (beam.beamName.Length > 0)
                {
                    beams.Add(beam);
                }
            }
        }

        public struct Beam
        {
            public string beamName;
            public uint frequency;
            public ushort baudRate;
            public ushort serviceID;
            public int trackingState;
            public bool bitTimingLock;
            public bool phaseLock;
            public bool dcOffsetUnlock;
            public bool agcUnlock;
            public bool error;
            public float doppler;
            public float signalStrength;
            public float standardDeviation;
            public float lockTime;
            public uint uniqueWordBits;
            public uint badUniqueWordBits;
            public uint badUniqueWords;
            public uint viterbiSymbols;
            public uint correctedViterbiSymbols;
            public float bitErrorRate;
        }
    }
}
