/*
 * Decodes a calibration-status NBF message: an overall result, four skipped bytes, a count, then
 * that many status sets. Each set holds signal type, calibration mode, front-end mode, its own
 * result and a timestamp, read in that order.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class SKCalibrateStatus
    {
        public CalibRes CalibrationResult;
        public List<CalibrationStatusSet> CalibrationStatusSets;
        public SKCalibrateStatus(NBFMessage message)
        {
            message.restartRead();
            if(message.messageID != MessageID.SKCalibrateStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            CalibrationResult = message.getEnum<CalibRes>();
            // The four bytes after the overall result are not decoded but must be stepped over so
            // the count is read from the right place.
            message.skip(4);
            uint count = message.getULong();
            CalibrationStatusSets = new List<CalibrationStatusSet>();
            for(uint i = 0; i < count; ++i)
            {
                CalibrationStatusSet set = new CalibrationStatusSet();
                // The signal type is kept as a raw int and not mapped to a named type.
                set.SignalType = message.getEnum<int>();
                set.CalibrationMode = message.getEnum<SpoofingCalibMode>();
                set.FrontEndMode = message.getEnum<FrontEndMode>();
                set.CalibrationResult = message.getEnum<CalibRes>();
                set.Timestamp = message.getULong();
                CalibrationStatusSets.Add(set);
            }
        }

        /// <summary>
        /// PASS is 0, so a zero result means a pass, not an unset value.
        /// </summary>
        public enum CalibRes
        {
            PASS,
            FAIL,
            INPROGRESS,
            NONE
        }
        public struct CalibrationStatusSet
        {
            public int SignalType;
            public SpoofingCalibMode CalibrationMode;
            public FrontEndMode FrontEndMode;
            public CalibRes CalibrationResult;
            public ulong Timestamp;
        }

        public enum FrontEndMode
        {
            CIC3, HDR
        }

        public enum SpoofingCalibMode
        {
            START = 1
        }
    }
}
