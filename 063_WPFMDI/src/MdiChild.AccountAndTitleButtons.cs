/*
 * Handles the title bar and tab strip of an MDI child: account choice and locking, the account
 * filter, group link buttons, maximize and minimize for docked and detached windows, tab
 * switching, and screen captures. The chosen account is kept in m_tradingAcc. Its
 * "BrokerId-AccountId" key, the lock flag and the window state are stored in dictionaries keyed by
 * this child's GetHashCode. Account filters are built into list_filter_broker_acc and published on
 * the FILTER_BROKER_ACC channel of the event platform fetched for the current content channel.
 * Switching tabs reorders list_select_view, then queues LoadRealContent, header scrolling and
 * SendFilterAccountEvent on the dispatcher. Group handlers pass group id, color and check state to
 * the children returned by GetAllStickyChildren or GetGroupOtherChildren.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Puzzle.Predefine.Common;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;

namespace WPF.MDI
{
    public partial class MdiChild : Control,IMdiWindow
    {
        #region delay searchFilter
        /// <summary>
        /// Marks the next SelectionChanged as coming from a mouse press, so only that change is
        /// recorded in dict_mdi_account. Selections set from code leave the flag false and are not
        /// recorded.
        /// </summary>
        private void ComboBox_account_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            b_click_ComboBox_account = true;
        }
        #endregion delay searchFilter

        #region 模仿Combobox的Account欄位鎖定功能

        /// <summary>
        /// Toggles the lock, records it, raises the lock event and then either saves the current
        /// account key (when locking) or calls OnAccountUpdate (when unlocking). The lock event is
        /// sent before the account key is written.
        /// </summary>
        private void Grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsLockAccount = !IsLockAccount;
            // Selection is enabled exactly when the lock is off, so a locked child cannot change
            // its account through the combo box.
            IsEnableSelectAccount = !IsLockAccount;

            // The lock state is stored per child, using this instance's hash code as the key.
            dict_mdi_lockAccount[this.GetHashCode()] = this.IsLockAccount;

            SendLockAccountEvent();

            if (this.IsLockAccount)
            {
                if(m_tradingAcc != null)
                {
                    // The key joins broker and account with a dash. For example, broker "B1" and
                    // account "A9" give "B1-A9", which is the same format used in the filter
                    // lists.
                    dict_mdi_account[this.GetHashCode()] = m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId;
                }
            }
            else
            {
                // Unlocking stores no account key and hands off to OnAccountUpdate.
                OnAccountUpdate();
            }
        }
        #endregion 模仿Combobox的Account欄位鎖定功能

        #region combobox filterAccount
        /// <summary>
        /// Unchecking the filter clears both lists and publishes the now empty list. An empty
        /// filter list is what this code sends when no account filter applies. Unlike the Checked
        /// handler, it does not check the factory or the fetched platform for null before
        /// publishing.
        /// </summary>
        private void CheckBox_filterAccount_Unchecked(object sender, RoutedEventArgs e)
        {
            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();
            // The event platform is fetched again on each call, so the publish goes to the channel
            // of the content shown at that moment.
            this.eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(this.GetCurrentContentChannel().ToString());
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
            // The list object itself is passed as Args, so later Clear or Add calls on it change
            // what any holder of these args sees.
            eventPlatformArgs.Args = list_filter_broker_acc;
            eventPlatformArgs.SetChannel((EventPlatformChannelEnum)EventPlatformEnum.FILTER_BROKER_ACC);
            this.eventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// Builds the filter from the selected account and publishes it. For a combined account,
        /// each distinct sub-account key is added once. For a plain account, its single key is
        /// added. With no account selected, an empty list is published. For example, sub-accounts
        /// B1/A1, B1/A2 and B1/A1 give ["B1-A1","B1-A2"].
        /// </summary>
        private void CheckBox_filterAccount_Checked(object sender, RoutedEventArgs e)
        {
            list_filter_broker_acc.Clear();
            // The offline list is only cleared here; this method never fills it.
            list_filter_broker_acc_offline.Clear();
            if (m_tradingAcc != null)
            {
                if(m_tradingAcc.AccountGroupType == AccountGroupType.CombineAccount)
                {
                    foreach (SubAccount subAcc in m_tradingAcc.SubAccounts)
                    {
                        string brokerId = subAcc.BrokerId;
                        string accountId = subAcc.AccountId;
                        // The Contains check keeps a sub-account that appears twice from being
                        // added twice.
                        if (!list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                        {
                            list_filter_broker_acc.Add(brokerId + "-" + accountId);
                        }
                    }
                }
                else
                {
                    list_filter_broker_acc.Add(m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId);
                }
            }

            // When the factory or the fetched platform is missing, the list is still rebuilt but
            // no event is published.
            if (MdiContainer.EventPlatformFactory != null)
            {
                this.eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(this.GetCurrentContentChannel().ToString());
                if (this.eventPlatform != null)
                {
                    EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                    eventPlatformArgs.Args = list_filter_broker_acc;
                    eventPlatformArgs.SetChannel((EventPlatformChannelEnum)EventPlatformEnum.FILTER_BROKER_ACC);
                    this.eventPlatform.Publish(eventPlatformArgs);
                }
            }
        }
        #endregion combobox filterAccount

        #region combobox account
        /// <summary>
        /// m_tradingAcc is reset first, so an empty selection or an item without a Tag leaves it
        /// null. The change event is then sent with that value, the filter is rebuilt when the
        /// filter box is active, and the key is recorded only for mouse-driven changes.
        /// </summary>
        private void ComboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            m_tradingAcc = null;
            if (comboBox_account.SelectedIndex >= 0)
            {
                var selectedItem = comboBox_account.SelectedItem as ComboBoxItem;
                // Items are expected to be ComboBoxItem instances whose Tag holds a
                // TradingAccount. A Tag of any other type also leaves m_tradingAcc null.
                if (selectedItem.Tag != null)
                {
                    m_tradingAcc = selectedItem.Tag as TradingAccount;
                }
            }

            SendChangeAccountEvent();

            // IsChecked == true excludes the unset (null) state of the check box, so the filter is
            // rebuilt only when the box is visibly checked.
            if (checkBox_filterAccount != null && checkBox_filterAccount.Visibility == System.Windows.Visibility.Visible
                && checkBox_filterAccount.IsChecked == true)
            {
                // The filter is rebuilt for the new account. The Checked handler does not read its
                // event args, so passing null is fine.
                CheckBox_filterAccount_Checked(checkBox_filterAccount, null);
            }


            // The flag is cleared as it is used, so a single mouse press allows at most one
            // recorded selection change.
            if (b_click_ComboBox_account)
            {
                b_click_ComboBox_account = false;
                if (m_tradingAcc != null)
                {
                    dict_mdi_account[this.GetHashCode()] = m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId;
                }
            }
        }
        #endregion combobox account

        #region 群組連結按鈕的visibility,Checked,Unchecked事件
        /// <summary>
        /// When the group button of a docked child stops being visible and no other grouped
        /// children remain, the button is unchecked. Detached windows are ignored.
        /// </summary>
        private void GroupButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsDetach)
            {
                return;
            }

            // NewValue is the new IsVisible value; only the change to hidden is handled.
            if ((bool)e.NewValue == false)
            {
                var toggleButton = sender as ToggleButton;
                // The test uses the button's own Visibility. A button hidden only because an
                // ancestor collapsed still has Visibility Visible and keeps its check state.
                if (toggleButton != null && toggleButton.Visibility != Visibility.Visible)
                {
                    //如果Focused Window是Visible但是沒有作分離，不能分群
                    if (GetGroupOtherChildren(true).Count == 0)
                    {
                        // Unchecking here runs the Unchecked handler's path, which clears the
                        // group id if one is set.
                        toggleButton.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checking starts a new group owned by this child, unless it already has a group id. Then
        /// every sticky child with a visible group button whose check state differs gets the same
        /// group id and color and is checked. Each child's id is set before its button is checked,
        /// so a Checked handler of this kind on that child returns at its group-id test and does
        /// not start another group.
        /// </summary>
        private void GroupButton_Checked(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.MdiChildGroupId))
            {
                return;
            }

            // The container's counter gives each new group the next color number. For example, a
            // counter of 3 becomes 4, and this group shows 4 on its buttons.
            this.Container.GroupColorIndex++;
            this.GroupColorIndex = this.Container.GroupColorIndex;
            // The group id is taken from this child's guid, so the group is named after the child
            // that started it.
            this.MdiChildGroupId = this.guid.ToString();

            List<MdiChild> children = GetAllStickyChildren();
            ToggleButton toggleButton = sender as ToggleButton;
            // The sender must be a ToggleButton; its Content shows the group color number.
            toggleButton.Content = this.GroupColorIndex;
            foreach (MdiChild item in children)
            {
                if (item.groupButton != null && item.groupButton.Visibility == Visibility.Visible)
                {
                    // Children whose buttons already match are skipped. Children that already
                    // belong to a group keep their id and color and only have their check state
                    // synced.
                    if (item.groupButton.IsChecked != toggleButton.IsChecked)
                    {
                        //因為只有指到真正有連結按鈕的子視窗才會這個判斷句裡面才會執行，
                        //所以need to set(MdiChildGroupId,GroupColorIndex)for every child in GroupOtherChildren
                        if (string.IsNullOrEmpty(item.MdiChildGroupId))
                        {
                            item.MdiChildGroupId = this.MdiChildGroupId;
                            item.GroupColorIndex = this.GroupColorIndex;
                            item.groupButton.Content = this.GroupColorIndex;
                        }
                        item.groupButton.IsChecked = toggleButton.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking dissolves the whole group. A detached window only clears its own id. Each
        /// other member has its id cleared and its button unchecked, and is taken out of Maximized
        /// if needed; then the same is done for this child. UpdateAllGroupButton runs last.
        /// </summary>
        private void GroupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                this.MdiChildGroupId = "";
                return;
            }

            if (string.IsNullOrEmpty(this.MdiChildGroupId))
            {
                // Returning when there is no group id also stops the chain started below: each
                // member's id is cleared before its button is unchecked, so its own Unchecked
                // handling, if it comes here, exits at this test.
                return;
            }

            // The member list is taken while this child still has its group id.
            List<MdiChild> items_groupOtherChildren = GetGroupOtherChildren(false);
            foreach (var item in items_groupOtherChildren)
            {
                item.MdiChildGroupId = "";
                item.groupButton.IsChecked = false;
                if (item.WindowState == System.Windows.WindowState.Maximized)
                {
                    // LockWindowSizeOnce is raised just before leaving Maximized, for the state
                    // change that follows.
                    item.LockWindowSizeOnce = true;
                    item.WindowState = System.Windows.WindowState.Normal;
                }
            }

            this.MdiChildGroupId = "";
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.LockWindowSizeOnce = true;
                this.WindowState = System.Windows.WindowState.Normal;
            }
            UpdateAllGroupButton();
        }
        #endregion 群組連結按鈕的visibility,Checked,Unchecked事件
        #region 分群連結按鈕
        /// <summary>
        /// Clicking the border toggles whether this child is selected for grouping.
        /// </summary>
        private void Border_grouping_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsGroupingSelected = !IsGroupingSelected;
        }
        #endregion 分群連結按鈕

        /// <summary>
        /// Cancel resets the grouping-mode flags on every child whose Grouping is false. Children
        /// already marked Grouping keep their flags. Every element of Container.Children is
        /// expected to be an MdiChild.
        /// </summary>
        private void Btn_grouping_cancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (MdiChild item in this.Container.Children)
            {
                if (item.Grouping == false)
                {
                    item.IsGrouping = false;
                    item.IsGrouping2 = false;
                    item.IsGroupingSelected = false;
                }
            }
        }

        private void Btn_grouping_ok_Click(object sender, RoutedEventArgs e)
        {
            // Confirming hands the current grouping selection to AddGrouping.
            AddGrouping();
        }

        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            // The attach menu item is passed as the sender, so the menu handler behaves as if the
            // menu item were clicked.
            this.MenuItem_attach_Click(this.menuItem_attach, null);
        }

        private void DetachButton_Click(object sender, RoutedEventArgs e)
        {
            this.MenuItem_detach_Click(null, null);
        }

        /// <summary>
        /// Acts only on a detached child. A grouped DetachWindow scales all windows in its group so
        /// the group's bounding rectangle fills the screen's working area, or restores their saved
        /// bounds. A single DetachWindow saves its bounds and maximizes, or restores them. Any
        /// other host window simply toggles Maximized and Normal. Exceptions are logged.
        /// </summary>
        private void MaximizeButton_for_detachWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDetach)
                {
                    DetachWindow win = System.Windows.Window.GetWindow(this) as DetachWindow;
                    if (win != null)
                    {
                        if (win.IsGroupDetachWindow)
                        {
                            // These are the other windows in the group; this window is handled
                            // after the loop, using the same scaling.
                            List<DetachWindow> groupOtherWindows = win.GetGroupOtherWindow(false);
                            if (win.WindowState == System.Windows.WindowState.Normal)
                            {
                                System.Windows.Forms.Screen currScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(win).Handle);
                                Rect rect = win.GetGroupBoundRect();
                                // Each window keeps its place within the group after scaling. For
                                // example, with a 1920×1040 working area and a 960×520 group
                                // rectangle, both rates are 2. A window 100 px right of the
                                // rectangle's left edge and 400 px wide moves to WorkingArea.X+200
                                // and becomes 800 px wide.
                                double xRate = (currScreen.WorkingArea.Width) / rect.Width;
                                double yRate = (currScreen.WorkingArea.Height) / rect.Height;

                                foreach (DetachWindow item in groupOtherWindows)
                                {
                                    item.WindowState = System.Windows.WindowState.Maximized;
                                    // The bounds from before scaling are saved here; the restore
                                    // branch reads them back.
                                    item.WindowNormalHeight = item.Height;
                                    item.WindowNormalWidth = item.Width;
                                    item.WindowNormalLeft = item.Left;
                                    item.WindowNormalTop = item.Top;

                                    item.Left = currScreen.WorkingArea.X + (item.Left - rect.Left) * xRate;
                                    item.Top = currScreen.WorkingArea.Y + (item.Top - rect.Top) * yRate;
                                    item.Width = item.Width * xRate;
                                    item.Height = item.Height * yRate;
                                }

                                win.WindowState = System.Windows.WindowState.Maximized;
                                win.WindowNormalHeight = win.Height;
                                win.WindowNormalWidth = win.Width;
                                win.WindowNormalLeft = win.Left;
                                win.WindowNormalTop = win.Top;

                                win.Left = currScreen.WorkingArea.X + (win.Left - rect.Left) * xRate;
                                win.Top = currScreen.WorkingArea.Y + (win.Top - rect.Top) * yRate;
                                win.Height = win.Height * yRate;
                                win.Width = win.Width * xRate;
                            }
                            else
                            {
                                // Restoring puts back the bounds saved when the group was
                                // maximized.
                                foreach (DetachWindow item in groupOtherWindows)
                                {
                                    item.WindowState = System.Windows.WindowState.Normal;
                                    item.Height = item.WindowNormalHeight;
                                    item.Width = item.WindowNormalWidth;
                                    item.Left = item.WindowNormalLeft;
                                    item.Top = item.WindowNormalTop;
                                }

                                win.WindowState = System.Windows.WindowState.Normal;
                                win.Height = win.WindowNormalHeight;
                                win.Width = win.WindowNormalWidth;
                                win.Left = win.WindowNormalLeft;
                                win.Top = win.WindowNormalTop;
                            }
                        }
                        else//Single Window
                        {
                            if (win.WindowState == System.Windows.WindowState.Normal)
                            {
                                System.Windows.Forms.Screen currScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(win).Handle);
                                // The single window's bounds are saved before maximizing, so the
                                // else branch can restore them exactly.
                                win.WindowNormalHeight = win.Height;
                                win.WindowNormalWidth = win.Width;
                                win.WindowNormalLeft = win.Left;
                                win.WindowNormalTop = win.Top;
                                win.WindowState = System.Windows.WindowState.Maximized;
                            }
                            else
                            {
                                win.WindowState = System.Windows.WindowState.Normal;
                                win.Height = win.WindowNormalHeight;
                                win.Width = win.WindowNormalWidth;
                                win.Left = win.WindowNormalLeft;
                                win.Top = win.WindowNormalTop;
                            }
                        }
                    }
                    else
                    {
                        Window win_mainWindow = System.Windows.Window.GetWindow(this);
                        if (win_mainWindow.WindowState == System.Windows.WindowState.Maximized)
                        {
                            win_mainWindow.WindowState = System.Windows.WindowState.Normal;
                        }
                        else
                        {
                            win_mainWindow.WindowState = System.Windows.WindowState.Maximized;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Double-clicking the bottom resize edge stretches the child to full height: it moves to
        /// the top and takes the container's height minus the top panel. Grouped children are left
        /// alone.
        /// </summary>
        private void ResizeBottom_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsGroupMdiChild)
            {
                return;
            }

            if (Container != null && Container.WindowCanvas != null)
            {
                this.Position = new Point(this.Position.X, 0);
                // For example, a container 900 high with a 40-high top panel gives a height of
                // 860.
                this.Height = Container.ActualHeight - Container.TopPanel.ActualHeight;
            }
        }

        /// <summary>
        /// Behaves the same as the bottom edge: the child moves to the top and fills the available
        /// height.
        /// </summary>
        private void ResizeTop_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsGroupMdiChild)
            {
                return;
            }

            if (Container != null && Container.WindowCanvas != null)
            {
                this.Position = new Point(this.Position.X, 0);
                this.Height = Container.ActualHeight - Container.TopPanel.ActualHeight;
            }
        }

        #region 遮罩搜尋
        /// <summary>
        /// Turns the mask on with search off, then asks the mask content to reset its state. Any
        /// exception from that reset is swallowed, so the click still leaves the mask shown.
        /// </summary>
        private void Border_search_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsMask = true;
            IsMaskSearch = false;
#pragma warning disable CS0618 // 類型或成員已經被取代
            Dispatcher.Invoke(new Action(() => {
#pragma warning restore CS0618 // 類型或成員已經被取代
                try
                {
                    IMdiChildAppendContent mdiChildAppendContent = MaskContent as IMdiChildAppendContent;

                    if (mdiChildAppendContent != null)
                        mdiChildAppendContent.ResetState();

                }
                catch (Exception)
                {
                    //do not throw exceptison
                }
            }));
        }
        #endregion
        #region clear filter
        /// <summary>
        /// Clears every account menu check and both filter lists, and restores the filter menu's
        /// normal foreground. It then publishes the empty list, meaning no filter, and refreshes
        /// the accounts shown in the title.
        /// </summary>
        private void MenuItem_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem menuItem in list_account_menuItem)
            {
                menuItem.IsChecked = false;
            }
            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();
            menuItem_filterAccount.Foreground = brush_menuItem;
            this.eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(this.GetCurrentContentChannel().ToString());
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
            eventPlatformArgs.Args = list_filter_broker_acc;
            eventPlatformArgs.SetChannel((EventPlatformChannelEnum)EventPlatformEnum.FILTER_BROKER_ACC);
            this.eventPlatform.Publish(eventPlatformArgs);
            ShowTitleAccounts();
        }
        #endregion
        #region Border_PreviewMouseDown??

        private void BaseBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 滑鼠移動 Focus選取
        private void BaseBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Looks up the named template parts. The separator is shown only together with the
        /// selected title; if a part is not in the template, nothing changes for it.
        /// </summary>
        public void ShowSelectedTitle()
        {
            TextBlock Header_separator = (TextBlock)this.Template.FindName("Header_separator", this);
            TextBlock selectedTitle = (TextBlock)this.Template.FindName("Header_selectedTitle", this);
            if (selectedTitle != null)
            {
                selectedTitle.Visibility = Visibility.Visible;
                if(Header_separator != null)
                {
                    Header_separator.Visibility = Visibility.Visible;
                }
            }
        }

        #region init
        /// <summary>
        /// A left click opens the button's context menu at once. Marking the event handled stops it
        /// from bubbling to the child's other mouse handling.
        /// </summary>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.ContextMenu != null)
            {
                button.ContextMenu.IsOpen = true;
            }

            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Handles a change of tab. A negative index clears SelectedRegionType. A repeat of the
        /// same index returns early. A real change maps the index to its region type, clears the
        /// setting items and moves the view to the front of list_select_view. The rest is queued on
        /// the dispatcher: it loads real content, scrolls the header to the tab and resends the
        /// filter event.
        /// </summary>
        private void PART_TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (PART_TabControl.SelectedIndex < 0)
                {
                    this.SelectedRegionType = null;
                    // -1 ensures the next valid selection passes the same-index check below.
                    old_SelectedIndex = -1;
                    return;
                }

                if (old_SelectedIndex == PART_TabControl.SelectedIndex)
                    return;

                old_SelectedIndex = PART_TabControl.SelectedIndex;
                // The region type is set only when RegionTypeList has an entry at this index;
                // otherwise the previous value stays.
                if (this.RegionTypeList != null && this.RegionTypeList.Count - 1 >= PART_TabControl.SelectedIndex)
                {
                    this.SelectedRegionType = this.RegionTypeList[PART_TabControl.SelectedIndex];
                }

                // old_SelectedIndex and last_selectedIndex get the same value here, but only
                // old_SelectedIndex is reset when the selection is cleared. So after a clear,
                // reselecting the same tab takes the else branch: setting items are not cleared
                // and the list is not reordered.
                if (last_selectedIndex != PART_TabControl.SelectedIndex)
                {
                    last_selectedIndex = PART_TabControl.SelectedIndex;
                    //不是初始化的時候, 要清掉 setting button的 content
                    //Trigger Remove Content Property: re-generate MenuContext
                    this.ClearSettingItem();

                    var item = (FrameworkElement)this.PART_TabControl.SelectedItem;
                    // Removing and reinserting at index 0 keeps list_select_view in
                    // most-recent-first order. For example, [B, A, C] with A selected becomes [A,
                    // B, C]. Add on an empty list does the same as Insert(0).
                    list_select_view.Remove(item);

                    ITempWidget itemTemplate = item as ITempWidget;
                    if (itemTemplate != null)
                    {
                        // For a placeholder tab, its RealContent is tracked rather than the
                        // placeholder itself, which was removed just above.
                        list_select_view.Remove(itemTemplate.RealContent);
                        if (list_select_view.Count == 0)
                        {
                            list_select_view.Add(itemTemplate.RealContent);
                        }
                        else
                        {
                            list_select_view.Insert(0, itemTemplate.RealContent);
                        }
                    }
                    else
                    {
                        if (list_select_view.Count == 0)
                        {
                            list_select_view.Add(item);
                        }
                        else
                        {
                            list_select_view.Insert(0, item);
                        }
                    }
                }
                else
                {
                    last_selectedIndex = PART_TabControl.SelectedIndex;
                }

                // This work is queued, so it runs after the current selection handler returns. It
                // is skipped while the child is minimized.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    try
                    {
                        if (this.WindowState == System.Windows.WindowState.Minimized)
                        {
                            return;
                        }

                        LoadRealContent();

                        int index = PART_TabControl.SelectedIndex;
                        var tabItemwidth = PART_TabControl.ActualWidth;
                        double offset = 0;
                        // The offset is the sum of the widths of the tab headers before the
                        // selected one. For example, headers 80 and 120 wide with index 2 give
                        // 200. Headers without a generated container add nothing.
                        for (int i = 0; i < index; i++)
                        {
                            var tabHeader = this.ItemsSource[i];
                            var tabItem = PART_TabControl.ItemContainerGenerator.ContainerFromItem(tabHeader) as TabItem;
                            if (tabItem != null)
                            {
                                offset += tabItem.ActualWidth;
                            }
                        }
                        var scv = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;
                        if (scv != null)
                        {
                            // Removing the handler before adding it keeps repeated tab changes
                            // from subscribing it more than once.
                            PART_TabControl.PreviewMouseWheel -= this.PART_TabControl_PreviewMouseWheel;
                            PART_TabControl.PreviewMouseWheel += this.PART_TabControl_PreviewMouseWheel;

                            scv.ScrollToHorizontalOffset(offset);
                        }
                        // The filter event is sent after LoadRealContent, so it follows whatever
                        // content is now selected.
                        SendFilterAccountEvent();
                    }
                    catch (Exception ex2)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
                    }
                }));
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        private void PART_TabControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scv = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;
            if (scv?.IsMouseOver == true)
            {
                // Scrolling the wheel moves the tab headers sideways. A wheel-up Delta of 120
                // moves the offset 120 to the left. This happens only while the pointer is over
                // the header ScrollViewer.
                scv.ScrollToHorizontalOffset(scv.HorizontalOffset - e.Delta);
            }
        }

        /// <summary>
        /// Swaps a placeholder tab for its real content, or syncs the title's channel with a normal
        /// tab. Returns true after a swap, or after a sync where both sides support channels;
        /// otherwise it returns false, including on any error.
        /// </summary>
        public bool LoadRealContent()
        {
            try
            {
                if (this.PART_TabControl != null && this.PART_TabControl.SelectedIndex >= 0)
                {
                    FrameworkElement selectContent = this.PART_TabControl.SelectedItem as FrameworkElement;
                    // The placeholder's index also addresses the Tag list and RegionTypeList,
                    // which are kept parallel to ItemsSource.
                    int index = this.ItemsSource.IndexOf(selectContent);
                    ITempWidget selectContentTemplate = selectContent as ITempWidget;

                    if (selectContentTemplate != null)
                    {
                        // If the real content is already in ItemsSource, the swap has happened
                        // before, and the method falls through to return false.
                        if (!this.ItemsSource.Contains(selectContentTemplate.RealContent))
                        {
                            //取塞進去的 item and 產生真實的 ViewModel and UserControl
                            selectContentTemplate.SetNewTabParameterToContent();

                            //replace traceId to <newcontent>'s menucontext 
                            var tag = this.Tag as List<MenuContext>;
                            // Tag must hold a List<MenuContext> in the same order as ItemsSource;
                            // the placeholder's entry is replaced by the real one at the same
                            // position.
                            tag.RemoveAt(index);
                            tag.Insert(index, selectContentTemplate.RealMenuContext);
                            this.Tag = tag;

                            this.RegionTypeList.RemoveAt(index);
                            this.RegionTypeList.Insert(index, selectContentTemplate.RealMenuContext.RegionType);

                            //把真實的 view 塞進去item的尾巴
                            this.ItemsSource.Add(selectContentTemplate.RealContent);

                            //調整位置
                            int tailIndex = this.ItemsSource.Count - 1;
                            // Appending and then moving places the real view where the placeholder
                            // was. For example, [P0, T1, P2] with index 1 becomes [P0, T1, P2, R],
                            // then [P0, R, T1, P2]; after T1 is removed it is [P0, R, P2].
                            this.ItemsSource.Move(tailIndex, index);

                            //selectcontent 重新設一次value，因為需要重新算他的（部分Region的）DataContext
                            this.PART_TabControl.SelectedItem = selectContentTemplate.RealContent;

                            //連結子控件的的channel
                            IChannelObject targetContent = selectContentTemplate.RealContent as IChannelObject;
                            if (targetContent != null)
                            {
                                IChannelObject titleContent = this.TitleContent as IChannelObject;
                                if (titleContent != null)
                                {
                                    titleContent.SetChannelId(targetContent.GetChannelId());
                                }
                            }

                            //移除暫時的 item
                            this.ItemsSource.Remove(selectContent);

                            return true;
                        }
                    }
                    else
                    {
                        Guid currentGroup;

                        IChannelObject selectContentChannelObj = selectContent as IChannelObject;
                        if (selectContentChannelObj != null)
                        {
                            var titleContentChannelObj = this.TitleContent as IChannelObject;
                            if (titleContentChannelObj != null)
                            {
                                currentGroup = selectContentChannelObj.GetChannelId();
                                titleContentChannelObj.SetChannelId(currentGroup);

                                // The content's channel id is checked again at ContextIdle
                                // priority. If it changed after the first copy, the title is
                                // updated once more through the captured currentGroup.
                                this.Dispatcher.InvokeAsync(() =>
                                {
                                    if (currentGroup != selectContentChannelObj.GetChannelId())
                                    {
                                        currentGroup = selectContentChannelObj.GetChannelId();
                                        titleContentChannelObj.SetChannelId(currentGroup);
                                    }
                                }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                                return true;
                            }

                }
            }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Renders the control at 96 DPI into a bitmap of its current size, encodes it as PNG in
        /// memory, and loads that stream into a BitmapImage. On failure, for example a control with
        /// zero width or height, the error is logged and an Image without a Source is returned.
        /// </summary>
        public static System.Windows.Controls.Image CaptureImage(FrameworkElement control)
        {
            System.Windows.Controls.Image result = new System.Windows.Controls.Image();
            try
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                  (int)(control.ActualWidth),
                  (int)(control.ActualHeight), 96, 96,
                  PixelFormats.Pbgra32);
                rtb.Render(control);

                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                System.IO.MemoryStream imageStream = new System.IO.MemoryStream();
                pngEncoder.Save(imageStream);

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = imageStream;
                bitmapImage.EndInit();

                result.Source = bitmapImage;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Builds a PNG encoder with up to two frames: the first only when control is an MdiChild,
        /// the second from control2. It then decodes the saved stream into a System.Drawing.Image.
        /// Any exception is logged and null is returned.
        /// </summary>
        public static System.Drawing.Image CaptureImage2(FrameworkElement control, FrameworkElement control2 = null)
        {
            System.Drawing.Image drawImage = null;
            try
            {
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                if (control != null)
                {
                    MdiChild mdiChil1 = control as MdiChild;
                    if (mdiChil1 != null)
                    {
                        // The bitmap is enlarged by the child's Left and Top, so the render fits
                        // within it. For example, a width of 400 at Left 50 gives 450 pixels.
                        RenderTargetBitmap rtb = new RenderTargetBitmap(
                        (int)(control.ActualWidth) + (int)mdiChil1.Left,
                        (int)(control.ActualHeight) + (int)mdiChil1.Top, 96, 96,
                        PixelFormats.Pbgra32);
                        rtb.Render(control);
                        pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    }
                }

                if (control2 != null)
                {
                    RenderTargetBitmap rtb = new RenderTargetBitmap(
                    (int)(control2.ActualWidth),
                    (int)(control2.ActualHeight), 96, 96,
                    PixelFormats.Pbgra32);
                    rtb.Render(control2);
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                }
                System.IO.MemoryStream imageStream = new System.IO.MemoryStream();
                pngEncoder.Save(imageStream);
                drawImage = System.Drawing.Image.FromStream(imageStream);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return drawImage;
        }

        /// <summary>
        /// 給外部(MainWindow.xaml)呼叫設定滑鼠在這個View上面，就Focus對應的MdiChild
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Any mouse button press that reaches the child marks it as focused, after the base
            // handling runs.
            base.OnMouseDown(e);

            this.Focused = true;
        }

        /// <summary>
        /// 滑鼠按下minimize button觸發
        /// 視窗縮到最小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // A detached child minimizes its host window. A docked child toggles: from Minimized
            // it returns to its previous state, with the whole group and the title content
            // restored; otherwise it minimizes the group into a small bar and stores its title
            // content. Each new state is recorded in dict_mdi_winState.
            if (isDetach)
            {
                Window.GetWindow(this).WindowState = System.Windows.WindowState.Minimized;
                return;
            }
            else
            {
                StackPanel stackPanel = (StackPanel)this.Template.FindName("stackPanel_addButton", this);

                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    // Only a child that was maximized before minimizing is maximized again, using
                    // the saved maximizedDimension animation. Any other child returns to Normal.
                    if (this.previousWindowState == WindowState.Maximized)
                    {
                        List<MdiChild> items = GetGroupOtherChildren(false);
                        foreach (var item in items)
                        {
                            dict_mdi_winState[item.GetHashCode()] = WindowState.Maximized;
                            item.LockWindowSizeOnce = true;
                            item.WindowState = System.Windows.WindowState.Maximized;
                            item.BeginAnimation(item.maximizedDimension.Location, item.maximizedDimension.Width, item.maximizedDimension.Height);
                        }
                        dict_mdi_winState[this.GetHashCode()] = WindowState.Maximized;
                        this.LockWindowSizeOnce = true;
                        WindowState = System.Windows.WindowState.Maximized;
                        this.BeginAnimation(maximizedDimension.Location, maximizedDimension.Width, maximizedDimension.Height);
                    }
                    else
                    {
                        List<MdiChild> items = GetGroupOtherChildren(false);
                        foreach (var item in items)
                        {
                            dict_mdi_winState[item.GetHashCode()] = WindowState.Normal;
                            item.WindowState = System.Windows.WindowState.Normal;
                        }
                        dict_mdi_winState[this.GetHashCode()] = WindowState.Normal;
                        WindowState = System.Windows.WindowState.Normal;
                    }

                    if(titleContentControl != null)
                    {
                        // The title content stored when minimizing is put back.
                        TitleContent = titleContentControl;
                    }

                    if (stackPanel != null)
                    {
                        stackPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    double x = 0;
                    double y = 0;

                    // The bar is 180×29 at 80% of the free width. For example, a container 1180
                    // wide gives (1180-180)×0.8 = 800. A container narrower than 180 gives a
                    // negative value, which is clamped to 0.
                    double xx = this.Container.ActualWidth - 180;
                    xx = xx * 0.8;
                    if (xx < 0) xx = 0;

                    Point newPos = new Point(xx, y);
                    double newWidth = 180;
                    double newHeight = 29;
                    double delay = 0;
                    List<MdiChild> items = GetGroupOtherChildren(false);
                    foreach (var item in items)
                    {
                        dict_mdi_winState[item.GetHashCode()] = WindowState.Minimized;
                        item.LockWindowSizeOnce = true;
                        item.WindowState = System.Windows.WindowState.Minimized;
                        item.BeginAnimation(newPos, newWidth, newHeight, delay);
                    }
                    dict_mdi_winState[this.GetHashCode()] = WindowState.Minimized;
                    this.LockWindowSizeOnce = true;
                    WindowState = System.Windows.WindowState.Minimized;
                    // Only this child's animation has the 400 duration and the callback. When it
                    // finishes, group buttons are refreshed, unless this is a grouped child.
                    this.BeginAnimation(newPos, newWidth, newHeight, delay, 400, new Action(() =>
                       {
                           if (!IsGroupMdiChild)
                           {
                               UpdateAllGroupButton();
                           }
                       }));

                    //隱藏的時候把RegionManager的內容設到整合視窗裡面
                    if(this.TitleContent != null)
                    {
                        // The title content is kept in titleContentControl before being cleared.
                        // If it is not a ContentControl, the field becomes null and restoring
                        // skips it.
                        titleContentControl = TitleContent as ContentControl;
                    }
                    this.TitleContent = null;

                    if (stackPanel != null)
                    {
                        stackPanel.Visibility = Visibility.Hidden;
                    }
                }
            }
            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 滑鼠按下Maximized Button觸發
        /// 視窗最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Maximize works only when the MenuContext of the current tab allows it, and it does
            // nothing when detached. From Minimized the title content is put back first. The state
            // then toggles: Maximized becomes Normal, and Normal or Minimized becomes Maximized.
            // Only this child changes; other group members are not touched here.
            List<MenuContext> ctx = this.Tag as List<MenuContext>;

            int currentIndex = this.PART_TabControl.SelectedIndex;

            if (ctx != null)
            {
                // With no tab selected, SelectedIndex is -1, so the first MenuContext decides.
                if (!ctx[currentIndex < 0 ? 0 : currentIndex].EnableMaximize)
                {
                    return;
                }
            }

            if (isDetach)
            {
                return;
            }
            else
            {
                //讓隱藏按鈕視窗復原時,把原本TitleContent設回去
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    if (this.titleContentControl != null)
                    {
                        TitleContent = titleContentControl;
                    }
                }

                if (this.WindowState == WindowState.Maximized)
                {
                    dict_mdi_winState[this.GetHashCode()] = WindowState.Normal;
                    WindowState = System.Windows.WindowState.Normal;
                }
                else //normal or minimized
                {
                    dict_mdi_winState[this.GetHashCode()] = WindowState.Maximized;
                    WindowState = System.Windows.WindowState.Maximized;
                }

                StackPanel stackPanel = (StackPanel)this.Template.FindName("stackPanel_addButton", this);
                if (stackPanel != null)
                {
                    stackPanel.Visibility = Visibility.Visible;
                }
            }

            // e is null when the method is called from code, so Handled is set only for real
            // clicks.
            if (e != null)
            {
                e.Handled = true;
            }
        }
    }
}
