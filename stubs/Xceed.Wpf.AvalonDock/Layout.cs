// Stand-in for AvalonDock's layout model: a root with a panel of pane groups and panes holding
// anchorables, plus floating windows. Every change is reported to the root, which the
// DockingManager redraws from.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        private LayoutElement parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public LayoutElement Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        public LayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element.parent != null) element = element.parent;
                return element as LayoutRoot;
            }
        }

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        internal virtual void RemoveChild(LayoutElement child)
        {
        }

        internal void NotifyUpdated()
        {
            Root?.RaiseUpdated();
        }
    }

    public interface ILayoutPanelElement
    {
    }

    public interface ILayoutAnchorablePane : ILayoutPanelElement
    {
    }

    /// <summary>A layout element whose children are owned by it (their Parent is set on add and cleared on remove).</summary>
    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement where T : class
    {
        protected LayoutGroup()
        {
            Children = new ObservableCollection<T>();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<T> Children { get; private set; }

        public int ChildrenCount
        {
            get { return Children.Count; }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement child in e.OldItems)
                {
                    if (child.Parent == this) child.Parent = null;
                }
                // A pane or pane group left empty goes too; the root panel stays.
                if (Children.Count == 0 && !(this is LayoutPanel)) Parent?.RemoveChild(this);
            }
            if (e.NewItems != null)
            {
                foreach (LayoutElement child in e.NewItems)
                {
                    if (child.Parent != null && child.Parent != this) child.Parent.RemoveChild(child);
                    child.Parent = this;
                }
            }
            NotifyUpdated();
        }

        internal override void RemoveChild(LayoutElement child)
        {
            Children.Remove(child as T);
        }
    }

    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>
    {
        private Orientation orientation;

        public Orientation Orientation
        {
            get { return orientation; }
            set { SetProperty(ref orientation, value); NotifyUpdated(); }
        }
    }

    public class LayoutAnchorablePaneGroup : LayoutGroup<ILayoutAnchorablePane>, ILayoutAnchorablePane
    {
        private Orientation orientation;

        public Orientation Orientation
        {
            get { return orientation; }
            set { SetProperty(ref orientation, value); NotifyUpdated(); }
        }
    }

    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>, ILayoutAnchorablePane
    {
        private int selectedContentIndex;

        public int SelectedContentIndex
        {
            get { return selectedContentIndex; }
            set { SetProperty(ref selectedContentIndex, value); }
        }
    }

    public abstract class LayoutFloatingWindow : LayoutElement
    {
        public abstract IEnumerable<LayoutElement> Children { get; }
    }

    [ContentProperty("RootPanel")]
    public class LayoutAnchorableFloatingWindow : LayoutFloatingWindow
    {
        private LayoutAnchorablePaneGroup rootPanel;

        public LayoutAnchorablePaneGroup RootPanel
        {
            get { return rootPanel; }
            set
            {
                if (rootPanel != null) rootPanel.Parent = null;
                rootPanel = value;
                if (rootPanel != null) rootPanel.Parent = this;
                NotifyUpdated();
            }
        }

        public override IEnumerable<LayoutElement> Children
        {
            get { return rootPanel == null ? new LayoutElement[0] : new LayoutElement[] { rootPanel }; }
        }

        /// <summary>A floating window left with no panes closes.</summary>
        internal override void RemoveChild(LayoutElement child)
        {
            if (child == rootPanel) Root?.FloatingWindows.Remove(this);
        }
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel rootPanel;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel();
            FloatingWindows = new ObservableCollection<LayoutFloatingWindow>();
            FloatingWindows.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (LayoutElement w in e.OldItems) w.Parent = null;
                if (e.NewItems != null) foreach (LayoutElement w in e.NewItems) w.Parent = this;
                RaiseUpdated();
            };
        }

        /// <summary>Raised after any change of the layout's structure.</summary>
        internal event EventHandler Updated;

        public LayoutPanel RootPanel
        {
            get { return rootPanel; }
            set
            {
                if (rootPanel != null) rootPanel.Parent = null;
                rootPanel = value ?? new LayoutPanel();
                rootPanel.Parent = this;
                RaiseUpdated();
            }
        }

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; private set; }

        internal void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A pane's content with its titles; it can float in its own window, dock back or be hidden.</summary>
    [ContentProperty("Content")]
    public class LayoutAnchorable : LayoutElement
    {
        private object content;
        private string title;
        private string leftTitle;
        private string rightTitle;
        private ImageSource iconSource;
        private LayoutAnchorablePane previousContainer;

        /// <summary>A read layout's saved UserSetting comes before the content: the content Grid takes it as its DataContext.</summary>
        public object Content
        {
            get { return content; }
            set
            {
                if (!string.IsNullOrEmpty(UserSetting) && value is FrameworkElement element) element.DataContext = UserSetting;
                SetProperty(ref content, value);
            }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public string LeftTitle
        {
            get { return leftTitle; }
            set { SetProperty(ref leftTitle, value); }
        }

        public string RightTitle
        {
            get { return rightTitle; }
            set { SetProperty(ref rightTitle, value); }
        }

        public ImageSource IconSource
        {
            get { return iconSource; }
            set { SetProperty(ref iconSource, value); }
        }

        public string ContentId { get; set; }

        /// <summary>The DockComs component shown in this pane, saved with the layout to rebuild it.</summary>
        public string ComponentName { get; set; }

        /// <summary>The component's own saved state, kept with the layout.</summary>
        public string UserSetting { get; set; }

        public double FloatingLeft { get; set; }

        public double FloatingTop { get; set; }

        public double FloatingWidth { get; set; }

        public double FloatingHeight { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.Manual;

        internal bool IsFloating
        {
            get
            {
                for (LayoutElement e = Parent; e != null; e = e.Parent)
                {
                    if (e is LayoutFloatingWindow) return true;
                }
                return false;
            }
        }

        /// <summary>Moves this pane into a new floating window of the same layout.</summary>
        public void Float()
        {
            LayoutRoot root = Root;
            if (root == null || IsFloating) return;
            previousContainer = Parent as LayoutAnchorablePane;
            var pane = new LayoutAnchorablePane();
            var group = new LayoutAnchorablePaneGroup();
            group.Children.Add(pane);
            var window = new LayoutAnchorableFloatingWindow { RootPanel = group };
            pane.Children.Add(this);
            root.FloatingWindows.Add(window);
        }

        /// <summary>Moves a floating pane back into the main layout: its former pane if that is still there, else the first pane, else a new one.</summary>
        public void Dock()
        {
            LayoutRoot root = Root;
            if (root == null || !IsFloating) return;
            LayoutAnchorablePane target = previousContainer != null && previousContainer.Root == root ? previousContainer : FirstPane(root.RootPanel);
            if (target == null)
            {
                target = new LayoutAnchorablePane();
                root.RootPanel.Children.Add(target);
            }
            // The pane is appended at the end of its target. AvalonDock instead puts docked
            // content back at the index it held in its previous container.
            target.Children.Add(this);
        }

        /// <summary>Takes this pane out of the layout.</summary>
        public void Hide(bool cancelable = true)
        {
            // Here cancelable is ignored, no Hiding event is raised and the pane simply leaves the
            // layout, so nothing can show it again. AvalonDock raises Hiding, which can cancel the
            // call, and keeps the anchorable in the root's Hidden list so that Show can restore
            // it.
            Parent?.RemoveChild(this);
        }

        private static LayoutAnchorablePane FirstPane(object element)
        {
            if (element is LayoutAnchorablePane pane) return pane;
            IEnumerable<object> children = element is LayoutPanel panel ? panel.Children.Cast<object>()
                : element is LayoutAnchorablePaneGroup group ? group.Children.Cast<object>() : Enumerable.Empty<object>();
            return children.Select(FirstPane).FirstOrDefault(p => p != null);
        }
    }
}
