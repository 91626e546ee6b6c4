/*
 * Describes one data stream on a port by its Data kind and free-form options. StreamConfiguration
 * carries the same port and kind with options held as a JSON object.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Models
{
    public class Stream : IEquatable<Stream>
    {
        /// <summary>
        /// NONE is -1, so the zero default is VRTCM_IN; the last four members follow EXT_LOG_OUT as
        /// 23 to 26.
        /// </summary>
        public enum Data { NONE = -1, VRTCM_IN, VRTCM_OUT, RTCMV2_IN, RTCMV3_IN = 4, RTCMV3_OUT, IMU, CMR_IN, NMEA_OUT = 9,
            TRINAV_OUT = 11, UKOOA_OUT = 13, INS_OUT = 15, WELTEREXX_IN = 17, LORLERIXSECURE_IN = 19, OTHER_OUT = 20,
            SECONDARY_NMEA_OUT = 21, EXT_LOG_OUT = 22,
            LBandNMEA, GnssASCII, RtkNMEA, HeadingNMEA };

        public Port Port { get; set; }

        public Data Type { get; set; }

        public object Options { get; set; }

        /// <summary>
        /// Options are compared only when this instance's Options is set; when it is null, port and
        /// type alone decide the result.
        /// </summary>
        public bool Equals(Stream other)
        {
            return (Port == other.Port)
              && (Type == other.Type)
              && ((Options == null) || (Options.Equals(other.Options)));
        }
    }
    public class StreamConfiguration
    {
        public Port Port { get; set; }

        public Stream.Data Type { get; set; }

        public JObject Options { get; set; }
    }
}
