/*
 * Wraps a native array handle and forwards every operation to native calls: loading or saving
 * against a node under a property tag, clearing, counting, reserving, appending 32-bit unsigned
 * values and reading them by index. Load, Save, Reserve, Add and the indexer route their calls
 * through Helpers.ThrowOnFailure; Clear and Count call the native side directly. The handle is
 * freed at most once, by Dispose or the finalizer.
 */
using System;
namespace DRReportDNC
{
    public class ArrayProperty : IArrayProperty, IDisposable
    {
        private IntPtr arrayHandle;
        public ArrayProperty(IntPtr arrayHandle)
        {
            this.arrayHandle = arrayHandle;
        }
        public void Load(INode node, PropertyTag propId)
        {
            Helpers.ThrowOnFailure(() => ArrayPropPInvoke.Load(arrayHandle, node.RawHandle, (ushort)propId), null);
        }
        public void Save(INode node, PropertyTag propId, bool compress)
        {
            Helpers.ThrowOnFailure(() => ArrayPropPInvoke.Save(arrayHandle, node.RawHandle, (ushort)propId, compress), null);
        }
        public void Clear()
        {
            ArrayPropPInvoke.Clear(arrayHandle);
        }
        public ushort Count
        {
            get { return ArrayPropPInvoke.Count(arrayHandle); }
        }
        public void Reserve(ushort count)
        {
            Helpers.ThrowOnFailure(() => ArrayPropPInvoke.Reserve(arrayHandle, count), null);
        }

        #region DataUInt Array Support

        public void Add(UInt32 value)
        {
            Helpers.ThrowOnFailure(() => ArrayPropPInvoke.Add4(arrayHandle, value), null);
        }
        public UInt32 this[ushort index]
        {
            get
            {
                // The compiler cannot tell that the lambda runs, so value must be assigned before
                // it is returned.
                UInt32 value = UInt32.MaxValue;
                Helpers.ThrowOnFailure(() => ArrayPropPInvoke.Get4(arrayHandle, index, out value), null);
                return value;
            }
        }

        #endregion
        #region IDisposable Support
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (arrayHandle != IntPtr.Zero)
                {
                    ArrayPropPInvoke.Free(arrayHandle);
                    // Zeroing the handle means later calls never free it a second time.
                    arrayHandle = IntPtr.Zero;
                }
                disposedValue = true;
            }
        }
        ~ArrayProperty()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // The handle is already freed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
