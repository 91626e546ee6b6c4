/*
 * Holds four on/off antenna voltage flags and compares two instances by value, treating a null
 * argument as unequal.
 */
using System;

namespace Models
{
    public class AntennaVoltage : IEquatable<AntennaVoltage>
    {
        public bool GnssPrimary { get; set; }
        public bool GnssSecondary { get; set; }
        public bool LbandVoltage { get; set; }
        public bool MfVoltage { get; set; }

        /// <summary>
        /// Two instances are equal only when all four flags match; reference identity is not
        /// checked first.
        /// </summary>
        public bool Equals(AntennaVoltage other)
        {
            if (other == null)
            {
                return false;
            }

            return GnssPrimary == other.GnssPrimary
                && GnssSecondary == other.GnssSecondary
                && LbandVoltage == other.LbandVoltage
                && MfVoltage == other.MfVoltage;
        }
    }
}
