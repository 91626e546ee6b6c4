/*
 * Holds an HDR frequency band, an on/off mode and a card type; two instances are equal when all
 * three match.
 */
using System;

namespace Models
{
    public class HdrMode : IEquatable<HdrMode>
    {
        public HDRFrequencyBand Frequency { get; set; }
        public bool Mode { get; set; }
        public CardType CardType { get; set; }

        public bool Equals(HdrMode other)
        {
            return Frequency.Equals(other.Frequency) &&
                Mode.Equals(other.Mode) &&
                this.CardType.Equals(other.CardType);
        }
    }
}
