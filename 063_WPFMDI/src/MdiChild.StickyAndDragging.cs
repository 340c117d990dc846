/*
 * Finds the windows stuck to an MDI child's edges and keeps group buttons in step with those
 * neighbours. It also splits groups and moves the window while its drag thumb is dragged. Drag
 * steps take one of three paths. A maximized detached window is first pulled out under the mouse.
 * A detached window moves its host Window, snapping to screen working-area edges and to
 * coordinates saved under other live process ids in a shared position file. A child inside the
 * container moves its canvas Position, alone or with its group, snapping to other children's
 * edges. The alignment lists act as a per-drag cache: they are rebuilt when a different host
 * window starts moving and cleared in DragCompleted.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPF.MDI
{
    /// <summary>
    /// A single mdi child window.
    /// It provides moving, rearranging and resizing.
    /// </summary>
    public partial class MdiChild : System.Windows.Controls.Control, IMdiWindow
    {
        #region Sticky..

        /// <summary>
        /// Get sticking windows
        /// </summary>
        public void GetAllStickyChildrenHelper(List<MdiChild> result, List<MdiChild> passedChildren)
        {
            // Depth-first walk over windows stuck to any edge: passedChildren is the visited set
            // and result collects every window reached except the starting one, which is marked
            // visited before any neighbour is looked at. A neighbour is added only while
            // unvisited, and the recursive call marks it at once, so a window reachable by two
            // paths or listed on two sides lands in result once. Any exception stops the walk
            // silently, leaving result with what was gathered so far.
            try
            {

                // Stops cycles: A stuck to B and B stuck back to A would otherwise recurse without
                // end.
                if (passedChildren.Any(i => i == this)) return;
                
                passedChildren.Add(this);

                List<MdiChild> leftStickyChildren = this.GetLeftStickyChildren();
                foreach (var child in leftStickyChildren)
                {
                    if (!passedChildren.Any(i => i == child))
                    {
                        result.Add(child);
                        child.GetAllStickyChildrenHelper(result, passedChildren);
                    }
                }

                List<MdiChild> topStickyChildren = this.GetTopStickyChildren();
                foreach (var child in topStickyChildren)
                {
                    if (!passedChildren.Any(i => i == child))
                    {
                        result.Add(child);
                        child.GetAllStickyChildrenHelper(result, passedChildren);
                    }
                }


                List<MdiChild> rightStickyChildren = this.GetRightStickyChildren();
                foreach (var child in rightStickyChildren)
                {
                    if (!passedChildren.Any(i => i == child))
                    {
                        result.Add(child);
                        child.GetAllStickyChildrenHelper(result, passedChildren);
                    }
                }

                List<MdiChild> bottomStickyChildren = this.GetBottomStickyChildren();
                foreach (var child in bottomStickyChildren)
                {
                    if (!passedChildren.Any(i => i == child))
                    {
                        result.Add(child);
                        child.GetAllStickyChildrenHelper(result, passedChildren);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Transitive set of windows joined to this one through chains of stuck edges; for A stuck
        /// to B and B stuck to C, calling on A returns B and C but not A.
        /// </summary>
        public List<MdiChild> GetAllStickyChildren()
        {
            var result = new List<MdiChild>();
            GetAllStickyChildrenHelper(result, new List<MdiChild>());

            return result;
        }

        /// <summary>
        /// Only the direct neighbours, in left, top, right, bottom order; nothing removes a window
        /// that two of the side queries both return.
        /// </summary>
        public List<MdiChild> GetAllAroundStickyChildren()
        {
            var result = new List<MdiChild>();

            result.AddRange(GetLeftStickyChildren());
            result.AddRange(GetTopStickyChildren());
            result.AddRange(GetRightStickyChildren());
            result.AddRange(GetBottomStickyChildren());

            return result;
        }

        #endregion Sticky..

        /// <summary>
        /// Refreshes the group button of every child in the container, not just this one; nothing
        /// happens when this window's own groupButton is null.
        /// </summary>
        public void UpdateAllGroupButton()
        {
            try
            {
                if (this.groupButton == null)
                    return;
                
                // The foreach casts each container child to MdiChild, so any other element type
                // throws and ends the loop through the catch.
                foreach (MdiChild child in this.Container.Children)
                {
                    child.UpdateGroupButtonVisibility();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows this window's group button only if at least one direct neighbour shares its group
        /// id, detached state and window state; such neighbours get their buttons made visible too.
        /// Neighbours are never collapsed here, only in their own call, which is why
        /// UpdateAllGroupButton runs this for every child.
        /// </summary>
        private void UpdateGroupButtonVisibility()
        {
            try
            {
                var stickyWins = GetAllAroundStickyChildren();
                // Starts collapsed so a window with no matching neighbour, or no neighbour at all,
                // hides its button.
                Visibility visibility = Visibility.Collapsed;
                foreach (var win in stickyWins)
                {
                    if (this.MdiChildGroupId == win.MdiChildGroupId && win.IsDetach == this.IsDetach &&
                        win.WindowState == this.WindowState)
                    {
                        win.groupButton.Visibility = Visibility.Visible;
                        visibility = Visibility.Visible;
                    }
                    
                }
                if (this.groupButton != null)
                {
                    this.groupButton.Visibility = visibility;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Splits this window's group into pieces. Each other member not yet handled asks for its
        /// own view through GetGroupOtherChildren(true). A member that ends up alone is ungrouped.
        /// A member whose view size differs from the other-member count minus one gets a fresh id,
        /// shared with its piece. With three other members, a view of two is left unchanged, while
        /// a view of one gets a new id and number.
        /// </summary>
        private void TrySplitGroup()
        {
            try
            {
                var groupChildren = GetGroupOtherChildren(false);
                List<MdiChild> processed = new List<MdiChild>();
                // Fewer than two other members skips the split entirely.
                if (groupChildren.Count >= 2)
                {
                    // Button numbers for new pieces start at this window's GroupColorIndex and
                    // rise by one per relabelled piece, e.g. 4, then 5.
                    int count = this.GroupColorIndex;
                    foreach (MdiChild child in groupChildren)
                    {
                        if (!processed.Contains(child))
                        {
                            var group = child.GetGroupOtherChildren(true);
                            // Marking the member and its whole piece as processed keeps a piece
                            // from being relabelled once per member.
                            processed.Add(child);
                            processed.AddRange(group);

                            // Alone: clear the id, uncheck the button, and bring a maximized
                            // window back to Normal, setting LockWindowSizeOnce ahead of that
                            // state change.
                            if (group.Count() == 0)
                            {
                                child.MdiChildGroupId = "";
                                child.groupButton.IsChecked = false;
                                if (child.WindowState == WindowState.Maximized)
                                {
                                    child.LockWindowSizeOnce = true;
                                    child.WindowState = WindowState.Normal;
                                }
                            }
                            else if (group.Count() != groupChildren.Count - 1)
                            {
                                // The member's own guid becomes the new group id, and every window
                                // in its piece copies it along with the number.
                                child.MdiChildGroupId = child.guid.ToString();
                                child.groupButton.Content = count;
                                foreach (MdiChild groupChild in group)
                                {
                                    groupChild.MdiChildGroupId = child.MdiChildGroupId;
                                    groupChild.groupButton.Content = count;
                                }
                                count++;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the alignment value nearest to number among horizontal lines (y values). These
        /// are the vertical working-area values plus the first two numbers of each entry saved
        /// under other live process ids. With needReadFile false it only searches the cached
        /// list_alignmentHeightList. With true it clears and rebuilds that cache first, so the file
        /// is read once per dragged window rather than on every step. Returns -1 without searching
        /// when ori_mdiContainer is null.
        /// </summary>
        private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
        {
            SortedSet<double> result = new SortedSet<double>();
            Window detachWin;

            if (needReadFile) list_alignmentHeightList.Clear();
            else
            {
                foreach (double data in list_alignmentHeightList) result.Add(data);
                return FindCloset(result, number);
            }

            if (ori_mdiContainer == null) return -1;
            detachWin = Window.GetWindow(this);

            // GetAllWorkingArea fills list_workingArea_v, which supplies the screen lines; each
            // value also goes into the cache once.
            GetAllWorkingArea();
            foreach (double data in list_workingArea_v) {
                result.Add(data);
                if (!list_alignmentHeightList.Contains(data)) list_alignmentHeightList.Add(data);
            }
            try
            {
                if (needReadFile)
                {
                    string win_key = pid;
                    // Without the file, only the working-area lines take part.
                    if (File.Exists(win_position_file))
                    {
                        string[] sections = TCoreAPI.Util.ReadSections(win_position_file);

                        if (sections != null)
                        {
                            foreach (string data in sections)
                            {
                                // Sections are keyed by process id: this process's own section is
                                // skipped, and so is one whose process is no longer running.
                                if (data != win_key)
                                {
                                    bool isValid = true;
                                    // int.Parse throws for a section name that is not a number,
                                    // and GetProcessById throws when no process has that id;
                                    // either marks the section invalid, so entries of exited
                                    // processes are ignored.
                                    try { System.Diagnostics.Process.GetProcessById(int.Parse(data)); }
                                    catch (Exception) { isValid = false; }
                                    if (isValid)
                                    {
                                        string[] keyValues = TCoreAPI.Util.ReadKeyValuePairs(data, win_position_file);
                                        if (keyValues != null)
                                        {
                                            foreach (string kv in keyValues)
                                            {
                                                // Each entry is read as key=v0,v1,v2,v3; this method
                                                // takes v0 and v1. An entry with fewer values
                                                // throws, and the outer catch ends the read, keeping
                                                // what was gathered.
                                                string[] values = ((kv.Split('='))[1]).Split(',');
                                                string value0 = values[0];
                                                string value1 = values[1];

                                                double tmp;
                                                // A value that does not parse as double is skipped
                                                // without dropping the rest of the entry.
                                                if (double.TryParse(value0, out tmp))
                                                {
                                                    result.Add(tmp);
                                                    if (!list_alignmentHeightList.Contains(tmp)) list_alignmentHeightList.Add(tmp);
                                                }

                                                if (double.TryParse(value1, out tmp))
                                                {
                                                    result.Add(tmp);
                                                    if (!list_alignmentHeightList.Contains(tmp)) list_alignmentHeightList.Add(tmp);
                                                }
                                                    
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double data in list_alignmentHeightList) result.Add(data);
                }
            }
            catch (Exception) { }

            // result is a SortedSet, so duplicates collapse and FindCloset gets the lines in
            // ascending order.
            return FindCloset(result, number);
        }

        /// <summary>
        /// Counterpart of GetDetachWindowHorizontalCloset for vertical lines (x values): uses
        /// list_workingArea_h, caches in list_alignmentWidthList, and follows the same read-once
        /// and -1 rules.
        /// </summary>
        private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
        {
            SortedSet<double> result = new SortedSet<double>();
            Window detachWin;

            if (needReadFile) list_alignmentWidthList.Clear();
            else
            {
                foreach (double data in list_alignmentWidthList) result.Add(data);
                return FindCloset(result, number);
            }

            if (ori_mdiContainer == null) return -1;
            detachWin = Window.GetWindow(this);


            GetAllWorkingArea();
            foreach (double data in list_workingArea_h) {
                result.Add(data);
                if (!list_alignmentWidthList.Contains(data)) list_alignmentWidthList.Add(data);
            }
            try
            {
                if (needReadFile)
                {
                    string win_key = pid;
                    if (File.Exists(win_position_file))
                    {
                        string[] sections = TCoreAPI.Util.ReadSections(win_position_file);

                        if (sections != null)
                        {
                            foreach (string data in sections)
                            {
                                if (data != win_key)
                                {
                                    bool isValid = true;
                                    try { System.Diagnostics.Process.GetProcessById(int.Parse(data)); }
                                    catch (Exception) { isValid = false; }
                                    if (isValid)
                                    {
                                        string[] keyValues = TCoreAPI.Util.ReadKeyValuePairs(data, win_position_file);
                                        if (keyValues != null)
                                        {
                                            foreach (string kv in keyValues)
                                            {
                                                string[] values = ((kv.Split('='))[1]).Split(',');
                                                // Takes v2 and v3 of each key=v0,v1,v2,v3 entry; a
                                                // short entry throws and ends the read through the
                                                // outer catch.
                                                string value2 = values[2];
                                                string value3 = values[3];

                                                double tmp;
                                                if (double.TryParse(value2, out tmp))
                                                {
                                                    result.Add(tmp);
                                                    if (!list_alignmentWidthList.Contains(tmp)) list_alignmentWidthList.Add(tmp);
                                                }
                                                if (double.TryParse(value3, out tmp))
                                                {
                                                    result.Add(tmp);
                                                    if (!list_alignmentWidthList.Contains(tmp)) list_alignmentWidthList.Add(tmp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double data in list_alignmentWidthList) result.Add(data);
                }
            }
            catch (Exception) { }

            return FindCloset(result, number);
        }

        #region Event handling..
        /// <summary>
        /// Marks the drag as running; DragCompleted clears the flag again.
        /// </summary>
        private void dragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                IsDragMoveing = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void dragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // A NaN offset is the marker DragDelta reads as "offset not yet captured", so the
                // next pull out of a maximized window starts fresh.
                jump_out_maximized_mode = false;
                jump_out_maximized_offset = new System.Windows.Point(double.NaN, double.NaN);

                if (IsDetach && detach_win != null)
                {
                    var win_pos = detach_win.GetGroupOtherWindow(false);
                    // Returns the group host windows' borders to the unfocused brush they were
                    // switched from while dragging.
                    foreach (var win in win_pos) win.SetBorderBrush(brush_no_focus);
                }

                foreach (var child in GetGroupOtherChildren(false))
                {
                    child.IsDragMoveing = false;
                    if (!bSingleWidgetApp) child.BorderBrush = brush_no_focus;
                    // Restores full opacity on group members and this window, which DragDelta dims
                    // to 0.7 while moving inside the container.
                    child.Opacity = 1.0;
                }
                if (!bSingleWidgetApp) BorderBrush = brush_focus;
                IsDragMoveing = false;
                this.Opacity = 1.0;

                this.Container.InvalidateSize();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            try
            {
                // Clearing the alignment lists and prev_drag_win forces the next drag to reread
                // the working areas and the position file.
                list_alignmentHeightList.Clear();
                list_alignmentWidthList.Clear();
                prev_drag_win = "";
            } 
            catch (Exception) { }
        }

        private void dragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try {
                // After a window was pulled out of maximized, the first delta is stored as an
                // offset and swallowed, and each later delta has that offset subtracted. With an
                // offset of (12, 8), a delta of (15, 10) is handled as (3, 2).
                if (jump_out_maximized_mode) {
                    if (double.IsNaN(jump_out_maximized_offset.X) || double.IsNaN(jump_out_maximized_offset.Y))
                    {
                        jump_out_maximized_offset = new System.Windows.Point(e.HorizontalChange, e.VerticalChange);
                        return;
                    }
                    else
                    {
                        e = new DragDeltaEventArgs(e.HorizontalChange - jump_out_maximized_offset.X, e.VerticalChange - jump_out_maximized_offset.Y);
                    }
                }

                // Pulling a maximized detached window: moves of 5 pixels or less on both axes are
                // ignored, and the method returns here either way.
                if (IsDetach && detach_win?.WindowState == WindowState.Maximized )
                {
                    if (Math.Abs(e.VerticalChange) > 5 || Math.Abs(e.HorizontalChange) > 5)
                    {
                        System.Drawing.Point mouse_pos = System.Windows.Forms.Control.MousePosition;
                        var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(detach_win).Handle);
                        var rect = screen.WorkingArea;
                        PresentationSource source = PresentationSource.FromVisual(detach_win);
                        // TransformFromDevice.M11 turns device pixels into device-independent
                        // units (0.8 at 125% scaling); a screen that is not primary uses a factor
                        // of 1.
                        double dpi = ((source != null) && (source.CompositionTarget != null)) ? source.CompositionTarget.TransformFromDevice.M11 : 1;
                        if (!screen.Primary) dpi = 1;
                        int cv_width = (int)Math.Floor(rect.Width * dpi);
                        double mouse_x = mouse_pos.X * dpi;
                        double mouse_y = mouse_pos.Y * dpi;
                        double rect_x = rect.X * dpi;
                        double target_left = 0.0;
                        // The mouse ends up two thirds across the pre-maximize width on the right
                        // half of the working area and one third across on the left half, clamped
                        // inside. With rect_x 0, cv_width 1920, factor 1 and width 600, the
                        // midpoint is 960 (integer division). Mouse at 1500 gives 1100. Mouse at
                        // 1800 gives 1400, whose right edge of 2000 overflows, so 1320.
                        if (mouse_x > (rect_x + cv_width / 2)) {
                            target_left = mouse_x - detach_win.BeforeFitScreenWidth / 1.5;
                            if (target_left + detach_win.BeforeFitScreenWidth > rect_x + cv_width)
                                target_left = rect_x + cv_width - detach_win.BeforeFitScreenWidth;
                        } else {
                            target_left = mouse_x - detach_win.BeforeFitScreenWidth / 3;
                            if (target_left < rect_x)
                                target_left = rect_x;
                        }

                        // The group keeps its layout: each partner returns to its stored normal
                        // size and moves by the same shift this window makes from its stored
                        // normal position.
                        if (detach_win.IsGroupDetachWindow)
                        {
                            var rDiff = target_left - detach_win.WindowNormalLeft;
                            var tDiff = mouse_y - detach_win.WindowNormalTop;

                            var group_wins = detach_win.GetGroupOtherWindow(false);
                            foreach (var win in group_wins) {
                                win.Height = win.WindowNormalHeight;
                                win.Width = win.WindowNormalWidth;
                                win.Left = win.WindowNormalLeft + rDiff;
                                win.Top = win.WindowNormalTop + tDiff;
                                win.WindowState = WindowState.Normal;
                            }
                        }
                        detach_win.Height = detach_win.WindowNormalHeight;
                        detach_win.Width = detach_win.WindowNormalWidth;
                        detach_win.Left = target_left;
                        // The top edge goes to the mouse y, and the flag makes later deltas
                        // subtract the first post-restore offset.
                        detach_win.Top = mouse_y;
                        detach_win.WindowState = WindowState.Normal;
                        jump_out_maximized_mode = true;
                    }
                    return;
                }
                
                // Maximized here is the child's own state; only a detached child is moved in this
                // branch.
                if (WindowState == WindowState.Maximized)
                {
                    if (IsDetach)
                    {
                        List<DetachWindow> group_windows = new List<DetachWindow>();
                        if (detach_win != null)
                        {
                            group_windows = detach_win.GetGroupOtherWindow(false);
                            foreach (DetachWindow win in group_windows)
                            {
                                // Group host windows take the group button's colour as their
                                // border while dragging; this child does too when it has partners.
                                win.SetBorderBrush(this.groupButton.Background);
                            }
                            if (group_windows.Count > 0)
                            {
                                if (!bSingleWidgetApp)
                                    BorderBrush = groupButton.Background;
                            }
                        }
                        // While fit to screen height, vertical moves of 30 or less are dropped,
                        // including every upward move, so the window slides sideways only. A
                        // larger downward pull ends the fit and restores the height from before
                        // the fit.
                        if (this.IsFitScreenHeight)
                        {
                            if (e.VerticalChange <= 30)
                            {
                                e = new DragDeltaEventArgs(e.HorizontalChange, 0);
                            }
                            else
                            {
                                this.IsFitScreenHeight = false;
                                detach_win.Height = detach_win.BeforeFitScreenHeight;
                                if (detach_win?.IsGroupDetachWindow == true)
                                {
                                    var detachedWindow = Window.GetWindow(this);
                                    // No other group window is left: the group button is unchecked
                                    // and this step ends without moving.
                                    if (group_windows.Count == 0)
                                    {
                                        detach_win.groupButton.IsChecked = false;
                                        return;
                                    }
                                    foreach (var window in group_windows)
                                    {
                                        // Partners take this window's current height and leave
                                        // fit-height mode as well.
                                        window.Height = detach_win.ActualHeight;
                                        if (window.MdiChild != null) window.MdiChild.IsFitScreenHeight = false;
                                    }
                                }
                            }
                        }

                        // A grouped host moves together with all its partners by the same raw
                        // delta, without snapping.
                        if (detach_win?.IsGroupDetachWindow == true)
                        {
                            if (group_windows.Count == 0)
                            {
                                detach_win.groupButton.IsChecked = false;
                                return;
                            }
                            var detachedWindow = Window.GetWindow(this);
                            double e_h_change = e.HorizontalChange;
                            double e_v_change = e.VerticalChange;
                            
                            foreach (var window in group_windows)
                            {
                                double tmp_L = window.Left + e_h_change;
                                double tmp_T = window.Top + e_v_change;

                                window.Top = tmp_T;
                                window.Left = tmp_L;
                            }
                            detachedWindow.Top = detachedWindow.Top + e_v_change;
                            detachedWindow.Left = detachedWindow.Left + e_h_change;
                        }
                        else
                        {
                            var detachedWindow = Window.GetWindow(this);
                            double tmp_L = detachedWindow.Left + e.HorizontalChange;
                            double tmp_T = detachedWindow.Top + e.VerticalChange;
                            bool needReRead = false;
                            try
                            {
                                // Cached alignment lines belong to one host window, identified by
                                // its hash code. A different window being dragged clears them and
                                // triggers one reread of the working areas and the position file.
                                int id = detachedWindow.GetHashCode();
                                if (id.ToString() != prev_drag_win)
                                {
                                    list_alignmentHeightList.Clear();
                                    list_alignmentWidthList.Clear();
                                    id = detachedWindow.GetHashCode();
                                    prev_drag_win = id.ToString();
                                    needReRead = true;
                                }
                            }
                            catch (Exception) { }

                            // Nearest alignment line for each of the four edges; the bottom and
                            // right edges use this child's Height and Width.
                            double top_h = GetDetachWindowHorizontalCloset(tmp_T, needReRead);
                            double bottom_h = GetDetachWindowHorizontalCloset(tmp_T + this.Height, needReRead);
                            double left_v = GetDetachWindowVerticalCloset(tmp_L, needReRead);
                            double right_v = GetDetachWindowVerticalCloset(tmp_L + this.Width, needReRead);

                            // A lookup equal to double.MaxValue turns snapping off for this step.
                            if (top_h != double.MaxValue && bottom_h != double.MaxValue && left_v != double.MaxValue && right_v != double.MaxValue)
                            {
                                double top_d = Math.Abs(tmp_T - top_h);
                                double bottom_d = Math.Abs(tmp_T + this.Height - bottom_h);
                                double left_d = Math.Abs(tmp_L - left_v);
                                double right_d = Math.Abs(tmp_L + this.Width - right_v);

                                if (top_d < bottom_d)
                                {
                                    if (top_d < StickyDistance) tmp_T = top_h;
                                }
                                else if (bottom_d < StickyDistance) tmp_T = bottom_h - this.Height;

                                if (left_d < right_d)
                                {
                                    if (left_d < StickyDistance) tmp_L = left_v;
                                }
                                else if (right_d < StickyDistance) tmp_L = right_v - this.Width;
                            }
                            detachedWindow.Left = tmp_L;
                            detachedWindow.Top = tmp_T;
                        }
                        // Host group buttons are refreshed after every move of a maximized
                        // detached child.
                        if (detach_win != null) detach_win.UpdateAllGroupButton();
                    }
                }
                else
                {
                    if (IsDetach)
                    {
                        // A detached child that is not maximized moves its host window by the raw
                        // delta, with no snapping.
                        var win = Window.GetWindow(this);
                        double tmp_L = win.Left + e.HorizontalChange;
                        double tmp_T = win.Top + e.VerticalChange;
                        win.Left = tmp_L;
                        win.Top = tmp_T;
                        return;
                    }
                    // Group partners are dimmed to 0.7 and bordered in the group colour;
                    // DragCompleted undoes both.
                    var otherMouseDownChildren = GetGroupOtherChildren(false);
                    foreach (var win in otherMouseDownChildren)
                    {
                        win.Opacity = 0.7;

                        if (!bSingleWidgetApp) win.BorderBrush = groupButton.Background;
                    }
                    if (otherMouseDownChildren.Count > 0)
                    {
                        if (!bSingleWidgetApp)
                            BorderBrush = groupButton.Background;
                    }
                    this.Opacity = 0.7;
                    double tmpX = Position.X + e.HorizontalChange;
                    double tmpY = Position.Y + e.VerticalChange;

                    //Make sure that moved window never exceed left and top border of container
                    if (tmpX < 0)
                        tmpX = 0;
                    if (tmpY < 0)
                        tmpY = 0;

                    // With AdornerDragMoveMode on, Position is not changed here; only the dimming
                    // and the refresh below run.
                    if (!AdornerDragMoveMode)
                    {
                        if (otherMouseDownChildren.Count > 0)
                        {
                            // Bounding box of this window and its group partners, from the
                            // smallest Top and Left to the largest Bottom and Right.
                            double tmp_MIN_T = this.Top;
                            double tmp_MIN_L = this.Left;

                            double tmp_MAX_B = this.Bottom;
                            double tmp_MAX_R = this.Right;

                            foreach (MdiChild win in otherMouseDownChildren)
                            {
                                if (win.Top < tmp_MIN_T)
                                {
                                    tmp_MIN_T = win.Top;
                                }
                                if (win.Left < tmp_MIN_L)
                                {
                                    tmp_MIN_L = win.Left;
                                }
                                if (win.Bottom > tmp_MAX_B)
                                {
                                    tmp_MAX_B = win.Bottom;
                                }
                                if (win.Right > tmp_MAX_R)
                                {
                                    tmp_MAX_R = win.Right;
                                }
                            }

                            {
                                // The box is shifted by this window's proposed move and snapped as
                                // one block, so the whole group aligns to other windows.
                                double t_Y = tmp_MIN_T + (tmpY - this.Top);
                                double l_X = tmp_MIN_L + (tmpX - this.Left);

                                double tmp_MAX_H = Math.Abs(tmp_MIN_T - tmp_MAX_B);
                                double tmp_MAX_W = Math.Abs(tmp_MIN_L - tmp_MAX_R);

                                double top_h = GetHorizontalCloset(t_Y, otherMouseDownChildren);
                                double bottom_h = GetHorizontalCloset(t_Y + tmp_MAX_H, otherMouseDownChildren);
                                double left_v = GetVerticalCloset(l_X, otherMouseDownChildren);
                                double right_v = GetVerticalCloset(l_X + tmp_MAX_W, otherMouseDownChildren);

                                double top_d = Math.Abs(t_Y - top_h);
                                double bottom_d = Math.Abs(t_Y + tmp_MAX_H - bottom_h);
                                double left_d = Math.Abs(l_X - left_v);
                                double right_d = Math.Abs(l_X + tmp_MAX_W - right_v);

                                if (top_d < bottom_d)
                                {
                                    if (top_d < StickyDistance)
                                        t_Y = top_h;
                                }
                                else if (bottom_d < StickyDistance)
                                    t_Y = bottom_h - tmp_MAX_H;


                                if (left_d < right_d)
                                {
                                    if (left_d < StickyDistance)
                                        l_X = left_v;
                                }
                                else if (right_d < StickyDistance)
                                    l_X = right_v - tmp_MAX_W;

                                {
                                    // How far the snapped box moved from its starting corner;
                                    // every moved member shifts by this same amount.
                                    var offset_l_X = l_X - tmp_MIN_L;
                                    var offset_t_Y = t_Y - tmp_MIN_T;

                                    // A partner already at or past the left or top border stops
                                    // further movement that way: a non-positive offset becomes
                                    // minus that partner's coordinate. A partner at Left -4 gives
                                    // an offset of 4 and ends at 0; a partner at exactly 0 gives
                                    // 0.
                                    double min_height_win = otherMouseDownChildren.Min(i => i.Top);
                                    double min_left_win = otherMouseDownChildren.Min(i => i.Left);
                                    if (min_left_win <= 0 && offset_l_X <= 0)
                                    {
                                        offset_l_X = -min_left_win;
                                        tmpX = Left + offset_l_X;
                                    }

                                    if (min_height_win <= 0 && offset_t_Y <= 0)
                                    {
                                        offset_t_Y = -min_height_win;
                                        tmpY = Top + offset_t_Y;
                                    }

                                    // Only partners flagged as group children with this window's
                                    // group id are moved; all share one offset, so spacing inside
                                    // the group is kept.
                                    foreach (MdiChild win in otherMouseDownChildren)
                                    {
                                        if (win.IsGroupMdiChild && win.MdiChildGroupId == this.MdiChildGroupId)
                                        {
                                            var winX = win.Left + offset_l_X;
                                            var winY = win.Top + offset_t_Y;

                                            win.Position = new System.Windows.Point(winX, winY);
                                        }
                                    }
                                    this.Position = new System.Windows.Point(Left + offset_l_X, Top + offset_t_Y);
                                }
                            }
                        }
                        else
                        {
                            // A single window snaps each edge to the nearest sibling edge by the
                            // same closer-side and StickyDistance rule, passing null where the
                            // group list would go.
                            double tmp_top_h = GetHorizontalCloset(tmpY, null);
                            double tmp_bottom_h = GetHorizontalCloset(tmpY + this.Height, null);
                            double tmp_left_v = GetVerticalCloset(tmpX, null);
                            double tmp_right_v = GetVerticalCloset(tmpX + this.Width, null);

                            double tmp_top_d = Math.Abs(tmpY - tmp_top_h);
                            double tmp_bottom_d = Math.Abs(tmpY + this.Height - tmp_bottom_h);
                            double tmp_left_d = Math.Abs(tmpX - tmp_left_v);
                            double tmp_right_d = Math.Abs(tmpX + this.Width - tmp_right_v);

                            if (tmp_top_d < tmp_bottom_d)
                            {
                                if (tmp_top_d < StickyDistance)
                                    tmpY = tmp_top_h;
                            }
                            else if (tmp_bottom_d < StickyDistance)
                                tmpY = tmp_bottom_h - this.Height;


                            if (tmp_left_d < tmp_right_d)
                            {
                                if (tmp_left_d < StickyDistance)
                                    tmpX = tmp_left_v;
                            }
                            else if (tmp_right_d < StickyDistance)
                                tmpX = tmp_right_v - this.Width;
                            Position = new System.Windows.Point(tmpX, tmpY);
                        }
                    }
                    // Group buttons and the container size are refreshed after each move inside
                    // the container.
                    UpdateAllGroupButton();
                    Container.InvalidateSize();
                }
            }
            catch (Exception ex) {
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion Event handling..

        #region DependancyProperty handling..
        /// <summary>
        /// Position is stored as given, but the canvas placement clamps a negative X or Y to 0;
        /// Point(-5, 20) places the child at left 0, top 20.
        /// </summary>
        static void PositionValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;
            MdiChild MDIChild = (MdiChild)sender;
            Canvas.SetTop(MDIChild, ((System.Windows.Point)e.NewValue).Y < 0 ? 0 : ((System.Windows.Point)e.NewValue).Y);
            Canvas.SetLeft(MDIChild, ((System.Windows.Point)e.NewValue).X < 0 ? 0 : ((System.Windows.Point)e.NewValue).X);
        }

        /// <summary>
        /// On gaining focus, keyboard focus moves to Content through the dispatcher at
        /// ApplicationIdle priority, and GotFocus is raised with this window as source; on losing
        /// focus, LostFocus is raised.
        /// </summary>
        static void FocusedValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;
            MdiChild window = (MdiChild)sender;
            if ((bool)e.NewValue)
            {
                window.Dispatcher.BeginInvoke(new Func<IInputElement, IInputElement>(Keyboard.Focus), DispatcherPriority.ApplicationIdle, window.Content);
                window.RaiseEvent(new RoutedEventArgs(GotFocusEvent, window));
            }
            else
                window.RaiseEvent(new RoutedEventArgs(LostFocusEvent, window));
        }
        #endregion DependancyProperty handling..
        /// <summary>
        /// When show is false, shrinks the title row to a 2-unit strip and collapses the buttons
        /// and header; when true, it restores a 30-unit row. It has no effect while minimized or
        /// when AutoHideTitle is false, and template parts that are not found are skipped.
        /// </summary>
        public void ShowHideTitleBar(bool show) {
            try {
                if (WindowState == WindowState.Minimized) return;
                if (this.AutoHideTitle == false) return;
                Grid grid = (Grid)GetTemplateChild("MainGrid");
                StackPanel sp = (StackPanel)GetTemplateChild("ButtonsPanel");
                if (grid != null && sp != null)
                {
                    if (show)
                    {
                        grid.RowDefinitions[0].Height = new GridLength(30);
                        sp.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grid.RowDefinitions[0].Height = new GridLength(2);
                        sp.Visibility = Visibility.Collapsed;
                    }
                }
                Grid headerGrid = (Grid)GetTemplateChild("HeaderContent");
                if (headerGrid != null)
                {
                    if (show) headerGrid.Visibility = Visibility.Visible;
                    else headerGrid.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Enabling the minimize box enables its button. If the maximize button is not visible at
        /// that point, it also shows the minimize button and, unless detached, the maximize button.
        /// In a single-widget app that check is skipped, so only the enabling happens. Disabling it
        /// disables the button, and when the maximize button is disabled as well, hides both with
        /// Hidden, which keeps their layout space.
        /// </summary>
        static void MinimizeBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            MdiChild window = (MdiChild)sender;
            if ((bool)e.NewValue == true) {
                bool maximizeButtonEnableCopy = true;
                if (window.maximizeButton != null && !bSingleWidgetApp) maximizeButtonEnableCopy = window.maximizeButton.Visibility == Visibility.Visible;

                if (window.minimizeButton != null) window.minimizeButton.IsEnabled = true;
                if (!maximizeButtonEnableCopy)
                {
                    if (window.minimizeButton != null) window.minimizeButton.Visibility = Visibility.Visible;
                    if (window.maximizeButton != null && !bSingleWidgetApp && !window.isDetach) window.maximizeButton.Visibility = Visibility.Visible;
                }
            }
            else {
                bool maximizeButtonEnableCopy = true;
                if (window.maximizeButton != null) maximizeButtonEnableCopy = window.maximizeButton.IsEnabled;

                if (window.minimizeButton != null) window.minimizeButton.IsEnabled = false;
                if (!maximizeButtonEnableCopy)
                {
                    if (window.minimizeButton != null) window.minimizeButton.Visibility = Visibility.Hidden;
                    if (window.maximizeButton != null) window.maximizeButton.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
