/*
 * Describes a user beam by Frequency, Bitrate and CardType, which default to 0, 0 and OEM7700;
 * Equals compares all three.
 */
using System;

namespace Models
{
    public class UserBeam : IModel,IEquatable<UserBeam>
    {
        public ModelId Id => ModelId.UserBeam;
        
        public uint Frequency { get; set; }

        public uint Bitrate { get; set; }

        /// <summary>
        /// OEM7700 is the zero value of CardType, so the constructor's choice matches the enum
        /// default.
        /// </summary>
        public CardType CardType { get; set; }

        public UserBeam()
        {
            Frequency = 0;
            Bitrate = 0;
            CardType = CardType.OEM7700;
        }

        public bool Equals(UserBeam other)
        {
            return (Frequency == other.Frequency)
                && (Bitrate == other.Bitrate)
                && (CardType == other.CardType);
        }
    }
}
