/*
 * Two enable switches with identical values spelled differently; zero disables in both.
 */
namespace WelteRex.Messages
{
    public enum SWITCHFILTER
    {
        DISABLE = 0,
        ENABLE = 1
    }

    public enum SwitchFilter
    {
        DISABLE = 0,
        ENABLE = 1
    }
}
