/*
 * This partial class handles an MDI child's Loaded event and its grouping commands. On each load
 * it finds the enclosing MdiContainer and remembers the first one as OriContainer. It then
 * configures template buttons and menu items from the first MenuContext in Tag, the detach state,
 * the grouping flags and the mini-mode setting. Grouping works in three steps.
 * MenuItem_grouping_Click puts the sibling children into selection mode. AddGrouping moves the
 * selected siblings into a new nested MdiContainer, hosted by a new MdiChild that is placed over
 * their bounding box. UnGrouping moves a child from that group back to OriContainer.
 */
using Puzzle.Predefine;                      // include 下面所有的 class
using Puzzle.Predefine.Domains;              // include 下面所有的 Domain class
using Puzzle.Predefine.Domains.Menu;         // include 下面所有的 Menu class
using Puzzle.Predefine.Interfaces;           // include 下面所有的 UCluding interface


using I4Framework;                      // include 下面所有的 Function, Variable 資料庫定義
using static I4Framework.Define;               // include 下面所有的 Define, Struct 名稱

using System;
using System.Collections.Generic;
using System.Linq;


using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

// for animation
using System.Windows.Media.Animation;


// Timer
using System.Threading;

namespace WPF.MDI
{    
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// WPF raises Loaded each time the element joins the tree, including after a grouping move
        /// or an ungrouping move, so every step here must be repeatable without stacking handlers
        /// or state.
        /// </summary>
        void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 往上查找MdiContainer
                FrameworkElement parent = this;
                // The walk follows the logical Parent chain and compares exact types, so a type
                // derived from MdiContainer would not stop it. If no ancestor matches, parent ends
                // as null and Container keeps its old value.
                while (parent != null && parent.GetType() != typeof(MdiContainer))
                    parent = (FrameworkElement)parent.Parent;

                if (parent != null)
                {
                    // Container is reassigned on every load, so after AddGrouping or UnGrouping
                    // moves this child it points at the container that now holds it.
                    Container = parent as MdiContainer;

                    // 是否為群組標籤也加入後才需要trigger，不然會crash
                    if (Container != null && Container.Children != null)
                    {
                        UpdateAllGroupButton();
                    }

                    // 做一個記錄
                    if (OriContainer == null)
                        OriContainer = Container;
                }

                // doDrag is a one-shot request: it is cleared before replaying a left-button-down
                // on dragThumb, so a later Loaded event does not start another drag.
                if (doDrag == true)
                {
                    doDrag = false;

                    dragThumb.RaiseEvent(new MouseButtonEventArgs(System.Windows.Input.InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left)
                    {
                        RoutedEvent = MdiChild.MouseLeftButtonDownEvent
                    });
                }

                SetItemHeaderVisibility();

                // Tag is read as a List<MenuContext>. Any other Tag yields null, and each later
                // use checks Menu for null and reads only its first element.
                var Menu = this.Tag as List<MenuContext>;

                // Template.FindName returns null when the template has no part with that name,
                // which is why every part below is null-checked before use.
                Button addButton = (Button)this.Template.FindName("AddButton", this);
                Button tabSelectButton = (Button)this.Template.FindName("TabSelectButton", this);

                // 有singleInstance設定的話，該widget必須隱藏加號新增按銕
                // by 2015.02.09
                if (addButton != null)
                {
                    // is RegionType SingleInstance

                    if (Menu != null && Menu[0].SingleInstance || !string.IsNullOrEmpty(RegionTypeGroup))
                        addButton.Visibility = System.Windows.Visibility.Collapsed;
                    else
                    {
                        // Removing the handler before adding it keeps exactly one subscription,
                        // even though this method runs on every load; removing a handler that was
                        // never added does nothing. The same pattern is used for the other buttons
                        // and menu items below.
                        addButton.Click -= new RoutedEventHandler(Btn_add_Click);
                        addButton.Click += new RoutedEventHandler(Btn_add_Click);
                    }
                }

