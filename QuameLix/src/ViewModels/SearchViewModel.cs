/*
 * Searches the selected report's tree and collects the matching items for display. A
 * BeginSearchEvent cancels any running search and waits until it has ended. It then snapshots the
 * selected report and its criteria, builds a progress text from them, and walks every root node
 * depth first on a worker thread through the service's GetSearchResults. Matches gather in a batch
 * list that is flushed into SearchResults, under searchResultsLock, each time it reaches
 * batchLoadValue items and once more at the end. Other commands save results as text, restart the
 * search with kept or cleared criteria, stop it, or switch between list and thumbnail views;
 * loading reports or opening a folder also cancels a running search.
 */
using DRReportDNC;
using System;
using System.Text;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Services;
using System.Collections.Generic;
using QuameLix.Models;
using System.Linq;
using System.Windows;
using QuameLix.Infrastructure.Navigation;
using System.Threading.Tasks;
using System.Threading;
using System.Configuration;
using System.Collections.Specialized;
using System.Windows.Data;
using System.IO;
using Norrelix.Models;
using Norrelix.Types;

namespace QuameLix.ViewModels
{
    public class SearchViewModel : ViewModelBase
    {
        private readonly IMessageHub messageHub;
        private INorrelixReportService norrelixReportService;
        /// <summary>
        /// Null until the first search runs; each search creates a new source and disposes it when
        /// the search ends.
        /// </summary>
        public CancellationTokenSource SearchCancelSource { get; set; }
        /// <summary>
        /// Holds the matches already flushed from searchBatchList; every write holds
        /// searchResultsLock, the same lock registered for WPF binding in the constructor.
        /// </summary>
        public RangeCollection<TreeItem> SearchResults { get; } = new RangeCollection<TreeItem>();
        private ReportModel selectedReportFile;
        /// <summary>
        /// Holds matches found but not yet flushed. Only the walk in progress touches this list,
        /// and WalkTree awaits each step in turn, so the list has no lock of its own.
        /// </summary>
        private List<TreeItem> searchBatchList = new List<TreeItem>();
        private IDialogService dialogService;
        private INavigationService navigationService;
        private IReport currentSearchReport;
        /// <summary>
        /// The currentSearch fields are the snapshot of the running search, taken when it starts.
        /// </summary>
        private SearchCriteria currentSearchCriteria;
        private FilterCriteria currentSearchFilterCriteria;
        private uint batchLoadValue;
        private readonly object searchResultsLock = new object();
        private Visibility listViewVisibility;
        private Visibility thumbnailViewVisibility;
        private string searchProgressText;
        private bool searchInProgress;
        private int searchResultCount;

        public SearchViewModel(INorrelixReportService norrelixReportService, IMessageHub messageHub, IDialogService dialogService, INavigationService navigationService)
        {
            ListViewVisibility = Visibility.Visible;
            ThumbnailViewVisibility = Visibility.Hidden;

            this.messageHub = messageHub;
            this.norrelixReportService = norrelixReportService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            this.messageHub.Subscribe<ReportsLoadedEvent>(ReportsLoadedEvent);
            this.messageHub.Subscribe<ReportSelectedEvent>(HandleReportSelected);
            this.messageHub.Subscribe<BeginSearchEvent>(HandleBeginSearchEventAsync);
            this.messageHub.Subscribe<SwitchViewEvent>(SwitchViewEvent);
            // Lets bound views read SearchResults while the worker thread adds to it, provided
            // every writer holds searchResultsLock.
            BindingOperations.EnableCollectionSynchronization(SearchResults, searchResultsLock);
            uint batchSize;
            // A missing, negative or non-numeric SearchLoadBatchValue falls back to 50000. With 0,
            // the batch count is never 0 right after an add, so every match stays in the batch
            // until the final flush.
            batchLoadValue = uint.TryParse(ConfigurationManager.AppSettings["SearchLoadBatchValue"], out batchSize) ? batchSize : 50000;
        }

        public Visibility ListViewVisibility
        {
            get { return listViewVisibility; }
            set { SetProperty(ref listViewVisibility, value); }
        }

