/*
 * Tests ReportHandler, which reads a report's format version from byte 8 and chooses the reader,
 * and MediaNodeParser. Copies of one sample rewritten to versions 2 and 9 check that version 3
 * opens as Report and 2 as LegacyReport. They also check that an unknown version gives null, while
 * CreateReportInfo still describes the unreadable file by name and size. The media test shows the
 * validator naming every missing required property at version 2 and requiring none at version 1.
 */
using System;
using System.IO;
using DRReportDNC;
using Norrelix.ReportHelpers;
using Norrelix.Reports;
using Xunit;

namespace Tests.Norrelix
{
    public class HandlerAndMediaTests
    {
        [Fact]
        public void ReportHandlerOpensByTheVersionAtOffsetEight()
        {
            using var dir = new TempDir();
            Sample.Write(dir.Path, "new.odr");
            File.Copy(dir.File("new.odr"), dir.File("old.odr"));
            var bytes = File.ReadAllBytes(dir.File("old.odr"));
            bytes[8] = 2;
            File.WriteAllBytes(dir.File("old.odr"), bytes);
            bytes[8] = 9;
            File.WriteAllBytes(dir.File("other.odr"), bytes);

            var handler = new ReportHandler();
            Assert.Equal(3u, handler.GetReportVersion(dir.File("new.odr")));
            Assert.Equal(2u, handler.GetReportVersion(dir.File("old.odr")));
            // The version can still be read while another handle holds the file open for reading
            // with read sharing.
            using (File.Open(dir.File("new.odr"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(3u, handler.GetReportVersion(dir.File("new.odr")));
            }
            using (var current = handler.OpenReport(dir.Path, "new.odr"))
            {
                Assert.IsType<Report>(current);
                // The last argument shifts the header's UTC creation time by that many hours, here
                // +2.
                var info = handler.CreateReportInfo(current.GetHeaderInfo(), "new.odr", 2);
                Assert.Equal(("new.odr", "ACME", "Job 7", "Data"), (info.FileName, info.Customer, info.JobName, info.VolumeName));
                // Seven files, of which five are good; b.bin, partly read, and c.dat, repaired,
                // are the two error files.
                Assert.Equal((7UL, 5UL, 2UL), (info.TotalFiles, info.TotalGoodFiles, info.TotalErrorFiles));
                Assert.Equal(DateTime.FromFileTimeUtc(current.GetHeaderInfo().Created).AddHours(2), info.Created);
            }
            using (var legacy = handler.OpenReport(dir.Path, "old.odr"))
            {
                Assert.IsType<LegacyReport>(legacy);
                Assert.Equal("\\", legacy.GetChild(null).GetPropertyString(PropertyTag.Name));
            }
            // An unrecognised version gives null instead of throwing.
            Assert.Null(handler.OpenReport(dir.Path, "other.odr"));

            var unsupported = handler.CreateReportInfo(new FileInfo(dir.File("other.odr")));
            Assert.Equal(("other.odr", (ulong)bytes.Length), (unsupported.FileName, unsupported.FileSize));
        }

        [Fact]
        public void MediaNodeMissingARequiredPropertyIsRefused()
        {
            using var dir = new TempDir();
            using var report = new Report(dir.Path, "m.odr", new ReportCreateParams());
            using var list = Allocators.AllocObjectList();
            var media = list.Add();
            media.SetProperty(PropertyTag.ItemName, "tape");

            var parser = new MediaNodeParser(new MediaNodeValidator());
            // At version 2 the error message lists every missing required property, both ItemId
            // and StreamId, and leaves out ItemName, which was set.
            var error = Assert.Throws<ArgumentException>(() => parser.ParseNode(media, 2));
            Assert.Contains("Missing required property: ItemId", error.Message);
            Assert.Contains("Missing required property: StreamId", error.Message);
            Assert.DoesNotContain("ItemName", error.Message);

            // Version 1 match sets carry no required properties.
            Assert.Equal("tape", parser.ParseNode(media, 1).Name);
        }
    }
}
