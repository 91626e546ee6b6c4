/*
 * Declares ten direction values; SET and Set are separate members.
 */
namespace MessageQueue
{
    public enum MessageDirection
    {
        GET,
        SET,
        Request,
        Response,
        Set,
        Command,
        READ,
        WRITE,
        Input,
        Output
    }
}
