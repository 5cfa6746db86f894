using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the ILegacyNode entry points of the native wrapper. Every
    /// call takes a node handle the native side produced; these declarations do not own or free it,
    /// so the caller must pair each handle with exactly one Free.
    /// </summary>
    internal class LegacyNodePInvoke
    {
        /// <summary>
        /// Releases the native node. The handle must not be used after this call, and calling it
        /// twice on the same handle is outside what these declarations guard against.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr nodeHandle);

        /// <summary>
        /// Returns a status code, with the node type written through the ref argument. Callers
        /// should only read the type when the status is 0.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetType", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetType(IntPtr nodeHandle, ref Int32 type);

        /// <summary>
        /// Unlike the other calls, this returns the value directly rather than a status code, so
        /// there is no failure code to check here.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt64 GetHandle(IntPtr nodeHandle);

        /// <summary>
        /// Gets the size of the specified property
        /// </summary>
        /// <param name="nodeHandle">Node handle to use</param>
        /// <param name="propId">Property ID to retrieve the size for</param>
        /// <param name="size">UInt16 member for returning the requested property size</param>
        /// <returns>Return value from parsing the node. A return value of 0 is success.</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropSize(IntPtr nodeHandle, [In] UInt16 propId, [Out] out UInt16 size);

        /// <summary>
        /// Retrieves the byte value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Reference to a Byte that holds the requested value on output</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint8(IntPtr nodeHandle, [In] UInt16 propId, ref Byte buffer);

        /// <summary>
        /// Retrieves the unsigned int32 value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Reference to a UInt32 that holds the requested value on output</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyUint32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint32(IntPtr nodeHandle, [In] UInt16 propId, ref UInt32 buffer);

        /// <summary>
        /// Retrieves the unsigned int64 value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Reference to a UInt64 that holds the requested value on output</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyUint64", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint64(IntPtr nodeHandle, [In] UInt16 propId, ref UInt64 buffer);

        /// <summary>
        /// Retrieves the UTC date time value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Reference to an Int64 that holds the requested value on output</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyDateTime", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyDateTime(IntPtr nodeHandle, [In] UInt16 propId, ref Int64 buffer);

        /// <summary>
        /// Retrieves the unicode string value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Buffer to hold the requested value on output</param>
        /// <param name="maxChars">Maximum size of buffer in characters</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyStringW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyStringW(IntPtr nodeHandle, [In] UInt16 propId, [Out] byte[] buffer, [In] Int32 maxChars);

        /// <summary>
        /// Retrieves a byte array value of the requested property from the node
        /// </summary>
        /// <param name="nodeHandle">Handle to the node</param>
        /// <param name="propId">Nid of the property</param>
        /// <param name="buffer">Buffer to hold the requested value on output</param>
        /// <param name="maxCount">Maximum size of buffer in bytes</param>
        /// <returns>HRESULT of the node, or 0 on success</returns>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyNode_GetPropertyArrayUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyArrayUint8(IntPtr nodeHandle, [In] UInt16 propId, [Out] byte[] buffer, [In] Int32 maxCount);
    }
}
