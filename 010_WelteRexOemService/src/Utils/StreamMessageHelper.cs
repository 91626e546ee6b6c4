/*
 * Maps stream types and message names to receiver command text. It covers which messages a stream
 * type accepts, each message's full log name and trigger, the INTERFACEMODE line for a port and
 * card type, and the fixed heading setup commands. Every method is a pure mapping with no shared
 * state, so the order of calls does not matter.
 */
using System;
using Models;
using WelteRex.Messages;

namespace WelteRexOemService.Utils
{
    public static class StreamMessageHelper
    {
        /// <summary>
        /// Exact, case-sensitive whitelist per stream type; any stream type not listed returns
        /// false.
        /// </summary>
        public static bool IsMessageValidOf(this string msg, Stream.Data type)
        {
            switch (type)
            {
                case Stream.Data.SECONDARY_NMEA_OUT:
                {
                    // Same set as NMEA_OUT plus PASHR and INHDT.
                    return msg == "GGA" 
                           || msg == "GLL" 
                           || msg == "GRS"
                           || msg == "GSA" 
                           || msg == "GST" 
                           || msg == "GSV" 
                           || msg == "RMC" 
                           || msg == "VTG" 
                           || msg == "ZDA" 
                           || msg == "HDT"
                           || msg == "PASHR"
                           || msg == "INHDT";
                }

                case Stream.Data.NMEA_OUT:
                {
                    return msg == "GGA"
                           || msg == "GLL"
                           || msg == "GRS"
                           || msg == "GSA"
                           || msg == "GST"
                           || msg == "GSV"
                           || msg == "RMC"
                           || msg == "VTG"
                           || msg == "ZDA"
                           || msg == "HDT";
                }

                case Stream.Data.INS_OUT:
                {
                    return msg == "INSPVA"
                           || msg == "TSS1"
                           || msg == "HEAVE"
                           || msg == "DELAYEDHEAVE"
                           || msg == "SYNCHEAVE"
                           || msg == "INSSTDEV";
                }

                case Stream.Data.GnssASCII:
                    {
                        return msg == "BESTPOS" || msg == "BESTGPSPOS";
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        public static string GetFullMessage(this string msg)
        {
            // Names listed here get an "A" suffix, so INSPVA becomes INSPVAA. PASHR and INHDT pass
            // through unchanged, and any other name gets a "GP" prefix, so GGA becomes GPGGA.
            if (msg == "TSS1" ||
                msg == "HEAVE" ||
                msg == "INSPVA" ||
                msg == "DELAYEDHEAVE" ||
                msg == "SYNCHEAVE" ||
                msg == "INSSTDEV" ||
                msg == "BESTGPSPOS" ||
                msg == "BESTPOS")
            {
                return msg + "A";
            }
            else if (msg == "PASHR" ||
                msg == "INHDT")
            {
                return msg;
            }

            return "GP" + msg;
        }

        public static string GetTriggerOf(this string msg, int rate)
        {
            // HDT and HEAVE use event triggers and ignore rate.
            if (msg == "HDT")
            {
                return "ONCHANGED";
            }

            if (msg == "HEAVE")
            {
                return "ONNEW";
            }

            // BESTGPSPOS is capped at 20 per second, so rate 50 yields ONTIME 0.05 instead of
            // 0.02.
            if (msg == "BESTGPSPOS" && rate > 20)
            {
                return $"ONTIME {1.0 / 20}";
            }

            // The period is the reciprocal of rate, so rate 10 gives ONTIME 0.1. Rate 0 gives an
            // infinite period from double division instead of an exception.
            return $"ONTIME {1.0 / rate}";
        }

        public static string GetInterfaceMode(this Stream stream, CardType cardType)
        {
            // Both modes stay NONE unless the stream type sets one, so unlisted types produce a
            // NONE NONE command.
            var receiveMode = "NONE";
            var transmitMode = "NONE";

            switch (stream.Type)
            {
                case Stream.Data.VRTCM_IN:
                {
                    receiveMode = "LORLERIX_RTCM";
                    break;
                }
                case Stream.Data.VRTCM_OUT:
                {
                    transmitMode = "RTCM";
                    break;
                }
                case Stream.Data.RTCMV2_IN:
                {
                    receiveMode = "RTCM";
                    break;
                }
                case Stream.Data.RTCMV3_IN:
                {
                    receiveMode = "RTCMv3";
                    break;
                }
                case Stream.Data.CMR_IN:
                {
                    receiveMode = "CMR";
                    break;
                }
                case Stream.Data.WELTEREXX_IN:
                {
                    receiveMode = "WELTEREXX";
                    break;
                }
                case Stream.Data.LORLERIXSECURE_IN:
                {
                    receiveMode = "LORLERIX";
                    break;
                }
                case Stream.Data.RTCMV3_OUT:
                {
                    // RTCMV3_OUT and IMU return placeholder text at once and skip the port
                    // handling below.
                    return "~~UNKNOWN INTERFACEMODE~~RTCMv3_OUT~~";
                }
                case Stream.Data.IMU:
                {
                    return "~~UNKNOWN INTERFACEMODE~~IMU~~";
                }
                case Stream.Data.SECONDARY_NMEA_OUT:
                case Stream.Data.LBandNMEA:
                case Stream.Data.NMEA_OUT:
                case Stream.Data.INS_OUT:
                case Stream.Data.GnssASCII:
                case Stream.Data.HeadingNMEA:
                {
                    transmitMode = "WELTEREX";
                    break;
                }
                case Stream.Data.EXT_LOG_OUT:
                {
                    // Only on an ICOM port does EXT_LOG_OUT return early, with WELTEREX in both
                    // positions and ON last. On other ports it falls through to the port handling
                    // with both modes NONE.
                    if (stream.Port.IsICom())
                    {
                        return $"INTERFACEMODE {stream.Port} WELTEREX WELTEREX ON";
                    }

                    break;
                }
            }

            // This check runs before the COM3 and USB2 ones. On an OEM7600_1 card a COM1 stream is
            // written as COM2, keeping both modes.
            if (cardType == CardType.OEM7600_1 && stream.Port == Port.COM1)
            {
                return $"INTERFACEMODE COM2 {receiveMode} {transmitMode} OFF";
            }
            else if (stream.Port == Port.COM3)
            {
                // A COM3 stream is written as COM5 with WELTEREX receive on an OEM7700 card, and
                // otherwise as COM1 with TCOM2 in the receive position. Either way the stream's
                // own receive mode is dropped.
                if (cardType == CardType.OEM7700)
                {
                    return $"INTERFACEMODE COM5 WELTEREX {transmitMode} OFF";
                }

                return $"INTERFACEMODE COM1 TCOM2 {transmitMode} OFF";
            }
            else if (stream.Port == Port.USB2)
            {
                // USB2 always transmits WELTEREX, whatever transmit mode the stream type picked.
                return $"INTERFACEMODE USB2 {receiveMode} WELTEREX OFF";
            }

            // The port enum name goes straight into the command, so NMEA_OUT on COM2 gives
            // INTERFACEMODE COM2 NONE WELTEREX OFF.
            return  $"INTERFACEMODE {stream.Port} {receiveMode} {transmitMode} OFF";
        }

        public static bool IsICom(this Port port)
        {
            // True for ICOM1 through ICOM7 only.
            return port == Port.ICOM1 || 
                   port == Port.ICOM2 || 
                   port == Port.ICOM3 || 
                   port == Port.ICOM4 || 
                   port == Port.ICOM5 || 
                   port == Port.ICOM6 ||
                   port == Port.ICOM7;
        }

        public static string[] GetHeadingEnableCommands(int rate)
        {
            // Returns three commands in this order: log WELTEREXXOBS on COM4 with period 1/rate,
            // set COM4 to 230400 baud, then enable the moving base station. Rate 0 gives an
            // infinite period, as in GetTriggerOf.
            return new[]
            {
                $"LOG COM4 WELTEREXXOBS ONTIME {1.0 / rate}",
                "SERIALCONFIG COM4 230400 N 8 1 N ON",
                "MOVINGBASESTATION ENABLE"
            };
        }

        public static bool TrackSignalStatus(this TrackSV.CONDITION condition)
        {
            bool result;

            // Only ALWAYS maps to true; every other condition maps to false.
            if (condition == TrackSV.CONDITION.ALWAYS)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
    }
}
