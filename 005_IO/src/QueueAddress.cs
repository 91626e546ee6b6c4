/*
 * Fixed message queue and exchange names, grouped per device. Each group has a queue name and an
 * exchange name, and most also have a bare name; the queue and exchange are the bare name plus
 * Queue or Exchange, e.g. OEM7700Queue. Fields are static readonly rather than const, so other
 * assemblies read the current values at run time instead of copies baked in when they were
 * compiled.
 */
namespace IO
{
    public static class QueueAddress
    {
        public static readonly string PrimaryGnssQ = "OEM7700Queue";
        public static readonly string PrimaryGnssEx = "OEM7700Exchange";
        public static readonly string PrimaryGnss = "OEM7700";

        public static readonly string SecondaryGnssQ = "OEM7600_1Queue";
        public static readonly string SecondaryGnssEx = "OEM7600_1Exchange";
        public static readonly string SecondaryGnss = "OEM7600_1";

        public static readonly string LBandQ = "OEM7600_2Queue";
        public static readonly string LBandEx = "OEM7600_2Exchange";
        public static readonly string LBand = "OEM7600_2";

        public static readonly string SystemsQ = "SystemsQueue";
        public static readonly string SystemsEx = "SystemsExchange";
        public static readonly string Systems = "Systems";

        public static readonly string HemisphereQ = "SBX4Queue";
        public static readonly string HemisphereEx = "SBX4Exchange";
        public static readonly string Hemisphere = "SBX4";
        
        public static readonly string RouterQ = "RouterQueue";
        public static readonly string RouterEx = "RouterExchange";
        public static readonly string Router = "Router";

        /// <summary>
        /// Only this group lacks a bare-name field.
        /// </summary>
        public static readonly string MoxaQ = "MoxaQueue";
        public static readonly string MoxaEx = "MoxaExchange";

        public static readonly string PcadlQ = "PCADLQueue";
        public static readonly string PcadlEx = "PCADLExchange";
        public static readonly string Pcadl = "PCADL";
    }
}
