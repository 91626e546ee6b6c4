/*
 * Message encodings numbered implicitly 0 to 2, so the default is Binary.
 */
namespace WelteRexCommunications
{
    public enum MessageType : int
    {
        Binary,
        ASCII,
        AbbreviatedASCII
    }
}
