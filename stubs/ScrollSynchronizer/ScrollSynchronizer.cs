// Stand-in for SoftwareArchitects' ScrollSynchronizer: scroll viewers given the same ScrollGroup
// keep their vertical and horizontal offsets in step; a viewer joining a group takes its offsets.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SoftwareArchitects.Windows.Controls
{
    public static class ScrollSynchronizer
    {
        public static readonly DependencyProperty ScrollGroupProperty = DependencyProperty.RegisterAttached(
            "ScrollGroup", typeof(string), typeof(ScrollSynchronizer), new PropertyMetadata(null, OnScrollGroupChanged));

        private static readonly Dictionary<string, List<WeakReference<ScrollViewer>>> groups = new Dictionary<string, List<WeakReference<ScrollViewer>>>();
        private static readonly Dictionary<string, Point> groupOffsets = new Dictionary<string, Point>();

        public static void SetScrollGroup(DependencyObject element, string group)
        {
            element.SetValue(ScrollGroupProperty, group);
        }

        public static string GetScrollGroup(DependencyObject element)
        {
            return (string)element.GetValue(ScrollGroupProperty);
        }

        private static void OnScrollGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as ScrollViewer;
            if (viewer == null) return;
            string oldGroup = e.OldValue as string;
            if (!string.IsNullOrEmpty(oldGroup) && groups.TryGetValue(oldGroup, out var oldMembers))
            {
                oldMembers.RemoveAll(w => !w.TryGetTarget(out var v) || v == viewer);
                if (oldMembers.Count == 0)
                {
                    // An emptied group's recorded offsets are dropped here, unlike the published
                    // ScrollSynchronizer, which keeps them for viewers that join later.
                    groups.Remove(oldGroup);
                    groupOffsets.Remove(oldGroup);
                }
                viewer.ScrollChanged -= Viewer_ScrollChanged;
            }

            string newGroup = e.NewValue as string;
            if (string.IsNullOrEmpty(newGroup)) return;
            if (!groups.TryGetValue(newGroup, out var members))
            {
                members = new List<WeakReference<ScrollViewer>>();
                groups.Add(newGroup, members);
            }
            members.Add(new WeakReference<ScrollViewer>(viewer));
            // Offsets are recorded only when a member scrolls, so the first viewer of a group
            // records none on joining, whereas the published ScrollSynchronizer stores that
            // viewer's offsets at once.
            if (groupOffsets.TryGetValue(newGroup, out Point offset))
            {
                viewer.ScrollToVerticalOffset(offset.Y);
                viewer.ScrollToHorizontalOffset(offset.X);
            }
            viewer.ScrollChanged += Viewer_ScrollChanged;
        }

        /// <summary>The group's last offsets are recorded first, so the changes this causes in the other viewers are recognised and not passed on again.</summary>
        private static void Viewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange == 0 && e.HorizontalChange == 0) return;
            var source = (ScrollViewer)sender;
            string group = GetScrollGroup(source);
            if (string.IsNullOrEmpty(group) || !groups.TryGetValue(group, out var members)) return;
            var offset = new Point(e.HorizontalOffset, e.VerticalOffset);
            if (groupOffsets.TryGetValue(group, out Point last) && last == offset) return;
            groupOffsets[group] = offset;
            members.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var member in members.ToArray())
            {
                if (member.TryGetTarget(out var viewer) && viewer != source)
                {
                    if (viewer.VerticalOffset != offset.Y) viewer.ScrollToVerticalOffset(offset.Y);
                    if (viewer.HorizontalOffset != offset.X) viewer.ScrollToHorizontalOffset(offset.X);
                }
            }
        }
    }
}
