/*
 * NONE is -1, so an unset PtpStatus defaults to TRANSMITTER, not NONE.
 */
namespace WelteRex.Messages
{
    public enum PtpStatus
    {
        NONE = -1,
        TRANSMITTER = 0,
        RECEIVER = 1,
        INITIALISING = 2,
        ERROR = 3
    }
}
