using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Implementation of IReport that utilizes methods found in DRReport.Legacy.dll
    ///
    /// These methods are to be considered read-only, for the Legacy dependency is DEPRECATED!
    ///
    /// </summary>
    public class LegacyReport : IReport
    {
        private IntPtr reportHandle = IntPtr.Zero;
        private bool deleteOnClose;
        private string baseDir = string.Empty;
        private string baseFileName = string.Empty;
        private ulong reportFileSize;
        private bool disposedValue;

        private LegacyReport(string baseDir, string baseFileName, bool deleteOnClose = false)
        {
            // When deleteOnClose is set, both path parts are required, because Dispose uses them
            // to delete the file.
            if ((string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(baseFileName)) & deleteOnClose)
            {
                throw new Exception("baseDir and baseFileName cannot be empty when deleteOnClose is set to true");
            }

            this.deleteOnClose = deleteOnClose;
            this.baseDir = baseDir;
            this.baseFileName = baseFileName;
            var fileInfo = new FileInfo(Path.Combine(baseDir, baseFileName));
            // The file size is read once here and never updated, so ReportFileSize keeps the size
            // from construction. FileInfo.Length throws if the file does not exist.
            reportFileSize = (ulong)fileInfo.Length;
        }

        public LegacyReport(IntPtr reportHandle, string baseDir, string baseFileName, bool deleteOnClose = false)
            : this(baseDir, baseFileName, deleteOnClose)
        {
            this.reportHandle = reportHandle;
        }

        public static int LegacyLoadLibraries()
        {
            var result = LegacyReportPInvoke.LegacyLoadLibraries();
            // Any nonzero code throws, so a returned value is always 0.
            if (result != 0)
            {
                throw new DRReportException($"Error ({result}) while loading libraries");
            }
            return result;
        }

        public static void LegacyUnloadLibraries()
        {
            LegacyReportPInvoke.LegacyUnloadLibraries();
        }

        public static IReport Open(string baseDir, string baseFilename, bool readOnly)
        {
            IntPtr reportHandle = IntPtr.Zero;
            var result = LegacyReportPInvoke.Open(Path.Combine(baseDir, baseFilename), out reportHandle);
            // Only negative results fail. Zero or positive results still produce a report.
            if (result < 0)
            {
                throw new DRReportException($"Error ({result}) while opening report '{baseDir}\\{baseFilename}'");
            }
            // Reports opened here are created with deleteOnClose off.
            return new LegacyReport(reportHandle, baseDir, baseFilename);
        }

        public ulong CurrentSize
        {
            get
            {
                ulong size = 0;
                // The size is asked of the library on each read, so it can differ from
                // ReportFileSize, which is fixed at construction.
                Helpers.ThrowOnFailure(() => LegacyReportPInvoke.GetCurrentSize(this.reportHandle, out size));
                return size;
            }
        }

        public ulong ReportFileSize => reportFileSize;

        /// <summary>
        /// Compresses the given Report.
        /// </summary>
        /// <param name="progressCB">Optional; Progress callback interface for status updates.</param>
        public void Compress(IProgressCB progressCB = null)
        {
            ProgressCBDelegates progressCBsInterop = null;
            // With no callback, null is passed to the library instead of delegates.
            if (progressCB != null)
            {
                progressCBsInterop = new ProgressCBDelegates()
                {
                    Begin = () => progressCB.Begin(),
                    Update = (byte p) => progressCB.Update(p),
                    End = () => progressCB.End()

                };
            }
            Helpers.ThrowOnFailure(() => LegacyReportPInvoke.Compress(this.reportHandle, progressCBsInterop));
        }

        public void Save()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Retrieves report header information.
        /// </summary>
        /// <returns>Report Header</returns>
        public ReportHeader GetHeaderInfo()
        {
            ReportHeader header = default;
            Helpers.ThrowOnFailure(() => LegacyReportPInvoke.GetHeaderInfo(this.reportHandle, out header));
            return header;
        }

        public INode CreateNode(INode parent, INode previousNode)
        {
            throw new NotSupportedException();
        }

        public INode CreateStepNode(INode parent, NodeType childType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the child-node of a node.
        /// </summary>
        /// <param name="parent">parent node</param>
        /// <returns><see cref="INode"/></returns>
        public INode GetChild(INode parent)
        {
            INode node = null;
            // A null parent is passed to the library as a zero handle.
            var parentHandle = parent == null ? IntPtr.Zero : parent.RawHandle;
            IntPtr nodeHandle = IntPtr.Zero;
            var result = LegacyReportPInvoke.GetChild(this.reportHandle, parentHandle, out nodeHandle);
            // A result of -108 returns null instead of throwing. Any other nonzero code throws.
            if (result == 0)
            {
                node = new LegacyNode(nodeHandle, this);
            }
            else if (result != -108)
            {
                throw new DRReportException($"DRReport error {result}");
            }
            return node;
        }

        /// <summary>
        /// Gets the next node in a specified container.
        /// </summary>
        /// <param name="current">current node</param>
        /// <returns><see cref="INode"/></returns>
        public INode GetNext(INode current)
        {
            INode node = null;
            // A null current node is passed as a zero handle. As in GetChild, -108 returns null.
            var currentHandle = current == null ? IntPtr.Zero : current.RawHandle;
            IntPtr nodeHandle = IntPtr.Zero;
            var result = LegacyReportPInvoke.GetNext(this.reportHandle, currentHandle, out nodeHandle);
            if (result == 0)
            {
                node = new LegacyNode(nodeHandle, this);
            }
            else if (result != -108)
            {
                throw new DRReportException($"DRReport error {result}");
            }
            return node;
        }

        /// <summary>
        /// Gets a node within the report by node handle.
        /// </summary>
        /// <param name="nodeHandle">key handle</param>
        /// <returns><see cref="INode"/></returns>
        public INode GetNode(UInt64 nodeHandle)
        {
            IntPtr rawNodeHandle = IntPtr.Zero;
            INode node = default;
            // Each successful open adds a reference inside the library. Release it with CloseNode.
            var result = LegacyReportPInvoke.OpenEntry(this.reportHandle, nodeHandle, ref rawNodeHandle);
            if (result == 0)
            {
                node = new LegacyNode(rawNodeHandle, this);
            }
            else if (result != -108)
            {
                throw new DRReportException($"DRReport error {result}");
            }
            return node;
        }

        /// <summary>
        /// Closes a node within the report
        /// 
        /// DRReport keeps a set of nodes open internally. Each call to OpenEntry adds additional references 
        /// to the internal node list.
        /// 
        /// IntPtr handles created outside the DRReport encapsulation must be closed to clean up 
        /// memory. This should not be confused as saving data to a report file.
        /// </summary>
        public int CloseNode(INode node)
        {
            // The library's return code is passed back unchecked and is never thrown.
            return LegacyReportPInvoke.CloseEntry(this.reportHandle, node.RawHandle);
        }

        /// <summary>
        /// Gets the step child in the report based on parent node
        /// </summary>
        /// <param name="parent">parent node</param>
        /// <returns><see cref="INode"/></returns>
        public INode GetStepChild(INode parent)
        {
            INode node = null;
            // A null parent returns null without calling the library, unlike GetChild.
            if (parent != null)
            {
                IntPtr nodeHandle = IntPtr.Zero;

                var result = LegacyReportPInvoke.GetStepChild(this.reportHandle, parent.RawHandle, out nodeHandle);
                if (result == 0)
                {
                    node = new LegacyNode(nodeHandle, this);
                }
                else if (result != -108)
                {
                    throw new DRReportException($"DRReport error {result}");
                }
            }
            return node;
        }

        /// <summary>
        /// Moves to the next node(child) in the report based on parent node
        /// </summary>
        /// <returns>bool</returns>
        public bool MoveNext(INode node)
        {
            bool success = false;

            // The node must not be null. The method returns true on 0 and false on -108, and
            // throws on any other code.
            var result = LegacyReportPInvoke.MoveNext(this.reportHandle, node.RawHandle);
            if (result == 0)
            {
                success = true;
            }
            else if (result != -108)
            {
                throw new DRReportException($"DRReport error {result}");
            }
            return success;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (reportHandle != IntPtr.Zero)
                {
                    // The report is closed while its handle is still valid, and only then is the
                    // handle freed. Reversing this order would pass a freed handle to Close.
                    LegacyReportPInvoke.Close(this.reportHandle);
                    LegacyReportPInvoke.Free(this.reportHandle);
                    reportHandle = IntPtr.Zero;
                }

                // Deletion follows Close and Free, so the report handle is released before its file
                // is removed, and runs once, like them.
                if (deleteOnClose)
                {
                    LegacyReportPInvoke.Delete(baseDir, baseFileName);
                }

                disposedValue = true;
            }
        }

        // override finalizer only if 'Dispose(bool disposing)' has code to free unmanaged resources
        ~LegacyReport()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
