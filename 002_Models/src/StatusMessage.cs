/*
 * Groups a full status snapshot into one object made of small nested classes. It covers health,
 * position and its accuracy, dilution of precision, course, satellites used, correction and
 * subscription lists, spoofing and interference flags, and INS and GNSS attitude with accuracy.
 * The constructor creates every nested object, so a fresh StatusMessage can be filled field by
 * field without null checks on its parts. Corr and Sub also start with empty lists, so the whole
 * tree begins with no null references.
 */
using System.Collections.Generic;

namespace Models
{
    public class StatusMessage
    {
        public int Health { get; set; }
        public Pos Pos { get; set; }
        public PosAcc PosAcc { get; set; }
        public Dop Dop { get; set; }
        public Course Course { get; set; }
        public Sat Sat { get; set; }
        public Corr Corr { get; set; }
        public Grit Grit { get; set; }
        public InsAtt InsAtt { get; set; }
        public InsAttAcc InsAttAcc { get; set; }
        public GnAtt GnAtt { get; set; }
        public GnAttAcc GnAttAcc { get; set; }
        public Sub Sub { get; set; }
        public StatusMessage()
        {
            this.Pos = new Pos();
            this.PosAcc = new PosAcc();
            this.Dop = new Dop();
            this.Course = new Course();
            this.Sat = new Sat();
            this.Corr = new Corr();
            this.Grit = new Grit();
            this.InsAtt = new InsAtt();
            this.InsAttAcc = new InsAttAcc();
            this.GnAtt = new GnAtt();
            this.GnAttAcc = new GnAttAcc();
            this.Sub = new Sub();
        }
    }

    public class Pos
    {
        public double Lat { get; set; }

        public double Lon { get; set; }

        public double Hgt { get; set; }

        /// <summary>
        /// The position type is kept as an int rather than the PositionType enum, so any integer
        /// can be stored here.
        /// </summary>
        public int Type { get; set; }
    }

    public class PosAcc
    {
        public double Hzsd { get; set; }

        public double Vsd { get; set; }
    }

    public class Dop
    {
        public double Hdop { get; set; }

        public double Vdop { get; set; }

        public double Pdop { get; set; }
    }

    public class Course
    {
        public double Sog { get; set; }

        public double Cog { get; set; }
    }

    public class Sat
    {
        public int Used { get; set; }
    }

    public class Corr
    {
        /// <summary>
        /// Starts empty, so callers can add entries without first creating the list.
        /// </summary>
        public List<int> Stat { get; set; } = new List<int>();
    }

    public class Grit
    {
        public bool Spoofing { get; set; }
        public bool Interference { get; set; }
    }

    public class InsAtt
    {
        public double Pitch { get; set; }

        public double Roll { get; set; }

        public double Heading { get; set; }

        public int Align { get; set; }
    }

    public class InsAttAcc
    {
        public double HeadingSD { get; set; }
    }

    public class GnAtt
    {
        public double Heading { get; set; }
    }

    public class GnAttAcc
    {
        public double HeadingSD { get; set; }
    }

    public class Sub
    {
        public List<int> Service { get; set; } = new List<int>();
    }
}