                if (tabSelectButton != null)
                {
                    // is RegionType SingleInstance
                    if (Menu != null && Menu[0].SingleInstance || !string.IsNullOrEmpty(RegionTypeGroup))
                        tabSelectButton.Visibility = System.Windows.Visibility.Collapsed;
                    else
                    {
                        tabSelectButton.Click -= new RoutedEventHandler(Btn_tab_select_Click);
                        tabSelectButton.Click += new RoutedEventHandler(Btn_tab_select_Click);
                    }
                }

                // 如果button較多，擠在一起時，filterByAccount功能放在menu最下方
                if (menuItem_filterAccount != null && Menu != null && Menu[0].EnableFilterAccount == true)
                {
                    // 這樣表示widget左側在grid裡有放置account，所以需要把按鈕顯示在account區域里
                    if (grid_account != null && grid_account.Visibility == System.Windows.Visibility.Visible && checkBox_filterAccount != null)
                        checkBox_filterAccount.Visibility = System.Windows.Visibility.Visible;
                    else
                        menuItem_filterAccount.Visibility = System.Windows.Visibility.Visible;
                }

                // The detach item is only made visible here, never hidden, so a detached child
                // keeps whatever visibility the template or other code gave it.
                if (menuItem_detach != null)
                {
                    if (isDetach == false)
                        menuItem_detach.Visibility = System.Windows.Visibility.Visible;

                    menuItem_detach.Click -= new RoutedEventHandler(MenuItem_detach_Click);
                    menuItem_detach.Click += new RoutedEventHandler(MenuItem_detach_Click);
                }

                if (menuItem_detachTopmost != null)
                {
                    if (isDetach == false)
                        menuItem_detachTopmost.Visibility = System.Windows.Visibility.Visible;

                    menuItem_detachTopmost.Click -= new RoutedEventHandler(MenuItem_detachTopmost_Click);
                    menuItem_detachTopmost.Click += new RoutedEventHandler(MenuItem_detachTopmost_Click);
                }

                if (menuItem_grouping != null)
                {
                    menuItem_grouping.Click -= new RoutedEventHandler(MenuItem_grouping_Click);
                    menuItem_grouping.Click += new RoutedEventHandler(MenuItem_grouping_Click);
                }

                if (menuItem_ungrouping != null)
                {
                    menuItem_ungrouping.Click -= new RoutedEventHandler(MenuItem_ungrouping_Click);
                    menuItem_ungrouping.Click += new RoutedEventHandler(MenuItem_ungrouping_Click);
                }

