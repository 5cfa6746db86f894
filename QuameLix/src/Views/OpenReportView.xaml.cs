/*
 * Forwards the report list's events to the OpenReportViewModel in its DataContext. A selection
 * passes the report's path, a double-click opens the selected item, and the buttons switch to the
 * load screen or save the current report as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuameLix.Models;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class OpenReportView : UserControl
    {
        public OpenReportView()
        {
            InitializeComponent();
        }

        private OpenReportViewModel ViewModel => (OpenReportViewModel)DataContext;

        private void Reports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection gives a null path, which Run does not pass on.
            ViewHelpers.Run(ViewModel.SelectionChanged, (Reports.SelectedItem as ReportModel)?.ReportPath);
        }

        private void Reports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Called directly with null rather than through Run, since Run skips a null parameter.
            if (ViewModel.ItemSelected.CanExecute(null))
            {
                ViewModel.ItemSelected.Execute(null);
            }
        }

        private void AddReports_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the main view model located globally, not this view's DataContext.
            ViewHelpers.Run(ViewModelLocator.MainViewModel.ActivateViewCommand, "LoadReports");
        }

        private void SaveAsText_Click(object sender, RoutedEventArgs e)
        {
            ViewHelpers.Run(ViewModel.Download, ViewHelpers.AskTextFile(ViewModel.CurrentItem?.ReportName));
        }
    }
}
