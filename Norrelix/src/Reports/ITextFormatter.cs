/*
 * Renders report items, per-directory totals, and a report header and footer as text; the header
 * takes the active filter and search settings.
 */
using Norrelix.Models;

namespace Norrelix.Reports
{
    public interface ITextFormatter
    {
        string ReportItemToString(ReportItem reportItem);

        string GenerateDirInfoString(uint dirFilesCounter, ulong dirFilesSize);

        string GetReportHeader(DRReportDNC.ReportHeader reportHeader, ulong reportFileSize, FilterCriteria filters, bool dirReport = false, SearchCriteria searchCriteria = null);

        string GetReportFooter(ReportDataSummary reportData, bool footerType);
    }
}
