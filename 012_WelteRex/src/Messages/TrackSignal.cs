/*
 * Decodes a signal-tracking NBF message into a list of signal and enable/disable pairs, each
 * followed by 32 skipped bytes.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class TrackSignal
    {
        public List<SingleSignal> Signals {get;set;}
        public TrackSignal(NBFMessage message)
        {
            Signals = new List<SingleSignal>();
            message.restartRead();
            if(message.messageID != MessageID.TrackSignal) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.ToString());
            }
            // One pair is read before the remaining length is first checked. The 32-byte skip must
            // match the record layout or later pairs are read from the wrong place.
            do {
                var signal = message.getEnum<SINGLESIGNAL>();
                var track = message.getEnum<TRACK>();
                Signals.Add(new SingleSignal {
                    Signal = signal,
                    Status = track
                });
                message.skip(32);
            } while(message.RemainingBodyLength > 0);

        }

        public struct SingleSignal {
            public SINGLESIGNAL Signal { get; set; }
            public TRACK Status { get; set; }
        }

        /// <summary>
        /// Numbering starts at 1, so GPSL2 is 1 and BEIDOUB2B is 22, and 0 has no name.
        /// </summary>
        public enum SINGLESIGNAL {
            GPSL2 = 1,
            GPSL2P,
            GPSL2C,
            GPSL5,
            GPSL1C,
            SBASL5,
            GLOL2,
            GLOL2P,
            GLOL2C,
            GLOL3,
            GALE5A,
            GALE5B,
            GALALTBOC,
            GALE6,
            QZSSL2C,
            QZSSL5,
            QZSSL1C,
            QZSSL6,
            BEIDOUB1C,
            BEIDOUB2,
            BEIDOUB3,
            BEIDOUB2B
        }

        /// <summary>
        /// DISABLE is 0 and ENABLE is 1.
        /// </summary>
        public enum TRACK {
            DISABLE,
            ENABLE
        }
    }
}
