using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.Services
{
    /// <summary>
    /// Implementation of IDialogService that ensures all operations are run on the UI thread.  This is needed
    /// because the message handlers tend to run on background threads.
    /// </summary>
    class UiSafeDialogService : IDialogService
    {
        public event EventHandler<DialogRequestedEventArgs> DialogRequested;

        private readonly IDictionary<Type, Type> registeredViews = new Dictionary<Type, Type>();

        /// <summary>
        /// We could pass around the Application.Dispatcher, however this solution requires less code and will work in any
        /// situation, regardless of which thread invokes it.
        /// </summary>        
        public static Dispatcher UIDispatcher { get { return (dummy.Dispatcher != null && dummy.Dispatcher.Thread.IsAlive) ? dummy.Dispatcher : null; } }
        /// <summary>
        /// Every DependencyObject captures the dispatcher of the thread that constructs it, so this
        /// static instance ties UIDispatcher to whichever thread first touches this class, which
        /// needs to be the UI thread.
        /// </summary>
        private static readonly DependencyObject dummy = new DependencyObject();

        public void RegisterView<TViewModel, TView>()
            where TViewModel : IDialogViewModel
            where TView : FrameworkElement
        {
            // Dictionary.Add throws when the same view model type is registered twice.
            registeredViews.Add(typeof(TViewModel), typeof(TView));
        }

        public async Task Show<TViewModel>(TViewModel viewModel)
            where TViewModel : IDialogViewModel
        {
            // Unregistered view models and a missing or dead UI dispatcher make Show return at
            // once instead of waiting for a Closed event that could never come.
            if (registeredViews.ContainsKey(typeof(TViewModel)) == false || UIDispatcher is null)
            {
                // the view is not registered for this type, or there is no UI dispatcher
                return;
            }

            // The Closed handler is attached before the dialog is created so a close raised during
            // creation still completes the task; TrySetResult lets repeated Closed events pass
            // without throwing.
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
            viewModel.Closed += (o, e) => completionSource.TrySetResult(true);
            if (UIDispatcher.CheckAccess())
            {
                CreateAndBroadcastDialog(viewModel);
            }
            else
            {
                // Awaiting the DispatcherOperation only waits until the dialog is broadcast;
                // waiting for the user happens on the completion source below.
                await UIDispatcher.BeginInvoke(new Action(() => CreateAndBroadcastDialog(viewModel)));
            }
            await completionSource.Task;
        }

        private void CreateAndBroadcastDialog<TViewModel>(TViewModel viewModel)
            where TViewModel : IDialogViewModel
        {
            // The registered view type needs a public constructor taking the view model as its
            // only argument, or CreateInstance throws.
            FrameworkElement view = Activator.CreateInstance(registeredViews[typeof(TViewModel)], viewModel) as FrameworkElement;
            if (view == null)
            {
                // Skipping the broadcast here leaves the completion source unset, so Show waits
                // until the view model raises Closed.
                return;
            }
            DialogRequested?.Invoke(this,
                new DialogRequestedEventArgs { View = view, ViewModel = viewModel });
        }
    }
}
