/*
 * Backs a dialog that shows one error message and closes on request, always with a false
 * DialogResult.
 */
using System;
using System.Windows.Input;
using QuameLix.Models;
using QuameLix.Services;
using QuameLix.Infrastructure.Wpf;



namespace QuameLix.ViewModels
{
    public class ErrorDialogViewModel : ViewModelBase, IDialogViewModel
    {
        public event EventHandler Closed;
        public ICommand CloseCommand { get; private set; }
        public bool DialogResult { get; private set; }
        /// <summary>
        /// A plain auto-property with no change notification, so it must be set before the view
        /// binds to it.
        /// </summary>
        public string MessageText { get; set; }

        public ErrorDialogViewModel()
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
