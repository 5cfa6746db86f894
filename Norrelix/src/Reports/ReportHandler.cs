/*
 * Builds ReportInfo summaries from a parsed report header or, when only the file is known, from
 * file-system metadata. It also opens report files: it reads a one-byte format version and then
 * hands the file to the reader that matches it. OpenReport reads the version from the combined
 * folder and file name, then passes the folder and name separately to the chosen reader.
 */
using DRReportDNC;
using System.IO;
using Norrelix.Models;

namespace Norrelix.Reports
{
    public class ReportHandler : IReportHandler
    {
        /// <summary>
        /// Created is read as a Windows FILETIME in UTC and then shifted by whole hours. For
        /// example, an offset of -5 turns 12:00 into 07:00; the resulting DateTime keeps Kind Utc.
        /// </summary>
        public ReportInfo CreateReportInfo(ReportHeader reportHeader, string filename, int timeZoneOffset)
        {
            return new ReportInfo
            {
                FileName = filename,
                Customer = reportHeader.Customer,
                DriveName = reportHeader.DriveName,
                VolumeName = reportHeader.VolumeName,
                JobName = reportHeader.JobName,
                FileSize = reportHeader.FileSize,
                Created = System.DateTime.FromFileTimeUtc(reportHeader.Created).AddHours(timeZoneOffset),
                TotalErrorFiles = reportHeader.TotalErrorFiles,
                TotalFiles = reportHeader.TotalFiles,
                TotalGoodFiles = reportHeader.TotalGoodFiles
            };
        }

        /// <summary>
        /// Used when no header is available: the header-only text fields become empty strings, and
        /// the file totals stay at their default values.
        /// </summary>
        public ReportInfo CreateReportInfo(FileInfo fileInfo)
        {
            return new ReportInfo
            {
                FileName = fileInfo.Name,
                Customer = string.Empty,
                DriveName = string.Empty,
                VolumeName = string.Empty,
                JobName = string.Empty,
                FileSize = (ulong)fileInfo.Length,
                Created = fileInfo.CreationTimeUtc
            };
        }

        public uint GetReportVersion(string reportPath)
        {
            uint ver = 0;
            // FileShare.ReadWrite allows the version to be read while another handle still has the
            // report open for writing. A file shorter than nine bytes makes ReadByte throw
            // EndOfStreamException.
            using (var reader = new BinaryReader(File.Open(reportPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // report version is stored at offset 8
                reader.BaseStream.Position = 8;
                ver = reader.ReadByte();
            }
            return ver;
        }

        /// <summary>
        /// Returns null for any version other than 2 or 3, so callers must handle a null report.
        /// Version 2 goes to LegacyReport and version 3 goes to Report.
        /// </summary>
        public IReport OpenReport(string reportPath, string reportName)
        {
            IReport report = null;
            var ver = GetReportVersion(Path.Combine(reportPath, reportName));
            if (ver == 2)
            {
                report = LegacyReport.Open(reportPath, reportName, true);
            }
            else if (ver == 3)
            {
                report = Report.Open(reportPath, reportName, true);
            }
            return report;
        }
    }
}
