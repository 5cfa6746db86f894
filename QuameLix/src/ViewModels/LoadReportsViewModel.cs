using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.ViewModels
{
    public class LoadReportsViewModel : ViewModelBase
    {

        public ICommand OpenFileCommand { get; private set; }


        private ObservableCollection<string> Files { get; } = new ObservableCollection<string>();


        public LoadReportsViewModel(IMessageHub messageHub)
        {
            // Enabled only for a non-empty path array. The event carries the Files collection
            // itself, which OpenReportViewModel clears once it has opened the paths.
            OpenFileCommand = new RelayCommand<string[]>(
                x => {
                    AddFilePath(x);
                    messageHub.Publish(new ReportsLoadedEvent() { ReportPaths = Files });
                },
                x => x.Length > 0);
        }

        private void AddFilePath(string[] filePaths)
        {
            foreach(var f in filePaths)
            {
                if (!Files.Contains(f))
                {
                    Files.Add(f);
                }
            }
        }

        public string GetCopyRightText => string.Format(TranslationSource.Instance["CopyRight"], DateTime.Now.Year);
    }
}
