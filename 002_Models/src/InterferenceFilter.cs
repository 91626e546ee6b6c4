/*
 * Describes one interference filter: its id, band, status, mode, filter frequency, notch width and
 * last update time. Equality ignores the time.
 */
using System;

namespace Models
{
    public class InterferenceFilter : IEquatable<InterferenceFilter>
    {
        public FILTERID FilterId { get; set; }
        public InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public int Status { get; set; }
        public FILTERMODE FilterMode { get; set; }
        public float FilterFrequency { get; set; }
        public NOTCHWIDTH NotchWidth { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Defaults to filter PF0 on GPSL1 with mode NONE, status 0, frequency 0 and a MHZ_0_15
        /// notch width; LastUpdate keeps DateTime's default.
        /// </summary>
        public InterferenceFilter()
        {
            FilterId = FILTERID.PF0;
            Frequency = InterferenceConfig.FrequencyTypes.GPSL1;
            Status = 0;
            FilterMode = FILTERMODE.NONE;
            FilterFrequency = 0.0f;
            NotchWidth = Models.NOTCHWIDTH.MHZ_0_15;
        }

        /// <summary>
        /// Copies every field except LastUpdate, which stays at DateTime's default in the copy.
        /// </summary>
        public InterferenceFilter(InterferenceFilter filter)
        {
            FilterId = filter.FilterId;
            Frequency = filter.Frequency;
            Status = filter.Status;
            FilterMode = filter.FilterMode;
            FilterFrequency = filter.FilterFrequency;
            NotchWidth = filter.NotchWidth;
        }

        /// <summary>
        /// Unlike the parameterless constructor, an omitted notch width here becomes NONE rather
        /// than MHZ_0_15.
        /// </summary>
        public InterferenceFilter(FILTERID id, InterferenceConfig.FrequencyTypes type, int status,
            FILTERMODE mode, float frequency, DateTime lastUpdate, NOTCHWIDTH notchWidth = NOTCHWIDTH.NONE)
        {
            FilterId = id;
            Frequency = type;
            Status = status;
            FilterMode = mode;
            FilterFrequency = frequency;
            NotchWidth = notchWidth;
            LastUpdate = lastUpdate;
        }

        // Don't compare time fields
        public bool Equals(InterferenceFilter other)
        {
            // Two filters that differ only in LastUpdate are equal. FilterFrequency uses
            // float.Equals, so the values must match exactly, and NaN equals NaN.
            return FilterId.Equals(other.FilterId) &&
            Frequency.Equals(other.Frequency) &&
            Status.Equals(other.Status) &&
            FilterMode.Equals(other.FilterMode) &&
            FilterFrequency.Equals(other.FilterFrequency) &&
            NotchWidth.Equals(other.NotchWidth);
        }
    }
}
