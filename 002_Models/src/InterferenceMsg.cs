/*
 * Carries the frequency band and sampling mode that seed an InterferenceConfig.
 */
namespace Models
{
    public struct InterferenceMsg
    {
        public InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public InterferenceConfig.DataSourcePSDSamples Mode { get; set; }
    }
}