                // While docked, the attach button is hidden; in detached mode it is left as it is.
                if (attachButton != null)
                {
                    if (isDetach == false)
                        attachButton.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (menuItem_attach != null)
                {
                    if (isDetach == false)
                        menuItem_attach.Visibility = System.Windows.Visibility.Collapsed;

                    menuItem_attach.Click -= new RoutedEventHandler(MenuItem_attach_Click);
                    menuItem_attach.Click += new RoutedEventHandler(MenuItem_attach_Click);
                }


                // 原2015.09.09，是不出現attach、detach，但chart在執行期仍為可使用，所以不進行隱藏
                // 再2016.06.08，圖形化介面呈現出attach、detach，但仍不提供功能，所以恢復隱藏
                if (browserMode == "0")
                {
                    // 如果是tvchart widget，則將attach隱藏
                    if (Menu != null && (Menu[0].RegionType.ToString().Contains("TVChart") || Menu[0].RegionType.ToString().Contains("IVRankList") || Menu[0].RegionType.ToString().Contains("OIList") || Menu[0].RegionType.ToString().Contains("WatchListView")))
                    {
                        // RegionType is matched by substring on its string form, so any region
                        // type whose name contains one of these words gets its attach, detach and
                        // group controls hidden.
                        if (menuItem_attach != null)
                            menuItem_attach.Visibility = System.Windows.Visibility.Collapsed;

                        if (attachButton != null)
                            this.attachButton.Visibility = System.Windows.Visibility.Collapsed;

                        if (detachButton != null)
                            this.detachButton.Visibility = System.Windows.Visibility.Collapsed;

                        if (groupButton != null)
                            this.groupButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // 當從watchlist目前代碼開啟tvchart時，需檢查是否為detach windows模式，隱藏attach, detach鍵
                    if (Menu != null &&(Menu[0].RegionType.ToString().Contains("IVRankList")))
                    {
                        // Outside browser mode "0", only region types containing "IVRankList" lose
                        // these controls.
                        if (menuItem_attach != null)
                            menuItem_attach.Visibility = System.Windows.Visibility.Collapsed;

                        if (attachButton != null)
                            this.attachButton.Visibility = System.Windows.Visibility.Collapsed;

                        if (detachButton != null)
                            this.detachButton.Visibility = System.Windows.Visibility.Collapsed;

                        if (groupButton != null)
                            this.groupButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // 持倉監控增設地帳號篩選
                if (Menu != null && Menu[0].RegionType.ToString().Contains("PositionMonitor") && textBlock_accounts != null)
                {
                    textBlock_accounts.Visibility = System.Windows.Visibility.Visible;
                }

                // EnableMaximize == false hides both maximize buttons. It also locks the size by
                // disabling all eight resize thumbs, except for region types containing
                // FlashOrderBox, SpreadTrade or CombatFlash, which stay resizable.
                if (maximizeButton != null && Menu != null && Menu[0].EnableMaximize == false)
                {
                    maximizeButton.Visibility = System.Windows.Visibility.Collapsed;

                    if (maximizeButton_for_detachWindow != null)
                        maximizeButton_for_detachWindow.Visibility = System.Windows.Visibility.Collapsed;
                    // single instance不強制resize
                    if (!(Menu[0].RegionType.ToString().Contains("FlashOrderBox") || Menu[0].RegionType.ToString().Contains("SpreadTrade") || Menu[0].RegionType.ToString().Contains("CombatFlash")))
                    {
                        // Each thumb is looked up by name in the template and skipped if that part
                        // is absent.
                        Thumb ResizeLeft = (Thumb)this.Template.FindName("ResizeLeft", this);
                        Thumb ResieTopLeft = (Thumb)this.Template.FindName("ResizeTopLeft", this);
                        Thumb ResizeTop = (Thumb)this.Template.FindName("ResizeTop", this);
                        Thumb ResizeTopRight = (Thumb)this.Template.FindName("ResizeTopRight", this);
                        Thumb ResizeRight = (Thumb)this.Template.FindName("ResizeRight", this);
                        Thumb ResizeBottomRight = (Thumb)this.Template.FindName("ResizeBottomRight", this);
                        Thumb ResizeBottom = (Thumb)this.Template.FindName("ResizeBottom", this);
                        Thumb ResizeBottomLeft = (Thumb)this.Template.FindName("ResizeBottomLeft", this);

                        if (ResizeLeft != null)
                            ResizeLeft.IsEnabled = false;

                        if (ResieTopLeft != null)
                            ResieTopLeft.IsEnabled = false;

                        if (ResizeTop != null)
                            ResizeTop.IsEnabled = false;

                        if (ResizeTopRight != null)
                            ResizeTopRight.IsEnabled = false;

                        if (ResizeRight != null)
                            ResizeRight.IsEnabled = false;

                        if (ResizeBottomRight != null)
                            ResizeBottomRight.IsEnabled = false;

                        if (ResizeBottom != null)
                            ResizeBottom.IsEnabled = false;

                        if (ResizeBottomLeft != null)
                            ResizeBottomLeft.IsEnabled = false;
                    }
                }

                // 單一widget模式
                if (bSingleWidgetApp)
                {
                    // In single-widget mode the detach-window maximize button replaces the normal
                    // one. The visible caption buttons get 3-pixel side margins.
                    if (maximizeButton != null)
                        maximizeButton.Visibility = System.Windows.Visibility.Collapsed;

                    if (maximizeButton_for_detachWindow != null)
                    {
                        maximizeButton_for_detachWindow.Visibility = System.Windows.Visibility.Visible;
                        maximizeButton_for_detachWindow.Margin = new Thickness(3, 0, 3, 0);
                    }

                    if (minimizeButton != null)
                        minimizeButton.Margin = new Thickness(3, 0, 3, 0);
                        
                    if (closeButton != null)
                        closeButton.Margin = new Thickness(3, 0, 3, 0);
                }

                if (Topmost)
                {
                    // Topmost is applied again on each load.
                    SetTopmost();
                }

                if (PART_TabControl != null)
                {
                    // The wheel handler and the margin depend on the "scv" ScrollViewer inside the
                    // tab control's template. Without it, neither is applied.
                    ScrollViewer sa = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;

                    if (sa != null)
                    {
                        PART_TabControl.PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(PART_TabControl_PreviewMouseWheel);
                        PART_TabControl.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(PART_TabControl_PreviewMouseWheel);

                        // With margin (160, 0, 42, 0), the tab strip starts 160 pixels in from the
                        // left and ends 42 pixels from the right.
                        if (Menu != null && Menu.Count > 0 && Menu[0].RegionType != null && Menu[0].RegionType.ToString().Contains("StrategyMonitor"))
                        {
                            // StrategyMonitor需要有filter strategy entry功能，故tab control區域需較寬
                            //strategy monitor，因為有加入排序下拉選單，因此需把TabControl區域往寬調
                            sa.Margin = new Thickness(160, 0, 42, 0);
                        }
                    }
                }

                // Grouping marks the host child that AddGrouping creates. Its settings, add,
                // tab-select, attach and detach controls are hidden, overriding what was set
                // above.
                if (Grouping)
                {
                    if (settingButton != null)
                        settingButton.Visibility = System.Windows.Visibility.Collapsed;

                    if (addButton != null)
                        addButton.Visibility = System.Windows.Visibility.Collapsed;

                    if (tabSelectButton != null)
                        tabSelectButton.Visibility = System.Windows.Visibility.Collapsed;

                    if(attachButton != null)
                        attachButton.Visibility = System.Windows.Visibility.Collapsed;

                    if(detachButton != null)
                        detachButton.Visibility = System.Windows.Visibility.Collapsed;
                }

                // IsGroup marks a member inside a group, so it offers ungrouping instead of
                // grouping.
                if (IsGroup)
                {
                    if (menuItem_grouping != null)
                        menuItem_grouping.Visibility = System.Windows.Visibility.Collapsed;

                    if (menuItem_ungrouping != null)
                        menuItem_ungrouping.Visibility = System.Windows.Visibility.Visible;
                }

                // MASTER 2.0 environment
                // 2016.06.08
                string Master2_MiniMode = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8");
                // The user INI value takes precedence. Only when it is empty does the app-global
                // value apply, defaulting to "0".
                if (String.IsNullOrEmpty(Master2_MiniMode))
                {
                    Master2_MiniMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                }

                // Mini mode changes only detached children. It records the maximize button's
                // visibility before collapsing it, and shows the detach-window maximize button
                // only if the recorded value was Visible.
                if (Master2_MiniMode == "1")
                {
                    if (isDetach == true)
                    {
                        if (this.maximizeButton != null)
                        {
                            ori_visibility_maximizeButton = this.maximizeButton.Visibility;

                            this.maximizeButton.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (maximizeButton_for_detachWindow != null && ori_visibility_maximizeButton == System.Windows.Visibility.Visible)
                            maximizeButton_for_detachWindow.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) 
            {
                // Any exception is logged with its message and stack trace, and the remaining
                // setup steps of this load are skipped.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

      
        void MenuItem_ungrouping_Click(object sender, RoutedEventArgs e)
        {
            // This handler only forwards to UnGrouping, which itself checks whether the child is
            // inside a group.
            UnGrouping();
        }

        void MenuItem_grouping_Click(object sender, RoutedEventArgs e)
        {
            // Every sibling that is not a group host enters selection mode with its flags reset.
            // This child is reset by the loop too, which is why it must mark itself selected only
            // after the loop finishes.
            foreach (MdiChild item in Container.Children)
            {
                if (!item.Grouping)
                {
                    item.IsGrouping = true;
                    item.IsGrouping2 = false;
                    item.IsGroupingSelected = false;
                }
            }

            IsGroupingSelected = true;
            IsGrouping2 = true;
        }

        /// <summary>
        /// UnGrouping acts only when the child sits in a container other than the one recorded on
        /// its first load, which is the case for a group member.
        /// </summary>
        private void UnGrouping()
        {
            if (OriContainer != null && Container != null && OriContainer != Container)
            {
                IsGroup = false;

                // 開啟menuItem_grouping, menuItem_ungrouping
                if (menuItem_grouping != null)
                    menuItem_grouping.Visibility = System.Windows.Visibility.Visible;

                if (menuItem_ungrouping != null)
                    menuItem_ungrouping.Visibility = System.Windows.Visibility.Collapsed;

                // The child is removed from the group container before being added to
                // OriContainer. Its next Loaded event then updates Container again.
                Container.Children.Remove(this);
                OriContainer.Children.Add(this);

                // 碰一下看看
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                   (ThreadStart)delegate()
                     {
                         // Focus is deferred to ContextIdle priority so it runs after the move and
                         // the pending layout work have been processed.
                         this.Focus();
                     });
            }
        }

        /// <summary>
        /// AddGrouping collects the siblings flagged IsGroupingSelected, computes their bounding
        /// box, and moves them into a new dark-background MdiContainer. That container is hosted by
        /// a new MdiChild added to the current Container at the box's top-left corner. If nothing
        /// is selected, the new objects are discarded, but the flags are still reset.
        /// </summary>
        public void AddGrouping()
        {
            MdiContainer container = new MdiContainer(true);
            container.IsDetach = false;

            MdiChild child = new MdiChild();
            child.Grouping = true;

            container.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#252526");

            child.AddGroupingContainer(container);

            List<MdiChild> list = new List<MdiChild>();

            // The value -1 means "not set yet", so the first selected item always sets all four
            // edges.
            double left = -1, right = -1, top = -1, bottom = -1;
            foreach (MdiChild item in Container.Children)
            {
                if (item.IsGroupingSelected)
                {
                    list.Add(item);

                    // Worked example: A has Left 10, Right 210, Top 20, Bottom 120; B has Left
                    // 250, Right 400, Top 60, Bottom 300. That gives left 10, right 400, top 20,
                    // bottom 300.
                    if (left == -1 || item.Left < left)
                        left = item.Left;

                    if (right == -1 || item.Right > right)
                        right = item.Right;

                    if (top == -1 || item.Top < top)
                        top = item.Top;

                    if (bottom == -1 || item.Bottom > bottom)
                        bottom = item.Bottom;
                }
            }

            // Flags are reset while the selected members are still in Container. Once they move
            // into the new container, this loop would no longer reach them.
            foreach (MdiChild item in Container.Children)
            {
                if (!item.Grouping)
                {
                    item.IsGrouping = false;
                    item.IsGrouping2 = false;
                    item.IsGroupingSelected = false;
                }
            }

            if (list.Count > 0)
            {
                // 這邊設定變更為MdiChild，如果是直接string則會讓widget底圖變更
                child.Width = right - left + 10;
                // Continuing the example, the host is 390 + 10 = 400 wide and 280 + 38 = 318 high;
                // the extra 10 and 38 are added to the box's width and height.
                child.Height = bottom - top + 38;

                foreach (MdiChild child2 in list)
                {
                    child2.IsGroup = true;

                    // 關閉menuItem_grouping, menuItem_ungrouping
                    if (child2.menuItem_grouping != null)
                        child2.menuItem_grouping.Visibility = System.Windows.Visibility.Collapsed;

                    if (child2.menuItem_ungrouping != null)
                        child2.menuItem_ungrouping.Visibility = System.Windows.Visibility.Visible;

                    // The position is captured before removal. It is then shifted by the box
                    // origin, so B at (250, 60) becomes (240, 40) inside the new container.
                    double x = child2.Position.X;
                    double y = child2.Position.Y;

                    Container.Children.Remove(child2);
                    container.Children.Add(child2);

                    child2.Position = new System.Windows.Point(x - left, y - top);
                }
                // The host is added only after all members have left Container, then placed at
                // (left, top), which is (10, 20) in the example.
                Container.Children.Add(child);
                // 設定widget位置
                child.Position = new Point(left, top);

                child.Focus();
            }
        }

        /// <summary>
        /// This always returns 1.0; no screen measurement is taken.
        /// </summary>
        private double GetScreenScale()
        {
            double scale = 1.0;

            return scale;
        }
    }
}
