/*
 * Holds a list of detected interferences, each with an RF path and an optional frequency and
 * severity, plus a detection-type enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class InterferenceStatus : IEquatable<InterferenceStatus>
    {
        public enum InterferenceDetectionType
        {
            SPECTRALANALYSIS,
            STATICALANALYSIS,
            TrackingJam,
            SpoofingNarrow,
        }

        public enum RFPath
        {
            /// <summary>
            /// L1 is 2, L2 follows as 3 and L5 is pinned to 5, so 4 has no name.
            /// </summary>
            L1 = 2,
            L2,
            L5 = 5
        }

        public struct Interference
        {
            public RFPath RFPath { get; set; }
            public float? CenterFrequency { get; set; }
            public int? Severity { get; set; }
        }

        public List<Interference> Interferences { get; set; }

        public InterferenceStatus()
        {
            Interferences = new List<Interference>();
        }

        public InterferenceStatus(List<Interference> interferences)
        {
            // Copies the given list, so later changes to the caller's list do not show here.
            Interferences = new List<Interference>(interferences);
        }

        public bool Equals(InterferenceStatus other)
        {
            // Compares in order using the struct's default field-by-field equality, where a null
            // frequency or severity matches only null.
            return Interferences.SequenceEqual(other.Interferences);
        }
    }
}
