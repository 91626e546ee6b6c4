namespace WelteRex.Messages
{
    /// <summary>
    /// Two-state switch; 0 disables and 1 enables.
    /// </summary>
    public enum SWITCHFILTER
    {
        DISABLE = 0,
        ENABLE = 1
    }
}
