/*
 * Message formats numbered implicitly 0 to 2 in listed order; reordering changes values.
 */
namespace WelteRex
{
    public enum MessageType
    {
        Binary,
        ASCII,
        AbbreviatedASCII
    }
}
