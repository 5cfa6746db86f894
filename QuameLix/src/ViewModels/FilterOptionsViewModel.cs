/*
 * Runs a filter-options dialog over a report. The constructor copies the report's filter settings
 * into a separate working FilterCriteria, and the bound properties below write each edit back into
 * that working object. Clear rebuilds the working object from scratch. Apply stores it on the
 * report, or null when it holds no change, and publishes an ApplyFilterEvent. Close leaves the
 * report untouched. Both commands raise Closed so the owning view can shut the dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Norrelix.Models;
using Norrelix.Types;
using QuameLix.Events;
using QuameLix.Extensions;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Models;

namespace QuameLix.ViewModels
{
    public class FilterOptionsViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Whether filtering is on as a whole, kept apart from the criteria so it can be toggled
        /// without losing them.
        /// </summary>
        private bool filtersEnabled;
        private readonly IMessageHub messageHub;
        private readonly ReportModel report;
        private string nameFilter;
        private EItemProperties fileRepairableConditions;
        private bool showGood;
        private bool showSuspect;
        private bool showPartial;
        private FilterOperatorItem dateOperator;
        private FilterOperatorItem sizeOperator;
        private FilterOperatorItem percentOperator;
        private KeyValuePair<string, SignatureOption> signatureFilter;

        public event EventHandler Closed;

        public ICommand CloseCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }

        public bool DialogResult { get; private set; }

        /// <summary>
        /// FilterCriteria must exist before the properties are set, because every setter skips the
        /// write-back while it is null. So FillFilters runs after the commands are built. The
        /// ObjectDataProvider refresh re-queries the enum values behind the repairable-conditions
        /// list. FindResource throws if that resource key is missing from the application
        /// resources.
        /// </summary>
        public FilterOptionsViewModel(ReportModel reportModel, IMessageHub messageHub)
        {
            this.messageHub = messageHub;

            report = reportModel;

            FiltersEnabled = report.FiltersEnabled;

            InitializeModel();
            FillFilters(report.FilterCriteria);

            ((ObjectDataProvider)Application.Current.FindResource("RepairableConditionsEnumValues")).Refresh();
        }

        /// <summary>
        /// Called with the report's criteria from the constructor and with no argument from Clear,
        /// which gives a default FilterCriteria. The report's own object is never edited here. It
        /// is only replaced when Apply runs.
        /// </summary>
        private void FillFilters(FilterCriteria criteria = null)
        {
            // Assigned first: each property set below goes through its setter, and the setter
            // mirrors the value back into this object, so it must already exist.
            FilterCriteria = criteria == null ? new FilterCriteria() : new FilterCriteria(criteria);

            // The setter re-parses StartValue and EndValue through ToString, so a stored null
            // bound stays null and a value such as 1024 goes back in as 1024.
            SizeOperator = new FilterOperatorItem
            {
                Operator = FilterCriteria.SizeOperator,
                Item = NumberOperatorsList.Where(o => o.Value == FilterCriteria.SizeOperator).FirstOrDefault(),
                StartValue = FilterCriteria.MinSizeFilter,
                EndValue = FilterCriteria.MaxSizeFilter,
                MaxValue = ulong.MaxValue
            };

            PercentOperator = new FilterOperatorItem
            {
                Operator = FilterCriteria.PercentReadOperator,
                Item = NumberOperatorsList.Where(o => o.Value == FilterCriteria.PercentReadOperator).FirstOrDefault(),
                StartValue = FilterCriteria.MinPercentReadFilter,
                EndValue = FilterCriteria.MaxPercentReadFilter,
                MaxValue = 100
            };

            // Dates round-trip through DateTime.ToString and DateTime.TryParse, both in the
            // current culture.
            DateOperator = new FilterOperatorItem
            {
                Operator = FilterCriteria.ModifiedDateOperator,
                Item = DateOperatorsList.Where(o => o.Value == FilterCriteria.ModifiedDateOperator).FirstOrDefault(),
                StartValue = FilterCriteria.MinModDateFilter,
                EndValue = FilterCriteria.MaxModDateFilter,
                MaxValue = CultureInfo.InvariantCulture.Calendar.MaxSupportedDateTime
            };

            FileRepairableConditions = (EItemProperties)FilterCriteria.RepairableConditionFlagsFilter;
            // If no entry matches, this is a default pair, and the SignatureFilter setter writes
            // its default Value back into FilterCriteria.
            SignatureFilter = SignatureFilterList.Where(o => o.Value == FilterCriteria.SignaturesFilter).FirstOrDefault();

            ShowGood = FilterCriteria.ShowGood;
            ShowPartial = FilterCriteria.ShowPartial;
            ShowSuspect = FilterCriteria.ShowSuspect;
            NameFilter = FilterCriteria.NameFilter;
        }

        private void InitializeModel()
        {
            // Cancel path: closes without touching the report.
            CloseCommand = new RelayCommand(() =>
            {
                DialogResult = false;
                Close();
            }, () => true);

            // Resets every field to a fresh FilterCriteria. The display text is raised by hand,
            // because it is computed from FilterCriteria and no setter notifies it.
            ClearCommand = new RelayCommand(() =>
            {
                FillFilters();
                ForceUpdateRepairableConditionsSelectedText();
            }, () => true);

            // Closed is raised before the report is updated, so Closed handlers still see the
            // report's previous FiltersEnabled and FilterCriteria.
            ApplyCommand = new RelayCommand(() =>
            {
                DialogResult = true;

                Close();

                report.FiltersEnabled = FiltersEnabled;
                // Criteria with no changes are stored as null, and that null is also what the
                // published event carries.
                report.FilterCriteria = FilterCriteria.HadCriteriaChanged() ? FilterCriteria : null;

                messageHub.Publish(new ApplyFilterEvent(report.FilterCriteria, FiltersEnabled));
            }, () => !DateHasErrors && !SizeHasErrors && !PercentHasErrors);
        }

        /// <summary>
        /// Plain flags that raise no change notification. The code that sets them decides when the
        /// Apply command re-checks them.
        /// </summary>
        public bool DateHasErrors { get; set; }
        public bool SizeHasErrors { get; set; }
        public bool PercentHasErrors { get; set; }

        /// <summary>
        /// A new list is built on every read, so lookups and bindings never share an instance. The
        /// string is the label and the value is the operator.
        /// </summary>
        public List<KeyValuePair<string, FilterOperator>> NumberOperatorsList => new List<KeyValuePair<string, FilterOperator>>
        {
            new KeyValuePair<string, FilterOperator>("Ignore", FilterOperator.Ignore),
            new KeyValuePair<string, FilterOperator>("Smaller", FilterOperator.Smaller),
            new KeyValuePair<string, FilterOperator>("Equal", FilterOperator.Equal),
            new KeyValuePair<string, FilterOperator>("Larger", FilterOperator.Larger),
            new KeyValuePair<string, FilterOperator>("Between", FilterOperator.Between)
        };

        /// <summary>
        /// Date operators differ from the numeric ones (Before, On, After instead of Smaller,
        /// Equal, Larger), while Ignore and Between are shared.
        /// </summary>
        public List<KeyValuePair<string, FilterOperator>> DateOperatorsList => new List<KeyValuePair<string, FilterOperator>>
        {
            new KeyValuePair<string, FilterOperator>("Ignore", FilterOperator.Ignore),
            new KeyValuePair<string, FilterOperator>("Before", FilterOperator.Before),
            new KeyValuePair<string, FilterOperator>("On", FilterOperator.On),
            new KeyValuePair<string, FilterOperator>("After", FilterOperator.After),
            new KeyValuePair<string, FilterOperator>("Between", FilterOperator.Between)
        };

        /// <summary>
        /// Label-to-option pairs for the signature filter. The FillFilters lookup matches on Value.
        /// </summary>
        public List<KeyValuePair<string, SignatureOption>> SignatureFilterList => new List<KeyValuePair<string, SignatureOption>>
        {
            new KeyValuePair<string, SignatureOption>("Checked and Matched", SignatureOption.CheckedAndMatched),
            new KeyValuePair<string, SignatureOption>("Checked and Mismatched", SignatureOption.CheckedAndMismatched),
            new KeyValuePair<string, SignatureOption>("Not supported", SignatureOption.NotSupported),
            new KeyValuePair<string, SignatureOption>("All", SignatureOption.All)
        };

        public bool FiltersEnabled
        {
            get => filtersEnabled;
            set => SetProperty(ref filtersEnabled, value);
        }
        public FilterCriteria FilterCriteria { get; private set; }

        /// <summary>
        /// Raises Closed with null event args.
        /// </summary>
        public void Close()
        {
            Closed?.Invoke(this, null);
        }

        /// <summary>
        /// Each simple property below follows one pattern: store the value with SetProperty, then
        /// mirror it into the working FilterCriteria. The mirror step runs even when the value is
        /// unchanged.
        /// </summary>
        public string NameFilter
        {
            get => nameFilter;
            set
            {
                SetProperty(ref nameFilter, value);
                if (FilterCriteria != null) FilterCriteria.NameFilter = nameFilter;
            }
        }

        public EItemProperties FileRepairableConditions
        {
            get => fileRepairableConditions;
            set
            {
                SetProperty(ref fileRepairableConditions, value);
                // The flags are kept in FilterCriteria as a uint, so they are cast on the way in
                // and cast back to EItemProperties on the way out.
                if (FilterCriteria != null) FilterCriteria.RepairableConditionFlagsFilter = (uint)fileRepairableConditions;
            }
        }

        public bool ShowGood
        {
            get => showGood;
            set
            {
                SetProperty(ref showGood, value);

                if (FilterCriteria != null) FilterCriteria.ShowGood = showGood;
            }
        }

        public bool ShowSuspect
        {
            get => showSuspect;
            set
            {
                SetProperty(ref showSuspect, value);

                if (FilterCriteria != null) FilterCriteria.ShowSuspect = showSuspect;
            }
        }

        public bool ShowPartial
        {
            get => showPartial;
            set
            {
                SetProperty(ref showPartial, value);

                if (FilterCriteria != null) FilterCriteria.ShowPartial = showPartial;
            }
        }

        /// <summary>
        /// Runs only when a whole FilterOperatorItem is assigned. Changing StartValue or EndValue
        /// on the current item does not reach FilterCriteria through this setter.
        /// </summary>
        public FilterOperatorItem DateOperator
        {
            get => dateOperator;
            set
            {
                SetProperty(ref dateOperator, value);

                if (FilterCriteria == null || dateOperator == null) return;

                FilterCriteria.ModifiedDateOperator = dateOperator.Operator;

                // Ignore clears both bounds, so no stale range remains once the operator is
                // switched off.
                if (FilterCriteria.ModifiedDateOperator == FilterOperator.Ignore)
                {
                    FilterCriteria.MinModDateFilter = null;
                    FilterCriteria.MaxModDateFilter = null;

                    return;
                }

                // Text that does not parse becomes null rather than an error. For example,
                // "31/02/2020" leaves MinModDateFilter empty.
                FilterCriteria.MinModDateFilter = DateTime.TryParse(dateOperator.StartValue?.ToString(),
                                                                    out DateTime minDate)
                                                  ? minDate
                                                  : new DateTime?();

                FilterCriteria.MaxModDateFilter = DateTime.TryParse(dateOperator.EndValue?.ToString(),
                                                                    out DateTime maxDate)
                                                  ? maxDate
                                                  : new DateTime?();
            }
        }

        /// <summary>
        /// Same flow as DateOperator, with both bounds parsed as ulong.
        /// </summary>
        public FilterOperatorItem SizeOperator
        {
            get => sizeOperator;
            set
            {
                SetProperty(ref sizeOperator, value);

                if (FilterCriteria == null || sizeOperator == null) return;

                FilterCriteria.SizeOperator = sizeOperator.Operator;

                if (FilterCriteria.SizeOperator == FilterOperator.Ignore)
                {
                    FilterCriteria.MinSizeFilter = null;
                    FilterCriteria.MaxSizeFilter = null;

                    return;
                }

                // ulong.TryParse rejects negative and non-numeric text. "-5" and "abc" both give a
                // null bound, while "4096" gives 4096.
                FilterCriteria.MinSizeFilter = ulong.TryParse(sizeOperator.StartValue?.ToString(),
                                                              out ulong minSize)
                                               ? minSize
                                               : new ulong?();

                FilterCriteria.MaxSizeFilter = ulong.TryParse(sizeOperator.EndValue?.ToString(),
                                                              out ulong maxSize)
                                               ? maxSize
                                               : new ulong?();
            }
        }

        /// <summary>
        /// Same flow again with uint bounds. No range check happens here, so "150" is stored as 150
        /// even though the item's MaxValue is 100.
        /// </summary>
        public FilterOperatorItem PercentOperator
        {
            get => percentOperator;
            set
            {
                SetProperty(ref percentOperator, value);

                if (FilterCriteria == null || percentOperator == null) return;

                FilterCriteria.PercentReadOperator = percentOperator.Operator;

                if (FilterCriteria.PercentReadOperator == FilterOperator.Ignore)
                {
                    FilterCriteria.MinPercentReadFilter = null;
                    FilterCriteria.MaxPercentReadFilter = null;

                    return;
                }

                FilterCriteria.MinPercentReadFilter = uint.TryParse(percentOperator.StartValue?.ToString(),
                                                                    out uint minPercent)
                                                      ? minPercent
                                                      : new uint?();

                FilterCriteria.MaxPercentReadFilter = uint.TryParse(percentOperator.EndValue?.ToString(),
                                                                    out uint maxPercent)
                                                      ? maxPercent
                                                      : new uint?();
            }
        }

        /// <summary>
        /// Stores only the option part of the pair into FilterCriteria. The label exists for
        /// display.
        /// </summary>
        public KeyValuePair<string, SignatureOption> SignatureFilter
        {
            get => signatureFilter;
            set
            {
                SetProperty(ref signatureFilter, value);
                if (FilterCriteria != null) FilterCriteria.SignaturesFilter = signatureFilter.Value;
            }
        }

        /// <summary>
        /// Label for the repairable-conditions picker, checked in this order. It is "Default" with
        /// no criteria. It is "Ignore" for 0, and "All" when the flags equal the all-selected
        /// value. With exactly one flag it is that flag's name, and with a partial overlap it is
        /// "Custom". For example, if the all value is 0b111, then 0b010 shows one name and 0b011
        /// shows "Custom". Flags lying only outside the all value, such as 0b1000, fall through to
        /// "Default".
        /// </summary>
        public string SelectedRepairableConditionsDisplayText
        {
            get
            {
                string label = "Default";

                if (FilterCriteria != null)
                {
                    if (FilterCriteria.RepairableConditionFlagsFilter == 0)
                    {
                        label = "Ignore";
                    }
                    else if (FilterCriteria.RepairableConditionFlagsFilter == (uint)FileConditionsCollection.GetAllSelectedConditionsValue())
                    {
                        label = "All";
                    }
                    else if (FileConditionsCollection.CheckIfExactlyOneFlagIsSet((EItemProperties)FilterCriteria.RepairableConditionFlagsFilter))
                    {
                        List<string> setConditionsList = FileConditionsCollection.GetSetNamesList((EItemProperties)FilterCriteria.RepairableConditionFlagsFilter);
                        // If the name list comes back empty, the label stays "Default".
                        if (setConditionsList.Count > 0) label = setConditionsList[0];
                    }
                    else if ((FilterCriteria.RepairableConditionFlagsFilter & (uint)FileConditionsCollection.GetAllSelectedConditionsValue()) != 0)
                    {
                        label = "Custom";
                    }
                }

                return label;
            }
        }

        /// <summary>
        /// Public so that code outside this class can refresh the label after changing the flag
        /// selection. Clear uses it for the same reason.
        /// </summary>
        public void ForceUpdateRepairableConditionsSelectedText()
        {
            OnPropertyChanged("SelectedRepairableConditionsDisplayText");
        }
    }
}
