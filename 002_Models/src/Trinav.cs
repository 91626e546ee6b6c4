/*
 * Holds the Trinav output version, V3 or V4, and a NavPoint number; Equals compares both.
 */
using System;

namespace Models
{
    public class Trinav : IEquatable<Trinav>
    {
        public enum VersionType { V3, V4 };

        public VersionType Version { get; set; }

        public uint NavPoint { get; set; }

        public bool Equals(Trinav other)
        {
            return (Version == other.Version)
              && (NavPoint == other.NavPoint);
        }
    }
}
