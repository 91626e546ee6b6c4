namespace WelteRex
{
    /// <summary>
    /// Implicit values from declaration order: Binary is 0 and ASCII is 1.
    /// </summary>
    public enum CommandType
    {
        Binary,
        ASCII,
        // A binary command whose answer is an ASCII <OK.
        WAIT_FOR_OK = ASCII
    }
}
