namespace SystemsService.IO
{
    /// <summary>
    /// The unit's GPIO lines by their sysfs number (/sys/class/gpio/gpioN/value). The reset lines
    /// are active low; the antenna supplies are on while high. 505 is the latch (GPIOHandler).
    /// </summary>
    public enum GPIO
    {
        GNSS1_nRESET_IN = 496,
        GNSS2_nRESET = 497,
        LBAND_nRESET = 498,
        BEACON_nRESET = 499,
        EN_ANTPWR_GNSS1 = 500,
        EN_ANTPWR_GNSS2 = 501,
        EN_ANTPWR_LBAND = 502,
        EN_ANTPWR_BEACON = 503,
    }

    /// <summary>
    /// The cards CardHandler can reset.
    /// </summary>
    public enum Card
    {
        GNSS1,
        GNSS2,
        LBAND,
        SBX,
    }
}
