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

        private void SaveResults_Click(object sender, RoutedEventArgs e)
        {
            ViewHelpers.Run(ViewModel.DownloadSearchResultsCommand, ViewHelpers.AskTextFile(ViewModel.SelectedReport?.ReportName));
        }

        private void SaveSelected_Click(object sender, RoutedEventArgs e)
        {
            var selected = Results.Visibility == Visibility.Visible ? Results.SelectedItems : Thumbnails.SelectedItems;
            ViewHelpers.SaveSelected(ViewModel.DownloadPartialTxtReportCommand, selected, ViewModel.SelectedReport?.ReportName);
        }
    }
}
