/*
 * Carries the same filter values as InterferenceFilter but has no timestamp, no custom equality
 * and no constructors.
 */
namespace Models
{
    public struct InterferenceFilterDataModel
    {
        public FILTERID FilterId { get; set; }
        public InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public int Status { get; set; }
        public FILTERMODE FilterMode { get; set; }
        public float FilterFrequency { get; set; }
        public NOTCHWIDTH NotchWidth { get; set; }
    }
}
