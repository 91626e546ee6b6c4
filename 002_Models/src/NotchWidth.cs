/*
 * Lists notch widths as codes 0 to 3, with NONE as -1.
 */
namespace Models
{
    //Model of NotchWidth
    public enum NotchWidth
    {
            NONE = -1,
            MHZ_0_15 = 0,
            MHZ_0_5 = 1,
            MHZ_1 = 2,
            MHZ_2_5 = 3,
    }
}
