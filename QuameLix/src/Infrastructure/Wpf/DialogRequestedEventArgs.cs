using System;
using System.Windows;

namespace QuameLix.Infrastructure.Wpf
{
    /// <summary>
    /// A dialog to show: its view, created for its view model.
    /// </summary>
    public class DialogRequestedEventArgs : EventArgs
    {
        public FrameworkElement View { get; set; }

        public IDialogViewModel ViewModel { get; set; }
    }
}
