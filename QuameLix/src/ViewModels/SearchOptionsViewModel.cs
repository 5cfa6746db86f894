/*
 * Edits the search and filter settings of one report in a dialog and starts a search with them.
 * The constructor builds the commands and reads the extension choices from the
 * "searchDefinedExtensions" config section. FillSearchCriteria then copies the report's criteria
 * and pushes each field through its property setter, so the bound controls show it. Clear refills
 * the copies from nulls; Apply closes the dialog, assigns the copies to the report and publishes
 * BeginSearchEvent, which MainViewModel answers by navigating to the search results. Close raises
 * Closed, the hook MainViewModel uses to hide the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Models;
using Norrelix.Models;
using Norrelix.Types;

namespace QuameLix.ViewModels
{
    /// <summary>
    /// Dialog that edits copies of a report's search and filter criteria. Every bound property
    /// setter writes straight through to SearchCriteria or SearchFilterCriteria, so those copies
    /// always hold the dialog's current state; Apply hands them to the report.
    /// </summary>
    public class SearchOptionsViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Event Messenger 
        /// </summary>
        private readonly IMessageHub messageHub;

        public SearchOptionsViewModel(ReportModel reportModel, IMessageHub messageHub) : base()
        {
            this.messageHub = messageHub;

            report = reportModel;
            InitializeModel();

            // InitializeExtensions must run before FillSearchCriteria, whose Extensions lookup
            // searches ExtensionsSource; in the other order Extensions would stay null.
            InitializeExtensions();

            // The report's criteria are copied, so a cancelled dialog leaves the report as it was.
            FillSearchCriteria(report.SearchCriteria, report.FilterCriteria, report.SearchFilterCriteria);
            ((ObjectDataProvider)App.Current.FindResource("RepairableConditionsEnumValues")).Refresh();
        }

        /// <summary>
        /// SearchCriteria and SearchFilterCriteria are assigned before any property, because every
        /// setter below writes through only when they are non-null. Each property is then set from
        /// the copy itself, which writes most values back unchanged but normalizes some. Operator
        /// bounds are reparsed from text, and a signature value with no list entry becomes the
        /// default pair, whose Value, default(SignatureOption), is written back. Called with no
        /// arguments, as Clear does, it starts from whatever the criteria constructors make of
        /// null.
        /// </summary>
        private void FillSearchCriteria(SearchCriteria searchCriteria = null, FilterCriteria filterCriteria = null, FilterCriteria searchFilterCriteria = null) {
            SearchCriteria = new SearchCriteria(searchCriteria);
            // An existing search filter wins. Failing that, the report's plain filter is copied;
            // either way edits here touch only the copy.
            SearchFilterCriteria = new FilterCriteria(searchFilterCriteria ?? filterCriteria);

            // Item is the matching operator list entry, or a default pair if none matches;
            // Operator, not Item, is what the setter writes back. MaxValue only travels with the
            // item for the bound control, since the setter does not check it.
            SizeOperator = new FilterOperatorItem() {
                Operator = SearchFilterCriteria.SizeOperator,
                Item = NumberOperatorsList.Where(o => {
                    return (o.Value == SearchFilterCriteria.SizeOperator);
                }).FirstOrDefault(),
                StartValue = SearchFilterCriteria.MinSizeFilter,
                EndValue = SearchFilterCriteria.MaxSizeFilter,
                MaxValue = ulong.MaxValue
            };

            PercentOperator = new FilterOperatorItem() {
                Operator = SearchFilterCriteria.PercentReadOperator,
                Item = NumberOperatorsList.Where(o => {
                    return (o.Value == SearchFilterCriteria.PercentReadOperator);
                }).FirstOrDefault(),
                StartValue = SearchFilterCriteria.MinPercentReadFilter,
                EndValue = SearchFilterCriteria.MaxPercentReadFilter,
                MaxValue = 100
            };

            DateOperator = new FilterOperatorItem() {
                Operator = SearchFilterCriteria.ModifiedDateOperator,
                Item = DateOperatorsList.Where(o => {
                    return (o.Value == SearchFilterCriteria.ModifiedDateOperator);
                }).FirstOrDefault(),
                StartValue = SearchFilterCriteria.MinModDateFilter,
                EndValue = SearchFilterCriteria.MaxModDateFilter,
                MaxValue = System.Globalization.CultureInfo.InvariantCulture.Calendar.MaxSupportedDateTime
            };

            // The uint flag mask is cast to the enum here and back to uint in the setter, so the
            // bits come through unchanged.
            FileRepairableConditions = (EItemProperties)SearchFilterCriteria.RepairableConditionFlagsFilter;

            SignatureFilter = SignatureFilterList.Where(o => {
                return (o.Value == SearchFilterCriteria.SignaturesFilter);
            }).FirstOrDefault();

            NameFilter = SearchFilterCriteria.NameFilter;
            ShowGood = SearchFilterCriteria.ShowGood;
            ShowPartial = SearchFilterCriteria.ShowPartial;
            ShowSuspect = SearchFilterCriteria.ShowSuspect;
            CaseSensitive = SearchCriteria.CaseSensitive;
            
            // Matching is plain string equality, so the "All" entry matches only an empty string.
            // A criteria with null Extensions finds nothing, which leaves Extensions null and
            // writes null back.
            Extensions = ExtensionsSource.FirstOrDefault(x => { return x.Extensions == SearchCriteria.Extensions; });
            // The include flags are read into locals first, because the FilesOnly and FoldersOnly
            // setters overwrite them. Example: both true gives FilesOnly false and FoldersOnly
            // false, which reads as files and folders. Both false gives the same, so after this
            // call all three include flags are true.
            var incFile = SearchCriteria.IncludeFiles;
            var incFolder = SearchCriteria.IncludeFolders;
            FilesOnly = incFile && !incFolder;
            FoldersOnly = incFolder && !incFile;
        }

        private void InitializeModel() {
            CloseCommand = new RelayCommand(
                execute: () =>
                {
                    // Closing this way leaves the report's criteria as they were, since only Apply
                    // assigns the copies.
                    DialogResult = false;
                    Close();
                },
                canExecute: () => { return true; }
            );

            ClearCommand = new RelayCommand(
                execute: () =>
                {
                    // Rebuilds both copies from nulls and reapplies every property, which discards
                    // all edits made in the dialog.
                    FillSearchCriteria();
                    ForceUpdateRepairableConditionsSelectedText();
                },
                canExecute: () => { return true; }
            );

            ApplyCommand = new RelayCommand(
                execute: () =>
                {
                    // Close runs first, raising Closed while DialogResult is already true. Then
                    // the copies replace the report's criteria before BeginSearchEvent starts the
                    // search; the report holds these same instances, not further copies.
                    DialogResult = true;
                    Close();
                    report.SearchCriteria = SearchCriteria;
                    report.SearchFilterCriteria = SearchFilterCriteria;
                    messageHub.Publish<BeginSearchEvent>(null);
                },
                canExecute: () => { return (!DateHasErrors && !SizeHasErrors && !PercentHasErrors); }
            );
        }

        /// <summary>
        /// Nothing in this class sets these flags; ApplyCommand's canExecute reads them, so Apply
        /// is unavailable while any range reports an error.
        /// </summary>
        public bool DateHasErrors { get; set; }
        public bool SizeHasErrors { get; set; }
        public bool PercentHasErrors { get; set; }

        /// <summary>
        /// Each read returns a new list, and FillSearchCriteria looks entries up by Value.
        /// </summary>
        public List<KeyValuePair<string, FilterOperator>> NumberOperatorsList
        {
            get
            {
                return new List<KeyValuePair<string, FilterOperator>>()
                {
                    new KeyValuePair<string, FilterOperator>("Ignore", FilterOperator.Ignore),
                    new KeyValuePair<string, FilterOperator>("Smaller", FilterOperator.Smaller),
                    new KeyValuePair<string, FilterOperator>("Equal", FilterOperator.Equal),
                    new KeyValuePair<string, FilterOperator>("Larger", FilterOperator.Larger),
                    new KeyValuePair<string, FilterOperator>("Between", FilterOperator.Between)
                };
            }
        }
        public List<KeyValuePair<string, FilterOperator>> DateOperatorsList
        {
            get
            {
                return new List<KeyValuePair<string, FilterOperator>>()
                {
                    new KeyValuePair<string, FilterOperator>("Ignore", FilterOperator.Ignore),
                    new KeyValuePair<string, FilterOperator>("Before", FilterOperator.Before),
                    new KeyValuePair<string, FilterOperator>("On", FilterOperator.On),
                    new KeyValuePair<string, FilterOperator>("After", FilterOperator.After),
                    new KeyValuePair<string, FilterOperator>("Between", FilterOperator.Between)
                };
            }
        }
        /// <summary>
        /// There is no Ignore entry here; a criteria value missing from this list leaves
        /// SignatureFilter as the default pair.
        /// </summary>
        public List<KeyValuePair<string, SignatureOption>> SignatureFilterList
        {
            get
            {
                return new List<KeyValuePair<string, SignatureOption>>()
                {
                    new KeyValuePair<string, SignatureOption>("Checked and Matched", SignatureOption.CheckedAndMatched),
                    new KeyValuePair<string, SignatureOption>("Checked and Mismatched", SignatureOption.CheckedAndMismatched),
                    new KeyValuePair<string, SignatureOption>("Not supported", SignatureOption.NotSupported),
                    new KeyValuePair<string, SignatureOption>("All", SignatureOption.All)
                };
            }
        }
        public List<SearchExtensionsModel> ExtensionsSource { get; set; } = new List<SearchExtensionsModel>();
        /// <summary>
        /// Each key of the section becomes a display name, and its value becomes the extension
        /// string; a missing section adds nothing. "All" is always appended last with an empty
        /// string, so the list is never empty.
        /// </summary>
        private void InitializeExtensions() {
            NameValueCollection searchExtensionDefinedSection = (NameValueCollection)ConfigurationManager.GetSection("searchDefinedExtensions");
            if (searchExtensionDefinedSection != null) {
                foreach (var key in searchExtensionDefinedSection.AllKeys) {
                    ExtensionsSource.Add(new SearchExtensionsModel() {
                        DisplayName = key,
                        Extensions = searchExtensionDefinedSection[key]
                    });
                }
            }
            ExtensionsSource.Add(new SearchExtensionsModel() {
                DisplayName = "All",
                Extensions = string.Empty
            });
        }

        public event EventHandler Closed;

        /// <summary>
        /// Passes null event args; MainViewModel's HideDialog only uses the sender.
        /// </summary>
        public void Close()
        {
            Closed?.Invoke(this, null);
        }

        /// <summary>
        /// PROPERTIES
        /// </summary>
        
        public ICommand CloseCommand { get; private set; }

        public ICommand ClearCommand { get; private set; }

        public ICommand ApplyCommand { get; private set; }

        /// <summary>
        /// Only ApplyCommand sets this to true; CloseCommand sets it to false.
        /// </summary>
        public bool DialogResult { get; private set; }
        
        public FilterCriteria SearchFilterCriteria { get; private set; }

        public SearchCriteria SearchCriteria { get; private set; }

        /// <summary>
        /// The null check covers bindings that fire before FillSearchCriteria has made the copies.
        /// The write-through runs on every assignment, even one that repeats the current value.
        /// </summary>
        public string NameFilter {
            get {
                return nameFilter;
            }
            set {
                SetProperty(ref nameFilter, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.NameFilter = nameFilter;
            }
        }
        public EItemProperties FileRepairableConditions {
            get {
                return fileRepairableConditions;
            }
            set {
                SetProperty(ref fileRepairableConditions, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.RepairableConditionFlagsFilter = (uint)fileRepairableConditions;
            }
        }
        public bool ShowGood {
            get { return showGood; }
            set {
                SetProperty(ref showGood, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.ShowGood = showGood;
            }
        }
        public bool ShowSuspect {
            get { return showSuspect; }
            set {
                SetProperty(ref showSuspect, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.ShowSuspect = showSuspect;
            }
        }
        public bool ShowPartial {
            get { return showPartial; }
            set {
                SetProperty(ref showPartial, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.ShowPartial = showPartial;
            }
        }
        /// <summary>
        /// Only assigning a new item runs this; edits inside the current FilterOperatorItem do not
        /// reach the criteria until the property is set again. Ignore clears both dates. Otherwise
        /// each bound is rendered with ToString and reparsed by DateTime.TryParse under the current
        /// culture, and null or unparseable text becomes null.
        /// </summary>
        public FilterOperatorItem DateOperator {
            get { return dateOperator; }
            set {
                SetProperty(ref dateOperator, value);
                if (SearchFilterCriteria != null && dateOperator != null) {
                    SearchFilterCriteria.ModifiedDateOperator = dateOperator.Operator;
                    if (SearchFilterCriteria.ModifiedDateOperator == FilterOperator.Ignore) {
                        SearchFilterCriteria.MinModDateFilter = null;
                        SearchFilterCriteria.MaxModDateFilter = null;
                    } else {
                        SearchFilterCriteria.MinModDateFilter = DateTime.TryParse(dateOperator.StartValue?.ToString(), out DateTime minModDateFilter) ? (DateTime?)minModDateFilter : null;
                        SearchFilterCriteria.MaxModDateFilter = DateTime.TryParse(dateOperator.EndValue?.ToString(), out DateTime maxModDateFilter) ? (DateTime?)maxModDateFilter : null;
                    }
                }
            }
        }
        /// <summary>
        /// Bounds go through ulong.TryParse, so a StartValue of 1024 gives 1024, while "-5", "1.5"
        /// or an empty value give null.
        /// </summary>
        public FilterOperatorItem SizeOperator {
            get { return sizeOperator; }
            set {
                SetProperty(ref sizeOperator, value);
                if (SearchFilterCriteria != null && sizeOperator != null) {
                    SearchFilterCriteria.SizeOperator = sizeOperator.Operator;
                    if (SearchFilterCriteria.SizeOperator == FilterOperator.Ignore) {
                        SearchFilterCriteria.MinSizeFilter = null;
                        SearchFilterCriteria.MaxSizeFilter = null;
                    } else {
                        SearchFilterCriteria.MinSizeFilter = ulong.TryParse(sizeOperator.StartValue?.ToString(), out ulong minSize) ? (ulong?)minSize : null;
                        SearchFilterCriteria.MaxSizeFilter = ulong.TryParse(sizeOperator.EndValue?.ToString(), out ulong maxSize) ? (ulong?)maxSize : null;
                    }
                }
            }
        }
        /// <summary>
        /// uint.TryParse accepts any value up to uint.MaxValue, so 150 is stored as 150; the limit
        /// of 100 exists only as the item's MaxValue.
        /// </summary>
        public FilterOperatorItem PercentOperator {
            get { return percentOperator; }
            set {
                SetProperty(ref percentOperator, value);
                if (SearchFilterCriteria != null && percentOperator != null) {
                    SearchFilterCriteria.PercentReadOperator = percentOperator.Operator;
                    if (SearchFilterCriteria.PercentReadOperator == FilterOperator.Ignore) {
                        SearchFilterCriteria.MinPercentReadFilter = null;
                        SearchFilterCriteria.MaxPercentReadFilter = null;
                    } else {
                        SearchFilterCriteria.MinPercentReadFilter = uint.TryParse(percentOperator.StartValue?.ToString(), out uint minPR) ? (uint?)minPR : null;
                        SearchFilterCriteria.MaxPercentReadFilter = uint.TryParse(percentOperator.EndValue?.ToString(), out uint maxPR) ? (uint?)maxPR : null;
                    }
                }
            }
        }
        /// <summary>
        /// Writes only the pair's Value; for the default pair that is default(SignatureOption).
        /// </summary>
        public KeyValuePair<string, SignatureOption> SignatureFilter {
            get { return signatureFilter; }
            set {
                SetProperty(ref signatureFilter, value);
                if (SearchFilterCriteria != null) SearchFilterCriteria.SignaturesFilter = signatureFilter.Value;
            }
        }
        /// <summary>
        /// A null selection writes null Extensions rather than the empty string of the "All" entry.
        /// </summary>
        public SearchExtensionsModel Extensions {
            get {
                return extensions;
            }
            set {
                SetProperty(ref extensions, value);
                if (SearchCriteria != null) SearchCriteria.Extensions = extensions?.Extensions;
            }
        }
        public bool CaseSensitive {
            get { return caseSensitive; }
            set {
                SetProperty(ref caseSensitive, value);
                if (SearchCriteria != null) SearchCriteria.CaseSensitive = caseSensitive;
            }
        }

        /// <summary>
        /// True only when neither restriction is set; it has no field, so the FilesOnly and
        /// FoldersOnly setters raise its change notification.
        /// </summary>
        public bool FilesAndFolders {
            get { return (!FilesOnly && !FoldersOnly); }
        }

        /// <summary>
        /// All three include flags are recomputed from both restrictions. FilesOnly alone gives
        /// files only, and FoldersOnly alone gives folders and sessions. Neither gives all three,
        /// and both set gives none, since FilesAndFolders is then false.
        /// </summary>
        public bool FilesOnly {
            get { return filesOnly; }
            set {
                SetProperty(ref filesOnly, value);
                OnPropertyChanged("FilesAndFolders");
                if (SearchCriteria != null) {
                    SearchCriteria.IncludeFiles = (FilesOnly && !FoldersOnly) || (FilesAndFolders);
                    SearchCriteria.IncludeFolders = (FoldersOnly && !FilesOnly) || (FilesAndFolders);
                    SearchCriteria.IncludeSessions = (FoldersOnly && !FilesOnly) || (FilesAndFolders);
                }
            }
        }

        /// <summary>
        /// Same recomputation as FilesOnly, so the final flags depend only on the two values, not
        /// on which was set last.
        /// </summary>
        public bool FoldersOnly {
            get { return foldersOnly; }
            set {
                SetProperty(ref foldersOnly, value);
                OnPropertyChanged("FilesAndFolders");
                if (SearchCriteria != null) {
                    SearchCriteria.IncludeFiles = (FilesOnly && !FoldersOnly) || (FilesAndFolders);
                    SearchCriteria.IncludeFolders = (FoldersOnly && !FilesOnly) || (FilesAndFolders);
                    SearchCriteria.IncludeSessions = (FoldersOnly && !FilesOnly) || (FilesAndFolders);
                }
            }
        }

        /// <summary>
        /// Decides from the criteria, not from the fileRepairableConditions field. 0 reads
        /// "Ignore", the full mask reads "All" and a single flag reads as its name. Any other mask
        /// sharing a bit with the full mask reads "Custom", and one sharing none stays "Default",
        /// as it does when there are no criteria.
        /// </summary>
        public string SelectedRepairableConditionsDisplayText {
            get {
                var selectedConditionsText = "Default";
                if (SearchFilterCriteria != null) {
                    // Since we cannot update control.SelectedItem at runtime, we'll just pass the list's main display values
                    if (SearchFilterCriteria.RepairableConditionFlagsFilter == 0x0) {
                        selectedConditionsText = "Ignore";
                    } else if (SearchFilterCriteria.RepairableConditionFlagsFilter == (uint)FileConditionsCollection.GetAllSelectedConditionsValue()) {
                        selectedConditionsText = "All";
                    } else if (FileConditionsCollection.CheckIfExactlyOneFlagIsSet((EItemProperties)SearchFilterCriteria.RepairableConditionFlagsFilter)) {
                        List<string> setConditionsNames = FileConditionsCollection.GetSetNamesList((EItemProperties)SearchFilterCriteria.RepairableConditionFlagsFilter);
                        if (setConditionsNames.Count > 0) {
                            selectedConditionsText = setConditionsNames[0];
                        }
                    } else {
                        if ((SearchFilterCriteria.RepairableConditionFlagsFilter & (uint)FileConditionsCollection.GetAllSelectedConditionsValue()) > 0) {
                            selectedConditionsText = "Custom";
                        }
                    }
                }
                return selectedConditionsText;
            }
        }

        /// <summary>
        /// Needed because SelectedRepairableConditionsDisplayText is computed and the
        /// FileRepairableConditions setter does not announce it.
        /// </summary>
        public void ForceUpdateRepairableConditionsSelectedText() {
            OnPropertyChanged("SelectedRepairableConditionsDisplayText");
        }
        // PRIVATE FIELDS
        private ReportModel report;

        private string nameFilter;
        private EItemProperties fileRepairableConditions;
        private bool showGood;
        private bool showSuspect;
        private bool showPartial;
        /// <summary>
        /// Backing fields for the operator items; what Apply hands over are the values the setters
        /// wrote into the criteria copies.
        /// </summary>
        private FilterOperatorItem dateOperator;
        private FilterOperatorItem sizeOperator;
        private FilterOperatorItem percentOperator;
        private KeyValuePair<string, SignatureOption> signatureFilter;

        private SearchExtensionsModel extensions;
        private bool caseSensitive;
        private bool filesOnly;
        private bool foldersOnly;
    }
}
