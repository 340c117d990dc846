/*
 * Centres an item of an items control in its visible rows. ScrollIntoView first brings the item
 * into view so that it has a row container. The control's inner ScrollViewer is then found by a
 * depth-first walk of the visual tree and scrolled by rows or by pixels, matching how that viewer
 * scrolls.
 */
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Scrolls an items control so that an item's row sits in the middle of the visible rows
    /// (the T-quote centres the at-the-money strike with it).
    /// </summary>
    public static class ItemsControlExtensions
    {
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            if (itemsControl == null || item == null)
                return;
            if (itemsControl is DataGrid dataGrid)
                dataGrid.ScrollIntoView(item);
            else if (itemsControl is ListBox listBox)
                listBox.ScrollIntoView(item);
            // Runs the pending layout so that a virtualised row brought in by ScrollIntoView has a
            // container before it is looked up.
            itemsControl.UpdateLayout();
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            ScrollViewer scrollViewer = FindScrollViewer(itemsControl);
            if (container == null || scrollViewer == null)
                return;
            if (scrollViewer.CanContentScroll)
            {
                // Item-based scrolling: offsets count rows.
                int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                // Backs off half a viewport from the row and adds half a row. Index 50 in a 10-row
                // viewport gives 45.5; index 2 gives -2.5, which is clamped to 0.
                scrollViewer.ScrollToVerticalOffset(Math.Max(0, index - scrollViewer.ViewportHeight / 2 + 0.5));
            }
            else
            {
                Point top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
                // top.Y is the row's distance from the top of the viewport. With offset 200, top.Y
                // 300, viewport 400 and a row 20 high, the new offset is 200 + 300 - 190 = 310.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + top.Y - (scrollViewer.ViewportHeight - container.ActualHeight) / 2);
            }
        }

        private static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                ScrollViewer found = child as ScrollViewer ?? FindScrollViewer(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
