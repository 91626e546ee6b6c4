/*
 * Two enums carry the same offset codes under different spellings; neither has zero.
 */
namespace WelteRex.Messages
{
    public enum OFFSETTYPE
    {
        ANT1 = 1,
        ALIGN = 8,
        RBV = 11
    }

    public enum OffsetType
    {
        ANT1 = 1,
        ALIGN = 8,
        RBV = 11
    }
}
