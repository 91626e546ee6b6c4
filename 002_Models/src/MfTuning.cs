/*
 * Holds an MF tuning setting, can be passed as event arguments, and reports the same MFInfo model
 * id as MfInfo.
 */
using System;

namespace Models
{
    public class MfTuning : EventArgs, IModel, IEquatable<MfTuning>
    {
        public ModelId Id => ModelId.MFInfo;

        public double Frequency { get; set; }
        public string OperatingMode { get; set; }

        /// <summary>
        /// A zero frequency pairs with "Auto", while the frequency constructor sets "Manual", so
        /// the mode follows whichever constructor was used.
        /// </summary>
        public MfTuning()
        {
            Frequency = 0.0;
            OperatingMode = "Auto";
        }

        public MfTuning(double frequency)
        {
            Frequency = frequency;
            OperatingMode = "Manual";
        }

        public bool Equals(MfTuning other)
        {
            return Frequency == other.Frequency && OperatingMode == other.OperatingMode;
        }
    }
}
