/*
 * Hosts an MdiChild in its own borderless window and lets a set of such windows snap, stick
 * together and be resized as a group. Two windows count as stuck when an edge of one meets the
 * opposite edge of another under AlmostEqual with Tolerance and their spans overlap by more than a
 * corner. The group toggle stamps one DetachWindowGroupId on every window connected this way, and
 * TrySplitGroup re-partitions the group when windows are closed or torn apart. A resize runs
 * DragStarted, which snapshots the stuck neighbours, then DragDelta for each step, which resizes,
 * pulls neighbours, snaps and moves same-side group members, then DragCompleted, which clears the
 * snapshot. Positions are written, after a short debounce, to a shared file keyed by process id
 * and window hash code, and other processes read that file to find snap lines.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;
using TCoreAPI;
using System.Windows.Media.Converters;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls.Primitives;
using Path = System.IO.Path;
using System.Threading;
using System.Reflection;

namespace WPF.MDI
{
    public partial class DetachWindow : Window
    {
        #region ## Declaration ##
        /// <summary>
        /// Names this process's section in win_position_file; the snap-line readers skip the
        /// section equal to it, so only windows of other running processes are read back from the
        /// file.
        /// </summary>
        private static string pid = Process.GetCurrentProcess().Id.ToString(); // Process ID
        /// <summary>
        /// Empty means the window is not grouped. Members of one group hold the same value, which
        /// is the guid string of the window that started the group or that TrySplitGroup chose for
        /// a split-off part.
        /// </summary>
        public string DetachWindowGroupId { get; set; } = "";
        /// <summary>
        /// Found by name in Window_Loaded and null before that, which is why UpdateAllGroupButton
        /// and Window_Closed test it first.
        /// </summary>
        public ToggleButton groupButton;
        public MdiContainer container;
        /// <summary>
        /// Number shown as the group button's content. A new group takes the next value of the
        /// original container's counter, and TrySplitGroup hands out consecutive values starting
        /// from this window's index.
        /// </summary>
        public int GroupColorIndex = 0;
        /// <summary>
        /// Fixed per window and used as the group id when this window starts a group or heads a
        /// part split off by TrySplitGroup.
        /// </summary>
        readonly Guid guid = Guid.NewGuid();
        public double AttachWidth = -1, AttachHeight = -1;
        /// <summary>
        /// Passed to every AlmostEqual edge and corner comparison in this class, so edges a
        /// fraction apart still count as touching.
        /// </summary>
        internal const double Tolerance = 0.5;
        /// <summary>
        /// Saved by FitScreenHeight before stretching and read back when the fit is toggled off or
        /// cancelled by a top or bottom drag; Window_StateChanged also records the height and width
        /// when maximizing.
        /// </summary>
        public double BeforeFitScreenHeight, BeforeFitScreenWidth, BeforeFitScreenTop, BeforeFitScreenLeft;
        /// <summary>
        /// Window_Loaded fills the height and width from Height and Width when they are still zero
        /// or negative.
        /// </summary>
        public double WindowNormalHeight, WindowNormalWidth, WindowNormalLeft, WindowNormalTop;
        /// <summary>
        /// Union of the neighbours stuck to the dragged sides at drag start. A set keeps a window
        /// stuck on two dragged sides from being held twice; entries are dropped once they stop
        /// touching and the set is cleared on DragCompleted.
        /// </summary>
        private HashSet<DetachWindow> coResizableWindow = new HashSet<DetachWindow>();
        /// <summary>
        /// Per-side snapshots taken in Thumb_DragStarted. DragDelta only pulls windows that are in
        /// both the snapshot and coResizableWindow, and removes a window from its snapshot once it
        /// cannot shrink further.
        /// </summary>
        private List<DetachWindow> dragStartLeftSticky = new List<DetachWindow>();
        private List<DetachWindow> dragStartTopSticky = new List<DetachWindow>();
        private List<DetachWindow> dragStartRightSticky = new List<DetachWindow>();
        private List<DetachWindow> dragStartBottomSticky = new List<DetachWindow>();
        /// <summary>
        /// Null at the start of each drag. The first TryGetResizeableChild result is stored here,
        /// and once it is false the later deltas of the same drag skip both the check and the
        /// same-side group resize.
        /// </summary>
        private bool? _canResizeGroupSameSide = default;
        /// <summary>
        /// One-shot debounce timer for position saves. Its callback runs on a thread-pool thread
        /// while the events that create or reschedule it run on the UI thread, so every access goes
        /// through saveTimerLock.
        /// </summary>
        private Timer saveTimer;
        private readonly object saveTimerLock = new object();
        /// <summary>
        /// Lets Window_Activated skip SaveLastPosition on the first activation and call it on every
        /// later one.
        /// </summary>
        private bool bFirstActivated = true;
        #endregion Declaration

        #region ## Constructor ##
        /// <summary>
        /// The position-save handlers are wired first. Each of the eight resize thumbs then gets
        /// DragStarted, DragDelta and DragCompleted handlers, or it is collapsed when resizing is
        /// off.
        /// </summary>
        public DetachWindow(MdiChild mdiChild)
        {
            InitializeComponent();
            this.MdiChild = mdiChild;
            try
            {
                LocationChanged += DetachWindow_LocationChanged;
                SizeChanged += DetachWindow_SizeChanged;

                // Unsubscribing first leaves each thumb with at most one subscription per handler
                // once the additions below run.
                ResizeLeft.DragStarted -= Thumb_DragStarted;
                ResizeTop.DragStarted -= Thumb_DragStarted;
                ResizeRight.DragStarted -= Thumb_DragStarted;
                ResizeBottom.DragStarted -= Thumb_DragStarted;
                ResizeTopLeft.DragStarted -= Thumb_DragStarted;
                ResizeTopRight.DragStarted -= Thumb_DragStarted;
                ResizeBottomRight.DragStarted -= Thumb_DragStarted;
                ResizeBottomLeft.DragStarted -= Thumb_DragStarted;
                ResizeLeft.DragDelta -= Thumb_DragDelta;
                ResizeTop.DragDelta -= Thumb_DragDelta;
                ResizeRight.DragDelta -= Thumb_DragDelta;
                ResizeBottom.DragDelta -= Thumb_DragDelta;
                ResizeTopLeft.DragDelta -= Thumb_DragDelta;
                ResizeTopRight.DragDelta -= Thumb_DragDelta;
                ResizeBottomRight.DragDelta -= Thumb_DragDelta;
                ResizeBottomLeft.DragDelta -= Thumb_DragDelta;
                ResizeLeft.DragCompleted -= Thumb_DragCompleted;
                ResizeTop.DragCompleted -= Thumb_DragCompleted;
                ResizeRight.DragCompleted -= Thumb_DragCompleted;
                ResizeBottom.DragCompleted -= Thumb_DragCompleted;
                ResizeTopLeft.DragCompleted -= Thumb_DragCompleted;
                ResizeTopRight.DragCompleted -= Thumb_DragCompleted;
                ResizeBottomRight.DragCompleted -= Thumb_DragCompleted;
                ResizeBottomLeft.DragCompleted -= Thumb_DragCompleted;

                // Field initializers run before the constructor body, so EnableResize reads its
                // initializer value here. Assigning it after construction does not rewire or hide
                // the thumbs; DisableDragChangeSize does that job instead.
                if (EnableResize)
                {
                    ResizeLeft.DragStarted += Thumb_DragStarted;
                    ResizeTop.DragStarted += Thumb_DragStarted;
                    ResizeRight.DragStarted += Thumb_DragStarted;
                    ResizeBottom.DragStarted += Thumb_DragStarted;
                    ResizeTopLeft.DragStarted += Thumb_DragStarted;
                    ResizeTopRight.DragStarted += Thumb_DragStarted;
                    ResizeBottomRight.DragStarted += Thumb_DragStarted;
                    ResizeBottomLeft.DragStarted += Thumb_DragStarted;
                    ResizeLeft.DragDelta += Thumb_DragDelta;
                    ResizeTop.DragDelta += Thumb_DragDelta;
                    ResizeRight.DragDelta += Thumb_DragDelta;
                    ResizeBottom.DragDelta += Thumb_DragDelta;
                    ResizeTopLeft.DragDelta += Thumb_DragDelta;
                    ResizeTopRight.DragDelta += Thumb_DragDelta;
                    ResizeBottomRight.DragDelta += Thumb_DragDelta;
                    ResizeBottomLeft.DragDelta += Thumb_DragDelta;
                    ResizeLeft.DragCompleted += Thumb_DragCompleted;
                    ResizeTop.DragCompleted += Thumb_DragCompleted;
                    ResizeRight.DragCompleted += Thumb_DragCompleted;
                    ResizeBottom.DragCompleted += Thumb_DragCompleted;
                    ResizeTopLeft.DragCompleted += Thumb_DragCompleted;
                    ResizeTopRight.DragCompleted += Thumb_DragCompleted;
                    ResizeBottomRight.DragCompleted += Thumb_DragCompleted;
                    ResizeBottomLeft.DragCompleted += Thumb_DragCompleted;
                }
                else
                {
                    // Collapsed thumbs take no mouse input, so the window can only be sized in
                    // code.
                    ResizeLeft.Visibility = Visibility.Collapsed;
                    ResizeTop.Visibility = Visibility.Collapsed;
                    ResizeRight.Visibility = Visibility.Collapsed;
                    ResizeBottom.Visibility = Visibility.Collapsed;
                    ResizeTopLeft.Visibility = Visibility.Collapsed;
                    ResizeTopRight.Visibility = Visibility.Collapsed;
                    ResizeBottomRight.Visibility = Visibility.Collapsed;
                    ResizeBottomLeft.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the window is still created, possibly with
                // only some handlers attached.
                Func.SystemLogger(Define.LogStatus.Error, null, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
        }
        public MdiChild MdiChild { get; private set; }
        /// <summary>
        /// Built from ActualHeight and ActualWidth, which WPF updates only after layout. Right
        /// after Height or Width is assigned, Bottom and Right can still reflect the old size.
        /// </summary>
        public double Bottom
        {
            get { return Top + this.ActualHeight; }
        }

        public double Right
        {
            get { return Left + this.ActualWidth; }
        }
        /// <summary>
        /// Every sticky and group lookup relies on this test; both ungrouped windows and group
        /// members compare their ids directly elsewhere, so two ungrouped windows also hold "equal"
        /// ids.
        /// </summary>
        public bool IsGroupDetachWindow
        {
            get { return !string.IsNullOrEmpty(DetachWindowGroupId); }
        }
        /// <summary>
        /// Hides the inherited property but reads and writes the same WindowStateProperty, so
        /// callers get the same value through either type.
        /// </summary>
        public new WindowState WindowState
        {
            get { return (System.Windows.WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }



        #region ## Remember last position ##

        /// <summary>
        /// Size and location events both go through one debounced timer, so a burst of changes
        /// during a drag ends in a single write.
        /// </summary>
        private void DetachWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        private void DetachWindow_LocationChanged(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        /// <summary>
        /// The first change schedules a save 300 ms later; each later change before it fires pushes
        /// it to 500 ms after that change, and period 0 makes it one-shot. Changes at 0, 100 and
        /// 200 ms give a single save at about 700 ms.
        /// </summary>
        private void StartSaveWinPositionTimer()
        {
            lock (saveTimerLock)
            {
            if (saveTimer == null)
            {
                saveTimer = new Timer(SaveWinPosition, null, 300, 0);
            }
            else
            {
                saveTimer.Change(500, 0);
            }
            }
        }

        /// <summary>
        /// Disposing and nulling the timer under the lock lets the next change create a new one.
        /// The rest is sent to the dispatcher because Top, Left and the size may only be read on
        /// the UI thread.
        /// </summary>
        private void SaveWinPosition(object state)
        {
            lock (saveTimerLock)
            {
            if (saveTimer != null)
            {
                saveTimer.Dispose();
                saveTimer = null;
            }
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // No save while the child reports IsPrepare; with no MdiChild at all the save
                // still runs.
                if (this.MdiChild == null || !this.MdiChild.IsPrepare)
                {
                    // The value is "Top,Bottom,Left,Right" under the key of this window's hash
                    // code in this process's section. The snap-line readers take fields 0 and 1 as
                    // horizontal lines and fields 2 and 3 as vertical lines.
                    Util.WriteString(pid, this.GetHashCode().ToString(), Top + "," + Bottom + "," + Left + "," + Right, win_position_file, "utf-8");
                    SaveLastPosition();
                }
            }));
        }

        /// <summary>
        /// Applies only to children whose first region type name contains "FlashOrderBox" and that
        /// are not preparing. It records Left and Top, each shifted by positionShift, in the
        /// child's lastPosition.
        /// </summary>
        private void SaveLastPosition()
        {
            if (this.MdiChild != null && this.MdiChild.RegionTypeList != null && this.MdiChild.RegionTypeList[0].Name.Contains("FlashOrderBox") && !this.MdiChild.IsPrepare)
            {
                MdiChild.lastPosition.X = this.Left + MdiChild.positionShift;
                MdiChild.lastPosition.Y = this.Top + MdiChild.positionShift ;
            }
        }
        #endregion Remember last position
        public bool EnableResize = true;
        /// <summary>
        /// Disables the thumbs but leaves them visible and their handlers attached;
        /// Window_StateChanged may change their visibility later but not IsEnabled.
        /// </summary>
        public void DisableDragChangeSize()
        {
            this.ResizeLeft.IsEnabled = false;
            this.ResizeTop.IsEnabled = false;
            this.ResizeRight.IsEnabled = false;
            this.ResizeBottom.IsEnabled = false;
            this.ResizeTopLeft.IsEnabled = false;
            this.ResizeTopRight.IsEnabled = false;
            this.ResizeBottomRight.IsEnabled = false;
            this.ResizeBottomLeft.IsEnabled = false;
        }
        #endregion Constructor
        ///////////////////////////////////////
        #region ## Method event ##
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The button lives in the window's visual tree rather than as a named field, so it is
            // found by walking the tree, and the first ToggleButton named GroupButton wins.
            foreach (var child in FindVisualChildren<ToggleButton>(this))
            {
                if (child.Name == "GroupButton")
                {
                    groupButton = child;
                    break;
                }
            }
            // The button starts collapsed; UpdateAllGroupButton decides whether it appears.
            if (groupButton != null)
            {
                groupButton.Visibility = Visibility.Collapsed;
                groupButton.Unchecked += GroupButton_Unchecked;
                groupButton.Checked += GroupButton_Checked;
                groupButton.IsVisibleChanged +=GroupButton_IsVisibleChanged;
                // A window that already carries a group id shows its index and becomes checked.
                // GroupButton_Checked then returns at once because the id is non-empty, so no new
                // group is started.
                if (!string.IsNullOrEmpty(DetachWindowGroupId))
                {
                    groupButton.Content = GroupColorIndex;
                    groupButton.IsChecked = true;
                }
            }
            // A size restored before loading is kept; otherwise the XAML size becomes the normal
            // size.
            if(WindowNormalHeight <= 0)
            {
                WindowNormalHeight = this.Height;
            }
            if(WindowNormalWidth <= 0)
            {
                WindowNormalWidth = this.Width;
            }
            // Refreshes every window's button, since this window may now be stuck to others.
            UpdateAllGroupButton();
        }
        /// <summary>
        /// Unhooks the button and removes this window from both lists before TrySplitGroup runs.
        /// The regrouping then sees only the remaining windows, so members that were linked only
        /// through this one become separate groups or leave the group. Finally a null value is
        /// written for this window's key in the position file.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (groupButton != null)
            {
                groupButton.Unchecked -= GroupButton_Unchecked;
                groupButton.Checked -= GroupButton_Checked;
                groupButton.IsVisibleChanged -= GroupButton_IsVisibleChanged;
                groupButton.Visibility = Visibility.Collapsed;
            }

            MdiChild.ori_mdiContainer.list_detach_window.Remove(this);
            MdiChild.list_all_detachWindow.Remove(this);
            TrySplitGroup();
            UpdateAllGroupButton();

            Util.WriteString(pid, this.GetHashCode().ToString(), null, win_position_file, "utf-8");
        }

        /// <summary>
        /// When the button hides and no other window shares the group id, unchecking it fires
        /// GroupButton_Unchecked, which clears this window's id. A lone window therefore does not
        /// stay in a group after its button disappears.
        /// </summary>
        private void GroupButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = (bool)e.NewValue;
            if(!visible)
            {
                var gb = sender as ToggleButton;
                if (gb != null)
                {
                    if (gb.Visibility != Visibility.Visible)
                    {
                        var gs = GetGroupOtherWindow();
                        if (gs.Count == 0)
                        {
                            gb.IsChecked = false;
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Starts a group from every window transitively stuck to this one. Already grouped windows
        /// are ignored by the early return, which also ends the re-entry caused when the loop below
        /// checks other members' buttons.
        /// </summary>
        private void GroupButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.DetachWindowGroupId))
            {
                return;
            }
            var container = MdiChild.ori_mdiContainer;
            // Pre-increment, so each new group takes the container's next counter value, and the
            // counter is shared by all windows of that container.
            GroupColorIndex = ++container.GroupColorIndex;
            DetachWindowGroupId = guid.ToString();
            var sticky = GetAllStickyWindow();
            var gbButton = sender as ToggleButton;
            gbButton.Content = GroupColorIndex;
            // Connected windows that are unchecked and ungrouped take this group's id and index.
            // Windows already checked, or already in another group, keep their own.
            foreach (var st in sticky)
            {
                if (st.groupButton == null)
                {
                    continue;
                }
                if (st.groupButton.IsChecked != gbButton.IsChecked)
                {
                    if (string.IsNullOrEmpty(st.DetachWindowGroupId))
                    {
                        st.DetachWindowGroupId = DetachWindowGroupId;
                        st.GroupColorIndex = this.GroupColorIndex;
                        st.groupButton.Content = GroupColorIndex;
                    }
                }
            }
            // The ids are set in the first loop before any button is checked here. Checking fires
            // each member's Checked handler, which then sees a non-empty id and returns instead of
            // starting a group of its own.
            foreach (var st in sticky)
            {
                if (st.groupButton == null)
                {
                    continue;
                }
                if (st.groupButton.IsChecked != gbButton.IsChecked)
                {
                    st.groupButton.IsChecked = gbButton.IsChecked;
                }
            }
        }

        /// <summary>
        /// Dissolves the group: every member with the same id, stuck or not, loses the id, its
        /// button is unchecked, and a maximized member returns to Normal.
        /// </summary>
        private void GroupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.DetachWindowGroupId))
            {
                return;
            }

            // The id of each member is cleared before its button is unchecked, so the Unchecked
            // handler it fires returns at once at the empty-id check and does not recurse.
            var gbs = GetGroupOtherWindow();
            foreach (var gb in gbs)
            {
                gb.DetachWindowGroupId = "";
                gb.groupButton.IsChecked = false;
                if (gb.WindowState == WindowState.Maximized)
                {
                    gb.WindowState = WindowState.Normal;
                }
            }

            DetachWindowGroupId = "";
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            UpdateAllGroupButton();
        }

        /// <summary>
        /// Finds all descendants of a given item in the visual tree that are of the given type.
        /// </summary>
        /// <param name="depObj">The item whose descendants are searched.</param>
        /// <typeparam name="T">The type of the queried items.</typeparam>
        /// <returns>All descendants that match the submitted type parameter.</returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first: a matching node is yielded before its descendants, and non-matching
            // nodes are still searched, so nested matches are found too.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Each branch runs when the thumb's Tag contains its letter, in the order top, left,
        /// bottom, right, so a tag with two letters resizes two sides in one delta. Every branch
        /// works out the new edge, pulls stuck neighbours, snaps to a nearby line, shifts group
        /// members that share the edge, and then applies the size.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                var tag = (string)((Thumb)sender).Tag;
                // Stuck group members before this delta; the count is compared at the end to
                // detect a member that was pulled apart.
                var groupOtherWin = GetGroupOtherWindow(true);
                bool need_read_file = false;
                try
                {
                    // prev_drag_win is static, so the first delta of a drag, or a drag by a
                    // different window, clears the cached snap lines and makes the closest-line
                    // lookups rebuild them from the screens and the file. Later deltas of the same
                    // drag reuse the cache.
                    if (GetHashCode().ToString() != prev_drag_win)
                    {
                        list_alignmentHeightList.Clear();
                        list_alignmentWidthList.Clear();
                        prev_drag_win = GetHashCode().ToString();
                        need_read_file = true;
                    }
                }
                catch (System.Exception)
                {
                }
                // changing top
                if (tag.Contains("T"))
                {
                    // A top drag on a fit-to-height window only cancels the fit, restoring the
                    // saved height and ending this delta; the next delta resizes normally.
                    if (this.MdiChild.IsFitScreenHeight)
                    {
                        this.MdiChild.IsFitScreenHeight = false;
                        this.Height = BeforeFitScreenHeight;
                        this.MdiChild.ChangeDetachGroupFitScreenHeight();
                        return;
                    }
                    var oriHeight = this.Height;
                    // A top drag with VerticalChange -20 on an ActualHeight of 300 gives 320,
                    // clamped to MinHeight..MaxHeight. Top then moves by the old Height minus the
                    // new height, so 300 - 320 moves it up 20 and the bottom stays put.
                    var height = Math.Min(Math.Max(this.MinHeight, this.ActualHeight - e.VerticalChange), this.MaxHeight);
                    var top = Top;
                    top += oriHeight - height;
                    // Neighbours above share this window's top edge. In a group, if any of them
                    // would fall below its MinHeight, this window's top is held at that
                    // neighbour's bottom and its height kept, so the drag stops instead of
                    // overlapping.
                    if (coResizableWindow != null && dragStartTopSticky != null)
                    {
                        var dragSticky = coResizableWindow.Where(i => dragStartTopSticky.Contains(i));
                        if (IsGroupDetachWindow)
                        {
                            foreach (var i in dragSticky)
                            {
                                if (i.Height + e.VerticalChange < i.MinHeight)
                                {
                                    top = i.Bottom;
                                    height = oriHeight;
                                }
                            }
                        }
                        // A neighbour that cannot shrink further is pinned at MinHeight and
                        // dropped from the snapshot, so it is no longer pulled. Any other
                        // neighbour with the same group id (including two empty ids) follows the
                        // edge and is clipped so its bottom does not pass the new top.
                        foreach (var i in dragSticky)
                        {
                            if (i.Height + e.VerticalChange < i.MinHeight)
                            {
                                dragStartTopSticky.Remove(i);
                                i.Height = i.MinHeight;
                            }
                            else if (!(i.DetachWindowGroupId != DetachWindowGroupId))
                            {
                                i.Height += e.VerticalChange;
                                if (i.Top + i.Height > top)
                                {
                                    i.Height = top - i.Top;
                                }
                            }
                        }
                    }
                    {
                        // Snaps the top to the closest working-area top or bottom, or to another
                        // process's saved window top or bottom. With top 103, a line at 100 and a
                        // StickyDistance of 10, top becomes 100 and height grows by 3, so the
                        // bottom stays put.
                        var newTop = GetDetachWindowHorizontalCloset(top, need_read_file);
                        if (Math.Abs(top - newTop) < MdiChild.StickyDistance)
                        {
                            height = top + height - newTop;
                            top = newTop;
                        }
                    }
                    {
                        // If this window is on the group's outer top edge and the group passes the
                        // corner check, members sharing that edge move with it. The shift is the
                        // top's change, reduced so that no member drops below MinHeight: moving
                        // the top down 30 with a member of height 120 and MinHeight 100 shifts
                        // everything by only 20.
                        var resizeableChild = new List<DetachWindow>();
                        if (!_canResizeGroupSameSide.HasValue || _canResizeGroupSameSide == true)
                        {
                            _canResizeGroupSameSide = TryGetResizeableChild(1, out resizeableChild);
                        }
                        if(_canResizeGroupSameSide == true)
                        {
                            double newHeight = top - Top;
                            foreach (var child in resizeableChild)
                            {
                                if (child.Height - (top - Top) < child.MinHeight)
                                {
                                    newHeight = Math.Min(newHeight, child.Height - child.MinHeight);
                                }
                            }
                            foreach (var child in resizeableChild)
                            {
                                child.Top += newHeight;
                                child.Height -= newHeight;
                            }
                        }
                    }
                    // Top is assigned before Height so the bottom edge lands where it was
                    // computed.
                    this.Top = top;
                    this.Height = height;
                }
                // changing left
                if (tag.Contains("L"))
                {
                    // Left-edge mirror of the top branch: HorizontalChange -15 on an ActualWidth
                    // of 200 gives 215, and left moves by 200 - 215, so the right edge stays
                    // fixed.
                    var oriWidth = this.Width;
                    var width = Math.Min(Math.Max(this.MinWidth, this.ActualWidth - e.HorizontalChange), this.MaxWidth);
                    var left = Left;
                    left += oriWidth - width;
                    if (coResizableWindow != null && dragStartLeftSticky != null)
                    {
                        // Neighbours on the left share this window's left edge. In a group, a
                        // neighbour that would drop below MinWidth pins this window's left at that
                        // neighbour's right and keeps its width.
                        var dragSticky = coResizableWindow.Where(i => dragStartLeftSticky.Contains(i));
                        if (IsGroupDetachWindow)
                        {
                            foreach (var i in dragSticky)
                            {
                                if (i.Width + e.HorizontalChange < i.MinWidth)
                                {
                                    left = i.Right;
                                    width = oriWidth;
                                }
                            }
                        }
                        // A neighbour that cannot shrink further is pinned at MinWidth and
                        // released from the snapshot; neighbours with the same id widen by the
                        // change and are clipped at the new left edge.
                        foreach (var i in dragSticky)
                        {
                            if (i.Width + e.HorizontalChange < i.MinWidth)
                            {
                                dragStartLeftSticky.Remove(i);
                                i.Width = i.MinWidth;
                            }
                            else if (!(i.DetachWindowGroupId != DetachWindowGroupId))
                            {
                                i.Width += e.HorizontalChange;
                                if (i.Left + i.Width > left)
                                {
                                    i.Width = left - i.Left;
                                }
                            }
                        }
                    }

                    {
                        // Snaps the left edge to the closest working-area side or other-process
                        // window side within StickyDistance, changing the width so the right edge
                        // stays fixed.
                        var newLeft = GetDetachWindowVerticalCloset(left, need_read_file);
                        if (Math.Abs(left - newLeft) < MdiChild.StickyDistance)
                        {
                            width = left + width - newLeft;
                            left = newLeft;
                        }
                    }
                    {
                        // Group members sharing the outer left edge shift with it; the shift is
                        // reduced so that none drops below MinWidth, as in the top branch.
                        var resizeableChild = new List<DetachWindow>();
                        if (!_canResizeGroupSameSide.HasValue || _canResizeGroupSameSide == true)
                        {
                            _canResizeGroupSameSide = TryGetResizeableChild(0, out resizeableChild);
                        }
                        if (_canResizeGroupSameSide == true)
                        {
                            double newWidth = left - Left;
                            foreach (var child in resizeableChild)
                            {
                                if (child.Width - (left - Left) < child.MinWidth)
                                {
                                    newWidth = Math.Min(newWidth, child.Width - child.MinWidth);
                                }
                            }
                            foreach (var child in resizeableChild)
                            {
                                child.Left += newWidth;
                                child.Width -= newWidth;
                            }
                        }
                        // Left and Width are applied only after all neighbours and members have
                        // been adjusted.
                        this.Left = left;
                        this.Width = width;
                    }
                }
                // A bottom drag on a fit-to-height window only cancels the fit, restoring the
                // saved Top and ending this delta.
                if (tag.Contains("B"))
                {
                    if (this.MdiChild.IsFitScreenHeight)
                    {
                        this.MdiChild.IsFitScreenHeight = false;
                        this.Top = BeforeFitScreenTop;
                        this.MdiChild.ChangeDetachGroupFitScreenHeight();
                        return;
                    }
                    var bottom = Top + this.Height;
                    var height = this.Height;
                    var oriHeight = this.Height;
                    // Bottom-edge drag: VerticalChange 25 on an ActualHeight of 300 gives 325,
                    // clamped to MinHeight..MaxHeight, with Top unchanged.
                    height = Math.Min(Math.Max(this.MinHeight, this.ActualHeight + e.VerticalChange), this.MaxHeight);
                    bottom = Top + height;
                    // Neighbours below share this window's bottom edge. In a group, one that would
                    // drop below MinHeight fixes this window's bottom at that neighbour's top and
                    // keeps the old height.
                    if (coResizableWindow != null && dragStartBottomSticky != null)
                    {
                        var dragSticky = coResizableWindow.Where(i => dragStartBottomSticky.Contains(i));
                        if (IsGroupDetachWindow)
                        {
                            foreach (var i in dragSticky)
                            {
                                if (i.Height - e.VerticalChange < i.MinHeight)
                                {
                                    bottom = i.Top;
                                    height = oriHeight;
                                }
                            }
                        }
                        // A neighbour below moves its top by the change and keeps its bottom. Its
                        // top cannot rise above this window's Top plus MinHeight: with this Top
                        // 100 and MinHeight 80, its top stops at 180. Its height is then
                        // recomputed from the saved bottom.
                        foreach (var i in dragSticky)
                        {
                            if (i.Height - e.VerticalChange < i.MinHeight)
                            {
                                dragStartBottomSticky.Remove(i);
                                i.Height = i.MinHeight;
                            }
                            else if (!(i.DetachWindowGroupId != DetachWindowGroupId))
                            {
                                var originalBottom = i.Top + i.Height;
                                if (i.Top + e.VerticalChange > this.Top + this.MinHeight)
                                {
                                    i.Top += e.VerticalChange;
                                }
                                else
                                {
                                    i.Top = this.Top + this.MinHeight;
                                }
                                i.Height = originalBottom - i.Top;
                            }
                        }
                    }
                    {
                        // Snapping keeps Top and sets the height so the bottom lands on the
                        // closest line within StickyDistance.
                        var newBottom = GetDetachWindowHorizontalCloset(bottom,  need_read_file);
                        if (Math.Abs(bottom - newBottom) < MdiChild.StickyDistance)
                        {
                            height = newBottom - this.Top;
                        }
                    }
                    {
                        // Members on the group's outer bottom edge grow by the same change. A
                        // shrink is limited so none drops below MinHeight: a change of -30 with a
                        // member of height 110 and MinHeight 100 becomes -10.
                        var resizeableChild = new List<DetachWindow>();
                        if (!_canResizeGroupSameSide.HasValue || _canResizeGroupSameSide == true)
                        {
                            _canResizeGroupSameSide = TryGetResizeableChild(3, out resizeableChild);
                        }
                        if (_canResizeGroupSameSide == true)
                        {
                            double newHeight = height - this.Height;
                            foreach (var child in resizeableChild)
                            {
                                if (child.Height + (height - this.Height) < child.MinHeight)
                                {
                                    newHeight = Math.Max(newHeight, child.MinHeight - child.Height);
                                }
                            }
                            foreach (var child in resizeableChild)
                            {
                                child.Height += newHeight;
                            }
                        }
                        this.Height = height;
                    }
                }
                // Right-edge mirror of the bottom branch, with widths and HorizontalChange.
                if (tag.Contains("R"))
                {
                    var right = this.Left + this.Width;
                    var width = this.Width;
                    var oriWidth = this.Width;
                    width = Math.Min(Math.Max(this.MinWidth, this.ActualWidth + e.HorizontalChange), this.MaxWidth);
                    right = Left + width;
                    if (coResizableWindow != null && dragStartRightSticky != null)
                    {
                        // Neighbours on the right share this window's right edge. A grouped
                        // neighbour that would drop below MinWidth keeps this window at its old
                        // width.
                        var dragSticky = coResizableWindow.Where(i => dragStartRightSticky.Contains(i));
                        if (IsGroupDetachWindow)
                        {
                            foreach (var i in dragSticky)
                            {
                                if (i.Width - e.HorizontalChange < i.MinWidth)
                                {
                                    right = i.Left;
                                    width = oriWidth;
                                }
                            }
                        }
                        // A neighbour on the right moves its left by the change and keeps its
                        // right edge, but its left cannot pass this window's Left plus MinWidth.
                        foreach (var i in dragSticky)
                        {
                            if (i.Width - e.HorizontalChange < i.MinWidth)
                            {
                                dragStartRightSticky.Remove(i);
                                i.Width = i.MinWidth;
                            }
                            else if (!(i.DetachWindowGroupId != DetachWindowGroupId))
                            {
                                var oriRight = i.Left + i.Width;
                                if (i.Left + e.HorizontalChange > this.Left + this.MinWidth)
                                {
                                    i.Left += e.HorizontalChange;
                                }
                                else
                                {
                                    i.Left = this.Left + this.MinWidth;
                                }
                                i.Width = oriRight - i.Left;
                            }
                        }
                    }
                    {
                        // Snaps the right edge to the closest vertical line within StickyDistance
                        // while Left stays fixed.
                        var newRight = GetDetachWindowVerticalCloset(right,  need_read_file);
                        if (Math.Abs(right - newRight) < MdiChild.StickyDistance)
                        {
                            width = newRight - Left;
                        }
                    }
                    {
                        // Members on the group's outer right edge widen by the same change, and a
                        // shrink is limited by the member closest to its MinWidth.
                        var resizeableChild = new List<DetachWindow>();
                        if (!_canResizeGroupSameSide.HasValue || _canResizeGroupSameSide == true)
                        {
                            _canResizeGroupSameSide = TryGetResizeableChild(2, out resizeableChild);
                        }
                        if (_canResizeGroupSameSide == true)
                        {
                            double newWidth = width - this.Width;
                            foreach (var child in resizeableChild)
                            {
                                if (child.Width + (width - Width) < child.MinWidth)
                                {
                                    newWidth = Math.Max(newWidth, child.MinWidth - child.Width);
                                }
                            }
                            foreach (var child in resizeableChild)
                            {
                                child.Width += newWidth;
                            }
                        }
                    }
                    this.Width = width;
                }
                // A changed count of stuck group members means the drag tore the group apart, so
                // it is re-partitioned into connected parts.
                if (groupOtherWin.Count != GetGroupOtherWindow(true).Count)
                {
                    TrySplitGroup();
                }
                // Windows that were stuck at drag start but no longer touch the matching side
                // leave coResizableWindow, so later deltas stop pulling them.
                RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyWindow());
                RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyWindow());
                RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyWindow());
                RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyWindow());
                UpdateAllGroupButton();
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
        }

        /// <summary>
        /// Ends a drag: clears the neighbour snapshots and the per-window snap-line caches, and
        /// resets prev_drag_win so the next drag, even by this same window, reads the screens and
        /// the file again.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            coResizableWindow?.Clear();
            dragStartLeftSticky?.Clear();
            dragStartTopSticky?.Clear();
            dragStartRightSticky?.Clear();
            dragStartBottomSticky?.Clear();
            try
            {
                list_alignmentHeightList.Clear();
                list_alignmentWidthList.Clear();
                prev_drag_win = "";
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Snapshots the stuck neighbours on each side named in the Tag and adds them to
        /// coResizableWindow, then clears the cached group-resize result so the first delta checks
        /// again.
        /// </summary>
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                var tag = (string)((Thumb)sender).Tag;
                if (tag.Contains("T"))
                {
                    dragStartTopSticky = GetTopStickyWindow();
                    foreach (var i in dragStartTopSticky)
                    {
                        coResizableWindow.Add(i);
                    }
                }
                if (tag.Contains("L"))
                {
                    dragStartLeftSticky = GetLeftStickyWindow();
                    foreach (var i in dragStartLeftSticky)
                    {
                        coResizableWindow.Add(i);
                    }
                }
                if (tag.Contains("B"))
                {
                    dragStartBottomSticky = GetBottomStickyWindow();
                    foreach (var i in dragStartBottomSticky)
                    {
                        coResizableWindow.Add(i);
                    }
                }
                if (tag.Contains("R"))
                {
                    dragStartRightSticky = GetRightStickyWindow();
                    foreach (var i in dragStartRightSticky)
                    {
                        coResizableWindow.Add(i);
                    }
                }
                _canResizeGroupSameSide = default;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
        }

        /// <summary>
        /// Collects windows whose right edge meets this window's left edge and whose vertical span
        /// overlaps it. Touching only at a corner does not count: with this window from 100 to 300
        /// and another with its top at 300, the bottom-to-top match excludes it.
        /// </summary>
        private List<DetachWindow> GetLeftStickyWindow()
        {
            var result = new List<DetachWindow>();
            try
            {
                // For a Window, GetWindow returns the window itself, so this comparison skips this
                // window in the container's list.
                var childWin = Window.GetWindow(this);
                foreach (var win in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (childWin == win)
                        continue;
                    // Strict comparisons let a window touching at exactly the top or bottom
                    // through; the AlmostEqual checks below then exclude such corner contact.
                    if (Top > win.Bottom)
                        continue;
                    if (Bottom < win.Top)
                        continue;
                    if (Left.AlmostEqual(win.Right, Tolerance))
                    {
                        if (!Top.AlmostEqual(win.Bottom, Tolerance))
                        {
                            if (!Bottom.AlmostEqual(win.Top, Tolerance))
                            {
                                result.Add(win);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
            return result;
        }
        /// <summary>
        /// Top-side counterpart: windows whose bottom meets this window's top and whose horizontal
        /// span overlaps, excluding windows that touch only at a corner.
        /// </summary>
        private List<DetachWindow> GetTopStickyWindow()
        {
            var result = new List<DetachWindow>();
            try
            {
                var childWin = Window.GetWindow(this);
                foreach (var win in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (childWin == win)
                        continue;
                    if (Left > win.Right)
                        continue;
                    if (Right < win.Left)
                        continue;
                    if (Top.AlmostEqual(win.Bottom, Tolerance))
                    {
                        if (!Right.AlmostEqual(win.Left, Tolerance))
                        {
                            if (!Left.AlmostEqual(win.Right, Tolerance))
                            {
                                result.Add(win);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
            return result;
        }
        /// <summary>
        /// Right-side counterpart: windows whose left edge meets this window's right edge, with the
        /// same overlap and corner rules as the left side.
        /// </summary>
        private List<DetachWindow> GetRightStickyWindow()
        {
            var result = new List<DetachWindow>();
            try
            {
                var childWin = Window.GetWindow(this);
                foreach (var win in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (childWin == win)
                        continue;
                    if (Top > win.Bottom)
                        continue;
                    if (Bottom < win.Top)
                        continue;
                    if (Right.AlmostEqual(win.Left, Tolerance))
                    {
                        if (!Top.AlmostEqual(win.Bottom, Tolerance))
                        {
                            if (!Bottom.AlmostEqual(win.Top, Tolerance))
                            {
                                result.Add(win);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
            return result;
        }
        /// <summary>
        /// Bottom-side counterpart: windows whose top meets this window's bottom, with the same
        /// overlap and corner rules as the top side.
        /// </summary>
        private List<DetachWindow> GetBottomStickyWindow()
        {
            var result = new List<DetachWindow>();
            try
            {
                var childWin = Window.GetWindow(this);
                foreach (var win in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (childWin == win)
                        continue;
                    if (Left > win.Right)
                        continue;
                    if (Right < win.Left)
                        continue;
                    if (Bottom.AlmostEqual(win.Top, Tolerance))
                    {
                        if (!Right.AlmostEqual(win.Left, Tolerance))
                        {
                            if (!Left.AlmostEqual(win.Right, Tolerance))
                            {
                                result.Add(win);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
            return result;
        }

        /// <summary>
        /// Other members of this window's group. With stickyOnly, only members reachable through
        /// chains of stuck windows are returned; otherwise every window in the container's list
        /// with the same id. The list is empty for an ungrouped window or after a logged error.
        /// </summary>
        public List<DetachWindow> GetGroupOtherWindow(bool stickyOnly = false)
        {
            var list = new List<DetachWindow>();
            try
            {
                if (IsGroupDetachWindow)
                {
                    if (stickyOnly)
                    {
                        list = GetAllStickyWindow().Where(item => item.DetachWindowGroupId == DetachWindowGroupId && item != this).ToList();
                    }
                    else
                    {
                        list = MdiChild.ori_mdiContainer.list_detach_window.Where(item => item.DetachWindowGroupId == DetachWindowGroupId && item != this).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
            return list;
        }
        /// <summary>
        /// Re-partitions the group after windows were closed or pulled apart; it acts only when at
        /// least two other members remain. For each member not yet visited it takes that member's
        /// stuck same-group set: an empty set ungroups the member, a set smaller than the other
        /// members makes it and its set a new group, and a set covering all others changes nothing.
        /// </summary>
        private void TrySplitGroup()
        {
            try
            {
                var result = GetGroupOtherWindow();
                var traversed = new List<DetachWindow>();
                if (result.Count >= 2)
                {
                    // Split-off parts get consecutive indexes starting at this window's index. If
                    // B and C stay stuck and D drifts off, B and C share B's guid and this index,
                    // and D is ungrouped.
                    int colorIndex = GroupColorIndex;
                    foreach (var item in result.ToList())
                    {
                        if (!traversed.Contains(item))
                        {
                            var connection = item.GetGroupOtherWindow(true);
                            traversed.Add(item);
                            traversed.AddRange(connection);
                            // A member with no stuck group-mates leaves the group, its button is
                            // unchecked, and if maximized it returns to Normal.
                            if (connection.Count() == 0)
                            {
                                item.DetachWindowGroupId = "";
                                item.groupButton.IsChecked = false;
                                if (item.WindowState == WindowState.Maximized)
                                {
                                    item.WindowState = WindowState.Normal;
                                }

                            }
                            else if (connection.Count() != result.Count - 1)
                            {
                                // The new id is set on the head member before its mates, and each
                                // later GetGroupOtherWindow call reads the ids current at that
                                // moment, so members already split off no longer match this
                                // window's old id.
                                item.DetachWindowGroupId = item.guid.ToString();
                                item.groupButton.Content = colorIndex;
                                foreach (var ctd in connection)
                                {
                                    ctd.DetachWindowGroupId = item.DetachWindowGroupId;
                                    ctd.groupButton.Content = colorIndex;
                                }
                                colorIndex++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        ///      Collects all windows that are directly or indirectly stuck to this window.
        /// </summary>
        /// <param name="result">The windows found so far.</param>
        /// <param name="passedWindow">The window current travelling pass.</param>
        public void GetAllStickyWindowHelper (List<DetachWindow> result, List<DetachWindow> passedWindow)
        {
            // Depth-first walk over stuck neighbours on all four sides. passedWindow holds visited
            // windows and each window is added to it on entry, so cycles end and no window is
            // added to the result twice. This window itself is never added to the result.
            try
            {
                if (passedWindow.Any(i => i == this))
                    return;
                passedWindow.Add(this);
                foreach (var item in GetLeftStickyWindow())
                {
                    if (passedWindow.Any(i => i == item))
                        continue;
                    else
                    {
                        {
                            result.Add(item);
                            item.GetAllStickyWindowHelper(result, passedWindow);
                        }
                    }

                }
                foreach (var item in GetTopStickyWindow())
                {
                    if (passedWindow.Any(i => i == item))
                        continue;
                    else
                    {
                        {
                            result.Add(item);
                            item.GetAllStickyWindowHelper(result, passedWindow);
                        }
                    }

                }
                foreach (var item in GetRightStickyWindow())
                {
                    if (passedWindow.Any(i => i == item))
                        continue;
                    else
                    {
                        {
                            result.Add(item);
                            item.GetAllStickyWindowHelper(result, passedWindow);
                        }
                    }

                }
                foreach (var item in GetBottomStickyWindow())
                {
                    if (passedWindow.Any(i => i == item))
                        continue;
                    else
                    {
                        {
                            result.Add(item);
                            item.GetAllStickyWindowHelper(result, passedWindow);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
        }

        /// <summary>
        /// All windows transitively stuck to this one, excluding this window; used to form a new
        /// group and by GetGroupOtherWindow.
        /// </summary>
        public List<DetachWindow> GetAllStickyWindow()
        {
            var result = new List<DetachWindow>();
            GetAllStickyWindowHelper(result, new List<DetachWindow>());
            return result;
        }
        /// <summary>
        /// Only the directly stuck neighbours, in left, top, right, bottom order, with no
        /// transitive walk.
        /// </summary>
        public List<DetachWindow> GetAllAroundStickyWindow()
        {
            var result = new List<DetachWindow>();
            result.AddRange(GetLeftStickyWindow());
            result.AddRange(GetTopStickyWindow());
            result.AddRange(GetRightStickyWindow());
            result.AddRange(GetBottomStickyWindow());
            return result;
        }

        /// <summary>
        /// Removes from coResizableWindow each window in the start-of-drag list that is no longer
        /// in the current list. It does nothing when the set is already empty.
        /// </summary>
        private void RemoveCoResizableItemAB(List<DetachWindow> before, List<DetachWindow> after)
        {
            if (this.coResizableWindow == null || this.coResizableWindow.Count == 0)
            {
                return;
            }
            foreach (var item in before)
            {
                if (after.Count == 0 || !after.Contains(item))
                {
                    coResizableWindow.Remove(item);
                }
            }
        }
        /// <summary>
        /// Called when drag starts
        /// Group windows can resieze only if the windows are the top-levelest/bottom-levelest/left-levelest/right-levelest of 
        /// its group.
        /// 
        /// Assume that a is not in drag.
        /// That means the window is the window that is being resize.
        ///   ------         --------        ---------
        ///   |    |         |      |        |       |
        ///   |    |         |      |        |       |
        ///   |                    |        |       |
        ///   |       c           d|        |       |
        ///   |                    |        |       |
        ///   |                    |        |       |
        ///   |                    |        ---------
        ///   |                    |              
        ///   ------           ------
        ///
        ///
        /// ----------------------------
        /// |       a                  |  This window could resize from left.
        /// ----------------
        /// |       b       |            ----------------------------
        ///                               |    e                     |
        ///                               ----------------------------
        /// 
        /// 
        /// </summary>
        /// <param name="sameSideChildren"></param>
        private bool TryGetResizeableChild(int direction, out List<DetachWindow> sameSideChildren)
        {
            // Builds the group's bounding box and four corner lists from this window and every
            // member with the same id, stuck or not. Direction 0 is left, 1 top, 2 right and 3
            // bottom, matching the calls in Thumb_DragDelta.
            var group = GetGroupOtherWindow(false);
            var leftTopList = new List<Point>();
            var leftBottomList = new List<Point>();
            var rightTopList = new List<Point>();
            var rightBottomList = new List<Point>();
            var left = this.Left;
            var top = this.Top;
            var right = this.Right;
            var bottom = this.Bottom;
            sameSideChildren = new List<DetachWindow>();
            foreach (DetachWindow dw in group)
            {
                leftTopList.Add(new Point(dw.Left, dw.Top));
                leftBottomList.Add(new Point(dw.Left, dw.Bottom));
                rightTopList.Add(new Point(dw.Right, dw.Top));
                rightBottomList.Add(new Point(dw.Right, dw.Bottom));
                left = Math.Min(left, dw.Left);
                top = Math.Min(top, dw.Top);
                right = Math.Max(right, dw.Right);
                bottom = Math.Max(bottom, dw.Bottom);
            }
            leftTopList.Add(new Point(this.Left, this.Top));
            leftBottomList.Add(new Point(this.Left, this.Bottom));
            rightTopList.Add(new Point(this.Right, this.Top));
            rightBottomList.Add(new Point(this.Right, this.Bottom));
            // Check is top-levelest/bottom-levelest/left-levelest/right-levelest window of its group
            if (direction == 0)
            {
                if (!this.Left.AlmostEqual(left, Tolerance))
                {
                    return false;
                }
            }
            else if (direction == 1)
            {
                if (!this.Top.AlmostEqual(top, Tolerance))
                {
                    return false;
                }
            }
            else if (direction == 2)
            {
                if (!this.Right.AlmostEqual(right, Tolerance))
                {
                    return false;
                }
            }
            else if (direction == 3)
            {
                if (!this.Bottom.AlmostEqual(bottom, Tolerance))
                {
                    return false;
                }
            }
            // Shape check: each top-left corner must meet another window's bottom-left or
            // top-right corner, or be the box's top-left. For A at (0,0)-(100,50) over B at
            // (0,50)-(100,100), B's top-left meets A's bottom-left, and A's top-left is the box
            // corner, so the check passes.
            foreach (var item in leftTopList)
            {
                bool result = false;
                foreach (var item1 in leftBottomList)
                {
                    if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                {
                    foreach (var item1 in rightTopList)
                    {
                        if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    if (!(item.X.AlmostEqual(left, Tolerance) && item.Y.AlmostEqual(top, Tolerance)))
                    {
                        return false;
                    }
                }
            }
            // Bottom-left corners must meet a top-left or bottom-right corner, or be the box's
            // bottom-left.
            foreach (var item in leftBottomList)
            {
                bool result = false;
                foreach (var item1 in leftTopList)
                {
                    if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                {
                    foreach (var item1 in rightBottomList)
                    {
                        if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    if (!(item.X.AlmostEqual(left, Tolerance) && item.Y.AlmostEqual(bottom, Tolerance)))
                    {
                        return false;
                    }
                }
            }

            // Top-right corners must meet a bottom-right or top-left corner, or be the box's
            // top-right; a member narrower than the one above it fails here or in the next loop.
            foreach (var item in rightTopList)
            {
                bool result = false;
                foreach (var item1 in rightBottomList)
                {
                    if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                {
                    foreach (var item1 in leftTopList)
                    {
                        if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    if (!(item.X.AlmostEqual(right, Tolerance) && item.Y.AlmostEqual(top, Tolerance)))
                    {
                        return false;
                    }
                }
            }
            // Bottom-right corners must meet a top-right or bottom-left corner, or be the box's
            // bottom-right.
            foreach (var item in rightBottomList)
            {
                bool result = false;
                foreach (var item1 in rightTopList)
                {
                    if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                {
                    foreach (var item1 in leftBottomList)
                    {
                        if (item.X.AlmostEqual(item1.X, Tolerance) && item.Y.AlmostEqual(item1.Y, Tolerance))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    if (!(item.X.AlmostEqual(right, Tolerance) && item.Y.AlmostEqual(bottom, Tolerance)))
                    {
                        return false;
                    }
                }
            }
            // Collects the members, excluding this window, whose dragged side lies on the box's
            // outer edge; for an ungrouped window the result is true with an empty list.
            if (direction == 0)
            {
                foreach (var item in group)
                {
                    if (item.Left.AlmostEqual(left, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 1)
            {
                foreach (var item in group)
                {
                    if (item.Top.AlmostEqual(top, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 2)
            {
                foreach (var item in group)
                {
                    if (item.Right.AlmostEqual(right, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 3)
            {
                foreach (var item in group)
                {
                    if (item.Bottom.AlmostEqual(bottom, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Get the bounding rectangle of the group which the current window belongs to.
        /// </summary>
        /// <returns></returns>
        public System.Windows.Rect GetGroupBoundRect()
        {
            // Returns the bounding box of this window and every window holding the same group id,
            // stuck or not; an ungrouped window gets its own bounds.
            var group = GetGroupOtherWindow(false);
            var leftTopList = new List<Point>();
            var leftBottomList = new List<Point>();
            var rightTopList = new List<Point>();
            var rightBottomList = new List<Point>();
            var left = this.Left;
            var top = this.Top;
            var right = this.Right;
            var bottom = this.Bottom;
            foreach (DetachWindow dw in group)
            {
                leftTopList.Add(new Point(dw.Left, dw.Top));
                leftBottomList.Add(new Point(dw.Left, dw.Bottom));
                rightTopList.Add(new Point(dw.Right, dw.Top));
                rightBottomList.Add(new Point(dw.Right, dw.Bottom));
                left = Math.Min(left, dw.Left);
                top = Math.Min(top, dw.Top);
                right = Math.Max(right, dw.Right);
                bottom = Math.Max(bottom, dw.Bottom);
            }
            return new System.Windows.Rect(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// The button shows when at least one direct neighbour has the same group id and window
        /// state, and that neighbour's button is made visible too. Ungrouped windows share the
        /// empty id, so two stuck ungrouped windows both show the button and a group can be
        /// started.
        /// </summary>
        private void UpdateGroupButtonVisibility()
        {
            var sg = GetAllAroundStickyWindow();
            Visibility visibility = Visibility.Collapsed;
            foreach (var item in sg)
            {
                if (DetachWindowGroupId == item.DetachWindowGroupId && item.WindowState == WindowState)
                {
                    item.groupButton.Visibility = Visibility.Visible;
                    visibility = Visibility.Visible;
                }
            }
            if (groupButton != null)
            {
                groupButton.Visibility = visibility;
            }
        }
        /// <summary>
        /// Returns before the button is found by Window_Loaded; otherwise every detached window of
        /// the container, this one included, recomputes its button visibility.
        /// </summary>
        public void UpdateAllGroupButton()
        {
            try
            {
                if (groupButton == null)
                {
                    return;
                }
                foreach (var item in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    item.UpdateGroupButtonVisibility();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A double-click cancels fit-to-height if it is on, otherwise toggles maximize when that
        /// button is visible. A single press starts a DragMove, and the moves it causes reach the
        /// debounced save.
        /// </summary>
        private void I4F_MainWindowTitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (this.MdiChild.IsFitScreenHeight)
                {
                    FitScreenHeight();
                }
                else if (this.I4F_MainWindowMaximize.Visibility == Visibility.Visible)
                {
                    I4F_MainWindowMaximize_Click(null, null);
                }
                e.Handled = true;
            }
            else
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            }
        }

        /// <summary>
        /// Writes the position at once on release, without waiting for the debounce timer.
        /// </summary>
        private void I4F_MainWindowTitleBar_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Util.WriteString(pid, this.GetHashCode().ToString(), Top + "," + Bottom + "," + Left + "," + Right, win_position_file, "utf-8");
        }
        private void I4F_MainWindowMinimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
            UpdateAllGroupButton();
        }

        /// <summary>
        /// Any state other than Normal, including Minimized, goes back to Normal.
        /// </summary>
        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            UpdateAllGroupButton();
        }

        private void I4F_MainWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Setting Topmost true then false raises each group member above other windows without
        /// leaving it topmost, so the whole group comes forward together when one member is
        /// activated.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            Logger.Debug(this, "[Window_Activated] " + this.Title);
            foreach (var window in GetGroupOtherWindow())
            {
                window.Topmost = true;
                window.Topmost = false;
            }
            SetFocusStyle(true);
            ShowTopModalWindow();
            if (!bFirstActivated)
            {
                SaveLastPosition();
            }
            bFirstActivated = false;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            SetFocusStyle(false);
            ShowTopModalWindow();
        }

        /// <summary>
        /// Only when this window is topmost: every other loaded window shown as a dialog is made
        /// topmost and activated so it is not hidden behind this one.
        /// </summary>
        public void ShowTopModalWindow()
        {
            if (this.Topmost)
            {
                foreach (var window in Application.Current.Windows)
                {
                    if (window != null && window != this && ((Window)window).IsLoaded && IsModal((Window)window))
                    {
                        ((Window)window).Topmost = true;
                        ((Window)window).Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Window class's non-public _showingAsDialog field through reflection. If that
        /// field is not found, GetField returns null and the call throws.
        /// </summary>
        public bool IsModal(Window window)
        {
            return (bool)typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        public void SetBorderBrush(Brush brush)
        {
            this.MdiChild.BorderBrush = brush;
        }
        private void SetFocusStyle(bool isFocus)
        {
        }
        /// <summary>
        /// Compare current window screens's left, top, bottom, rigt with dragged window to see if they are alignment.
        /// </summary>
        private static double workingArea_left = 0, workingArea_right = 0, workingArea_top = 0, workingArea_bottom = 0;
        /// <summary>
        /// Distinct left and right x-values of every screen's working area; list_workingArea_v
        /// holds the top and bottom y-values. Both are static, shared by all instances, and
        /// GetAllWorkingArea only adds values.
        /// </summary>
        private static List<double> list_workingArea_h = new List<double>();
        private static List<double> list_workingArea_v = new List<double>();

        /// <summary>
        /// Reads each screen's WorkingArea, which excludes the taskbar, in Windows Forms pixel
        /// coordinates, and adds its edges to the shared snap lists.
        /// </summary>
        private void GetAllWorkingArea()
        {
            try
            {
                var count = System.Windows.Forms.Screen.AllScreens.Length;
                for (int i = 0; i < count; i++)
                {
                    var tmp = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                    if (!list_workingArea_h.Contains(tmp.Left))
                    {
                        list_workingArea_h.Add(tmp.Left);
                    }
                    if (!list_workingArea_h.Contains(tmp.Right))
                    {
                        list_workingArea_h.Add(tmp.Right);
                    }
                    if (!list_workingArea_v.Contains(tmp.Top))
                    {
                        list_workingArea_v.Add(tmp.Top);
                    }
                    if (!list_workingArea_v.Contains(tmp.Bottom))
                    {
                        list_workingArea_v.Add(tmp.Bottom);
                    }

                    if (tmp.Left < workingArea_left)
                    {
                        workingArea_left = tmp.Left;
                    }
                    if (tmp.Right > workingArea_right)
                    {
                        workingArea_right = tmp.Right;
                    }
                    if (tmp.Top < workingArea_top)
                    {
                        workingArea_top = tmp.Top;
                    }
                    if (tmp.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = tmp.Bottom;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Static, so shared by every DetachWindow in the process: holds the hash code of the
        /// window whose drag filled the caches, and is empty between drags.
        /// </summary>
        private static string prev_drag_win = "";
        /// <summary>
        /// One file under the application root, read and written by every process started from that
        /// root; each process writes to its own section.
        /// </summary>
        private static string win_position_file = I4Framework.Prop.AppRootPath + "DetachWindowList.ini";
        private List<double> list_alignmentHeightList = new List<double>();
        private List<double> list_alignmentWidthList = new List<double>();
        /// <summary>
        /// On the cached path it returns the closest cached horizontal line. On a rebuild it
        /// collects the working-area tops and bottoms plus the Top and Bottom fields saved by other
        /// live processes. An empty set returns double.MaxValue, which then lies outside
        /// StickyDistance, so no snap happens.
        /// </summary>
        private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
        {
            SortedSet<double> set = new SortedSet<double>();
            if (needReadFile == false)
            {
                foreach (var item in list_alignmentHeightList)
                {
                    set.Add(item);
                }
                return FindCloset(set, number);
            }
            else
            {
                list_alignmentHeightList.Clear();
            }
            var childWin = Window.GetWindow(this);
            GetAllWorkingArea();
            foreach (var item in list_workingArea_v)
            {
                set.Add(item);
                if (!list_alignmentHeightList.Contains(item))
                {
                    list_alignmentHeightList.Add(item);
                }
            }
            try
            {
                if (needReadFile)
                {
                    if (File.Exists(win_position_file))
                    {
                        var all_pid = Util.ReadSections(win_position_file);
                        if (all_pid != null)
                        {
                            foreach (var section in all_pid)
                            {
                                // A section whose name does not parse or whose process is gone
                                // makes int.Parse or GetProcessById throw, so the section is
                                // skipped.
                                if (section != pid)
                                {
                                    bool process_exist = true;
                                    try
                                    {
                                        var proc = Process.GetProcessById(int.Parse(section));
                                    }
                                    catch (System.Exception)
                                    {
                                        process_exist = false;
                                    }
                                    if (process_exist)
                                    {
                                        var means = Util.ReadKeyValuePairs(section, win_position_file);
                                        if (means != null)
                                        {
                                            foreach (var mean in means)
                                            {
                                                // Each entry is "key=value" with the value
                                                // "Top,Bottom,Left,Right", and horizontal lines take
                                                // fields 0 and 1. An entry without '=' or with too
                                                // few fields throws, and the outer catch ends the
                                                // scan with the lines gathered so far.
                                                var pair = mean.Split('=')[1];
                                                var arr = pair.Split(',');
                                                var tmp1 = arr[0];
                                                var tmp2 = arr[1];
                                                if (double.TryParse(tmp1, out var tmp))
                                                {
                                                    set.Add(tmp);
                                                    if (!list_alignmentHeightList.Contains(tmp))
                                                    {
                                                        list_alignmentHeightList.Add(tmp);
                                                    }
                                                }
                                                if (double.TryParse(tmp2, out var tmp3))
                                                {
                                                    set.Add(tmp3);
                                                    if (!list_alignmentHeightList.Contains(tmp3))
                                                    {
                                                        list_alignmentHeightList.Add(tmp3);
                                                    }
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
                    foreach (var item in list_alignmentHeightList)
                    {
                        set.Add(item);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return FindCloset(set, number);
        }
        /// <summary>
        /// Vertical counterpart: working-area lefts and rights plus the Left and Right fields (2
        /// and 3) saved by other live processes, cached in list_alignmentWidthList.
        /// </summary>
        private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
        {
            var set = new SortedSet<double>();
            if (needReadFile == false)
            {
                foreach (var item in list_alignmentWidthList)
                {
                    set.Add(item);
                }
                return FindCloset(set, number);
            }
            else
            {
                list_alignmentWidthList.Clear();
            }
            var childWin = Window.GetWindow(this);
            GetAllWorkingArea();
            foreach (var item in list_workingArea_h)
            {
                set.Add(item);
                if (!list_alignmentWidthList.Contains(item))
                {
                    list_alignmentWidthList.Add(item);
                }
            }
            try
            {
                if (needReadFile)
                {
                    if (File.Exists(win_position_file))
                    {
                        var all_pid = Util.ReadSections(win_position_file);
                        if (all_pid != null)
                        {
                            foreach (var section in all_pid)
                            {
                                if (section != pid)
                                {
                                    bool process_exist = true;
                                    try
                                    {
                                        var proc = Process.GetProcessById(int.Parse(section));
                                    }
                                    catch (System.Exception)
                                    {
                                        process_exist = false;
                                    }
                                    if (process_exist)
                                    {
                                        var means = Util.ReadKeyValuePairs(section, win_position_file);
                                        if (means != null)
                                        {
                                            foreach (var mean in means)
                                            {
                                                var pair = mean.Split('=')[1];
                                                var arr = pair.Split(',');
                                                var tmp1 = arr[2];
                                                var tmp2 = arr[3];
                                                if (double.TryParse(tmp1, out var tmp))
                                                {
                                                    set.Add(tmp);
                                                    if (!list_alignmentWidthList.Contains(tmp))
                                                    {
                                                        list_alignmentWidthList.Add(tmp);
                                                    }
                                                }
                                                if (double.TryParse(tmp2, out var tmp3))
                                                {
                                                    set.Add(tmp3);
                                                    if (!list_alignmentWidthList.Contains(tmp3))
                                                    {
                                                        list_alignmentWidthList.Add(tmp3);
                                                    }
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
                    foreach (var item in list_alignmentWidthList)
                    {
                        set.Add(item);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return FindCloset(set, number);
        }
        /// <summary>
        /// Linear scan of the set in ascending order. The strict comparison keeps the first, that
        /// is the smaller, of two equally close values: with {100, 200} and 150 the result is 100.
        /// An empty set gives double.MaxValue.
        /// </summary>
        public static double FindCloset(SortedSet<double> set, double number)
        {
            double result = double.MaxValue;
            double maxDiff = double.MaxValue;
            foreach (var item in set)
            {
                var diff = Math.Abs(number - item);
                if (diff < maxDiff)
                {
                    result = item;
                    maxDiff = diff;
                }
            }
            return result;
        }
        #region ## Resize On Title ##

        /// <summary>
        /// A double-click on the top thumb toggles fit-to-height, and marking the event handled
        /// keeps it from reaching other handlers.
        /// </summary>
        private void ResizeTop_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FitScreenHeight();
            e.Handled = true;
        }
        /// <summary>
        /// Does nothing while maximized. The first call saves the size and position, then stretches
        /// the window to the working area of the screen it is on; the next call restores the saved
        /// height and top. ChangeDetachGroupFitScreenHeight is called after either change.
        /// </summary>
        public void FitScreenHeight()
        {
            if (this.WindowState == WindowState.Maximized)
            {
                return;
            }
            if (this.MdiChild.IsFitScreenHeight == false)
            {
                var workingScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                var source = PresentationSource.FromVisual(this);
                // TransformFromDevice scales pixels to device-independent units: at 150% scaling
                // it is 1/1.5, so a 1040-pixel working area becomes a height of 693. Without a
                // presentation source the ratio is 1.
                double dpiYRatio = source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M11 : 1.0;
                var rect = workingScreen.WorkingArea;
                int currScreenHeightInDevPx = (int)Math.Floor(rect.Height * dpiYRatio);
                
                this.MdiChild.IsFitScreenHeight = true;
                this.BeforeFitScreenHeight = this.ActualHeight;
                this.BeforeFitScreenWidth = this.ActualWidth;
                this.BeforeFitScreenTop = Top;
                this.BeforeFitScreenLeft = Left;
                this.Top = rect.Top;
                this.Height = currScreenHeightInDevPx;
            }
            else
            {
                this.MdiChild.IsFitScreenHeight = false;
                this.Height = this.BeforeFitScreenHeight;
                this.Top = this.BeforeFitScreenTop;
            }
            this.MdiChild.ChangeDetachGroupFitScreenHeight();
        }

        /// <summary>
        /// Maximizing records the current actual size and hides all eight thumbs; any other state
        /// shows them again.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.BeforeFitScreenHeight = this.ActualHeight;
                this.BeforeFitScreenWidth = this.ActualWidth;
                this.ResizeLeft.Visibility = Visibility.Collapsed;
                this.ResizeTop.Visibility = Visibility.Collapsed;
                this.ResizeRight.Visibility = Visibility.Collapsed;
                this.ResizeBottom.Visibility = Visibility.Collapsed;
                this.ResizeTopLeft.Visibility = Visibility.Collapsed;
                this.ResizeTopRight.Visibility = Visibility.Collapsed;
                this.ResizeBottomLeft.Visibility = Visibility.Collapsed;
                this.ResizeBottomRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ResizeLeft.Visibility = Visibility.Visible;
                this.ResizeTop.Visibility = Visibility.Visible;
                this.ResizeRight.Visibility = Visibility.Visible;
                this.ResizeBottom.Visibility = Visibility.Visible;
                this.ResizeTopLeft.Visibility = Visibility.Visible;
                this.ResizeTopRight.Visibility = Visibility.Visible;
                this.ResizeBottomLeft.Visibility = Visibility.Visible;
                this.ResizeBottomRight.Visibility = Visibility.Visible;
            }
        }
        #endregion ## Resize On Title ##
        #endregion ## Method event ##
    }
}
