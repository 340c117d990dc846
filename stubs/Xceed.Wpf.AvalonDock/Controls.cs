// Stand-in for AvalonDock's layout controls: a grid of panes with splitters, a tabbed pane and a
// floating window, built from the layout model by the DockingManager.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>Lays out a panel's or pane group's children side by side (or stacked) with splitters between them.</summary>
    public class LayoutAnchorablePaneGroupControl : Grid
    {
        internal LayoutAnchorablePaneGroupControl(IList<UIElement> children, Orientation orientation)
        {
            bool horizontal = orientation == Orientation.Horizontal;
            for (int i = 0; i < children.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Background = Brushes.Gray
                    };
                    AddCell(splitter, new GridLength(4), horizontal);
                }
                // Each child gets an equal star share. Sizes dragged with a splitter are not
                // written back to the layout, so the next redraw makes the shares equal again.
                // AvalonDock instead stores them in the model's dock width and height.
                AddCell(children[i], new GridLength(1, GridUnitType.Star), horizontal);
            }
        }

        private void AddCell(UIElement element, GridLength length, bool horizontal)
        {
            if (horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = length });
                SetColumn(element, ColumnDefinitions.Count - 1);
            }
            else
            {
                RowDefinitions.Add(new RowDefinition { Height = length });
                SetRow(element, RowDefinitions.Count - 1);
            }
            Children.Add(element);
        }
    }

    /// <summary>A pane's anchorables as tabs: the items are the LayoutAnchorables, the selection follows SelectedContentIndex.</summary>
    public class LayoutAnchorablePaneControl : TabControl
    {
        internal LayoutAnchorablePaneControl(LayoutAnchorablePane pane)
        {
            TabStripPlacement = Dock.Bottom;
            ItemsSource = pane.Children;
            SetBinding(SelectedIndexProperty, new Binding("SelectedContentIndex") { Source = pane, Mode = BindingMode.TwoWay });
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var tab = element as TabItem;
            var anchorable = item as LayoutAnchorable;
            if (tab == null || anchorable == null) return;
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            var icon = new Image { Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            icon.SetBinding(Image.SourceProperty, new Binding("IconSource") { Source = anchorable });
            header.Children.Add(icon);
            foreach (string path in new[] { "Title", "LeftTitle", "RightTitle" })
            {
                var text = new TextBlock { Margin = new Thickness(0, 0, 4, 0) };
                text.SetBinding(TextBlock.TextProperty, new Binding(path) { Source = anchorable });
                header.Children.Add(text);
            }
            tab.Header = header;
            tab.Content = new LayoutAnchorableHost(anchorable);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is TabItem tab && tab.Content is LayoutAnchorableHost host) host.Child = null;
            base.ClearContainerForItemOverride(element, item);
        }
    }

    /// <summary>Shows one anchorable's content; the content leaves any earlier host first, as an element has one parent.</summary>
    internal sealed class LayoutAnchorableHost : Decorator
    {
        internal LayoutAnchorableHost(LayoutAnchorable anchorable)
        {
            var content = anchorable.Content as UIElement;
            if (content == null)
            {
                Child = new ContentPresenter { Content = anchorable.Content };
                return;
            }
            if (VisualTreeHelper.GetParent(content) is Decorator old) old.Child = null;
            if (LogicalTreeHelper.GetParent(content) is Decorator oldLogical) oldLogical.Child = null;
            Child = content;
        }
    }

    /// <summary>The window of one floating layout window; closing it by hand hides its panes.</summary>
    public class LayoutFloatingWindowControl : Window
    {
        internal LayoutFloatingWindowControl(LayoutFloatingWindow model)
        {
            Model = model;
            ShowInTaskbar = false;
        }

        internal LayoutFloatingWindow Model { get; private set; }

        private bool closingByManager;

        internal bool IsClosed { get; private set; }

        /// <summary>Closes the window without touching the layout.</summary>
        internal void CloseByManager()
        {
            if (IsClosed) return;
            closingByManager = true;
            Close();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
            if (!closingByManager) Model.Root?.FloatingWindows.Remove(Model);
        }
    }
}
