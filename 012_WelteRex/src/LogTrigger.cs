/*
 * Log trigger names numbered implicitly from zero, so reordering members changes their values.
 */
namespace WelteRex
{
    public enum LogTrigger
    {
        ONNEW,
        ONCHANGED,
        ONTIME,
        ONNEXT,
        ONCE,
        ONMARK
    }
}
