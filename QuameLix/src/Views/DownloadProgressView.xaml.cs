/*
 * Takes the DownloadProgressViewModel passed to its constructor as its DataContext, after
 * InitializeComponent, for its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class DownloadProgressView : UserControl
    {
        public DownloadProgressView(DownloadProgressViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
