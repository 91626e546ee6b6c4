/*
 * Holds correction-source state: a tracked beam with its card type, name and CNo, plus access,
 * sync, RTK and SBAS status values.
 */
namespace Models
{
    public struct TrackedBeam
    {
        public CardType CardType { get; set; }
        public string BeamName { get; set; }
        public double CNo { get; set; }
        // Constructor sets values based on given parameters
        public TrackedBeam(CardType cardType, string name, double cNo)
        {
            this.CardType = cardType;
            BeamName = name;
            CNo = cNo;
        }
    }
    /// <summary>
    /// A plain property bag with no equality or defaults, so every member starts at its type's
    /// default.
    /// </summary>
    public class Corrections
    {
        public bool Access { get; set; }
        public SyncStatus Sync { get; set; }

        public bool RTKAvailable { get; set; }
        public int RTKSourceId { get; set; }
        public double RTKCorrectionLatency { get; set; }

        public bool SBASTracked { get; set; }
        public int SBASPRN { get; set; }
        public double SBASSignalStrength { get; set; }
    }
}
