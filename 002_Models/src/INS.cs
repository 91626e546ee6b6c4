/*
 * Defines INS values: a rotation, an offset with a translation type, and the current attitude and
 * heave with IMU and detailed status. Rotation and translation compare by value, while INS has no
 * equality.
 */
using System;

namespace Models
{
    public class INSRotation : IEquatable<INSRotation>
    {
        public double XRotation { get; set; }
        public double YRotation { get; set; }
        public double ZRotation { get; set; }
        /// <summary>
        /// Uses double ==, so a rotation with a NaN component is unequal even to itself.
        /// </summary>
        public bool Equals(INSRotation other)
        {
            return XRotation == other.XRotation && YRotation == other.YRotation && ZRotation == other.ZRotation;
        }
    }
    public struct INSOffset
    {
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public double ZOffset { get; set; }
    }
    public class INSTranslation : IEquatable<INSTranslation>
    {
        public TRANSLATION_TYPE Translation { get; set; }
        public INSOffset Offset { get; set; }
        public bool Equals(INSTranslation other)
        {
            // Compares the offset one axis at a time; double.Equals, unlike ==, treats two NaN
            // values as equal.
            return Translation.Equals(other.Translation) &&
                Offset.XOffset.Equals(other.Offset.XOffset) &&
                Offset.YOffset.Equals(other.Offset.YOffset) &&
                Offset.ZOffset.Equals(other.Offset.ZOffset);
        }
    }
    public class INS
    {
        public IMUState Status { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double Heading { get; set; }
        public double Heave { get; set; }
        public INSStatus INS_DetStatus { get; set; }
    }
}
