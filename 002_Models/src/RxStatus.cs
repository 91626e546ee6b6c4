/*
 * Holds a receiver's jammer flag together with three spoofing values, reusing the nested enums of
 * SpoofingStatus. The default constructor starts with no jammer, not detected, no calibration and
 * calibration required. The copy constructor copies each field, which fully duplicates the state
 * because every member is a bool or an enum. Equals compares all four values.
 */
using System;

namespace Models
{
    public class RxStatus : IEquatable<RxStatus>
    {
        public bool JammerDetected { get; set; }

        public SpoofingStatus.DetectStatusEnum SpoofingDetectionStatus { get; set; }

        public SpoofingStatus.CalibrationStatusEnum SpoofingCalibrationStatus { get; set; }

        public SpoofingStatus.CalibrationRequiredEnum SpoofingCalibrationRequired { get; set; }

        public RxStatus()
        {
            JammerDetected = false;
            SpoofingDetectionStatus = SpoofingStatus.DetectStatusEnum.NOT_DETECTED;
            SpoofingCalibrationStatus = SpoofingStatus.CalibrationStatusEnum.NONE;
            SpoofingCalibrationRequired = SpoofingStatus.CalibrationRequiredEnum.REQUIRED;
        }

        public RxStatus(RxStatus status)
        {
            JammerDetected = status.JammerDetected;
            SpoofingDetectionStatus = status.SpoofingDetectionStatus;
            SpoofingCalibrationStatus = status.SpoofingCalibrationStatus;
            SpoofingCalibrationRequired = status.SpoofingCalibrationRequired;
        }

        public bool Equals(RxStatus other)
        {
            // The nested checks fall through to the final false as soon as any one field differs.
            if (JammerDetected.Equals(other.JammerDetected))
            {
                if (SpoofingDetectionStatus.Equals(other.SpoofingDetectionStatus))
                {
                    if (SpoofingCalibrationStatus.Equals(other.SpoofingCalibrationStatus))
                    {
                        if (SpoofingCalibrationRequired.Equals(other.SpoofingCalibrationRequired))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
