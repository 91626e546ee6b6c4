/*
 * Holds lever arm values. These are a calibration request made of an offset type and a trigger, an
 * installation status tied to a model id, and a lever arm with three axis offsets, their
 * uncertainties, a calibration status and a count. Only LeverArm has defaults and value equality.
 */
using System;

namespace Models
{
    public struct LeverArmCalibration
    {
        public OFFSETTYPE Offset { get; set; }
        public LEVERARMTRIGGER Trigger { get; set; }
    }

    public struct InstallationStatus
    {
        public ModelId Id { get; set; }
        public int Status { get; set; }
    }

    public class LeverArm : IEquatable<LeverArm>
    {
        public OFFSETTYPE OffsetType { get; set; }
        public float AxisXOffset { get; set; }
        public float AxisYOffset { get; set; }
        public float AxisZOffset { get; set; }
        public float XUncertainty { get; set; }
        public float YUncertainty { get; set; }
        public float ZUncertainty { get; set; }
        public LEVERARMCALIBSTATUS Status { get; set; }
        public int CalibrationCount { get; set; }

        /// <summary>
        /// Starts as the ANT1 offset with all offsets and uncertainties at zero, calibration
        /// NOT_STARTED and a count of zero.
        /// </summary>
        public LeverArm()
        {
            OffsetType = OFFSETTYPE.ANT1;
            AxisXOffset = 0.0f;
            AxisYOffset = 0.0f;
            AxisZOffset = 0.0f;
            XUncertainty = 0.0f;
            YUncertainty = 0.0f;
            ZUncertainty = 0.0f;
            Status = LEVERARMCALIBSTATUS.NOT_STARTED;
            CalibrationCount = 0;
        }

        public bool Equals(LeverArm other)
        {
            // Compares all nine fields; the floats use float.Equals, so they must match exactly,
            // and NaN equals NaN.
            return OffsetType.Equals(other.OffsetType) &&
            AxisXOffset.Equals(other.AxisXOffset) &&
            AxisYOffset.Equals(other.AxisYOffset) &&
            AxisZOffset.Equals(other.AxisZOffset) &&
            XUncertainty.Equals(other.XUncertainty) &&
            YUncertainty.Equals(other.YUncertainty) &&
            ZUncertainty.Equals(other.ZUncertainty) &&
            Status.Equals(other.Status) &&
            CalibrationCount.Equals(other.CalibrationCount);
        }

    }
}
