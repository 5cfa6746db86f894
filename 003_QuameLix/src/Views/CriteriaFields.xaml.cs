using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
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
