/*
 * Keeps the breadcrumb bar in step with the rest of the app by listening on the message hub and
 * turning its clicks back into hub events. Selecting a report stores its name, full path and
 * model, and shows the navigation strip; loading the report list hides it again. Filter and search
 * state arrive as events and are kept here, so the toggle and text-export commands can read them.
 * The export command hands the current report to the report service and publishes an event before
 * and after the save.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Services;
using QuameLix.Models;
using Norrelix.Models;
using System.IO;


namespace QuameLix.ViewModels
{
    public class BreadCrumbViewModel : ViewModelBase
    {
        private readonly IMessageHub _messageHub;
        private INorrelixReportService _norrelixReportService;
        private string _reportName;
        private ReportModel _currentReport;
        private string _reportFullPath;
        /// <summary>
        /// Mirrors whether a filter is applied to the current report. It is set only by hub events
        /// and by the return-to-list command, never by the toggle command itself.
        /// </summary>
        private bool isFilteringActive;
        private FilterCriteria filterParams;
        /// <summary>
        /// Chooses which criteria the text export uses; SwitchResultViewEvent updates it.
        /// </summary>
        private bool isSearchActive;
        private Visibility showReportNavigation;
        public BreadCrumbViewModel(IMessageHub messageHub, INorrelixReportService norrelixReportService)
        {
            _messageHub = messageHub;
            _norrelixReportService = norrelixReportService;

            // The navigation strip stays hidden until a report is selected.
            ShowReportNavigation = Visibility.Collapsed;

            _messageHub.Subscribe<ReportSelectedEvent>(received =>
            {
                ReportName = received.selectedReport.ReportName;
                // Relies on ReportName having been set on the line above, because the path is
                // built from that property: location C:\Reports and name a.txt give
                // C:\Reports\a.txt.
                ReportFullPath = Path.Combine(received.selectedReport.Location, ReportName);
                CurrentReport = received.selectedReport;
                ShowReportNavigation = Visibility.Visible;
                // A newly selected report starts unfiltered, whatever the previous report had.
                IsFilteringActive = false;
            });

            messageHub.Subscribe<ApplyFilterEvent>(action =>
            {
                FilterParams = action.FilterParams;
                // Filtering counts as active only when the event carries both criteria and the
                // enabled flag; an enabled event with null criteria leaves it false.
                if (FilterParams != null && action.FilterEnabled)
                    IsFilteringActive = true;
                else IsFilteringActive = false;
            });
            messageHub.Subscribe<SwitchResultViewEvent>(action =>
            {
                IsSearchActive = action.IsSearchViewActive;
            });
            // Hides the strip whenever the report list is loaded, whichever code publishes the
            // event.
            messageHub.Subscribe<ReportsLoadedEvent>(action =>
            {
                ShowReportNavigation = Visibility.Collapsed;
            });

        }
        public string ReportName
        {
            get { return _reportName; }
            set { SetProperty(ref _reportName, value); }
        }
        public ReportModel CurrentReport
        {
            get { return _currentReport; }
            set { SetProperty(ref _currentReport, value); }
        }
        public string ReportFullPath
        {
            get { return _reportFullPath; }
            set { SetProperty(ref _reportFullPath, value); }
        }

        public ICommand ShowFiltersCommand
        {
            get
            {
                // Each read of the property builds a new command, and the FilterEvent it publishes
                // carries no criteria.
                return new RelayCommand(() =>
                {
                    _messageHub.Publish(new FilterEvent(null));
                }, () => true);
            }
        }
        public ICommand ShowSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                        _messageHub.Publish(new SearchEvent(null, null));
                }, () => true);
            }
        }
        public ICommand DownloadTxtReportCommand
        {
            get
            {
                // The string parameter is passed to SaveAsTextAsync as its second argument. The
                // command can run only with a non-empty parameter and a selected report.
                return new RelayCommand<string>(async p =>
                {
                    // A null SaveReportEvent is published before the save begins, so only its type
                    // carries meaning to subscribers.
                    _messageHub.Publish((SaveReportEvent)null);
                    try
                    {
                        // In the search view the export passes the report's search filter and
                        // search criteria. Otherwise it passes the filter criteria only when the
                        // report's FiltersEnabled is true, and null when it is false; the third
                        // argument is null in both branches.
                        if (IsSearchActive)
                            await _norrelixReportService.SaveAsTextAsync(CurrentReport.Report, p, null, CurrentReport.SearchFilterCriteria, CurrentReport.SearchCriteria);
                        else await _norrelixReportService.SaveAsTextAsync(CurrentReport.Report, p, null, CurrentReport.FiltersEnabled ? CurrentReport.FilterCriteria : null, null);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // A path, I/O or access error is reported to the user, and the progress
                        // dialog is still told to close below.
                        _messageHub.Publish(new ShowErrorMessageEvent() { Message = e.Message });
                    }
                    // Runs after a handled save error too, so the progress dialog switches to its
                    // finished state even when nothing was written.
                    _messageHub.Publish((CloseDownloadProgressEvent)null);
                }, x => !string.IsNullOrEmpty(x)&& CurrentReport != null);
            }
        }
        public ICommand ShowReportsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Returning to the list clears the filter flag, hides the strip and empties
                    // the name, then announces the list with ReportsLoadedEvent.
                    IsFilteringActive = false;
                    ShowReportNavigation = Visibility.Collapsed;
                    ReportName = "";
                    _messageHub.Publish(new ReportsLoadedEvent());
                }, () => true);
            }
        }
        public ICommand ToggleFilterCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Sets the report's FiltersEnabled to the opposite of the current state; the
                    // export command reads that flag.
                    if (CurrentReport != null)
                        CurrentReport.FiltersEnabled = !IsFilteringActive;
                    // IsFilteringActive is not changed here. The ApplyFilterEvent subscription in
                    // the constructor sets it when the hub delivers this event, and keeps it false
                    // if FilterParams is null.
                    _messageHub.Publish(new ApplyFilterEvent(FilterParams, !IsFilteringActive));
                }, () => true);
            }
        }
        public ICommand SwitchViewCommand
        {
            get
            {
                return new RelayCommand<string>(x =>
                {
                    // The view name is passed through unchanged; a null or empty name disables the
                    // command.
                    _messageHub.Publish(new SwitchViewEvent(x));
                }, x => !string.IsNullOrEmpty(x));
            }
        }
        public bool IsFilteringActive
        {
            get { return isFilteringActive; }
            set
            {
                SetProperty(ref isFilteringActive, value);
            }
        }
        public FilterCriteria FilterParams
        {
            get { return filterParams; }
            set { SetProperty(ref filterParams, value); }
        }
        public bool IsSearchActive
        {
            get { return isSearchActive; }
            set
            {
                SetProperty(ref isSearchActive, value);
            }
        }
        public Visibility ShowReportNavigation
        {
            get { return showReportNavigation; }
            set { SetProperty(ref showReportNavigation, value); }
        }
    }
    
}
