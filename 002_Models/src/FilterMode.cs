namespace Models
{
    //Model of Filter Modes
    public enum FilterMode
    {
        /// <summary>
        /// NONE is 2, not 0, so a default FilterMode means notch filter.
        /// </summary>
        NOTCHFILTER = 0,
        BANDPASSFILTER = 1,
        NONE = 2 //Filter is not active
    }
}
