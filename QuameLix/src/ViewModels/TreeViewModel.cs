/*
 * Presents a loaded report as a folder tree with a child list and running file statistics, driven
 * by message hub events. Selecting a report loads each root and its first level of children, and
 * the displayed totals are copied from the report. Applying a filter instead walks every folder
 * under the filter, sums per-file statistics and prunes folders whose branch holds no matching
 * file. Folder children are fetched on worker tasks, appended in batches, and cancelled through a
 * shared cancellation source that is replaced after each load. Opening a folder location descends
 * the tree by item ids, loading each folder on the way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Norrelix.Models;
using QuameLix.Events;
using QuameLix.Infrastructure.Navigation;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Models;
using QuameLix.Services;

namespace QuameLix.ViewModels
{
    public class TreeViewModel : ViewModelBase
    {
        private readonly IMessageHub messageHub;
        private INorrelixReportService norrelixReportService;
        private ReportModel selectedReportFile;
        private IDialogService dialogService;
        private INavigationService navigationService;
        /// <summary>
        /// Number of fetched children collected before they are appended to a folder's Children in
        /// one AddRange call.
        /// </summary>
        private readonly uint batchLoadValue;

        /// <summary>
        /// Child enumerator used by GetTreeStats; GetStats assigns it before each folder walk so
        /// the recursion queries with the current filter.
        /// </summary>
        private Func<TreeItem, IEnumerable<TreeItem>> GetChildren;
        /// <summary>
        /// Set when the node statistics dialog closes; GetTreeStats checks it before each child so
        /// the background walk can stop.
        /// </summary>
        private bool getStatsCloseRequested = false;

        /// <summary>
        /// Totals bound to the view: copied from the report when no filter is active, or summed
        /// file by file during a filter walk.
        /// </summary>
        private ulong totalGoodBytes;
        private ulong totalGoodFiles;
        private ulong totalIOErrBytes;
        private ulong totalIOErrFiles;
        private ulong totalRepairedBytes;
        private ulong totalRepairedFiles;
        private ulong totalBytes;
        private ulong totalFiles;
        private ulong totalDirectories;
        /// <summary>
        /// Percentage of the report's directories counted so far by WalkTreeAsync.
        /// </summary>
        private float filterProgressPercent;
        private Visibility listViewVisibility;
        private Visibility thumbnailViewVisibility;
        private TreeItem selectedItem;
        /// <summary>
        /// Passed to every filtered query; CancelFilterProgressEvent cancels it and
        /// HandleApplyFilterEventAsync replaces it when it finishes.
        /// </summary>
        private CancellationTokenSource filterCancelSource = new CancellationTokenSource();
        /// <summary>
        /// Shared by all folder loads; CancelLoad cancels it, which stops whichever load is
        /// currently using it.
        /// </summary>
        private CancellationTokenSource getChildItemsCancelSource = new CancellationTokenSource();
        private bool isGettingStats;
        /// <summary>
        /// Folder most recently started by GetChildItemsAsync; LoadFolder cancels its load when a
        /// different folder is requested.
        /// </summary>
        private TreeItem lastLoadedItem;
        private int currentChildCount;
        /// <summary>
        /// Each get builds a new placeholder of type "Dummy"; a folder holding one is treated by
        /// LoadFolder as not yet loaded.
        /// </summary>
        private TreeItem DummyFolder
        {
            get
            {
                return new TreeItem(new ReportItem()
                {
                    Name = "DUMMY_FOLDER",
                    Type = "Dummy"
                }, null, false);
            }
        }

        public ObservableCollection<TreeItem> SelectedNodeChildItems { get; set; } = new ObservableCollection<TreeItem>();
        /// <summary>
        /// Top-level nodes of the tree, wrapped by RootSortedCollection for the view.
        /// </summary>
        public ObservableCollection<TreeItem> Root { get; set; } = new ObservableCollection<TreeItem>();

        public TreeViewModel(INorrelixReportService norrelixReportService, IMessageHub messageHub, IDialogService dialogService, INavigationService navigationService)
        {
            ListViewVisibility = Visibility.Visible;
            ThumbnailViewVisibility = Visibility.Hidden;

            this.messageHub = messageHub;
            this.norrelixReportService = norrelixReportService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            this.messageHub.Subscribe<ReportSelectedEvent>(HandleReportSelected);
            this.messageHub.Subscribe<ApplyFilterEvent>(HandleApplyFilterEventAsync);
            this.messageHub.Subscribe<CancelFilterProgressEvent>(CancelFilterProgressEvent);
            this.messageHub.Subscribe<CancelDownloadProgressEvent>(CancelDownloadProgressEvent);
            this.messageHub.Subscribe<SwitchViewEvent>(SwitchViewEvent);
            this.messageHub.Subscribe<OpenFolderLocationEvent>(OpenFolderLocation);
            this.messageHub.Subscribe<ReportsLoadedEvent>((e) => { });
            RootSortedCollection = new ListCollectionView(Root);
            uint maxChildren;
            // A missing or non-numeric setting falls back to 50000; a setting of "1000" makes
            // loads append children in groups of 1000.
            batchLoadValue = uint.TryParse(ConfigurationManager.AppSettings["FolderLoadBatchValue"], out maxChildren) ? maxChildren : 50000;
        }
        /// <summary>
        /// Rejects a report with no files, directories or sessions; otherwise loads it unfiltered.
        /// </summary>
        private async void HandleReportSelected(ReportSelectedEvent receivedArgs)
        {
            if (receivedArgs.selectedReport.TotalFiles == 0 && receivedArgs.selectedReport.TotalDirectories == 0 && receivedArgs.selectedReport.TotalSessions == 0)
            {
                messageHub.Publish(new ShowErrorMessageEvent() { Message = "Selected report is empty!" });
                return;
            }
            SelectedReport = receivedArgs.selectedReport;
            // Clearing the criteria makes FilterEnabled false, so LoadReportAsync shows the
            // report's stored totals and an unfiltered tree.
            SelectedReport.FilterCriteria = null;
            await LoadReportAsync();
        }

        /// <summary>
        /// Roots of type "File" are left out; only directory-like roots appear in the tree.
        /// </summary>
        private async Task LoadReportAsync()
        {
            UpdateStats();
            Root.Clear();
            IEnumerable<TreeItem> roots = new List<TreeItem>();
            await Task.Run(() => roots = norrelixReportService.GetRootNodes(SelectedReport.Report, filterCancelSource).Where(x => x.Type != "File"));
            // Each root is renamed, added, has its first level loaded and is then expanded; roots
            // are processed one after another.
            foreach (TreeItem item in roots)
            {
                SetRootNodeName(item);
                Root.Add(item);
                await GetChildItemsAsync(item);
                ExpandFolder(item);
            }

            // The first root, if any, is marked selected so a folder is active after loading.
            TreeItem root = Root.FirstOrDefault();
            if (root != null)
            {
                root.IsSelected = true;
            }
        }

        /// <summary>
        /// Runs in a fixed order: switch to the tree view if another view is shown, reset totals,
        /// stop any running search, cancel the selected folder's load, then rebuild the tree
        /// filtered or unfiltered.
        /// </summary>
        private async void HandleApplyFilterEventAsync(ApplyFilterEvent obj)
        {
            if (navigationService.CurrentView.DataContext != this)
            {
                messageHub.Publish(new SwitchResultViewEvent(false));
                navigationService.NavigateTo("ReportContentsTree");
            }
            ResetStats();
            if (ViewModelLocator.SearchViewModel.SearchInProgress)
            {
                ViewModelLocator.SearchViewModel.SearchCancelSource.Cancel();
            }
            // Polls every 500 ms until the search reports it has stopped, so the filter walk does
            // not run alongside it.
            while (ViewModelLocator.SearchViewModel.SearchInProgress)
            {
                await Task.Delay(500);
            }
            if (SelectedItem?.IsLoading ?? false)
            {
                await CancelLoad(SelectedItem);
            }
            // The using block disposes the current filter source at its end; a new source is
            // created below for the next run.
            using (filterCancelSource)
            {
                if (FilterEnabled)
                {
                    Root.Clear();
                    ResetStats();
                    IEnumerable<TreeItem> data = norrelixReportService.GetRootNodes(SelectedReport.Report, filterCancelSource).Where(x => x.Type != "File");
                    // An empty filtered result shows a single "No results" directory node instead
                    // of an empty tree.
                    if (!data.Any())
                    {
                        Root.Add(new TreeItem(new ReportItem { Name = "No results", Type = "Directory" }, null, false));
                    }
                    else
                    {
                        foreach (TreeItem item in data)
                        {
                            SetRootNodeName(item);
                            Root.Add(item);
                            // The root itself counts as one directory; WalkTreeAsync adds its
                            // descendants.
                            ++TotalDirectories;
                            // The full walk must finish before ClearTree, because pruning depends
                            // on BranchHasFiles having been set for every folder.
                            await WalkTreeAsync(item);
                            ClearTree(item);
                            ExpandFolder(item);
                            // Waits at least 250 ms, then polls every 250 ms until the root is no
                            // longer loading before moving to the next root.
                            await Task.Delay(250);
                            while (item.IsLoading)
                            {
                                await Task.Delay(250);
                            }
                        }
                        TreeItem firstItem = Root.FirstOrDefault();
                        if (firstItem != null)
                        {
                            firstItem.IsSelected = true;
                        }
                    }
                }
                else
                {
                    await LoadReportAsync();
                }
            }
            // The close event is published only when the run was not cancelled.
            if (!filterCancelSource.IsCancellationRequested)
            {
                messageHub.Publish<CloseFilterProgressEvent>(null);
            }

            filterCancelSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels the source passed to the filtered queries so a running walk or root query can
        /// stop.
        /// </summary>
        private void CancelFilterProgressEvent(CancelFilterProgressEvent obj)
        {
            filterCancelSource.Cancel();
        }

        /// <summary>
        /// Cancels the report service's own cancellation source.
        /// </summary>
        private void CancelDownloadProgressEvent(CancelDownloadProgressEvent obj)
        {
            norrelixReportService.CancelTokenSource.Cancel();
        }
        
        /// <summary>
        /// Acts only when this view model's view is the current one; an unknown view name leaves
        /// visibility unchanged but still refreshes totals.
        /// </summary>
        private void SwitchViewEvent(SwitchViewEvent obj)
        {
            if (navigationService.CurrentView.DataContext == this)
            {
                switch (obj.ViewName)
                {
                    case "Thumbnails":
                        ListViewVisibility = Visibility.Hidden;
                        ThumbnailViewVisibility = Visibility.Visible;
                        break;
                    case "List":
                        ListViewVisibility = Visibility.Visible;
                        ThumbnailViewVisibility = Visibility.Hidden;
                        break;
                }
                UpdateStats();
            }
        }

        /// <summary>
        /// Tries each root in turn: selects it, waits for its load, then searches its path of ids;
        /// the first match ends the loop.
        /// </summary>
        private async void OpenFolderLocation(OpenFolderLocationEvent obj)
        {
            if (navigationService.CurrentView.DataContext != this)
            {
                messageHub.Publish(new SwitchResultViewEvent(false));
                navigationService.NavigateTo("ReportContentsTree");
            }
            TreeItem resultItem = null;
            foreach (TreeItem root in Root)
            {
                ChangeFolder(root);
                await WaitFolderLoaded(root);
                // Search starts at index 1, the second segment of the id path, as the match is
                // made among the root's children.
                resultItem = await FindItemAsync(root, obj.Item.PathById, 1);
                if (resultItem != null)
                {
                    ChangeFolder(resultItem.Parent);
                    await WaitFolderLoaded(resultItem.Parent);
                    // The parent's sorted view is moved to the child whose ItemId matches, so the
                    // list shows the found item as current.
                    resultItem.Parent.ChildrenSortedCollection.MoveCurrentTo(resultItem.Parent.Children.FirstOrDefault(x => x.ReportItem.ItemId.Equals(resultItem.ReportItem.ItemId)));
                    break;
                }
            }
            // A miss is reported only while a filter is active; an unfiltered miss shows nothing.
            if (resultItem == null && FilterEnabled)
            {
                await dialogService.Show<ErrorDialogViewModel>(new ErrorDialogViewModel { MessageText = "The item could not be found because a filter is active.  Disable the filter and try again." });
            }
        }

        /// <summary>
        /// Depth-first walk under the current filter: files are counted but not kept, subfolders
        /// are kept as Children and walked in turn.
        /// </summary>
        private async Task WalkTreeAsync(TreeItem item)
        {
            FilterCriteria filterCriteria = FilterEnabled ? SelectedReport.FilterCriteria : null;
            item.Children.Clear();
            NodeStats stats = new NodeStats();
            await Task.Run(() =>
            {
                // Runs on a worker task; files add to a local NodeStats, which is merged into the
                // bound totals after the task.
                foreach (TreeItem child in norrelixReportService.GetNodeChildren(SelectedReport.Report, item, false, filterCancelSource, filterCriteria))
                {
                    if (child.Type == "File")
                    {
                        item.BranchHasFiles = true;
                        UpdateCurrentStats(child, stats);
                        
                    }
                    else
                    {
                        item.Children.Add(child);
                    }
                }
                // Once a folder has files, the flag is copied up the parent chain, stopping at the
                // first ancestor that is already flagged.
                if (item.BranchHasFiles)
                {
                    TreeItem parent = item.Parent;
                    while(parent != null && !parent.BranchHasFiles)
                    {
                        parent.BranchHasFiles = true;
                        parent = parent.Parent;
                    }
                }
            });
            UpdateStats(stats);
            foreach (TreeItem child in item.Children)
            {
                await WalkTreeAsync(child);
            }
            // Directories are counted after the recursion; for 250 counted out of a report total
            // of 1000 the progress becomes 25.
            TotalDirectories += (ulong)item.Children.Count;
            FilterProgressPercent = ((float)TotalDirectories / (float)SelectedReport.TotalDirectories) * 100f;
        }

        /// <summary>
        /// Descends by item id, one path segment per call: for "\5\12\40" at index 1 it finds child
        /// "12", loads it, recurses at index 2 and returns child "40".
        /// </summary>
        private async Task<TreeItem> FindItemAsync(TreeItem item, string fullPathById, int currentIndex)
        {
            // Backslash is the separator and empty segments are dropped, so leading and doubled
            // separators do not create segments.
            string[] splitPath = fullPathById.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitPath.Count() > currentIndex)
            {
                string searchId = string.IsNullOrEmpty(splitPath[currentIndex]) ? "\\" : splitPath[currentIndex];
                TreeItem resultItem = item.Children.FirstOrDefault(x => x.ReportItem.ItemId.ToString().Equals(searchId));
                if (resultItem != null)
                {
                    // Intermediate folders must be loaded before their children can be searched;
                    // the last segment is returned without loading.
                    if ((currentIndex + 1) < splitPath.Count())
                    {
                        LoadFolder(resultItem);
                        await WaitFolderLoaded(resultItem);
                        if (resultItem.LoadCancelled == true)
                        {
                            // A load cancelled midway leaves the children incomplete, so the
                            // search gives up and returns null.
                            return null;
                        }
                        return await FindItemAsync(resultItem, fullPathById, (currentIndex + 1));
                    }
                    else
                    {
                        return resultItem;
                    }
                }               
            }
            // Reached when the path has no segment at this index or no child has the id.
            return null;
        }

        /// <summary>
        /// Starts a background task and returns at once, so the caller shows the dialog while the
        /// shared NodeStats is still being filled.
        /// </summary>
        private void GetStats(IEnumerable<TreeItem> items, NodeStats nodeStats)
        {
            Task.Run(() =>
            {
                // IsGettingStats stays true for the whole walk over every selected item.
                IsGettingStats = true;
                foreach(TreeItem treeItem in items)
                {
                    if (treeItem.Type.Equals("File"))
                    {
                        UpdateCurrentStats(treeItem, nodeStats);
                    }
                    else
                    {
                        GetChildren = folder => norrelixReportService.GetNodeChildren(SelectedReport.Report, folder, false, filterCancelSource, SelectedReport.FiltersEnabled ? SelectedReport.FilterCriteria : null);
                        GetTreeStats(treeItem, nodeStats);
                    }                                      
                }
                IsGettingStats = false;
            });
        }

        /// <summary>
        /// Recursive depth-first sum of file statistics below a folder, using the enumerator set in
        /// GetStats.
        /// </summary>
        private void GetTreeStats(TreeItem item, NodeStats stats)
        {
            getStatsCloseRequested = false;           
            foreach (TreeItem child in GetChildren(item))
            {
                if (getStatsCloseRequested)
                {
                    return;
                }
                if (child.Type == "File")
                {
                    UpdateCurrentStats(child, stats);
                }
                else
                {
                    GetTreeStats(child, stats);
                }
            }
        }

        /// <summary>
        /// Puts each file in exactly one bucket: good first, then repaired when suspect and not
        /// partial, otherwise I/O error; a 4096-byte partial file adds 4096 to the I/O error bytes
        /// and to TotalBytes.
        /// </summary>
        private void UpdateCurrentStats (TreeItem item, NodeStats stats)
        {
            if(item.IsGood)
            {
                stats.GoodBytes += item.Size;
                ++stats.GoodFiles;
            }
            else if(!item.IsPartial && item.IsSuspect)
            {
                stats.RepairedBytes += item.Size;
                ++stats.RepairedFiles;
            }
            else
            {
                stats.IOErrBytes += item.Size;
                ++stats.IOErrFiles;
            }
            ++stats.TotalFiles;
            stats.TotalBytes += item.Size;
        }

        /// <summary>
        /// Adds one folder's sums to the bound totals; TotalBytes and TotalFiles are recomputed
        /// from the three buckets, so they always equal their sum.
        /// </summary>
        private void UpdateStats(NodeStats stats)
        {
            TotalGoodBytes += stats.GoodBytes;
            TotalGoodFiles += stats.GoodFiles;
            TotalIOErrBytes += stats.IOErrBytes;
            TotalIOErrFiles += stats.IOErrFiles;
            TotalRepairedBytes += stats.RepairedBytes;
            TotalRepairedFiles += stats.RepairedFiles;
            TotalBytes = TotalGoodBytes + TotalIOErrBytes + TotalRepairedBytes;
            TotalFiles = TotalGoodFiles + TotalIOErrFiles + TotalRepairedFiles;            
        }

        /// <summary>
        /// Zeroes every bound total, directories included, before a filter walk accumulates new
        /// values.
        /// </summary>
        private void ResetStats()
        {
            TotalGoodBytes = 0;
            TotalGoodFiles = 0;
            TotalIOErrBytes = 0;
            TotalIOErrFiles = 0;
            TotalRepairedBytes = 0;
            TotalRepairedFiles = 0;
            TotalBytes = 0;
            TotalFiles = 0;
            TotalDirectories = 0;
        }

        /// <summary>
        /// Without a filter the report's stored totals are shown; under a filter the totals built
        /// by the walk are left as they are.
        /// </summary>
        private void UpdateStats()
        {
            if (!FilterEnabled)
            {
                TotalGoodBytes = SelectedReport.TotalGoodBytes;
                TotalGoodFiles = SelectedReport.TotalGoodFiles;
                TotalIOErrBytes = SelectedReport.TotalIOErrBytes;
                TotalIOErrFiles = SelectedReport.TotalIOErrFiles;
                TotalRepairedBytes = SelectedReport.TotalRepairedBytes;
                TotalRepairedFiles = SelectedReport.TotalRepairedFiles;
                TotalBytes = SelectedReport.TotalBytes;
                TotalFiles = SelectedReport.TotalFiles;
                TotalDirectories = SelectedReport.TotalDirectories;
            }
        }

        /// <summary>
        /// Removes subfolders whose branch holds no file, then prunes the remaining subfolders
        /// recursively.
        /// </summary>
        private void ClearTree(TreeItem item)
        {
            // ToList takes a snapshot so items can be removed from Children while iterating.
            foreach (TreeItem childItem in item.Children.Where(s => !s.BranchHasFiles && !s.Type.Equals("File")).ToList())
            {
                item.Children.Remove(childItem);
            }
            foreach (TreeItem childItem in item.Children.Where(s => !s.Type.Equals("File")))
            {
                ClearTree(childItem);
            }
        }

        /// <summary>
        /// Both the enabled flag and criteria are needed; a report with criteria but filters
        /// switched off is treated as unfiltered.
        /// </summary>
        private bool FilterEnabled
        {
            get
            {
                return SelectedReport.FiltersEnabled && SelectedReport.FilterCriteria != null;
            }
        }

        public ulong TotalGoodBytes
        {
            get { return totalGoodBytes; }
            set { SetProperty(ref totalGoodBytes, value); }
        }

        public ulong TotalGoodFiles
        {
            get { return totalGoodFiles; }
            set { SetProperty(ref totalGoodFiles, value); }
        }

        public ulong TotalIOErrBytes
        {
            get { return totalIOErrBytes; }
            set { SetProperty(ref totalIOErrBytes, value); }
        }

        public ulong TotalIOErrFiles
        {
            get { return totalIOErrFiles; }
            set { SetProperty(ref totalIOErrFiles, value); }
        }

        public ulong TotalRepairedBytes
        {
            get { return totalRepairedBytes; }
            set { SetProperty(ref totalRepairedBytes, value); }
        }

        public ulong TotalRepairedFiles
        {
            get { return totalRepairedFiles; }
            set { SetProperty(ref totalRepairedFiles, value); }
        }

        public ulong TotalBytes
        {
            get { return totalBytes; }
            set { SetProperty(ref totalBytes, value); }
        }

        public ulong TotalFiles
        {
            get { return totalFiles; }
            set { SetProperty(ref totalFiles, value); }
        }

        public ulong TotalDirectories
        {
            get { return totalDirectories; }
            set { SetProperty(ref totalDirectories, value); }
        }
        public float FilterProgressPercent
        {
            get { return filterProgressPercent; }
            set { SetProperty(ref filterProgressPercent, value); }
        }

        public ReportModel SelectedReport
        {
            get { return selectedReportFile; }
            set { SetProperty(ref selectedReportFile, value); }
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

        public TreeItem SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        public bool IsGettingStats
        {
            get { return isGettingStats; }
            set { SetProperty(ref isGettingStats, value); }
        }

        /// <summary>
        /// Saves the chosen items as text, applying the filter criteria when filters are enabled.
        /// </summary>
        public ICommand DownloadPartialTxtReportCommand
        {
            get
            {
                return new RelayCommand<PartialReportData>
                (
                    async (reportData) =>
                    {
                        messageHub.Publish<SaveReportEvent>(null);
                        // I/O and access errors are shown as messages and the close event still
                        // follows; any other exception skips the close event.
                        try
                        {
                            await norrelixReportService.SaveAsTextAsync(SelectedReport.Report, reportData.DownloadPath, reportData.SelectedItems, SelectedReport.FiltersEnabled ? SelectedReport.FilterCriteria : null, null);
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                            messageHub.Publish(new ShowErrorMessageEvent
                            {
                                Message = e.Message
                            });
                        }
                        messageHub.Publish<CloseDownloadProgressEvent>(null);
                    },
                    (reportData) => reportData != null && SelectedReport != null
                );
            }
        }

        public ListCollectionView RootSortedCollection { get; set; }

        /// <summary>
        /// Makes a folder from the list the selected item; CanExecute rejects files and null.
        /// </summary>
        public ICommand ListViewSelectedCommand
        {
            get
            {
                return new RelayCommand<TreeItem>
                (
                    (item) => ChangeFolder(item),
                    (item) => item != null && item.Type != "File"
                );
            }
        }

        /// <summary>
        /// Loads the selected folder through LoadFolder.
        /// </summary>
        public ICommand TreeViewFolderSelectedCommand
        {
            get
            {
                return new RelayCommand<TreeItem>
                (
                    (folder) => LoadFolder(folder),
                    (folder) => folder != null
                );
            }
        }

        /// <summary>
        /// Without a filter, expanding loads the folder; with a filter the walk already built the
        /// children, so only the selected folder's count is refreshed.
        /// </summary>
        public ICommand TreeViewFolderExpandedCommand
        {
            get
            {
                return new RelayCommand<TreeItem>
                (
                    (folder) =>
                    {
                        if(!FilterEnabled)
                        {
                            LoadFolder(folder);
                        }
                        else
                        {
                            if (folder.ReportItem.ItemId == SelectedItem?.ReportItem.ItemId)
                            {
                                CurrentChildCount = folder.Children.Count;
                            }
                        }
                    },
                    (folder) => folder != null
                );
            }
        }

        /// <summary>
        /// Builds a NodeStats for the selected items, starts the background sum and opens a dialog
        /// showing it.
        /// </summary>
        public ICommand TreeViewContextMenuCommand
        {
            get
            {
                return new RelayCommand<IList<TreeItem>>
                (
                    (IList<TreeItem> items) =>
                    {
                        NodeStats nodeStats = new NodeStats();
                        if(items.Count == 1)
                        {
                            nodeStats.Path = items[0].Path;
                        }
                        else
                        {
                            // With several items the path is taken from the first item's parent
                            // plus a marker, so the first item must have a parent.
                            nodeStats.Path = items[0].Parent.Path + " - Multiple Items Selected ";
                        }
                        GetStats(items, nodeStats);
                        NodeStatsViewModel viewModel = new NodeStatsViewModel(nodeStats);
                        // Closing the dialog sets the flag that stops the background walk.
                        viewModel.Closed += (object o, EventArgs e) =>
                        {
                            getStatsCloseRequested = true;
                        };
                        dialogService.Show<NodeStatsViewModel>(viewModel);
                    },
                    (IList<TreeItem> items) => true
                );
            }
        }

        private void ChangeFolder(TreeItem folder)
        {
            SelectedItem = folder;
        }

        private void ExpandFolder(TreeItem folder)
        {
            folder.IsExpanded = true;
        }

        /// <summary>
        /// Cancels and waits for a different folder's running load before starting this one, so
        /// only one load uses the shared source at a time.
        /// </summary>
        private async void LoadFolder(TreeItem folder)
        {
            if (folder.ReportItem.ItemId != lastLoadedItem?.ReportItem.ItemId)
            {
                if (lastLoadedItem?.IsLoading ?? false)
                {
                    await CancelLoad(lastLoadedItem);
                }
            }
            // Reloads when filtered, after a cancelled load, when there are no children yet, or
            // when only a placeholder stands in for them; otherwise only the count is refreshed.
            if(FilterEnabled || folder.LoadCancelled || folder.Children.Any() != true || folder.Children.Any(i => i.Type.Equals("Dummy")))
            {
                await GetChildItemsAsync(folder);
            }
            else
            {
                CurrentChildCount = folder.Children.Count;
            }
        }

        /// <summary>
        /// First check comes after 100 ms, then polls every 100 ms; a load that has not set
        /// IsLoading by the first check is not waited for.
        /// </summary>
        private async Task WaitFolderLoaded(TreeItem folder)
        {
            await Task.Delay(100);
            while (folder.IsLoading)
            {
                await Task.Delay(100);
            }
        }
        public int CurrentChildCount
        {
            get { return currentChildCount; }
            set { SetProperty(ref currentChildCount, value); }
        }

        /// <summary>
        /// Skips a folder that is already loading, so repeated requests do not start a second load.
        /// </summary>
        private async Task GetChildItemsAsync(TreeItem item)
        {
            if (!item.IsLoading)
            {
                // A session in a report with no files and no directories is not queried; the
                // source is replaced and the method returns.
                if (item.Type.Equals("Session") && SelectedReport.TotalFiles == 0 && SelectedReport.TotalDirectories == 0)
                {
                    getChildItemsCancelSource = new CancellationTokenSource();
                    return;
                }
                item.IsLoading = true;
                lastLoadedItem = item;
                FilterCriteria filterCriteria = FilterEnabled ? SelectedReport.FilterCriteria : null;
                // Unfiltered loads refetch everything; filtered loads keep the pruned folders from
                // the walk and refetch only files.
                if (!FilterEnabled)
                {
                    item.Children.Clear();
                }
                else
                {
                    item.Children.Where(i => i.Type.Equals("File")).ToList().ForEach(i => item.Children.Remove(i));
                }
                SetChildrenCount(item, item.Children.Count);
                List<TreeItem> loadBatchList = new List<TreeItem>(); 
                try
                {
                    await Task.Run(() =>
                    {
                        // Under a filter only files are added, since the folders already come from
                        // the walk; unfiltered folders are added too.
                        foreach (TreeItem child in norrelixReportService.GetNodeChildren(SelectedReport.Report, item, false, getChildItemsCancelSource, filterCriteria))
                        {
                            if (child.Type == "File")
                            {
                                loadBatchList.Add(child);
                            }
                            else if (!FilterEnabled)
                            {
                                // A folder with subfolders gets a placeholder child so the tree
                                // can offer it for expansion before its real children are loaded.
                                if (norrelixReportService.NodeHasFolders(SelectedReport.Report, child, getChildItemsCancelSource))
                                {
                                    child.Children.Add(DummyFolder);
                                }
                                loadBatchList.Add(child);
                            }
                            // With a batch of 50000 and 120000 children, two groups of 50000 are
                            // appended during the loop and the last 20000 after it.
                            if (loadBatchList.Count == batchLoadValue)
                            {
                                item.Children.AddRange(loadBatchList);
                                loadBatchList.Clear();
                            }
                            // The count includes the pending batch so the shown number grows with
                            // every child, not only per batch.
                            SetChildrenCount(item, item.Children.Count + loadBatchList.Count);
                        }
                        item.Children.AddRange(loadBatchList);
                        SetChildrenCount(item, item.Children.Count);
                    });
                }
                catch (DRReportDNC.DRReportException e)
                {
                    messageHub.Publish(new ShowErrorMessageEvent
                    {
                        Message = e.Message
                    });
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // Shows text stored in the exception's Data under the service's key when
                    // present, otherwise the exception message.
                    messageHub.Publish(new ShowErrorMessageEvent
                    {
                        Message = e.Data.Count > 0 && e.Data["Norrelix"]!=null ? e.Data["Norrelix"].ToString() : e.Message
                    });
                }
                // Records whether cancellation was requested during this load, so LoadFolder
                // reloads the folder later and FindItemAsync stops.
                item.LoadCancelled = getChildItemsCancelSource.IsCancellationRequested;
                item.IsLoading = false;
                // The source is replaced after every load that ran, so a cancel issued for one
                // load does not carry into the next, and a request for a folder already loading
                // leaves the running load's source in place.
                getChildItemsCancelSource = new CancellationTokenSource();
            }

        }

        /// <summary>
        /// Requests cancellation of the running load and polls every 250 ms until the folder is no
        /// longer loading.
        /// </summary>
        private async Task CancelLoad(TreeItem item)
        {
            getChildItemsCancelSource.Cancel();
            while (item.IsLoading)
            {
                await Task.Delay(250);
            }
        }

        /// <summary>
        /// Updates the shown count only for the selected folder or for a folder whose previous load
        /// was cancelled.
        /// </summary>
        private void SetChildrenCount(TreeItem item, int value)
        {
            if(item.LoadCancelled || item.ReportItem.ItemId == SelectedItem?.ReportItem.ItemId)
            {
                CurrentChildCount = value;
            }
        }

        /// <summary>
        /// A directory root named empty or "\" gets the volume name, or the report name when the
        /// volume name is empty; any other directory root gets the report name.
        /// </summary>
        private void SetRootNodeName(TreeItem item)
        {
            if(item.Type == "Directory")
            {
                string nodeName = item.ReportItem.Name.Trim();
                string volName = selectedReportFile.VolumeName.Trim();
                if (string.IsNullOrEmpty(nodeName) || nodeName == "\\")
                {
                    if (string.IsNullOrEmpty(volName))
                    {
                        nodeName = selectedReportFile.ReportName;
                    }
                    else
                    {
                        nodeName = volName;
                    }
                }
                else
                {
                    nodeName = selectedReportFile.ReportName;
                }
                item.ReportItem.Name = nodeName;
            }
        }
    }
}
