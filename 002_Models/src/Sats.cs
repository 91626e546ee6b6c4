/*
 * Holds counts of satellites used and satellites tracked as plain integers.
 */
namespace Models
{
    public class Sats
    {
        public int NumberOfUsedSats
        {
            get; set;
        }

        public int NumberOfTrackedSats
        {
            get; set;
        }
    }
}
