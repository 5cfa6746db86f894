/*
 * Lets the user pick one or more report files, .odr by default, and hands their paths to the
 * OpenFileCommand of the LoadReportsViewModel in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class LoadReportsView : UserControl
    {
        public LoadReportsView()
        {
            InitializeComponent();
        }

        private void OpenFiles_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "Report files (*.odr)|*.odr|All files (*.*)|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                // The array of chosen paths is the command's parameter.
                ViewHelpers.Run(((LoadReportsViewModel)DataContext).OpenFileCommand, dialog.FileNames);
            }
        }
    }
}
