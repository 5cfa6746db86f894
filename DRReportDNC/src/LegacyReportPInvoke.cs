/*
 * Declares the native calls for reading reports in the legacy format. Open turns a single path
 * into a report handle, which the size, header and entry calls take first. Entries are reached by
 * persistent id through OpenEntry, or by walking down from a parent with GetChild and GetStepChild
 * and across siblings with GetNext and MoveNext.
 */
using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the ILegacyReport entry points, read-only. Node handles they give out are freed with ILegacyNode_Free.
    /// </summary>
    internal class LegacyReportPInvoke
    {
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_LegacyLoadLibraries", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 LegacyLoadLibraries();

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_LegacyUnloadLibraries", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void LegacyUnloadLibraries();

        /// <summary>
        /// CharSet.Unicode sends reportPath as a null-terminated UTF-16 string; unlike
        /// IReport_Open, it is one full path, not a directory and base name.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_Open", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Open(string reportPath, out IntPtr reportHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_Close", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Close(IntPtr reportHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr reportHandle);

        /// <summary>
        /// Works from a directory and base name rather than a handle, so no report need be open to
        /// call it.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_Delete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Delete(string baseDir, string baseFileName);

        /// <summary>
        /// ProgressCBDelegates is a class, so it is passed as a pointer to its sequential layout, a
        /// null reference as a null pointer, and each delegate field as a function pointer.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_Compress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Compress(IntPtr reportHandle, ProgressCBDelegates progressCBs);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_GetCurrentSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetCurrentSize(IntPtr reportHandle, out UInt64 size);

        /// <summary>
        /// The header is copied out with its five text fields read from inline UTF-16 buffers of
        /// ReportHeader.MaxText characters each.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_GetHeaderInfo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetHeaderInfo(IntPtr reportHandle, out ReportHeader header);

        /// <summary>
        /// nodeHandle is ref, not out like GetChild's, so its current value is also sent in.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_OpenEntry", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 OpenEntry(IntPtr reportHandle, UInt64 id, ref IntPtr nodeHandle);

        // Releases a reference taken by OpenEntry.
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_CloseEntry", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 CloseEntry(IntPtr reportHandle, IntPtr nodeHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_GetChild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetChild(IntPtr reportHandle, IntPtr parentHandle, out IntPtr nodeHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_GetStepChild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetStepChild(IntPtr reportHandle, IntPtr parentHandle, out IntPtr nodeHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_GetNext", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetNext(IntPtr reportHandle, IntPtr nodeHandle, out IntPtr nextHandle);

        /// <summary>
        /// Unlike GetNext, no second handle comes back; only the node handle passed in is involved.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "ILegacyReport_MoveNext", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 MoveNext(IntPtr reportHandle, IntPtr nodeHandle);
    }
}
