/*
 * Opens widgets as MDI children inside this container, removes their tracking when they close, and
 * saves the current page layout. AddMdiChildToMdiContainer posts its work to the dispatcher. That
 * work focuses an existing tool window or source tab when one matches, otherwise reuses or creates
 * an MdiChild, resolves the view, adds it, and may move the child into a detached window. The
 * dictionaries filled there are keyed by region type plus startup parameter, by source GUID and by
 * the child that opened a tool window; MdiChild_Closing empties them. SaveAllPage saves the main
 * page first and then each child process's page through SavePage, which chooses a page name before
 * calling DoSavePage.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using WPF.MDI;
using WidgetsContainer.ViewModels;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// FromMdiChild links a tool window to the child that opened it. isPrepare builds the child
        /// invisible and non-clickable so it can be shown later, and isDetach with isPrepare sends
        /// it straight to a detached window. Everything after the logging runs later on the
        /// dispatcher, so the child does not exist yet when this method returns.
        /// </summary>
        void AddMdiChildToMdiContainer(MenuContext menuContext, string RegionType, OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs, WindowState windowState = WindowState.Normal, MdiChild FromMdiChild = null, bool openFromMenu = false, bool isPrepare = false, bool isDetach = false)
        {
            // Stays empty when no args are given, so the key RegionType + StartUpParam falls back
            // to the bare region type, e.g. "X" + "" gives "X".
            string StartUpParam = "";
            if (openWidgetEventPlatformArgs != null)
            {
                StartUpParam = openWidgetEventPlatformArgs.StartUpParam;
            }
            CommonLogs.Debug(this, $"[AddMdiChildToMdiContainer] {menuContext.ControlName} StartUpParam={StartUpParam} openFromMenu={openFromMenu.ToString()} isPrepare={isPrepare.ToString()} isDetach={isDetach.ToString()}");
            // The view list for this key is created now, before the deferred work runs, so the
            // Contains and Add calls made on it later never meet a missing key.
            if (!dict_RegionTypeView.ContainsKey(RegionType + StartUpParam)) {
                dict_RegionTypeView[RegionType + StartUpParam] = new List<FrameworkElement>();
            }
            // The new child's Tag holds this one-element list. The duplicate checks below read
            // element 0 of such Tags to learn a child's region type.
            List<MenuContext> list_menuContext = new List<MenuContext>();
            list_menuContext.Add(menuContext);

            MdiChild mdiChild = null;

            // ContextIdle delays creation until the dispatcher has finished its higher-priority
            // work. A return inside the lambda only abandons this deferred open.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // A tool-window region type is single-instance. An existing docked child of
                    // the same type is focused instead, and one already living in a detached
                    // window simply stops the open.
                    if (ToolWindowRegionTypes.Contains(RegionType))
                    {
                        try
                        {
                            if (PART_MdiContainer != null)
                            {
                                foreach (var child in PART_MdiContainer.Children)
                                {
                                    if (child == null)
                                    {
                                        continue;
                                    }
                                    var item_menuContext = child.Tag as List<MenuContext>;
                                    if (item_menuContext == null)
                                    {
                                        continue;
                                    }
                                    else if (item_menuContext[0].RegionType.ToString() == RegionType)
                                    {
                                        child.Focus();
                                        return;
                                    }
                                }
                            }
                            // Each detached window keeps its own container, and only that
                            // container's first child is checked for the region type.
                            foreach (var window in PART_MdiContainer.list_detach_window)
                            {
                                if (window == null)
                                {
                                    continue;
                                }
                                if (window.container == null)
                                {
                                    continue;
                                }
                                if (window.container.Children.Count == 0)
                                {
                                    continue;
                                }
                                var tmpChild = window.container.Children[0];
                                if (tmpChild == null)
                                {
                                    continue;
                                }
                                var item_menuContext = tmpChild.Tag as List<MenuContext>;
                                if (item_menuContext == null)
                                {
                                    continue;
                                }
                                else if (item_menuContext[0].RegionType.ToString() == RegionType)
                                {
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error during the duplicate search is logged, and the open
                            // continues as if no duplicate had been found.
                            CommonLogs.Error(this, ex);
                        }
                    }

                    // openNewWindow decides whether the child is detached. parentWindow becomes
                    // the owner of that detached window, and isTopMost sets its topmost flag.
                    bool openNewWindow = false;
                    Window parentWindow = null;
                    bool isTopMost = false;
                    // Only the first entry whose text appears in the region type's name is acted
                    // on, because every path through a match ends the loop.
                    foreach (var str in OpenInDetachWindowRegionTypes)
                    {
                        if (menuContext.RegionType.ToString().Contains(str))
                        {
                            // The setting is read from UserSetting.ini first. When it is missing
                            // or empty, the permanent app data value is used with "1" as its
                            // default, so matching types open in their own window unless the
                            // setting says otherwise.
                            string iniPath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                            string orderBoxOpenInWindow = TCoreAPI.Util.ReadString("AppManager", "OrderBoxOpenInWindow", null, iniPath);
                            if (string.IsNullOrEmpty(orderBoxOpenInWindow))
                            {
                                orderBoxOpenInWindow = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxOpenInWindow", "1");
                            }
                            if (orderBoxOpenInWindow == "1")
                            {
                                openNewWindow = true;
                            }
                            // A child that gets its own window is always topmost. A docked one is
                            // topmost only in mini mode.
                            if (openNewWindow)
                            {
                                isTopMost = true;
                            }
                            else
                            {
                                if (MiniMode == 1)
                                {
                                    isTopMost = true;
                                }
                            }

                            // These names force a new window whatever the setting says. The set is
                            // wider when browserMode is "0".
                            if (browserMode == "0")
                            {
                                if (str == "TVChart" || str == "IVRankList" || str == "OIList" || str == "WatchListView")
                                {
                                    openNewWindow = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (str == "IVRankList")
                                {
                                    openNewWindow = true;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    if (openWidgetEventPlatformArgs != null)
                    {
                        // When the request comes from a view in a detached window listed by this
                        // container or by the sender's own container, or when the app hosts a
                        // single widget, the new child opens in its own window. That window is
                        // owned by the sender's window and takes its topmost flag unless it is
                        // already topmost.
                        var sender_view = openWidgetEventPlatformArgs.Sender as FrameworkElement;
                        if (sender_view != null)
                        {
                            var sender_window = Window.GetWindow(sender_view);
                            if (sender_window != null)
                            {
                                MdiContainer tmpMdiContainer = null;
                                DetachWindow tmpWindow = sender_window as DetachWindow;
                                if (tmpWindow != null)
                                {
                                    tmpMdiContainer = tmpWindow.container;
                                }
                                if (tmpMdiContainer != null && tmpMdiContainer.list_detach_window.Contains(sender_window) || PART_MdiContainer.list_detach_window.Contains(sender_window))
                                {
                                    //20240513 J1:只有在OrderBook中成交和委託按 Switch，但沒有點擊掛單上方的空白處"子母Docking的視窗"，會有WindowTitle的問題。
                                    //不應該在有子母Docking的視窗中，點擊技術法則
                                    parentWindow = sender_window;
                                    openNewWindow = true;
                                    if (!isTopMost)
                                    {
                                        isTopMost = sender_window.Topmost;
                                    }
                                }
                                else if (bSingleWidgetApp)
                                {
                                    parentWindow = sender_window;
                                    openNewWindow = true;
                                    if (!isTopMost)
                                    {
                                        isTopMost = sender_window.Topmost;
                                    }
                                }
                            }
                        }

                        // A request carrying a known SourceGuid reactivates the tab that shows the
                        // earlier view instead of opening another one. The view is stored under
                        // that GUID further down.
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            if (dict_sourceGuid_RegionTypeView.ContainsKey(openWidgetEventPlatformArgs.SourceGuid))
                            {
                                FrameworkElement sourceView = dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid];
                                foreach (var item in PART_MdiContainer.Children)
                                {
                                    if (item.ItemsSource.Contains(sourceView))
                                    {
                                        item.PART_TabControl.SelectedItem = sourceView;
                                        item.Focus();
                                        return;
                                    }
                                }
                            }
                        }

                        // Without AddNewWindow, an existing docked child of the same region type
                        // is reused, so the new view becomes another tab in it.
                        if (!openWidgetEventPlatformArgs.AddNewWindow)
                        {
                            foreach (var item in PART_MdiContainer.Children)
                            {
                                List<MenuContext> item_menuContext = item.Tag as List<MenuContext>;
                                if (item_menuContext == null || item_menuContext.Count < 1) { continue; }
                                if (item_menuContext[0].RegionType.ToString() == RegionType) {
                                    mdiChild = item;
                                    break;
                                }
                            }
                        }
                    }

                    // The mask is wanted only when there is nothing to show yet: no args at all,
                    // or args with no Param, Symbol, ClassTypeInfo or Month.
                    bool isMask = openWidgetEventPlatformArgs == null || ((string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param)
                                    && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol)
                                    && openWidgetEventPlatformArgs.ClassTypeInfo == null
                                    && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Month)));
                    
                    if (mdiChild == null)
                    {
                        // Each new child gets the closing handler, so the tracking set up below is
                        // undone when it closes.
                        mdiChild = new MdiChild();
                        mdiChild.IsChildWindow = isChildWindow;
                        mdiChild.Closing += MdiChild_Closing;
                        mdiChild.Loaded += MdiChild_Loaded;

                        // The title content is always requested here, and the mask follows the
                        // same rule as isMask.
                        SetMdiChildProperty(mdiChild, list_menuContext, StartUpParam, true, openWidgetEventPlatformArgs == null || ((string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param)
                                                      && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol)
                                                      && openWidgetEventPlatformArgs.ClassTypeInfo == null
                                                      && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Month))));

                        double screenScale = Common.GetScreenScale();
                        if (menuContext.MinWidth > 0) {
                            mdiChild.MinWidth = menuContext.MinWidth;
                        }
                        if (menuContext.MinHeight > 0) {
                            mdiChild.MinHeight = menuContext.MinHeight;
                        }
                        mdiChild.MinWidth = 100;
                        mdiChild.MinHeight = 100;
                        
                        if (openWidgetEventPlatformArgs != null)
                        {
                            if (openWidgetEventPlatformArgs.IsTopmost)
                            {
                                mdiChild.Topmost = openWidgetEventPlatformArgs.IsTopmost;
                            }
                        }
                    }
                    else
                    {
                        // A reused child has its mask refreshed for the new args. If it is
                        // minimized, it is restored through its minimize button handler.
                        mdiChild.IsMask = isMask;
                        if (mdiChild.WindowState == WindowState.Minimized)
                        {
                            mdiChild.minimizeButton_Click(null, null);
                        }
                    }

                    // Records which child opened this tool window, so MdiChild_Closing can close
                    // the tool window together with its opener.
                    if (ToolWindowRegionTypes.Contains(RegionType) && FromMdiChild != null && mdiChild != null)
                    {
                        dict_from_mdiChild[mdiChild] = FromMdiChild;
                        mdiChild.ParentRegionTypeList = FromMdiChild.RegionTypeList.ToList();
                    }
                    if (openWidgetEventPlatformArgs != null && !string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                    {
                        mdiChild.WidgetTitle = openWidgetEventPlatformArgs.WidgetTitle;
                    }

                    DateTime resolveStart = DateTime.Now;
                    CommonLogs.Debug(this, $"[AddMdiChildToMdiContainer] Resolve start {menuContext.RegionType?.ToString()}");
                    // The view is resolved from the module's container by its region type. A null
                    // result is only logged here.
                    FrameworkElement view = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                    if (view != null)
                    {
                        CommonLogs.Debug(this, $"[AddMdiChildToMdiContainer] Resolve end {menuContext.RegionType?.ToString()} HashCode={view.GetHashCode().ToString()}{CalcTimeSpent(resolveStart)}");
                        // The view's hash code is the key for its own startup parameter and for
                        // the profile data sent next.
                        dict_hashCode_startUpParam[view.GetHashCode()] = StartUpParam;
                        Common.SetRenderModeSoftwareOnly(view);
                        SendProfileData(1, menuContext.ControlName, view.GetHashCode(), "");
                    }
                    else
                    {
                        CommonLogs.Debug(this, $"[AddMdiChildToMdiContainer] Resolve end {menuContext.RegionType?.ToString()} --> NULL");
                    }

                    // In detach mode the view is left out of dict_RegionTypeView and out of the
                    // opened-widget list below.
                    bool isDetachMode = MiniMode == 1 || openNewWindow;

                    if (openWidgetEventPlatformArgs != null) {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            // A custom title is remembered per region type in
                            // dict_regionType_title2 and also under the child's hash code.
                            dict_regionType_title2[menuContext.RegionType.ToString()] = openWidgetEventPlatformArgs.WidgetTitle;
                            mdiChild.Title = openWidgetEventPlatformArgs.WidgetTitle;

                            //20220901 子母Docking的dock工具欄title，需要需有該視窗才做更新
                            dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = openWidgetEventPlatformArgs.WidgetTitle;
                        }
                        // The args Guid becomes the view's channel id, and a view that accepts
                        // open parameters receives the whole args object.
                        if (view is IChannelObject view_object)
                        {
                            view_object.SetChannelId(openWidgetEventPlatformArgs.Guid);
                        }

                        if (view is IMasterOpenWidget view2)
                        {
                            view2.SetOpenParameter(openWidgetEventPlatformArgs);
                        }
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            // Storing the view under its SourceGuid lets a later request with the
                            // same GUID jump back to this tab.
                            dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid] = view;
                        }
                    }


                    // The view joins the child's tabs before the child itself is added to the
                    // container.
                    mdiChild.AddContent(view, menuContext);
                    // A prepared child stays in the container but is invisible and ignores clicks
                    // until it is needed.
                    if (isPrepare)
                    {
                        mdiChild.IsPrepare = true;
                        mdiChild.Opacity = 0;
                        mdiChild.IsHitTestVisible = false;
                    }
                    // A reused child is already in the container, so only new ones are added.
                    if (!PART_MdiContainer.Children.Contains(mdiChild))
                    {
                        PART_MdiContainer.Children.Add(mdiChild);
                    }
                    // Tool windows get the simple style and are never recorded in the
                    // opened-widget list.
                    if (menuContext.IsToolWindow)
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        mdiChild.SetToolWindowStyle();
                        
                    }
                    else if (ToolWindowRegionTypes.Contains(RegionType))
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        mdiChild.SetToolWindowStyle();
                    }
                    else
                    {
                        // The view's Tag carries its tab title. It is chosen in this order: the
                        // args title, the title for region type plus startup parameter, the title
                        // for the region type alone, then the menu's window title. A Tag that is
                        // already set is kept.
                        if (view.Tag == null) {
                            if (openWidgetEventPlatformArgs != null && !string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                            {
                                view.Tag = openWidgetEventPlatformArgs.WidgetTitle;
                            }
                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                            {
                                view.Tag = dict_regionType_title[menuContext.RegionType.ToString() + StartUpParam];
                            }
                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                            {
                                view.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                            }
                            else
                            {
                                view.Tag = menuContext.WindowTitle;
                            }
                        }

                        CommonLogs.Debug(this, "Create MenuItem " + menuContext.RegionName);

                        // Only docked views are tracked under their key. Prepared views without a
                        // custom title skip the opened-widget update.
                        if (!isDetachMode)
                        {
                            if (!dict_RegionTypeView[RegionType + StartUpParam].Contains(view))
                            {
                                dict_RegionTypeView[RegionType + StartUpParam].Add(view);
                            }
                            if (openWidgetEventPlatformArgs == null || string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                            {
                                if (!isPrepare)
                                {
                                    UpdateOpenedWidgetItem(mdiChild.Title, RegionType, view, "");
                                }
                            }
                            else
                            {
                                // A custom title is passed along so the opened-widget entry shows
                                // it, even for a prepared child.
                                UpdateOpenedWidgetItem(mdiChild.Title, RegionType, view, openWidgetEventPlatformArgs.WidgetTitle);
                            }
                        }
                    }

                    // Selecting the view makes its tab the visible one, including when it was
                    // added to a reused child.
                    if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.Items.Contains(view))
                    {
                        mdiChild.PART_TabControl.SelectedItem = view;
                        //windowrightmenu的寫法，只有在dockpanel的window區塊，開啟的才會Focus
                        if (!isPrepare)
                        {
                            mdiChild.Focus();
                        }
                    }

                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (openWidgetEventPlatformArgs.From != null)
                        {
                            MdiChild FromChild = openWidgetEventPlatformArgs.From as MdiChild;
                            if (FromChild != null)
                            {
                                // A child opened from another child is placed 15 units right of
                                // and below it, e.g. an opener at (200, 100) puts the new child at
                                // (215, 115).
                                mdiChild.Position = new Point(FromChild.Left + 15, FromChild.Top + 15);
                            }
                        }
                    }

                    if (mdiChild != null)
                    {
                        // A prepared docked child is queued in list_flashOrderBox. A prepared
                        // detached child goes to list_flashOrderBox_detach once its window exists.
                        if (isPrepare && !isDetach)
                        {
                            list_flashOrderBox.Add(mdiChild);
                            CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] list_flashOrderBox.Count=" + list_flashOrderBox.Count.ToString());
                        }
                        // Detaching happens in mini mode, for a non-prepared child that needs a
                        // new window, in a single-widget app, or for a prepared child flagged for
                        // detach.
                        if (MiniMode == 1 || (!isPrepare && openNewWindow) || bSingleWidgetApp || (isDetach && isPrepare))
                        {
                            // The detached window relies on the child's link back to this
                            // container.
                            if(mdiChild.Container == null)
                            {
                                mdiChild.Container = PART_MdiContainer;
                            }
                            bool shouldActedInDetachWindow = true;
                            // A prepared child not flagged for detach can still reach this point
                            // through mini mode or single-widget mode, and it stays docked.
                            if (isPrepare && !isDetach)
                            {
                                shouldActedInDetachWindow = false;
                            }
                            if (shouldActedInDetachWindow)
                            {
                                var MenuContextSize = GetMenuContextSize(menuContext);

                                CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] call AddDetachWindow _size=" + MenuContextSize.ToString());

                                // The window size follows the menu context, and the window takes
                                // the topmost flag and parent window chosen above.
                                var win = mdiChild.AddDetachWindow(false, isTopMost, MenuContextSize.Width, MenuContextSize.Height, -1, -1, parentWindow, openFromMenu: openFromMenu, multiScreenVertical: multiScreenVertical);
                                if (isPrepare)
                                {
                                    //20230501 按規格要求抽取資金水位，需一次打開多個視窗並隨時準備好
                                    if (isDetach)
                                    {
                                        list_flashOrderBox_detach.Add(mdiChild);
                                        CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] list_flashOrderBox_detach.Count=" + list_flashOrderBox_detach.Count.ToString());
                                    }
                                }

                                //如果是TWindow試著盡量處理Z-Order
                                if (ToolWindowRegionTypes.Contains(menuContext.RegionType.ToString()))
                                {
                                    // Owning a tool window by the sender's window keeps it above
                                    // that window in the Z-order.
                                    if (parentWindow != null)
                                    {
                                        win.Owner = parentWindow;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the deferred open is logged, and the open stops at that
                    // point.
                    CommonLogs.Error(this, ex);
                }
            }));

        }

        /// <summary>
        /// Runs when a child created above closes. It first closes every tool window opened from
        /// this child, then drops the child's own link, then removes its views from
        /// dict_RegionTypeView and from the opened-widget list.
        /// </summary>
        private void MdiChild_Closing(object sender, RoutedEventArgs e)
        {
            try
            {
                var mdiChild = sender as MdiChild;
                try
                {
                    if (mdiChild != null)
                    {
                        // The keys are copied first because closing a tool child runs this handler
                        // again, which removes that child from dict_from_mdiChild during the loop.
                        // The ContainsKey check skips keys already removed.
                        var lis_mdiChild = dict_from_mdiChild.Keys.Cast<MdiChild>().ToList();
                        foreach (var item_mdiChild in lis_mdiChild)
                        {
                            if (dict_from_mdiChild.ContainsKey(item_mdiChild))
                            {
                                if (dict_from_mdiChild[item_mdiChild] == mdiChild)
                                {
                                    item_mdiChild.closeButton_Click(null, null);
                                }
                            }
                        }

                        if (dict_from_mdiChild.ContainsKey(mdiChild))
                        {
                            dict_from_mdiChild.Remove(mdiChild);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
                // Unsubscribing stops this handler from running a second time for the same child.
                mdiChild.Closing -= MdiChild_Closing;

                // An empty child, or one living in a detached window, has no views tracked here.
                if (mdiChild.ItemsSource.Count == 0)
                {
                    return;
                }
                if (mdiChild.IsDetach)
                {
                    return;
                }


                List<MenuContext> list_menuContext = mdiChild.Tag as List<MenuContext>;
                string widget_title = mdiChild.Title;
                string StartUpParam = "";
                // The startup parameter is found by the child's title. Without an entry, the key
                // becomes the bare region type.
                if (dict_StartUpParam.ContainsKey(widget_title)) {//20211019 不用 Remove
                    StartUpParam = dict_StartUpParam[widget_title];
                }

                foreach (var menu in list_menuContext)
                {
                    string key = menu.RegionType.ToString();
                    foreach (FrameworkElement view in mdiChild.ItemsSource)
                    {
                        bool isRemove = false;
                        // A view wrapped in a TempWidget is tracked by its RealContent, so both
                        // the view and its wrapped content are checked.
                        if (dict_RegionTypeView[key + StartUpParam].Contains(view))
                        {
                            dict_RegionTypeView[key + StartUpParam].Remove(view);
                            isRemove = true;
                        }
                        else
                        {
                            TempWidget tempWidget = view as TempWidget;
                            if (tempWidget != null)
                            {
                                if (dict_RegionTypeView[key + StartUpParam].Contains(tempWidget.RealContent))
                                {
                                    dict_RegionTypeView[key + StartUpParam].Remove(tempWidget.RealContent);
                                    isRemove = true;
                                }
                            }
                        }
                        // The opened-widget list is updated with a null view only when something
                        // was removed. The key with the title suffix is tried before the plain
                        // key.
                        if (isRemove)
                        {
                            //20220314 根據視窗名稱清除
                            if (dict_RegionTypeView.ContainsKey(key + StartUpParam + mdiChild.Title))
                            {
                                UpdateOpenedWidgetItem(mdiChild.Title, key, null, mdiChild.Title);
                            }
                            else if (dict_RegionTypeView.ContainsKey(key + StartUpParam))
                            {
                                UpdateOpenedWidgetItem(mdiChild.Title, key, null, "");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// Fills a new child's startup parameter, title, size, topmost flag, region-type list,
        /// title content and mask content from the first menu context.
        /// </summary>
        void SetMdiChildProperty(MdiChild mdiChild, List<MenuContext> list_menuContext, string startUpParam, bool useTitleContent = true, bool useMaskContent = true)
        {
            try
            {
                string WidgetTitle = list_menuContext[0].WindowTitle;
                string iniStartUpParam = "";
                // A startup parameter from a clicked menu item takes priority over the one passed
                // in.
                if (!string.IsNullOrEmpty(click_menuItem_startUpParam))
                {
                    iniStartUpParam = click_menuItem_startUpParam;
                }
                else if (!string.IsNullOrEmpty(startUpParam))
                {
                    iniStartUpParam = startUpParam;
                }
                mdiChild.StartUpParam = iniStartUpParam;
                // The title comes, in order, from the title stored for region type plus startup
                // parameter, then for the region type alone, then from a resource named after the
                // region type's type name. It falls back to the menu's window title when the
                // result is empty.
                if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString() + iniStartUpParam))
                {
                    WidgetTitle = dict_regionType_title[list_menuContext[0].RegionType.ToString() + iniStartUpParam];
                }
                else if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString()))
                {
                    WidgetTitle = dict_regionType_title[list_menuContext[0].RegionType.ToString()];
                }
                else
                {
                    WidgetTitle = I4Framework.Func.GetResource(list_menuContext[0].RegionType.Name, "").ToString();
                }

                if (string.IsNullOrEmpty(WidgetTitle))
                {
                    WidgetTitle = list_menuContext[0].WindowTitle;
                }
                mdiChild.Title = WidgetTitle;

                double screenScale = Common.GetScreenScale();
                // The control name uses the menu's window title, not the display title chosen
                // above.
                mdiChild.Name = list_menuContext[0].WindowTitle;

                Size size = GetMenuContextSize(list_menuContext[0]);
                mdiChild.Height = size.Height;
                mdiChild.Width = size.Width;
                mdiChild.MinHeight = list_menuContext[0].MinHeight;
                mdiChild.MinWidth = list_menuContext[0].MinWidth;
                mdiChild.MinWidth = 100;
                mdiChild.MinHeight = 100;
                mdiChild.Topmost = list_menuContext[0].Topmost;
                mdiChild.AutoHideTitle = list_menuContext[0].AutoHideTitle;
                // An existing list is cleared in place, so any other holder of the same list
                // object also sees it empty.
                if (mdiChild.RegionTypeList == null)
                {
                    mdiChild.RegionTypeList = new List<Type>(); //20210816 因為過去有地方會真接Clear掉
                }
                else
                {
                    mdiChild.RegionTypeList.Clear();
                }

                // The title and mask contents are Prism region hosts named by the menu context, so
                // views can be injected into them by region name.
                if (useTitleContent && !string.IsNullOrEmpty(list_menuContext[0].MdiChildTitleRegionType))
                {
                    ContentControl tcc = new ContentControl();
                    RegionManager.SetRegionName(tcc, list_menuContext[0].MdiChildTitleRegionType);
                    mdiChild.TitleContent = tcc;
                }

                if (!string.IsNullOrEmpty(list_menuContext[0].MdiChildMaskRegionType))
                {
                    ContentControl cc = new ContentControl();
                    RegionManager.SetRegionName(cc, list_menuContext[0].MdiChildMaskRegionType);
                    mdiChild.MaskContent = cc;
                    // The mask content is attached whenever it is named, but it is shown only when
                    // useMaskContent is true.
                    if (useMaskContent)
                    {
                        mdiChild.IsMask = true;
                    }

                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Saves the main page, which counts as success in mini mode without saving, then each live
        /// child process's page. Once any save fails, the &amp;&amp; short-circuits and the
        /// remaining children are not saved.
        /// </summary>
        bool SaveAllPage()
        {
            bool saveResult = MiniMode == 1 || SavePage();
            if (saveResult)
            {
                var lis_window_pid = dict_child_window_name.Keys.ToList();
                foreach (var child_pid in lis_window_pid)
                {
                    try
                    {
                        if (list_silent_window_pid.Contains(child_pid)) //20210913 無聲視窗應由partner主動觸發
                        {
                            continue;
                        }
                        // Pids are stored as strings, and one that does not parse is skipped.
                        // Looking up a pid with no running process throws, which the catch logs
                        // before moving to the next child.
                        int iPID = 0;
                        if (int.TryParse(child_pid, out iPID))
                        {
                            if (Process.GetProcessById(iPID) != null)
                            {
                                saveResult = saveResult && SavePage(child_pid: child_pid);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonLogs.Error(this, ex);
                    }                    
                }
            }

            return saveResult;
        }


        /// <summary>
        /// Chooses pageName and calls DoSavePage. Returns true on a save or on publishing a save
        /// request, and false when silent, cancelled, left without a name, or on an error.
        /// </summary>
        bool SavePage(bool use_last = false, string child_pid = "")
        {
            try
            {
                if (m_silent_mode == 1)
                {
                    CommonLogs.Debug(this, $"SavePage m_silent_mode=1 ---> return false");
                    return false;
                }


                CommonLogs.Debug(this, $"SavePage use_last={use_last.ToString()} pageName={pageName} m_silent_mode={m_silent_mode.ToString()} child_pid={child_pid}");
                // use_last saves to the fixed page "last". For a child window it saves to
                // windowName plus "_last" instead, e.g. "Trade" becomes "Trade_last", unless the
                // name already ends that way.
                if (use_last)
                {
                    if (isChildWindow)
                    {
                        if (!windowName.EndsWith("_last"))
                        {
                            pageName = windowName + "_last";
                            CommonLogs.Debug(this, $"SavePage 1 pageName={pageName}");
                        }                        
                    }
                    else
                    {
                        pageName = "last";
                        CommonLogs.Debug(this, $"SavePage 2 pageName={pageName}");
                    }
                    
                }
                else
                {
                    string window_name = "";
                    // For a child process the stored window name is used. A child window instead
                    // reads its name from the main window's title label, with "_last" removed.
                    if (!string.IsNullOrEmpty(child_pid))
                    {
                        dict_child_window_name.TryGetValue(child_pid, out window_name);
                    }
                    if (isChildWindow)
                    {
                        var label = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                        window_name = label.Content.ToString().Replace("_last", "");
                    }
                    CommonLogs.Debug(this, $"SavePage child_window_name={window_name}");

                    string reloadName = "";
                    if (!string.IsNullOrEmpty(window_name))
                    {
                        // Looks in the Pages folder for a file named PAGE_FILE plus the window
                        // name. A match saves without asking the user for a name.
                        string sPagesDir = I4Framework.Prop.AppRootPath + "Pages";
                        if (Directory.Exists(sPagesDir))
                        {
                            string[] sAllFiles = Directory.GetFiles(sPagesDir);
                            if (sAllFiles.Length > 0)
                            {
                                foreach (string filePath in sAllFiles)
                                {
                                    FileInfo fi = new FileInfo(filePath);
                                    if (fi.Name == PAGE_FILE + window_name)
                                    {
                                        reloadName = window_name;
                                        break;
                                    }

                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(reloadName))
                    {
                        string newTitle = reloadName;
                        FileInfo p = new FileInfo(Assembly.GetEntryAssembly().Location);
                        if (string.IsNullOrEmpty(newTitle))
                        {
                            newTitle = windowName;
                        }
                        else
                        {
                            windowName = newTitle;
                        }
                        // In the main window with a child process name, the save is handed off by
                        // publishing SAVE_PAGE with the title and pid instead of writing here.
                        if (!isChildWindow && !string.IsNullOrEmpty(window_name))
                        {
                            if (!string.IsNullOrEmpty(newTitle))
                            {
                                TopicPublish(SAVE_PAGE + newTitle + ",PID=" + child_pid);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            pageName = newTitle;
                        }

                        CommonLogs.Debug(this, $"SavePage 1 isChildWindow={isChildWindow.ToString()} pageName={pageName} windowName={windowName}");
                    }
                    else
                    {
                        // When no page file exists, the user names the layout in a dialog, and
                        // spaces are stripped from the name.
                        pageSettingWin = new LayoutSettingWindow(4);

                        if (!string.IsNullOrEmpty(window_name))
                        {
                            pageSettingWin.text_window_name.Text = window_name;
                        }
                        if (isChildWindow)
                        {
                            var label = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                            pageSettingWin.text_window_name.Text = label.Content.ToString().Replace("_last", "");
                        }
                        pageSettingWin.text_window_name.Visibility = Visibility.Visible;

                        if (!string.IsNullOrEmpty(pageSettingWin.text_window_name.Text))
                        {
                            pageSettingWin.viewModel.NewLayoutName = pageSettingWin.text_window_name.Text.Trim().Replace(" ", "");
                        }
                        pageSettingWin.Owner = Window.GetWindow(this);
                        // Topmost is turned off for all windows while the modal dialog is shown so
                        // it is not hidden behind them, then turned back on afterwards.
                        Common.SetAllWindowTopmostStatus(false);
                        pageSettingWin.ShowDialog();
                        Common.SetAllWindowTopmostStatus(true);
                        if (pageSettingWin.DialogResult != null && pageSettingWin.DialogResult == true)
                        {
                            string newTitle = pageSettingWin.viewModel.NewLayoutName.Trim().Replace(" ", "");

                            FileInfo p = new FileInfo(Assembly.GetEntryAssembly().Location);
                            // An empty name from the dialog falls back to the current windowName,
                            // while a nonempty one replaces it.
                            if (string.IsNullOrEmpty(newTitle))
                            {
                                newTitle = windowName;
                            }
                            else
                            {
                                windowName = newTitle;
                            }
                            if (!isChildWindow && !string.IsNullOrEmpty(window_name))
                            {
                                if (!string.IsNullOrEmpty(newTitle))
                                {
                                    TopicPublish(SAVE_PAGE + newTitle + ",PID=" + child_pid);
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                pageName = newTitle;
                            }

                            CommonLogs.Debug(this, $"SavePage 2 isChildWindow={isChildWindow.ToString()} pageName={pageName} windowName={windowName}");
                        }
                        else
                        {
                            // Cancelling the dialog saves nothing.
                            return false;
                        }
                    }

                }

                // Reached from the use_last branch or the local save branches. A pageName that is
                // still empty saves nothing.
                if (string.IsNullOrEmpty(pageName))
                {
                    return false;
                }

                DoSavePage(pageName);
            }
            catch (Exception ex)
            {
                // Any error while choosing the name or saving is logged and reported as a failed
                // save.
                CommonLogs.Error(this, ex);
                return false;
            }
            return true;

        }
    }
}
