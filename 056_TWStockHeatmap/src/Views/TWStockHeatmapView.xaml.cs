/*
 * Hosts the heatmap user control: it creates its view model and reacts to framework messages about
 * layout names, visibility and popups. Visible and Invisible messages for this widget's own layout
 * are queued as strings. A Widget_VisibleStatus background thread drains that queue through
 * doStatus, which waits one second and then subscribes or unsubscribes symbols through the view
 * model. Loaded restores the saved HOT checkbox state and finds the layout name, and doStatus
 * keeps re-signalling itself until Loaded has finished. Button clicks and size changes queue work
 * for the view model's treemap and tooltip workers, creating each worker on first use and resuming
 * it after that.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using TCoreAPI;
using TWStockHeatmap.ViewModels;
using System.Windows.Input;

namespace TWStockHeatmap.Views
{
    /// <summary>
    /// TWStockHeatmapView.xaml 的互動邏輯
    /// </summary>
    public partial class TWStockHeatmapView : UserControl
    {
        #region Property

        //宣告ViewModel以供XMAL連動
        public TWStockHeatmapViewModel ViewModel;

        //Layout名字
        public string m_strMyLayoutName;

        //記錄目前視窗是否為Popup
        private bool m_bIsPopup;

        //Layout改變時，判斷Widget是否為在View裡
        private Dictionary<string, string> m_dicVisibleLayout = new Dictionary<string, string>();

        /// <summary>
        /// Created lazily by the first Visible or Invisible message that matches this layout, and
        /// only resumed by later ones. Unloaded stops it on a pool thread.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;

        /// <summary>
        /// Written by the message handler and drained by doStatus on the status thread, which keeps
        /// only the last entry. For example, "Visible", "InVisible", "Visible" queued before a pass
        /// is handled as a single "Visible".
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();

        //是否已完成Loaded
        private bool m_bIsLoadedOver = false;

        //第一次進來Loaded事件
        private bool m_bIsFirstLoaded = true;

        //是否已Loaded
        private bool m_bIsLoaded = false;

        // UserSetting
        private bool m_bVisibleStatus = true;
        /// <summary>
        /// Settings file under Prop.AppRootPath. Loaded reads the HOT checkbox state from it and
        /// CheckBox_HOT_Click writes it, both under section "TWStockHeatmap".
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Pressed state of each of the seven filter buttons, all starting false. Each click
        /// handler flips only its own key, in step with that button's background.
        /// </summary>
        public Dictionary<string, bool> m_dicButtonClick = new Dictionary<string, bool>() { { "ButtonUP1", false }, { "ButtonUP2", false }, { "ButtonUP3", false }, { "ButtonPar", false }, { "ButtonDown1", false }, { "ButtonDown2", false }, { "ButtonDown3", false } };

        #endregion

        #region Constructor

        /// <summary>
        /// 建構
        /// </summary>
        public TWStockHeatmapView()
        {
            // The XAML parts must exist before the view model is attached and before
            // SetSystemFontSize writes to it.
            InitializeComponent();
            DataContext = new TWStockHeatmapViewModel();
            ViewModel = DataContext as TWStockHeatmapViewModel;
            // Gives the view model a way back to this view.
            ViewModel.parent = this;

            // These seven groups are the ones handled in OnFrameworkMessageEx. Unloaded
            // unregisters the same names, so a new group must be added in both places.
            Func.RegisterMessage(this, "DockTrader_Visible");
            Func.RegisterMessage(this, "DockTrader_Invisible");
            Func.RegisterMessage(this, "DockTrader_SetLayoutName");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
            Func.RegisterMessage(this, "DockTrader_LayoutChanging");
            Func.RegisterMessage(this, "DockTrader_SystemTime");//轉傳系統時間訊息

            //系統字體
            SetSystemFontSize();

            // Paired with UnSetServiceEvents in Unloaded, which runs only once the control has no
            // parent.
            ViewModel.SetServiceEvents();
        }

        #endregion

        #region Message

        /// <summary>
        /// Dispatches on the message group name. Every branch only updates fields or queues status
        /// work; exceptions from any branch are logged rather than passed to the sender.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group throws here; the catch below logs it.
                string MessageGroup = Group.ToString();

                switch (MessageGroup)
                {
                    case "DockTrader_SetLayoutName":
                        //讓Widget知道她自己的名字
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName) && Parent != null && MsgData != null && MsgData is string)
                        {
                            // MsgData is expected as "name,id". For "LayoutA,12345", LayoutA is
                            // adopted only if 12345 equals this instance's hash code. Fields after
                            // the second are ignored, and a name already known is never replaced
                            // here.
                            string[] LayoutNameID = (MsgData as string).Split(',');

                            if (LayoutNameID.Length > 1)
                            {
                                if (LayoutNameID[1] == this.GetHashCode().ToString())
                                {
                                    m_strMyLayoutName = LayoutNameID[0];
                                    WriteLog("[DockTrader_SetLayoutName]", false);
                                }
                            }
                        }
                        break;
                    case "DockTrader_Visible":
                        //在AddIn開啟時找不到LayoutName訊息， 所以AddIn過來時用寫死的
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            // Walks Parent Grid → that Grid's Control parent → the Control's Tag
                            // Grid → that Grid's string Tag, which is taken as the layout name. If
                            // any link is missing or of another type, the condition is false.
                            if (Parent is Grid && ((Parent as Grid).Parent as Control)?.Tag is Grid && ((((Parent as Grid).Parent as Control)?.Tag as Grid)).Tag is string)
                            {
                                m_strMyLayoutName = (((Parent as Grid).Parent as Control)?.Tag as Grid)?.Tag as string;
                            }

                            //讓Widget知道她自己的名字
                            if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                            {
                                // Reached only when the tree walk found no name, so the request is
                                // broadcast instead.
                                Func.SendMessage(this, MessageType.COMMAND_NOTIFICATION, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if (MsgData != null && MsgData is string)
                        {
                            string DockTraderLayoutTag = MsgData as string;
                            // m_dicVisibleLayout works as a set of currently visible layout tags.
                            // It is updated for every tag, including other widgets' layouts, so
                            // doStatus can check it later.
                            bool bIsCanVibleStart = true;

                            if (!string.IsNullOrWhiteSpace(DockTraderLayoutTag))
                            {
                                if (m_dicVisibleLayout.ContainsKey(DockTraderLayoutTag))
                                {
                                    // A second Visible for a tag already in the set queues
                                    // nothing. For example, Visible "A" followed by Visible "A"
                                    // yields one queued entry until an Invisible "A" removes the
                                    // tag.
                                    bIsCanVibleStart = false;
                                }
                                else
                                {
                                    m_dicVisibleLayout[DockTraderLayoutTag] = DockTraderLayoutTag;
                                }
                            }

                            // Status work is queued only while loaded, still parented, and for
                            // this widget's own layout name.
                            if (m_bIsLoaded && Parent != null && DockTraderLayoutTag == m_strMyLayoutName && bIsCanVibleStart)
                            {
                                //改用吃QUEUE，以免FLASH搶先呼叫Widget_Visible
                                WidgetVisibleStatusQueue.Enqueue("Visible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    // Start alone is enough for a first pass, because the worker's
                                    // pause event begins signalled.
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    // Each Resume allows one more doStatus pass. Several Resumes
                                    // made before the thread wakes collapse into one pass, which
                                    // still drains the whole queue.
                                    widget_VisibleStatus.Resume();
                                }

                            }
                        }
                        break;
                    case "DockTrader_Invisible":
                        //在AddIn開啟時找不到LayoutName訊息， 所以AddIn過來時用寫死的
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            if (Parent is Grid && ((Parent as Grid).Parent as Control)?.Tag is Grid && ((((Parent as Grid).Parent as Control)?.Tag as Grid)).Tag is string)
                            {
                                m_strMyLayoutName = (((Parent as Grid).Parent as Control)?.Tag as Grid)?.Tag as string;
                            }

                            //讓Widget知道她自己的名字
                            if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.COMMAND_NOTIFICATION, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if (MsgData != null && MsgData is string)
                        {
                            string DockTraderLayoutTag = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(DockTraderLayoutTag))
                            {
                                // Removing a tag that was never added is a no-op. The tag leaves
                                // the set even when the message is for another layout.
                                m_dicVisibleLayout.Remove(DockTraderLayoutTag);
                            }

                            // Unlike Visible, repeated Invisible messages are never filtered, so
                            // each one queues an entry.
                            if (m_bIsLoaded && Parent != null && DockTraderLayoutTag == m_strMyLayoutName)
                            {
                                WidgetVisibleStatusQueue.Enqueue("InVisible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutBegin":
                        //從DockTrader出來的Popup事件
                        if (MsgData != null && MsgData is string)
                        {
                            string TWStockHeatmapViewLayoutTag = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(TWStockHeatmapViewLayoutTag) && TWStockHeatmapViewLayoutTag == m_strMyLayoutName)
                            {
                                // Only the message whose tag matches this widget's layout name
                                // sets the flag.
                                m_bIsPopup = true;
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        //從DockTrader出來的Popup事件
                        if (MsgData != null && MsgData is string)
                        {
                            string TWStockHeatmapViewLayoutTag = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(TWStockHeatmapViewLayoutTag) && TWStockHeatmapViewLayoutTag == m_strMyLayoutName)
                            {
                                m_bIsPopup = false;
                            }
                        }
                        break;
                    case "DockTrader_LayoutChanging":
                        //更新自己的Layout名稱
                        if (Parent is Grid && (Parent as Grid).Parent is Control && ((Parent as Grid).Parent as Control).Tag is Grid && (((Parent as Grid).Parent as Control).Tag as Grid).Tag is string)
                        {
                            // Unlike the Visible and Invisible branches, this overwrites a name
                            // that is already known, because the widget may now sit in a different
                            // layout.
                            m_strMyLayoutName = ((((Parent as Grid).Parent as Control).Tag as Grid).Tag as string);
                        }

                        //讓Widget知道她自己的名字
                        Func.SendMessage(this, MessageType.COMMAND_NOTIFICATION, null, "DockTrader_GetLayoutName");
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Runs on the Widget_VisibleStatus thread. It acts only on a real change between the
        /// subscribed state and the last queued status.
        /// </summary>
        public void doStatus(Object state)
        {
            try
            {
                if (!m_bIsLoadedOver)
                {
                    // Before Loaded completes, this re-signals the worker and returns. The Job
                    // loop then calls again at once, and it keeps doing so until m_bIsLoadedOver
                    // is true.
                    widget_VisibleStatus.Resume();
                    return;
                }

                string status = null;
                WriteLog(string.Format("WidgetVisibleStatusQueue：{0}", WidgetVisibleStatusQueue.Count), false);

                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    string peek;
                    // Draining until empty leaves status holding the newest entry, so a burst of
                    // toggles becomes one decision.
                    while (WidgetVisibleStatusQueue.TryDequeue(out peek))
                    {
                        status = peek;
                    }

                    //等另一支程式執行完成；不然會發生順序性錯誤
                    Thread.Sleep(1000);

                    // m_bVisibleStatus starts true, so the first Visible after load subscribes
                    // nothing. The set is checked after the one-second wait, so a Visible undone
                    // by an Invisible during the wait does nothing. A null m_strMyLayoutName makes
                    // ContainsKey throw, and the catch logs it.
                    if (!m_bVisibleStatus && status.Equals("Visible") && m_dicVisibleLayout.ContainsKey(m_strMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus && status.Equals("InVisible") && !m_dicVisibleLayout.ContainsKey(m_strMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void Widget_Visible()
        {
            try
            {
                WriteLog("[DockTrader_Visible]", false);
                // The flag is set before the call, so it reads true even if SubSymbol throws and
                // the exception is only logged.
                m_bVisibleStatus = true;
                ViewModel.SubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void Widget_InVisible()
        {
            try
            {
                WriteLog("[DockTrader_InVisible]", false);
                // As in Widget_Visible, the flag changes before UnSubSymbol runs, whatever its
                // outcome.
                m_bVisibleStatus = false;
                ViewModel.UnSubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 改由系統設定來的字體大小
        /// </summary>
        public void SetSystemFontSize()
        {
            try
            {
                // Font sizing applies only when EnableFontSize is "1"; any other value falls back
                // to 13 below.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false).ToString().Equals("1"))
                {
                    string Size = Func.GetAppGlobalPermanentData("FontSize", "1", false).ToString();
                    string NewSize = null;
                    // FontSize "1", "2" and "3" select the Small, Medium and Large properties,
                    // each defaulting to "13". Any other value leaves NewSize null and
                    // SystemFontSize unchanged.
                    if (Size.Equals("1"))
                    {
                        NewSize = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "13").ToString();
                    }
                    else if (Size.Equals("2"))
                    {
                        NewSize = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                    }
                    else if (Size.Equals("3"))
                    {
                        NewSize = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "13").ToString();
                    }

                    if (!string.IsNullOrEmpty(NewSize))
                    {
                        int SysSize = 0;
                        // A value that does not parse leaves SysSize at 0. For example, "abc" sets
                        // SystemFontSize to 0.
                        int.TryParse(NewSize, out SysSize);
                        ViewModel.SystemFontSize = SysSize;
                    }
                }
                else
                {
                    ViewModel.SystemFontSize = 13;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Loaded事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TWStockHeatmapView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set on every Loaded, so message handlers queue work again after a reload. The
                // block below runs only on the first Loaded.
                m_bIsLoaded = true;

                //第一次進來時
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;

                    //讀檔
                    if (System.IO.File.Exists(m_strFile))
                    {
                        // "null" is the default returned for a missing key. "1" and the missing
                        // case check the box, "0" clears it, and any other stored text leaves the
                        // property as it was.
                        string strResult = TCoreAPI.Util.ReadString("TWStockHeatmap", "TWStockHeatmap_CheckBoxHOTIsChecked", "null", m_strFile);
                        if (strResult.Equals("1"))
                        {
                            ViewModel.CheckBoxHOTIsChecked = true;
                        }
                        else if (strResult.Equals("0"))
                        {
                            ViewModel.CheckBoxHOTIsChecked = false;
                        }
                        else if (strResult.Equals("null"))
                        {
                            ViewModel.CheckBoxHOTIsChecked = true;
                        }
                    }
                    else
                    {
                        ViewModel.CheckBoxHOTIsChecked = true;
                    }

                    // Runs after the checkbox state is restored.
                    ViewModel.SetToolTipBlock();

                    //讓Widget知道她自己的名字
                    if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                    {
                        //讓Widget知道她自己的名字
                        if (Parent is Grid)
                        {
                            // Same Parent → Control → Tag Grid → Tag walk as in the message
                            // handler.
                            Grid LayoutRoot = Parent as Grid;
                            if ((LayoutRoot.Parent as Control)?.Tag is Grid)
                            {
                                Grid LayoutPanel = (LayoutRoot.Parent as Control)?.Tag as Grid;
                                if (LayoutPanel.Tag is string)
                                {
                                    m_strMyLayoutName = LayoutPanel.Tag as string;
                                }
                            }
                        }

                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            Func.SendMessage(this, MessageType.COMMAND_NOTIFICATION, null, "DockTrader_GetLayoutName");
                        }
                    }

                    // Set last, so doStatus waits until the checkbox state and the layout name are
                    // settled.
                    m_bIsLoadedOver = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// UnLoaded事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TWStockHeatmapView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Always cleared, so an Unloaded while still parented only stops message handlers
                // from queuing status work.
                m_bIsLoaded = false;

                // Full cleanup happens only when the control has no parent, meaning it has been
                // removed rather than just unloaded in place.
                if (Parent == null)
                {
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.UnRegisterMessage(this, "DockTrader_SystemTime");

                    ViewModel.UnSetServiceEvents();

                    // Let the visible-status worker exit without blocking the UI thread on its join.
                    if (widget_VisibleStatus != null)
                    {
                        // The local copy ties the pool work item to this instance, whatever later
                        // happens to the field. Stop's join can wait out doStatus's one-second
                        // sleep plus one final pass.
                        Widget_VisibleStatus visibleStatus = widget_VisibleStatus;
                        ThreadPool.QueueUserWorkItem(_ => visibleStatus.Stop());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Widget ActualWidth、ActualHeight改變時觸發
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TWStockHeatmapView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Skipped while the view model's recorded height or width is still 0, the default.
                if (ViewModel.m_intHeight != default(int) && ViewModel.m_intWidth != default(int))
                {
                    // Sizes are truncated before comparing. For example, ActualHeight 300.7
                    // against a recorded 300 counts as unchanged unless the width differs.
                    if (!((int)this.ActualHeight).Equals(ViewModel.m_intHeight) || !((int)this.ActualWidth).Equals(ViewModel.m_intWidth))
                    {
                        //先把ToolTip先拿掉
                        ViewModel.ShowToolTipQueue.Enqueue("Leave");
                        if (ViewModel.worker_ToolTip == null)
                        {
                            ViewModel.worker_ToolTip = new Worker_ToolTip(ViewModel);
                            ViewModel.worker_ToolTip.Start();
                        }
                        else
                        {
                            ViewModel.worker_ToolTip.Resume();
                        }

                        // A resize asks the treemap worker to lay out the tiles again, using the
                        // same create-or-resume pattern as the tooltip.
                        ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                        if (ViewModel.worker_Treemapping == null)
                        {
                            ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                            ViewModel.worker_Treemapping.Start();
                        }
                        else
                        {
                            ViewModel.worker_Treemapping.Resume();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 改由系統來的TOOLTIP字體樣式
        /// </summary>
        /// <returns></returns>
        public Style GetToolTipStyle()
        {
            try
            {
                // If no "ToolTipStyle" resource is found, BasedOn is null and the style is a plain
                // ToolTip style. Null is returned only when an exception is logged.
                Style style = new Style(typeof(ToolTip)) { BasedOn = TryFindResource("ToolTipStyle") as Style };
                return style;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return null;
        }

        #endregion

        #region Button

        /// <summary>
        /// Button下3%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Down_3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles the button. A button showing the click background goes back to its own
                // Background_Down_3 colour and is marked false; any other background marks it
                // pressed.
                if (ViewModel.Background_ButtonDown3 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonDown3 = TWStockHeatmapModule.Background_Down_3;
                    m_dicButtonClick["ButtonDown3"] = false;

                }
                else
                {
                    ViewModel.Background_ButtonDown3 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonDown3"] = true;
                }

                // Every toggle asks for a treemap rebuild so the filter takes effect. The worker
                // is created on first use and resumed afterwards.
                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Button下2%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Down_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle as Button_Down_3_Click, using Background_Down_2 and the
                // "ButtonDown2" key.
                if (ViewModel.Background_ButtonDown2 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonDown2 = TWStockHeatmapModule.Background_Down_2;
                    m_dicButtonClick["ButtonDown2"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonDown2 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonDown2"] = true;
                }

                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }

        /// <summary>
        /// Button下1%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Down_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle pattern, using Background_Down_1 and the "ButtonDown1" key.
                if (ViewModel.Background_ButtonDown1 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonDown1 = TWStockHeatmapModule.Background_Down_1;
                    m_dicButtonClick["ButtonDown1"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonDown1 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonDown1"] = true;
                }

                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }

        /// <summary>
        /// Button平盤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Par_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle pattern, using Background_Par and the "ButtonPar" key.
                if (ViewModel.Background_ButtonPar == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonPar = TWStockHeatmapModule.Background_Par;
                    m_dicButtonClick["ButtonPar"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonPar = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonPar"] = true;
                }

                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }

        /// <summary>
        /// Button上1%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Up_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle pattern, using Background_Up_1 and the "ButtonUP1" key.
                if (ViewModel.Background_ButtonUP1 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonUP1 = TWStockHeatmapModule.Background_Up_1;
                    m_dicButtonClick["ButtonUP1"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonUP1 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonUP1"] = true;
                }

                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }

        /// <summary>
        /// Button上2%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Up_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle pattern, using Background_Up_2 and the "ButtonUP2" key.
                if (ViewModel.Background_ButtonUP2 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonUP2 = TWStockHeatmapModule.Background_Up_2;
                    m_dicButtonClick["ButtonUP2"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonUP2 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonUP2"] = true;
                }

                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }

        /// <summary>
        /// Button上3%
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Up_3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same toggle pattern, using Background_Up_3 and the "ButtonUP3" key.
                if (ViewModel.Background_ButtonUP3 == TWStockHeatmapModule.Background_Button_Click)
                {
                    ViewModel.Background_ButtonUP3 = TWStockHeatmapModule.Background_Up_3;
                    m_dicButtonClick["ButtonUP3"] = false;
                }
                else
                {
                    ViewModel.Background_ButtonUP3 = TWStockHeatmapModule.Background_Button_Click;
                    m_dicButtonClick["ButtonUP3"] = true;
                }

                // Like every button, it queues the same "SendProfitAndLoss" request.
                ViewModel.UpdateTreemapQueue.Enqueue("SendProfitAndLoss");
                if (ViewModel.worker_Treemapping == null)
                {
                    ViewModel.worker_Treemapping = new Worker_Treemapping(ViewModel);
                    ViewModel.worker_Treemapping.Start();
                }
                else
                {
                    ViewModel.worker_Treemapping.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void CheckBox_Range_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check covers a selection change raised before the view model exists.
            ViewModel?.SetRange();
        }

        /// <summary>
        /// HOT turned on or off (the view model builds the tiles again): the choice is saved where
        /// Loaded reads it.
        /// </summary>
        private void CheckBox_HOT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves whatever CheckBoxHOTIsChecked holds when Click fires, as "1" or "0". These
                // are values Loaded reads back.
                TCoreAPI.Util.WriteString("TWStockHeatmap", "TWStockHeatmap_CheckBoxHOTIsChecked", ViewModel.CheckBoxHOTIsChecked ? "1" : "0", m_strFile);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                //若主機板疊到Toolip上也消失
                if (sender is Grid)
                {
                    // Clearing the entered symbol and queuing "Leave" hides any open tooltip when
                    // the pointer reaches the Grid.
                    ViewModel.m_strMouseEnterSymbol = null;
                    ViewModel.ShowToolTipQueue.Enqueue("Leave");
                    if (ViewModel.worker_ToolTip == null)
                    {
                        ViewModel.worker_ToolTip = new Worker_ToolTip(ViewModel);
                        ViewModel.worker_ToolTip.Start();
                    }
                    else
                    {
                        ViewModel.worker_ToolTip.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #endregion

        #region Function

        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills in strCaller. A call from doStatus, for example, logs
            // "[TWStockHeatmapView][doStatus]" followed by the message.
            TWStockHeatmapModule.WriteLog("[TWStockHeatmapView][" + strCaller + "]" + strMsg, this, bIsException);
        }

        #endregion

    }

    /// <summary>
    /// Background loop that runs doStatus once each time it is signalled, until Stop is called.
    /// </summary>
    internal class Widget_VisibleStatus
    {
        private TWStockHeatmapView view;

        // this thread handles the visible status for us
        private Thread _thread;

        // This is how we signal the thread to stop
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

        // We use this to hold the thread while there's nothing to do
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(TWStockHeatmapView view)
        {
            this.view = view;
        }

        /// <summary>
        /// Shutdown is checked only after each pass. After Stop, the signalled pause event lets one
        /// final doStatus run before the loop exits.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                view.doStatus(null);
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            // Create the thread and kick it off
            _thread = new Thread(Job);
            // A background thread does not keep the process alive if Stop is never called.
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Resume()
        {
            // signal the thread to wake up
            _pauseEvent.Set();
        }

        /// <summary>
        /// The join blocks until that final doStatus returns, which can include its one-second
        /// sleep.
        /// </summary>
        public void Stop()
        {
            // signal the thread to exit
            _shutdownEvent.Set();
            // make sure it's not paused, so it can exit
            _pauseEvent.Set();
            // wait for the thread to stop
            _thread.Join();
        }
    }
}
