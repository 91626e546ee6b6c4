/*
 * Log trigger modes, numbered implicitly from ONNEW (0) to ONMARK (5).
 */
namespace WelteRexCommunications
{
    public enum LogTrigger: int
    {
        ONNEW,
        ONCHANGED,
        ONTIME,
        ONNEXT,
        ONCE,
        ONMARK
    }
}
