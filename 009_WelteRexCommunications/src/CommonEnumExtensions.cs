/*
 * Treats exactly three TimeStatus values as fine; every other value, including ones not listed,
 * returns false.
 */
namespace WelteRexCommunications
{
    public static class CommonEnumExtensions
    {
        public static bool IsFine(this TimeStatus status)
        {
            switch (status)
            {
                case TimeStatus.Fine:
                case TimeStatus.FineSteering:
                case TimeStatus.FineBackupSteering:
                    return true;
            }
            return false;
        }
    }
}
