namespace DRReportDNC
{
    /// <summary>
    /// The value type of a property, held in the top four bits of its tag.
    /// </summary>
    public enum PropertyType : ushort
    {
        Byte = 1,
        Uint32 = 2,
        Uint64 = 3,
        DateTime = 4,
        String = 5,
        Binary = 6
    }
}
