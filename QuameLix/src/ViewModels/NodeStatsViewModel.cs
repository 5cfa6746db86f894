/*
 * Backs a dialog that shows the NodeStats passed in at construction next to the shared tree view
 * model, and closes with a true result when applied.
 */
using System;
using System.Windows.Input;
using QuameLix.Models;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.ViewModels
{
    public class NodeStatsViewModel : ViewModelBase, IDialogViewModel
    {
        private NodeStats nodeStats;
        public event EventHandler Closed;
        public ICommand ApplyCommand { get; private set; }
        public bool DialogResult { get; private set; }
        public TreeViewModel TreeVM { get { return ViewModelLocator.TreeViewModel; } }
        /// <summary>
        /// The setter raises change notification, so replacing NodeStats refreshes the bound view.
        /// </summary>
        public NodeStats NodeStats { get { return nodeStats; } set { SetProperty(ref nodeStats, value); } }

        public NodeStatsViewModel(NodeStats nodeStats)
        {
            NodeStats = nodeStats;
            InitializeModel();
        }

        private void InitializeModel()
        {
            ApplyCommand = new RelayCommand(() =>
            {
                // ApplyCommand is the only code here that sets DialogResult, so it stays false if
                // the dialog closes another way.
                DialogResult = true;
                Close();
            }, () => true);
        }
        public void Close()
        {
            if (Closed != null)
                Closed(this, null);
        }
    }
}
