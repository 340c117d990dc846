/*
 * Manages the trading accounts of an MDI child window: which accounts it filters on or is locked
 * to, how they appear in its title strip, and how changes reach other parts of the application
 * through event platforms fetched from MdiContainer.EventPlatformFactory. Menu clicks and
 * container calls rebuild list_filter_broker_acc as "BrokerId-AccountId" keys.
 * SendFilterAccountEvent then publishes that list and ShowTitleAccounts redraws the label, both
 * queued on the Dispatcher at ContextIdle priority. Lock flags and chosen account masks are kept
 * in dictionaries keyed by the GetHashCode of the window or widget. The window is also wired to
 * its event channels here; widgets are added as new tabs, tab handlers follow ItemsSource changes,
 * grouped windows dispose their widgets on close, and each tab gets a context menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Threading;
using Puzzle.Predefine.Interfaces;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using System.Windows.Threading;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains.Menu;
using System.Runtime;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains.Services.Order;


namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Rebuilds textBlock_accounts as a " | "-joined list of short account labels and sets its
        /// tooltip to the matching display names, one per line. While a filter is active it shows
        /// only the filtered accounts. With no filter it shows every account in
        /// list_all_tradingAccount whose AccountGroupType is Single.
        /// </summary>
        private void ShowTitleAccounts()
        {
            // The delegate runs later on the window's dispatcher thread, after queued work of
            // higher priority, and the caller returns at once; this lets it run after the filter
            // list has been rebuilt by AccountItem_Click.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (textBlock_accounts != null)
                    {
                        // The label starts empty on every call and is rebuilt in full rather than
                        // patched, so an account dropped from the filter also drops out of the
                        // text.
                        textBlock_accounts.Text = "";
                        string sToolTips = "";

                        // Filter case: every entry is a "BrokerId-AccountId" key, in the form
                        // built by AccountItem_Click and SetFilterAccount.
                        if (list_filter_broker_acc.Count > 0)
                        {
                            foreach (var choose_account in list_filter_broker_acc)
                            {
                                Border border = new Border();
                                border.VerticalAlignment = VerticalAlignment.Center;
                                border.Padding = new Thickness(5, 2, 5, 2);
                                border.CornerRadius = new CornerRadius(7);
                                border.Background = System.Windows.Media.Brushes.DarkOrange;
                                border.Margin = new Thickness(0, 0, 3, 0);
                                string sAcc = "";
                                // Linear search for the account whose BrokerId + "-" + AccountId
                                // equals the filter key. The break stops at the first match, so
                                // each filter entry adds at most one label. If nothing matches,
                                // sAcc stays empty and the entry is skipped.
                                foreach (var account in list_all_tradingAccount)
                                {
                                    if (account.BrokerId + "-" + account.AccountId == choose_account)
                                    {
                                        string[] subAcc = account.AccountId.Split('-');
                                        // Label rule: if AccountId has no "-", or its first
                                        // segment starts with 1999 or 1998, the whole AccountId is
                                        // shown. Otherwise only the second segment is shown.
                                        // Examples: "A-B" shows "B", "A-B-C" shows "B", and
                                        // "1999x-B" and "AB" are shown unchanged.
                                        if (subAcc.Length == 1 || subAcc[0].StartsWith("1999")
                                            || subAcc[0].StartsWith("1998"))
                                        {
                                            sAcc = account.AccountId;
                                            if (sToolTips.Length > 0)
                                            {
                                                sToolTips += Environment.NewLine;
                                            }
                                            sToolTips += account.DisplayName;
                                            break;
                                        }
                                        else
                                        {
                                            sAcc = subAcc[1];
                                            if (sToolTips.Length > 0)
                                            {
                                                sToolTips += Environment.NewLine;
                                            }
                                            sToolTips += account.DisplayName;
                                            break;
                                        }
                                    }
                                }

                                // The separator goes in only after the first label, so keys for X,
                                // Y and Z produce "X | Y | Z". The tooltip is reassigned on every
                                // append, so it ends up holding every name collected so far.
                                if (sAcc.Length > 0)
                                {
                                    if (textBlock_accounts.Text.Length > 0)
                                    {
                                        textBlock_accounts.Text += " | ";
                                    }
                                    textBlock_accounts.Text += sAcc;
                                    textBlock_accounts.ToolTip = sToolTips;
                                }
                            }
                        }
                        else
                        {
                            // No filter: every Single account is listed, group accounts are
                            // skipped, and the label rule is the same as above, without a key
                            // match.
                            foreach (var account in list_all_tradingAccount)
                            {
                                if (account.AccountGroupType == AccountGroupType.Single)
                                {
                                    string sAcc = "";
                                    string[] subAcc = account.AccountId.Split('-');
                                    if (subAcc.Length == 1 || subAcc[0].StartsWith("1999")
                                        || subAcc[0].StartsWith("1998"))
                                    {
                                        sAcc = account.AccountId;
                                        if (sToolTips.Length > 0)
                                        {
                                            sToolTips += Environment.NewLine;
                                        }
                                        sToolTips += account.DisplayName;
                                    }
                                    else
                                    {
                                        sAcc = subAcc[1];
                                        if (sToolTips.Length > 0)
                                        {
                                            sToolTips += Environment.NewLine;
                                        }
                                        sToolTips += account.DisplayName;
                                    }

                                    // sAcc is empty only when AccountId itself is empty or ends in
                                    // a bare "-", as with "A-". In that case no label is added,
                                    // but the display name has already gone into the tooltip.
                                    if (sAcc.Length > 0)
                                    {
                                        if (textBlock_accounts.Text.Length > 0)
                                        {
                                            textBlock_accounts.Text += " | ";
                                        }
                                        textBlock_accounts.Text += sAcc;
                                        textBlock_accounts.ToolTip = sToolTips;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while rebuilding is logged with its stack trace and then
                    // swallowed, so the label keeps whatever had been written up to that point.
                    I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                        Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Rebuilds the filter from the checked state of every account menu item, not only the
        /// clicked one. A checked Group item adds the key of each of its sub-accounts. A checked
        /// single item adds its own key. Unchecked items and tags missing from dict_show_acc add
        /// nothing, so unchecking every item leaves an empty filter, which ShowTitleAccounts shows
        /// as all Single accounts.
        /// </summary>
        private void AccountItem_Click(object sender, RoutedEventArgs e)
        {
            list_filter_broker_acc.Clear();
            // The offline list is cleared together with the main list but is not refilled by this
            // handler.
            list_filter_broker_acc_offline.Clear();
            foreach (var menuItem in list_account_menuItem)
            {
                // Tag must be non-null. Its string form is the key into dict_show_acc, and only
                // the first entry in that key's list is read.
                string item_tag = menuItem.Tag.ToString();
                if (dict_show_acc.Keys.Contains(item_tag) &&
                    dict_show_acc[item_tag].Count > 0)
                {
                    if (dict_show_acc[item_tag][0].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (SubAccount sub in dict_show_acc[item_tag][0].SubAccounts)
                        {
                            string broker_id = sub.BrokerId;
                            string accout_id = sub.AccountId;

                            // The Contains check keeps keys unique, so a sub-account shared by two
                            // checked groups is added once.
                            if (menuItem.IsChecked && !list_filter_broker_acc.Contains(broker_id + "-" + accout_id))
                            {
                                list_filter_broker_acc.Add(broker_id + "-" + accout_id);
                            }
                        }
                    }
                    else
                    {
                        string broker_id = dict_show_acc[item_tag][0].BrokerId;
                        string accout_id = dict_show_acc[item_tag][0].AccountId;

                        if (menuItem.IsChecked && !list_filter_broker_acc.Contains(broker_id + "-" + accout_id))
                        {
                            list_filter_broker_acc.Add(broker_id + "-" + accout_id);
                        }
                    }
                }
            }
            // Both calls queue at ContextIdle, so the publish runs before the redraw, and both run
            // after this handler returns.
            SendFilterAccountEvent();
            ShowTitleAccounts();
            return;
        }

        /// <summary>
        /// While any filter is active the filter menu item is coloured red, and the current list is
        /// published on the SetFilterAccount channel of this window's content-channel platform.
        /// Nothing happens unless Tag holds a MenuContext list whose first entry has
        /// EnableFilterAccount set.
        /// </summary>
        private void SendFilterAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    var menuContexts = this.Tag as List<MenuContext>;
                    if (menuContexts != null && menuContexts[0].EnableFilterAccount)
                    {
                        if (menuItem_filterAccount != null)
                        {
                            if (list_filter_broker_acc != null && list_filter_broker_acc.Count > 0)
                            {
                                // The red brush marks an active filter. An empty or null list
                                // restores the normal menu brush.
                                menuItem_filterAccount.Foreground = brush_menuItem_red;
                            }
                            else
                            {
                                menuItem_filterAccount.Foreground = brush_menuItem;
                            }
                        }

                        if (MdiContainer.EventPlatformFactory != null)
                        {
                            // The platform is fetched again on every send, using the string form
                            // of GetCurrentContentChannel(), and stored in the shared
                            // eventPlatform field. If the factory or the platform is null, nothing
                            // is published.
                            eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                            if (eventPlatform != null)
                            {
                                EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                                eventPlatformArgs.Args = list_filter_broker_acc;
                                eventPlatformArgs.SetChannel(EventPlatformChannelEnum.SetFilterAccount);
                                eventPlatform.Publish(eventPlatformArgs);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                        Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Publishes the current IsLockAccount flag on the MdiLock channel of this window's
        /// content-channel platform, queued at ContextIdle. The flag is read when the delegate
        /// runs, not when this method is called.
        /// </summary>
        private void SendLockAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (MdiContainer.EventPlatformFactory != null)
                    {
                        eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                        if (eventPlatform != null)
                        {
                            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                            eventPlatformArgs.Args = IsLockAccount;
                            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannelOfMdiLock);
                            eventPlatform.Publish(eventPlatformArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                        Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// This sender runs synchronously on the caller's thread, unlike the others here, and sets
        /// no Args. Listeners receive only the sender, the content channel and the channel id.
        /// </summary>
        private void SendSelectAccountByUserEvent()
        {
            try
            {
                if (MdiContainer.EventPlatformFactory != null)
                {
                    eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                    if (eventPlatform != null)
                    {
                        EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());                                                
                        eventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannelOfMdiSelectAccountByUser);
                        eventPlatform.Publish(eventPlatformArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                    Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 接收到Container的訊息後，用此函式自動點選menu上帳號
        /// </summary>
        /// <param name="list_account"></param>
        public void SetFilterAccount(System.Collections.Generic.List<string> list_account)
        {
            try
            {
                // The filter is first seeded with every non-empty incoming key, so keys with no
                // matching menu item are still kept. Sub-account keys are then added below.
                list_filter_broker_acc.Clear();
                list_filter_broker_acc_offline.Clear();

                foreach (string acc in list_account)
                {
                    if (!string.IsNullOrEmpty(acc))
                    {
                        list_filter_broker_acc.Add(acc);
                    }
                }

                foreach (var menuItem in list_account_menuItem)
                {
                    string item_tag = menuItem.Tag.ToString();
                    // Items whose tag has no accounts in dict_show_acc are unchecked, whatever the
                    // incoming list contains.
                    if (!dict_show_acc.Keys.Contains(item_tag) || dict_show_acc[item_tag].Count == 0)
                    {
                        menuItem.IsChecked = false;
                        continue;
                    }
                    // Matching uses the item's own BrokerId-AccountId, so a Group item is checked
                    // only if its own key was sent, and its sub-account keys are then added.
                    // Example: an incoming ["B1-G"] for group G with subs B1-S1 and B1-S2 leaves
                    // the filter as ["B1-G", "B1-S1", "B1-S2"].
                    string account = dict_show_acc[item_tag][0].BrokerId + "-" + dict_show_acc[item_tag][0].AccountId;
                    if (list_account.Contains(account))
                    {
                        menuItem.IsChecked = true;
                        if (dict_show_acc[item_tag].Count > 0)
                        {
                            if (dict_show_acc[item_tag][0].AccountGroupType == AccountGroupType.Group)
                            {
                                foreach (var sub_account in dict_show_acc[item_tag][0].SubAccounts)
                                {
                                    string broker_id = sub_account.BrokerId;
                                    string accout_id = sub_account.AccountId;

                                    if (!list_filter_broker_acc.Contains(broker_id + "-" + accout_id))
                                    {
                                        list_filter_broker_acc.Add(broker_id + "-" + accout_id);
                                    }
                                }
                            }
                            else
                            {
                                string broker_id = dict_show_acc[item_tag][0].BrokerId;
                                string accout_id = dict_show_acc[item_tag][0].AccountId;

                                if (!list_filter_broker_acc.Contains(broker_id + "-" + accout_id))
                                {
                                    list_filter_broker_acc.Add(broker_id + "-" + accout_id);
                                }
                            }
                        }
                    }
                    else
                    {
                        menuItem.IsChecked = false;
                    }
                }
                // Publishes the new filter and recolours the filter menu item. ShowTitleAccounts
                // is not called from this method.
                SendFilterAccountEvent();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                    Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps IsEnableSelectAccount as the inverse of the lock and records the lock in
        /// dict_mdi_lockAccount under this window's hash code, where GetLockAccountStatus reads it.
        /// Nothing is published here; SendLockAccountEvent does that separately.
        /// </summary>
        public void SetLockAccountStatus(bool LockAccount)
        {
            IsLockAccount = LockAccount;
            IsEnableSelectAccount = !IsLockAccount;
            dict_mdi_lockAccount[this.GetHashCode()] = IsLockAccount;
        }

        /// <summary>
        /// Returns null rather than false for a hash code that was never recorded, so callers can
        /// tell an unknown window apart from an unlocked one.
        /// </summary>
        public bool? GetLockAccountStatus(int HashCode)
        {
            if (dict_mdi_lockAccount.ContainsKey(HashCode))
            {
                return dict_mdi_lockAccount[HashCode];
            }
            return null;
        }
        
        /// <summary>
        /// Queued at Normal priority, ahead of the ContextIdle work above. It stores accMask for
        /// the current source widget, if there is one, under that widget's hash code. It stores the
        /// mask for this window only while the window is unlocked, so a locked window keeps the
        /// mask it already had.
        /// </summary>
        public void SetSelectedAccount(string accMask, bool lockAccount)
        {       
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (m_fromWidget != null)
                {
                    dict_widget_account[m_fromWidget.GetHashCode()] = accMask;
                }

                if (!IsLockAccount)
                {
                    dict_mdi_account[this.GetHashCode()] = accMask; ;
                }                   
            }));            
        }

        /// <summary>
        /// TryGetValue sets result to null when the hash code is absent, which overwrites the
        /// empty-string start value, so an unknown window gives null.
        /// </summary>
        public string GetLockAccount(int HashCode)
        {
            string result = "";
            dict_mdi_account.TryGetValue(HashCode, out result);
            return result;
        }

        /// <summary>
        /// Writes the mask directly and synchronously, without the IsLockAccount check that
        /// SetSelectedAccount applies, so it sets the stored mask even while the window is locked.
        /// </summary>
        public void SetLockAccount(string accMask)
        {
            dict_mdi_account[this.GetHashCode()] = accMask;
        }

        /// <summary>
        /// Publishes m_tradingAcc on the MdiAccount channel, queued at ContextIdle. The value sent
        /// is whatever the field holds when the delegate runs, not when this method is called.
        /// </summary>
        private void SendChangeAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {                   
                    if (MdiContainer.EventPlatformFactory != null)
                    {
                        eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                        if (eventPlatform != null)
                        {
                            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                            eventPlatformArgs.Args = m_tradingAcc;
                            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannelOfMdiAccount);
                            eventPlatform.Publish(eventPlatformArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                        Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// ToList returns a new list, so callers can change it without altering the live filter.
        /// </summary>
        public List<string> GetFilterAccount()
        {
            return list_filter_broker_acc.ToList();
        }

        /// <summary>
        /// For a grouped window, this walks the nested MdiContainer in the template's
        /// ContentBorder. For each disposable tab item of each child it disposes the item,
        /// publishes a close-widget event carrying its region type, element and titles, and
        /// releases the tab. A full garbage collection follows for any window, and exceptions are
        /// logged.
        /// </summary>
        private void MdiChild_Closed(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Grouping && this.Template != null)
                {
                    // FindName needs the template to be applied. If ContentBorder exists but is
                    // not a Border, the cast throws and the catch below logs it.
                    Border border = (Border)this.Template.FindName("ContentBorder", this);

                    if (border != null)
                    {
                        MdiContainer container = border.Child as MdiContainer;

                        if (container != null)
                        {
                            foreach (MdiChild childWindow in container.Children)
                            {
                                foreach (FrameworkElement obj in childWindow.PART_TabControl.Items)
                                {
                                    System.IDisposable disposable = obj as System.IDisposable;
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                        Func.SystemLogger(LogStatus.Msg_Out, this, "[MdiChild_Closed] Dispose " + disposable.ToString() + " " + disposable.GetHashCode().ToString());
                                        Dictionary<string, object> dic_data = new Dictionary<string, object>();
                                        // The index in the tab items also selects the entry in
                                        // RegionTypeList, which AddWidgetToNewTab appends in the
                                        // same order as ItemsSource.
                                        int tPageIndex = childWindow.PART_TabControl.Items.IndexOf(obj);
                                        if (childWindow.RegionTypeList != null)
                                        {
                                            dic_data["RegionType"] = childWindow.RegionTypeList[tPageIndex].ToString();
                                        }

                                        dic_data["FrameworkElement"] = obj;
                                        dic_data["WidgetTitle"] = childWindow.WidgetTitle;
                                        dic_data["MdiChildTitle"] = childWindow.Title;
                                        //由於PackageApp中的WidgetContainer 已經收不到MdiChild的Closed事件，故改由Mdi來發出移除此FrameworkELement(Widget)的事件
                                        EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, guid);
                                        eventPlatformArgs.Args = dic_data;
                                        // closeWidgetByMdiEventPlatform is assigned in
                                        // InitializeEventPlatform, which therefore has to run
                                        // before the window closes.
                                        closeWidgetByMdiEventPlatform.Publish(eventPlatformArgs);
                                        ReleaseTabItem(obj);
                                    }
                                }
                            }
                        }
                    }
                }
                GCCollect();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Setting CompactOnce makes the next blocking full collection, here the one just below,
        /// also compact the large object heap, after which the setting returns to Default.
        /// </summary>
        void GCCollect()
        {
            I4Framework.Func.SystemLogger(LogStatus.Msg_Out, this, "GC.Collect");

            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
        }

        /// <summary>
        /// 與Container相連
        /// </summary>
        void InitializeEventPlatform()
        {
            // Precondition: MdiContainer.EventPlatformFactory must already be set, since it is
            // used here without a null check. The first three platforms are subscribed to incoming
            // events; the ones after them are only stored for publishing.
            addWidgetToMdiPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfAddWidgetToMdi);
            addWidgetToMdiPlatform.Subscribe(OnAddWidget);

            closeMdiChildByWidgetContainerPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseMdiChildByWidgetContainer);
            closeMdiChildByWidgetContainerPlatform.Subscribe(OnCloseMdiChildByWidgetContainer);

            changeModeByWidgetContainerPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfChangeMode);
            changeModeByWidgetContainerPlatform.Subscribe(OnChangeMode);

            //與WidgetContainer相連
            addWidgetToMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfAddWidget);
            closeWidgetByMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseWidgetByMdi);
            setMdiChildFocusEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfSetMdiChildFocusEvent);

            closeMdiChildByMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseMDIchildByMDI);
            updateOpenedWidgetItemByMdiPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfOpenedWidgetItemByMDI);

            // sendProfileDataPlatform is fetched only on the first call and kept on any later
            // calls.
            if (sendProfileDataPlatform == null)
            {
                sendProfileDataPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfProfileDataWhenTradeWidget);
            }
            //通知選單開啟csv報價訂閱清單
            showProductSelectorWindowEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfShowProductSelectorWindow);
        }

        /// <summary>
        /// Runs only for a detached window. It reads the mini-mode flag from the user INI and, if
        /// that is empty, from global data with default "0". The attach button is shown when the
        /// mode is "0" or this is a child window, unless the app is single-widget, in which case it
        /// is left as it was. In any other case it is collapsed, and the attach menu item copies
        /// the button's visibility.
        /// </summary>
        private void OnChangeMode(object obj)
        {
            if (IsDetach)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                        // The INI value takes priority, and the global permanent value is read
                        // only when the INI entry is empty or missing.
                        string MiniMode = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024);
                        if (string.IsNullOrEmpty(MiniMode))
                        {
                            MiniMode = Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        }
                        if (attachButton != null)
                    {
                            if (MiniMode == "0" || IsChildWindow)
                        {
                                if (!bSingleWidgetApp)
                                 attachButton.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            attachButton.Visibility = Visibility.Collapsed;
                        }

                            if (menuItem_attach != null&&attachButton !=null && !bSingleWidgetApp)
                        {
                            menuItem_attach.Visibility = attachButton.Visibility;
                        }
                    }
                }
                catch (Exception e)
                {
    
                }
            }));
            }
        }

        /// <summary>
        /// Every subscriber on this channel receives each event. The Guid check means only the
        /// window whose guid matches adds the widget, and a payload that is not AddWidgetData is
        /// ignored.
        /// </summary>
        private void OnAddWidget(Object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == this.guid)
                {
                    AddWidgetData addWidgetData = eventPlatformArgs.Args as AddWidgetData;
                    if (addWidgetData != null)
                    {
                        AddWidgetToNewTab(addWidgetData);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                    Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes this window synchronously on its UI thread, as if the close button were clicked,
        /// whatever the event payload is.
        /// </summary>
        private void OnCloseMdiChildByWidgetContainer(Object obj)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
(this as MdiChild).closeButton_Click(null, null);
            }));

        }

        /// <summary>
        /// Keeps three collections in step for the new tab by appending to each in the same order:
        /// the MenuContext list in Tag, RegionTypeList and ItemsSource. Index i then refers to the
        /// same tab in all three. Tag must already hold a List&lt;MenuContext&gt;; otherwise Add
        /// throws and the error is logged.
        /// </summary>
        private void AddWidgetToNewTab(AddWidgetData data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    List<MenuContext> menuContexts = this.Tag as List<MenuContext>;
                    menuContexts.Add(data.MenuContext);
                    this.Tag = menuContexts;
                    RegionTypeList.Add(data.MenuContext.RegionType);
                    this.ItemsSource.Add(data.Widget);
                    if (data.NeedSelectAfterAdd)
                    {
                        // The new widget is last, so Count - 1 selects it. For example, with two
                        // tabs already present, the new one is at index 2.
                        this.PART_TabControl.SelectedIndex = this.ItemsSource.Count - 1;
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Exception, this, ex.Message +
                        Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Removes the mouse and drop handlers from the containers of removed tabs. For added
        /// elements it hooks Loaded and gives IWidget items this window. It then refreshes header
        /// visibility, closes the window when the last tab is gone, and reapplies custom headers,
        /// tab colours and the multi-line layout.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FrameworkElement frameworkElement in e.OldItems)
                {
                    if (this.PART_TabControl != null)
                    {
                        // ContainerFromItem gives null when no TabItem was generated for the
                        // element, and then there is nothing to unhook.
                        TabItem tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(frameworkElement) as TabItem;
                        if (tabItem != null)
                        {
                            tabItem.PreviewMouseLeftButtonDown -= TabItem_PreviewMouseLeftButtonDown;
                            tabItem.MouseMove -= TabItem_MouseMove;
                            tabItem.MouseLeave -= TabItem_MouseLeave;
                            tabItem.Drop -= TabItem_Drop;
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (FrameworkElement frameworkElement in e.NewItems)
                {
                    if (frameworkElement != null)
                    {
                        // Loaded is hooked for every added element, and the widget is handed this
                        // window through SetMdiWindow if it implements IWidget.
                        frameworkElement.Loaded += Item_Loaded;
                        IWidget widget = frameworkElement as IWidget;
                        if (widget != null)
                        {
                            widget.SetMdiWindow(this);
                        }
                    }
                }
            }

            this.SetItemHeaderVisibility();

            if (this.ItemsSource.Count == 0)
            {
                // Emptying ItemsSource closes the window, and the refresh calls below still run
                // after the close.
                this.closeButton_Click(null, null);
            }

            this.SetCustomHeader();
            this.SetTabItemColor();
            this.SetTabMultiLine();
        }

        /// <summary>
        /// Builds a tab's right-click menu once. Later calls for the same tab do nothing because
        /// ContextMenu is already set. Each clickable entry carries a Tuple of the tab and an
        /// action string in its Tag and shares the Mi_Click handler. Building the menu also creates
        /// a default colour-status entry for the tab's content.
        /// </summary>
        private void CreateTabItemContextMenu(TabItem tabItem)
        {
            // 如果右鍵選單存在，則略過不執行
            if (tabItem.ContextMenu == null)
            {
                #region Set default color
                // For a temporary wrapper widget, colour state is keyed by its RealContent rather
                // than the wrapper. An entry is created only when the element has none yet, so an
                // existing colour is kept.
                FrameworkElement frameworkElement = (tabItem.Content as FrameworkElement);
                ITempWidget tempWidget = frameworkElement as ITempWidget;
                if (tempWidget != null)
                {
                    frameworkElement = tempWidget.RealContent;
                }
                if (frameworkElement != null && !dict_tabItemColorStatus.ContainsKey(frameworkElement))
                {
                    dict_tabItemColorStatus[frameworkElement] = new TabItemColorStatus();
                }
                #endregion

                #region Initialize context menu
                ContextMenu cm = new ContextMenu();
                MenuItem mi;
                Tuple<TabItem, string> tuple;

                #region Create and add "change instrument" menu item
                mi = new MenuItem();
                // Each header comes from Func.GetResource using a resource key, with a built-in
                // text passed as the second argument.
                mi.Header = Func.GetResource("WidgetsContainer.Tab.ChangeInstrument", "切换合约").ToString();
                tuple = Tuple.Create(tabItem, "change");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "change instrument" menu item

                #region Create and add "copy tab" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.CopyTab", "复制当前页签").ToString();
                tuple = Tuple.Create(tabItem, "copy");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "copy tab" menu item

                #region Create "tab's color" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.TabColor", "页签颜色").ToString();
                tuple = Tuple.Create(tabItem, "color");
                mi.FontSize = 13;
                mi.Tag = tuple;
                // This is a parent entry only. It has no click handler, and its three submenu
                // entries send the actions foreground, background and resetcolor.
                mi.IsCheckable = false;
                cm.Items.Add(mi);

                MenuItem miChild = new MenuItem();
                miChild.Header = Func.GetResource("WidgetsContainer.Tab.TabForeground", "设置文字颜色").ToString();
                tuple = Tuple.Create(tabItem, "foreground");
                miChild.FontSize = 13;
                miChild.Tag = tuple;
                miChild.Click += Mi_Click;
                mi.Items.Add(miChild);

                miChild = new MenuItem();
                miChild.Header = Func.GetResource("WidgetsContainer.Tab.TabBackground", "设置页签底色").ToString();
                tuple = Tuple.Create(tabItem, "background");
                miChild.FontSize = 13;
                miChild.Tag = tuple;
                miChild.Click += Mi_Click;
                mi.Items.Add(miChild);

                miChild = new MenuItem();
                miChild.Header = Func.GetResource("WidgetsContainer.Tab.TabResetColor", "清除页签颜色").ToString();
                tuple = Tuple.Create(tabItem, "resetcolor");
                miChild.FontSize = 13;
                miChild.Tag = tuple;
                miChild.Click += Mi_Click;
                mi.Items.Add(miChild);
                #endregion Create "tab's color" menu item

                #region Create and add "rename" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.RenameTab", "修改页签名称").ToString();
                tuple = Tuple.Create(tabItem, "rename");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "rename" menu item

                #region Create and add "restore" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.RestoreTabName", "还原页签名称").ToString();
                tuple = Tuple.Create(tabItem, "restore");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "restore" menu item

                #region Create and add "remove" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.RemoveTab", "移除页签").ToString();
                tuple = Tuple.Create(tabItem, "remove");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "remove" menu item

                #region Create and add "breakout" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.BreakOutTab", "独立页签").ToString();
                // The break-out entry sends the action string "split".
                tuple = Tuple.Create(tabItem, "split");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "breakout" menu item
                #region Create and add "setTabtoMultiline" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.AddTabRow", "增加页签显示行数").ToString();
                tuple = Tuple.Create(tabItem, "multiline");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "setTabtoMultiline" menu item

                #region Create and add "setTabToSinglerow" menu item
                mi = new MenuItem();
                mi.Header = Func.GetResource("WidgetsContainer.Tab.RemoveTabRow", "减少页签显示行数").ToString();
                tuple = Tuple.Create(tabItem, "singleline");
                mi.FontSize = 13;
                mi.Tag = tuple;
                mi.Click += Mi_Click;
                cm.Items.Add(mi);
                #endregion Create and add "setTabToSinglerow" menu item
                #region attach context menu to tab and set event
                // Cm_Opened is hooked once, when the menu is attached, and runs each time the menu
                // opens.
                tabItem.ContextMenu = cm;
                cm.Opened += Cm_Opened;
                #endregion attach context menu to tab and set event
                #endregion Initialize context menu
            }
        }
    }
}
