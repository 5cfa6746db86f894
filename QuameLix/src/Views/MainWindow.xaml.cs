/*
 * Save as text asks for a .txt path named after the breadcrumb's report and passes it to the
 * breadcrumb's download command; a cancelled dialog gives null, so nothing runs.
 */
using System.Windows;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void SaveAsText_Click(object sender, RoutedEventArgs e)
        {
            var breadCrumb = (BreadCrumbViewModel)BreadCrumb.DataContext;
            ViewHelpers.Run(breadCrumb.DownloadTxtReportCommand, ViewHelpers.AskTextFile(breadCrumb.ReportName));
        }
    }
}
