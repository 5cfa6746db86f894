/*
 * Tests ReportItemEnumerator and OdrTxtStream on a sample report, opened fresh for each test by
 * the constructor and released in Dispose. The enumerator turns a parent's step children and then
 * its children into ReportItems, and List collects them. Export drains the text stream through a
 * buffer of a chosen size and normalises line ends, so whole renderings can be compared. The
 * expected text checks per-folder blocks, summary lines and totals for full, filtered, searched
 * and selected exports. It also checks that a copy rewritten to the legacy version renders
 * identically.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DRReportDNC;
using Norrelix.Enumerators;
using Norrelix.Models;
using Norrelix.Reports;
using Norrelix.Streams;
using Xunit;

namespace Tests.Norrelix
{
    public class EnumeratorAndStreamTests : IDisposable
    {
        private readonly TempDir dir = new TempDir();
        private readonly IReport report;

        public EnumeratorAndStreamTests()
        {
            // xUnit builds a new instance for each test, so each test writes and opens its own
            // sample file in a fresh temporary folder.
            Sample.Write(dir.Path, "sample.odr");
            report = Report.Open(dir.Path, "sample.odr", true);
        }

        public void Dispose()
        {
            report.Dispose();
            dir.Dispose();
        }

        private List<ReportItem> List(ReportItem parent)
        {
            var items = new List<ReportItem>();
            var enumerator = new ReportItemEnumerator(report, parent);
            while (enumerator.MoveNext())
            {
                items.Add(enumerator.Current);
            }
            return items;
        }

        [Fact]
        public void EnumeratorListsStepChildrenThenChildrenAsReportItems()
        {
            // Starting from a null parent lists the top level: first the session step child, then
            // the loose file.
            var enumerator = new ReportItemEnumerator(report, (ReportItem)null);
            Assert.True(enumerator.MoveNext());
            var session = enumerator.Current;
            Assert.True(enumerator.MoveNext());
            Assert.Equal(("File", "loose.txt", 1UL), (enumerator.Current.Type, enumerator.Current.Name, enumerator.Current.Size));
            // Past the end Current is null, and further MoveNext calls keep returning false.
            Assert.False(enumerator.MoveNext());
            Assert.Null(enumerator.Current);
            Assert.False(enumerator.MoveNext());

            Assert.Equal(("Session", "\\", 2u), (session.Type, session.Name, session.PropertySchemaVersion));
            Assert.Equal(new[] { "id1", "id2" }, session.MediaSet.Select(m => m.ItemId));
            Assert.Equal(new[] { "tape1", "tape2" }, session.MediaSet.Select(m => m.Name));
            Assert.Equal(new[] { 1u, 2u }, session.MediaSet.Select(m => m.MediaGroupId));
            Assert.Equal(new[] { "L1", "L2" }, session.MediaSet.Select(m => m.MediaLabel));
            Assert.Equal(new[] { "AB", "C" }, session.LegacyMediaIds.Select(m => m.ItemId));

            var docs = List(session)[0];
            Assert.Equal(("Directory", "docs"), (docs.Type, docs.Name));
            var files = List(docs);
            Assert.Equal(new[] { "a.txt", "b.bin", "c.dat", "d.jpg", "sub" }, files.Select(f => f.Name));
            Assert.Equal((300UL, (byte)40, Sample.Modified), (files[1].Size.Value, files[1].PercentRead.Value, files[1].ModifiedTime.Value));
            Assert.Equal("Directory", files[4].Type);
            Assert.Equal("e.txt", List(files[4]).Single().Name);
            // A ReportItem's ItemId is a node handle that GetNode accepts.
            Assert.Equal("c.dat", report.GetNode(files[2].ItemId).GetPropertyString(PropertyTag.Name));

            // Reset rewinds to before the first item, so the session comes back first.
            enumerator.Reset();
            Assert.True(enumerator.MoveNext());
            Assert.Equal("\\", enumerator.Current.Name);
        }

        /// <summary>
        /// Reads in a loop until Read returns 0, so a small bufferSize exercises the stream
        /// resuming partway through its output.
        /// </summary>
        private string Export(FilterCriteria filter = null, SearchCriteria search = null, IEnumerable<Tuple<ReportItem, string>> selected = null, int bufferSize = 1 << 16, IReport from = null)
        {
            var formatter = new TxtTextFormatter(CultureInfo.InvariantCulture, 0);
            using var stream = new OdrTxtStream(from ?? report, formatter, filter, search, selected);
            var text = new MemoryStream();
            var buffer = new byte[bufferSize];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                text.Write(buffer, 0, read);
            }
            return Encoding.UTF8.GetString(text.ToArray()).Replace("\r\n", "\n");
        }

        private static string Body(string text) => text.Substring(text.IndexOf("loose.txt") - 30);

        /// <summary>
        /// Builds one tab-separated item row in the exporter's column order: time, size, attribute,
        /// percent, condition, status, name.
        /// </summary>
        private static string Line(string name, string size, string percent, string status, string attribute = "", string condition = "") =>
            $"05/06/2024 12:00\t{size}\t{attribute}\t{percent}\t{condition}\t{status}\t{name}";

        [Fact]
        public void WholeReportIsWrittenInSmallReads()
        {
            var text = Export(bufferSize: 50);

            Assert.Contains("Customer:\tACME\nJob name:\tJob 7\nVolume:\t\tData\n", text);
            Assert.Contains("No filter", text);
            var expected = string.Join("\n",
                Line("loose.txt", "1", "100", "Good"),
                "", "\\",
                Line("readme.md", "5", "100", "Good"),
                "", "1 files\t\t5 bytes of data",
                "", "\\docs\\",
                Line("a.txt", "1000", "100", "Good"),
                Line("b.bin", "300", "40", "Partial"),
                Line("c.dat", "20", "100", "Repaired", condition: "<D"),
                Line("d.jpg", "2048", "100", "Good", attribute: "<F"),
                "", "4 files\t\t3.29 KB of data",
                "", "\\docs\\sub\\",
                Line("e.txt", "7", "100", "Good"),
                "", "1 files\t\t7 bytes of data",
                "", "Totals",
                "Good files:\t\t5\t2.99 KB",
                "Repaired files:\t\t1\t20 bytes",
                "Files with I/O errors:\t1\t300 bytes", "");
            // The good total is loose.txt 1 + readme.md 5 + a.txt 1000 + d.jpg 2048 + e.txt 7 =
            // 3061 bytes, about 2.99 KB. c.dat counts as repaired and b.bin as an I/O error.
            Assert.EndsWith(expected, text);
            Assert.Equal(text.Length, Export().Length);

            var bytes = File.ReadAllBytes(dir.File("sample.odr"));
            bytes[8] = 2;
            File.WriteAllBytes(dir.File("legacy.odr"), bytes);
            using var legacy = new ReportHandler().OpenReport(dir.Path, "legacy.odr");
            Assert.IsType<LegacyReport>(legacy);
            // Written with version 2 at offset 8, the same data opens as a LegacyReport and must
            // render to exactly the same text.
            Assert.Equal(text, Export(from: legacy));
        }

        [Fact]
        public void FilteredSearchedAndSelectedExportsListOnlyTheirItems()
        {
            // The name pattern matches case-insensitively here, so "*.TXT" keeps loose.txt, a.txt
            // and e.txt: 1 + 1000 + 7 = 1008 good bytes.
            var filtered = Export(new FilterCriteria { NameFilter = "*.TXT" });
            Assert.Contains("Name filter:\t*.TXT", filtered);
            Assert.DoesNotContain("readme.md", filtered);
            // A folder with no matching items gets no heading, so the session's own "\" block
            // disappears.
            Assert.DoesNotContain("\n\\\n", filtered);
            Assert.Contains("\\docs\\\n" + Line("a.txt", "1000", "100", "Good") + "\n\n1 files\t\t1000 bytes of data", filtered);
            Assert.Contains("Good files:\t\t3\t1008 bytes", filtered);

            var search = Export(new FilterCriteria(), new SearchCriteria { Extensions = ".bin;.dat", CaseSensitive = true });
            Assert.Contains("Match case:\tOn", search);
            Assert.Contains("\n\tAll\n", search);
            Assert.Contains("\n\tFolders and sessions\n", Export(new FilterCriteria(), new SearchCriteria { IncludeFiles = false }));
            Assert.Contains("Extensions:\t.bin;.dat", search);
            Assert.Contains(Line("b.bin", "300", "40", "Partial") + "\n" + Line("c.dat", "20", "100", "Repaired", condition: "<D") + "\n\n2 files", search);
            Assert.DoesNotContain("a.txt", search);

            var docs = List(List(null)[0])[0];
            var sub = List(docs)[4];
            // Each selected entry pairs an item with its folder path. A selected folder lists its
            // contents under that path, and a selected file is listed under its parent's path.
            var selected = Export(selected: new[] { Tuple.Create(sub, "\\docs\\sub"), Tuple.Create(List(docs)[1], "\\docs") });
            Assert.Contains("\\docs\\\n" + Line("b.bin", "300", "40", "Partial") + "\n\n\\docs\\sub\\\n" + Line("e.txt", "7", "100", "Good"), selected);
            Assert.DoesNotContain("a.txt", selected);
            // Only e.txt counts as good; the selected b.bin is partial, so it is not in the good
            // total.
            Assert.Contains("Good files:\t\t1\t7 bytes", selected);
        }
    }
}
