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

    /// <summary>
    /// There is no value 5, so a raw 5 converts to an unnamed SourceStatus.
    /// </summary>
    public enum SourceStatus
    {
        FROM_NVM=1, // Alignment data from non-volatile memory
        CALIBRATING=2, // Aligning
        CALIBRATED=3, // Aligned
        FROM_COMMAND=4, // From an MKA,dbx, or ams input
        FROM_DUAL_ANT=6, // From corrected RTK
        INS_CONVERGING=7, // From uncorrected RTK
        INSUFFICIENT_SPEED=8, // Valid data is not available, vehicle is moving too slowly to provide a valid IMU alignment.
        HIGH_ROTATION=9 // Above maximum towing angle thresholds. Alignment cannot be performed.
    }
}
