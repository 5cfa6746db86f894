/*
 * Receives a report's summary from the native GetHeaderInfo calls as one sequential block: the
 * text fields first, then times, counts and byte totals, then application data.
 */
using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Report summary filled by the native GetHeaderInfo. Times are FILETIME values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ReportHeader
    {
        /// <summary>
        /// Counted in characters under CharSet.Unicode, so each text field takes 256 bytes and the
        /// five take 1,280.
        /// </summary>
        public const int MaxText = 128;

        /// <summary>Size of this structure in bytes.</summary>
        public uint Size;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxText)]
        public string Customer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxText)]
        public string JobName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxText)]
        public string DriveName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxText)]
        public string VolumeName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxText)]
        public string ApplicationName;

        /// <summary>
        /// Created is signed and LastMod unsigned, though both hold FILETIME ticks; either way the
        /// field is 8 bytes wide.
        /// </summary>
        public long Created;
        public ulong LastMod;
        public ulong FileSize;
        /// <summary>
        /// The counters through LargestFileSize are each an unsigned 64-bit field in this fixed
        /// order, which must match the native structure.
        /// </summary>
        public ulong EntryCount;
        public ulong TotalFiles;
        public ulong TotalDirectories;
        public ulong TotalSessions;
        public ulong TotalBytes;
        public ulong TotalGoodFiles;
        public ulong TotalGoodBytes;
        public ulong TotalErrorFiles;
        public ulong TotalErrorBytes;
        public ulong TotalIOErrFiles;
        public ulong TotalIOErrBytes;
        public ulong LargestFileSize;
        public uint AppFlags;
        public int HoursOffsetFromUTC;
        public byte AppVersionMajor;
        public byte AppVersionMinor;
        public byte AppVersionBuild;
        public byte AppVersionResourceVersion;
    }
}
