/*
 * Decodes a power spectral density result: a packed settings word, a start frequency, a resolution
 * bandwidth and a counted list of samples converted to dB.
 */
using System;
using System.Collections.Generic;
using Models;

namespace WelteRex.Messages
{
    public class ItPSDFinal
    {
        public Models.InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public Models.InterferenceConfig.DataSourcePSDSamples DataSource { get; set; }
        public Models.InterferenceConfig.FFTSizes FftSize { get; set; }
        public int IntegrationWindow { get; set; }
        public int TimeAvgWindow { get; set; }
        public float FrequencyStart { get; set; }
        public float ResolutionBandwidth { get; set; }
        public List<float> PowerSpectralDensitySamples { get; set; }

        public ItPSDFinal(NBFMessage message)
        {
            // A wrong message ID or a read past the end of the payload is thrown to the caller.
            message.restartRead();
            if (message.messageID != MessageID.ITPSDFinal)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            // Five fields are packed in one word: bits 0–4 frequency, 5–7 data source, 8–10 FFT
            // size, 11–16 integration window, 17–24 time average window. Example: 0x00020123 gives
            // frequency 3, data source 1, FFT size 1, integration window 0 and time average window
            // 1.
            var valueMask = message.getULong();
            Frequency = (Models.InterferenceConfig.FrequencyTypes)(valueMask & 0x0000001F);
            DataSource = (Models.InterferenceConfig.DataSourcePSDSamples)((valueMask & 0x000000E0) >> 5);
            FftSize = (Models.InterferenceConfig.FFTSizes)((valueMask & 0x00000700) >> 8);
            IntegrationWindow = (int)((valueMask >> 11) & 0x0000003F);
            TimeAvgWindow = (int)((valueMask >> 17) & 0x000000FF);
            FrequencyStart = message.getFloat();
            ResolutionBandwidth = message.getFloat();

            var numPSDSamples = message.getULong();
            PowerSpectralDensitySamples = new List<float>();

            for (uint i = 0; i < numPSDSamples; i++)
            {
                var sample = message.getUShort();
                // Example: a raw sample of 51200 gives 51200 / 256 − 200 = 0; raw 0 gives −200 and
                // raw 65535 just under 56, so results lie in that range.
                PowerSpectralDensitySamples.Add((float)((sample / 256f) - 200)); // Samples are sent raw, divide by 256 to get dB, subtract 200 to convert to the desired range
            }

            }
    }
}
