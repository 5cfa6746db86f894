/*
 * Each single-item change of ObservableCollection is overridden to go through OnUiThread. That
 * method runs the change directly on the dispatcher's thread, or when no dispatcher is set, and
 * otherwise blocks the caller until the dispatcher has run it. AddRange writes to the inner Items
 * list, bypassing those overrides, then raises Count, the indexer and one collection change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using QuameLix.Infrastructure.Wpf;

namespace QuameLix.Models
{
    /// <summary>
    /// An observable collection that worker threads may fill: every change runs on the UI thread,
    /// and AddRange adds a batch with a single notification.
    /// </summary>
    public class RangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            // Enumerated on the calling thread before the hand-off, so a lazy sequence is read by
            // the worker, not by the UI thread.
            var batch = items.ToList();
            OnUiThread(() =>
            {
                foreach (var item in batch)
                {
                    Items.Add(item);
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                // Reset rather than Add, because one event covers the whole batch and bound views
                // rebuild from the list.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item) => OnUiThread(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => OnUiThread(() => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => OnUiThread(() => base.SetItem(index, item));

        protected override void ClearItems() => OnUiThread(() => base.ClearItems());

        private static void OnUiThread(Action action)
        {
            var dispatcher = ViewModelBase.UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
