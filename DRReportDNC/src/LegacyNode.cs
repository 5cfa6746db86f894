/*
 * Wraps one node handle from the legacy native library as a read-only INode. Each getter calls the
 * matching native function with the property tag narrowed to UInt16 and passes the status to
 * Helpers.ThrowOnFailure. GetPropSize is the exception: it checks the status itself. The string
 * and binary getters call GetPropSize first and size their buffers from it. Setters, Save and
 * Count throw NotSupportedException, Close hands the node back to the owning LegacyReport, and
 * Dispose frees the native handle once.
 */
using System;
using System.Text;
namespace DRReportDNC
{
    /// <summary>
    /// Node that utilizes methods found in DRReport.Legacy.dll
    ///
    /// These methods are to be considered read-only, for the Legacy dependency is DEPRECATED!
    ///
    /// </summary>
    internal class LegacyNode : INode
    {
        /// <summary>
        /// Native node pointer, set to IntPtr.Zero once freed; Dispose checks that value so the
        /// handle is freed at most once.
        /// </summary>
        private IntPtr nodeHandle;
        /// <summary>
        /// Owning report, used only by Close; it stays null when the single-argument constructor is
        /// used.
        /// </summary>
        private LegacyReport report;
        private bool disposedValue;

        public LegacyNode(IntPtr nodeHandle)
        {
            this.nodeHandle = nodeHandle;
        }

        public LegacyNode(IntPtr nodeHandle, LegacyReport report)
        {
            this.nodeHandle = nodeHandle;
            this.report = report;
        }

        public IntPtr RawHandle { get => nodeHandle; }

        public NodeType Type
        {
            get
            {
                int type = default;
                Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetType(this.nodeHandle, ref type));
                // The native integer is cast straight to NodeType without a range check, so an
                // unknown code yields an undefined enum value.
                return (NodeType)type;
            }
        }

        public UInt64 GetHandle() => LegacyNodePInvoke.GetHandle(this.nodeHandle);

        /// <summary>
        /// Returns the same fixed six tags for every node, in a new array on each call, without
        /// asking the native library.
        /// </summary>
        public PropertyTag[] GetIds()
        {
            return new PropertyTag[] {
            PropertyTag.Name,
            PropertyTag.ModifiedTime,
            PropertyTag.Size,
            PropertyTag.Flags,
            PropertyTag.PercentRead,
            PropertyTag.ThumbnailImage
        };
        }

        public byte[] GetPropertyBinary(PropertyTag propertyId)
        {
            var propSize = this.GetPropSize(propertyId);
            var data = new byte[propSize];
            // A zero size skips the native call and yields an empty array.
            if (propSize > 0)
            {
                Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyArrayUint8(this.nodeHandle, (UInt16)propertyId, data, propSize));
            }

            return data;
        }

        public byte GetPropertyByte(PropertyTag propertyId)
        {
            byte data = default;
            Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyUint8(this.nodeHandle, (UInt16)propertyId, ref data));
            return data;
        }

        public DateTime GetPropertyDateTime(PropertyTag propertyId)
        {
            Int64 rawData = 0;
            Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyDateTime(this.nodeHandle, (UInt16)propertyId, ref rawData));
            // The native value is read as a Windows file time in UTC; values outside what DateTime
            // can hold make FromFileTimeUtc throw ArgumentOutOfRangeException.
            return DateTime.FromFileTimeUtc(rawData);
        }

        public string GetPropertyString(PropertyTag propertyId)
        {
            var propSize = this.GetPropSize(propertyId);
            if (propSize > 0)
            {
                propSize += 2; // For some reason the GetPropSize is 2 short
                var data = new byte[propSize];
                // The last argument is a count of UTF-16 code units: a reported size of 10 becomes
                // a 12-byte buffer and a count of 6.
                Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyStringW(this.nodeHandle, (UInt16)propertyId, data, (UInt16)(propSize/2)));
                var unicode = new UnicodeEncoding();
                // Trailing NUL characters left in the padded buffer are removed after decoding.
                return unicode.GetString(data).TrimEnd('\0');
            }
            else
            {
                return "";
            }
        }

        public uint GetPropertyUint32(PropertyTag propertyId)
        {
            uint data = 0;
            Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyUint32(this.nodeHandle, (UInt16)propertyId, ref data));
            return data;
        }

        public ulong GetPropertyUint64(PropertyTag propertyId)
        {
            ulong data = 0;
            Helpers.ThrowOnFailure(() => LegacyNodePInvoke.GetPropertyUint64(this.nodeHandle, (UInt16)propertyId, ref data));
            return data;
        }

        public UInt16 GetPropSize(PropertyTag propertyId)
        {
            UInt16 bytes = 0;
            var result = LegacyNodePInvoke.GetPropSize(this.nodeHandle, (UInt16)propertyId, out bytes);
            // Status -108 is accepted alongside 0, so the caller gets whatever size the native
            // call left in bytes instead of an exception; any other nonzero status throws.
            if (result != 0 && result != -108)
                throw new DRReportException($"DRReport error {result}");
            return bytes;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (nodeHandle != IntPtr.Zero)
                {
                    // Only the native node is freed here; the report's CloseEntry is reached
                    // separately, through Close.
                    LegacyNodePInvoke.Free(nodeHandle);
                    nodeHandle = IntPtr.Zero;
                }

                disposedValue = true;
            }
        }

        // override finalizer only if 'Dispose(bool disposing)' has code to free unmanaged resources
        ~LegacyNode()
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

        public UInt16 Count => throw new NotSupportedException();

        public void Close()
        {
            // Throws NullReferenceException when the node was built without a report.
            this.report.CloseNode(this);
        }

        public void Save()
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, byte value)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, uint value)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, ulong value)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, DateTime value)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, string value)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(PropertyTag propertyId, byte[] data)
        {
            throw new NotSupportedException();
        }
    }
}
