/*
 * Pairs a PPP mode with the card type it applies to.
 */
namespace Models
{
    public struct PPPModeStruct
    {
        public PPPMode Mode { get; set; }
        public CardType CardType { get; set; }
    }
}
