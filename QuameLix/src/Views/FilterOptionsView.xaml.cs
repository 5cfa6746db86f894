using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class FilterOptionsView : UserControl
    {
        public FilterOptionsView(FilterOptionsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        // Runs before the Apply command, so the operator rows reach the criteria first.
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            Fields.Commit();
        }
    }
}
