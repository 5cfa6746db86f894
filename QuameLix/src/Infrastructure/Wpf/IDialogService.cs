/*
 * Contract for showing dialogs: each dialog view model type is registered against a view type, and
 * Show returns an awaitable Task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace QuameLix.Infrastructure.Wpf
{
    public interface IDialogService
    {
        event EventHandler<DialogRequestedEventArgs> DialogRequested;

        void RegisterView<TViewModel, TView>() where TViewModel : IDialogViewModel where TView : FrameworkElement;

        Task Show<TViewModel>(TViewModel viewModel) where TViewModel : IDialogViewModel;
    }
}
