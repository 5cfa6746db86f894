/*
 * Opens report files by their version byte and walks their items lazily for the tree view, search
 * results and plain-text export. GetReportVersion reads the version that OpenReport needs to
 * choose the legacy or current reader. The tree and search methods are iterators that do no work
 * until enumerated and stop once the given token source is cancelled; a null source never cancels.
 * SaveAsTextAsync streams a formatted text rendering into a file under its own cancellation
 * source, reachable through CancelTokenSource.
 */
using DRReportDNC;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norrelix.Enumerators;
using Norrelix.Models;
using Norrelix.Reports;
using Norrelix.Streams;
using QuameLix.Models;

namespace QuameLix.Services
{
    public class NorrelixReportService : INorrelixReportService
    {
        /// <summary>
        /// Replaced by each SaveAsTextAsync call, so cancelling it stops the export that created
        /// it; it is null until the first export starts.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; private set; }

        private readonly string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public IReport OpenReport(string reportFilePath, uint reportVersion)
        {
            string directory = Path.GetDirectoryName(reportFilePath);
            string reportName = Path.GetFileName(reportFilePath);

            IReport report;
            // Version 2 opens with LegacyReport and version 3 with DRReportDNC.Report, both
            // read-only; any other value, such as 1 or 4, throws InvalidDataException.
            if (reportVersion == 2)
            {
                // The extension is upper-cased before comparing, so a 64-bit process opens a
                // version 2 report only when its extension is .tmp in any letter case: report.TMP
                // opens, report.odr throws.
                if (Environment.Is64BitProcess && Path.GetExtension(reportFilePath).ToUpperInvariant() != ".TMP")
                {
                    throw new InvalidDataException($"64-bit application cannot open compressed version {reportVersion} reports.  " +
                        "Use the 32-bit application for this report.");
                }
                report = LegacyReport.Open(directory, reportName, readOnly: true);
            }
            else if (reportVersion == 3)
            {
                report = DRReportDNC.Report.Open(directory, reportName, readOnly: true);
            }
            else
            {
                throw new InvalidDataException($"Not supported ODR version: {reportVersion}");
            }
            return report;
        }

        public IEnumerable<TreeItem> GetRootNodes(IReport report, CancellationTokenSource cancelTokenSource)
        {
            var reportEnum = GetEnumerator(report, cancelTokenSource);
            while (reportEnum.MoveNext() && cancelTokenSource?.IsCancellationRequested != true)
            {
                yield return new TreeItem(reportEnum.Current);
            }
        }

        /// <summary>
        /// Yields the children of item that pass filterCriteria, each with item as parent; with
        /// foldersOnly, items whose Type is exactly "File" are skipped after filtering.
        /// </summary>
        public IEnumerable<TreeItem> GetNodeChildren(IReport openReport, TreeItem item, bool foldersOnly,
            CancellationTokenSource cancelTokenSource, FilterCriteria filterCriteria = null)
        {
            var childrenEnum = GetEnumerator(openReport, cancelTokenSource, item.ReportItem, filterCriteria);

            while (childrenEnum.MoveNext() && cancelTokenSource?.IsCancellationRequested != true)
            {
                if (foldersOnly && childrenEnum.Current.Type == "File")
                {
                    // since `foldersOnly` is true, we signal to only return
                    // the folders of the node and not the items that are files
                    continue;
                }
                yield return new TreeItem(childrenEnum.Current, item);
            }
        }

