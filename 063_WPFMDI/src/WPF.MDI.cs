/*
 * Handles closing and edge-resizing of MdiChild panels laid out in a Container, where panels snap
 * to each other's edges and can share an MdiChildGroupId. Closing takes the panel out of Container
 * and raises Closing, which a handler can cancel to put it back. If it is not cancelled, the
 * detached-window cleanup, CloseMdiWindow and Closed are queued on the dispatcher. A resize runs
 * in three stages: the drag-start handlers record the neighbours touching the dragged edge in a
 * per-side dragStart list and in coResizableChildren; each delta handler moves those neighbours,
 * the same-side group members and this panel, then snaps the edge to a nearby line;
 * Resize_DragCompleted empties the lists. The tri-state _canResizeGroupSameSide, reset at drag
 * start, caches whether the group may follow the dragged edge, and edge tests use a 0.5 tolerance
 * through Extensions.AlmostEqual.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Menu;
using I4Framework;
using Puzzle.Predefine.Interfaces;
using WPF.MDI;
namespace WPF.MDI
{
    ///
    /// A MdiChild wrapper hosts MdiChild content.
    /// MdiChild exposes the state of the MdiWindow as well as properties
    /// for allowing Move, Resize.
    public partial class MdiChild:Control,IMdiWindow
    { 
        /// a closeButton_Click event
        public void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The synchronous part sits in a try with an empty catch. An exception before the
            // dispatcher call ends the click without closing anything and without a log entry, for
            // example when Tag is not a List<MenuContext> (so Contexts is null) or the list is
            // empty.
            try
            {
                #region SingleWidgetApp 為特定程式所使用開啟時為 SingleWidget 應用程式
                // In single-widget mode, a panel whose first MenuContext region type names neither
                // SymbolPicker nor SpreadEditor stands for the whole application. After
                // Func.CloseConfirm returns true the main window is closed instead of this panel,
                // and a false answer leaves everything open. Panels of those two region types fall
                // through to the normal panel close below.
                if (bSingleWidgetApp)
                {
                    List<MenuContext> Contexts = (this.Tag as List<MenuContext>);
                    if (!Contexts[0].RegionType.ToString().Contains("SymbolPicker") && !Contexts[0].RegionType.ToString().Contains("SpreadEditor"))
                    {
                        if (!Func.CloseConfirm())
                        {
                            return;
                        }
                        Prop.MainWindow.Close();
                        return;
                    }
                }
                #endregion
                Container.Children.Remove(this);
                #region call Closing 事件，抓 EventArgs 是否有 Cancel，關閉所有
                // Raised once the panel has left its container, so it does not reach an enclosing
                // group panel. If a Closing handler sets Cancel, the panel goes back and nothing
                // is closed; a detached panel never left its window.
                ClosingEventArgs closeRoutedArgs = new ClosingEventArgs(ClosingEvent);
                this.RaiseEvent(closeRoutedArgs);
                if (closeRoutedArgs.Cancel)
                {
                    if (!isDetach) Container.Children.Add(this);
                    return;
                }
                #endregion

                // Only the removal from Container and Closing happen at once. Closing the detached
                // copy, raising Closed and refreshing group buttons are queued at Background
                // priority, so they run after the current input and layout work. Any exception
                // there is logged, not thrown to the caller.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        // needRestoreMdiChild is cleared before detach_win.Close(), so it already
                        // reads false while that window closes. The group's other windows are
                        // collected first, while detach_win is still open, and each refreshes its
                        // group buttons after it has closed.
                        if (isDetach && detach_win != null)
                        {
                            needRestoreMdiChild = false;
                            #region detach win 關閉後對群組拆分
                            List<DetachWindow> detachWinOtherList = detach_win.GetGroupOtherWindow();
                            detach_win.Close();
                            foreach (DetachWindow win in detachWinOtherList)
                            {
                                win.UpdateAllGroupButton();
                            }
                            #endregion
                        }
                        // Closed is raised only after CloseMdiWindow returns. UpdateAllGroupButton
                        // comes last, so the buttons are rebuilt once this panel is out of
                        // Container.
                        CloseMdiWindow();
                        #region ＣallClosed 事件

                        this.RaiseEvent(new RoutedEventArgs(ClosedEvent));
                        UpdateAllGroupButton();
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new[] { (ex.Message + System.Environment.NewLine + ex.StackTrace) });
                    }
                }));
                // e can be null when the handler is called from code rather than by a button, so
                // Handled is set only for a real routed event.
                if (e != null)
                    e.Handled = true;
            }
            catch { }
        }
        /// Begin drag resize of the MdiChild.
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // A detached panel ignores resize starts, so neither Focused nor
            // _canResizeGroupSameSide changes for it.
            if (isDetach)
            {
                return;
            }
            if (Focused == false)
                Focused = true;
            // Null means "not checked yet". The first delta of the drag calls
            // TryGetResizeableChild, and a true result is checked again on each later delta. Once
            // a delta gets false, the value stays false for the rest of the drag, so the group no
            // longer follows the edge until the next drag start resets it.
            _canResizeGroupSameSide = null;
        }

        /// Dynamic change height of the MdiChild as drag.
        private void ResizeLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Left-edge delta. A step that would take this panel below MinWidth is refused whole,
            // not clamped. With Width 120, MinWidth 100 and HorizontalChange +30, 120 - 30 = 90 <
            // 100, so nothing moves and the panel stays at 120.
            if (this.Width - e.HorizontalChange < this.MinWidth)
            {
                return;
            }
            // Number of touching group members before the step. It is compared at the end to tell
            // whether this resize pulled the panel off a member or onto one.
            var before = GetGroupOtherChildren(true);
            double change = e.HorizontalChange;
            
            #region 處理群組內防呆
            // delta 為負 左方
            // delta 為正 右方
            if (coResizableChildren != null && dragStartLeftSticky != null)
            {
                // Left neighbours are the panels in coResizableChildren that were also captured in
                // dragStartLeftSticky at drag start. The Where is deferred, so each loop below
                // filters again against the current dragStartLeftSticky.
                var leftResizeableChild = coResizableChildren.Where(i => dragStartLeftSticky.Contains(i));

                #region 中間物件 統一吸附現象
                // For a group panel, one left neighbour that would drop below its MinWidth freezes
                // this edge for the whole step by setting change to 0. The test uses the raw
                // HorizontalChange, not change.
                if (IsGroupMdiChild)
                {
                    foreach (var item in leftResizeableChild)
                    {
                        if (item.Width + e.HorizontalChange < item.MinWidth)
                        {
                            change = 0;
                            break;
                        }
                    }
                }

                #endregion
                // A left neighbour's right edge is this panel's left edge, so it widens by change.
                // A neighbour that would fall below MinWidth is set to MinWidth and removed from
                // dragStartLeftSticky, so it stops following for the rest of the drag. Neighbours
                // of another group keep their size. Example: Width 120, MinWidth 100 and change
                // -30 gives 90, so the neighbour is set to 100 and dropped.
                foreach (var item in leftResizeableChild)
                {
                    if (item.Width + e.HorizontalChange < item.MinWidth)
                    {
                        dragStartLeftSticky.Remove(item);
                        item.Width = item.MinWidth;
                        continue;
                    }

                    if (item.MdiChildGroupId != this.MdiChildGroupId)
                    {
                        continue;
                    }

                    item.Width += change;
                }
            }
            // Keeps the left edge at or right of 0. At Position.X 10 with change -25, change
            // becomes -10 and the edge stops at 0. The neighbours above were already resized with
            // the unclamped value.
            if (this.Position.X + change < 0)
            {
                change = 0 - this.Position.X;


            }
            #endregion
            #region 左右側方向不同無法同步控制
            List<MdiChild> sameSideChildren = new List<MdiChild>();
            // TryGetResizeableChild(0) returns the other group members lying on the group's left
            // bounding edge, and they move their left edge along with this one. The call is
            // skipped once the cached answer is false.
            if (_canResizeGroupSameSide != false)
                _canResizeGroupSameSide = TryGetResizeableChild(0, out sameSideChildren);
            if (_canResizeGroupSameSide == true)
            {
                // sgChange bounds how far the same-side members shrink, while this panel still
                // moves by change. Example: a member with Width 150, MinWidth 100 and change +70
                // would reach 80 < 100, so sgChange = Math.Min(70, 50) = 50 and each member
                // shrinks by 50 and shifts right by 50. Math.Min only tightens a positive change.
                double sgChange = change;
                foreach (var isgChild in sameSideChildren)
                {
                    if (isgChild.Width - change < isgChild.MinWidth)
                    {
                        sgChange = Math.Min(sgChange, isgChild.Width - isgChild.MinWidth);
                    }
                }
                foreach (var isgChild in sameSideChildren)
                {
                    isgChild.Width -= sgChange;
                    isgChild.Position = new Point(isgChild.Position.X + sgChange, isgChild.Position.Y);
                }
            }
            #endregion
            #region 處理此視窗
            // The right edge stays put because the width shrinks by change while X grows by it.
            // Example: X 100, Width 300 and change +20 gives X 120, Width 280.
            this.Width = this.Width - change;
            this.Position = new Point(this.Position.X + change, this.Position.Y);
            #endregion
            #region // left 身分依序移動，每次移動檢查是否在1/5 ，沒有就回去
            // The candidate lines are the left and right edges of the other non-prepared panels,
            // plus 0 and the container width. If GetVerticalCloset returns a line within
            // StickyDistance of the new left edge, the width is first computed as Right minus that
            // line, and then the left edge is placed on it.
            var ClosetX = GetVerticalCloset(this.Left);
            if (Math.Abs(this.Left - ClosetX) < StickyDistance)
            {
                this.Width = this.Right - ClosetX;
                this.Position = new Point(ClosetX, this.Top);
            }
            #endregion
            
            // Only the counts are compared, so a step in which one member leaves and another joins
            // the touching group does not call TrySplitGroup.
            if (before.Count != GetGroupOtherChildren(true).Count)
            {
                TrySplitGroup();
            }
            // A call from a thumb invalidates the container size. A call with a null sender
            // instead drops from coResizableChildren the top and bottom neighbours that no longer
            // touch, because moving the left edge can end the overlap with panels above or below.
            if (sender != null)
            {
                Container.InvalidateSize();
            }
            else
            {
                RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyChildren());
                RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyChildren());
            }
            UpdateAllGroupButton();
        }

        ///Change height of the MdiChild.
        private void ResizeTop_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Top-edge delta, the vertical twin of the left-edge handler, using Height, MinHeight,
            // Position.Y and the top neighbours. A step that would take Height below MinHeight is
            // refused whole.
            if (this.Height - e.VerticalChange < this.MinHeight)
            {
                return;
            }
            var before = GetGroupOtherChildren(true);
            double change = e.VerticalChange;
            #region 處理群組內防呆
            // delta 為負 上方
            // delta 為正 下方
            if (coResizableChildren != null && dragStartTopSticky != null)
            {
                // Top neighbours are the panels whose bottom edge is this top edge and that are in
                // both coResizableChildren and dragStartTopSticky. The deferred Where filters
                // again in each loop.
                var TopResizeableChild = coResizableChildren.Where(i => dragStartTopSticky.Contains(i));
                #region 中間物件 統一吸附現象
                // For a group panel, one top neighbour that would fall below MinHeight freezes
                // this edge for the step.
                if (IsGroupMdiChild)
                {
                    foreach (var item in TopResizeableChild)
                    {
                        if (item.Height + e.VerticalChange < item.MinHeight)
                        {
                            change = 0;
                            break;
                        }
                    }
                }

                #endregion
                // Top neighbours grow in height by change. One that would drop below MinHeight is
                // set to it and leaves dragStartTopSticky, and members of other groups are
                // skipped.
                foreach (var item in TopResizeableChild)
                {
                    if (item.Height + e.VerticalChange < item.MinHeight)
                    {
                        dragStartTopSticky.Remove(item);
                        item.Height = item.MinHeight;
                        continue;
                    }

                    if (item.MdiChildGroupId != this.MdiChildGroupId)
                    {
                        continue;
                    }

                    item.Height += change;
                }
            }

            // Clamps the top edge at 0. At Position.Y 5 with change -20, change becomes -5.
            if (this.Position.Y + change < 0)
            {
                change = 0 - this.Position.Y;
            }
            #endregion
            #region 上方下方不同無法同步控制
            // Group members on the group's top bounding edge, from TryGetResizeableChild(1).
            // sgChange caps their shrinking by Math.Min, in the same way as for the left edge.
            List<MdiChild> sameSideChildren = new List<MdiChild>();
            if (_canResizeGroupSameSide != false)
                _canResizeGroupSameSide = TryGetResizeableChild(1, out sameSideChildren);
            if (_canResizeGroupSameSide == true)
            {
                double sgChange = change;
                foreach (var isgChild in sameSideChildren)
                {
                    if (isgChild.Height - change < isgChild.MinHeight)
                    {
                        sgChange = Math.Min(sgChange, isgChild.Height - isgChild.MinHeight);
                    }
                }
                foreach (var isgChild in sameSideChildren)
                {
                    isgChild.Height -= sgChange;
                    isgChild.Position = new Point(isgChild.Position.X, isgChild.Position.Y + sgChange);
                }
            }
            #endregion
            #region 處理此視窗
            // The bottom edge stays put because Height drops by change as Y rises by it. Example:
            // Y 50, Height 200 and change -30 gives Y 20, Height 230.
            this.Height = this.Height - change;
            this.Position = new Point(this.Position.X, this.Position.Y + change);
            #endregion
            #region // top , 身分依序移動，每次移動檢查是否在1/5 ，沒有就回去
            // The candidate lines are the tops and bottoms of the other panels, 0, and the
            // container height less MenuBarHeight. A snap keeps Bottom and moves the top edge onto
            // the line.
            var ClosetY = GetHorizontalCloset(this.Top);
            if (Math.Abs(this.Top - ClosetY) < StickyDistance)
            {
                this.Height = this.Bottom - ClosetY;
                this.Position = new Point(this.Left, ClosetY);
            }
            #endregion
            if (before.Count != GetGroupOtherChildren(true).Count)
            {
                TrySplitGroup();
            }
            // With a null sender, the left and right neighbours that stopped touching leave
            // coResizableChildren, because a vertical move can end a side-by-side overlap.
            if (sender != null)
            {
                Container.InvalidateSize();
            }
            else
            {
                RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyChildren());
                RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyChildren());
            }
            UpdateAllGroupButton();
        }

        /// Dynamic change width of the MdiChild as drag.
        private void ResizeRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Right-edge delta. The width grows by change and Position is not touched. A step
            // where Width + change < MinWidth is refused whole.
            if (this.Width + e.HorizontalChange < this.MinWidth)
            {
                return;
            }
            var before = GetGroupOtherChildren(true);
            double change = e.HorizontalChange;
            #region 處理群組內防呆
            // delta 為負 右方
            // delta 為正 左方
            if (coResizableChildren != null && dragStartRightSticky != null)
            {
                // Right neighbours are the panels whose left edge is this right edge and that were
                // captured in dragStartRightSticky.
                var rightResizeableChild = coResizableChildren.Where(i => dragStartRightSticky.Contains(i));
                #region 中間物件 統一吸附現象
                // For a group panel, a right neighbour that would be squeezed below MinWidth
                // (Width - HorizontalChange) freezes this edge for the step.
                if (IsGroupMdiChild)
                {
                    foreach (var item in rightResizeableChild)
                    {
                        if (item.Width - e.HorizontalChange < item.MinWidth)
                        {
                            change = 0;
                            break;
                        }
                    }
                }

                #endregion             
                // A right neighbour's left edge follows this right edge: it narrows by the change
                // and its X moves by it. Its own iChange is clamped so its X never goes below 0.
                // Example: a neighbour at X 300 with Width 200 and change +40 ends at X 340, Width
                // 160.
                foreach (var item in rightResizeableChild)
                {
                    if (item.Width - e.HorizontalChange < item.MinWidth)
                    {
                        dragStartRightSticky.Remove(item);
                        item.Width = item.MinWidth;
                        continue;
                    }

                    if (item.MdiChildGroupId != this.MdiChildGroupId)
                    {
                        continue;
                    }
                    var iChange = change;
                    if (item.Position.X + iChange < 0)
                    {
                        iChange = 0 - item.Position.X;
                    }
                    item.Width -= iChange;
                    item.Position = new Point(item.Position.X + iChange, item.Position.Y);
                }
            }
            #endregion
            #region 左右側方向不同無法同步控制
            List<MdiChild> sameSideChildren = new List<MdiChild>();
            if (_canResizeGroupSameSide != false)
                _canResizeGroupSameSide = TryGetResizeableChild(2, out sameSideChildren);
            // Group members on the group's right bounding edge, from TryGetResizeableChild(2),
            // widen together with this panel.
            if (_canResizeGroupSameSide == true)
            {
                // For a negative change, Math.Max keeps the members at or above MinWidth. Example:
                // Width 130, MinWidth 100 and change -50 would give 80, so sgChange =
                // Math.Max(-50, -30) = -30 and the members end at 100. Only their Width changes,
                // so their left edges stay.
                double sgChange = change;
                foreach (var isgChild in sameSideChildren)
                {
                    if (isgChild.Width + change < isgChild.MinWidth)
                    {
                        sgChange = Math.Max(sgChange, isgChild.MinWidth - isgChild.Width);
                    }
                }
                foreach (var isgChild in sameSideChildren)
                {
                    isgChild.Width += sgChange;
                }
            }
            #endregion
            #region 處理此視窗
            this.Width = this.Width + change;
            #endregion
            #region // right 身分依序移動，每次移動檢查是否在1/5 ，沒有就回去
            // Snaps the right edge. If the line GetVerticalCloset returns is within StickyDistance
            // of Right, Width becomes that line minus Left, so the left edge never moves.
            var ClosetX = GetVerticalCloset(this.Right);
            if (Math.Abs(this.Right - ClosetX) < StickyDistance)
            {
                this.Width = ClosetX - this.Left;
            }
            #endregion
            if (before.Count != GetGroupOtherChildren(true).Count)
            {
                TrySplitGroup();
            }
            // With a null sender, the top and bottom neighbours that no longer touch after the
            // width change leave coResizableChildren.
            if (sender != null)
            {
                Container.InvalidateSize();
            }
            else
            {
                RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyChildren());
                RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyChildren());
            }
            UpdateAllGroupButton();
        }

        /// Dynamic change height of the MdiChild as drag.
        private void ResizeBottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Bottom-edge delta, the vertical twin of the right-edge handler. Height grows by
            // change, Y is not touched, and a step that would go below MinHeight is refused whole.
            if (this.Height + e.VerticalChange < this.MinHeight)
            {
                return;
            }
            var before = GetGroupOtherChildren(true);
            double change = e.VerticalChange;
            #region 處理群組內防呆
            // delta 為負 下方
            // delta 為正 上方
            if (coResizableChildren != null && dragStartBottomSticky != null)
            {
                // Bottom neighbours are the panels whose top edge is this bottom edge and that
                // were captured in dragStartBottomSticky.
                var BottomResizeableChild = coResizableChildren.Where(i => dragStartBottomSticky.Contains(i));
                #region 中間物件 統一吸附現象
                if (IsGroupMdiChild)
                {
                    foreach (var item in BottomResizeableChild)
                    {
                        if (item.Height - e.VerticalChange < item.MinHeight)
                        {
                            change = 0;
                            break;
                        }
                    }
                }

                #endregion
                foreach (var item in BottomResizeableChild)
                {
                    // A bottom neighbour that would be squeezed below MinHeight is set to it and
                    // dropped from dragStartBottomSticky. The others in the same group move their
                    // top edge by the change, with their Y clamped at 0.
                    if (item.Height - e.VerticalChange < item.MinHeight)
                    {
                        dragStartBottomSticky.Remove(item);
                        item.Height = item.MinHeight;
                        continue;
                    }

                    if (item.MdiChildGroupId != this.MdiChildGroupId)
                    {
                        continue;
                    }
                    var iChange = change;
                    if (item.Position.Y + iChange < 0)
                    {
                        iChange = 0 - item.Position.Y;
                    }
                    item.Height -= iChange;
                    item.Position = new Point(item.Position.X, item.Position.Y + iChange);
                }
            }
            #endregion
            #region 上方下方不同無法同步控制
            List<MdiChild> sameSideChildren = new List<MdiChild>();
            if (_canResizeGroupSameSide != false)
                _canResizeGroupSameSide = TryGetResizeableChild(3, out sameSideChildren);
            if (_canResizeGroupSameSide == true)
            {
                // Same-side members on the group's bottom bounding edge change height with this
                // panel. Math.Max keeps them at or above MinHeight when change is negative.
                double sgChange = change;
                foreach (var isgChild in sameSideChildren)
                {
                    if (isgChild.Height + change < isgChild.MinHeight)
                    {
                        sgChange = Math.Max(sgChange, isgChild.MinHeight - isgChild.Height);
                    }
                }
                foreach (var isgChild in sameSideChildren)
                {
                    isgChild.Height += sgChange;
                }
            }
            #endregion
            #region 處理此視窗
            this.Height = this.Height + change;
            #endregion
            #region // Bottom , 身分依序移動，每次移動檢查是否在1/5 ，沒有就回去
            // The candidate lines include 0 and the container height less MenuBarHeight. A snap
            // sets Height to the line minus Top.
            var ClosetY = GetHorizontalCloset(this.Bottom);
            if (Math.Abs(this.Bottom - ClosetY) < StickyDistance)
            {
                this.Height = ClosetY - this.Top;
            }
            #endregion
            if (before.Count != GetGroupOtherChildren(true).Count)
            {
                TrySplitGroup();
            }
            // With a null sender, the left and right neighbours that stopped touching are pruned
            // from coResizableChildren.
            if (sender != null)
            {
                Container.InvalidateSize();
            }
            else
            {
                RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyChildren());
                RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyChildren());
            }
            UpdateAllGroupButton();
        }

        /// End drag resize of the MdiChild.
        private void Resize_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Ends a drag by emptying coResizableChildren and the per-side lists cleared here. The
            // ?. calls let this run even when a list was never created. The drag-start handlers
            // assign new per-side lists each time, so coResizableChildren is the one that would
            // otherwise carry entries into the next drag.
            coResizableChildren?.Clear();
            dragStartLeftSticky?.Clear();
            dragStartTopSticky?.Clear();
            dragStartTopSticky?.Clear();
            dragStartBottomSticky?.Clear();
        }


        /// Get Left Side Sticky MdiChildren.
        private void ResizeLeft_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Takes a fresh snapshot of the left-edge neighbours and appends them to
            // coResizableChildren. That list must already exist, since Add is called without a
            // null check. A panel captured by more than one start handler in the same drag can
            // appear in it more than once.
            dragStartLeftSticky = GetLeftStickyChildren();
            foreach (var item in dragStartLeftSticky)
            {
                coResizableChildren.Add(item);
            }
        }
        /// Get Top Side Sticky MdiChildren.
        private void ResizeTop_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Snapshot of the panels touching the top edge, appended to coResizableChildren for
            // the top-edge delta handler.
            dragStartTopSticky = GetTopStickyChildren();
            foreach (var item in dragStartTopSticky)
            {
                coResizableChildren.Add(item);
            }
        }
        /// Get Right Side Sticky MdiChildren.
        private void ResizeRight_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Snapshot of the panels touching the right edge, appended to coResizableChildren for
            // the right-edge delta handler.
            dragStartRightSticky = GetRightStickyChildren();
            foreach (var item in dragStartRightSticky)
            {
                coResizableChildren.Add(item);
            }
        }
        /// Get Bottom Side Sticky MdiChildren.
        private void ResizeBottom_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Snapshot of the panels touching the bottom edge, appended to coResizableChildren for
            // the bottom-edge delta handler.
            dragStartBottomSticky = GetBottomStickyChildren();
            foreach (var item in dragStartBottomSticky)
            {
                coResizableChildren.Add(item);
            }
        }

        /// Get Horizontal Closet
        private double GetHorizontalCloset(double number, List<MdiChild> list = null)
        {
            // Gathers the horizontal candidate lines: the top and bottom of each other panel in
            // Container that is not IsPrepare and not in list (the callers here pass none), plus 0
            // and the usable height. The SortedSet keeps them ordered and drops duplicates, so a
            // bottom that equals another panel's top gives one entry.
            SortedSet<double> Numbers = new SortedSet<double>();
            foreach (var item in Container.Children)
            {
                if (list != null && list.Contains(item))
                {
                    continue;
                }

                if (item == this)
                {
                    continue;
                }
                if (item.IsPrepare)
                    continue;
                Numbers.Add(item.Top);
                Numbers.Add(item.Bottom);

            }
            Numbers.Add(0);
            // If reading the container size throws, the error is logged and FindCloset still
            // receives the panel edges and 0.
            try
            {
                var maxHeight = Container.ActualHeight - MenuBarHeight;
                Numbers.Add(maxHeight);
            }
            catch (Exception ex)
            {
                #region Log設置
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { (ex.Message + System.Environment.NewLine + ex.StackTrace) });
                #endregion
            }
            return FindCloset(Numbers, number);
        }
        /// Get Vertical Closet
        private double GetVerticalCloset(double number, List<MdiChild> list = null)
        {
            // Vertical counterpart: the candidates are other panels' Left and Right, 0, and
            // Container.ActualWidth with no menu bar subtracted.
            SortedSet<double> Numbers = new SortedSet<double>();
            foreach (var item in Container.Children)
            {
                if (list != null && list.Contains(item))
                {
                    continue;
                }
                if (item == this)
                {
                    continue;
                }
                if (item.IsPrepare)
                    continue;
                Numbers.Add(item.Left);
                Numbers.Add(item.Right);

            }
            Numbers.Add(0);
            try
            {
                var maxWidth = Container.ActualWidth;
                Numbers.Add(maxWidth);
            }
            catch (Exception ex)
            {
                #region Log設置
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { (ex.Message + System.Environment.NewLine + ex.StackTrace) });
                #endregion
            }
            return FindCloset(Numbers, number);
        }
        /// Get Left Sticky Children
        private List<MdiChild> GetLeftStickyChildren()
        {
            // Finds the panels whose right edge lies within 0.5 of this panel's left edge and
            // whose vertical span overlaps this one. The result is empty when Container is null.
            List<MdiChild> result = new List<MdiChild>();
            if (this.Container != null)
            {
                foreach (var item in this.Container.Children)
                {
                    if (item == this)
                    {
                        continue;
                    }

                    // Panels lying wholly above or below are skipped. The strict comparisons let
                    // exactly touching panels through, and the corner test below removes them.
                    if (this.Top > item.Bottom)
                    {
                        continue;
                    }

                    if (this.Bottom < item.Top)
                    {
                        continue;
                    }

                    if (!Extensions.AlmostEqual(Left, item.Right, 0.5))
                    {
                        continue;
                    }

                    // Panels that meet only at a corner are excluded. Example: this panel has Left
                    // 200, Top 100, Bottom 300. A panel with Right 200.3, Top 50, Bottom 250 is
                    // kept, while one with Right 200, Top 0, Bottom 100 only meets the corner and
                    // is skipped.
                    if (Extensions.AlmostEqual(Top, item.Bottom, 0.5) ||
                        Extensions.AlmostEqual(Bottom, item.Top, 0.5))
                    {
                        continue;
                    }
                    result.Add(item);
                }
            }
            return result;
        }
        /// Get Top Sticky Children
        private List<MdiChild> GetTopStickyChildren()
        {
            // Finds the panels whose bottom edge is within 0.5 of this top edge and that overlap
            // horizontally, excluding corner-only contacts on the left or right.
            List<MdiChild> result = new List<MdiChild>();
            if (this.Container != null)
            {
                foreach (var item in this.Container.Children)
                {
                    if (item == this)
                    {
                        continue;
                    }

                    if (this.Left > item.Right)
                    {
                        continue;
                    }

                    if (this.Right < item.Left)
                    {
                        continue;
                    }

                    if (!Extensions.AlmostEqual(Top, item.Bottom, 0.5))
                    {
                        continue;
                    }

                    if (Extensions.AlmostEqual(Right, item.Left, 0.5) ||
                        Extensions.AlmostEqual(Left, item.Right, 0.5))
                    {
                        continue;
                    }
                    result.Add(item);
                }
            }
            return result;
        }
        /// Get Right Sticky Children
        private List<MdiChild> GetRightStickyChildren()
        {
            // Finds the panels whose left edge is within 0.5 of this right edge and that overlap
            // vertically, excluding corner-only contacts.
            List<MdiChild> result = new List<MdiChild>();
            if (this.Container != null)
            {
                foreach (var item in this.Container.Children)
                {
                    if (item == this)
                    {
                        continue;
                    }

                    if (this.Top > item.Bottom)
                    {
                        continue;
                    }

                    if (this.Bottom < item.Top)
                    {
                        continue;
                    }

                    if (!Extensions.AlmostEqual(Right, item.Left, 0.5))
                    {
                        continue;
                    }

                    if (Extensions.AlmostEqual(Top, item.Bottom, 0.5) ||
                        Extensions.AlmostEqual(Bottom, item.Top, 0.5))
                    {
                        continue;
                    }
                    result.Add(item);
                }
            }
            return result;
        }
        /// Get Bottom Sticky Children
        private List<MdiChild> GetBottomStickyChildren()
        {
            // Finds the panels whose top edge is within 0.5 of this bottom edge and that overlap
            // horizontally, excluding corner-only contacts.
            List<MdiChild> result = new List<MdiChild>();
            if (this.Container != null)
            {
                foreach (var item in this.Container.Children)
                {
                    if (item == this)
                    {
                        continue;
                    }

                    if (this.Left > item.Right)
                    {
                        continue;
                    }

                    if (this.Right < item.Left)
                    {
                        continue;
                    }

                    if (!Extensions.AlmostEqual(Bottom, item.Top, 0.5))
                    {
                        continue;
                    }

                    if (Extensions.AlmostEqual(Right, item.Left, 0.5) ||
                        Extensions.AlmostEqual(Left, item.Right, 0.5))
                    {
                        continue;
                    }
                    result.Add(item);
                }
            }
            return result;
        }
        /// Get Group  of the MdiChild.
        private Rect GetGroupBoundRect()
        {
            // Computes the bounding box of this panel and its touching group members. It starts
            // from this panel's edges and widens for each member, so with no members it is this
            // panel's own rect. Example: this panel at (0,0)-(100,100) and a member at
            // (100,0)-(250,80) give Rect(0,0,250,100).
            var ChildrenInCurrentGroupMdiChild = GetGroupOtherChildren(true);
            List<Point> MaxTPoint = new List<Point>();
            List<Point> MaxLPoint = new List<Point>();
            List<Point> MaxRPoint = new List<Point>();
            List<Point> MaxBPoint = new List<Point>();
            double Minx = Left;
            double Miny = Top;
            double Maxx = Right;
            double Maxy = Bottom;
            foreach (var item in ChildrenInCurrentGroupMdiChild)
            {
                MaxTPoint.Add(new Point(item.Left, item.Top));
                MaxLPoint.Add(new Point(item.Left, item.Bottom));
                MaxRPoint.Add(new Point(item.Right, item.Top));
                MaxBPoint.Add(new Point(item.Right, item.Bottom));
                Minx = Math.Min(Minx, item.Left);
                Miny = Math.Min(Miny, item.Top);
                Maxx = Math.Max(Maxx, item.Right);
                Maxy = Math.Max(Maxy, item.Bottom);
            }
            return new Rect(Minx, Miny, Maxx - Minx, Maxy - Miny);
        }

        #region copy from MdiChildBase
        /// 控制大小時 同SIDE
        private bool TryGetResizeableChild(int direction, out List<MdiChild> sameSideChildren)
        { // ResizeLeft	0	ResizeTop	1	ResizeRight	2	ResizeBottom	3
            // Checks whether the whole group can follow the dragged edge. It uses every group
            // member, not only touching ones, and a panel with no partners returns false with an
            // empty list.
            List<MdiChild> children = GetGroupOtherChildren();
            if (children.Count == 0)
            {
                sameSideChildren = new List<MdiChild>();
                return false;
            }
            // Despite their names, MaxTPoint holds top-left corners, MaxLPoint bottom-left,
            // MaxRPoint top-right and MaxBPoint bottom-right. Minx, Miny, Maxx and Maxy build the
            // group's bounding box.
            List<Point> MaxTPoint = new List<Point>();
            List<Point> MaxLPoint = new List<Point>();
            List<Point> MaxRPoint = new List<Point>();
            List<Point> MaxBPoint = new List<Point>();
            double Minx = Left;
            double Miny = Top;
            double Maxx = Right;
            double Maxy = Bottom;
            sameSideChildren = new List<MdiChild>();
            foreach (var item in children)
            {
                MaxTPoint.Add(new Point(item.Left, item.Top));
                MaxLPoint.Add(new Point(item.Left, item.Bottom));
                MaxRPoint.Add(new Point(item.Right, item.Top));
                MaxBPoint.Add(new Point(item.Right, item.Bottom));
                Minx = Math.Min(Minx, item.Left);
                Miny = Math.Min(Miny, item.Top);
                Maxx = Math.Max(Maxx, item.Right);
                Maxy = Math.Max(Maxy, item.Bottom);
            }
            // This panel's own corners join the lists so it takes part in the tiling check.
            MaxTPoint.Add(new Point(Left, Top));
            MaxLPoint.Add(new Point(Left, Bottom));
            MaxRPoint.Add(new Point(Right, Top));
            MaxBPoint.Add(new Point(Right, Bottom));
            // The dragged edge must lie on the group's bounding box. An inner edge, such as the
            // left edge of the right-hand panel in a row of two, returns false at once.
            if (direction == 0)
            {
                if (!Extensions.AlmostEqual(Left, Minx, 0.5))
                {
                    return false;
                }
            }
            else if (direction == 1)
            {
                if (!Extensions.AlmostEqual(Top, Miny, 0.5))
                {
                    return false;
                }
            }
            else if (direction == 2)
            {
                if (!Extensions.AlmostEqual(Right, Maxx, 0.5))
                {
                    return false;
                }
            }
            else if (direction == 3)
            {
                if (!Extensions.AlmostEqual(Bottom, Maxy, 0.5))
                {
                    return false;
                }
            }

            // Tiling check for top-left corners. Each must meet a bottom-left or top-right corner
            // of some panel, or be the box's top-left. Example, an L shape: A (0,0)-(100,100), B
            // (0,100)-(100,200), C (100,100)-(200,200). A's top-right (100,0) later matches no
            // corner and is not the box corner (200,0), so the method returns false.
            foreach (var item in MaxTPoint)
            {
                bool flag = false;
                #region CheckMaxLPoint
                foreach (var isub in MaxLPoint)
                {
                    if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                    {
                        flag = true;
                        break;
                    }

                }
                if (!flag)
                    #endregion
                    #region CheckMaxRPoint
                    foreach (var isub in MaxRPoint)
                    {
                        if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                        {
                            flag = true;
                            break;
                        }
                    }
                #endregion
                if (!flag)
                {
                    if (!Extensions.AlmostEqual(item.X, Minx, 0.5) || !Extensions.AlmostEqual(item.Y, Miny, 0.5))
                    {
                        return false;
                    }
                }
            }
            // Each bottom-left corner must meet a top-left or bottom-right corner, or be the box's
            // bottom-left.
            foreach (var item in MaxLPoint)
            {
                bool flag = false;
                #region CheckMaxTPoint
                foreach (var isub in MaxTPoint)
                {
                    if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    #endregion
                    #region CheckMaxBPoint
                    foreach (var isub in MaxBPoint)
                    {
                        if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                        {
                            flag = true;
                            break;
                        }
                    }
                #endregion
                if (!flag)
                {
                    if (!Extensions.AlmostEqual(item.X, Minx, 0.5) || !Extensions.AlmostEqual(item.Y, Maxy, 0.5))
                    {
                        return false;
                    }
                }
            }
            // Each top-right corner must meet a bottom-right or top-left corner, or be the box's
            // top-right.
            foreach (var item in MaxRPoint)
            {
                bool flag = false;
                #region CheckMaxBPoint
                foreach (var isub in MaxBPoint)
                {
                    if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    #endregion
                    #region CheckMaxTPoint
                    foreach (var isub in MaxTPoint)
                    {
                        if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                        {
                            flag = true;
                            break;
                        }
                    }
                #endregion
                if (!flag)
                {
                    if (!Extensions.AlmostEqual(item.X, Maxx, 0.5) || !Extensions.AlmostEqual(item.Y, Miny, 0.5))
                    {
                        return false;
                    }
                }
            }
            // Each bottom-right corner must meet a top-right or bottom-left corner, or be the
            // box's bottom-right. In a row of two panels, A (0,0)-(100,100) and B
            // (100,0)-(200,100), every corner either matches or is a box corner, so the check
            // passes.
            foreach (var item in MaxBPoint)
            {
                bool flag = false;
                #region CheckMaxRPoint
                foreach (var isub in MaxRPoint)
                {
                    if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    #endregion
                    #region CheckMaxLPoint
                    foreach (var isub in MaxLPoint)
                    {
                        if (Extensions.AlmostEqual(item.X, isub.X, 0.5) && Extensions.AlmostEqual(item.Y, isub.Y, 0.5))
                        {
                            flag = true;
                            break;
                        }
                    }
                #endregion
                if (!flag)
                {
                    if (!Extensions.AlmostEqual(item.X, Maxx, 0.5) || !Extensions.AlmostEqual(item.Y, Maxy, 0.5))
                    {
                        return false;
                    }
                }
            }

            // left = 0 MaxLPoint
            if (direction == 0)
            {
                // Once the group passed, the members whose edge lies on the same bounding side as
                // the dragged edge are returned. This panel is never in children, so it is not in
                // the list.
                foreach (var item in children)
                {
                    if (Extensions.AlmostEqual(item.Left, Minx, 0.5))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            // top = 1 MaxTPoint
            else if (direction == 1)
            {
                foreach (var item in children)
                {
                    if (Extensions.AlmostEqual(item.Top, Miny, 0.5))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            // right = 2 MaxRPoint
            else if (direction == 2)
            {
                foreach (var item in children)
                {
                    if (Extensions.AlmostEqual(item.Right, Maxx, 0.5))
                    {
                        sameSideChildren.Add(item);
                    }
                }

            }
            // bottom = 3 MaxBPoint
            else if (direction == 3)
            {
                foreach (var item in children)
                {
                    if (Extensions.AlmostEqual(item.Bottom, Maxy, 0.5))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            return true;
        }
        /// Get all the MdiChild that in the group.
        private List<MdiChild> GetGroupOtherChildren(bool stickyOnly = false)
        {
            // Returns an empty list when this panel is in no group, or when the lookup throws, in
            // which case the error is logged.
            List<MdiChild> Children = new List<MdiChild>();
            try
            {
                // With stickyOnly, the result is the members of this group that
                // GetAllStickyChildren returns. Otherwise it is every Container child with the
                // same MdiChildGroupId except this panel.
                if (this.IsGroupMdiChild && stickyOnly)
                {
                    Children = this.GetAllStickyChildren().Where(item => item.MdiChildGroupId == this.MdiChildGroupId).ToList();
                }
                else if (this.IsGroupMdiChild && !stickyOnly)
                {
                    Children = Container.Children.Where(item => item.MdiChildGroupId == this.MdiChildGroupId && item != this).ToList();
                }
            }
            catch (Exception ex)
            {
                #region Log設置
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { (ex.Message + System.Environment.NewLine + ex.StackTrace) });
                #endregion
            }

            return Children;
        }
        #endregion
        /// 如果重疊部分被移除 可填加稍微距離
        private void RemoveCoResizableItemAB(List<MdiChild> before, List<MdiChild> after)
        {
            try
            {
                // Removes from coResizableChildren each panel of before that is missing from
                // after, meaning a neighbour that stopped touching during the step. It does
                // nothing when coResizableChildren is null or empty. An exception, such as from a
                // null before list, is swallowed and coResizableChildren is left as it was.
                if (coResizableChildren == null || coResizableChildren.Count == 0)
                {
                    return;
                }
                foreach (var item in before)
                {
                    if (after.Count == 0 || !after.Contains(item))
                    {
                        coResizableChildren.Remove(item);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
