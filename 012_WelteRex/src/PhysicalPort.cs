/*
 * Port codes with explicit, non-contiguous values; NoPort is zero, the default. COM4 is 19 while
 * COM3 is 3, so numeric order does not follow name order, and integers missing from the list have
 * no name.
 */
namespace WelteRex
{
    public enum PhysicalPort
    {
        NoPort = 0,
        COM1 = 1,
        COM2 = 2,
        COM3 = 3,
        ThisPort = 6,
        File = 7,
        All = 8,
        USB1 = 13,
        USB2 = 14,
        USB3 = 15,
        COM4 = 19,
        ETH1 = 20,
        IMU = 21,
        ICOM1 = 23,
        ICOM2 = 24,
        ICOM3 = 25,
        NCOM1 = 26,
        NCOM2 = 27,
        NCOM3 = 28,
        ICOM4 = 29,
        WCOM1 = 30,
        COM5 = 31,
        COM6 = 32,
        BT1 = 33,
        COM7 = 34,
        COM8 = 35,
        COM9 = 36,
        COM10 = 37,
        CCOM1 = 38,
        CCOM2 = 39,
        CCOM3 = 40,
        CCOM4 = 41,
        CCOM5 = 42,
        CCOM6 = 43,
        ICOM5 = 46,
        ICOM6 = 47,
        ICOM7 = 48,
        SCOM1 = 49,
        SCOM2 = 50,
        SCOM3 = 51,
        SCOM4 = 52
    }
}