        /// <summary>
        /// Scans the children unfiltered and stops at the first whose Type is not "File".
        /// Cancellation also ends the scan and returns false, the same answer as a node holding
        /// only files.
        /// </summary>
        public bool NodeHasFolders(IReport openReport, TreeItem item, CancellationTokenSource cancelTokenSource)
        {
            var reportEnum = new ReportItemEnumerator(openReport, item.ReportItem);

            while (reportEnum.MoveNext() && (cancelTokenSource?.IsCancellationRequested != true))
            {
                if (reportEnum.Current.Type != "File")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike GetNodeChildren, failing items are not dropped: each child, less files when
        /// foldersOnly is set, is yielded as a SearchItem whose IsMatch records the filter and
        /// search check.
        /// </summary>
        public IEnumerable<SearchItem> GetSearchResults(IReport openReport, TreeItem item,
            bool foldersOnly, CancellationTokenSource cancelTokenSource, FilterCriteria filterCriteria = null,
            SearchCriteria searchCriteria = null)
        {
            var comparer = new ReportItemComparer(filterCriteria, searchCriteria);
            var childrenEnum = new ReportItemEnumerator(openReport, item.ReportItem);

            while (childrenEnum.MoveNext() && cancelTokenSource?.IsCancellationRequested != true)
            {
                if (foldersOnly && childrenEnum.Current.Type == "File")
                {
                    // since `foldersOnly` is true, we signal to only return
                    // the folders of the node and not the items that are files
                    continue;
                }
                bool isMatch = comparer.Check(childrenEnum.Current);

                yield return new SearchItem(childrenEnum.Current, item) { IsMatch = isMatch };
            }
        }

        public async Task SaveAsTextAsync(IReport report, string downloadPath,
            IList<TreeItem> selectedItems = null,
            FilterCriteria filterCriteria = null, SearchCriteria searchCriteria = null)
        {
            CancelTokenSource = new CancellationTokenSource();
            var buffSize = 1024 * 1024; // 1 MB
            var buff = new byte[buffSize];
            var decoder = Encoding.UTF8.GetDecoder();
            // Sized by GetMaxCharCount for a full buffer, so one GetChars call can always hold
            // everything decoded from a single read.
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffSize)];
            int bytesRead = 0;
            IEnumerable<Tuple<ReportItem, string>> partialReports = null;
            // A null selection passes null partialReports to the stream; otherwise a file is
            // paired with its containing folder and a folder with its own path, so a\b\c.txt pairs
            // with a\b.
            if (selectedItems != null)
            {
                // All files are processed together.  The directories must be put in order with each
                // directory's subdirectories so all files in the subdirectories have a valid parent directory.
                partialReports = (from x in selectedItems
                                  orderby x.ReportItem.Type, x.Path descending
                                  select new Tuple<ReportItem, string>(
                                      x.ReportItem, x.ReportItem.Type.Equals("File")
                                          ? Path.GetDirectoryName(x.Path) : x.Path)).ToList();
            }
            // The int cast truncates the UTC offset, so a zone at UTC+5:30 passes 5 hours; text is
            // formatted with the en-US culture.
            using (var odrTxtStream = new OdrTxtStream(report, new TxtTextFormatter(
                new CultureInfo("en-US"), (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours,
                version: assemblyVersion), filterCriteria, searchCriteria, partialReports))
            {
                using (var sw = new StreamWriter(downloadPath))
                {
                    // Ends when the stream has nothing left to read or the export's token is
                    // cancelled, leaving the file with what was written so far.
                    while ((bytesRead = odrTxtStream.Read(buff, 0, buffSize)) > 0
                        && !CancelTokenSource.Token.IsCancellationRequested)
                    {
                        // One decoder for the whole export keeps a multibyte UTF-8 character
                        // that straddles two reads until its last byte arrives.
                        await sw.WriteAsync(chars, 0, decoder.GetChars(buff, 0, bytesRead, chars, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the single byte at offset 8 as the version, so the result lies between 0 and
        /// 255; a file shorter than nine bytes makes ReadByte throw EndOfStreamException.
        /// </summary>
        public uint GetReportVersion(string reportPath)
        {
            const int versionOffset = 8;
            uint version = 0;

            // Open the specified file for sharing, as we're only reading a byte
            using (var fs = File.Open(reportPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(fs))
            {
                reader.BaseStream.Position = versionOffset;
                version = reader.ReadByte();
            }
            return version;
        }

        /// <summary>
        /// Shared by GetRootNodes, which passes no start item, and GetNodeChildren; yields only
        /// items the comparer built from filterCriteria accepts, checking the token after each
        /// MoveNext.
        /// </summary>
        private IEnumerator<ReportItem> GetEnumerator(IReport report, CancellationTokenSource cancelTokenSource, ReportItem reportItem = null, FilterCriteria filterCriteria = null)
        {
            var repItemValidator = new ReportItemComparer(filterCriteria);
            var itemEnumerator = new ReportItemEnumerator(report, reportItem);
            while (itemEnumerator.MoveNext() && cancelTokenSource?.IsCancellationRequested != true)
            {
                if (repItemValidator.Check(itemEnumerator.Current))
                {
                    yield return itemEnumerator.Current;
                }
            }
        }
    }
}
