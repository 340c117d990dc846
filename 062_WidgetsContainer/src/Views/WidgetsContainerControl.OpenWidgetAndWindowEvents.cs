/*
 * Handles requests to open widgets inside the container. OnOpenWidget resolves the menu context
 * and reuses an open single-instance widget when one matches. Otherwise it adds a new MDI child,
 * or, for the two flash order box views, queues the request for a background worker. The worker
 * runs DequeueOpenFlashOrderBoxJob, which drains the queue and waits for a prepared hidden order
 * box in the docked or detached pool. On the UI thread it then hands that box the open parameters,
 * sizes and places it, and shows it. The remaining handlers react to window state, size, location
 * and closing events, writing window settings to UserSetting.ini through a delayed timer and
 * saving quotes, pages and layout on close.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using System.Windows.Threading;
using System.Windows.Markup;
using WPF.MDI;
using Puzzle.Predefine.Enum.Menu;
using TCoreAPI;
using Predefine.Interfaces.Infrastructure.Config;
using Newtonsoft.Json;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Runs on the worker that OnOpenWidget starts and loops until the queue is empty, so one
        /// call handles every request queued before it returns. Each item is handled in turn: the
        /// pool wait blocks this background thread and the UI work is awaited with Wait, so
        /// requests are served in queue order.
        /// </summary>
        public void DequeueOpenFlashOrderBoxJob()
        {
            // Not reset per item: once a pooled box has been used in this call, later iterations
            // in the same call skip the AddMdiChildToMdiContainer fallback at the end.
            bool use_mdiChild_flashOrderBox = false;

            while (true)
            {
                // Tuple fields in order: the original open request, whether to open in a detached
                // window, whether that window is topmost, and the MDI child that triggered the
                // open or null.
                Tuple<object, bool, bool, MdiChild> p;
                if (queue_openFlashOrderBox.TryDequeue(out p))
                {
                    object objReceive = p.Item1;
                    bool openInDetachWindow = p.Item2;
                    bool topmostDetachWindow = p.Item3;
                    MdiChild from = p.Item4;
                    // Mini mode 1 sends every request to the detached pool, whatever the queued
                    // flag says.
                    if (MiniMode == 1 || openInDetachWindow)
                    {
                        // Polls every 100 ms until a prepared detached box exists. The flag keeps
                        // OpenTempFlashOrderBox(true) from being requested again on each poll, and
                        // no request is made while Prepare_FlashOrderBox_Count is nonzero.
                        while (list_flashOrderBox_detach.Count == 0)
                        {
                            if (Prepare_FlashOrderBox_Count == 0 && !bPreparingFlashOrderBox_detach)
                            {
                                bPreparingFlashOrderBox_detach = true;
                                OpenTempFlashOrderBox(true);
                            }
                            Thread.Sleep(100);
                        }
                        // Cleared once a box is available, so the next time the pool is empty a
                        // fresh preparation can be requested.
                        bPreparingFlashOrderBox_detach = false;
                    }
                    else
                    {
                        // Same wait as the detached branch, but against the docked pool and its
                        // own flag.
                        while (list_flashOrderBox.Count == 0)
                        {
                            if (Prepare_FlashOrderBox_Count == 0 && !bPreparingFlashOrderBox)
                            {
                                bPreparingFlashOrderBox = true;
                                OpenTempFlashOrderBox();
                            }
                            Thread.Sleep(100);
                        }
                        bPreparingFlashOrderBox = false;
                    }
                    // The UI work runs on the dispatcher because it touches MdiChild and window
                    // objects. Wait blocks the worker until it finishes, so the next iteration's
                    // pool check already sees the box removed.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {

                        // Only OpenWidgetEventPlatformArgs requests open anything; any other
                        // queued object is dequeued and dropped.
                        OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs = objReceive as OpenWidgetEventPlatformArgs;

                        if (openWidgetEventPlatformArgs != null)
                        {
                            MenuGroupItems e = openWidgetEventPlatformArgs.Args;
                            // The menu context is looked up again because only the raw request
                            // object was queued.
                            MenuContext menuContext = menuManager.GetMenuContext(e);
                            if (menuContext != null && menuContext.RegionType != null)
                            {
                                if (MiniMode == 1 || openInDetachWindow)
                                {
                                    MdiChild FlashOrderBox_mdiChild = null;
                                    // Count is checked again on the UI thread. If the pool is
                                    // empty here, nothing is taken and the request can fall back
                                    // to a new MDI child below.
                                    if (list_flashOrderBox_detach.Count > 0)
                                    {
                                        FlashOrderBox_mdiChild = list_flashOrderBox_detach[0];
                                        list_flashOrderBox_detach.Remove(FlashOrderBox_mdiChild);
                                        CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] list_flashOrderBox_detach.Count=" + list_flashOrderBox_detach.Count);

                                        // The first ItemsSource entry of the pooled child is the
                                        // hosted widget view.
                                        FrameworkElement context = FlashOrderBox_mdiChild.ItemsSource[0];

                                        IMasterOpenWidget masterOpenWidget = context as IMasterOpenWidget;
                                        if (masterOpenWidget != null)
                                        {
                                            // A throwaway thread posts SetOpenParameter back at
                                            // ContextIdle priority. It therefore runs after this
                                            // Normal-priority dispatcher operation and pending
                                            // higher-priority work, not inside it.
                                            FlashOrderBox_mdiChild.CloseMask();
                                            new Thread(new ThreadStart(() =>
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    masterOpenWidget.SetOpenParameter(openWidgetEventPlatformArgs);
                                                }));
                                            })).Start();
                                        }
                                        // Prepared boxes sit in the pool invisible and
                                        // non-interactive. Clearing IsPrepare and restoring
                                        // opacity and hit testing turns a pooled box into a live
                                        // one.
                                        FlashOrderBox_mdiChild.IsPrepare = false;
                                        FlashOrderBox_mdiChild.Opacity = 1;
                                        FlashOrderBox_mdiChild.IsHitTestVisible = true;
                                        FlashOrderBox_mdiChild.Focus();

                                        // The cursor position is multiplied by scale1 before use.
                                        // For example, with a scale of 0.8, a cursor at X 1000
                                        // seeds a Left of 800.
                                        var scale1 = Common.GetScreenScale1();

                                        // Finds the detached window hosting the chosen box; break
                                        // stops at the first match.
                                        foreach (DetachWindow win in PART_MdiContainer.list_detach_window)
                                        {
                                            if (win.MdiChild == FlashOrderBox_mdiChild)
                                            {
                                                // lastPosition is static on MdiChild and shared by
                                                // every box. (-1, -1) means no position has been
                                                // stored yet, so the cursor position seeds it.
                                                if (MdiChild.lastPosition.X == -1 && MdiChild.lastPosition.Y == -1)
                                                {
                                                    double y = System.Windows.Forms.Cursor.Position.Y * scale1;
                                                    double x = System.Windows.Forms.Cursor.Position.X * scale1;
                                                    MdiChild.lastPosition.X = x;
                                                    MdiChild.lastPosition.Y = y;
                                                }
                                                win.Top = MdiChild.lastPosition.Y;
                                                win.Left = MdiChild.lastPosition.X;
                                                Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] FlashOrderBox win.Top=" + win.Top + " Cursor.Position.Y=" + System.Windows.Forms.Cursor.Position.Y);

                                                // Pulls the window back onto the work area: a
                                                // negative Top becomes 0, and a Left before the
                                                // scaled left edge is set to workingArea_left.
                                                if (win.Top < 0)
                                                {
                                                    win.Top = 0;
                                                    Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 3 win.Top=" + win.Top);
                                                }
                                                if (win.Left < (workingArea_left * scale1))
                                                {
                                                    win.Left = workingArea_left;
                                                    Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 4 win.Left=" + win.Left + " workingArea_left=" + workingArea_left + " scale1=" + scale1);
                                                }

                                                // 顯示器不見的情況
                                                if (win.Left + win.Width > (workingArea_right * scale1))
                                                {
                                                    // For example, with workingArea_right 1920, scale1
                                                    // 1, Left 1800 and Width 300, 2100 exceeds 1920, so
                                                    // the window jumps to the left edge instead of
                                                    // shifting just enough to fit.
                                                    win.Left = workingArea_left;
                                                    Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 5 win.Left=" + win.Left + " workingArea_right=" + workingArea_right + " win.Width=" + win.Width + " scale1=" + scale1);
                                                }

                                                // 顯示器不見的情況
                                                if (win.Top + win.Height > (workingArea_bottom * scale1))
                                                {
                                                    // Likewise, a window whose bottom passes the scaled
                                                    // work-area bottom is moved to the top.
                                                    win.Top = 0;
                                                    Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 6 win.Top=" + win.Top + " workingArea_bottom=" + workingArea_bottom + " win.Height=" + win.Height + " scale1=" + scale1);
                                                }

                                                // Stores this window's final position plus
                                                // positionShift, so the next detached box opens
                                                // offset down and right. For example, a window at
                                                // (100, 50) with a shift of 20 makes the next one
                                                // start at (120, 70).
                                                MdiChild.lastPosition.X = win.Left;
                                                MdiChild.lastPosition.Y = win.Top;
                                                MdiChild.lastPosition.X += MdiChild.positionShift;
                                                MdiChild.lastPosition.Y += MdiChild.positionShift;

                                                // The saved size is read from UserSettingINI under
                                                // the control's name. Both values must parse, so a
                                                // missing or empty entry (default "") leaves the
                                                // window's current size.
                                                var Width_from_INI = TCoreAPI.Util.ReadString(menuContext.ControlName, "Width", "", UserSettingINI);
                                                var Height_from_INI = TCoreAPI.Util.ReadString(menuContext.ControlName, "Height", "", UserSettingINI);

                                                if (double.TryParse(Width_from_INI, out double width) && double.TryParse(Height_from_INI, out double height))
                                                {
                                                    CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] " + menuContext.ControlName + " from UserSetting.ini Width=" + Width_from_INI + " Height=" + Height_from_INI);
                                                    win.Width = width;
                                                    win.Height = height;
                                                }

                                                win.Opacity = 1;
                                                // Topmost comes from the queued flag, which
                                                // OnOpenWidget derives from settings, mini mode or
                                                // the sender's parent window.
                                                win.Topmost = topmostDetachWindow;
                                                win.Opacity = 1;
                                                win.ShowActivated = true;
                                                win.ShowInTaskbar = true;
                                                // Show followed by Activate brings the window to the
                                                // front and gives it focus.
                                                win.Show();
                                                win.Activate();
                                                break;
                                            }
                                        }
                                        // When Prepare_FlashOrderBox_Count is above zero, another
                                        // detached box is prepared right away, refilling the pool
                                        // for the next request.
                                        use_mdiChild_flashOrderBox = true;
                                        if (Prepare_FlashOrderBox_Count > 0)
                                        {
                                            OpenTempFlashOrderBox(true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Docked branch: takes the first prepared box from the docked
                                    // pool, with the same empty-pool check as the detached path.
                                    if (list_flashOrderBox.Count > 0)
                                    {
                                        MdiChild FlashOrderBox_mdiChild = list_flashOrderBox[0];
                                        list_flashOrderBox.Remove(FlashOrderBox_mdiChild);
                                        CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] list_flashOrderBox.Count=" + list_flashOrderBox.Count);

                                        FrameworkElement context = FlashOrderBox_mdiChild.ItemsSource[0];

                                        IMasterOpenWidget masterOpenWidget = context as IMasterOpenWidget;
                                        if (masterOpenWidget != null)
                                        {
                                            FlashOrderBox_mdiChild.CloseMask();
                                            new Thread(new ThreadStart(() =>
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    masterOpenWidget.SetOpenParameter(openWidgetEventPlatformArgs);
                                                }));
                                            })).Start();
                                        }

                                        // Unlike the detached path, the saved size is applied to
                                        // the MDI child itself, and before it is made visible.
                                        var Width_from_INI = TCoreAPI.Util.ReadString(menuContext.ControlName, "Width", "", UserSettingINI);
                                        var Height_from_INI = TCoreAPI.Util.ReadString(menuContext.ControlName, "Height", "", UserSettingINI);

                                        if (double.TryParse(Width_from_INI, out double width) && double.TryParse(Height_from_INI, out double height))
                                        {
                                            CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] " + menuContext.ControlName + " from UserSetting.ini Width=" + Width_from_INI + " Height=" + Height_from_INI);
                                            FlashOrderBox_mdiChild.Width = width;
                                            FlashOrderBox_mdiChild.Height = height;
                                        }

                                        FlashOrderBox_mdiChild.IsPrepare = false;
                                        FlashOrderBox_mdiChild.Opacity = 1;
                                        FlashOrderBox_mdiChild.IsHitTestVisible = true;
                                        FlashOrderBox_mdiChild.Focus();

                                        // Picks a cascade slot inside the container. Starting at
                                        // 0, the value steps by positionShift while any other
                                        // visible, non-minimised, non-prepared child has it as its
                                        // Top or Left. For example, with a shift of 20 and
                                        // children at (Left 30, Top 0) and (Left 20, Top 50), it
                                        // tries 0, then 20, then settles on 40, placing the box at
                                        // (40, 40).
                                        double top_left_position = 0;
                                        bool position_existed = false;
                                        do
                                        {
                                            position_existed = false;
                                            foreach (MdiChild child in PART_MdiContainer.Children)
                                            {
                                                if (child.IsPrepare == false && child != FlashOrderBox_mdiChild && child.WindowState != WindowState.Minimized)
                                                {
                                                    if (child.Top == top_left_position || child.Left == top_left_position)
                                                    {
                                                        position_existed = true;
                                                        top_left_position += MdiChild.positionShift;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        while (position_existed);

                                        FlashOrderBox_mdiChild.Position = new Point(top_left_position, top_left_position);
                                        // Records the box as an opened widget under its title and
                                        // region type; the detached path makes no such call.
                                        UpdateOpenedWidgetItem(FlashOrderBox_mdiChild.Title, menuContext.RegionType.ToString(), FlashOrderBox_mdiChild.ItemsSource[0], "");
                                        use_mdiChild_flashOrderBox = true;
                                        if (Prepare_FlashOrderBox_Count > 0)
                                        {
                                            OpenTempFlashOrderBox();
                                        }
                                    }
                                }
                                // Reached when no pooled box has been used in this call, such as
                                // when the pool emptied before the UI thread ran. A regular MDI
                                // child is then built for the request.
                                if (!use_mdiChild_flashOrderBox)
                                {
                                    AddMdiChildToMdiContainer(menuContext, menuContext.RegionType.ToString(), openWidgetEventPlatformArgs, WindowState.Normal, from, false);
                                }
                            }
                        }
                    })).Wait();
                }
                else
                {
                    // Queue empty: the method returns, and the next OnOpenWidget resumes the
                    // worker.
                    break;
                }
            }
        }

        /// <summary>
        /// Each UI step here is marshalled through the Dispatcher. The single-instance checks block
        /// with Wait until their step has run, so their result is known before continuing. The
        /// handler is unsubscribed in ThisWindow_Closing for child windows.
        /// </summary>
        private void OnOpenWidget(object obj)
        {
            CommonLogs.Debug(this, "[OnOpenWidget] start");

            OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs = obj as OpenWidgetEventPlatformArgs;
            if (openWidgetEventPlatformArgs != null)
            {
                MenuGroupItems e = openWidgetEventPlatformArgs.Args;

                // The sync flag is read from the AppManager section of UserSetting.ini. When that
                // is empty, it comes from app-global permanent data with "0" passed as default.
                // Only the exact string "1" turns syncing on.
                string syncSymbol_ini = I4Framework.Prop.AppGlobalRootPath + @"\UserSetting.ini";
                string syncSymbol_string = TCoreAPI.Util.ReadString("AppManager", "OrderBoxSyncSymbol", "", syncSymbol_ini);
                if (string.IsNullOrEmpty(syncSymbol_string))
                {
                    syncSymbol_string = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxSyncSymbol", "0", false);
                }

                if (syncSymbol_string == "1")
                {
                    openWidgetEventPlatformArgs.SyncSymbol = true;
                }
                else
                {
                    openWidgetEventPlatformArgs.SyncSymbol = false;
                }

                // 支援workspace觸發開啟小視窗
                MdiChild from = null;
                // From is kept only when the request came from an MDI child, such as a workspace;
                // any other sender leaves it null.
                if (openWidgetEventPlatformArgs.From != null && openWidgetEventPlatformArgs.From is MdiChild)
                {
                    from = openWidgetEventPlatformArgs.From as MdiChild;
                }

                MenuContext menuContext = menuManager.GetMenuContext(e);
                if (menuContext != null && menuContext.RegionType != null)
                {
                    // Single-instance widgets are first searched for among open windows. A match
                    // receives the new parameters and no new widget is opened.
                    if (menuContext.SingleInstance)
                    {
                        // In mini mode the search covers detached windows, comparing the region
                        // type of the first MenuContext in each hosted child's Tag list.
                        if (MiniMode == 1)
                        {
                            bool bExisted = false;
                            // bExisted is set inside the dispatcher callback and read after Wait
                            // returns. The return inside the lambda only ends the callback, so the
                            // check below is what stops OnOpenWidget.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                foreach (DetachWindow win in PART_MdiContainer.list_detach_window)
                                {
                                    if (win != null && win.IsLoaded && win.container != null && win.container.Children.Count > 0)
                                    {
                                        MdiChild mdiChild = win.container.Children[0];

                                        if (mdiChild != null)
                                        {
                                            var tag = mdiChild.Tag as List<MenuContext>;
                                            if (tag != null)
                                            {
                                                if (tag[0].RegionType.ToString() == menuContext.RegionType.ToString())
                                                {
                                                    win.Activate();
                                                    bExisted = true;
                                                    IMasterOpenWidget masterOpenWidget = mdiChild.ItemsSource[0] as IMasterOpenWidget;
                                                    // A match whose view takes no open parameters still
                                                    // counts as existing: it is activated and no
                                                    // duplicate is opened.
                                                    if (masterOpenWidget == null)
                                                    {
                                                        break;
                                                    }
                                                    masterOpenWidget.SetOpenParameter(openWidgetEventPlatformArgs);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            })).Wait();
                            if (bExisted) return;
                        }
                        else
                        {
                            bool bExisted = false;
                            //目前依然不支援single model下click_menuItem_startUpParam機制的single instance
                            if (dict_RegionTypeView.ContainsKey(menuContext.RegionType.ToString() + click_menuItem_startUpParam) && dict_RegionTypeView[menuContext.RegionType.ToString() + click_menuItem_startUpParam].Count > 0)
                            {
                                // The dictionary check skips the UI-thread scan when no view of
                                // this region type is registered. The scan itself matches on the
                                // Tag region type alone, without the start-up parameter.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                                        {
                                            var tag = mdiChild.Tag as List<MenuContext>;
                                            if (tag != null)
                                            {
                                                if (tag[0].RegionType.ToString() == menuContext.RegionType.ToString())
                                                {
                                                    bExisted = true;
                                                    mdiChild.Focus();
                                                    IMasterOpenWidget masterOpenWidget = mdiChild.ItemsSource[0] as IMasterOpenWidget;
                                                    if (masterOpenWidget == null)
                                                    {
                                                        break;
                                                    }
                                                    masterOpenWidget.SetOpenParameter(openWidgetEventPlatformArgs);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors in the scan are logged and swallowed, and
                                        // bExisted keeps its value. A failure before a match
                                        // therefore leads to a new widget being opened.
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                })).Wait();
                                if (bExisted)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    CommonLogs.Debug(this, "[OnOpenWidget] RegionType=" + menuContext.RegionType);

                    // The two flash order box views don't open directly. The detached and topmost
                    // decision is made on the UI thread, the request is queued for the worker, and
                    // OnOpenWidget returns without waiting.
                    if (menuContext.RegionType.Name == "FlashOrderBoxView" || menuContext.RegionType.Name == "FlashOrderBoxLite")
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            bool openInDetachWindow = false;
                            bool topmostDetachWindow = false;

                            string UserSetting_ini = I4Framework.Prop.AppGlobalRootPath + @"UserSetting.ini";

                            // The UserSetting.ini value takes precedence. When it is absent or
                            // empty, the app-global value, with "1" passed as default, decides.
                            string OrderBoxOpenInWindow = TCoreAPI.Util.ReadString("AppManager", "OrderBoxOpenInWindow", null, UserSetting_ini);
                            if (string.IsNullOrEmpty(OrderBoxOpenInWindow))
                            {
                                OrderBoxOpenInWindow = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxOpenInWindow", "1", true);
                            }

                            if (OrderBoxOpenInWindow == "1")
                            {
                                openInDetachWindow = true;
                            }

                            // A box opened detached by setting is always topmost. In mini mode a
                            // box is topmost even when the setting says docked, and the worker
                            // sends mini-mode requests to the detached pool anyway.
                            if (openInDetachWindow)
                            {
                                topmostDetachWindow = true;
                            }
                            else if (MiniMode == 1)
                            {
                                topmostDetachWindow = true;
                            }
                            // A request from an element inside one of the container's detached
                            // windows opens detached too. It inherits that window's Topmost unless
                            // it is already topmost.
                            if (openWidgetEventPlatformArgs != null && openWidgetEventPlatformArgs.Sender is FrameworkElement)
                            {
                                var parentWindow = Window.GetWindow(openWidgetEventPlatformArgs.Sender as FrameworkElement);
                                if (parentWindow != null && PART_MdiContainer.list_detach_window.Contains(parentWindow))
                                {
                                    openInDetachWindow = true;
                                    if (!topmostDetachWindow)
                                    {
                                        topmostDetachWindow = parentWindow.Topmost;
                                    }
                                }
                            }
                            // The original obj is queued rather than the parsed args, so the
                            // worker casts it again.
                            Tuple<object, bool, bool, MdiChild> p = new Tuple<object, bool, bool, MdiChild>(obj, openInDetachWindow, topmostDetachWindow, from);
                            queue_openFlashOrderBox.Enqueue(p);
                            // The worker is created on first use and only resumed afterwards; this
                            // block runs on the dispatcher, so the field is set from the UI
                            // thread.
                            if (worker_flashOrderBox == null)
                            {
                                worker_flashOrderBox = new Worker_OpenFlashOrderBox(DequeueOpenFlashOrderBoxJob);
                                worker_flashOrderBox.Start();
                            }
                            else
                            {
                                worker_flashOrderBox.Resume();
                            }
                        }));
                        return;
                    }
                    // Any other region type is added straight away as a normal MDI child.
                    AddMdiChildToMdiContainer(menuContext, menuContext.RegionType.ToString(), openWidgetEventPlatformArgs, WindowState.Normal, from, false);
                    return;
                }
                else
                {
                    // An unknown menu item is only logged and nothing opens.
                    CommonLogs.RunAt("can't find menuContext " + e);
                    return;
                }
            }
        }

        /// <summary>
        /// With no saved config, a new one holds only the current workSpaceName, as both entry and
        /// last used. Otherwise the last used name is restored, and entries with no file in the
        /// entry assembly's WorkSpace folder are dropped.
        /// </summary>
        private void InitializeWorkSpaceSettings()
        {
            workSpaceSettings = ConfigStore.GetPublicConfig<WorkSpaceSettings>();
            if (workSpaceSettings == null)
            {
                workSpaceSettings = new WorkSpaceSettings();
                workSpaceSettings.AllWorkSpace.Add(workSpaceName);
                workSpaceSettings.Last = workSpaceName;
            }
            else
            {
                workSpaceName = workSpaceSettings.Last;

                // ToList takes a snapshot, so removing entries inside the loop doesn't break
                // enumeration.
                foreach (string item1 in workSpaceSettings.AllWorkSpace.ToList())
                {
                    FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
                    if (!File.Exists(info.Directory.FullName + @"\WorkSpace\" + item1))
                    {
                        workSpaceSettings.AllWorkSpace.Remove(item1);
                    }
                }
            }
        }

        /// <summary>
        /// In single-widget apps a state change such as maximising schedules SaveWindowSize.
        /// Repeated changes push the deadline back instead of saving each time.
        /// </summary>
        private void ThisWindow_StateChanged(object sender, EventArgs e)
        {
            CommonLogs.Debug(this, "[ThisWindow_StateChanged] WindowState=" + thisWindow.WindowState);

            if (bSingleWidgetApp)
            {
                // 避免同時間高頻率存檔 先延遲存檔
                if (saveWindowSizeTimer == null)
                {
                    // A dueTime of 2000 with period 0 makes a one-shot timer; Change restarts its
                    // countdown.
                    saveWindowSizeTimer = new Timer(SaveWindowSize, null, 2000, 0);
                }
                else
                {
                    saveWindowSizeTimer.Change(2000, 0);
                }
            }
        }

        /// <summary>
        /// Size changes share the same timer with a shorter 500 ms delay, so the handler that fired
        /// last sets the pending delay. This runs in every mode, but SaveWindowSize writes only for
        /// single-widget apps.
        /// </summary>
        private void ThisWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 避免同時間高頻率存檔 先延遲存檔
            if (saveWindowSizeTimer == null)
            {
                saveWindowSizeTimer = new Timer(SaveWindowSize, null, 500, 0);
            }
            else
            {
                saveWindowSizeTimer.Change(500, 0);
            }
        }

        /// <summary>
        /// Timer callback, so it runs on a thread-pool thread; window properties are read inside a
        /// dispatcher call.
        /// </summary>
        void SaveWindowSize(object state)
        {
            try
            {
                if (bSingleWidgetApp)
                {
                    // Disposing and clearing the timer makes the next size or state event create a
                    // fresh one.
                    if (saveWindowSizeTimer != null)
                    {
                        saveWindowSizeTimer.Dispose();
                        saveWindowSizeTimer = null;
                    }
                    // The INI file sits beside the entry executable, not under the app-global root
                    // used in OnOpenWidget.
                    FileInfo executableFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string commonDir = executableFileInfo.Directory.FullName;
                    string fileName = "UserSetting.ini";
                    string IniFile = commonDir + @"\" + fileName;

                    string address = "WidgetsContainerControl";
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Width and Height are saved only when not maximised, so the restored size
                        // survives a maximised session; the maximise flag is always written.
                        if (thisWindow.WindowState != WindowState.Maximized)
                        {
                            TCoreAPI.Util.WriteString(address, "Width", thisWindow.ActualWidth.ToString(), IniFile, "utf-8");
                            TCoreAPI.Util.WriteString(address, "Height", thisWindow.ActualHeight.ToString(), IniFile, "utf-8");
                        }
                        TCoreAPI.Util.WriteString(address, "WindowMaxmize", thisWindow.WindowState == WindowState.Maximized ? "1" : "0", IniFile, "utf-8");
                    }));
                }
            }
            catch (Exception)
            {
                //Ignore
            }
        }

        // 紀錄workspace minimode視窗位置和大小
        private void ThisWindow_SizeChanged1(object sender, SizeChangedEventArgs e)
        {
            // Size and location changes both go through StartSaveWinPositionTimer to save the
            // mini-mode window's position and size.
            StartSaveWinPositionTimer();
        }

        private void ThisWindow_LocationChanged(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        /// <summary>
        /// Closing takes two paths: a mini-mode child window announces its close and detaches its
        /// handlers, while the main window saves settings, quotes, page and layout.
        /// </summary>
        private void ThisWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, "ThisWindow_Closing workSpaceName=" + workSpaceName + " workSpaceName_last=" + workSpaceName_last);

                if (isChildWindow)
                {
                    // minimode 是子視窗時不檢查已開啟Page
                    thisWindow.Closing -= ThisWindow_Closing;
                    // Closing is unhooked first, so this handler doesn't run again for this
                    // window. The published topic is CLOSE followed by the workspace name.
                    TopicPublish(CLOSE + workSpaceName);
                    if (openWidgetEventPlatform != null)
                    {
                        openWidgetEventPlatform.Unsubscribe(OnOpenWidget);
                    }

                    // Writes a null value for the key named by this instance's hash code, in the
                    // section named by the current process id, of the position file.
                    TCoreAPI.Util.WriteString(CurrentProcessId, this.GetHashCode().ToString(), null, win_position_file);
                }
                else
                {
                    if (bSingleWidgetApp)
                    {
                        FileInfo executableFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        string commonDir = executableFileInfo.Directory.FullName;
                        string fileName = "UserSetting.ini";
                        string IniFile = commonDir + @"\" + fileName;

                        string address = "WidgetsContainerControl";
                        if (thisWindow.WindowState != WindowState.Maximized)
                        {
                            TCoreAPI.Util.WriteString(address, "Width", thisWindow.ActualWidth.ToString(), IniFile, "utf-8");
                            TCoreAPI.Util.WriteString(address, "Height", thisWindow.ActualHeight.ToString(), IniFile, "utf-8");
                        }
                        TCoreAPI.Util.WriteString(address, "WindowMaxmize", thisWindow.WindowState == WindowState.Maximized ? "1" : "0", IniFile, "utf-8");

                        // Every child writes the same Topmost key, so the stored value is that of
                        // the last child in the list.
                        foreach (MdiChild child in PART_MdiContainer.Children.ToList())
                        {
                            TCoreAPI.Util.WriteString(address, "Topmost", child.Topmost ? "1" : "0", IniFile, "utf-8");
                        }
                    }

                    SaveQuoteSymbols();
                    SendProfileData(0, nameof(WidgetsContainerControl), this.GetHashCode());
                    // The layout is saved under workSpaceName_last only when SavePage returns
                    // true. The SaveLayoutAndClose topic and the temp-file clearing happen either
                    // way.
                    if (SavePage())
                    {
                        CommonLogs.Debug(this, "call SaveLayout2...........2");
                        SaveLayout2(workSpaceName_last);
                    }

                    TopicPublish("SaveLayoutAndClose_" + workSpaceName_last);
                    ClearTempDataFile();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and closing goes ahead, since e.Cancel is never set here.
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Empties the position file instead of deleting it; a null path is skipped and write
        /// errors are ignored.
        /// </summary>
        private void ClearTempDataFile()
        {
            try
            {
                if (win_position_file != null)
                {
                    File.WriteAllText(win_position_file, string.Empty);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands saving of the quote symbols to the quote service when the main window closes.
        /// </summary>
        private void SaveQuoteSymbols()
        {
            _quoteService.SaveQuoteSymbol();
        }
    }
}
