/*
 * Reports archive status as an on/off flag with a size in hours and megabytes, identified as the
 * ArchiveStatus model and compared by value.
 */
using System;

namespace Models
{
    public struct DataSize : IEquatable<DataSize>
    {
        public int Hours { get; set; }
        public int MBytes { get; set; }
        public bool Equals(DataSize other)
        {
            return Hours.Equals(other.Hours) && MBytes.Equals(other.MBytes);
        }
    }
    public class DataLogStatus : IModel, IEquatable<DataLogStatus>
    {
        public ModelId Id => ModelId.ArchiveStatus;
        public bool Status { get; set; }
        public DataSize Size { get; set; }

        /// <summary>
        /// Starts off with zero hours and zero megabytes, so a new instance equals any other new
        /// one.
        /// </summary>
        public DataLogStatus()
        {
            Status = false;
            Size = new DataSize { Hours = 0, MBytes = 0 };
        }
        public bool Equals(DataLogStatus other)
        {
            if (other == null)
            {
                return false;
            }
            return Status.Equals(other.Status) && Size.Equals(other.Size);
        }
    }
}
