using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the INode entry points. A node handle is freed once, with Free.
    /// </summary>
    internal class NodePInvoke
    {
        // Free of a null handle does nothing.
        [DllImport("DRReportCWrapper", EntryPoint = "INode_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr nodeHandle);

        // Returns the NodeType value itself, not a status code.
        [DllImport("DRReportCWrapper", EntryPoint = "INode_GetType", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetType(IntPtr nodeHandle);

        // Returns the entry's persistent id.
        [DllImport("DRReportCWrapper", EntryPoint = "INode_GetHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt64 GetHandle(IntPtr nodeHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "INode_Close", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Close(IntPtr nodeHandle);

        // Puts the node's property list into the report.
        [DllImport("DRReportCWrapper", EntryPoint = "INode_Save", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Save(IntPtr nodeHandle);

        // The list is owned by the node and lives as long as its handle.
        [DllImport("DRReportCWrapper", EntryPoint = "INode_GetPropListInterface", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropListInterface(IntPtr nodeHandle, out IntPtr propertyListHandle);
    }
}
