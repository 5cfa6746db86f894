/*
 * One node of a report, filled by ReportItemEnumerator. That enumerator matches each property name
 * against tag names, so renaming a property, except through its tagNames table, stops it being
 * filled. Nullable members stay null when the node lacks the tag, or when PercentRead holds bad
 * data. ItemId and Type are set from the node itself rather than from tags.
 */
using System;
using System.Diagnostics;

namespace Norrelix.Models
{
    [DebuggerDisplay("Id = {ItemId}, Type = {Type}, Name = {Name}")]
    public class ReportItem
    {
        public string Type { get; set; }

        /// <summary>
        /// Node handle; the enumerator constructor passes it back to GetNode to locate the node.
        /// </summary>
        public ulong ItemId { get; set; }

        public string Name { get; set; }

        public DateTime? CreateTime { get; set; }

        public DateTime? ModifiedTime { get; set; }

        public DateTime? AccessTime { get; set; }

        public DateTime? BackupTime { get; set; }

        public DateTime? DeleteTime { get; set; }

        public DateTime? ExpirationTime { get; set; }

        public byte? LegalHold { get; set; }

        public byte? BackupResult { get; set; }

        public ulong? LegacyId { get; set; }

        public byte[] ThumbnailImage { get; set; }

        public ulong? Size { get; set; }

        public uint? Flags { get; set; }

        /// <summary>
        /// Capped at 100 by the enumerator after it is read.
        /// </summary>
        public byte? PercentRead { get; set; }

        public byte[] MediaIndexes { get; set; }

        public string Owner { get; set; }

        public string BackupType { get; set; }

        public string ClientName { get; set; }

        /// <summary>
        /// Parsed from the MatchSet tag; the matching legacy list comes from MediaIds.
        /// </summary>
        public MediaNode[] MediaSet { get; set; }

        public MediaNode[] LegacyMediaIds { get; set; }

        public string BackupServerName { get; set; }

        public string BackupServerLocation { get; set; }

        public string BackupSoftwareVersion { get; set; }

        public string ClientOS { get; set; }

        public uint? PropertySchemaVersion { get; set; }

        public uint? MediaGroupId { get; set; }

        public string MediaLabel { get; set; }

        public string MediaBarcode { get; set; }

        public string MediaSetName { get; set; }
    }
}
