using System;
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Platform Invoke declarations over the IPropEnum entry points, an enumerator of property ids.
    /// </summary>
    internal class PropEnumPInvoke
    {
        // 0 while there is a current id.
        [DllImport("DRReportCWrapper", EntryPoint = "IPropEnum_MoveNext", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 MoveNext(IntPtr enumHandle);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropEnum_Get16", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Get16(IntPtr enumHandle, out UInt16 id);

        [DllImport("DRReportCWrapper", EntryPoint = "IPropEnum_Free", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Free(IntPtr enumHandle);
    }
}
