/*
 * Pairs an NTRIP source with its status, starting at LAN1 and UNKNOWN; two instances are equal
 * when both values match.
 */
using System;

namespace Models
{
    public class NtripStatus : IEquatable<NtripStatus>
    {
        public NtripSource Source { get; set; }
        public NtripStat Status { get; set; }

        public NtripStatus()
        {
            Source = NtripSource.LAN1;
            Status = NtripStat.UNKNOWN;
        }
        public bool Equals(NtripStatus other)
        {
            return Source.Equals(other.Source) && Status.Equals(other.Status);
        }
    }
}
