/*
 * Routes the search results screen's actions to the SearchViewModel in its DataContext, using the
 * selection of whichever of the list and the thumbnails is shown.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class SearchResultsView : UserControl
    {
        public SearchResultsView()
        {
            InitializeComponent();
        }

        private SearchViewModel ViewModel => (SearchViewModel)DataContext;

        /// <summary>
        /// Whichever of the list and the thumbnails is shown.
        /// </summary>
        private ListBox Shown => Results.Visibility == Visibility.Visible ? Results : Thumbnails;

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Takes the single selected result; with none selected the parameter is null and Run
            // does nothing.
            ViewHelpers.Run(ViewModel.OpenFolderCommand, Shown.SelectedItem);
        }

        private void SaveResults_Click(object sender, RoutedEventArgs e)
        {
            // Saves every result, not just the selection, to a path asked for first.
            ViewHelpers.Run(ViewModel.DownloadSearchResultsCommand, ViewHelpers.AskTextFile(ViewModel.SelectedReport?.ReportName));
        }

        private void SaveSelected_Click(object sender, RoutedEventArgs e)
        {
            ViewHelpers.SaveSelected(ViewModel.DownloadPartialTxtReportCommand, Shown.SelectedItems, ViewModel.SelectedReport?.ReportName);
        }
    }
}
