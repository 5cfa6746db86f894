/*
 * Reads a report's version, opens a report, and builds ReportInfo from a report header or from
 * plain file details.
 */
using DRReportDNC;
using Norrelix.Models;
using System.IO;

namespace Norrelix.Reports
{
    public interface IReportHandler
    {
        uint GetReportVersion(string reportPath);

        IReport OpenReport(string reportPath, string reportName);

        ReportInfo CreateReportInfo(ReportHeader reportHeader, string filename, int timeZoneOffset);

        ReportInfo CreateReportInfo(FileInfo fileInfo);
    }
}
