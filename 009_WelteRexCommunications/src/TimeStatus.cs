namespace WelteRexCommunications
{
    /// <summary>
    /// Indicates the quality of the GPS time.
    /// </summary>
    /// <remarks>
    /// The majority of a receiver's operations require an accurate GPS time. Before the time is
    /// set, using data other than FINESTEERING may result in time tag errors of several seconds.
    /// Time is set using a coarse estimate of the clock offset, is resolved coarsely after a further
    /// set of measurements, and then a fine estimate of the clock offset is resolved, moving
    /// through the states set out in the enumeration below. It is often necessary and
    /// recommended to wait until the receiver has resolved time finely before operation.
    /// </remarks>
    public enum TimeStatus : int
    {
        /// <summary>Time validity is unknown</summary>
        Unknown = 20,

        /// <summary>Time is set approximately</summary>
        Approximate = 60,

        /// <summary>This time status is not used in this firmware version</summary>
        CoarseAdjusting = 80,

        /// <summary>Time is set coarsely</summary>
        Coarse = 100,

        /// <summary>Same as COARSE</summary>
        CoarseSteering = 120,

        /// <summary>Time has been set from the internal CMOS clock after power up. Time is not yet
        /// set from a measurement.</summary>
        FreeWheeling = 130,

        /// <summary>This time status is not used in this firmware version</summary>
        FineAdjusting = 140,

        /// <summary>Time is fine set and is using measurements to compute a time solution e.g. a
        /// valid POS/VEL log that is not COARSESTEERING or FREEWHEEL is being reported. It is
        /// worth noting that several of the bits in the status word of the log headers will only be
        /// cleared once the status of FINE is achieved.</summary>
        Fine = 160,

        /// <summary>Leap second decoding is done and time is set fine, enough measurements were
        /// taken to guarantee a time accuracy of 1 microsecond</summary>
        FineBackupSteering = 170,

        /// <summary>Same as FINE</summary>
        FineSteering = 180,

        /// <summary>This time status is not used in this firmware version</summary>
        SatTime = 200
    }
}
