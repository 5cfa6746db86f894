/*
 * Presents a report as a forward-only readable text stream. The formatted header is written into
 * an internal MemoryStream at construction. Each Read then refills that buffer by walking the
 * report's item tree until it holds at least the requested byte count, and copies out of it. An
 * explicit stack of StackItem entries drives the walk, one entry per directory or selected file
 * still pending, and TreeWalk picks up a directory where the previous Read stopped. Every file
 * that passes ReportItemComparer is formatted by the ITextFormatter and tallied for the summary
 * footer, which is emitted once the walk produces nothing more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DRReportDNC;
using Norrelix.Models;
using Norrelix.Types;
using Norrelix.Reports;
using System.Diagnostics;
using Norrelix.Enumerators;

namespace Norrelix.Streams
{
    public class OdrTxtStream : Stream
    {
        private IReport report;
        private IDictionary<string, PropertyInfo> reportItemProperties = typeof(ReportItem).GetRuntimeProperties().ToDictionary(x => x.Name);
        private StringBuilder stringBuilder = new StringBuilder();
        private StreamWriter sw;
        /// <summary>
        /// Staging buffer. Text written through sw lands here, Read copies from it, and it is
        /// emptied once fully consumed.
        /// </summary>
        private Stream stream = new MemoryStream();
        /// <summary>
        /// Pending work; the top entry is the directory or selected file currently being written.
        /// </summary>
        private Stack<StackItem> stack = new Stack<StackItem>();
        private ITextFormatter textFormatter;
        private FilterCriteria filterCriteria;
        private SearchCriteria searchCriteria;
        private ReportItemComparer reportItemValidator;
        private Func<ReportItem, string> reportItemFormatter;
        /// <summary>
        /// Cleared once the footer is written, so the footer appears only once.
        /// </summary>
        private bool appendFooter = true;
        private ReportDataSummary reportData = new ReportDataSummary();

        private List<ReportItem> reportItems = new List<ReportItem>();
        private bool isSearchOrFiltering;

        public OdrTxtStream(IReport report, ITextFormatter textFormatter, FilterCriteria filters,
            SearchCriteria searchCriteria = null, IEnumerable<Tuple<ReportItem, string>> selectedItems = null)
        {
            this.report = report;
            // Without a selection the walk starts at the report root, whose path heading and
            // directory summary are suppressed. Its PathProvider returns the parent path for a
            // child named "\\" and "\\" plus the name for any other child, so a root child "Docs"
            // gets the path "\\Docs".
            if (selectedItems == null)
            {
                stack.Push(new StackItem()
                {
                    ItemEnumerator = new ReportItemEnumerator(report, null),
                    Path = "",
                    ShouldReportPath = false,
                    ShouldReportDirInfo = false,
                    ReportItem = null,
                    PathProvider = (path, name) => name.Equals("\\")? path : "\\" + name
                });
            }
            else
            {
                // Each selected item gets its own entry with its supplied display path. Pushing
                // reverses the order, so the last selected item is output first. Selected files
                // are emitted directly by Read.
                foreach (var t in selectedItems)
                {
                    stack.Push(new StackItem()
                    {
                        ItemEnumerator = new ReportItemEnumerator(report, t.Item1),
                        Path = t.Item2,
                        ShouldReportPath = true,
                        ReportItem = t.Item1
                    });
                }
            }
            this.textFormatter = textFormatter;
            sw = new StreamWriter(stream);
            sw.AutoFlush = true;
            this.filterCriteria = filters;
            this.searchCriteria = searchCriteria;
            // Setting either criteria object turns on filtering, which hides the heading and
            // summary of any directory that has no matching file.
            this.isSearchOrFiltering = filters != null || searchCriteria != null;
            reportItemValidator = new ReportItemComparer(filterCriteria, searchCriteria);
            this.reportItemFormatter = textFormatter.ReportItemToString;
            // write report header
            sw.Write(textFormatter.GetReportHeader(report.GetHeaderInfo(), report.ReportFileSize, filterCriteria, selectedItems != null, searchCriteria));
            // Rewound so that the first Read returns the header before any items.
            stream.Position = 0;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => (long)report.CurrentSize;

        public override long Position
        {
            get
            {
                // Returns the ItemId of the top entry's current item rather than a byte offset.
                return (long)stack.Peek().ItemEnumerator.Current.ItemId;
            }
            set
            {
                throw new NotSupportedException("Setting position in this stream is not supported.");
            }
        }

        public override void Flush()
        {
            throw new NotSupportedException("Stream is readonly so flushing is not supported.");
        }

        /// <summary>
        /// First drains bytes left over from the previous call and returns at once if they fill the
        /// request. Otherwise it empties the buffer, generates fresh text, and copies it after the
        /// leftovers, returning the sum of both parts. For example, with 30 leftover bytes and a
        /// count of 100, 30 bytes are copied, the buffer is regenerated, and up to 70 more are read
        /// at offset + 30.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int secondReadCount = 0;
            var segmentLength = stream.Length - stream.Position;
            if (segmentLength > 0)
            {
                secondReadCount = stream.Read(buffer, offset, Math.Min((int)segmentLength, count));
                if(secondReadCount == count)
                {
                    return secondReadCount;
                }
                else if (secondReadCount < count && stream.Position == stream.Length && stream.Length > 0)
                {
                    // reset stream for new data
                    stream.Position = 0;
                    stream.SetLength(0);
                }
            }
            else
            {
                stream.Position = 0;
                stream.SetLength(0);
            }

            // Generation stops once at least count bytes are buffered, and any surplus waits for
            // the next call.
            while (stack.Count > 0 && stream.Length < count)
            {
                var stackItem = stack.Peek();
                // A selected file sits directly on the stack. It is popped, and it is written with
                // its path heading only if it passes the filter.
                if (stackItem.ReportItem != null && stackItem.ReportItem.Type.Equals("File"))
                {
                    var file = stack.Pop();
                    if (reportItemValidator.Check(file.ReportItem))
                    {
                        if (file.ShouldReportPath)
                        {
                            sw.WriteLine("\r\n" + file.Path + "\\");
                        }
                        sw.WriteLine(reportItemFormatter(file.ReportItem));
                        // collect data for the Report Summary
                        CollectData(file.ReportItem);
                    }
                }
                else
                {
                    TreeWalk(stack.Peek().Path, count);
                }
            }
            // flush the particular portion of results
            stream.Position = 0;
            int mainReadCount = 0;
            var segmentSize = Math.Min(count, (int)(stream.Length - stream.Position));
            if (segmentSize > 0)
            {
                if (secondReadCount > 0)
                {
                    mainReadCount = stream.Read(buffer, offset + secondReadCount, count - secondReadCount);
                }
                else
                {
                    mainReadCount = stream.Read(buffer, offset, segmentSize);
                }
            }
            // write the footer
            if (mainReadCount + secondReadCount == 0 && appendFooter)
            {
                appendFooter = false;
                sw.Write(textFormatter.GetReportFooter(reportData, true));
                stream.Position = 0;
                mainReadCount = stream.Read(buffer, offset, count);
            }
            return mainReadCount + secondReadCount;
        }

        /// <summary>
        /// Processes the top stack entry in phases and can resume partway through a directory. The
        /// entry keeps its enumerator, collected folders and counters, so an early return when the
        /// buffer passes buffLength leaves it on the stack for the next Read.
        /// </summary>
        private void TreeWalk(string path, int buffLength)
        {
            var stackItem = stack.Peek();
            ReportItem reportItem = null;
            // phase 1. get all folders and a file that matches filter/search criteria
            while (stackItem.ItemEnumerator.MoveNext())
            {
                reportItem = stackItem.ItemEnumerator.Current;
                if (!reportItem.Type.Equals("File"))
                {
                    // store the folders for reporting (report files first, report folders then)
                    stackItem.Folders.Add(reportItem);
                }
                else if (reportItemValidator.Check(reportItem))
                {
                    stackItem.ComparerMatch = true;
                    break;
                }
            }

            // phase 2. report the path
            if (stackItem.ShouldReportPath)
            {
                // if path not to be reported, it means it was reported in the tree above
                if (!isSearchOrFiltering || stackItem.ComparerMatch)
                {
                    var strPath = "\r\n" + stackItem.Path + "\\";
                    sw.WriteLine(strPath);
                    stackItem.ShouldReportPath = false;
                }
            }

            // phase 3. write the files, checks the buffer length on ends
            if (stackItem.ItemEnumerator.Current != null)
            {
                do
                {
                    reportItem = stackItem.ItemEnumerator.Current;
                    if (!reportItem.Type.Equals("File"))
                    {
                        // store the folders for reporting (report files first, report folders then)
                        stackItem.Folders.Add(reportItem);
                    }
                    else if (reportItemValidator.Check(reportItem))
                    {
                        sw.WriteLine(reportItemFormatter(reportItem));
                        stackItem.DirFilesSize += reportItem.Size.GetValueOrDefault();
                        stackItem.DirFilesCounter++;
                        // collect data for the Report Summary
                        CollectData(reportItem);
                        // On return the entry stays on the stack, and the next Read resumes with
                        // the following item.
                        if (stream.Length > buffLength)
                        {
                            return;
                        }
                    }
                } while (stackItem.ItemEnumerator.MoveNext());
            }

            // phase 4. report the dir info
            if (stackItem.ShouldReportDirInfo)
            {
                // The counters used here build up across resumed calls. Like the heading, the
                // summary is hidden for a filtered directory that has no match.
                if (!isSearchOrFiltering || stackItem.ComparerMatch)
                {
                    sw.WriteLine(textFormatter.GenerateDirInfoString(stackItem.DirFilesCounter, stackItem.DirFilesSize));
                    stackItem.ShouldReportDirInfo = false;
                }
            }
            // phase 5. push the folders on the stack with appropriate settings
            ReportItem folder = null;
            // Subfolders come out in name order. The cached FoldersEnum lets a resumed call carry
            // on with the next unvisited folder.
            bool hasNext = stackItem.FoldersEnum.MoveNext();
            while (hasNext)
            {
                folder = stackItem.FoldersEnum.Current;
                // Only the root entry uses the special provider; every child entry uses the
                // default provider, which gives path + "\\" + name, for example "\\Docs\\Sub".
                string folderPath = stackItem.PathProvider(path, folder.Name);
                stack.Push(new StackItem()
                {
                    ItemEnumerator = new ReportItemEnumerator(report, folder),
                    Path = folderPath,
                    ShouldReportPath = true,
                    ReportItem = folder
                });


                // behavior:
                //      PathProvider provides a new path
                //      Recursive call of TreeWalk
                // result: 
                //      new stackitems are created from the recursive call, or nothing is created
                TreeWalk(folderPath, buffLength);

                // If a descendant filled the buffer, this entry stays below the child's remaining
                // entries, so the next Read resumes inside the child first.
                if (stream.Length > buffLength)
                {
                    return;
                }
                hasNext = stackItem.FoldersEnum.MoveNext();
            }

            if (!hasNext)
            {
                // remove the item from the stack if there are no more items
                stack.Pop();
            }
        }

        /// <summary>
        /// Puts each written file into at most one bucket, in priority order: below 100 percent
        /// read counts as an I/O error, otherwise a repairable flag counts as repaired, otherwise a
        /// full read counts as good. For example, a Deleted file read to 100 percent counts as
        /// repaired; a file with no PercentRead and no such flag is not counted.
        /// </summary>
        private void CollectData(ReportItem item)
        {
            if (item.PercentRead.HasValue && item.PercentRead.Value < 100)
            {
                reportData.IOErrFiles++;
                reportData.IOErrBytes += item.Size.GetValueOrDefault();
            }
            // repaired
            else if(item.Flags.HasValue && (item.Flags.Value & ((uint)EItemProperties.Crosslinked | (uint)EItemProperties.Orphan |
                (uint)EItemProperties.Deleted | (uint)EItemProperties.AltStreamError |
                (uint)EItemProperties.Undeleted | (uint)EItemProperties.Duplicate |
                (uint)EItemProperties.Rebuilt)) != 0)
            {
                reportData.RepairedFiles++;
                reportData.RepairedBytes += item.Size.GetValueOrDefault();
            }
            else if (item.PercentRead.HasValue && item.PercentRead.Value == 100)
            {
                reportData.GoodFiles++;
                reportData.GoodBytes += item.Size.GetValueOrDefault();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking is not supported");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("Setting length is not supported");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Write method is not supported");
        }

        /// <summary>
        /// Builds a "Name = value, " string from every non-null ReportItem property through
        /// reflection, joining array values with commas after casting them to byte arrays.
        /// </summary>
        private string GetString(ReportItem item)
        {
            object val = null;
            this.stringBuilder.Clear();

            foreach (var prop in this.reportItemProperties.Values)
            {
                val = prop.GetValue(item);
                if (val != null)
                {
                    if (prop.PropertyType.IsArray)
                    {
                        this.stringBuilder.Append($"{prop.Name} = {{{string.Join(",", (byte[])val)}}}, ");
                    }
                    else
                    {
                        this.stringBuilder.Append($"{prop.Name} = {val}, ");
                    }
                }
            }

            return this.stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Per-directory walk state kept between Read calls: the enumerator position, the folders found
    /// so far, whether the heading and summary are still due, and the running file count and size.
    /// </summary>
    [DebuggerDisplay("{Path}")]
    internal class StackItem
    {
        public string Path { get; set; }

        public ReportItemEnumerator ItemEnumerator { get; set; }

        /// <summary>
        /// Ordered by ReportItemByNameComparer, so two folders with the same name are stored once.
        /// </summary>
        SortedSet<ReportItem> folders = new SortedSet<ReportItem>(new ReportItemByNameComparer());
        IEnumerator<ReportItem> foldersEnum;

        public ICollection<ReportItem> Folders { get { return this.folders; } }

        public bool ShouldReportPath { get; set; }

        public bool ShouldReportDirInfo { get; set; } = true;
        public ReportItem ReportItem { get; set; }
        public uint DirFilesCounter { get; set; }
        public ulong DirFilesSize { get; set; }
        /// <summary>
        /// Created on first access and then reused, so later calls continue the same enumeration
        /// instead of starting over.
        /// </summary>
        public IEnumerator<ReportItem> FoldersEnum
        {
            get
            {
                if (foldersEnum == null)
                {
                    foldersEnum = folders.GetEnumerator();
                }
                return foldersEnum;
            }
        }

        public Func<string, string, string> PathProvider { get; set; } = (path, name) => path + "\\" + name;

        /// <summary>
        /// Set once a file in this directory passes the comparer; while filtering, it allows the
        /// heading and summary to be printed.
        /// </summary>
        public bool ComparerMatch;
    }
    internal class ReportItemByNameComparer : IComparer<ReportItem>
    {
        public int Compare(ReportItem x, ReportItem y)
        {
            // string.CompareTo uses the current culture, so folder order follows culture-sensitive
            // rules.
            return x.Name.CompareTo(y.Name);
        }
    }
}