        public Visibility ThumbnailViewVisibility
        {
            get { return thumbnailViewVisibility; }
            set { SetProperty(ref thumbnailViewVisibility, value); }
        }

        public string SearchProgressText
        {
            get { return searchProgressText; }
            set { SetProperty(ref searchProgressText, value); }
        }

        public bool SearchInProgress
        {
            get { return searchInProgress; }
            set { SetProperty(ref searchInProgress, value); }
        }

        public ReportModel SelectedReport
        {
            get { return selectedReportFile; }
            set { SetProperty(ref selectedReportFile, value); }
        }

        public int SearchResultCount
        {
            get { return searchResultCount; }
            set { SetProperty(ref searchResultCount, value); }
        }

        public ICommand CloseSearchResultsCommand
        {
            get
            {
                // Each read of this property builds a new command; this one publishes
                // SwitchResultViewEvent(false) before navigating to the ReportContentsTree view.
                return new RelayCommand(() =>
                    {
                        messageHub.Publish(new SwitchResultViewEvent(false));
                        navigationService.NavigateTo("ReportContentsTree");
                    },
                    () => true);
            }
        }

        public ICommand DownloadSearchResultsCommand
        {
            get
            {
                return new RelayCommand<string>(async (p) => { 

                    messageHub.Publish<SaveReportEvent>(null);

                    try
                    {
                        // Saves with the criteria stored on SelectedReport, not with the
                        // currentSearch snapshot taken when the search began.
                        await norrelixReportService.SaveAsTextAsync(SelectedReport.Report, p, null, SelectedReport.SearchFilterCriteria, SelectedReport.SearchCriteria);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        messageHub.Publish(new ShowErrorMessageEvent() { Message = e.Message });
                    }
                    
                    messageHub.Publish<CloseDownloadProgressEvent>(null);
                    }, 
                    x => !string.IsNullOrEmpty(x) && SelectedReport != null);
            }
        }

