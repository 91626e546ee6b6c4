/*
 * Holds power-spectral-density sampling settings: data source mode, frequency band, update period,
 * FFT size, time averaging and integration window. The three constructors give defaults, take the
 * mode and frequency from an InterferenceMsg, or copy another config; equality compares all six
 * settings.
 */
using System;

namespace Models
{
    public class InterferenceConfig : IEquatable<InterferenceConfig>
    {
        public enum DataSourcePSDSamples
        {
            /// <summary>
            /// OFF is 0 and the other members count up from it, so POSTFILTER is 3.
            /// </summary>
            OFF = 0,
            PREDECIMATION,
            POSTDECIMATION,
            POSTFILTER
        }

        public enum FFTSizes
        {
            /// <summary>
            /// Values run from 0 for K1 up to 6 for K64.
            /// </summary>
            K1,
            K2,
            K4,
            K8,
            K16,
            K32,
            K64
        }

        public enum FrequencyTypes
        {
            /// <summary>
            /// GPSL1 is 0 because NONE is -1. GPSL5 is pinned to 5, which leaves 4 unused, so LBAND
            /// is 6 and the later members keep counting up to BEIDOUB2B at 23.
            /// </summary>
            NONE = -1,
            GPSL1,
            GPSL2,
            GLONASSL1,
            GLONASSL2,
            GPSL5 = 5,
            LBAND,
            GALILEOE1,
            GALILEOE5A,
            GALILEOE5B,
            GALILEOALTBOC,
            BEIDOUB1,
            BEIDOUB2,
            QZSSL1,
            QZSSL2,
            QZSSL5,
            QZSSL6,
            GALILEOE6,
            BEIDOUB3,
            GLONASSL3,
            NAVICL5,
            BEIDOUB1C,
            BEIDOUB2A,
            BEIDOUB2B
        }

        public DataSourcePSDSamples Mode { get; set; }

        public FrequencyTypes Frequency { get; set; }

        public int UpdatePeriod { get; set; }

        public FFTSizes FftSize { get; set; }

        public int TimeAvg { get; set; }

        public int IntegrationWindow { get; set; }

        public InterferenceConfig()
        {
            Mode = DataSourcePSDSamples.OFF;
            Frequency = FrequencyTypes.GPSL1;
            UpdatePeriod = 1000;
            FftSize = FFTSizes.K1;
            TimeAvg = 10;
            IntegrationWindow = 5;
        }

        public InterferenceConfig(InterferenceMsg config)
        {
            // Only the mode and frequency come from the message; the other four settings reset to
            // the same defaults as the parameterless constructor.
            Mode = config.Mode;
            Frequency = config.Frequency;
            UpdatePeriod = 1000;
            FftSize = FFTSizes.K1;
            TimeAvg = 10;
            IntegrationWindow = 5;
        }

        public InterferenceConfig(InterferenceConfig config)
        {
            Mode = config.Mode;
            Frequency = config.Frequency;
            UpdatePeriod = config.UpdatePeriod;
            FftSize = config.FftSize;
            TimeAvg = config.TimeAvg;
            IntegrationWindow = config.IntegrationWindow;
        }

        /// <summary>
        /// Compares every setting, so two configs that differ only in update period are unequal.
        /// </summary>
        public bool Equals(InterferenceConfig other)
        {
            return Mode.Equals(other.Mode) &&
            Frequency.Equals(other.Frequency) &&
            UpdatePeriod.Equals(other.UpdatePeriod) &&
            FftSize.Equals(other.FftSize) &&
            TimeAvg.Equals(other.TimeAvg) &&
            IntegrationWindow.Equals(other.IntegrationWindow);
        }
    }
}
