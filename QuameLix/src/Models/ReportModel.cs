/*
 * Wraps an opened report with its file path and format version, and exposes the values of the
 * report's header as properties. The header is read once in the constructor, so every header-based
 * property returns that snapshot rather than rereading the report. Filter and search criteria are
 * plain settable properties kept alongside it.
 */
using DRReportDNC;
using System;
using System.IO;
using Norrelix.Models;

namespace QuameLix.Models
{
    public class ReportModel
    {
        public bool FiltersEnabled { get; set; } = true;

        private ReportHeader header;

        public ReportModel(IReport norrelixReport, string reportPath, uint reportVersion)
        {
            Report = norrelixReport;
            ReportPath = reportPath;
            header = Report.GetHeaderInfo();
            ReportVersion = reportVersion;
        }

        public string ReportPath { get; private set; }
        public string ReportName => Path.GetFileName(ReportPath);
        public uint ReportVersion { get; private set; }
        public string Location => Path.GetDirectoryName(ReportPath);
        public IReport Report { get; private set; }
        public FilterCriteria FilterCriteria { get; set; }
        public FilterCriteria SearchFilterCriteria { get; set; }
        public SearchCriteria SearchCriteria { get; set; }

        public uint Size => header.Size;
        public ulong TotalErrorFiles => header.TotalErrorFiles;
        /// <summary>
        /// Repaired counts are error counts minus I/O-error counts: 1,000 error bytes with 300
        /// I/O-error bytes give 700 repaired bytes, and files are derived the same way.
        /// </summary>
        public ulong TotalRepairedBytes => header.TotalErrorBytes - header.TotalIOErrBytes;
        public ulong TotalRepairedFiles => header.TotalErrorFiles - header.TotalIOErrFiles;
        public ulong TotalIOErrBytes => header.TotalIOErrBytes;
        public ulong TotalIOErrFiles => header.TotalIOErrFiles;
        public ulong TotalGoodBytes => header.TotalGoodBytes;
        public ulong TotalGoodFiles => header.TotalGoodFiles;
        public ulong TotalBytes => header.TotalBytes;
        public ulong TotalFiles => header.TotalFiles;
        public ulong TotalSessions => header.TotalSessions;
        public ulong TotalDirectories => header.TotalDirectories;
        public byte AppVersionResourceVersion => header.AppVersionResourceVersion;
        public ulong TotalErrorBytes => header.TotalErrorBytes;
        public byte AppVersionBuild => header.AppVersionBuild;
        public byte AppVersionMajor => header.AppVersionMajor;
        public string ApplicationName => header.ApplicationName;
        public string VolumeName => header.VolumeName;
        public string DriveName => header.DriveName;
        public string Customer => header.Customer;
        public string JobName => header.JobName;
        public uint AppFlags => header.AppFlags;
        public ulong EntryCount => header.EntryCount;
        /// <summary>
        /// The header stores Windows file times as unsigned values; they are cast to long for
        /// FromFileTime, which returns local time.
        /// </summary>
        public DateTime LastMod => DateTime.FromFileTime((long)header.LastMod);
        public DateTime Created => DateTime.FromFileTime((long)header.Created);
        public ulong FileSize => header.FileSize;
        public int HoursOffsetFromUTC => header.HoursOffsetFromUTC;
        public byte AppVersionMinor => header.AppVersionMinor;
        public ulong LargestFileSize => header.LargestFileSize;
        /// <summary>
        /// Versions below 3, such as the version 2 reports opened through LegacyReport, count as
        /// legacy.
        /// </summary>
        public bool IsLegacyOdr => ReportVersion < 3;
    }
}
