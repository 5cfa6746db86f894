/*
 * Builds the fixture report the Norrelix tests read. Write opens a Report in the given folder and
 * adds a session step node carrying a schema version, a media id blob and a two-item match set. It
 * then hangs folder and file nodes under the session through Entry, chaining each sibling after
 * the one before it. MediaIds packs id strings into the length-prefixed blob the session stores.
 */
using System;
using System.Text;
using DRReportDNC;

namespace Tests.Norrelix
{
    /// <summary>
    /// Writes the reports the Norrelix tests read:
    /// a session "\" (schema 2, a match set of two media, legacy media ids "AB" and "C") holding
    ///   docs\ with a.txt (good, 1000), b.bin (40% read, 300), c.dat (deleted: repaired, 20),
    ///         d.jpg (signature checked and matched, 2048) and folder sub\ with e.txt (good, 7);
    ///   readme.md (good, 5);
    /// and a top-level file loose.txt (good, 1).
    /// </summary>
    internal static class Sample
    {
        public static readonly DateTime Modified = new DateTime(2024, 5, 6, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The node is placed after previous among parent's children, so passing the last sibling
        /// keeps creation order, and a null previous makes it the first child. When flag bit 0x2 is
        /// set, as for docs and sub, size and percent are left unset.
        /// </summary>
        public static INode Entry(IReport report, INode parent, INode previous, string name, uint flags, ulong size = 0, byte percent = 100)
        {
            var node = report.CreateNode(parent, previous);
            node.SetProperty(PropertyTag.Name, name);
            node.SetProperty(PropertyTag.Flags, flags);
            node.SetProperty(PropertyTag.ModifiedTime, Modified);
            if ((flags & 0x2) == 0)
            {
                node.SetProperty(PropertyTag.Size, size);
                node.SetProperty(PropertyTag.PercentRead, percent);
            }
            node.Save();
            return node;
        }

        public static byte[] MediaIds(params string[] ids)
        {
            var blob = new System.Collections.Generic.List<byte>();
            foreach (var id in ids)
            {
                var text = Encoding.Unicode.GetBytes(id);
                // Each id becomes its UTF-16 bytes preceded by their byte count as a two-byte
                // value in machine byte order. "AB" gives a count of 4 and then 4 bytes, and "C"
                // gives 2 and then 2 bytes, so the blob is 10 bytes in all.
                blob.AddRange(BitConverter.GetBytes((ushort)text.Length));
                blob.AddRange(text);
            }
            return blob.ToArray();
        }

        public static void Write(string dir, string name)
        {
            using var report = new Report(dir, name, new ReportCreateParams { Customer = "ACME", JobName = "Job 7", VolumeName = "Data" });
            var session = report.CreateStepNode(null, NodeType.Session);
            session.SetProperty(PropertyTag.Name, "\\");
            session.SetProperty(PropertyTag.PropSchemaVersion, 2u);
            session.SetProperty(PropertyTag.MediaIds, MediaIds("AB", "C"));
            using (var media = Allocators.AllocObjectList())
            {
                for (uint i = 1; i <= 2; i++)
                {
                    var m = media.Add();
                    m.SetProperty(PropertyTag.ItemId, "id" + i);
                    m.SetProperty(PropertyTag.ItemName, "tape" + i);
                    m.SetProperty(PropertyTag.StreamId, i);
                    m.SetProperty(PropertyTag.MediaLabel, "L" + i);
                }
                // Stores the list on the session under MatchSet before session.Save runs, and the
                // using block disposes the list after this call.
                media.Save(session, PropertyTag.MatchSet, false);
            }
            session.Save();

            var docs = Entry(report, session, null, "docs", 0x2);
            var a = Entry(report, docs, null, "a.txt", 0, 1000);
            var b = Entry(report, docs, a, "b.bin", 0, 300, 40);
            var c = Entry(report, docs, b, "c.dat", 0x10, 20);
            var d = Entry(report, docs, c, "d.jpg", 0x03000000, 2048);
            var sub = Entry(report, docs, d, "sub", 0x2);
            Entry(report, sub, null, "e.txt", 0, 7);
            // readme.md follows docs at session level, and loose.txt, with a null parent, sits
            // outside the session.
            Entry(report, session, docs, "readme.md", 0, 5);
            Entry(report, null, null, "loose.txt", 0, 1);
            report.Save();
        }
    }
}
