namespace WelteRex
{
    /// <summary>
    /// Implicit values from declaration order: Binary is 0 and ASCII is 1.
    /// </summary>
    public enum CommandType
    {
        Binary,
        ASCII
    }
}
