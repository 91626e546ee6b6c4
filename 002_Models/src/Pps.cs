/*
 * Holds pulse-per-second control, polarity and pulse width, identified as the PPSCtrl model and
 * compared on all three.
 */
using System;

namespace Models
{
    public class Pps : IModel, IEquatable<Pps>
    {
        public ModelId Id => ModelId.PPSCtrl;

        public PPSControl Control { get; set; }
        public PPSPolarity Polarity { get; set; }
        public int PulseWidth { get; set; }

        /// <summary>
        /// Defaults to disabled with positive polarity and width 10; the two-argument constructor
        /// always enables the output.
        /// </summary>
        public Pps()
        {
            Control = PPSControl.DISABLE;
            Polarity = PPSPolarity.POSITIVE;
            PulseWidth = 10;
        }

        public Pps(PPSPolarity polarity, int pulseWidth)
        {
            Control = PPSControl.ENABLE;
            Polarity = polarity;
            PulseWidth = pulseWidth;
        }

        public bool Equals(Pps other)
        {
            return Control == other.Control && Polarity == other.Polarity && PulseWidth == other.PulseWidth;
        }
    }
}
