/*
 * Backs the text-export progress dialog. It shows a working message with a Cancel button until a
 * CloseDownloadProgressEvent arrives, then switches to a completed message with an OK button.
 * Closing through CloseCommand raises Closed and records whether the export had finished.
 */
using System;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.ViewModels
{
    public class DownloadProgressViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly IMessageHub messageHub;

        private string messageText;
        private string buttonText;
        /// <summary>
        /// Becomes true only through the hub event, and nothing on this instance sets it back to
        /// false.
        /// </summary>
        private bool isFinished;
        public event EventHandler Closed;
        public ICommand CloseCommand { get; private set; }
        public bool DialogResult { get; private set; }

        public string MessageText
        {
            get { return messageText; }
            set { SetProperty(ref messageText, value); }
        }
        public string ButtonText
        {
            get { return buttonText; }
            set { SetProperty(ref buttonText, value); }
        }
        public bool IsFinished
        {
            get { return isFinished; }
            set { SetProperty(ref isFinished, value); }
        }
        
        public DownloadProgressViewModel(IMessageHub messageHub)
        {
            this.messageHub = messageHub;
            MessageText = "Generating text report";
            ButtonText = "Cancel";
            InitializeModel();
            // The subscription is made after the initial texts are set, so a completion event
            // replaces them.
            messageHub.Subscribe<CloseDownloadProgressEvent>(action =>
            {
                IsFinished = true;
                MessageText = "Download completed";
                ButtonText = "OK";
            });
        }

        private void InitializeModel()
        {
            CloseCommand = new RelayCommand(() =>
                {
                    // The result is true only when the dialog is closed after completion; closing
                    // while the button still reads Cancel gives false.
                    DialogResult = isFinished;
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
