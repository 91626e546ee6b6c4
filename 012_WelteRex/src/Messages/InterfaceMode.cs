/*
 * Decodes a port interface mode message: the port, the receive and transmit types, and a responses
 * flag.
 */
using System;

namespace WelteRex.Messages
{
    public class InterfaceMode
    {
        public readonly PhysicalPort port;
        public readonly Type receive;
        public readonly Type transmit;
        public readonly bool responses;

        public InterfaceMode(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.InterfaceMode)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            port = message.getEnum<PhysicalPort>();
            receive = message.getEnum<Type>();
            transmit = message.getEnum<Type>();
            // Only an enum value of exactly 1 sets responses; any other value leaves it false.
            responses = message.getEnum() == 1;
        }

        /// <summary>
        /// Receive and transmit share this code set, so a value added here becomes valid for both
        /// directions. The numbers are payload codes and are not contiguous, so they must be kept
        /// as they are.
        /// </summary>
        public enum Type
        {
            None = 0,
            WelteRex = 1,
            RTCM = 2,
            RTCA = 3,
            CMR = 4,
            IMU = 7,
            RTCMNoCR = 8,
            TCOM1 = 10,
            TCOM2 = 11,
            TCOM3 = 12,
            TAUX = 13,
            RTCMv3 = 14,
            WelteRexBinary = 15,
            Generic = 18,
            iMARIMU = 19,
            MRTCA = 20,
            KVHIMU = 23,
            Auto = 27,
            WelteRexX = 35,
            KVH1750IMU = 41,
            LORLERIX = 42,
            TCCOM1 = 46,
            TCCOM2 = 47,
            TCCOM3 = 48,
            WelteRexMinBinary = 49,
            TCCOM4 = 50,
            TCCOM5 = 51,
            TCCOM6 = 52,
            LorlerixRTCM = 55,
            TSCOM1 = 60,
            TSCOM2 = 61,
            TSCOM3 = 62,
            TSCOM4 = 63,
            Lua = 64
        }
    }
}
