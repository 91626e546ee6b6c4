/*
 * Declares the one member that queue messages implement: a MessageType tag that identifies the
 * message.
 */
namespace MessageQueue
{
    public interface IMessage
    {
        MessageType Type { get; }
    }
}
