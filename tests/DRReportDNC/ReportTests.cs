/*
 * Tests writing, reopening and compressing report files, and their failure cases. WriteSample
 * builds a fixed tree, and the reopen test checks that tree against the header totals. The legacy
 * test rewrites the version byte to open the same file through LegacyReport, which must refuse
 * every write. Other tests cover Compress with progress callbacks and round-tripping array and
 * object-list properties. The last test covers error returns, defaults and file lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DRReportDNC;
using Xunit;

namespace Tests.DRReportDNC
{
    public class ReportTests
    {
        private static readonly DateTime Modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        /// <summary>
        /// These header values come back unchanged from GetHeaderInfo, including the negative UTC
        /// offset of -3 hours.
        /// </summary>
        private static ReportCreateParams Params() => new ReportCreateParams
        {
            Customer = "ACME",
            JobName = "Job 7",
            DriveName = "Drive C",
            VolumeName = "Volume 1",
            ApplicationName = "Recovery",
            AppVersionMajor = 2,
            AppVersionMinor = 5,
            HoursOffsetFromUTC = -3,
        };

        /// <summary>
        /// Sets the five properties the reopen test counts through Count == 5. The node is saved
        /// and closed before it is returned, yet callers still pass it on as a parent or previous
        /// sibling.
        /// </summary>
        private static INode AddEntry(IReport report, INode parent, INode previous, string name, uint flags, ulong size, byte percent)
        {
            var node = report.CreateNode(parent, previous);
            node.SetProperty(PropertyTag.Name, name);
            node.SetProperty(PropertyTag.Flags, flags);
            node.SetProperty(PropertyTag.Size, size);
            node.SetProperty(PropertyTag.PercentRead, percent);
            node.SetProperty(PropertyTag.ModifiedTime, Modified);
            node.Save();
            node.Close();
            return node;
        }

        /// <summary>
        /// Writes a session holding folder "docs" with files a.txt (good), b.bin (read 40%) and
        /// c.dat (deleted, a repairable condition), and a top file top.txt.
        /// </summary>
        internal static void WriteSample(string dir, string name)
        {
            // Report's constructor without overwriteExisting is used here, so writing the sample a
            // second time into the same file would fail, as ErrorPaths shows.
            using (var report = new Report(dir, name, Params()))
            {
                var session = report.CreateStepNode(null, NodeType.Session);
                session.SetProperty(PropertyTag.Name, "Session 1");
                session.Save();
                // Flags 0x2 with size 0 makes docs read back as a Directory, so it adds nothing to
                // TotalBytes.
                var docs = AddEntry(report, session, null, "docs", 0x2, 0, 100);
                var a = AddEntry(report, docs, null, "a.txt", 0, 1000, 100);
                var b = AddEntry(report, docs, a, "b.bin", 0, 300, 40);
                AddEntry(report, docs, b, "c.dat", 0x10, 20, 100);
                // top.txt goes under session after docs, making it docs's next sibling rather than
                // a child.
                AddEntry(report, session, docs, "top.txt", 0, 5, 100);
                report.Save();
            }
        }

        [Fact]
        public void CreatedReportOpensAgainWithItsTreePropertiesAndTotals()
        {
            using var dir = new TempDir();
            WriteSample(dir.Path, "run.odr");

            // Report.Open is called with true as its third argument; on a report opened this way
            // ErrorPaths expects Save to throw.
            using var report = Report.Open(dir.Path, "run.odr", true);
            var session = report.GetStepChild(null);
            Assert.Equal(NodeType.Session, session.Type);
            Assert.Equal("Session 1", session.GetPropertyString(PropertyTag.Name));
            // The session is a step node, so it is found with GetStepChild, and GetChild(null)
            // finds nothing at the top level.
            Assert.Null(report.GetChild(null));

            var docs = report.GetChild(session);
            Assert.Equal(NodeType.Directory, docs.Type);
            var top = report.GetNext(docs);
            Assert.Equal("top.txt", top.GetPropertyString(PropertyTag.Name));
            Assert.Null(report.GetNext(top));

            var file = report.GetChild(docs);
            var names = new List<string>();
            do
            {
                Assert.Equal(NodeType.File, file.Type);
                names.Add(file.GetPropertyString(PropertyTag.Name));
            } while (report.MoveNext(file));
            Assert.Equal(new[] { "a.txt", "b.bin", "c.dat" }, names);

            // A handle taken from a node can be turned back into a node with GetNode, and the
            // properties are then read back with their typed getters.
            var again = report.GetNode(report.GetChild(docs).GetHandle());
            Assert.Equal("a.txt", again.GetPropertyString(PropertyTag.Name));
            Assert.Equal(1000UL, again.GetPropertyUint64(PropertyTag.Size));
            Assert.Equal(0u, again.GetPropertyUint32(PropertyTag.Flags));
            Assert.Equal(100, again.GetPropertyByte(PropertyTag.PercentRead));
            Assert.Equal(Modified, again.GetPropertyDateTime(PropertyTag.ModifiedTime));
            Assert.Equal(5, again.Count);

            var header = report.GetHeaderInfo();
            Assert.Equal((uint)Marshal.SizeOf<ReportHeader>(), header.Size);
            Assert.Equal(("ACME", "Job 7", "Drive C", "Volume 1", "Recovery"),
                (header.Customer, header.JobName, header.DriveName, header.VolumeName, header.ApplicationName));
            Assert.Equal((2, 5, -3), (header.AppVersionMajor, header.AppVersionMinor, header.HoursOffsetFromUTC));
            // Six entries: the session, docs and four files (a.txt, b.bin, c.dat, top.txt).
            Assert.Equal((6UL, 4UL, 1UL, 1UL), (header.EntryCount, header.TotalFiles, header.TotalDirectories, header.TotalSessions));
            // 1000 + 300 + 20 + 5 = 1325 bytes; a.txt's 1000 is the largest size.
            Assert.Equal((1325UL, 1000UL), (header.TotalBytes, header.LargestFileSize));
            // a.txt and top.txt are the good files: 1000 + 5 = 1005 bytes.
            Assert.Equal((2UL, 1005UL), (header.TotalGoodFiles, header.TotalGoodBytes));
            // b.bin (300 bytes, 40% read) and c.dat (20 bytes, flags 0x10) are the two error
            // files, 320 bytes in all. Only b.bin counts as an I/O error.
            Assert.Equal((2UL, 320UL, 1UL, 300UL), (header.TotalErrorFiles, header.TotalErrorBytes, header.TotalIOErrFiles, header.TotalIOErrBytes));
            // FileSize in the header must equal the real length of the saved file on disk.
            Assert.Equal((ulong)new FileInfo(dir.File("run.odr")).Length, header.FileSize);
            Assert.True(header.LastMod >= (ulong)header.Created);
        }

        [Fact]
        public void LegacyReportIsWalkedReadOnly()
        {
            using var dir = new TempDir();
            WriteSample(dir.Path, "old.odr");
            var bytes = File.ReadAllBytes(dir.File("old.odr"));
            // Offset 8 holds the format version that ReportHandler.GetReportVersion reads. Writing
            // 2 there makes the same data open as a legacy report.
            bytes[8] = 2;
            File.WriteAllBytes(dir.File("old.odr"), bytes);

            Assert.Equal(0, LegacyReport.LegacyLoadLibraries());
            using var report = LegacyReport.Open(dir.Path, "old.odr", true);
            // The legacy top level gives no step children: its sessions are listed by GetChild(null).
            Assert.Null(report.GetStepChild(null));
            var session = report.GetChild(null);
            Assert.Equal(NodeType.Session, session.Type);
            // The sample has one session, so moving past it fails.
            Assert.False(report.MoveNext(session));
            var docs = report.GetChild(session);
            Assert.Equal(NodeType.Directory, docs.Type);
            Assert.Equal("top.txt", report.GetNext(docs).GetPropertyString(PropertyTag.Name));
            var file = report.GetChild(docs);
            // As with Report, MoveNext moves this node from a.txt to b.bin in place.
            Assert.True(report.MoveNext(file));
            Assert.Equal("b.bin", file.GetPropertyString(PropertyTag.Name));
            Assert.Equal(40, file.GetPropertyByte(PropertyTag.PercentRead));
            // A property that was never written comes back from GetPropertyBinary as an empty
            // array.
            Assert.Empty(file.GetPropertyBinary(PropertyTag.ThumbnailImage));
            Assert.Equal(6, file.GetIds().Length);
            Assert.Equal(4UL, report.GetHeaderInfo().TotalFiles);
            Assert.Equal("docs", report.GetNode(docs.GetHandle()).GetPropertyString(PropertyTag.Name));
            docs.Close();

            // The legacy reader is read-only: Compress fails with DRReportException, while Save,
            // node creation and setting properties raise NotSupportedException.
            Assert.Throws<DRReportException>(() => report.Compress());
            Assert.Throws<NotSupportedException>(() => report.Save());
            Assert.Throws<NotSupportedException>(() => report.CreateNode(null, null));
            Assert.Throws<NotSupportedException>(() => file.SetProperty(PropertyTag.Name, "x"));
        }

        /// <summary>
        /// Records each callback as a string, percentages as numbers, so the test can check the
        /// order and values of the calls.
        /// </summary>
        private class Progress : IProgressCB
        {
            public readonly List<string> Calls = new List<string>();
            public void Begin() => Calls.Add("begin");
            public void Update(byte percent) => Calls.Add(percent.ToString());
            public void End() => Calls.Add("end");
        }

        [Fact]
        public void CompressShrinksTheFileAndReportsProgress()
        {
            using var dir = new TempDir();
            using (var report = new Report(dir.Path, "big.odr", Params()))
            {
                INode previous = null;
                for (int i = 0; i < 2000; i++)
                {
                    // Entries created with a null parent are top-level children, so the reopened
                    // report finds file0.txt through GetChild(null).
                    previous = AddEntry(report, null, previous, "file" + i + ".txt", 0, (ulong)i, 100);
                }
                report.Save();
                // The size after the first save is the baseline; Compress must bring CurrentSize
                // below half of it.
                var saved = report.CurrentSize;

                var progress = new Progress();
                report.Compress(progress);

                Assert.True(report.CurrentSize < saved / 2);
                Assert.Equal("begin", progress.Calls[0]);
                Assert.Equal("end", progress.Calls[^1]);
                var percents = progress.Calls.GetRange(1, progress.Calls.Count - 2).ConvertAll(int.Parse);
                Assert.Equal(100, percents[^1]);
                // Comparing with a SortedSet, which drops duplicates, demands that the percentages
                // strictly increase, ending at 100.
                Assert.Equal(percents, new SortedSet<int>(percents));
            }

            using var reopened = Report.Open(dir.Path, "big.odr", true);
            Assert.Equal(2000UL, reopened.GetHeaderInfo().TotalFiles);
            Assert.Equal("file0.txt", reopened.GetChild(null).GetPropertyString(PropertyTag.Name));
        }

        [Fact]
        public void ListPropertiesAreStoredOnANodeAndReadBack()
        {
            using var dir = new TempDir();
            ulong id;
            using (var report = new Report(dir.Path, "lists.odr", Params()))
            {
                var node = report.CreateStepNode(null, NodeType.Session);
                using (var array = Allocators.AllocArray())
                {
                    // Only two values are added after Reserve(3), and the loaded array reports
                    // Count 2, so reserving space does not add elements.
                    array.Reserve(3);
                    array.Add(7);
                    // 70000 does not fit in 16 bits, so the round trip shows that full 32-bit
                    // values are kept.
                    array.Add(70000);
                    array.Save(node, PropertyTag.MediaIds, true);
                }
                using (var list = Allocators.AllocObjectList())
                {
                    list.Add().SetProperty(PropertyTag.ItemId, "m1");
                    var second = list.Add();
                    second.SetProperty(PropertyTag.ItemId, "m2");
                    second.SetProperty(PropertyTag.StreamId, 9u);
                    list.Save(node, PropertyTag.MatchSet, false);
                }
                node.Save();
                // The handle is taken before the report is disposed and is used to find the same
                // node again after reopening.
                id = node.GetHandle();
                report.Save();
            }

            using var reopened = Report.Open(dir.Path, "lists.odr", true);
            var stored = reopened.GetNode(id);
            using (var array = Allocators.AllocArray())
            {
                array.Load(stored, PropertyTag.MediaIds);
                Assert.Equal(2, array.Count);
                Assert.Equal((7u, 70000u), (array[0], array[1]));
                // Clear empties the array, bringing Count back to 0.
                array.Clear();
                Assert.Equal(0, array.Count);
            }
            using (var list = Allocators.AllocObjectList())
            {
                list.Load(stored, PropertyTag.MatchSet);
                Assert.Equal(2, list.Count);
                Assert.Equal("m1", list[0].GetPropertyString(PropertyTag.ItemId));
                Assert.Equal(9u, list[1].GetPropertyUint32(PropertyTag.StreamId));
            }
        }

        [Fact]
        public void ErrorPaths()
        {
            using var dir = new TempDir();
            WriteSample(dir.Path, "run.odr");

            using (var report = Report.Open(dir.Path, "run.odr", true))
            {
                // An unknown handle gives null, not an exception.
                Assert.Null(report.GetNode(999));
                Assert.Throws<DRReportException>(() => report.Save());

                var session = report.GetStepChild(null);
                // The session has no MediaLabel or Flags, so these getters return the supplied
                // defaults.
                Assert.Equal("none", session.GetStringProperty(PropertyTag.MediaLabel, "none"));
                Assert.Equal(7u, session.GetValueProperty(PropertyTag.Flags, 7u));
                // GetPropSize gives 0 for a missing property, while the typed getter throws.
                Assert.Equal(0, session.GetPropSize(PropertyTag.Size));
                Assert.Throws<DRReportException>(() => session.GetPropertyUint64(PropertyTag.Size));
            }

            Assert.Throws<DRReportException>(() => Report.Open(dir.Path, "missing.odr", true));
            // Creating a report over an existing file without overwriteExisting throws, and the
            // following open proves the old file still holds its four files.
            Assert.Throws<DRReportException>(() => new Report(dir.Path, "run.odr", Params()));
            using (var kept = Report.Open(dir.Path, "run.odr", true))
            {
                Assert.Equal(4UL, kept.GetHeaderInfo().TotalFiles);
            }

            // With deleteOnClose the file exists while the report is open and is removed when it
            // is disposed.
            using (new Report(dir.Path, "temp.odr", Params(), deleteOnClose: true))
            {
                Assert.True(File.Exists(dir.File("temp.odr")));
            }
            Assert.False(File.Exists(dir.File("temp.odr")));
        }
    }
}
