/*
 * Decodes a satellite-tracking NBF message into a list of records. Each record is a satellite
 * system, a satellite ID and a tracking condition, followed by 32 bytes that are skipped.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class TrackSV
    {
        public List<SatCondition> SatellitesCondition {get;set;}
        public TrackSV(NBFMessage message)
        {
            SatellitesCondition = new List<SatCondition>();
            message.restartRead();
            if(message.messageID != MessageID.TrackSV) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.ToString());
            }
            // The do-while reads one record before RemainingBodyLength is first checked, then
            // keeps going until the body is used up. The body length therefore fixes the record
            // count, and the 32-byte skip must match each record's size.
            do {
                var satSystem = message.getEnum<SATSYSTEM>();
                var svid = message.getULong();
                var condition = message.getEnum<CONDITION>();
                SatellitesCondition.Add(new SatCondition {
                    SatSystem = satSystem,
                    SVID = (int)svid,
                    Condition = condition
                });
                message.skip(32);
            } while(message.RemainingBodyLength > 0);
        }

        public struct SatCondition
        {
            public SATSYSTEM SatSystem {get;set;}
            public int SVID {get;set;}
            public CONDITION Condition {get;set;}
        }

        public enum CONDITION {
            NEVER = 1,
            GOODHEALTH = 2,
            ANYHEALTH = 3,
            ALWAYS = 4
        }

        public enum SATSYSTEM {
            GPS,
            GLONASS,
            SBAS,
            GALILEO = 5,
            BEIDOU,
            /// <summary>
            /// GALILEO is 5 and NAVIC is 9, so BEIDOU is 6 and QZSS 7, while 3, 4 and 8 have no
            /// name.
            /// </summary>
            QZSS,
            NAVIC = 9
        }
    }
}
