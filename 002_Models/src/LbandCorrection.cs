/*
 * Pairs an L-band correction type with a beam name, both as plain strings.
 */
using System;

namespace Models
{
    public struct LbandCorrection
    {
        public string Type { get; set; }
        public string Beam { get; set; }
    }
}
