namespace DRReportDNC
{
    /// <summary>
    /// Property tags: the value type in the top four bits (PropertyType), the id in the low twelve.
    /// </summary>
    public enum PropertyTag : ushort
    {
        Unknown = 0,
        Name = 0x5001,
        ModifiedTime = 0x4002,
        Size = 0x3003,
        Flags = 0x2004,
        PercentRead = 0x1005,
        ThumbnailImage = 0x6006,
        PropSchemaVersion = 0x2007,
        /// <summary>An object list of media nodes.</summary>
        MatchSet = 0x6008,
        /// <summary>Legacy media ids: each a 2-byte byte length and that many UTF-16 bytes.</summary>
        MediaIds = 0x6009,

        // Properties of media nodes
        ItemId = 0x500A,
        ItemName = 0x500B,
        MediaLabel = 0x500C,
        MediaBarcode = 0x500D,
        MediaSetName = 0x500E,
        StreamId = 0x200F
    }
}
