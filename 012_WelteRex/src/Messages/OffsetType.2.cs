namespace WelteRex.Messages
{
    /// <summary>
    /// The values are not consecutive, so a raw code must match one of them exactly.
    /// </summary>
    public enum OffsetType
    {
        ANT1 = 1,
        ALIGN = 8,
        RBV = 11
    }
}
