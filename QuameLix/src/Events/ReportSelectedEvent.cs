/*
 * Event payload exposing the selected ReportModel as a public readonly field rather than a
 * property.
 */
using QuameLix.Models;

namespace QuameLix.Events
{
    public class ReportSelectedEvent
    {
        public readonly ReportModel selectedReport;

        public ReportSelectedEvent(ReportModel selectedReport)
        {
            this.selectedReport = selectedReport;
        }
    }
}
