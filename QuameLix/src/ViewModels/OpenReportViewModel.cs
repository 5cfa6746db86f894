/*
 * Keeps the list of open reports and tracks which one is current. A ReportsLoadedEvent opens each
 * new path through the report service, selects the report for the first path, and gathers any
 * failures into one error message. Commands select a report by path, publish the selection, save
 * the current report as text between progress and close events, and remove the current report. A
 * CancelDownloadProgressEvent cancels the token source the service exposes.
 */
using System;
using System.Linq;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Models;
using System.Collections.Generic;
using QuameLix.Services;
using System.IO;

namespace QuameLix.ViewModels
{
    public class OpenReportViewModel : ViewModelBase
    {
        public ReportFilesModel ReportList { get; } = new ReportFilesModel();
        private readonly INorrelixReportService reportService;


        public OpenReportViewModel(IMessageHub messageHub, INorrelixReportService norrelixReportService)
        {
            MessageHub = messageHub;
            reportService = norrelixReportService;
            MessageHub.Subscribe<ReportsLoadedEvent>(AddReports);
            MessageHub.Subscribe<CancelDownloadProgressEvent>(CancelDownloadProgressEvent);

            SelectionChanged = new RelayCommand<string>(
                (s) => {
                    // Uses an exact, case-sensitive path match; when no report has path s,
                    // CurrentItem stays as it was.
                    IEnumerable<ReportModel> returnList = ReportList.Reports.Where(r => r.ReportPath.Equals(s));
                    if (returnList.Count() > 0)
                        CurrentItem = returnList.First();
                    },
                 x => !string.IsNullOrEmpty(x));

            Download = new RelayCommand<string>(async (p) => {

                // The progress event goes out before the save, and the close event after it on
                // both the success and the path, I/O or access error routes.
                MessageHub.Publish<SaveReportEvent>(null);

                try
                {
                    // Unlike the search downloads, this passes no item selection, filter criteria
                    // or search criteria.
                    await reportService.SaveAsTextAsync(CurrentItem.Report, p, null, null, null);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                    MessageHub.Publish(new ShowErrorMessageEvent() { Message = e.Message });
                }

                MessageHub.Publish<CloseDownloadProgressEvent>(null);
            }, x => !string.IsNullOrEmpty(x) && CurrentItem != null);

            ItemSelected = new RelayCommand(() => MessageHub.Publish(new ReportSelectedEvent(CurrentItem)), ()=> CurrentItem != null);

            RemoveReport = new RelayCommand(() => 
            {
                // The report is disposed before its entry leaves the list. The first remaining
                // entry then becomes current, or null when the list is empty, which disables
                // Download, ItemSelected and RemoveReport.
                CurrentItem.Report.Dispose();
                ReportList.Reports.Remove(CurrentItem);
                CurrentItem = ReportList.Reports.FirstOrDefault();
            }, () => CurrentItem != null);

        }

        private void AddReports(ReportsLoadedEvent r)
        {
            if (r.ReportPaths != null)
            {
                Dictionary<string, Exception> exceptions = new Dictionary<string, Exception>(r.ReportPaths.Count);

                foreach (string path in r.ReportPaths)
                {
                    // Paths that are already open are skipped, so loading the same file twice
                    // opens it once.
                    if (!ReportList.Reports.Where(x => x.ReportPath.Equals(path)).Any())
                    {
                        try
                        {
                            // The version is read first and passed to OpenReport. Any exception
                            // for one path is stored under that path, so the remaining paths still
                            // open.
                            var version = reportService.GetReportVersion(path);
                            var report = reportService.OpenReport(path, version);
                            ReportList.Reports.Add(new ReportModel(report, path, version));
                        }
                        catch (Exception e)
                        {
                            exceptions.Add(path, e);
                        }
                    }
                }
                // Selects the report for the first path in the event, whether it was opened now or
                // earlier; if that path failed to open, the selection is left alone.
                var m = ReportList.Reports.FirstOrDefault(x => x.ReportPath.Equals(r.ReportPaths.First()));
                if (m != null) 
                {
                    CurrentItem = m;
                }
                if (exceptions.Any())
                {
                    // For failures on paths a and b, the text reads a, a colon, a newline, a space
                    // and a's message, then two newlines, followed by the same for b.
                    string errorMsg = exceptions.Select(v => $"{v.Key}:{Environment.NewLine} {v.Value.Message}{Environment.NewLine}{Environment.NewLine}").Aggregate((s1, s2) => s1 + s2);
                    MessageHub.Publish(new ShowErrorMessageEvent() { Message = $"Following errors occured during opening the files:{Environment.NewLine}{errorMsg}" });
                }
                // Empties the event's collection; because LoadReportsViewModel publishes its own
                // Files list, its next pick publishes only the newly picked paths.
                r.ReportPaths.Clear();
            }
        }

        public ICommand SelectionChanged { get; private set; }
        public ICommand ItemSelected { get; private set; }
        public ICommand Download { get; private set; }
        public ICommand RemoveReport { get; private set; }


        private ReportModel currentItem;
        private IMessageHub MessageHub { get; set; }

        public ReportModel CurrentItem
        {
            get { return currentItem; }
            set { SetProperty(ref currentItem, value); }
        }

        private void CancelDownloadProgressEvent(CancelDownloadProgressEvent obj)
        {
            reportService.CancelTokenSource.Cancel();
        }
    }
}
