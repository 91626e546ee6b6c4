namespace WelteRex.Messages
{
    /// <summary>
    /// Wire codes for an on/off setting: 0 turns it off, 1 turns it on.
    /// </summary>
    public enum SwitchFilter
    {
        DISABLE = 0,
        ENABLE = 1
    }
}
