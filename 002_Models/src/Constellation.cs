/*
 * Names a constellation with its signal list; two are equal only with the same name and the same
 * signals in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>
    /// This struct defines a Constellation.
    /// </summary>
    public struct Constellation : IEquatable<Constellation>
    {
        public string Name { get; set; }
        public List<string> Signals { get; set; }

        public bool Equals(Constellation other)
        {
            return Name == other.Name && Signals.SequenceEqual(other.Signals);
        }
    }
}
