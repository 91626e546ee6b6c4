/*
 * Decodes a decoder-status NBF message into a list of beams: a count, then that many records of
 * name, sync state, channel, comm port, decoder sync value and decoder channel. Each record is
 * read in full, but only records with a non-empty name become Beam entries, so Beams may be
 * shorter than the count.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class LorlerixDecoderStatus
    {
        public readonly List<Beam> Beams;
        public LorlerixDecoderStatus(NBFMessage message){
            message.restartRead();
            if(message.messageID != MessageID.LorlerixDecoderStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }
            // A count of zero reads nothing more and leaves Beams empty.
            var numBeams = message.getULong();
            Beams = new List<Beam>();

            for(uint i = 0; i < numBeams; ++i) {
                // All six values are read before the name is tested so that a dropped record still
                // moves the reader past its full length; testing earlier would misalign every
                // later beam.
                var name = message.getString(8, true);
                var state = message.getEnum<SyncState>();
                var channel = message.getULong();
                var port = message.getEnum<CommPort>();
                var decoderSync = message.getUShort();
                var decoderChan = message.getUShort();
                if(name.Length > 0) {
                    Beams.Add(new Beam {
                            syncState = state,
                            channel = channel,
                            comPort = port,
                             decoderSyncStatus = decoderSync,
                            decoderChannel = decoderChan,
                            beamName = name
                    });
                }
            }
        }

        public struct Beam
        {
            public String beamName;
            public SyncState syncState;
            public UInt32 channel;
            public CommPort comPort;
            public UInt16 decoderSyncStatus;
            public UInt16 decoderChannel;
        }

        public enum SyncState {
            NO_SIGNAL,
            SEARCH,
            LOCKED,
            WRONG_BEAM
        }

        public enum CommPort
        {
            NOPORT = 0x00,
            COM1 = 0x01,
            COM2 = 0x02,
            COM3 = 0x03,
            ACK = 0x04,
            UNKNOWN = 0x05,
            THISPORT = 0x06,
            USB1 = 0x0D,
            USB2 = 0x0E,
            USB3 = 0x0F,
            COM4 = 0x13,
            ICOM1 = 0x17,
            ICOM2 = 0x18,
            ICOM3 = 0x19,
            NCOM1 = 0x1A,
            NCOM2 = 0x1B,
            NCOM3 = 0x1C,
            ICOM4 = 0x1D,
            COM5 = 0x1F,
            COM6 = 0x20,
            ICOM5 = 0x2e,
            ICOM6 = 0x2f,
            ICOM7 = 0x30
        }
    }
}
