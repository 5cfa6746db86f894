/*
 * Wraps one native report handle and exposes report-level operations and node navigation over it.
 * A report is either adopted from a handle that the static Open obtains natively or created
 * natively by the public create constructor; both paths then read the report file's size from
 * disk. Creation and navigation methods pass that shared handle, together with the raw handles of
 * the given nodes, to native calls and wrap each returned handle in a new Node. Dispose frees the
 * handle and, when requested, deletes the report file.
 */
using System;
using System.IO;

namespace DRReportDNC
{
    public class Report : IReport, IDisposable
    {
        /// <summary>
        /// Asks the native side on every read, so it tracks the live size, unlike ReportFileSize,
        /// which returns the value cached at construction.
        /// </summary>
        public ulong CurrentSize
        {
            get
            {

                ulong retVal = 0;

                // Helpers.ThrowOnFailure runs the native call and turns its error code into an
                // exception, so retVal is returned only after a successful call.
                Helpers.ThrowOnFailure(() => (
                        ReportPInvoke.GetCurrentSize(reportHandle, out retVal)
                        )
                    );

                return retVal;
            }
        }


        public ulong ReportFileSize
        {
            get
            {
                return this.reportFileSize;
            }
        }

        /// <summary>
        /// Adopts a handle that is already open. The chained private constructor runs first, so
        /// baseDir and baseFileName are set before ReadReportFileSize combines them into a path.
        /// </summary>
        public Report(IntPtr reportHandle, string baseDir, string baseFileName, bool deleteOnClose = false) :
            this(baseDir, baseFileName, deleteOnClose)
        {
            this.reportHandle = reportHandle;
            ReadReportFileSize();
        }

        public Report(string baseDir, string baseFileName, ReportCreateParams createParams, bool overwriteExisting = false, bool deleteOnClose = false) :
            this(baseDir, baseFileName, deleteOnClose)
        {
            // Checked before Create runs, because a failed create can leave a file behind and this
            // flag is the only record of whether one was there beforehand.
            bool existed = File.Exists(Path.Combine(baseDir, baseFileName));
            int error = ReportPInvoke.Create(baseDir, baseFileName, createParams, overwriteExisting, out reportHandle);
            if (error != 0)
            {
                // Removes anything left by the failed create before throwing, but not a report
                // that was there before and was not to be overwritten.
                if (overwriteExisting || !existed)
                {
                    ReportPInvoke.Delete(baseDir, baseFileName);
                }

                throw new DRReportException(string.Format("Error {0} while creating report '{1}\\{2}'", error, baseDir, baseFileName)); 
            }
            ReadReportFileSize();
        }

        /// <summary>
        /// Rejects empty names only when deleteOnClose is true. For example, ("", "a.rpt", true)
        /// throws, while ("", "a.rpt", false) is accepted and stored as given.
        /// </summary>
        private Report(string baseDir, string baseFileName, bool deleteOnClose = false)
        {
            if ( (string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(baseFileName)) && deleteOnClose )
            {
                throw new Exception("baseDir and baseFileName cannot be empty when deleteOnClose is set to true");
            }

            this.deleteOnClose = deleteOnClose;
            this.baseDir = baseDir;
            this.baseFileName = baseFileName;
        }

        /// <summary>
        /// The size is read once, after the file is opened or created; later saves or compression
        /// do not update ReportFileSize.
        /// </summary>
        private void ReadReportFileSize()
        {
            // Uses the managed file system rather than the handle, so the file must already exist
            // at baseDir combined with baseFileName, or FileInfo.Length throws.
            reportFileSize = (ulong)(new FileInfo(Path.Combine(baseDir,baseFileName))).Length;
        }


        /// <summary>
        /// Always builds the Report with deleteOnClose left false, so a report obtained here is
        /// never deleted on dispose.
        /// </summary>
        public static IReport Open(string baseDir, string baseFilename, bool readOnly)
        {
            IntPtr reportHandle = IntPtr.Zero;
            // The native open gets the name as given, as do create, delete and the size lookup.
            var error = ReportPInvoke.Open(baseDir, baseFilename, readOnly, out reportHandle);
            if (error != 0)
            {
                ReportPInvoke.Free(reportHandle);

                throw new DRReportException(string.Format("Error ({0}) while opening report '{1}\\{2}'", error, baseDir, baseFilename));
            }

            // The new Report takes over reportHandle and frees it in Dispose or the finalizer.
            return new Report(reportHandle, baseDir, baseFilename);
        }



        public void Save()
        {
            Helpers.ThrowOnFailure(() => (
                    ReportPInvoke.Save(reportHandle)
                    )
                );
        }

        /// <summary>
        /// Adapts the managed IProgressCB to the interop delegate set. When progressCB is null,
        /// null is passed to the native call instead of a delegate set.
        /// </summary>
        public void Compress(IProgressCB progressCB = null)
        {
            ProgressCBDelegates progressCBsInterop = null;
            if (progressCB != null)
            {
                progressCBsInterop = new ProgressCBDelegates
                {
                    Begin = () => progressCB.Begin(),
                    Update = (p) => progressCB.Update(p),
                    End = () => { progressCB.End(); },
                };
            }

            Helpers.ThrowOnFailure(() =>
                ReportPInvoke.Compress(reportHandle, progressCBsInterop)
            );
        }

