/*
 * Describes an IMU stream by its model type only, so equality and hash code both depend solely on
 * Model.
 */
using System;

namespace Models
{
	public class StreamIMU : IEquatable<StreamIMU>, IEquatable<object>
	{
		public enum ModelType
		{
			None = 0,
			ISA100C = 26,
			LodeStar = 47,
			MicroIMU = 52
		}
		public ModelType Model { get; set; }

		public bool Equals(StreamIMU other)
		{
			return
				this.Model == other.Model;
		}

		public override bool Equals(object other)
		{
			// A null or non-StreamIMU argument fails the is check and returns false.
			return other is StreamIMU && this.Equals(other as StreamIMU);
		}

		public override int GetHashCode() { return Model.GetHashCode(); }
	}
}
