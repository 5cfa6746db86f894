using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace QuameLix.Infrastructure.Navigation
{
    /// <summary>
    /// Shows registered views by key and keeps the history for Back and Forward; each shown view
    /// becomes CurrentView and raises ViewRequested with its key.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly Dictionary<string, ContentControl> views = new Dictionary<string, ContentControl>();
        private readonly List<string> history = new List<string>();
        private int position = -1;

        public event EventHandler<string> ViewRequested;

        public ContentControl CurrentView { get; private set; }

        public void RegisterView(string key, ContentControl view)
        {
            views[key] = view;
        }

        public ContentControl NavigateTo(string key)
        {
            if (!views.ContainsKey(key))
            {
                throw new ArgumentException($"No view is registered as '{key}'", nameof(key));
            }

            // A new step drops the steps that Back had left ahead.
            history.RemoveRange(position + 1, history.Count - position - 1);
            history.Add(key);
            position = history.Count - 1;
            return Show(key);
        }

        public ContentControl Back()
        {
            if (position > 0)
            {
                position--;
                Show(history[position]);
            }
            return CurrentView;
        }

        public ContentControl Forward()
        {
            if (position < history.Count - 1)
            {
                position++;
                Show(history[position]);
            }
            return CurrentView;
        }

        private ContentControl Show(string key)
        {
            CurrentView = views[key];
            ViewRequested?.Invoke(this, key);
            return CurrentView;
        }
    }
}
