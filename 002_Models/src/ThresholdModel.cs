/*
 * Pairs a threshold value with its kind; HDOP is the only ThresholdType member.
 */
namespace Models
{
    public struct ThresholdModel
    {
        public double Threshold { get; set; }

        public ThresholdType ThresholdType { get; set; }
    }
}
