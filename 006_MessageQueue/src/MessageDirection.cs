namespace MessageQueue
{
    /// <summary>
    /// Marks whether a message reads a value or writes one.
    /// </summary>
    public enum MessageDirection
    {
        GET,
        SET
    }
}
