/*
 * Holds one position solution: solution type and status, latitude, longitude and height, heading
 * with its availability flag and deviation, UTC time, quality values, and flags for INS aiding and
 * for RTK, DGNSS and PPP availability.
 */
using System;

namespace Models
{
    public class Position
    {
        public SolutionType SolType { get; set; }
        public SolutionStatus SolStatus { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Height { get; set; }
        public double Heading { get; set; }
        public bool HeadingAvailable { get; set; }
        public double HeadingSD { get; set; }

        public DateTime UTCTime { get; set; }
        public double TwoDStdDev { get; set; }
        public bool INSAided { get; set; }

        public bool RTKAvailable { get; set; }
        public bool DGNSSAvailable { get; set; }
        public bool PPPAvailable { get; set; }
        public int RTKId { get; set; }
        public float VerticalSD { get; set; }
    }
}
