/*
 * Backs a filter progress dialog that binds to the shared tree view model and can be closed early
 * by the user.
 */
using System;
using System.Windows.Input;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.ViewModels
{
    public class FilterProgressViewModel : ViewModelBase, IDialogViewModel
    {
        public event EventHandler Closed;
        public ICommand CloseCommand { get; private set; }
        /// <summary>
        /// Starts as true, so a close made without CloseCommand keeps a true result; CloseCommand
        /// sets it to false.
        /// </summary>
        public bool DialogResult { get; private set; } = true;
        /// <summary>
        /// Read from ViewModelLocator on every access instead of being stored.
        /// </summary>
        public TreeViewModel TreeVM { get { return ViewModelLocator.TreeViewModel; } }

        public FilterProgressViewModel()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            CloseCommand = new RelayCommand(() =>
            {
                DialogResult = false;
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
