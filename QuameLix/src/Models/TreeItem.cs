using System.ComponentModel;
using System.Windows.Data;
using Norrelix.Models;
using Norrelix.Types;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.Models
{
    /// <summary>
    /// One session, folder or file of the report tree, with its children and the state the tree
    /// view binds to. Size, IsGood, IsPartial and IsSuspect are read from the report item; with
    /// storeAllStats they are worked out once, at creation.
    /// </summary>
    public class TreeItem : BindableBase
    {
        private const EItemProperties RepairableConditions = EItemProperties.Orphan | EItemProperties.Deleted | EItemProperties.Crosslinked |
            EItemProperties.AltStreamError | EItemProperties.Rebuilt | EItemProperties.Undeleted | EItemProperties.Duplicate;

        private readonly bool storeAllStats;
        private readonly ulong size;
        private readonly bool isPartial;
        private readonly bool isSuspect;
        private ICollectionView childrenSortedCollection;
        private bool isSelected;
        private bool isExpanded;
        private bool isLoading;
        private bool loadCancelled;
        private bool branchHasFiles;

        public TreeItem(ReportItem reportItem) : this(reportItem, null)
        {
        }

        public TreeItem(ReportItem reportItem, TreeItem parent, bool storeAllStats = false)
        {
            ReportItem = reportItem;
            Parent = parent;
            this.storeAllStats = storeAllStats;
            if (storeAllStats)
            {
                size = ReadSize();
                isPartial = ReadIsPartial();
                isSuspect = ReadIsSuspect();
            }
        }

        public ReportItem ReportItem { get; }

        public TreeItem Parent { get; }

        public string Type => ReportItem.Type;

        public string Name => ReportItem.Name;

        /// <summary>
        /// The folder path as the text report prints it: the top-level session "\" gives "", any
        /// other item adds "\" and its name to its parent's path.
        /// </summary>
        public string Path => Parent == null && Name == "\\" ? "" : Parent?.Path + "\\" + Name;

        /// <summary>
        /// The item ids from the root down, joined by '\'.
        /// </summary>
        public string PathById => Parent == null ? ReportItem.ItemId.ToString() : Parent.PathById + "\\" + ReportItem.ItemId;

        public RangeCollection<TreeItem> Children { get; } = new RangeCollection<TreeItem>();

        /// <summary>
        /// Folders before files, each by name. Made on first use, on the thread that shows it.
        /// </summary>
        public ICollectionView ChildrenSortedCollection
        {
            get
            {
                if (childrenSortedCollection == null)
                {
                    childrenSortedCollection = new ListCollectionView(Children);
                    childrenSortedCollection.SortDescriptions.Add(new SortDescription(nameof(Type), ListSortDirection.Ascending));
                    childrenSortedCollection.SortDescriptions.Add(new SortDescription(nameof(Name), ListSortDirection.Ascending));
                }
                return childrenSortedCollection;
            }
        }

        public ulong Size => storeAllStats ? size : ReadSize();

        public bool IsPartial => storeAllStats ? isPartial : ReadIsPartial();

        public bool IsSuspect => storeAllStats ? isSuspect : ReadIsSuspect();

        public bool IsGood => !IsPartial && !IsSuspect;

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { SetProperty(ref isExpanded, value); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        public bool LoadCancelled
        {
            get { return loadCancelled; }
            set { SetProperty(ref loadCancelled, value); }
        }

        public bool BranchHasFiles
        {
            get { return branchHasFiles; }
            set { SetProperty(ref branchHasFiles, value); }
        }

        private ulong ReadSize() => ReportItem.Size ?? 0;

        // As the filters class files: under 100 percent read with a size above 0 is partial, a
        // missing value counts as 0.
        private bool ReadIsPartial() => (ReportItem.PercentRead ?? 0) < 100 && ReadSize() > 0;

        private bool ReadIsSuspect() => ((EItemProperties)(ReportItem.Flags ?? 0) & RepairableConditions) != 0;
    }
}
