namespace WelteRex.Messages
{
    /// <summary>
    /// Wire codes start at 1 and skip 5, so no member has the value 0.
    /// </summary>
    public enum SOURCESTATUS
    {
        FROM_NVM = 1,
        CALIBRATING = 2,
        CALIBRATED = 3,
        FROM_COMMAND = 4,
        FROM_DUAL_ANT = 6,
        INS_CONVERGING = 7,
        INSUFFICIENT_SPEED = 8,
        HIGH_ROTATION = 9
    }
}
