using System.Windows;
using System.Windows.Media;

namespace I4Framework.Utilities
{
    public static class TreeHelper
    {
        /// <summary>The element of type T at the point (relative to the reference), or its nearest ancestor of that type.</summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference?.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }
    }
}
