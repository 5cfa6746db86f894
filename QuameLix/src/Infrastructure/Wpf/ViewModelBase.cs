/*
 * Base view model with static helpers that detect design mode and run actions on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace QuameLix.Infrastructure.Wpf
{
    public class ViewModelBase : BindableBase
    {
        /// <summary>
        /// Created on the thread that first uses this class, and that thread's Dispatcher then
        /// counts as the UI dispatcher.
        /// </summary>
        private static readonly DependencyObject dummy = new DependencyObject();

        public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(dummy);

        public static Dispatcher UIDispatcher
        {
            get
            {
                // Returns null once that dispatcher's thread has ended.
                if ((dummy.Dispatcher == null) || !dummy.Dispatcher.Thread.IsAlive)
                    return null;
                return dummy.Dispatcher;
            }
        }

        public static bool TryDispatch(Action action)
        {
            if (action != null && UIDispatcher != null)
            {
                // Runs the action inline on the UI thread and otherwise queues it asynchronously,
                // so true can return before the action has run.
                if (dummy.Dispatcher.CheckAccess())
                    action();
                else
                    ViewModelBase.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
                return true;
            }
            return UIDispatcher != null;
        }
    }
}
