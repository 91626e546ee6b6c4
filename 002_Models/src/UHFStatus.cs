/*
 * Holds UHF Strength and LastData readings as integers, both starting at 0.
 */
namespace Models
{
    public class UHFStatus
    {
        public int Strength { get; set; }
        public int LastData { get; set; }

        public UHFStatus()
        {
            Strength = 0;
            LastData = 0;
        }
    }
}
