using System;

namespace DRReportDNC
{
    /// <summary>
    /// Node that encapsulates a DRReport node
    /// </summary>
    public class Node : INode
    {
        private IntPtr nodeHandle;
        private bool disposedValue;
        private ObjectProperties props = default;
        /// <summary>
        /// MaxValue means no list has been loaded yet. It is compared with the node's current
        /// handle to detect a stale list.
        /// </summary>
        private UInt64 propsNodeHandle = UInt64.MaxValue;

        public Node(IntPtr nodeHandle)
        {
            this.nodeHandle = nodeHandle;
        }

        public IntPtr RawHandle { get => nodeHandle; }

        /// <summary>
        /// Type of Node
        /// </summary>
        public NodeType Type { get => (NodeType)NodePInvoke.GetType(this.nodeHandle); }

        /// <summary>
        /// Closes a node. Should be called after all property updates are complete.
        /// </summary>
        public void Close()
        {
            // Close needs a live handle, so it must come before Dispose, which frees the handle
            // and sets it to zero.
            Helpers.ThrowOnFailure(() => NodePInvoke.Close(this.nodeHandle));
        }

        public void Save()
        {
            // Neither Save nor Close frees the native handle; only Dispose does.
            Helpers.ThrowOnFailure(() => NodePInvoke.Save(this.nodeHandle));
        }

        /// <summary>
        /// Count of properties for this node.
        /// </summary>
        public UInt16 Count
        {
            get
            {
                // Every property read and write goes through this check, which costs one GetHandle
                // call per access.
                this.LazyLoadPropertyList();
                return this.props.Count;
            }
        }

        /// <summary>
        /// Identifiers for the properties associated with this node.
        /// </summary>
        /// <returns>Array of PropertyTags</returns>
        public PropertyTag[] GetIds()
        {
            this.LazyLoadPropertyList();
            return this.props.GetIds();
        }

        /// <summary>
        /// Determines size of property by given tag or name
        /// </summary>
        /// <param name="propertyId">Property Name or Type</param>
        /// <returns>Size in bytes</returns>
        public UInt16 GetPropSize(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropSize(propertyId);
        }

        public byte GetPropertyByte(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyByte(propertyId);
        }

        public uint GetPropertyUint32(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyUint32(propertyId);
        }

        public UInt64 GetPropertyUint64(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyUint64(propertyId);
        }

        public DateTime GetPropertyDateTime(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyDateTime(propertyId);
        }

        public string GetPropertyString(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyString(propertyId);
        }

        public byte[] GetPropertyBinary(PropertyTag propertyId)
        {
            this.LazyLoadPropertyList();
            return this.props.GetPropertyBinary(propertyId);
        }

        public void SetProperty(PropertyTag propertyId, byte value)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, value);
        }

        public void SetProperty(PropertyTag propertyId, uint value)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, value);
        }

        public void SetProperty(PropertyTag propertyId, ulong value)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, value);
        }

        public void SetProperty(PropertyTag propertyId, DateTime value)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, value);
        }

        public void SetProperty(PropertyTag propertyId, string value)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, value);
        }

        public void SetProperty(PropertyTag propertyId, byte[] data)
        {
            this.LazyLoadPropertyList();
            this.props.SetProperty(propertyId, data);
        }

        /// <summary>
        /// Gets properties handle for this node.
        /// </summary>
        /// <returns>Property Handle</returns>
        public UInt64 GetHandle() => NodePInvoke.GetHandle(this.nodeHandle);

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (this.nodeHandle != IntPtr.Zero)
                {
                    NodePInvoke.Free(this.nodeHandle);
                    this.nodeHandle = IntPtr.Zero;
                }

                disposedValue = true;
            }
        }

        // override finalizer only if 'Dispose(bool disposing)' has code to free unmanaged resources
        ~Node()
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

        private void LazyLoadPropertyList()
        {
            UInt64 currentHandle = NodePInvoke.GetHandle(this.nodeHandle);
            // The list is rebuilt whenever GetHandle returns a value other than the one it was
            // loaded for. Otherwise the cached list is reused.
            if (this.props == null || this.propsNodeHandle != currentHandle)
            {
                IntPtr propertyListHandle = IntPtr.Zero;
                Helpers.ThrowOnFailure(() => NodePInvoke.GetPropListInterface(this.nodeHandle, out propertyListHandle));
                this.props = new ObjectProperties(propertyListHandle);
                // Record the handle only after the list is built. If GetPropListInterface throws,
                // the next access retries.
                this.propsNodeHandle = currentHandle;
            }
        }
    }
}
