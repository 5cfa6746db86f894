/*
 * Binds the search options to the SearchOptionsViewModel given at construction. Apply commits the
 * operator rows of the shared criteria fields, and the files-and-folders choice clears both
 * narrower flags.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class SearchOptionsView : UserControl
    {
        public SearchOptionsView(SearchOptionsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        // Runs before the Apply command, so the operator rows reach the criteria first.
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            Fields.Commit();
        }

        private void FilesAndFolders_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (SearchOptionsViewModel)DataContext;
            // With both cleared, the search is limited neither to files nor to folders.
            viewModel.FilesOnly = false;
            viewModel.FoldersOnly = false;
        }
    }
}
