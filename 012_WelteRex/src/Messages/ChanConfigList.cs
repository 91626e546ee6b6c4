/*
 * Decodes a channel configuration list. It reads a 1-based index of the active configuration and a
 * row count. Each row then holds a signal count followed by that many (number, type) pairs of two
 * 4-byte fields. Rows become lists of Signal, and when its index is in range the active row is the
 * same list object as its entry in signals. CapacityFor bounds list pre-allocation by the bytes
 * left in the body, so a bad count cannot reserve more room than the message could fill.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class ChanConfigList
    {

        public enum SignalType
        {
            GPSL1,
            GPSL1L2,
            /// <summary>
            /// The explicit 4 leaves values 2 and 3 unused, and every later member counts up from
            /// it, so GPSL5 is 5.
            /// </summary>
            SBASL1 = 4,
            GPSL5,
            GPSL1L2C,
            GPSL1L2AUTO,
            GLOL1L2,
            LBAND,
            GLOL1,
            GALE1,
            GALE5A,
            GALE5B,
            GALALTBOC,
            BEIDOUB1,
            GPSL1L2PL2C,
            GPSL1L5,
            SBASL1L5,
            GPSL1L2PL2CL5,
            GPSL1L2PL5,
            GALE1E5AE5B,
            GALE1E5AE5BALTBOC,
            GALE1E5A,
            GLOL1L2C,
            GLOL1L2PL2C,
            QZSSL1CA,
            QZSSL1CAL2C,
            QZSSL1CAL2CL5,
            QZSSL1CAL5,
            BEIDOUB1B2,
            GALE1E5B,
            BEIDOUB1B3,
            BEIDOUB3,
            BEIDOUB1B2B3,
            GALE1E5AE5BALTBOCE6,
            GPSL1L2PL2CL5L1C,
            QZSSL1CAL2CL5L1C,
            QZSSL1CAL2CL5L1CL6,
            GLOL1L3,
            GLOL3,
            GLOL1L2PL2CL3,
            GPSL1L2PL2CL1C,
            QZSSL1CAL2CL1C,
            NAVICL5,
            BEIDOUB1C,
            BEIDOUB1B1C,
            BEIDOUB1B1CB2B3,
            BEIDOUB1B1CB2,
            BEIDOUB1B2IB2B,
            BEIDOUB1B2B,
            BEIDOUB1B1CB2IB2B,
            BEIDOUB1B1CB2IB2BB3,
            BEIDOUB1B1CB2B,
            BEIDOUB1B2IB2BB3,
            BEIDOUB1B2B2B,
            BEIDOUB1B1CB2B2B,
            BEIDOUB1B1CB2B2BB3,
            BEIDOUB1B2B2BB3,
        }

        public struct Signal
        {
            public uint number;
            public SignalType type;
        }

        public readonly List<List<Signal>> signals;
        public readonly List<Signal> active;

        public ChanConfigList(NBFMessage message)
        {
            message.restartRead();
            if (!(message.messageID == MessageID.ChanConfigList))
            {
                throw new System.ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            // A stored 0 wraps to uint.MaxValue in the default unchecked context and casts to -1,
            // which leaves active null.
            int activeIndex = (int)(message.getULong() - 1);
            uint numRows = message.getULong();

            // each row carries at least its 4-byte signal count
            signals = new List<List<Signal>>(CapacityFor(numRows, message, 4));

            for(int i = 0; i < numRows; i++)
            {
                uint numSignals = message.getULong();
                // each signal is 8 bytes (number and type)
                List<Signal> currentList = new List<Signal>(CapacityFor(numSignals, message, 8));
                for (int j = 0; j < numSignals; j++)
                {
                    Signal sig;
                    sig.number = message.getULong();
                    sig.type = message.getEnum<SignalType>();

                    currentList.Add(sig);
                }
                signals.Add(currentList);
            }

            if (activeIndex >= 0 && activeIndex < signals.Count)
            {
                active = signals[activeIndex];
            }
        }

        /// <summary>
        /// Returns the smaller of count and the whole entries the remaining body can hold: with 40
        /// bytes left and entrySize 8, a count of 1000 yields 5. A negative remaining length counts
        /// as 0. The reading loops still run the full count.
        /// </summary>
        private static int CapacityFor(uint count, NBFMessage message, int entrySize)
        {
            uint available = (uint)Math.Max(message.RemainingBodyLength, 0) / (uint)entrySize;
            return (int)Math.Min(count, available);
        }
    }
}
