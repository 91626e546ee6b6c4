namespace Models
{
    //Filter IDs can only be between 0 and 1
    public enum FilterId
    {
        /// <summary>
        /// Only these two slot values are defined, so a cast int outside 0 to 1 gives an unnamed
        /// value.
        /// </summary>
        PF0 = 0,
        PF1 = 1,
    }
}
