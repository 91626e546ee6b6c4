/*
 * Holds an L-band beam name and setting, identified as the LbandBeam model, plus two nested value
 * types that pair an HDR mode or a beam name with a card type.
 */
using System;

namespace Models
{
    public class LBandBeam : IModel
    {
        public ModelId Id => ModelId.LbandBeam;

        public string Beam { get; set; }
        public string BeamSetting { get; set; }
        /// <summary>
        /// Starts both strings empty rather than null.
        /// </summary>
        public LBandBeam()
        {
            Beam = "";
            BeamSetting = "";
        }

        public struct LBandHdrMode : IEquatable<LBandHdrMode>
        {
            public bool Mode { get; set; }
            public CardType CardType { get; set; }

            public bool Equals(LBandHdrMode other)
            {
                return Mode == other.Mode
                    && CardType == other.CardType;
            }
        }

        public struct LBandBeam_Beam : IEquatable<LBandBeam_Beam>
        {
            public string Beam { get; set; }
            public CardType CardType { get; set; }

            public bool Equals(LBandBeam_Beam other)
            {
                // Uses string ==, which compares text ordinally and treats two nulls as equal.
                return Beam == other.Beam
                    && CardType == other.CardType;
            }
        }
    }
}