        public ICommand ModifyExistingSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Puts the last run's criteria back on the report before asking for a search,
                    // so a SearchEvent handler finds what was searched last; OpenNewSearchCommand
                    // clears them instead.
                    SelectedReport.SearchFilterCriteria = currentSearchFilterCriteria;
                    SelectedReport.SearchCriteria = currentSearchCriteria;
                    messageHub.Publish(new SearchEvent(null, null));
                }, () => true);
            }
        }

        public ICommand OpenNewSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SelectedReport.SearchFilterCriteria = null;
                    SelectedReport.SearchCriteria = null;
                    messageHub.Publish(new SearchEvent(null, null));
                }, () => true);
            }
        }
        
        public ICommand StopSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Only a running search is stopped; its source is disposed once it ends.
                    if (SearchInProgress)
                    {
                        SearchCancelSource.Cancel();
                    }
                }, () => true);
            }
        }
        
        public ICommand DownloadPartialTxtReportCommand
        {
            get
            {
                return new RelayCommand<PartialReportData>(async (PartialReportData reportData) =>
                    {
                        messageHub.Publish<SaveReportEvent>(null);
                        try
                        {
                            // selectedReportFile is the field behind SelectedReport, so both name
                            // the same report. The report's FilterCriteria apply only when
                            // FiltersEnabled is set, and no search criteria are passed.
                            await norrelixReportService.SaveAsTextAsync(SelectedReport.Report, reportData.DownloadPath, reportData.SelectedItems,
                                selectedReportFile.FiltersEnabled ? selectedReportFile.FilterCriteria : null, null);
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                            messageHub.Publish(new ShowErrorMessageEvent() { Message = e.Message });
                        }
                            
                        messageHub.Publish<CloseDownloadProgressEvent>(null);
                    },
                    reportData => reportData != null && SelectedReport != null);
            }
        }

        private void ReportsLoadedEvent(ReportsLoadedEvent receivedArgs)
        {
            // Loading more reports stops a running search but leaves the results found so far in
            // place.
            if (SearchInProgress)
            {
                SearchCancelSource.Cancel();
            }
        }

        private void HandleReportSelected(ReportSelectedEvent receivedArgs)
        {
            // Choosing a report wipes any criteria left on it from an earlier search.
            SelectedReport = receivedArgs.selectedReport;
            SelectedReport.SearchFilterCriteria = null;
            SelectedReport.SearchCriteria = null;
        }

        private void SwitchViewEvent(SwitchViewEvent obj)
        {
            // Reacts only while this view model backs the current view; a view name other than
            // List or Thumbnails changes nothing.
            if(navigationService.CurrentView.DataContext == this)
            {
                switch (obj.ViewName)
                {
                    case "List":
                        ListViewVisibility = Visibility.Visible;
                        ThumbnailViewVisibility = Visibility.Hidden;
                        break;
                    case "Thumbnails":
                        ListViewVisibility = Visibility.Hidden;
                        ThumbnailViewVisibility = Visibility.Visible;
                        break;
                }
            }
        }

        public ICommand OpenFolderCommand
        {
            get
            {
                return new RelayCommand<TreeItem>(
                    (x) => 
                    {
                        // A running search is cancelled before the folder location is requested.
                        if(SearchInProgress)
                        {
                            SearchCancelSource.Cancel();
                        }
                        messageHub.Publish(new OpenFolderLocationEvent(x));
                    },
                    x => ((x != null)));
            }
        }

        /// <summary>
        /// This is an async void event handler, so the publisher does not wait for the search.
        /// BuildProgressTextFromCriteria reads both criteria without null checks, so SelectedReport
        /// must carry both before a BeginSearchEvent arrives.
        /// </summary>
        private async void HandleBeginSearchEventAsync(BeginSearchEvent obj)
        {
            if (SearchInProgress)
            {
                SearchCancelSource.Cancel();
            }

            // Polls every 500 ms until the previous search's finally block clears the flag,
            // without blocking the calling thread.
            while (SearchInProgress)
            {
                await Task.Delay(500);
            }

            // Snapshots the report and criteria so a later edit on SelectedReport, or another
            // report selected, changes neither the progress text nor the running walk.
            currentSearchReport = SelectedReport.Report;
            currentSearchCriteria = SelectedReport.SearchCriteria;
            currentSearchFilterCriteria = SelectedReport.SearchFilterCriteria;
            
            SearchProgressText = BuildProgressTextFromCriteria();
            
            // Results, batch and count are reset only after the old search has ended, so the old
            // search cannot add to the new list.
            SearchResults.Clear();
            searchBatchList.Clear();
            
            SearchResultCount = 0;

            // The finally block below runs before the using statement disposes the source, so the
            // flag is already false when disposal happens.
            using (SearchCancelSource = new CancellationTokenSource())
            {
                try
                {
                    SearchInProgress = true;
                    await Task.Run(async () =>
                    {
                        // Root nodes are walked one after another and each walk is awaited, so the
                        // whole depth-first walk runs strictly in sequence.
                        var rootNodes = norrelixReportService.GetRootNodes(currentSearchReport, SearchCancelSource);
                        foreach(TreeItem item in rootNodes)
                        {
                            await WalkTree(item);
                        }
                        
                        // Flushes whatever is left below a full batch; for example, 120000 matches
                        // with the 50000 default arrive as 50000, 50000, and then 20000 here.
                        lock (searchResultsLock)
                        {
                            SearchResults.AddRange(searchBatchList);
                        }
                    });
                }
                finally
                {
                    // Cleared however the task ends, so the next search does not wait forever.
                    SearchInProgress = false;
                }
            }
        }

        private async Task WalkTree( TreeItem item )
        {
            // For this node, asks the service for search results using the snapshot report and
            // criteria and the shared token source.
            await Task.Run(async () => 
            {
                var searchResult = norrelixReportService.GetSearchResults(currentSearchReport, item, false,
                    SearchCancelSource, currentSearchFilterCriteria, currentSearchCriteria);

                foreach (SearchItem s in searchResult)
                {
                    if (s.IsMatch)
                    {
                        searchBatchList.Add(s);
                        // The shown count adds pending and flushed matches, so it rises with each
                        // match even though SearchResults grows one batch at a time.
                        SearchResultCount = searchBatchList.Count + SearchResults.Count;
                        // The exact equality check flushes each time the batch fills and then
                        // empties it; only AddRange needs the lock, because the batch list is not
                        // bound to any view.
                        if (searchBatchList.Count == batchLoadValue)
                        {
                            lock (searchResultsLock)
                            {
                                SearchResults.AddRange(searchBatchList);
                            }
                            searchBatchList.Clear();
                        }
                    }
                    // Every item whose Type is not File is descended into whether or not it
                    // matched, so matches under non-matching items are still found.
                    if (s.Type != "File")
                        await WalkTree(s);
                }
                
            });
        }

        /// <summary>
        /// Builds one bullet line per criterion from the snapshot fields, each line followed by a
        /// blank line.
        /// </summary>
        private string BuildProgressTextFromCriteria()
        {
            var progressTextBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(currentSearchFilterCriteria.NameFilter))
            {
                progressTextBuilder.AppendLine($"- Looking for '{currentSearchFilterCriteria.NameFilter}'");
                progressTextBuilder.AppendLine();
                // For a name filter of exactly *, no case-sensitivity line is added.
                if (!currentSearchFilterCriteria.NameFilter.Equals("*"))
                {
                    progressTextBuilder.AppendLine(currentSearchCriteria.CaseSensitive ? "- Case sensitive" : "- Case insensitive");
                    progressTextBuilder.AppendLine();
                }
            }
            if (!string.IsNullOrEmpty(currentSearchCriteria.Extensions))
            {
                // Prints every key in the searchDefinedExtensions config section whose value
                // equals the extension string exactly; with no such section or key, no type line
                // appears.
                NameValueCollection definedExtensions = (NameValueCollection)ConfigurationManager.GetSection("searchDefinedExtensions");
                if (definedExtensions != null)
                {
                    foreach(string key in definedExtensions.AllKeys)
                    {
                        if (definedExtensions[key].Equals(currentSearchCriteria.Extensions))
                        {
                            progressTextBuilder.AppendLine($"- Looking for type of {key}");
                            progressTextBuilder.AppendLine();
                        }
                    }
                }
            } else if (currentSearchCriteria.IncludeFiles && currentSearchCriteria.IncludeFolders)
            {
                // The first matching branch wins. With files, folders and sessions all included,
                // this prints files and folders; with files alone, or nothing included, no line is
                // printed.
                progressTextBuilder.AppendLine("- Looking for files and folders");
                progressTextBuilder.AppendLine();
            } else if(currentSearchCriteria.IncludeFiles && currentSearchCriteria.IncludeSessions)
            {
                progressTextBuilder.AppendLine("- Looking for files and sessions");
                progressTextBuilder.AppendLine();
            } else if(!currentSearchCriteria.IncludeFiles && currentSearchCriteria.IncludeFolders)
            {
                progressTextBuilder.AppendLine("- Looking for folders only");
                progressTextBuilder.AppendLine();
            } else if(!currentSearchCriteria.IncludeFiles && currentSearchCriteria.IncludeSessions)
            {
                progressTextBuilder.AppendLine("- Looking for sessions only");
                progressTextBuilder.AppendLine();
            }

            switch (currentSearchFilterCriteria.ModifiedDateOperator)
            {
                case FilterOperator.Ignore:
                    progressTextBuilder.AppendLine("- Looking by any date");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Before:
                    // Before, On and After all print MinModDateFilter as a short date in the
                    // current culture; .Value is read, so it must hold a value for these
                    // operators.
                    progressTextBuilder.AppendLine($"- Looking by date before {currentSearchFilterCriteria.MinModDateFilter.Value.Date.ToString("d")}");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.On:
                    progressTextBuilder.AppendLine($"- Looking by date on {currentSearchFilterCriteria.MinModDateFilter.Value.Date.ToString("d")}");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.After:
                    progressTextBuilder.AppendLine($"- Looking by date after {currentSearchFilterCriteria.MinModDateFilter.Value.Date.ToString("d")}");
                    progressTextBuilder.AppendLine();
                    break;
            }

            switch (currentSearchFilterCriteria.SizeOperator)
            {
                case FilterOperator.Ignore:
                    progressTextBuilder.AppendLine("- Looking by any size");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Smaller:
                    // Smaller, Equal and Larger show MinSizeFilter, and Between also shows
                    // MaxSizeFilter; any other operator adds no line.
                    progressTextBuilder.AppendLine($"- Looking by size smaller than {currentSearchFilterCriteria.MinSizeFilter}");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Equal:
                    progressTextBuilder.AppendLine($"- Looking by size equal to {currentSearchFilterCriteria.MinSizeFilter}");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Larger:
                    progressTextBuilder.AppendLine($"- Looking by size more than {currentSearchFilterCriteria.MinSizeFilter}");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Between:
                    progressTextBuilder.AppendLine($"- Looking by size between {currentSearchFilterCriteria.MinSizeFilter} and {currentSearchFilterCriteria.MaxSizeFilter}");
                    progressTextBuilder.AppendLine();
                    break;
            }

            if (currentSearchFilterCriteria.RepairableConditionFlagsFilter != 0) 
            {
                // A nonzero flag value is shown through the EItemProperties enum's text.
                progressTextBuilder.AppendLine($"- Looking by condition of {(EItemProperties)currentSearchFilterCriteria.RepairableConditionFlagsFilter}");
                progressTextBuilder.AppendLine();
            }

            switch (currentSearchFilterCriteria.PercentReadOperator)
            {
                case FilterOperator.Ignore:
                    progressTextBuilder.AppendLine("- Looking by any percent read");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Smaller:
                    // Works like the size switch: one-sided operators show the Min value, Between
                    // shows both bounds, and each value is followed by a percent sign.
                    progressTextBuilder.AppendLine($"- Looking by percent read smaller than {currentSearchFilterCriteria.MinPercentReadFilter}%");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Equal:
                    progressTextBuilder.AppendLine($"- Looking by percent read equal to {currentSearchFilterCriteria.MinPercentReadFilter}%");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Larger:
                    progressTextBuilder.AppendLine($"- Looking by percent read more than {currentSearchFilterCriteria.MinPercentReadFilter}%");
                    progressTextBuilder.AppendLine();
                    break;
                case FilterOperator.Between:
                    progressTextBuilder.AppendLine($"- Looking by percent read between {currentSearchFilterCriteria.MinPercentReadFilter}% and {currentSearchFilterCriteria.MaxPercentReadFilter}%");
                    progressTextBuilder.AppendLine();
                    break;
            }

            switch (currentSearchFilterCriteria.SignaturesFilter)
            {
                case SignatureOption.All:
                    // Any SignatureOption not listed here adds no line.
                    progressTextBuilder.AppendLine("- Looking by any file signature");
                    progressTextBuilder.AppendLine();
                    break;
                case SignatureOption.CheckedAndMatched:
                    progressTextBuilder.AppendLine("- Looking by checked and matched file signatures");
                    progressTextBuilder.AppendLine();
                    break;
                case SignatureOption.CheckedAndMismatched:
                    progressTextBuilder.AppendLine("- Looking by checked and mismatched file signatures");
                    progressTextBuilder.AppendLine();
                    break;
                case SignatureOption.NotSupported:
                    progressTextBuilder.AppendLine("- Looking by unsupported file signatures");
                    progressTextBuilder.AppendLine();
                    break;
            }

            if(currentSearchFilterCriteria.ShowGood && currentSearchFilterCriteria.ShowPartial
                && currentSearchFilterCriteria.ShowSuspect)
            {
                // When all three conditions are enabled, a single "any" line is written.
                progressTextBuilder.AppendLine($"- Looking for any file condition");
                progressTextBuilder.AppendLine();
            } else
            {
                var statusHeaders = new List<string>();
                if (currentSearchFilterCriteria.ShowGood)
                {
                    statusHeaders.Add("good");
                }
                if (currentSearchFilterCriteria.ShowPartial)
                {
                    statusHeaders.Add("partial");
                }
                if (currentSearchFilterCriteria.ShowSuspect)
                {
                    statusHeaders.Add("suspect");
                }
                // Otherwise the enabled conditions are listed; for example, ShowGood and
                // ShowSuspect give "good, suspect file conditions". With none enabled the list is
                // empty, and this line has no blank line after it.
                progressTextBuilder.AppendLine($"- Looking for {string.Join(", ", statusHeaders)} file conditions");
            }
            
            return progressTextBuilder.ToString();
        }
    }
}
