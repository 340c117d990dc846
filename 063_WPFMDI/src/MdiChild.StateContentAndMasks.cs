/*
 * Runs an MDI child window's state changes, its appended title and mask content, the moving of
 * tabs between children, and its closing. WindowStateValueChanged works out a target position,
 * size and opacity for the new state and saves restore data (originalDimension, ori_selectedInedx,
 * and the static ori_MinWidth and ori_MinHeight shared by all children). It then applies that
 * target directly, animates it, or spreads it across the group, and raises WindowStateChanged
 * last. Tag holds a List of MenuContext that must stay index-aligned with ItemsSource and
 * RegionTypeList; AddContent, the two dock methods and CloseMdiWindow all rely on that alignment.
 * Appended content is either bound at once or picked up later from a wrapper's Loaded event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using WPF.MDI;

namespace WPF.MDI
{
    public partial class MdiChild : Control, Puzzle.Predefine.Interfaces.IMdiWindow
    {
        #region Dependency Properties

        /// <summary>
        /// Handles changes of the MaximizeBox dependency property.
        /// </summary>
        private static void MaximizeBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MdiChild mdiChild = (MdiChild) sender;

            // Enabling always re-enables the maximize button. Both buttons are shown again only
            // when the minimize button is not visible, which is the state the disabling branch
            // leaves behind.
            if ((bool) e.NewValue)
            {
                // This defaults to true, so a template without a minimize button counts as visible
                // and no visibility is changed.
                bool flag = true;

                if (mdiChild.minimizeButton != null)
                {
                    flag = mdiChild.minimizeButton.Visibility == Visibility.Visible;
                }

                if (mdiChild.maximizeButton != null)
                {
                    mdiChild.maximizeButton.IsEnabled = true;
                }

                if (!flag)
                {
                    if (mdiChild.maximizeButton != null)
                    {
                        mdiChild.minimizeButton.Visibility = Visibility.Visible;
                    }

                    // In single-widget mode the maximize button stays hidden even when the box is
                    // enabled again.
                    if (mdiChild.maximizeButton != null && !bSingleWidgetApp)
                    {
                        mdiChild.maximizeButton.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // Disabling reads the minimize button's IsEnabled. Only when minimizing is also
                // disabled are both buttons hidden; Hidden keeps their layout space.
                bool flag = true;

                if (mdiChild.minimizeButton != null)
                {
                    flag = mdiChild.minimizeButton.IsEnabled;
                }

                if (mdiChild.maximizeButton != null)
                {
                    mdiChild.maximizeButton.IsEnabled = false;
                }

                if (!flag)
                {
                    if (mdiChild.maximizeButton != null)
                    {
                        mdiChild.minimizeButton.Visibility = Visibility.Hidden;
                    }

                    if (mdiChild.maximizeButton != null)
                    {
                        mdiChild.maximizeButton.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Handles changes of the CloseBox dependency property.
        /// </summary>
        private static void CloseBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MdiChild mdiChild = (MdiChild)sender;

            if ((bool)e.NewValue)
            {
                // Unlike the minimize and maximize buttons, the close button is Collapsed, so the
                // title bar gives up its space.
                if (mdiChild.closeButton != null && mdiChild.closeButton.Visibility != Visibility.Visible)
                {
                    mdiChild.closeButton.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (mdiChild.closeButton != null && mdiChild.closeButton.Visibility == Visibility.Visible)
                {
                    mdiChild.closeButton.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Handles changes of the WindowState dependency property.
        /// </summary>
        private static void WindowStateValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The boxed enums are compared by value. Setting the same state again does nothing,
            // and this also ends the recursion when group members are set to the state they
            // already have.
            if (e.NewValue.Equals(e.OldValue))
            {
                return;
            }

            MdiChild mdiChild = (MdiChild)sender;
            // The container is used below without a check, so the child must already belong to an
            // MdiContainer before its WindowState changes.
            MdiContainer mdic = mdiChild.Container;

            System.Windows.WindowState oldState = (System.Windows.WindowState)e.OldValue;
            System.Windows.WindowState newState = (System.Windows.WindowState)e.NewValue;

            mdiChild.previousWindowState = oldState;

            // The container's Content is cast to a Grid whose second child must be the
            // ScrollViewer. Leaving Maximized turns its scroll bars back to Auto, but only when
            // the active child is not maximized.
            if (oldState == System.Windows.WindowState.Maximized && mdic.ActiveMdiChild != null && mdic.ActiveMdiChild.WindowState != System.Windows.WindowState.Maximized)
            {
                var sv = (ScrollViewer)((Grid)mdic.Content).Children[1];
                sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            if (oldState == System.Windows.WindowState.Minimized)
            {
                // The position of the minimized strip is remembered when the child leaves
                // Minimized.
                mdiChild.minimizedPosition = mdiChild.Position;
            }

            // Nothing in this method sets this to false, so the branch chosen below depends on
            // IsDetach and LockWindowSizeOnce.
            bool bAnimation = true;

            if (newState != System.Windows.WindowState.Minimized)
            {
                // Real content is loaded for every target except Minimized, so a minimized strip
                // never forces it to load.
                mdiChild.LoadRealContent();
            }


            // NaN means "keep the current size". The direct-assignment path below writes Width and
            // Height only when they are not NaN.
            double width = double.NaN;
            double height = double.NaN;
            double opacity = 1d;
            Point pos = new Point(0d, 0d);
            switch (newState)
            {
                case System.Windows.WindowState.Normal:
                    {
                        mdiChild.ClearPreviewBox();

                        // This is read before the saved index is restored. Coming from Minimized
                        // it is therefore -1, and the per-tab MenuContext lookup below is skipped.
                        int selected_tab = mdiChild.PART_TabControl.SelectedIndex;
                        // The tab restored here is the index this window stored when it was
                        // minimized.
                        if (mdiChild.PART_TabControl.SelectedIndex < 0 && mdiChild.ori_selectedInedx >= 0)
                        {
                            mdiChild.PART_TabControl.SelectedIndex = mdiChild.ori_selectedInedx;
                        }
                        {
                            // The position comes from the rectangle saved when the window last
                            // left Normal for Minimized or Maximized.
                            pos = new Point(mdiChild.originalDimension.X, mdiChild.originalDimension.Y);
                        }

                        if (ori_MinWidth > 0)
                            mdiChild.MinWidth = ori_MinWidth;
                        else if (mdiChild.Tag != null)
                        {
                            var mc_list = mdiChild.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                            if (mc_list != null && selected_tab >= 0 && mc_list[selected_tab].MinWidth > 0)
                            {
                                mdiChild.MinWidth = mc_list[selected_tab].MinWidth;
                            }
                        }
                        if (ori_MinHeight > 0)
                            mdiChild.MinHeight = ori_MinHeight;
                        else if (mdiChild.Tag != null)
                        {
                            var mc_list = mdiChild.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                            if (mc_list != null && selected_tab >= 0 && mc_list[selected_tab].MinWidth > 0)
                            {
                                mdiChild.MinHeight = mc_list[selected_tab].MinHeight;
                            }
                        }

                        mdiChild.MinWidth = 100;
                        mdiChild.MinHeight = 100;

                        // Only positive saved sizes are used. For example, a saved 400×300 window
                        // restores to 400 wide and 300 high; a zero size leaves NaN and keeps the
                        // current size.
                        if (mdiChild.originalDimension.Width > 0)
                            width = mdiChild.originalDimension.Width;

                        if (mdiChild.originalDimension.Height > 0)
                            height = mdiChild.originalDimension.Height;

                        opacity = 1d;

                        if (mdiChild.need_show_Header_selectedTitle)
                            mdiChild.ShowSelectedTitle();
                        if (mdiChild.detachButton != null)
                            mdiChild.detachButton.Visibility = Visibility.Visible;
                    }
                    break;
                // The selected tab is stored and cleared (-1), so the minimized strip shows no tab
                // content. Normal and Maximized put it back from ori_selectedInedx.
                case System.Windows.WindowState.Minimized:
                    {
                        if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.SelectedIndex >= 0)
                        {
                            mdiChild.ori_selectedInedx = mdiChild.PART_TabControl.SelectedIndex;
                            mdiChild.PART_TabControl.SelectedIndex = -1;
                        }


                        // The restore rectangle is overwritten only from Normal and only after
                        // layout has run. A Maximized→Minimized change keeps the earlier Normal
                        // geometry.
                        if (oldState == System.Windows.WindowState.Normal && mdiChild.ActualWidth > 0 && mdiChild.ActualHeight > 0)
                        {
                            { 
                                mdiChild.originalDimension = new Rect(mdiChild.Position.X, mdiChild.Position.Y, mdiChild.ActualWidth, mdiChild.ActualHeight); 
                            }
                        }

                        // These fields are static, so the last child minimized overwrites the
                        // values for all children. The minimums are saved and lowered to 180×29 so
                        // the strip size is not clamped by the old minimums.
                        ori_MinWidth = mdiChild.MinWidth;
                        ori_MinHeight = mdiChild.MinHeight;

                        mdiChild.MinWidth = 180;
                        mdiChild.MinHeight = 29; 

                        double top = 0;
                        // The strip goes at 80% of the free width. For example, a container 1000
                        // wide gives (1000−180)×0.8 = 656; a container 150 wide gives a negative
                        // value, which is clamped to 0.
                        double left = mdic.ActualWidth - 180;
                        left *= 0.8;
                        if (left < 0)
                            left = 0;

                        pos = new Point(left, top);
                        width = 180;
                        height = 29;
                        // Opacity 0 fades the window out. On the single-widget direct path, a
                        // near-zero opacity also collapses it.
                        opacity = 0d;
                        if (mdiChild.detachButton != null)
                            mdiChild.detachButton.Visibility = Visibility.Collapsed;
                    }
                    break;
                case System.Windows.WindowState.Maximized:
                    {
                        mdiChild.ClearPreviewBox();

                        if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.SelectedIndex < 0 && mdiChild.ori_selectedInedx >= 0)
                        {
                            mdiChild.PART_TabControl.SelectedIndex = mdiChild.ori_selectedInedx;
                        }

                        // This is the same save as in the Minimized case. Restoring from Maximized
                        // returns to the Normal geometry captured here.
                        if (oldState == System.Windows.WindowState.Normal && mdiChild.ActualWidth > 0 && mdiChild.ActualHeight > 0)
                        {
                            { 
                                mdiChild.originalDimension = new Rect(mdiChild.Position.X, mdiChild.Position.Y, mdiChild.ActualWidth, mdiChild.ActualHeight); 
                            }
                        }
                        // Unmaximize returns to this state, which is Normal or Minimized.
                        mdiChild.NonMaximizedState = oldState;
                        if (mdiChild.IsDetach)
                        {
                             
                            pos = new Point(0d, 0d);
                            // Height is computed only when the container is taller than 100;
                            // otherwise it stays NaN. For example, a container 800 high with a
                            // 40-high top panel gives 760.
                            if (mdic.ActualHeight > 100)
                            {
                                if (!double.IsNaN(mdic.ActualHeight) && mdic.ActualHeight > 0.0)
                                {
                                    height = mdic.ActualHeight - mdic.TopPanel.ActualHeight;
                                }
                                else if (!double.IsNaN(mdic.Height) && mdic.Height > 0.0)
                                {
                                    height = mdic.Height - mdic.TopPanel.ActualHeight;
                                }
                                else if (!double.IsNaN(mdic.MinHeight) && mdic.MinHeight > 0.0)
                                {
                                    height = mdic.MinHeight - mdic.TopPanel.ActualHeight;
                                }
                            }
                            // A detached child takes the full container width, with no allowance
                            // for the window canvas.
                            width = mdic.ActualWidth;
                        }
                        else
                        {
                            pos = new Point(0d, 0d);
                            if (mdic.ActualHeight > 100)
                            {
                                if (!double.IsNaN(mdic.ActualHeight) && mdic.ActualHeight > 0.0)
                                {
                                    height = mdic.ActualHeight - mdic.TopPanel.ActualHeight;
                                }
                                else if (!double.IsNaN(mdic.Height) && mdic.Height > 0.0)
                                {
                                    height = mdic.Height - mdic.TopPanel.ActualHeight;
                                }
                                else if (!double.IsNaN(mdic.MinHeight) && mdic.MinHeight > 0.0)
                                {
                                    height = mdic.MinHeight - mdic.TopPanel.ActualHeight;
                                }
                            }
                            // When the window canvas is taller than the area below the top panel,
                            // 14 units are left free on the right. For example, a container 1000
                            // wide gives 986; otherwise the full width is used.
                            if (mdic.WindowCanvas.ActualHeight > mdic.ActualHeight - mdic.TopPanel.ActualHeight)
                            {
                                if (mdic.ActualWidth - 14 > 0)
                                {
                                    width = mdic.ActualWidth - 14;
                                }
                            }
                            else if (mdic.ActualWidth > 0)
                            {
                                width = mdic.ActualWidth;
                            }
                            opacity = 1d;
                        }
                        // Focus makes this the active child and publishes the focus event, so the
                        // check at the top on later state changes sees it as active.
                        mdiChild.Focus();
                        var sv = (ScrollViewer)((Grid)mdic.Content).Children[1];
                        sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                        sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                        if (mdiChild.need_show_Header_selectedTitle)
                            mdiChild.ShowSelectedTitle();

                        if (mdiChild.detachButton != null && !mdiChild.IsDetach)
                            mdiChild.detachButton.Visibility = Visibility.Visible;
                    }
                    break;
            }

            // Single-widget mode skips group handling and LockWindowSizeOnce. It animates over 400
            // ms unless detached, in which case it assigns the values at once. Because it returns
            // early, it calls InvalidateSize and raises WindowStateChanged itself.
            if (bSingleWidgetApp)
            {
                if (bAnimation && !mdiChild.IsDetach)
                {
                    mdiChild.BeginAnimation(pos, width, height, opacity, 400);
                }
                else
                {
                    mdiChild.Position = pos;
                    if (!double.IsNaN(width))
                        mdiChild.Width = width;
                    if (!double.IsNaN(height))
                        mdiChild.Height = height;
                    mdiChild.Opacity = opacity;
                    // Opacity is treated as zero within a 0.5 tolerance, so only the minimized
                    // target (opacity 0) collapses the window.
                    if (opacity.AlmostEqual(0, 0.5d))
                    {
                        mdiChild.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        mdiChild.Visibility = Visibility.Visible;
                    }

                }
                mdic.InvalidateSize();

                if (mdiChild.WindowStateChanged != null)
                    mdiChild.WindowStateChanged(oldState, newState);
                return;
            }

            //鎖定這次的大小(for coverflow back animation:從maximized到normal, 這次的大小要忽略)
            if (mdiChild.LockWindowSizeOnce)
            {
                mdiChild.LockWindowSizeOnce = false;
            }
            else if (bAnimation && !mdiChild.IsDetach)//為了讓AlmostEqaulu判斷不過,要忽略detach的animation
            {
                // Group layout applies only between Normal and Maximized, and only when both
                // target sizes are known. Any change to or from Minimized falls through to the
                // single-window animation.
                if (mdiChild.IsGroupMdiChild && !double.IsNaN(width) && !double.IsNaN(height) && newState != System.Windows.WindowState.Minimized && oldState != System.Windows.WindowState.Minimized)
                {
                    List<MdiChild> others = mdiChild.GetGroupOtherChildren(false);
                    if (newState == System.Windows.WindowState.Maximized)
                    {
                        var tmp = mdiChild.GetGroupBoundRect(); //本群當中包絡線的矩型

                        // The group's bounding rectangle is stretched onto the maximized area. For
                        // example, a target of 1000×760 over a 500×380 bound at (100,50) doubles
                        // both axes, so a member at (150,100) sized 200×100 becomes (100,100)
                        // sized 400×200.
                        var ratio_x = width / tmp.Width;//x比例
                        var ratio_y = height / tmp.Height;//y比例
                        mdiChild.maximizedDimension = new Rect((mdiChild.Left - tmp.Left) * ratio_x, (mdiChild.Top - tmp.Top) * ratio_y, mdiChild.ActualWidth * ratio_x, mdiChild.ActualHeight * ratio_y);
                        mdiChild.BeginAnimation(new Point(mdiChild.maximizedDimension.X, mdiChild.maximizedDimension.Y), mdiChild.maximizedDimension.Width, mdiChild.maximizedDimension.Height, opacity, 400);
                        foreach (var child in others)
                        {
                            if (child.WindowState != mdiChild.WindowState)
                            {
                                child.maximizedDimension = new Rect((child.Left - tmp.Left) * ratio_x, (child.Top - tmp.Top) * ratio_y, child.ActualWidth * ratio_x, child.ActualHeight * ratio_y);
                                child.BeginAnimation(new Point(child.maximizedDimension.X, child.maximizedDimension.Y), child.maximizedDimension.Width, child.maximizedDimension.Height, opacity, 400);

                                // The static dictionary is keyed by hash code. Setting the
                                // member's WindowState runs this handler for it; its lock skips
                                // geometry, and the equality check stops further recursion.
                                dict_mdi_winState[child.GetHashCode()] = System.Windows.WindowState.Maximized;
                                child.LockWindowSizeOnce = true;
                                child.WindowState = mdiChild.WindowState;
                            }
                        }
                    }

                    if (newState == System.Windows.WindowState.Normal)
                    {
                        // Each member gets no lock here, so its own handler animates it back to
                        // its own saved Normal rectangle.
                        mdiChild.BeginAnimation(pos, width, height, opacity, 400);
                        foreach (var child in others)
                        {
                            if (child.WindowState != mdiChild.WindowState)
                            {
                                dict_mdi_winState[child.GetHashCode()] = System.Windows.WindowState.Normal;
                                child.WindowState = mdiChild.WindowState;
                            }
                        }

                    }
                }
                else
                {
                    //變成maximized時要改寫maximizedDimension
                    if (newState == System.Windows.WindowState.Maximized)
                    {
                        // Outside a group, the maximized rectangle is simply the computed
                        // full-container target.
                        mdiChild.maximizedDimension = new Rect(pos.X, pos.Y, width, height);
                    }
                    // UpdateAllGroupButton is handed to the animation as an action to run with it.
                    mdiChild.BeginAnimation(pos, width, height, opacity, 400, new Action(() => { mdiChild.UpdateAllGroupButton(); }));
                }
            }

            else
            {
                // This branch is reached for detached children. It mirrors the animated branch but
                // with a duration of 0, so changes apply without visible motion.
                if (mdiChild.IsGroupMdiChild && !double.IsNaN(width) && !double.IsNaN(height) && newState != System.Windows.WindowState.Minimized && oldState != System.Windows.WindowState.Minimized)
                {
                    List<MdiChild> others = mdiChild.GetGroupOtherChildren(false);
                    if (newState == System.Windows.WindowState.Maximized)
                    {
                        var tmp = mdiChild.GetGroupBoundRect(); //本群當中包絡線的矩型

                        var ratio_x = width / tmp.Width;//x比例
                        var ratio_y = height / tmp.Height;//y比例
                        mdiChild.maximizedDimension = new Rect((mdiChild.Left - tmp.Left) * ratio_x, (mdiChild.Top - tmp.Top) * ratio_y, mdiChild.ActualWidth * ratio_x, mdiChild.ActualHeight * ratio_y);
                        mdiChild.BeginAnimation(new Point(mdiChild.maximizedDimension.X, mdiChild.maximizedDimension.Y), mdiChild.maximizedDimension.Width, mdiChild.maximizedDimension.Height, opacity, 0);
                        foreach (var child in others)
                        {
                            if (child.WindowState != mdiChild.WindowState)
                            {
                                child.maximizedDimension = new Rect((child.Left - tmp.Left) * ratio_x, (child.Top - tmp.Top) * ratio_y, child.ActualWidth * ratio_x, child.ActualHeight * ratio_y);
                                child.BeginAnimation(new Point(child.maximizedDimension.X, child.maximizedDimension.Y), child.maximizedDimension.Width, child.maximizedDimension.Height, opacity, 0);

                                dict_mdi_winState[child.GetHashCode()] = System.Windows.WindowState.Maximized;
                                child.LockWindowSizeOnce = true;
                                child.WindowState = mdiChild.WindowState;
                            }
                        }
                    }

                    if (newState == System.Windows.WindowState.Normal)
                    {
                        mdiChild.BeginAnimation(pos, width, height, opacity, 0);
                        foreach (var child in others)
                        {
                            if (child.WindowState != mdiChild.WindowState)
                            {
                                dict_mdi_winState[child.GetHashCode()] = System.Windows.WindowState.Normal;
                                child.WindowState = mdiChild.WindowState;
                            }
                        }
                    }
                }
                else
                {
                    //變成maximized時要改寫maximizedDimension
                    if (newState == System.Windows.WindowState.Maximized)
                    {
                        mdiChild.maximizedDimension = new Rect(pos.X, pos.Y, width, height);
                    }
                    mdiChild.BeginAnimation(pos, width, height, opacity, 0, new Action(() => { mdiChild.UpdateAllGroupButton(); }));
                }
            }

            // The container recomputes its size after the new geometry has been set, and only then
            // do listeners receive the old and new states.
            mdic.InvalidateSize();

            if (mdiChild.WindowStateChanged != null)
                mdiChild.WindowStateChanged(oldState, newState);

        }

        private static void AppendContentValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // This compares references, so assigning the same instance again neither disposes
                // nor rebinds it.
                if (e.OldValue == e.NewValue)
                    return;

                var wnd = sender as MdiChild;
                // The previous value is disposed if it is IDisposable. Setting the property to
                // null therefore disposes the old content, and CloseMdiWindow relies on this.
                var oldContent = e.OldValue as IDisposable;
                if (oldContent != null)
                {
                    oldContent.Dispose();
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_DEBUG, null, "[AppendContentValueChanged] Dispose " + oldContent.ToString() + " " + oldContent.GetHashCode().ToString());
                }

                if (e.NewValue is Puzzle.Predefine.Interfaces.IMdiChildAppendContent) //timing short, 所以此時TabItem_Loaded不見得會發生(UI還沒有產生)
                {
                    var newVal = (Puzzle.Predefine.Interfaces.IMdiChildAppendContent)e.NewValue;
                    newVal.SetMdiWindow(wnd);

                    newVal.IsAppendContent = true;

                    // Tag must already hold a non-empty MenuContext list from AddContent, because
                    // the first entry supplies every flag sent below. Each message tag carries the
                    // window's hash code so receivers can tell windows apart.
                    var menucontent_list = wnd.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                    string tag = "EnableSymbolPickerMerge_" + wnd.GetHashCode().ToString();
                    Trace.WriteLine("send " + tag);
                    I4Framework.Func.SendMessage(wnd, I4Framework.Define.MessageType.ANY_MESSAGE, menucontent_list[0].EnableSymbolPickerMerge, tag);

                    // The merge-portfolio and check flags are sent only when merging is enabled.
                    // The tradable-time filter flag is always sent.
                    if (menucontent_list[0].EnableSymbolPickerMerge)
                    {
                        tag = "SymbolPickerMergePortfolio_" + wnd.GetHashCode().ToString();

                        Trace.WriteLine("send " + tag);
                        I4Framework.Func.SendMessage(wnd, I4Framework.Define.MessageType.ANY_MESSAGE, menucontent_list[0].SymbolPickerMergeUsePortfolio, tag);

                        tag = "CheckSymbolPickerMerge_" + wnd.GetHashCode().ToString();

                        Trace.WriteLine("send " + tag);
                        I4Framework.Func.SendMessage(wnd, I4Framework.Define.MessageType.ANY_MESSAGE, menucontent_list[0].CheckSymbolPickerMerge, tag);
                    }

                    tag = "SymbolPickerFilterByTradableTime_" + wnd.GetHashCode().ToString();
                    Trace.WriteLine("send " + tag);
                    I4Framework.Func.SendMessage(wnd, I4Framework.Define.MessageType.ANY_MESSAGE, menucontent_list[0].SymbolPickerFilterByTradableTime, tag);
                }
                else
                {


                    // Any other value is treated as a possible wrapper. The property name travels
                    // as its tag, so the Loaded handler knows which property to fill.
                    wnd.GetMdiChildAppendContent(e.NewValue, e.Property.Name);
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed. The property keeps the new value even
                // if binding failed part-way.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }


        private void GetMdiChildAppendContent(object obj, string tag)
        {
            if (obj == null)
                return;

            // Values that are neither a ContentControl nor IMdiChildAppendContent are ignored, so
            // the property simply keeps them.
            var ctrl = obj as ContentControl;
            if(ctrl!=null)
            {
                ctrl.Tag = tag;
                ctrl.Loaded += new RoutedEventHandler(ContentControl_Loaded);
            }
        }

        private void ContentControl_Loaded(object sender, EventArgs e)
        {
            var ctrl = sender as ContentControl;
            // The handler removes itself first, so each wrapper is processed on its first Loaded
            // only.
            ctrl.Loaded -= new RoutedEventHandler(ContentControl_Loaded);
            var tag = ctrl.Tag.ToString();

            var content = ctrl.Content;

            if (content is Puzzle.Predefine.Interfaces.IMdiChildAppendContent)
            {
                var newMdiChildAppendContent = (Puzzle.Predefine.Interfaces.IMdiChildAppendContent)content;
                // The content is detached from the wrapper before being assigned to the property,
                // because an element can have only one logical parent. The assignment runs the
                // change handler again, which disposes the wrapper if it is IDisposable.
                ctrl.Content = null;
                if (tag == "TitleContent")
                {
                    TitleContent = (Puzzle.Predefine.Interfaces.IMdiChildAppendContent)content;
                }
                else if (tag == "MaskContent")
                {
                    MaskContent = (Puzzle.Predefine.Interfaces.IMdiChildAppendContent)content;
                    // Focus is deferred to ApplicationIdle so the mask is laid out before SetFocus
                    // runs. A window still being prepared does not take focus.
                    if (IsPrepare == false)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => { newMdiChildAppendContent.SetFocus(); }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }
                }
            }
            else
            {
                // When the content is not yet the appended content itself, the search goes down
                // one level and waits for that inner ContentControl's Loaded, keeping the same
                // property name.
                GetMdiChildAppendContent(ctrl.Content, tag);
            }
        }

        #endregion
        /// <summary>
        /// Adds the content.
        /// </summary>
        /// <param name="frameworkElement">The framework element.</param>
        /// <param name="menuContext">The menu context.</param>
        public void AddContent(FrameworkElement frameworkElement, Puzzle.Predefine.Domains.Menu.MenuContext menuContext)
        {
            // An empty group on the new context keeps the window's existing RegionTypeGroup.
            if (!string.IsNullOrEmpty(menuContext.RegionTypeGroup))
            {
                RegionTypeGroup = menuContext.RegionTypeGroup;
            }

            ///MenuContext
            List<Puzzle.Predefine.Domains.Menu.MenuContext> context_list = null;
            // Tag and ItemsSource are kept index-aligned: entry i of the context list describes
            // ItemsSource[i], as does RegionTypeList[i] when that list exists. The context is
            // stored before ItemsSource.Add, so code triggered by the add finds it at the same
            // index.
            if (Tag == null)
            {
                context_list = new List<Puzzle.Predefine.Domains.Menu.MenuContext>();
            }
            else
            {
                context_list = Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
            }
            context_list.Add(menuContext);
            Tag = context_list;

            if (RegionTypeList != null)
            {
                RegionTypeList.Add(menuContext.RegionType);
            }

            ItemsSource.Add(frameworkElement);
        }

        /// <summary>
        /// Set focus to MdiChild.
        /// </summary>
        public void Focus()
        {
            // The focus border is used only for a child that is attached and in multi-widget mode.
            if (!IsDetach && !bSingleWidgetApp)
                this.BorderBrush = brush_focus;

            if (this.Container != null)
            {
                // Setting ActiveMdiChild comes before publishing, so subscribers already see this
                // child as active.
                this.Container.ActiveMdiChild = this;
                var args = new Puzzle.Predefine.Domains.EventPlatformArgs(this, guid) { Args = this };
                setMdiChildFocusEventPlatform.Publish(args);
            }
        }




        /// <summary>
        /// Called when [dock as document].
        /// </summary>
        /// <param name="from">From.</param>
        public void OnDockAsDocument(MdiChild from)
        {

            // A drop is accepted when this child already hosts the dragged window's selected
            // region type, or when both windows share the same non-empty RegionTypeGroup.
            if (!RegionTypeList.Contains(from.SelectedRegionType))
            {
                if (string.IsNullOrEmpty(this.RegionTypeGroup) || string.IsNullOrEmpty(from.RegionTypeGroup))
                    return;

                if (this.RegionTypeGroup != from.RegionTypeGroup)
                    return;
            }

            // The cursor must also be over the dock target, as last measured by CheckDragState.
            if (!IsDragOverDockAsDocument)
                return;

            foreach (FrameworkElement element in from.ItemsSource)
            {
                // Each element's context is found by its position in the source, relying on the
                // Tag–ItemsSource alignment. Each tab is selected as it arrives, so the last one
                // moved ends up selected.
                int index = from.ItemsSource.IndexOf(element);
                List<Puzzle.Predefine.Domains.Menu.MenuContext> context_list = from.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;

                this.AddContent(element, context_list[index]);
                TabItem ti = PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                if (ti != null)
                    ti.IsSelected = true;
            }
            // The emptied source window is then taken out of its container, and the flag is reset
            // so a later drop needs a fresh drag check.
            from.ItemsSource.Clear();

            from.Container.Children.Remove(from);


            this.Focus();
            this.IsDragOverDockAsDocument = false;
        }

        /// <summary>
        /// Called when [dock as document2].
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="from">From.</param>
        public void OnDockAsDocument2(DataObject dragData, MdiChild from)
        {
            FrameworkElement element = null;
            try
            {
                // This expects drag data under "TabItem_Content" and "TabItem_MenuContext". The
                // dragged element is assumed to be the source's selected tab, because that index
                // is removed from the source lists.
                element = dragData.GetData("TabItem_Content") as FrameworkElement;
                int formOldIndex = from.PART_TabControl.SelectedIndex;
                if (formOldIndex >= 0)
                {
                    // Custom headers and colour states move with the tab. For temporary widgets
                    // they are keyed by the RealContent; for other elements they are keyed by the
                    // element itself.
                    if (element is Puzzle.Predefine.Interfaces.ITempWidget) //RealContent有cache header
                    {
                        Puzzle.Predefine.Interfaces.ITempWidget tempWidget = (Puzzle.Predefine.Interfaces.ITempWidget)element;

                        if (from.dict_customHeader.ContainsKey(tempWidget.RealContent))
                        {
                            this.dict_customHeader[tempWidget.RealContent] = from.dict_customHeader[tempWidget.RealContent];
                            from.dict_customHeader.Remove(tempWidget.RealContent);
                        }

                        if (from.dict_tabItemColorStatus.ContainsKey(tempWidget.RealContent))
                        {
                            this.dict_tabItemColorStatus[tempWidget.RealContent] = from.dict_tabItemColorStatus[tempWidget.RealContent];
                            from.dict_tabItemColorStatus.Remove(tempWidget.RealContent);
                        }

                    }
                    else //header直接設在tabitem上
                    {
                        if (from.dict_customHeader.ContainsKey(element))
                        {
                            this.dict_customHeader[element] = from.dict_customHeader[element];
                            from.dict_customHeader.Remove(element);
                        }

                        if (from.dict_tabItemColorStatus.ContainsKey(element))
                        {
                            this.dict_tabItemColorStatus[element] = from.dict_tabItemColorStatus[element];
                            from.dict_tabItemColorStatus.Remove(element);
                        }
                    }
                    List<Puzzle.Predefine.Domains.Menu.MenuContext> context_list = from.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;

                    // The same index is removed from the context list, RegionTypeList and
                    // ItemsSource to keep the three aligned. When the source has no selection,
                    // nothing is removed and the element is only added here.
                    context_list.RemoveAt(formOldIndex);
                    from.Tag = context_list;

                    /// RegionTypeList
                    from.RegionTypeList.RemoveAt(formOldIndex);
                    from.ItemsSource.Remove(element);
                }
                Puzzle.Predefine.Domains.Menu.MenuContext context = dragData.GetData("TabItem_MenuContext") as Puzzle.Predefine.Domains.Menu.MenuContext;
                this.AddContent(element, context);

                //進入後TabItem才會產生
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(
                   () =>
                   {
                       try
                       {
                           TabItem ti = PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                           if (ti != null)
                           {
                               CreateTabItemContextMenu(ti);
                           }
                       }
                       catch (Exception)
                       {

                       }
                   }
               ));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the state of the drag.
        /// </summary>
        public void CheckDragState()
        {
            if (PART_DockAsDocument == null)
                return;

            // The dock target's origin is converted into this control's coordinates, and the flag
            // is set when the mouse lies inside that rectangle. For example, a 40×40 target at
            // (100,20) contains the point (120,50).
            Point mousePosition = Mouse.PrimaryDevice.GetPosition(this);
            Point dockAsDocPosition = PART_DockAsDocument.TranslatePoint(new Point(0, 0), this);
            Rect dockAsDocRect = new Rect(dockAsDocPosition.X, dockAsDocPosition.Y, PART_DockAsDocument.ActualWidth, PART_DockAsDocument.ActualHeight);

            IsDragOverDockAsDocument = dockAsDocRect.Contains(mousePosition);
        }

        public void RaiseRemovedFromContainer()
        {
            if (RemovedFromContainer != null)
                RemovedFromContainer();
        }

        public void RaiseAddedToContainer()
        {
            if (AddedToContainer != null)
                AddedToContainer();
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the TabItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TabItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click on a TextBlock does anything; it shows that text in a message
            // box.
            if (e.ClickCount == 2)
            {
                var tab = sender as TextBlock;

                if (tab != null)
                {
                    MessageBox.Show(tab.Text);
                }
            }
        }

        /// <summary>
        /// Unmaximizes this instance.
        /// </summary>
        internal void Unmaximize()
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                // This returns to the state stored when the window was maximized, so a child
                // maximized from Minimized goes back to Minimized.
                WindowState = NonMaximizedState;
            }
        }



        /// <summary>
        /// Closes the mdi window.
        /// </summary>
        public void CloseMdiWindow()
        {

                // In single-widget mode, closing a child closes the whole main window after
                // confirmation, unless its first region type name contains SymbolPicker or
                // SpreadEditor. Cancelling the confirmation leaves everything open.
                if (bSingleWidgetApp)
                {
                    List<Puzzle.Predefine.Domains.Menu.MenuContext> context_list = Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                    if (!context_list[0].RegionType.ToString().Contains("SymbolPicker") && !context_list[0].RegionType.ToString().Contains("SpreadEditor"))
                    {
                        if (!I4Framework.Func.CloseConfirm())
                            return;

                        I4Framework.Prop.MainWindow.Close();

                        return;
                    }
                }


                // A detached child closes its separate window with restoring turned off and
                // returns; none of the cleanup below runs on this call.
                if (isDetach && detach_win != null)
                {
                    needRestoreMdiChild = false;
                    detach_win.Close();
                    return;
                }
                if (this.ItemsSource != null)
                {
                    foreach (FrameworkElement sender in this.ItemsSource)
                    {
                        // For every tab, a close event is published with the region type at the
                        // same index, the element and both titles, and then the tab is released.
                        int index = this.ItemsSource.IndexOf(sender);

                        Dictionary<string, object> pair = new Dictionary<string, object>();
                        pair["RegionType"] = this.RegionTypeList[index].ToString();
                        pair["FrameworkElement"] = sender;
                        pair["WidgetTitle"] = this.WidgetTitle;
                        pair["MdiChildTitle"] = this.Title;

                        var args = new Puzzle.Predefine.Domains.EventPlatformArgs(this, guid) { Args = pair };
                        closeWidgetByMdiEventPlatform.Publish(args);
                        ReleaseTabItem(sender);
                    }
                }

            // Clearing these runs the change handler, which disposes the title and mask content
            // when they are IDisposable.
            TitleContent = null;
            MaskContent = null;

                // The subscriptions are removed before the close event is published, so this child
                // receives no further widget or mode messages.
                addWidgetToMdiPlatform.Unsubscribe(OnAddWidget);
                closeMdiChildByWidgetContainerPlatform.Unsubscribe(OnCloseMdiChildByWidgetContainer);
                changeModeByWidgetContainerPlatform.Unsubscribe(OnChangeMode);
                if (_orderService != null) _orderService.OnAccountUpdate -= OnAccountUpdate;
                closeMdiChildByMdiEventPlatform.Publish(new Puzzle.Predefine.Domains.EventPlatformArgs(this, guid) { Args = this });

                // Removal is checked because the drag-dock path may already have removed the
                // window. Group splitting and button updates run after it has left the container.
                if (Container.Children.Contains(this))
                {
                    Container.Children.Remove(this);
                }

                TrySplitGroup();
                UpdateAllGroupButton();
        }
        public void CloseMask(bool isCancel = false)
        {
            try
            {
                // Calls from other threads are marshalled to the UI thread with a synchronous
                // Invoke, so the caller waits until the mask is closed.
                if (this.Dispatcher.CheckAccess())
                {
                    try
                    {
                        IsMask = false;
                        // A cancel that did not come from the add button reopens the search mask,
                        // except when the mask region type is SymbolSearch or SpreadSelector.
                        if (isCancel && is_from_btn_add == false)
                        {
                            var context_list = Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                            var context = context_list[0];
                            if (!context.MdiChildMaskRegionType.Contains("SymbolSearch") && !context.MdiChildMaskRegionType.Contains("SpreadSelector"))
                            { 
                                this.ShowSearchMask();
                            }
                        }
                        // The add-button flag is reset after every close, so it affects a single
                        // cancel only.
                        is_from_btn_add = false;
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() => { CloseMask(isCancel); }));
                }
            }
            catch (Exception)
            {
            }
        }


        public void HideSearchMask()
        {
            // The synchronous Invoke sets the flag on the UI thread; on that thread Invoke runs
            // the action directly.
            this.Dispatcher.Invoke(new Action(() =>
            { 
            IsMaskSearch = false;
            }));
        }
        public void ShowSearchMask()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                IsMaskSearch = true;
            }));
        }
    }
}
