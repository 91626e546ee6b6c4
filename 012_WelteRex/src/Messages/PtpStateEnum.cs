/*
 * PTP state codes start at one, so the default value zero names no member.
 */
namespace WelteRex.Messages
{
    public enum PtpStateEnum
    {
        INITIALIZING = 1,
        FAULTY = 2,
        DISABLED = 3,
        LISTENING = 4,
        PRE_MASTER = 5,
        MASTER = 6,
        PASSIVE = 7,
        UNCALIBRATED = 8,
        SLAVE = 9
    }
}