        /// <summary>
        /// A null parent or previousNode is passed as IntPtr.Zero. newHandle is filled by ref, and
        /// the Node is built only if ThrowOnFailure did not throw.
        /// </summary>
        public INode CreateNode(INode parent, INode previousNode)
        {
            var parentHandle = parent != null ? parent.RawHandle : IntPtr.Zero;
            var previousHandle = previousNode != null ? previousNode.RawHandle : IntPtr.Zero;

            IntPtr newHandle = IntPtr.Zero;
            Helpers.ThrowOnFailure(() => (
                    ReportPInvoke.CreateNewEntry(this.reportHandle, parentHandle, previousHandle, ref newHandle)
                    )
                );

            return new Node(newHandle);
        }

        /// <summary>
        /// childType crosses the native boundary as its underlying int value.
        /// </summary>
        public INode CreateStepNode(INode parent, NodeType childType)
        {
            var parentHandle = parent != null ? parent.RawHandle : IntPtr.Zero;

            IntPtr newHandle = IntPtr.Zero;
            Helpers.ThrowOnFailure(() => (
                    ReportPInvoke.CreateNewStepChildEntry(this.reportHandle, parentHandle, (int)childType, ref newHandle)
                    )
                );

            return new Node(newHandle);
        }

        /// <summary>
        /// Handles error codes in three ways: 0 wraps the entry in a new Node, -108 returns null
        /// without throwing, and any other code throws DRReportException. GetChild, GetNext and
        /// GetStepChild follow the same pattern, so callers can loop until null.
        /// </summary>
        public INode GetNode(ulong nodeHandle)
        {
            IntPtr rawNodeHandle = IntPtr.Zero;
            INode node = null;

            int error = ReportPInvoke.OpenEntry(this.reportHandle, nodeHandle, ref rawNodeHandle);
            if (error == 0)
            {
                node = new Node(rawNodeHandle);
            }
            else if (error != -108)
            {
                throw new DRReportException(string.Format("DRReport error {0}",error));
            }

            return node;
        }

        public INode GetChild(INode parent)
        {
            INode retNode = null;
            var parentHandle = parent != null ? parent.RawHandle : IntPtr.Zero;

            IntPtr child = IntPtr.Zero;
            int error = ReportPInvoke.GetChild(this.reportHandle, parentHandle, out child);
            if (error == 0)
            {
                retNode = new Node(child);
            }
            else if (error != -108)
            {
                throw new DRReportException(string.Format("DRReport error {0}", error));
            }

            return retNode;
        }

        /// <summary>
        /// retVal starts as a new ReportHeader, but the out parameter overwrites it on every native
        /// call.
        /// </summary>
        public ReportHeader GetHeaderInfo()
        {
            var retVal = new ReportHeader();
            Helpers.ThrowOnFailure(() => (
                    ReportPInvoke.GetHeaderInfo(this.reportHandle, out retVal)
                    )
                );

            return retVal;
        }

        /// <summary>
        /// A null current is passed as IntPtr.Zero. Each call returns a separate Node rather than
        /// moving current.
        /// </summary>
        public INode GetNext(INode current)
        {
            INode retNode = null;
            var currHandle = current != null ? current.RawHandle : IntPtr.Zero;

            IntPtr next = IntPtr.Zero;
            int error = ReportPInvoke.GetNext(this.reportHandle, currHandle, out next);
            if (error == 0)
            {
                retNode = new Node(next);
            }
            else if (error != -108)
            {
                throw new DRReportException(string.Format("DRReport error {0}", error));
            }

            return retNode;
        }

        public INode GetStepChild(INode parent)
        {
            INode retNode = null;
            var parentHandle = parent != null ? parent.RawHandle : IntPtr.Zero;

            IntPtr child = IntPtr.Zero;
            int error = ReportPInvoke.GetStepChild(this.reportHandle, parentHandle, out child);
            if (error == 0)
            {
                retNode = new Node(child);
            }
            else if (error != -108)
            {
                throw new DRReportException(string.Format("DRReport error {0}", error));
            }

            return retNode;
        }

        /// <summary>
        /// Advances the given node's native entry in place instead of allocating a new Node.
        /// Returns false on -108 and throws on any other nonzero code. node must not be null,
        /// because its RawHandle is read unconditionally.
        /// </summary>
        public bool MoveNext(INode node)
        {
            bool retVal = false;

            int error = ReportPInvoke.GetNextInPlace(this.reportHandle, node.RawHandle);
            if (error == 0)
            {
                retVal = true;
            }
            else if (error != -108)
            {
                throw new DRReportException(string.Format("DRReport error {0}", error));
            }

            return retVal;
        }

        #region Dispose
        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Every native call uses this handle. Dispose resets it to IntPtr.Zero once it has been
        /// freed.
        /// </summary>
        private IntPtr reportHandle = IntPtr.Zero;
        private bool deleteOnClose = false;
        private string baseDir = string.Empty;
        private string baseFileName = string.Empty;
        private ulong reportFileSize = 0;

        /// <summary>
        /// disposedValue makes repeated calls do nothing. The handle is freed before the file is
        /// deleted, and it is zeroed so that no later path frees it a second time.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (reportHandle != IntPtr.Zero)
                {
                    ReportPInvoke.Free(reportHandle);
                    reportHandle = IntPtr.Zero;
                }

                if (deleteOnClose)
                {
                    // Runs even when reportHandle was already zero, so the file is removed
                    // whenever deleteOnClose was set.
                    ReportPInvoke.Delete(baseDir, baseFileName);
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the same cleanup, including the optional delete, when Dispose was never called.
        /// </summary>
        ~Report()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, because cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
