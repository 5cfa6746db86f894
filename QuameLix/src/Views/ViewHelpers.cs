using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using QuameLix.Models;

namespace QuameLix.Views
{
    /// <summary>
    /// What several views do alike: ask where a text report goes, and run a command with a
    /// parameter only when it may run.
    /// </summary>
    internal static class ViewHelpers
    {
        public static string AskTextFile(string reportName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                FileName = Path.ChangeExtension(reportName ?? "report", ".txt")
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public static void Run(ICommand command, object parameter)
        {
            if (parameter != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Saves the selected items as a text report through a DownloadPartialTxtReportCommand.
        /// </summary>
        public static void SaveSelected(ICommand command, IList selectedItems, string reportName)
        {
            if (selectedItems.Count == 0)
            {
                return;
            }
            var path = AskTextFile(reportName);
            if (path != null)
            {
                Run(command, new PartialReportData { SelectedItems = selectedItems.Cast<TreeItem>().ToList(), DownloadPath = path });
            }
        }
    }
}
