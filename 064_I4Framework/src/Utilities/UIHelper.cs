using System.Windows;
using System.Windows.Media;

namespace I4Framework.Utilities
{
    public static class UIHelper
    {
        /// <summary>The first element of type T named childName below parent in the visual tree (any T when childName is empty); null when none.</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return found;
                T below = FindChild<T>(child, childName);
                if (below != null) return below;
            }
            return null;
        }
    }
}
