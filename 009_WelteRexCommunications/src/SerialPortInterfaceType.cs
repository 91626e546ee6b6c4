/*
 * Serial port interface modes stored as int values with gaps, written as a mix of hexadecimal and
 * decimal literals. None is zero and the default. IMU here (7) has no numeric link to
 * PhysicalPort.IMU (21), despite the shared name.
 */
namespace WelteRexCommunications
{
    public enum SerialPortInterfaceType : int
    {
        None = 0x00,
        WelteRex = 0x01,
        RTCM = 0x02,
        RTCA = 0x03,
        CMR = 0x04,
        IMU = 0x07,
        RTCMNoCR = 0x08,
        TCOM1 = 0x0A,
        TCOM2 = 0x0B,
        TCOM3 = 0x0C,
        TAUX = 0x0D,
        RTCMv3 = 0x0E,
        WelteRexBinary = 0x0F,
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
