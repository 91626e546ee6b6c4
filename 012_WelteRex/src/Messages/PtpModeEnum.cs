/*
 * PTP mode codes with explicit values; zero, the default, is DISABLE.
 */
namespace WelteRex.Messages
{
    public enum PtpModeEnum
    {
        DISABLE = 0,
        ENABLE = 3,
        ENABLE_FINETIME = 4
    }
}
