/*
 * Groups satellite data for five constellations with the HDOP, VDOP and PDOP values.
 */
namespace Models
{
    public class Gnss
    {
        public Sats GPS { get; set; }
        public Sats GLO { get; set; }
        public Sats GAL { get; set; }
        public Sats BDS { get; set; }
        public Sats QZSS { get; set; }

        public double HDOP { get; set; }
        public double VDOP { get; set; }
        public double PDOP { get; set; }

        /// <summary>
        /// Allocates all five Sats objects so none is null after construction; the three DOP values
        /// start at zero.
        /// </summary>
        public Gnss()
        {
            GPS = new Sats();
            GLO = new Sats();
            GAL = new Sats();
            BDS = new Sats();
            QZSS = new Sats();
        }
    }
}
