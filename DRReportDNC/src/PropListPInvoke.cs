/*
 * Declares the native calls that read and write typed properties of one property list, each
 * addressed by a 16-bit tag. Fixed-size getters fill a variable passed by ref. Strings and byte
 * arrays are copied into a caller buffer whose capacity goes with the call, and GetPropSize
 * reports a property's size in bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the IPropList entry points. Sizes are in bytes, string lengths in UTF-16 characters.
    /// </summary>
    internal class PropListPInvoke
    {
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropCount", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 GetPropCount(IntPtr listHandle);

        /// <summary>
        /// Returns an enumerator handle over the list's tags, to be walked with IPropEnum_MoveNext
        /// and Get16 and released with IPropEnum_Free.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropIdEnum", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropIdEnum(IntPtr listHandle, out IntPtr enumHandle);

        // -108 when the property is absent.
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropSize(IntPtr listHandle, UInt16 propId, out UInt16 size);

        /// <summary>
        /// The value parameters of these getters are ref, so the caller's current value is sent in
        /// as well as read back.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint8(IntPtr listHandle, UInt16 propId, ref Byte value);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyUint32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint32(IntPtr listHandle, UInt16 propId, ref UInt32 value);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyUint64", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyUint64(IntPtr listHandle, UInt16 propId, ref UInt64 value);

        /// <summary>
        /// The time crosses as a signed 64-bit FILETIME count, the form DateTime.ToFileTime and
        /// DateTime.FromFileTime use: 100-nanosecond ticks counted from the FILETIME epoch.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyFiletime", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyFiletime(IntPtr listHandle, UInt16 propId, ref Int64 value);

        // Writes at most maxChars characters, the terminator included.
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyStringW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyStringW(IntPtr listHandle, UInt16 propId, [Out] byte[] buffer, Int32 maxChars);

        /// <summary>
        /// Unlike the string getter, whose byte buffer must hold two bytes per character (maxChars
        /// 6 needs 12 bytes), maxCount here counts bytes. The [Out] buffer is copied back to the
        /// managed array, and since GetPropSize gives sizes as UInt16, a property's reported size
        /// is at most 65,535 bytes.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_GetPropertyArrayUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetPropertyArrayUint8(IntPtr listHandle, UInt16 propId, [Out] byte[] buffer, Int32 maxCount);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyUint8(IntPtr listHandle, UInt16 propId, Byte value);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyUint32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyUint32(IntPtr listHandle, UInt16 propId, UInt32 value);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyUint64", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyUint64(IntPtr listHandle, UInt16 propId, UInt64 value);

        /// <summary>
        /// Unlike the other setters, the FILETIME value goes by ref, as a pointer to the Int64.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyFiletime", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyFiletime(IntPtr listHandle, UInt16 propId, ref Int64 value);

        /// <summary>
        /// CharSet.Unicode passes value as UTF-16, and length is in characters, not bytes: 5
        /// characters take 10 bytes.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyStringW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyStringW(IntPtr listHandle, UInt16 propId, string value, Int32 length);

        /// <summary>
        /// count gives how many bytes of data to store, in the same units GetPropSize reports.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IPropList_SetPropertyArrayUint8", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 SetPropertyArrayUint8(IntPtr listHandle, UInt16 propId, byte[] data, Int32 count);
    }
}
