/*
 * Models spoofing detection state: whether spoofing is detected, the calibration state, whether
 * calibration is required, and when calibration last succeeded. Its three nested enums are also
 * used by RxStatus. It reports ModelId.SpoofingStatus through IModel, and Equals requires all four
 * values to match.
 */
using System;

namespace Models
{
    public class SpoofingStatus : IModel, IEquatable<SpoofingStatus>
    {
        public enum DetectStatusEnum
        {
            NOT_DETECTED,
            DETECTED
        };

        public enum CalibrationStatusEnum
        {
            PASS,
            FAIL,
            INPROGRESS,
            NONE
        };

        public enum CalibrationRequiredEnum
        {
            NOT_REQUIRED,
            REQUIRED
        };

        public ModelId Id
        {
            get { return ModelId.SpoofingStatus; }
        }

        public DetectStatusEnum DetectStatus { get; set; }

        public CalibrationStatusEnum CalibrationStatus { get; set; }

        public CalibrationRequiredEnum CalibrationRequired { get; set; }

        /// <summary>
        /// Nullable: the default constructor leaves it null, while the four-argument constructor
        /// always sets a value.
        /// </summary>
        public DateTime? LastSuccessCalibration { get; set; }

        public SpoofingStatus()
        {
            DetectStatus = DetectStatusEnum.NOT_DETECTED;
            CalibrationStatus = CalibrationStatusEnum.NONE;
            CalibrationRequired = CalibrationRequiredEnum.REQUIRED;
        }

        public SpoofingStatus(DetectStatusEnum detectStatus, CalibrationStatusEnum calibrationStatus, CalibrationRequiredEnum calibrationRequired, DateTime lastSuccess)
        {
            DetectStatus = detectStatus;
            CalibrationStatus = calibrationStatus;
            CalibrationRequired = calibrationRequired;
            LastSuccessCalibration = lastSuccess;
        }

        public bool Equals(SpoofingStatus other)
        {
            if (DetectStatus.Equals(other.DetectStatus))
            {
                if (CalibrationStatus.Equals(other.CalibrationStatus))
                {
                    if (CalibrationRequired.Equals(other.CalibrationRequired))
                    {
                        // Nullable equality: two nulls match, a null and a set time do not, and
                        // two set times match only when the DateTime values are equal.
                        if (LastSuccessCalibration.Equals(other.LastSuccessCalibration))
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
