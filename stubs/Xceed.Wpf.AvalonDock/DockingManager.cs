// Stand-in for AvalonDock's DockingManager: shows its LayoutRoot (panel, pane groups, tabbed panes)
// and one window per floating window, redrawing after each layout change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// In AvalonDock, DockingManager is a templated Control. This stub is a Border whose Child is
    /// rebuilt from the layout.
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : Border
    {
        private LayoutRoot layout;
        private Theme theme;
        private readonly List<LayoutFloatingWindowControl> floatingWindows = new List<LayoutFloatingWindowControl>();

        public DockingManager()
        {
            Loaded += (s, e) => Redraw();
            Unloaded += (s, e) => CloseFloatingWindows();
            Layout = new LayoutRoot();
        }

        /// <summary>Raised before a new layout replaces the current one.</summary>
        public event EventHandler LayoutChanging;

        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                LayoutChanging?.Invoke(this, EventArgs.Empty);
                if (layout != null) layout.Updated -= Layout_Updated;
                CloseFloatingWindows();
                layout = value ?? new LayoutRoot();
                layout.Updated += Layout_Updated;
                Redraw();
            }
        }

        /// <summary>
        /// Nothing in this stub reads this, whereas AvalonDock uses it when docking by drag.
        /// </summary>
        public bool AllowMixedOrientation { get; set; }

        /// <summary>
        /// AvalonDock applies a theme by merging the theme's resource dictionary. This stub takes
        /// only the theme's background and foreground colours.
        /// </summary>
        public Theme Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                if (theme == null) return;
                Background = new SolidColorBrush(theme.BackgroundColor);
                TextElement.SetForeground(this, new SolidColorBrush(theme.ForegroundColor));
            }
        }

        /// <summary>The windows now showing the layout's floating windows.</summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return floatingWindows.ToArray(); }
        }

        private void Layout_Updated(object sender, EventArgs e)
        {
            Redraw();
        }

        /// <summary>Rebuilds the docked part and opens or closes windows to match the floating windows; windows open only once the manager is loaded.</summary>
        private void Redraw()
        {
            // Each update discards the docked controls and builds new ones, whereas AvalonDock
            // keeps its layout controls and updates them in place.
            Child = Build(layout.RootPanel);
            foreach (var window in floatingWindows.Where(w => !layout.FloatingWindows.Contains(w.Model)).ToList())
            {
                floatingWindows.Remove(window);
                window.CloseByManager();
            }
            if (!IsLoaded) return;
            foreach (var model in layout.FloatingWindows)
            {
                var window = floatingWindows.FirstOrDefault(w => w.Model == model);
                if (window == null)
                {
                    window = NewFloatingWindow(model);
                    floatingWindows.Add(window);
                    window.Content = Build(model.Children.FirstOrDefault());
                    window.Show();
                }
                else
                {
                    window.Content = Build(model.Children.FirstOrDefault());
                }
            }
        }

        private LayoutFloatingWindowControl NewFloatingWindow(LayoutFloatingWindow model)
        {
            var window = new LayoutFloatingWindowControl(model);
            var first = Anchorables(model).FirstOrDefault();
            if (first != null)
            {
                window.Title = first.Title;
                if (first.FloatingWidth > 0) window.Width = first.FloatingWidth;
                if (first.FloatingHeight > 0) window.Height = first.FloatingHeight;
                window.WindowStartupLocation = first.WindowStartupLocation;
                window.Left = first.FloatingLeft;
                window.Top = first.FloatingTop;
            }
            Window owner = Window.GetWindow(this);
            if (owner != null && owner.IsVisible) window.Owner = owner;
            window.Background = Background;
            return window;
        }

        private void CloseFloatingWindows()
        {
            foreach (var window in floatingWindows)
            {
                window.CloseByManager();
            }
            floatingWindows.Clear();
        }

        private static IEnumerable<LayoutAnchorable> Anchorables(object element)
        {
            if (element is LayoutAnchorable anchorable) return new[] { anchorable };
            IEnumerable<object> children = element is LayoutPanel panel ? panel.Children.Cast<object>()
                : element is LayoutAnchorablePaneGroup group ? group.Children.Cast<object>()
                : element is LayoutAnchorablePane pane ? pane.Children.Cast<object>()
                : element is LayoutFloatingWindow window ? window.Children.Cast<object>() : Enumerable.Empty<object>();
            return children.SelectMany(Anchorables);
        }

        private static UIElement Build(object element)
        {
            if (element is LayoutAnchorablePane pane) return new LayoutAnchorablePaneControl(pane);
            if (element is LayoutPanel panel) return new LayoutAnchorablePaneGroupControl(panel.Children.Select(Build).ToList(), panel.Orientation);
            if (element is LayoutAnchorablePaneGroup group) return new LayoutAnchorablePaneGroupControl(group.Children.Select(Build).ToList(), group.Orientation);
            return null;
        }
    }

    public static class Extensions
    {
        /// <summary>All visual descendants of type T, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match) yield return match;
                foreach (T descendant in child.FindVisualChildren<T>()) yield return descendant;
            }
        }

        /// <summary>All logical descendants of type T, depth first; a pane's anchorables lead on to their content.</summary>
        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            foreach (object item in LogicalTreeHelper.GetChildren(element))
            {
                var child = item as DependencyObject ?? (item as LayoutAnchorable)?.Content as DependencyObject;
                if (child == null) continue;
                if (child is T match) yield return match;
                foreach (T descendant in child.FindLogicalChildren<T>()) yield return descendant;
            }
        }
    }
}
