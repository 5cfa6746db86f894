/*
 * Carries the caller-supplied header fields into IReport_Create, marshalled as a pointer to this
 * sequential layout.
 */
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// The header values of a new report that the native side cannot work out itself.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class ReportCreateParams
    {
        /// <summary>
        /// Each text field is an inline buffer of ReportHeader.MaxText UTF-16 characters; a longer
        /// string is cut to fit, with the last slot kept for the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ReportHeader.MaxText)]
        public string Customer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ReportHeader.MaxText)]
        public string JobName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ReportHeader.MaxText)]
        public string DriveName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ReportHeader.MaxText)]
        public string VolumeName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ReportHeader.MaxText)]
        public string ApplicationName;

        /// <summary>
        /// Field order fixes the native layout, so it must not change.
        /// </summary>
        public uint AppFlags;
        public int HoursOffsetFromUTC;
        public byte AppVersionMajor;
        public byte AppVersionMinor;
        public byte AppVersionBuild;
        public byte AppVersionResourceVersion;
    }
}
