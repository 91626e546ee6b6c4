/*
 * Records which tracking signals are enabled as one bool per signal, with property names that
 * match the SIGNAL enum members one for one. The copy constructor copies all thirteen flags, and
 * Equals returns true only when all thirteen match. As a struct, its default value has every
 * signal off.
 */
using System;

namespace Models
{
    public struct TrackSignal : IEquatable<TrackSignal>
    {
        /// <summary>
        /// The flags follow the same order as the SIGNAL enum, so SIGNAL.BEIDOU is 0 and
        /// SIGNAL.GPSL5_SBASL5 is 12.
        /// </summary>
        public bool BEIDOU { get; set; }

        public bool BEIDOUB2B { get; set; }

        public bool BEIDOUB3 { get; set; }

        public bool BEIDOUB2A { get; set; }

        public bool GALILEO { get; set; }

        public bool GALE6 { get; set; }

        public bool GALE5B { get; set; }

        public bool GALE5A_GALALTBOC { get; set; }

        public bool GLONASS { get; set; }

        public bool GLOL2 { get; set; }

        public bool GLOL3 { get; set; }

        public bool GPS { get; set; }

        public bool GPSL5_SBASL5 { get; set; }

        /// <summary>
        /// Every one of the thirteen properties is set here; a flag added to the struct but not to
        /// this list keeps its default false in the copy.
        /// </summary>
        public TrackSignal(TrackSignal signals)
        {
            BEIDOU = signals.BEIDOU;
            BEIDOUB2B = signals.BEIDOUB2B;
            BEIDOUB3 = signals.BEIDOUB3;
            BEIDOUB2A = signals.BEIDOUB2A;
            GALILEO = signals.GALILEO;
            GALE6 = signals.GALE6;
            GALE5B = signals.GALE5B;
            GALE5A_GALALTBOC = signals.GALE5A_GALALTBOC;
            GLONASS = signals.GLONASS;
            GLOL2 = signals.GLOL2;
            GLOL3 = signals.GLOL3;
            GPS = signals.GPS;
            GPSL5_SBASL5 = signals.GPSL5_SBASL5;
        }

        /// <summary>
        /// Checks the flags in declaration order and falls through to the final false at the first
        /// mismatch; a new flag must be added to this chain or comparisons will ignore it.
        /// </summary>
        public bool Equals(TrackSignal other)
        {
            if (BEIDOU.Equals(other.BEIDOU))
            {
                if (BEIDOUB2B.Equals(other.BEIDOUB2B))
                {
                    if (BEIDOUB3.Equals(other.BEIDOUB3))
                    {
                        if (BEIDOUB2A.Equals(other.BEIDOUB2A))
                        {
                            if (GALILEO.Equals(other.GALILEO))
                            {
                                if (GALE6.Equals(other.GALE6))
                                {
                                    if (GALE5B.Equals(other.GALE5B))
                                    {
                                        if (GALE5A_GALALTBOC.Equals(other.GALE5A_GALALTBOC))
                                        {
                                            if (GLONASS.Equals(other.GLONASS))
                                            {
                                                if (GLOL2.Equals(other.GLOL2))
                                                {
                                                    if (GLOL3.Equals(other.GLOL3))
                                                    {
                                                        if (GPS.Equals(other.GPS))
                                                        {
                                                            // Reached only when the twelve flags above all
                                                            // match.
                                                            if (GPSL5_SBASL5.Equals(other.GPSL5_SBASL5))
                                                            {
                                                                return true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
