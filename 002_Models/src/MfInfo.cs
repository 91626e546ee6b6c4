/*
 * Holds MF status values (rate, frequency, signal-to-noise, strength, WER, beacon id, health, AGC
 * and availability) and is identified as the MFInfo model.
 */
namespace Models
{
    public class MfInfo : IModel
    {
        public ModelId Id => ModelId.MFInfo;

        public int TransmissionRate { get; set; }
        public double Frequency { get; set; }
        public double SnRatio { get; set; }
        public double SignalStrength { get; set; }
        public int WER { get; set; }
        public int BeaconID { get; set; }
        public int Health { get; set; }
        public int AGC { get; set; }
        public bool Available { get; set; }

        /// <summary>
        /// Zeros every numeric field; Available is not set here and stays false.
        /// </summary>
        public MfInfo()
        {
            TransmissionRate = 0;
            Frequency = 0.0;
            SnRatio = 0.0;
            SignalStrength = 0.0;
            WER = 0;
            BeaconID = 0;
            Health = 0;
            AGC = 0;
        }
    }
}
