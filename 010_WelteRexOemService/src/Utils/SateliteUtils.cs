/*
 * Classifies BeiDou satellite IDs into two groups with switch tables. The two sets are disjoint
 * and together cover every ID from 1 to 62, so for any ID in that range exactly one method returns
 * true, while IDs outside it, such as 0 or 63, return false from both.
 */
namespace WelteRexOemService.Utils
{
    public class SateliteUtils
    {
        /// <summary>
        /// For example, svid 31 falls in the gap between the first two runs and returns false here,
        /// while 32 returns true.
        /// </summary>
        public static bool IsBeidouPhase3(int svid)
        {
            switch (svid)
            {
                // B19-B30, B32-B37, and B41-B46 are all Phase 3
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Within 1 to 62 this is the complement of IsBeidouPhase3: svid 40 gives true here and
        /// false there, while svid 41 gives the reverse.
        /// </summary>
        public static bool IsBeidouIgnored(int svid)
        {
            switch (svid)
            {
                // B01-B18 and B31, B38-40, and B47-62 are all ignored
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 31:
                case 38:
                case 39:
                case 40:
                case 47:
                case 48:
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 56:
                case 57:
                case 58:
                case 59:
                case 60:
                case 61:
                case 62:
                    return true;
                default:
                    return false;
            }
        }
    }
}
