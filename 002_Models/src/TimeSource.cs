/*
 * Wraps a single CONSTELLATION as the time source, with a copy constructor and an equality check
 * that compares only that one value.
 */
using System;

namespace Models
{
    public struct TimeSource : IEquatable<TimeSource>
    {
        public CONSTELLATION Constellation { get; set; }

        public TimeSource(CONSTELLATION constellation)
        {
            Constellation = constellation;
        }

        public TimeSource(TimeSource timeSource)
        {
            Constellation = timeSource.Constellation;
        }

        public bool Equals(TimeSource other)
        {
            return Constellation.Equals(other.Constellation);
        }
    }
}
