/*
 * Declares the native functions behind a UInt32 array property. Alloc returns a handle that every
 * other call takes as its first argument and that Free releases. Load and Save copy the list
 * between that handle and one property of a node, named by its 16-bit tag.
 */
using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the IArrayProp entry points, a UInt32 list kept in a Binary property.
    /// </summary>
    internal class ArrayPropPInvoke
    {
        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Alloc", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Alloc();

        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr arrayHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Load", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Load(IntPtr arrayHandle, IntPtr nodeHandle, UInt16 propId);

        /// <summary>
        /// compress crosses as a 4-byte Win32 BOOL, the default marshalling for bool in Platform
        /// Invoke.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Save", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Save(IntPtr arrayHandle, IntPtr nodeHandle, UInt16 propId, bool compress);

        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Clear", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Clear(IntPtr arrayHandle);

        /// <summary>
        /// Count and the index of Get4 are UInt16, so the count this can report tops out at 65,535.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Count", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 Count(IntPtr arrayHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Reserve", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Reserve(IntPtr arrayHandle, UInt16 count);

        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Add4", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Add4(IntPtr arrayHandle, UInt32 value);

        /// <summary>
        /// The value comes back through the out parameter, kept apart from the Int32 return, which
        /// is the call's status.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IArrayProp_Get4", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Get4(IntPtr arrayHandle, UInt16 index, out UInt32 value);
    }
}
