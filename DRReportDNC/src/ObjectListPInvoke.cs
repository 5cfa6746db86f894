/*
 * Declares the native functions behind an object list property, whose elements are property lists.
 * A handle from Alloc is the first argument of every other call and is released by Free. Load and
 * Save move the list to and from one property of a node, and Get and Add hand out element handles.
 */
using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the IObjectList entry points, a list of property lists kept in a Binary property.
    /// </summary>
    internal class ObjectListPInvoke
    {
        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Alloc", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Alloc();

        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr listHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Load", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Load(IntPtr listHandle, IntPtr nodeHandle, UInt16 propId);

        /// <summary>
        /// compress is marshalled as a 4-byte Win32 BOOL, the default for bool here.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Save", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Save(IntPtr listHandle, IntPtr nodeHandle, UInt16 propId, bool compress);

        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Clear", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Clear(IntPtr listHandle);

        /// <summary>
        /// Count and Get's index are UInt16, so the count read back cannot pass 65,535.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Count", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 Count(IntPtr listHandle);

        // The property list stays owned by the object list.
        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Get", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Get(IntPtr listHandle, UInt16 index, out IntPtr objectHandle);

        /// <summary>
        /// The new element's handle comes back through objectHandle, alongside the Int32 status.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IObjectList_Add", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Add(IntPtr listHandle, out IntPtr objectHandle);
    }
}
