/*
 * Decodes a counted list of quality limits, each pairing a position type with a quality indicator.
 * The count comes first, then that many pairs are read back to back in payload order.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class GGAQuality
    {
        /// <summary>
        /// Not readonly, unlike most fields in these messages, so callers can add to or replace the
        /// list after decoding.
        /// </summary>
        public List<Quality> limits;

        public GGAQuality(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.GGAQuality)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            // A count of zero leaves an empty list; each item consumes one enum and one unsigned
            // value, so the count must match the number of pairs that follow.
            var count = message.getULong();
            limits = new List<Quality>();
            for (uint i = 0; i < count; ++i)
            {
                var item = new Quality();
                item.positionType = message.getEnum<PositionType>();
                item.qualityIndicator = message.getULong();
                limits.Add(item);
            }
        }

        public struct Quality
        {
            public PositionType positionType;
            public uint qualityIndicator;
        }

        /// <summary>
        /// The values are the codes carried in the payload; the gaps between groups belong to the
        /// code set and must not be closed up.
        /// </summary>
        public enum PositionType
        {
            None = 0,
            FixedPos = 1,
            FixedHeight = 2,
            FloatConv = 4,
            WideLine = 5,
            NarrowLane = 6,
            DopplerVelocity = 8,
            Single = 16,
            PSRDiff = 17,
            WAAS = 18,
            Propagated = 19,
            L1Float = 32,
            IonoFreeFloat = 33,
            NarrowFloat = 34,
            L1Int = 48,
            WideInt = 49,
            NarrowInt = 50,
            RTKDirectINS = 51,
            INSSBAS = 52,
            INSPSRSP = 53,
            INSPSRDiff = 54,
            INSRTKFloat = 55,
            INSRTKFixed = 56,
            PPPConverging = 68,
            PPP = 69,
            Operational = 70,
            Warning = 71,
            OutOfBounds = 72,
            INSPPPConverging = 73,
            INSPPP = 74,
            INSBasicConverging = 77,
            PPPBasic = 78,
            INSPPPBasicConverging = 79,
            INSPPPBasic = 80
        }
    }
}
