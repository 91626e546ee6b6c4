/*
 * Holds one PSD sample set: the card type, the interference settings it used, the start frequency,
 * the resolution bandwidth and the sample values.
 */
using System.Collections.Generic;

namespace Models
{
    public class PsdSample
    {
        public CardType CardType { get; set; }
        public InterferenceConfig InterferenceStatus { get; set; }
        public double FrequencyStart { set; get; }
        public double ResolutionBandwidth { get; set; }
        public List<float> Samples { get; set; }

        /// <summary>
        /// Creates a default settings object and an empty list so neither is null.
        /// </summary>
        public PsdSample()
        {
            InterferenceStatus = new InterferenceConfig();
            Samples = new List<float>();
        }
    }
}
