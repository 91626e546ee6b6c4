/*
 * Treats the three fine time statuses, steering, plain and backup steering, as fine.
 */
namespace WelteRex
{
    public static class CommonEnumExtensions
    {
        public static bool IsFine(this TimeStatus status)
        {
            return status == TimeStatus.FineSteering || status == TimeStatus.Fine || status == TimeStatus.FineBackupSteering;
        }
    }
}
