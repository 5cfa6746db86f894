using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norrelix.Types;

namespace QuameLix.Views
{
    /// <summary>
    /// The criteria fields of FilterOptionsView and SearchOptionsView. Both view models offer the
    /// same members, which are reached here by name.
    /// </summary>
    public partial class CriteriaFields : UserControl
    {
        public CriteriaFields()
        {
            InitializeComponent();
            // The condition boxes are made again whenever the conditions change, by a click or by
            // Clear.
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is INotifyPropertyChanged viewModel)
                {
                    viewModel.PropertyChanged += (o, p) =>
                    {
                        if (p.PropertyName == "FileRepairableConditions")
                        {
                            Dispatcher.BeginInvoke(new Action(Conditions.Items.Refresh));
                        }
                    };
                }
            };
        }

        /// <summary>
        /// Hands the edited operator rows back to the view model, which copies them into its
        /// criteria when they are set.
        /// </summary>
        public void Commit()
        {
            dynamic viewModel = DataContext;
            viewModel.DateOperator = viewModel.DateOperator;
            viewModel.SizeOperator = viewModel.SizeOperator;
            viewModel.PercentOperator = viewModel.PercentOperator;
        }

        /// <summary>
        /// Sets the view model's error flags from the fields as they change, so Apply stays
        /// disabled until the values are right: an operator other than Ignore needs its value
        /// (Between: both), sizes and percents are whole numbers, and a percent is at most 100.
        /// </summary>
        private void Fields_Changed(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            dynamic viewModel = DataContext;
            viewModel.DateHasErrors = HasErrors(DateOperatorBox, DateFrom.SelectedDate.HasValue, DateTo.SelectedDate.HasValue);
            viewModel.SizeHasErrors = HasErrors(SizeOperatorBox, ulong.TryParse(SizeFrom.Text, out _), ulong.TryParse(SizeTo.Text, out _));
            viewModel.PercentHasErrors = HasErrors(PercentOperatorBox, IsPercent(PercentFrom.Text), IsPercent(PercentTo.Text));
            CommandManager.InvalidateRequerySuggested();
        }

        private static bool HasErrors(ComboBox operatorBox, bool startIsValid, bool endIsValid)
        {
            var chosen = operatorBox.SelectedValue is FilterOperator op ? op : FilterOperator.Ignore;
            return chosen != FilterOperator.Ignore && (!startIsValid || (chosen == FilterOperator.Between && !endIsValid));
        }

        private static bool IsPercent(string text) => uint.TryParse(text, out uint percent) && percent <= 100;

        private void Condition_Loaded(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var flag = (EItemProperties)box.Tag;
            var selected = (EItemProperties)((dynamic)DataContext).FileRepairableConditions;
            box.IsChecked = flag == 0 ? selected == 0 : (selected & flag) == flag;
        }

        /// <summary>
        /// A condition's box adds or removes its flag; the zero-valued Ignore clears them all.
        /// </summary>
        private void Condition_Click(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var flag = (EItemProperties)box.Tag;
            dynamic viewModel = DataContext;
            var selected = (EItemProperties)viewModel.FileRepairableConditions;
            viewModel.FileRepairableConditions = flag == 0 ? flag : box.IsChecked == true ? selected | flag : selected & ~flag;
            viewModel.ForceUpdateRepairableConditionsSelectedText();
        }
    }
}
