/*
 * Holds a base station's enabled flag and its latitude, longitude and height, with field-by-field
 * equality.
 */
using System;

namespace Models
{
    /// <summary>
    /// This class defines the BaseStation model.
    /// </summary>
    public class BaseStation : IEquatable<BaseStation>
    {
        public bool Enabled { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// A null argument gives false; the coordinates use exact double ==, so any rounding
        /// difference, or a NaN, makes two stations unequal.
        /// </summary>
        public bool Equals(BaseStation other)
        {
            if (other == null)
            {
                return false;
            }

            return Enabled == other.Enabled
                && Latitude == other.Latitude
                && Longitude == other.Longitude
                && Height == other.Height;
        }
    }
}
