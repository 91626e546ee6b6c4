/*
 * Explicit PTP profile codes; 4 and 5 have no member, and zero is PTP_UDP.
 */
namespace WelteRex.Messages
{
    public enum PtpProfileEnum
    {
        PTP_UDP = 0,
        PTP_UDP_PEER = 1,
        PTP_ETH = 2,
        PTP_ETH_PEER = 3,
        ITUT = 6
    }
}
