/*
 * Wraps a native object list handle. Load fills the list from a node's property, and Save writes
 * it back, optionally compressed. The indexer and Add each return a new ObjectProperties wrapper
 * around an element handle that the native list supplies. Count and Clear pass straight through,
 * and Dispose frees the list handle once.
 */
using System;

namespace DRReportDNC
{
    public class ObjectListProperty : IObjectListProperty
    {
        private IntPtr listHandle;
        private bool disposedValue;

        public ObjectListProperty(IntPtr listHandle)
        {
            this.listHandle = listHandle;
        }


        public void Clear() => ObjectListPInvoke.Clear(this.listHandle);

        public void Load(INode node, PropertyTag propId)
        {
            // The node must be non-null because its RawHandle is read; the tag is narrowed to
            // UInt16.
            Helpers.ThrowOnFailure(() => ObjectListPInvoke.Load(this.listHandle, node.RawHandle, (UInt16)propId));
        }

        public void Save(INode node, PropertyTag propId, bool compress)
        {
            Helpers.ThrowOnFailure(() => ObjectListPInvoke.Save(this.listHandle, node.RawHandle, (UInt16)propId, compress));
        }

        public ushort Count => ObjectListPInvoke.Count(this.listHandle);

        public IPropertyObject this[UInt16 index]
        {
            get
            {
                IntPtr objectHandle = IntPtr.Zero;
                // Index bounds are not checked here; the native Get status goes to
                // Helpers.ThrowOnFailure, and each read creates a separate wrapper.
                Helpers.ThrowOnFailure(() => ObjectListPInvoke.Get(this.listHandle, index, out objectHandle));
                return new ObjectProperties(objectHandle);
            }
        }

        public IPropertyObject Add()
        {
            IntPtr objectHandle = IntPtr.Zero;
            Helpers.ThrowOnFailure(() => ObjectListPInvoke.Add(this.listHandle, out objectHandle));
            return new ObjectProperties(objectHandle);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (this.listHandle != IntPtr.Zero)
                {
                    ObjectListPInvoke.Free(this.listHandle);
                    // Zeroing the handle makes later Dispose calls and the finalizer skip the
                    // free.
                    this.listHandle = IntPtr.Zero;
                }

                this.disposedValue = true;
            }
        }

        // override finalizer only if 'Dispose(bool disposing)' has code to free unmanaged resources
        ~ObjectListProperty()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
