/*
 * Describes an NMEA stream by its rate and sentence list, compared by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class StreamNMEA : IEquatable<StreamNMEA>, IEquatable<object>
	{
		public List<string> Sentences { get; set; }
		public int Rate { get; set; }

		public bool Equals(StreamNMEA other)
		{
			return
				this.Rate == other.Rate &&
				this.Sentences.SequenceEqual(other.Sentences);
		}

		public override bool Equals(object other)
		{
			return other is StreamNMEA && this.Equals(other as StreamNMEA);
		}

		/// <summary>
		/// Hashing Rate alone stays consistent, since equal streams always share a Rate.
		/// </summary>
		public override int GetHashCode() { return Rate.GetHashCode(); }
	}
}
