/*
 * Hosts an option-chain widget made of three child controls (OptionSelectorControl, TQuoteControl,
 * TargetQuoteControl) that share one quote client, which is built and connected on a background
 * thread. Docking-framework messages arrive through OnFrameworkMessageEx and set the widget's
 * layout name, its popup and layout-changing flags, and a queue of visibility states. When the
 * widget is unloaded or hidden, each option symbol and each non-empty target symbol is
 * unsubscribed and recorded in list_UnLoadSymbol or list_UnLoadSymbol2. When the widget is loaded
 * again or shown, those recorded symbols are resubscribed and the lists are emptied. Visibility
 * changes are queued and applied by doStatus, which acts only on the last queued state. Removal
 * from the visual tree unregisters the messages, stops the status worker, unsubscribes everything
 * and clears the shared data.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using RenteTo;
using static I4Framework.Func;

namespace RenteTo
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Stays null until the thread started in the constructor assigns it, so any code that runs
        /// earlier sees null.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        public Common mCommon;
        public PLCommon mPLCommon;
        /// <summary>
        /// Option symbols that were unsubscribed on unload or hide and must be resubscribed on
        /// QuoteAPI when the widget is loaded or shown again; the load and visible paths replay and
        /// clear it under m_UnLoadSymbolLock.
        /// </summary>
        public List<string> list_UnLoadSymbol = new List<string>();
        /// <summary>
        /// Target symbols (hot, future, underlying) kept the same way as list_UnLoadSymbol, but
        /// replayed through TargetQuoteControl.QuoteAPI.
        /// </summary>
        public List<string> list_UnLoadSymbol2 = new List<string>();
        /// <summary>
        /// Set from the parent Grid's DataContext on the first load; it becomes null if that
        /// DataContext is not a string.
        /// </summary>
        public string strGroupComboList = "";
        /// <summary>
        /// Name of the layout that owns this widget, compared with the layout name carried by
        /// visibility and popup messages; it stays empty until the parent chain or a
        /// DockTrader_SetLayoutName reply supplies it.
        /// </summary>
        public string m_sMyLayoutName = "";
        /// <summary>
        /// Selects the "_OB" set of the settings keys (column visibility, sort, bar value, colours).
        /// </summary>
        public bool isOBOPTIONS = false;
        /// <summary>
        /// Built in the constructor with this control and handed to Common, so both share one
        /// TargetData instance.
        /// </summary>
        public TargetData mTargetData;
        /// <summary>
        /// Marks that the first Loaded event has run; it is never reset here, so every later Loaded
        /// takes the reload branch.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// True between Loaded and Unloaded; visibility messages are only queued while it is set.
        /// </summary>
        private bool isLoaded2;
        /// <summary>
        /// Set by DockTrader_PopupLayoutBegin and cleared by DockTrader_PopupLayoutEnd for this
        /// layout; while set, unload keeps subscriptions and reload does not replay them.
        /// </summary>
        private bool IsPopup;
        /// <summary>
        /// Set by DockTrader_LayoutChanging and cleared at the end of every Loaded; while set,
        /// Unloaded leaves subscriptions alone.
        /// </summary>
        private bool IsDockLayoutChanging;
        /// <summary>
        /// Reload skips the replay when this equals 1; each Loaded resets it to 0.
        /// </summary>
        private int m_nDockLayoutChanging;
        /// <summary>
        /// Becomes true at the end of the first load and false on each unload; doStatus defers its
        /// work while it is false.
        /// </summary>
        private bool m_bIsLoadedOver;
        /// <summary>
        /// Created on the first visibility state queued for this layout, then resumed for later
        /// ones and stopped on final removal.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;
        /// <summary>
        /// Set of layout names that are currently visible, with each name used as both key and
        /// value; Visible adds an entry and Invisible removes it.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Holds "Visible"/"InVisible" states from the message handler; doStatus drains it and
        /// keeps only the newest state.
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Whether subscriptions are active as far as visibility is concerned; it starts true and
        /// Unloaded sets it back to true, so a Visible state has an effect only after an InVisible
        /// one.
        /// </summary>
        private bool m_bVisibleStatus = true;
        /// <summary>
        /// Guards the two replay lists across the load, unload and visible paths.
        /// </summary>
        private readonly object m_UnLoadSymbolLock = new object();
        /// <summary>
        /// The shared data objects are created before InitializeComponent, each holding this
        /// control.
        /// </summary>
        public UserControl1()
        {
            mTargetData = new TargetData(this);
            mCommon = new Common(this, mTargetData);
            mPLCommon = new PLCommon(this);

            InitializeComponent();
            Loaded += UserControl1_Loaded;
            Unloaded += UserControl_Unloaded;
            // The child controls declared in XAML exist only after InitializeComponent, so they
            // get this handle here.
            OptionSelectorControl.setUserControlhandle(this);
            TQuoteControl.setUserControlhandle(this);
            TargetQuoteControl.setUserControlhandle(this);

            // 收取訊息
            RegisterMessage(this, "DockTrader_Visible");
            RegisterMessage(this, "DockTrader_Invisible");
            RegisterMessage(this, "DockTrader_SetLayoutName");
            RegisterMessage(this, "DockTrader_PopupLayoutBegin");
            RegisterMessage(this, "DockTrader_PopupLayoutEnd");
            RegisterMessage(this, "DockTrader_LayoutChanging");

            // A new instance always has QuoteAPI null here, so the client is always created and
            // connected off the UI thread.
            if (QuoteAPI == null)
            {
                Thread init_thread = new Thread(new ThreadStart(InitQuoteAPI));
                init_thread.Start();
            }


        }
        /// <summary>
        /// Passes connection and command messages on to the selector and the T-quote grid;
        /// TargetQuoteControl does not receive them.
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            OptionSelectorControl.QuoteAPI_OnCommandMsg(MsgType, MsgCode, MsgString);
            TQuoteControl.QuoteAPI_OnCommandMsg(MsgType, MsgCode, MsgString);
        }
        /// <summary>
        /// Runs on the init thread: creates the widget's quote client, shared by the three child
        /// controls, and wires its notices (connection messages through QuoteAPI_OnCommandMsg,
        /// quotes to the T-quote and the target strip, classifications and server time to the
        /// selector) before it connects.
        /// </summary>
        private void InitQuoteAPI()
        {
            try
            {
                // Every handler is attached before QuoteAPI is assigned and before Connect, so
                // notices raised while connecting reach the children.
                GarviRex.LormeLinAPIEx api = new GarviRex.LormeLinAPIEx();
                api.OnServerTimeDiff += OptionSelectorControl.OnServerTimeDiff;
                api.OnSymbolClassificationsUpdate += OptionSelectorControl.QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnQuoteData += TargetQuoteControl.QuoteAPI_OnQuoteData;
                api.OnQuoteData += TQuoteControl.QuoteAPI_OnQuoteData;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                // Assigned only after full wiring; if the constructor throws, QuoteAPI stays null
                // and the error is only logged.
                QuoteAPI = api;
                Quote.Connect(QuoteAPI);
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Unwires the quote client and logs it out when the widget is finally removed.
        /// </summary>
        private void DestroyQuoteAPI()
        {
            try
            {
                // Works on a local copy so that a null client at teardown returns without touching
                // anything.
                GarviRex.LormeLinAPIEx api = QuoteAPI;
                if (api == null)
                    return;
                api.OnServerTimeDiff -= OptionSelectorControl.OnServerTimeDiff;
                api.OnSymbolClassificationsUpdate -= OptionSelectorControl.QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnQuoteData -= TargetQuoteControl.QuoteAPI_OnQuoteData;
                // The command-message handler and the T-quote quote handler are passed to
                // Quote.UnInit instead of being removed here.
                Quote.UnInit(api, QuoteAPI_OnCommandMsg, TQuoteControl.QuoteAPI_OnQuoteData);
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Sends the group text as the payload of a DockTrader_WriteUserSetting framework message.
        /// </summary>
        public void SetGroupText(string strGroupText)
        {
            var groupText = strGroupText;
            SendMessage(this, Define.MessageType.TYPE_FRAMEWORK, groupText, "DockTrader_WriteUserSetting");
        }
        #region Event
        /// <summary>
        /// On the first load, captures the group list, replays pending subscriptions if this layout
        /// is visible and marks loading complete; on reloads, replays subscriptions unless popped
        /// out or mid layout change and restarts the grid refresh timer; every load then resets the
        /// layout-change flags and resolves the layout name.
        /// </summary>
        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            SystemLogger(Define.LogStatus.INFO, this, new string[] { $"[{this.GetHashCode().ToString()}][UserControl1_Loaded]" });
            // Set before the branch so that the first-load replay condition can rely on it.
            isLoaded2 = true;
            if (!isLoaded)
            {
                isLoaded = true;

                // The `is Grid` test already excludes null, so the cast below cannot fail.
                if (this.Parent != null && this.Parent is Grid)
                {
                    strGroupComboList = (this.Parent as Grid).DataContext as string;
                }

                // On the first load, subscriptions are replayed only if this layout has already
                // been reported visible.
                if ((isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName)))
                lock (m_UnLoadSymbolLock)
                {
                    if (list_UnLoadSymbol.Count > 0)
                    {
                        // Parallel.ForEach returns only after every body has finished, so Clear
                        // runs after all subscribe calls have returned.
                        Parallel.ForEach(list_UnLoadSymbol, (symbol) =>
                        {
                            Quote.SubSymbol(QuoteAPI, 1, symbol);
                            Quote.SubGreeks(QuoteAPI, symbol);
                        });
                        list_UnLoadSymbol.Clear();
                    }
                    if (list_UnLoadSymbol2.Count > 0)
                    {
                        Parallel.ForEach(list_UnLoadSymbol2, (symbol) =>
                        {
                            Quote.SubSymbol(TargetQuoteControl.QuoteAPI, 1, symbol);
                            Quote.SubGreeks(TargetQuoteControl.QuoteAPI, symbol);
                        });
                        list_UnLoadSymbol2.Clear();
                    }
                }
                // From now on doStatus applies queued visibility states instead of deferring them.
                m_bIsLoadedOver = true;
                TargetQuoteControl.ClearData_Hot();
            }
            else
            {
                try
                {
                    // Replay is skipped while the widget is popped out, while its layout is not
                    // known to be visible, or while m_nDockLayoutChanging is 1; the symbols then
                    // stay recorded for a later Visible.
                    if (!IsPopup && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                    lock (m_UnLoadSymbolLock)
                    {
                        if (list_UnLoadSymbol.Count > 0)
                        {
                            Parallel.ForEach(list_UnLoadSymbol, (symbol) =>
                            {
                                Quote.SubSymbol(QuoteAPI, 1, symbol);
                                Quote.SubGreeks(QuoteAPI, symbol);
                            });
                            list_UnLoadSymbol.Clear();
                        }
                        if (list_UnLoadSymbol2.Count > 0)
                        {
                            Parallel.ForEach(list_UnLoadSymbol2, (symbol) =>
                            {
                                Quote.SubSymbol(TargetQuoteControl.QuoteAPI, 1, symbol);
                                Quote.SubGreeks(TargetQuoteControl.QuoteAPI, symbol);
                            });
                            list_UnLoadSymbol2.Clear();
                        }
                    }
                    // Restarts T-quote refreshing: the grid is flagged for update and, if Unloaded
                    // disposed the timer, a new one calls UpdateData at once and then every 100
                    // ms.
                    TQuoteControl.SetScrollBarVisibility();
                    TQuoteControl.first_time_quote_coming = true;
                    TQuoteControl.bUpdateGrid = true;
                    if (TQuoteControl.tm_UpdateGrid == null)
                        TQuoteControl.tm_UpdateGrid = new System.Threading.Timer(TQuoteControl.UpdateData, null, 0, 100);
                }
                catch (Exception ex)
                {
                    SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.StackTrace });
                }
            }
            // Both layout-change markers are cleared after each load, so the next unload again
            // unsubscribes normally.
            m_nDockLayoutChanging = 0;
            IsDockLayoutChanging = false;
            // Looks for the layout name in the Tag of the Grid held in the Tag of the parent
            // Grid's parent control; if it is still missing, asks the framework, whose answer is
            // handled by the DockTrader_SetLayoutName case.
            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
            {
                if (this.Parent is Grid grid)
                {
                    if ((grid.Parent as Control)?.Tag is Grid tagGrid)
                    {
                        if (tagGrid.Tag is string str)
                        {
                            m_sMyLayoutName = str;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    SendMessage(this, Define.MessageType.TYPE_FRAMEWORK, null, "DockTrader_GetLayoutName");
                }
            }
        }
        /// <summary>
        /// Parked (still parented, not popped out, not mid layout change): unsubscribes and records
        /// every symbol and stops grid refresh. Removed (no parent): defers a full teardown to the
        /// dispatcher.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SystemLogger(Define.LogStatus.INFO, this, new string[] { $"[{this.GetHashCode().ToString()}][UserControl_Unloaded]" });
            isLoaded2 = false;
            m_bIsLoadedOver = false;
            // Reset to true so that a later InVisible state is acted on again after reload.
            m_bVisibleStatus = true;
            try
            {
                // Subscriptions are kept while popped out or while the dock layout changes,
                // because the widget is expected back in place.
                if (this.Parent != null && !IsPopup && !IsDockLayoutChanging)
                lock (m_UnLoadSymbolLock)
                {
                    list_UnLoadSymbol.Clear();
                    list_UnLoadSymbol2.Clear();
                    // ToList takes a snapshot, so changes to list_sub_symbols during the loop do
                    // not affect it; each unsubscribe runs on its own thread without being
                    // awaited, while the symbol is recorded at once.
                    Parallel.ForEach(mCommon.list_sub_symbols.ToList(), (symbol) =>
                    {
                        Thread quoteThread = new Thread(() =>
                        {
                            Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                            Quote.UnSubGreeks(QuoteAPI, symbol);
                        });
                        quoteThread.Start();
                        // Parallel.ForEach bodies run at the same time, so adding to the shared
                        // list needs a lock.
                        lock (list_UnLoadSymbol)
                            list_UnLoadSymbol.Add(symbol);
                    });
                    // An empty string means no target symbol of that kind, so nothing is
                    // unsubscribed or recorded for it.
                    if (mCommon.target_symbol_hot != "")
                    {
                        Thread quoteThread = new Thread(() =>
                        {
                            Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_hot);
                            Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_hot);
                        });
                        quoteThread.Start();
                        list_UnLoadSymbol2.Add(mCommon.target_symbol_hot);
                    }
                    if (mCommon.target_symbol_future != "")
                    {
                        Thread quoteThread = new Thread(() =>
                        {
                            Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_future);
                            Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_future);
                        });
                        quoteThread.Start();
                        list_UnLoadSymbol2.Add(mCommon.target_symbol_future);
                    }
                    if (mCommon.target_symbol_underlying != "")
                    {
                        Thread quoteThread = new Thread(() =>
                        {
                            Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_underlying);
                            Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_underlying);
                        });
                        quoteThread.Start();
                        list_UnLoadSymbol2.Add(mCommon.target_symbol_underlying);
                    }
                    // Stops T-quote updates and disposes the timer; the reload branch of Loaded
                    // recreates it.
                    TQuoteControl.bUpdateGrid = false;
                    if (TQuoteControl.tm_UpdateGrid != null)
                    {
                        TQuoteControl.tm_UpdateGrid.Dispose();
                        TQuoteControl.tm_UpdateGrid = null;
                    }
                    SystemLogger(Define.LogStatus.INFO, this, new string[] { $"[UserControl_Unloaded] list_UnLoadSymbol.Count={list_UnLoadSymbol.Count.ToString()}" });
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, new string[] { $"{ex.StackTrace}" });
            }
            // No parent means the control has left the visual tree for good, so the full teardown
            // follows.
            if (this.Parent == null)
            {
                if (TQuoteControl.tm_UpdateGrid != null)
                {
                    TQuoteControl.tm_UpdateGrid.Dispose();
                    TQuoteControl.tm_UpdateGrid = null;
                }
                // ContextIdle runs the teardown after pending higher-priority dispatcher work, not
                // inside the Unloaded event.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                (ThreadStart)(() =>
            {
                try
                {
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    // Let the visible-status worker exit without blocking the UI thread on its join.
                    if (widget_VisibleStatus != null)
                    {
                        Widget_VisibleStatus visibleStatus = widget_VisibleStatus;
                        ThreadPool.QueueUserWorkItem(_ => visibleStatus.Stop());
                    }
                    // Unsubscribing, client destruction and cache clearing happen only if the
                    // quote client was ever created.
                    if (QuoteAPI != null)
                    {
                        // Same per-symbol unsubscribe as the parked path, but nothing is recorded
                        // because the widget will not come back.
                        Parallel.ForEach(mCommon.list_sub_symbols.ToList(), (symbol) =>
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                                Quote.UnSubGreeks(QuoteAPI, symbol);
                            });
                            quoteThread.Start();
                        });
                        if (mCommon.target_symbol_hot != "")
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_hot);
                                Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_hot);
                            });
                            quoteThread.Start();
                        }
                        if (mCommon.target_symbol_future != "")
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_future);
                                Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_future);
                            });
                            quoteThread.Start();
                        }
                        if (mCommon.target_symbol_underlying != "")
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_underlying);
                                Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_underlying);
                            });
                            quoteThread.Start();
                        }
                        // DestroyQuoteAPI runs on its own thread and is not awaited.
                        Thread iniQuoteThread = new Thread(new ThreadStart(DestroyQuoteAPI));
                        iniQuoteThread.Start();
                        // Empties the shared caches, the selector's lookup dictionaries and then
                        // the visual children.
                        mCommon.dict_optionDatas_call_tempkeep.Clear();
                        mCommon.dict_optionDatas_put_tempkeep.Clear();
                        mCommon.strike_strikePrice_map.Clear();
                        mCommon.dict_priceDatas.Clear();
                        mCommon.dict_optionDatas_call.Clear();
                        mCommon.dict_optionDatas_put.Clear();
                        mCommon.priceDatas.Clear();
                        mCommon.optionDatasCall.Clear();
                        mCommon.optionDatasPut.Clear();
                        mCommon.orderDatas.Clear();
                        mCommon.dict_symbolName.Clear();
                        OptionSelectorControl.dict_exchange.Clear();
                        OptionSelectorControl.dict_product.Clear();
                        OptionSelectorControl.dict_month.Clear();
                        OptionSelectorControl.dict_group.Clear();
                        MainGrid.Children.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                }
            }));
            }
        }
        /// <summary>
        /// The Group argument carries the message name registered in the constructor, and MsgData
        /// carries its payload, normally a layout name string.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string strGroup = Group as string;
                switch (strGroup)
                {
                    case "DockTrader_SetLayoutName":
                        {
                            // Only a parented widget that does not yet know its layout name
                            // accepts the reply.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null)
                            {
                                if (MsgData != null && MsgData is string msgData)
                                {
                                    // The payload is "layoutName,hashCode"; for example
                                    // "Main,12345" sets the name to "Main" only on the instance
                                    // whose GetHashCode is 12345, so the reply reaches the right
                                    // widget.
                                    string[] sParam = msgData.Split(',');
                                    if (sParam.Length > 1 && sParam[1] == this.GetHashCode().ToString())
                                    {
                                        m_sMyLayoutName = sParam[0];
                                        SystemLogger(Define.LogStatus.INFO, this, $"DockTrader_SetLayoutName {MsgData.ToString()}");
                                    }
                                }
                            }
                            break;
                        }
                    case "DockTrader_Visible":
                        {
                            // Resolves a missing layout name the same way Loaded does before
                            // checking the payload.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                //DockTrader_Visible 此時的Parent為增加的{DockTrader,Port,LayoutName}，但因為不是Widget_Visible所以Tag沒有LayoutName
                                if (this.Parent is Grid grid &&
                                    (grid.Parent as Control)?.Tag is Grid tagGrid &&
                                    tagGrid.Tag is string str)
                                {
                                    m_sMyLayoutName = str;
                                }
                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    SendMessage(this, Define.MessageType.TYPE_FRAMEWORK, null, "DockTrader_GetLayoutName");
                                }
                            }
                            if (MsgData == null || !(MsgData is string))
                                break;
                            string sLayoutName = MsgData as string;
                            // bFirst becomes false when the layout is already in
                            // dictVisibleLayout, so a repeated Visible for the same layout queues
                            // nothing.
                            bool bFirst = true;
                            if (!string.IsNullOrWhiteSpace(sLayoutName))
                            {
                                if (dictVisibleLayout.ContainsKey(sLayoutName))
                                    bFirst = false;
                                else
                                    dictVisibleLayout[sLayoutName] = sLayoutName;
                            }
                            // A state is queued only while loaded and parented, and only for this
                            // widget's own layout.
                            if (isLoaded2 && this.Parent != null && sLayoutName == m_sMyLayoutName && bFirst)
                            {
                                // Queues the state first and then starts or resumes the worker, so
                                // the worker finds the state waiting.
                                WidgetVisibleStatusQueue.Enqueue("Visible");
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
                            break;
                        }
                    case "DockTrader_Invisible":
                        // Resolves a missing layout name the same way as in the Visible case.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            //DockTrader_Invisible 此時的Parent已經轉移，所以無法抓到LayoutName
                            if (this.Parent is Grid grid &&
                                    (grid.Parent as Control)?.Tag is Grid tagGrid &&
                                    tagGrid.Tag is string str)
                            {
                                m_sMyLayoutName = str;
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                SendMessage(this, Define.MessageType.TYPE_FRAMEWORK, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if (MsgData == null || !(MsgData is string))
                            break;
                        string sLayoutNameInVisible = MsgData as string;
                        // Removed before the match check, so the visible set stays current even
                        // when this widget ignores the state.
                        if (!string.IsNullOrWhiteSpace(sLayoutNameInVisible))
                            dictVisibleLayout.Remove(sLayoutNameInVisible);

                        // Unlike Visible, there is no first-time test, since Remove has no
                        // duplicate case to guard.
                        if (isLoaded2 && this.Parent != null && sLayoutNameInVisible == m_sMyLayoutName)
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
                        break;
                    // A popup flag changes only when the payload names this widget's own non-empty
                    // layout.
                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData == null || !(MsgData is string))
                            break;
                        string sLayoutNameP = MsgData as string;
                        if (string.IsNullOrWhiteSpace(sLayoutNameP) || sLayoutNameP != m_sMyLayoutName)
                            break;
                        IsPopup = true;
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData == null || !(MsgData is string))
                            break;
                        string sLayoutNameU = MsgData as string;
                        if (string.IsNullOrWhiteSpace(sLayoutNameU) || sLayoutNameU != m_sMyLayoutName)
                            break;
                        IsPopup = false;
                        break;
                    // Flags the layout change, takes the layout name from the parent chain if it
                    // is there, and always asks the framework for the name as well.
                    case "DockTrader_LayoutChanging":
                        {
                            IsDockLayoutChanging = true;
                            //DockTrader_LayoutChanging 此時的Parent為{DockTrader,Port,LayoutName}，但因為不是Widget_Visible所以Tag沒有LayoutName
                            if (this.Parent is Grid grid &&
                                (grid.Parent as Control)?.Tag is Grid tagGrid &&
                                tagGrid.Tag is string str)
                            {
                                m_sMyLayoutName = str;
                            }
                            SendMessage(this, Define.MessageType.TYPE_FRAMEWORK, null, "DockTrader_GetLayoutName");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies the newest queued visibility state. Before the first load completes, it resumes
        /// the worker and returns, leaving the queue untouched for a later call.
        /// </summary>
        public void doStatus(Object state)
        {
            try
            {
                if (m_bIsLoadedOver == false)
                {
                    widget_VisibleStatus.Resume();
                    return;
                }
                string strStatus = null;
                SystemLogger(Define.LogStatus.INFO, this, $"[{this.GetHashCode().ToString()}]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", WidgetVisibleStatusQueue.Count));
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    // Draining keeps only the newest state; for example, a queue of Visible,
                    // InVisible, Visible leaves strStatus as "Visible".
                    while (WidgetVisibleStatusQueue.TryDequeue(out string value))
                    {
                        strStatus = value;
                    }
                    Thread.Sleep(1000);//避免runtime另一個insqueue/dequeue影響
                    Guard.NotNull(strStatus, nameof(strStatus));
                    // Acts only on a real change: Visible when subscriptions are off and the
                    // layout is still listed, InVisible when they are on and the layout is no
                    // longer listed; the dictionary is checked again because it may have changed
                    // during the sleep.
                    if (m_bVisibleStatus == false && strStatus.Equals("Visible") && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus == true && strStatus.Equals("InVisible") && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Marks subscriptions active and replays both lists; each subscribe runs on a thread that
        /// is started but not awaited, so the lists are cleared as soon as the threads are
        /// launched.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                SystemLogger(Define.LogStatus.INFO, this, $"[{this.GetHashCode().ToString()}][DockTrader_Visible]");
                m_bVisibleStatus = true;
                lock (m_UnLoadSymbolLock)
                {
                    if (list_UnLoadSymbol.Count > 0)
                    {
                        Parallel.ForEach(list_UnLoadSymbol, (symbol) =>
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.SubSymbol(QuoteAPI, 1, symbol);
                                Quote.SubGreeks(QuoteAPI, symbol);
                            });
                            quoteThread.Start();
                        });
                        list_UnLoadSymbol.Clear();
                    }
                    if (list_UnLoadSymbol2.Count > 0)
                    {
                        Parallel.ForEach(list_UnLoadSymbol2, (symbol) =>
                        {
                            Thread quoteThread = new Thread(() =>
                            {
                                Quote.SubSymbol(TargetQuoteControl.QuoteAPI, 1, symbol);
                                Quote.SubGreeks(TargetQuoteControl.QuoteAPI, symbol);
                            });
                            quoteThread.Start();
                        });
                        list_UnLoadSymbol2.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Mirrors the parked-unload path: marks subscriptions inactive, unsubscribes each option
        /// symbol and non-empty target symbol on its own thread, and records them for
        /// Widget_Visible to replay.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                SystemLogger(Define.LogStatus.INFO, this, $"[{this.GetHashCode().ToString()}][DockTrader_InVisible]");
                m_bVisibleStatus = false;
                // The lists are cleared first so that only the current subscriptions are recorded
                // for replay.
                list_UnLoadSymbol.Clear();
                list_UnLoadSymbol2.Clear();
                Parallel.ForEach(mCommon.list_sub_symbols.ToList(), (symbol) =>
                {
                    Thread quoteThread = new Thread(() =>
                    {
                        Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                        Quote.UnSubGreeks(QuoteAPI, symbol);
                    });
                    quoteThread.Start();
                    // Adds from parallel bodies need a lock on the list.
                    lock (list_UnLoadSymbol)
                        list_UnLoadSymbol.Add(symbol);
                });
                // Empty target strings mean no symbol of that kind, so they are skipped and not
                // recorded.
                if (mCommon.target_symbol_hot != "")
                {
                    Thread quoteThread = new Thread(() =>
                    {
                        Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_hot);
                        Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_hot);
                    });
                    quoteThread.Start();
                    list_UnLoadSymbol2.Add(mCommon.target_symbol_hot);
                }
                if (mCommon.target_symbol_future != "")
                {
                    Thread quoteThread = new Thread(() =>
                    {
                        Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_future);
                        Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_future);
                    });
                    quoteThread.Start();
                    list_UnLoadSymbol2.Add(mCommon.target_symbol_future);
                }
                if (mCommon.target_symbol_underlying != "")
                {
                    Thread quoteThread = new Thread(() =>
                    {
                        Quote.UnSubSymbol(TargetQuoteControl.QuoteAPI, 1, mCommon.target_symbol_underlying);
                        Quote.UnSubGreeks(TargetQuoteControl.QuoteAPI, mCommon.target_symbol_underlying);
                    });
                    quoteThread.Start();
                    list_UnLoadSymbol2.Add(mCommon.target_symbol_underlying);
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        #endregion
    }
}
