/*
 * Chooses the PTP or UTC time scale; the default value zero is PTP_TIME.
 */
namespace WelteRex.Messages
{
    public enum TimeScaleEnum
    {
        PTP_TIME = 0,
        UTC_TIME = 1
    }
}
