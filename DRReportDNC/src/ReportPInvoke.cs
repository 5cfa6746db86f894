/*
 * Declares the native calls for creating, opening and walking reports in the current format.
 * Create and Open return a report handle through an out parameter. The entry calls take that
 * handle first and hand back node handles; GetNext or GetNextInPlace moves across siblings, and
 * OpenEntry finds an entry again by the id that INode_GetHandle returns.
 */
using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the IReport entry points. Node handles they give out are freed with INode_Free.
    /// </summary>
    internal class ReportPInvoke
    {
        // C: (const char16_t*, const char16_t*, const ReportCreateParams*, int32_t, void**)
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Create(string baseDir, string baseFileName, ReportCreateParams createParams, bool overwriteExisting, out IntPtr reportHandle);

        /// <summary>
        /// readOnly crosses as a 4-byte Win32 BOOL, matching the int32_t that Create's
        /// overwriteExisting uses; strings go as UTF-16 under CharSet.Unicode.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Open", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Open(string baseDir, string baseFileName, bool readOnly, out IntPtr reportHandle);

        /// <summary>
        /// Needs no report handle, only the directory and base name of the report.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Delete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Delete(string baseDir, string baseFileName);

        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr reportHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Save", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Save(IntPtr reportHandle);

        // C: (void*, const ProgressCBs*); a null structure means no callbacks.
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_Compress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Compress(IntPtr reportHandle, ProgressCBDelegates progressCBs);

        /// <summary>
        /// The size comes back through the out UInt64; the Int32 return carries the call's status.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetCurrentSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetCurrentSize(IntPtr reportHandle, out UInt64 size);

        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetHeaderInfo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetHeaderInfo(IntPtr reportHandle, out ReportHeader header);

        /// <summary>
        /// nodeHandle is ref, so the caller's current value goes in with the call and is read back
        /// after it.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_CreateNewEntry", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 CreateNewEntry(IntPtr reportHandle, IntPtr parentHandle, IntPtr previousHandle, ref IntPtr nodeHandle);

        /// <summary>
        /// type takes a NodeType cast to Int32: Session 1, Directory 2 or File 3.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_CreateNewStepChildEntry", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 CreateNewStepChildEntry(IntPtr reportHandle, IntPtr parentHandle, Int32 type, ref IntPtr nodeHandle);

        /// <summary>
        /// id is the persistent value INode_GetHandle returns, so an entry found once can be opened
        /// again later.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_OpenEntry", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 OpenEntry(IntPtr reportHandle, UInt64 id, ref IntPtr nodeHandle);

        /// <summary>
        /// GetChild and GetStepChild give a new handle through out, so nothing the caller held
        /// beforehand is sent in.
        /// </summary>
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetChild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetChild(IntPtr reportHandle, IntPtr parentHandle, out IntPtr nodeHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetStepChild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetStepChild(IntPtr reportHandle, IntPtr parentHandle, out IntPtr nodeHandle);

        // Gives a new handle on the next sibling.
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetNext", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetNext(IntPtr reportHandle, IntPtr nodeHandle, out IntPtr nextHandle);

        // Moves the given handle itself to its next sibling.
        [DllImport("DRReportCWrapper", EntryPoint = "IReport_GetNextInPlace", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 GetNextInPlace(IntPtr reportHandle, IntPtr nodeHandle);
    }
}
