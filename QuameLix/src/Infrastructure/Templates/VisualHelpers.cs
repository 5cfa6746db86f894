/*
 * Climbs the visual tree from an element and returns the element itself if it is already T,
 * otherwise the nearest T ancestor, or null.
 */
using System.Windows;
using System.Windows.Media;

namespace QuameLix.Infrastructure.Templates
{
    public static class VisualHelpers
    {
        public static T GetVisualParent<T>(this DependencyObject child) where T : Visual
        {
            while (child != null && (!(child is T)))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }
    }


}
