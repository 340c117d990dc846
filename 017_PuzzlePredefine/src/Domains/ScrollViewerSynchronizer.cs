/*
 * Keeps WPF ScrollViewers scrolling together. Setting the attached VerticalGroup or
 * HorizontalGroup string registers a viewer under that name in a per-axis map and hooks its
 * ScrollChanged and Unloaded events. When a registered viewer scrolls on an axis, the other
 * viewers in its group on that axis move to the same offset, but only where both share the same
 * nearest ancestor marked with IsScrollBarSync. One ReaderWriterLockSlim guards the maps:
 * scrolling takes the read lock, while registering and removing take the write lock. Viewers leave
 * their groups when unloaded outside any window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// ScrollViewerSynchronizer
    /// </summary>
    public static class ScrollViewerSynchronizer
    {
        /// <summary>
        /// Shared by both axis maps and parentMap. Add and Remove hold it for writing, and
        /// ScrollBar_ScrollChanged holds it for reading.
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Caches each viewer's nearest IsScrollBarSync ancestor. Only found ancestors are stored,
        /// so a viewer without one is searched again on each scroll. Remove clears the entry, so a
        /// re-grouped viewer looks its ancestor up afresh.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, object> parentMap = new Dictionary<FrameworkElement, object>();

        /// <summary>
        /// Maps each group name to its member viewers, with one map per axis. Add creates a
        /// separate HashSet in each map, so no set appears in both, and SyncOffset relies on this
        /// to tell the axes apart.
        /// </summary>
        private static readonly Dictionary<string, HashSet<ScrollViewer>> syncVerticalMap = new Dictionary<string, HashSet<ScrollViewer>>();
        private static readonly Dictionary<string, HashSet<ScrollViewer>> syncHorizontaMap = new Dictionary<string, HashSet<ScrollViewer>>();

        public static readonly DependencyProperty VerticalGroupProperty = DependencyProperty.RegisterAttached(
            "VerticalGroup", typeof(string), typeof(ScrollViewerSynchronizer),
            new FrameworkPropertyMetadata(string.Empty, OnGroupValueChanged));

        public static readonly DependencyProperty HorizontalGroupProperty = DependencyProperty.RegisterAttached(
            "HorizontalGroup", typeof(string), typeof(ScrollViewerSynchronizer),
            new FrameworkPropertyMetadata(string.Empty, OnGroupValueChanged));

        /// <summary>
        /// Marks an ancestor element as a sync scope. Grouped viewers follow each other only when
        /// their nearest ancestor with this set to true is the same element, so one group name can
        /// be reused in separate scopes without interference.
        /// </summary>
        public static readonly DependencyProperty IsScrollBarSyncProperty = DependencyProperty.RegisterAttached(
            "IsScrollBarSync", typeof(bool), typeof(ScrollViewerSynchronizer),
            new FrameworkPropertyMetadata(false));

        private static void OnGroupValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer)
            {
                Dictionary<string, HashSet<ScrollViewer>> syncMap = e.Property == VerticalGroupProperty ? syncVerticalMap : syncHorizontaMap;
                // Leaving the old group before joining the new one moves the viewer when the name
                // changes. For example, changing "A" to "B" drops it from A's set and adds it to
                // B's. The default empty string is not null, so the first change also calls Remove
                // with an empty name, which finds nothing.
                if (e.OldValue != null)
                {
                    Remove(e.OldValue.ToString(), scrollViewer, syncMap);
                }

                if (e.NewValue != null)
                {
                    Add(e.NewValue.ToString(), scrollViewer, syncMap);
                }
            }
        }

        public static void SetVerticalGroupProperty(DependencyObject element, string group)
        {
            element.SetValue(VerticalGroupProperty, group);
        }

        public static string GetVerticalGroupProperty(DependencyObject element)
        {
            return element.GetValue(VerticalGroupProperty) as string;
        }

        public static void SetHorizontalGroupProperty(DependencyObject element, string group)
        {
            element.SetValue(HorizontalGroupProperty, group);
        }

        public static string GetHorizontalGroupProperty(DependencyObject element)
        {
            return element.GetValue(HorizontalGroupProperty) as string;
        }

        public static void SetIsScrollBarSyncProperty(DependencyObject element, bool isScrollBarSync)
        {
            element.SetValue(IsScrollBarSyncProperty, isScrollBarSync);
        }

        public static bool GetIsScrollBarSyncProperty(DependencyObject element)
        {
            return (bool)element.GetValue(IsScrollBarSyncProperty);
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the first FrameworkElement
        /// whose IsScrollBarSync is true. A cached entry for the element at hand short-circuits the
        /// walk. It returns null when the root is reached or a parent is not a FrameworkElement.
        /// </summary>
        private static object GetIsScrollBarSyncParent(FrameworkElement frameworkElement)
        {
            if (parentMap.ContainsKey(frameworkElement))
            {
                return parentMap[frameworkElement];
            }

            if (VisualTreeHelper.GetParent(frameworkElement) is FrameworkElement parent)
            {
                if (GetIsScrollBarSyncProperty(parent))
                {
                    return parent;
                }
                else
                {
                    return GetIsScrollBarSyncParent(parent);
                }
            }

            return null;
        }

        private static void ScrollBar_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                {
                    object groupObject = scrollViewer.GetValue(VerticalGroupProperty);
                    string group = groupObject == null ? string.Empty : groupObject.ToString();
                    // Skips empty group names and events whose vertical offset did not move, such
                    // as changes only to extent, viewport or the horizontal axis. This way a
                    // vertical group reacts only to vertical scrolling.
                    if (!string.IsNullOrEmpty(group) && e.VerticalChange != 0)
                    {
                        try
                        {
                            readerWriterLockSlim.EnterReadLock();
                            if (syncVerticalMap.ContainsKey(group))
                            {
                                SyncOffset(e, scrollViewer, syncVerticalMap[group]);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            throw;
                        }
                        finally
                        {
                            // The finally checks IsReadLockHeld so that an exception thrown before
                            // the lock was entered does not lead to ExitReadLock on a lock that is
                            // not held. Exceptions are traced and rethrown.
                            if (readerWriterLockSlim.IsReadLockHeld)
                            {
                                readerWriterLockSlim.ExitReadLock();
                            }
                        }
                    }
                }

                {
                    object groupObject = scrollViewer.GetValue(HorizontalGroupProperty);
                    string group = groupObject == null ? string.Empty : groupObject.ToString();
                    if (!string.IsNullOrEmpty(group) && e.HorizontalChange != 0)
                    {
                        try
                        {
                            readerWriterLockSlim.EnterReadLock();
                            if (syncHorizontaMap.ContainsKey(group))
                            {
                                SyncOffset(e, scrollViewer, syncHorizontaMap[group]);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            throw;
                        }
                        finally
                        {
                            if (readerWriterLockSlim.IsReadLockHeld)
                            {
                                readerWriterLockSlim.ExitReadLock();
                            }
                        }
                    }
                }
            }
        }

        private static void SyncOffset(ScrollChangedEventArgs e, ScrollViewer scrollViewer, HashSet<ScrollViewer> set)
        {
            if (set != null)
            {
                foreach (ScrollViewer sv in set)
                {
                    if (sv != scrollViewer)
                    {
                        #region 根据结构父容器来决定是否同步

                        // Both parents are resolved lazily and cached on the first sync. If either
                        // viewer has no IsScrollBarSync ancestor, that member is skipped; for
                        // example, a grouped viewer placed outside any marked container never
                        // follows the others.
                        if (!parentMap.ContainsKey(sv))
                        {
                            object parent = GetIsScrollBarSyncParent(sv);
                            if (parent != null)
                            {
                                parentMap.Add(sv, parent);
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if (!parentMap.ContainsKey(scrollViewer))
                        {
                            object parent = GetIsScrollBarSyncParent(scrollViewer);
                            if (parent != null)
                            {
                                parentMap.Add(scrollViewer, parent);
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if (parentMap[sv] != parentMap[scrollViewer])
                        {
                            continue;
                        }

                        #endregion 根据结构父容器来决定是否同步

                        // The offset applied follows the map the set belongs to.
                        if (syncHorizontaMap.ContainsValue(set))
                        {
                            // Only one axis is copied, taken from the event's absolute offset
                            // rather than its change. Followers therefore end at the same position
                            // even if they started elsewhere.
                            sv.ScrollToHorizontalOffset(e.HorizontalOffset);
                        }
                        else
                        {
                            sv.ScrollToVerticalOffset(e.VerticalOffset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the group set on first use and subscribes events only when the viewer is newly
        /// added to this axis's set, so setting the same group twice does not double the handlers.
        /// </summary>
        private static void Add(string group, ScrollViewer scrollViewer, Dictionary<string, HashSet<ScrollViewer>> syncMap)
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                if (!syncMap.ContainsKey(group))
                {
                    syncMap.Add(group, new HashSet<ScrollViewer>());
                }

                if (!syncMap[group].Contains(scrollViewer))
                {
                    syncMap[group].Add(scrollViewer);
                    scrollViewer.Unloaded += ScrollViewer_Unloaded;
                    scrollViewer.ScrollChanged += ScrollBar_ScrollChanged;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Drops the cached ancestor, removes the viewer from the named group, unhooks its events
        /// and deletes the group once its set is empty, so later lookups for that name find
        /// nothing. If the viewer is not in the group, only the cache entry changes.
        /// </summary>
        private static void Remove(string group, ScrollViewer scrollViewer, Dictionary<string, HashSet<ScrollViewer>> syncMap)
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                if (parentMap.ContainsKey(scrollViewer))
                {
                    parentMap.Remove(scrollViewer);
                }

                if (syncMap.ContainsKey(group) && syncMap[group].Contains(scrollViewer))
                {
                    syncMap[group].Remove(scrollViewer);
                    scrollViewer.Unloaded -= ScrollViewer_Unloaded;
                    scrollViewer.ScrollChanged -= ScrollBar_ScrollChanged;
                    if (syncMap[group].Count == 0)
                    {
                        syncMap.Remove(group);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Unregisters only when the viewer no longer belongs to any Window; an Unloaded raised
        /// while it is still in a window keeps its membership and handlers. Both axes are cleared
        /// using the viewer's current property values.
        /// </summary>
        private static void ScrollViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer &&
                Window.GetWindow(scrollViewer) == null)
            {
                object verticalGroupObject = scrollViewer.GetValue(VerticalGroupProperty);
                if (verticalGroupObject != null)
                {
                    Remove(verticalGroupObject.ToString(), scrollViewer, syncVerticalMap);
                }

                object horizontalGroupObject = scrollViewer.GetValue(HorizontalGroupProperty);
                if (horizontalGroupObject != null)
                {
                    Remove(horizontalGroupObject.ToString(), scrollViewer, syncHorizontaMap);
                }
            }
        }
    }
}
