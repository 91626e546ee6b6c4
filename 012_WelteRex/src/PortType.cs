/*
 * Port codes in hexadecimal; no member is zero, so an unset PortType names no port, and COM1 to
 * COM3 step by 0x20.
 */
namespace WelteRex
{
    public enum PortType
    {
        COM1 = 0x20, 
        COM2 = 0x40,
        COM3 = 0x60,
        THISPORT = 0xC0,
        USB1 = 0x5A0,
        USB2 = 0x6A0,
        USB3 = 0x7A0,
        COM4 = 0xBA0,
        ICOM1 = 0xFA0,
        ICOM2 = 0x10A0,
        ICOM3 = 0x11A0,
        ICOM4 = 0x15A0,
        COM5 = 0x17A0,
        ICOM5 = 0x26A0,
        ICOM6 = 0x27A0,
        ICOM7 = 0x28A0
    }
}
