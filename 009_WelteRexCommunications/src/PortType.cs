/*
 * Port codes whose numbers differ from PhysicalPort's for the same names. No member is zero, so
 * default(PortType) has no name.
 */
namespace WelteRexCommunications
{
    public enum PortType : int
    {
	    COM1      =   0x20,
		COM2      =   0x40,
		COM3      =   0x60,
		THISPORT  =   0xC0,
		USB1      =  1440,
		USB2      =  1696,
		USB3      =  1952,
		COM4      =  2976,
		ICOM1     =  4000,
		ICOM2     =  4256,
		ICOM3     =  4512,
		ICOM4     =  5536,
		COM5      =  6048,
		ICOM5     =  9888,
		ICOM6     = 10144,
		ICOM7     = 10400
    }
}
