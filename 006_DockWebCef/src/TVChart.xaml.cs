/*
 * Hosts a WebView2 chart page inside a dock panel. The control drives the page by navigating to
 * addresses whose fragment carries a small JSON command, and it reads the page's replies from the
 * fragment of each new source address. Symbol requests come from framework messages, the Tag or
 * saved user settings. They are parked in three lists and applied by a short one-shot
 * DispatcherTimer in ChangeSymbol, which builds the address from shared fields such as strTag,
 * TC_Guid, TC_DT, TC_CK, theme, account and locale. webView_SourceChanged handles page replies: it
 * toggles a lock that holds back pending changes, asks the host to open a symbol finder, persists
 * the chosen period and triggers a cloud layout restore. A static quote connection shared by all
 * instances supplies display names for the dock title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Concurrent;
using I4Framework;
using TCoreAPI;
using GarviRex;
using System.Diagnostics;
using System.Text.Json;
using System.Security.Cryptography;
using System.ComponentModel;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Timers;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Windows.Threading;
using Microsoft.Win32;
using FUNC = I4Framework.Func;
using LogStatus = I4Framework.Define.LogStatus;
using MessageType = I4Framework.Define.MessageType;

namespace DockWebCef
{
    /// <summary>
    /// TVChart.xaml 的互動邏輯
    /// </summary>
    public partial class TVChart : UserControl
    {
        /// <summary>
        /// Shared by every chart instance. It is created on a background thread by a constructor
        /// that finds it null, and its event handlers stay bound to the instance that created it.
        /// </summary>
        public static LormeLinAPIEx QuoteAPI = null;
        /// <summary>
        /// Base page address taken from Tag or from the TVChartDomain global on first load, with
        /// any second space-separated token split off as the initial symbol.
        /// </summary>
        string strTag = "";
        /// <summary>
        /// String form of GetHashCode. It prefixes log lines and makes this instance's message
        /// group names and SecurityType tags unique.
        /// </summary>
        private string TC_HashCode { get; set; }
        /// <summary>
        /// Page id sent as id=. It starts as a fresh GUID plus "_" plus the hash, is replaced by
        /// the saved id from user settings, and is regenerated when an imported layout is detected.
        /// </summary>
        private string TC_Guid { get; set; }
        /// <summary>
        /// Unix seconds with "000" appended, so it reads like milliseconds; regenerated by CalDT
        /// once the control has been open for 23 hours.
        /// </summary>
        private string TC_DT { get; set; }
        /// <summary>
        /// Derived from TC_DT modulo 9876 and always recomputed right after TC_DT.
        /// </summary>
        private string TC_CK { get; set; }
        /// <summary>
        /// Chart period placed in the "r" field. Only values in m_listPeriod are kept, anything
        /// else becomes "1D", and an empty value makes ChangeSymbol send "1D".
        /// </summary>
        private string TC_Minute { get; set; }
        /// <summary>
        /// Last applied main symbol in host form (TC.F., TC.O. or TC.F2. prefix); compare requests
        /// never overwrite it.
        /// </summary>
        string m_symbol = "";
        /// <summary>
        /// Re-entrancy guard for ChangeSymbol, cleared after each pass and in its catch block.
        /// </summary>
        bool m_bChangeSymbol = false;
        /// <summary>
        /// Runs every 50 ms once started; every producer of symbol requests starts it, so a burst
        /// of requests collapses into one navigation.
        /// </summary>
        DispatcherTimer m_timerChangeSymbol;
        /// <summary>
        /// Plain symbol requests, the lowest priority in ChangeSymbol.
        /// </summary>
        List<string> m_listChangeSymbol = new List<string>();
        /// <summary>
        /// Requests tagged TVChart, the highest priority in ChangeSymbol.
        /// </summary>
        List<string> m_listTVChartSymbol = new List<string>();
        /// <summary>
        /// Compare requests, used only when no TVChart request is pending; they add a comparison
        /// without changing m_symbol or the title.
        /// </summary>
        List<string> m_listTVChartSymbolCompare = new List<string>();
        /// <summary>
        /// Lets the body of UserControl_Loaded run once, so re-parenting the control into another
        /// Grid does not register messages or timers twice.
        /// </summary>
        bool IsLoadedRun = false;
        bool DoneFirstTimeLoaded = false;
        /// <summary>
        /// Layout this chart belongs to, learned through DockTrader_SetLayoutName. I4_ChangeSymbol
        /// broadcasts carrying a different non-empty layout name are ignored.
        /// </summary>
        string m_sMyLayoutName = "";
        bool IsPopup = false;
        bool IsDockLayoutChanging = false;
        int m_nDockLayoutChanging = 0;
        /// <summary>
        /// Names of layouts reported visible, with the same string as key and value so the
        /// dictionary acts as a set.
        /// </summary>
        Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        string theme = "";
        List<string> listSub = new List<string>();
        /// <summary>
        /// Account sent as user=, first from the one-shot DockTrader_SelectedAccount reply and
        /// later from DockTrader_ChangeAccount.
        /// </summary>
        string strDockAccount = "";
        string DCoreServer = "";
        /// <summary>
        /// Static, so a token received once serves all instances; GetToken requests one only while
        /// this is empty.
        /// </summary>
        private static string token = "";
        /// <summary>
        /// m_bIsLock mirrors the page's lock/unlock replies; while it is true, ChangeSymbol leaves
        /// pending requests untouched. m_bIsDataContextChange stops Loaded from queuing an empty
        /// request once DataContextChanged has fired.
        /// </summary>
        bool m_bIsLock = false, m_bIsDataContextChange = false;
        /// <summary>
        /// Correlation key for LOGIN.EXTEND; a reply is accepted only when its strParam equals this
        /// value.
        /// </summary>
        string UniKey = "";
        /// <summary>
        /// Accepted period codes; a period from settings, the page or the global default that is
        /// not in this list falls back to "1D".
        /// </summary>
        List<string> m_listPeriod = new List<string> { "1", "3", "5", "15", "30", "60", "240", "1D", "1W", "1M" };
        /// <summary>
        /// Filled by Loaded and DataContextChanged and drained by DataContextChange, which acts
        /// only on the newest entry. An empty string means no saved settings, so the last symbol is
        /// requested instead.
        /// </summary>
        ConcurrentQueue<string> DataContextChangeQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Created on the first enqueue and resumed on later ones, so one worker object serves the
        /// whole life of the control.
        /// </summary>
        DataContext_Change dataContext_Update = null;
        /// <summary>
        /// Defaults to "zh_TW" and is overwritten only for the three cultures the constructor
        /// recognises.
        /// </summary>
        string m_strLocale = "zh_TW";
        /// <summary>
        /// Time the current TC_DT was generated; CalDT measures the 23-hour refresh from here.
        /// </summary>
        DateTime m_dtOpenTime;
        string m_strTcSystemName = "";
        /// <summary>
        /// Set when DataContextChange restores a saved page id; consumed by the Import branch of
        /// DockTrader_LayoutLoadType.
        /// </summary>
        bool m_bHasUsersetting = false;
        /// <summary>
        /// Saved id kept when an import swaps TC_Guid. While it is set, the next lock/unlock reply
        /// navigates with getFromCloud using it, and then it is cleared.
        /// </summary>
        string m_OldTCGuid;
        public TVChart()
        {
            // Must run first because the following steps touch named elements such as border_error
            // and tb1.
            InitializeComponent();
            // The handler reads the parent Grid's string DataContext and queues it as saved user
            // settings.
            this.DataContextChanged += UserControl_DataContextChanged;
            TC_HashCode = this.GetHashCode().ToString();
            // Example: "<new guid>_12345678" when GetHashCode returns 12345678, so the id also
            // identifies the instance.
            TC_Guid = Guid.NewGuid().ToString() + "_" + TC_HashCode;
            #region IsX86Processor
            string runtimeLocation = "";
            // When the registry value is missing, runtimeLocation stays empty and border_error is
            // shown; its link is handled by TextBlock_MouseLeftButtonUp.
            object tmp1 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "location", null);
            if (tmp1 != null)
            {
                runtimeLocation = tmp1.ToString();
            }
            else
            {
                border_error.Visibility = Visibility.Visible;//防毒軟體有時會誤刪protocol的註冊值而導致WebView2相關error, 讓使用者自行下載安裝exe檔
            }
            // Logged even when empty, so a blank location in the log matches the visible error
            // banner.
            SystemLogger(LogStatus.INFO, this, new string[] { "WebView location=" + runtimeLocation });
            #endregion
            m_dtOpenTime = System.DateTime.Now;
            DateTimeOffset dto = DateTime.Now;
            long unixTimestamp = dto.ToUnixTimeSeconds();
            // Example: ToUnixTimeSeconds 1700000000 gives TC_DT "1700000000000".
            TC_DT = unixTimestamp.ToString() + "000";
            decimal Dec;
            // Parsing a digit string built from a long succeeds; for the example above TC_CK =
            // 1700000000000 % 9876 = "3908".
            if (decimal.TryParse(TC_DT, out Dec))
            {
                TC_CK = (Dec % 9876).ToString();
            }

            // The DispatcherTimer is created on the constructing thread, so its Tick runs
            // ChangeSymbol on the same dispatcher that owns webView; it stays stopped until a
            // request arrives.
            m_timerChangeSymbol = new DispatcherTimer();
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(50);
            m_timerChangeSymbol.Tick += ChangeSymbol;
            // Whatever the property holds is turned into a string; an empty or whitespace result
            // falls back to "Dark".
            theme = FUNC.GetAppCommonProperty("AppExtendedResources", "").ToString();
            if(string.IsNullOrWhiteSpace(theme))
            {
                theme = "Dark";
            }
            // tb1 shows the current source address, which webView_SourceChanged writes, only when
            // this flag is "1".
            object showUrlRes = FUNC.GetAppCommonProperty("DockWebCef_TVChart_ShowURL", "0");
            if(showUrlRes != null && showUrlRes.ToString() == "1")
            {
                tb1.Visibility = Visibility.Visible;
            }
            else
            {
                tb1.Visibility = Visibility.Collapsed;
            }
            // Example: "zh-CHS" becomes "zh", "en-US" becomes "en", and any other culture keeps
            // the "zh_TW" default.
            string locale = I4Framework.Func.GetAppGlobalPermanentData("AppCulture", "", false);
            string tcSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            if (!string.IsNullOrEmpty(locale))
            {
                if(locale.Equals("zh-CHS"))
                {
                    m_strLocale = "zh";
                }else if(locale.Equals("zh-CHT"))
                {
                    m_strLocale = "zh_TW";
                }else if(locale.Equals("en-US"))
                {
                    m_strLocale = "en";
                }
            }
            if (!string.IsNullOrEmpty(tcSystemName))
            {
                m_strTcSystemName = tcSystemName;
            }
            // Creation runs on a new thread so the constructor does not wait for the connection;
            // QuoteAPI stays null until that thread assigns it.
            if (QuoteAPI == null)
            {
                System.Threading.Thread thGetQuoteAPI = new System.Threading.Thread(new System.Threading.ThreadStart(GetAPIAsync));
                thGetQuoteAPI.Start();
            }
        }

        /// <summary>
        /// 建立報價連線: the shared QuoteAPI, wired to this chart's handlers.
        /// </summary>
        private void GetAPIAsync()
        {
            try
            {
                // Handlers are attached before the instance is published and connected, so no
                // event raised during Connect is missed.
                LormeLinAPIEx api = new LormeLinAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnSetTopic += QuoteAPI_OnSetTopic;
                QuoteAPI = api;
                // QuoteAPI is already assigned when Connect runs, so a failing Connect leaves a
                // non-null but unconnected instance; the exception is only logged.
                TCoreAPI.Quote.Connect(QuoteAPI);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                // The worker thread immediately does a blocking Invoke onto the UI thread, so the
                // quote callback itself returns without waiting on the UI.
                System.Threading.Thread threadSymbolClassificationUpdate = new System.Threading.Thread(() =>
                {
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        // The dock panel is the parent Grid, and its Tag is reached dynamically to
                        // set Title. Nothing changes when there is no parent, no Tag, no API or no
                        // symbol yet.
                        Grid parentGrid = this.Parent as Grid;
                        if (parentGrid != null)
                        {
                            if (parentGrid.Tag != null && QuoteAPI != null)
                            {
                                if (!string.IsNullOrEmpty(m_symbol))
                                {
                                    // An empty display name falls back to the raw symbol, e.g.
                                    // "TC.F.A.B.C" when the API has no name for it.
                                    string strSymbolName = QuoteAPI.GetSymbolName(m_symbol);
                                    if (string.IsNullOrEmpty(strSymbolName))
                                        ((dynamic)parentGrid.Tag).Title = m_symbol;
                                    else
                                        ((dynamic)parentGrid.Tag).Title = strSymbolName;
                                }
                                SystemLogger(LogStatus.DEBUG, this, new string[] { "[OnSymbolClassificantions]Symbol : " + m_symbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(m_symbol) });

                            }
                        }
                    });
                });
                threadSymbolClassificationUpdate.Start();
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == (int)COMMAND_MSG_TYPE.COMMAND_MSG_TYPE_LOGIN_REPLY)
            {
            }
        }
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                // Only LOGIN.EXTEND replies that echo this instance's UniKey count. The handler
                // runs on the instance that created QuoteAPI, so the comparison uses that
                // instance's key.
                if (strTopic == "LOGIN.EXTEND" && strParam == UniKey)
                {
                    TCoreAPI.Logger.Debug(this, "[OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam.ToString() + " strParam=" + strParam);
                    if (pvParam != null)
                    {
                        // Stored in the static field, so every chart instance sees the same token.
                        token = pvParam.ToString();
                        TCoreAPI.Logger.Debug(this, "[OnSetTopic] token received");
                    }
                    else
                    {
                        TCoreAPI.Logger.Debug(this, "[OnSetTopic] token is empty");
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void GetToken()
        {
            // Nothing is requested once a token exists, so repeated calls after the first reply
            // are no-ops.
            if (string.IsNullOrEmpty(token))
            {
                QuoteAPI.TopicSub("LOGIN.EXTEND");
                // UniKey is set before publishing, so OnSetTopic can match the reply to this
                // request.
                UniKey = this.GetHashCode().ToString();
                object respone = null;
                QuoteAPI.TopicPublish("LOGIN.EXTEND", 1, UniKey, ref respone);
                TCoreAPI.Logger.Debug(this, "[GetToken] TopicPublish LOGIN.EXTEND 1 " + UniKey);

            }
        }

        private void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            // Arguments are joined without separators after "[hash] ", e.g. "[12345678] Dispose".
            FUNC.SystemLogger(status, owner, new string[] { "[" + TC_HashCode + "] " + string.Concat(args) });
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded fires again after re-parenting; the one-time setup below is skipped then,
                // but the background colour at the end is still applied.
                if (!IsLoadedRun)
                {
                    IsLoadedRun = true;
                    // 1800000 ms is 30 minutes. CalDT reloads only after 23 hours, so the refresh
                    // happens at the first check between 23 and 23.5 hours.
                    m_timerCheckTime = new System.Timers.Timer();
                    m_timerCheckTime.Interval = 1800000;
                    m_timerCheckTime.Elapsed += CalDT;
                    m_timerCheckTime.Start();
                    // An empty entry is queued only when no symbol is already pending and
                    // DataContextChanged has not fired; DataContextChange turns it into a
                    // last-symbol request.
                    if (m_listChangeSymbol.Count == 0 && !m_bIsDataContextChange)
                    {
                        SystemLogger(LogStatus.DEBUG, this, new string[] { "[loaded]Enqueue :" });
                        DataContextChangeQueue.Enqueue("");//狀況是Grid換Dock內的其他Tool會沒有呼叫到UserControl_DataContextChanged
                        if (dataContext_Update == null)
                        {
                            dataContext_Update = new DataContext_Change(this);
                            dataContext_Update.Start();
                        }
                        else
                        {
                            dataContext_Update.Resume();
                        }
                    }
                    // Starts the layout-name handshake that DockTrader_SetLayoutName answers.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        FUNC.SendMessage(this, MessageType.Local_Host, null, "DockTrader_GetLayoutName");
                    }
                    strTag = this.Tag.ToString();
                    // A non-empty TVChartDomain replaces the Tag value entirely, including its
                    // symbol part, because the split below runs on the replaced string.
                    object objDomain = I4Framework.Func.GetAppGlobalPermanentData("TVChartDomain", "", false);
                    I4Framework.Func.SystemLogger(LogStatus.INFO, this, new string[] { $"TVChartDomain={objDomain}" });
                    if (objDomain != null && objDomain.ToString() is string sDomain)
                    {
                        if (!string.IsNullOrEmpty(sDomain))
                        {
                            strTag = sDomain;
                        }
                    }
                    // Example: "<address> <symbol>" leaves strTag as "<address>" and queues
                    // "<symbol>"; a value without a space is used whole as the address.
                    string[] strSplit = strTag.Split(' ');
                    if (strSplit.Length > 1)
                    {
                        this.m_listChangeSymbol.Add(strSplit[1]);
                        m_timerChangeSymbol.Start();
                        strTag = strSplit[0];
                    }

                    // Every registration here is mirrored in UserControl_Unloaded. The two
                    // per-instance names end with TC_HashCode, so only messages addressed to this
                    // chart arrive on them.
                    I4Framework.Func.RegisterMessage(this, "DockTrader_Visible");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_Invisible");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_SetLayoutName");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_LayoutChanging");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_ExportLayouts");
                    I4Framework.Func.RegisterMessage(this, "DockTrader_ImportLayouts");
                    I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbol");
                    I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbolTVChartCompare" + TC_HashCode);
                    I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbolTVChart" + TC_HashCode);
                    // Asks for the current account; the reply is handled once in the
                    // DockTrader_SelectedAccount case.
                    I4Framework.Func.SendMessage(this, MessageType.Local_Host, null, "DockTrader_RequestSelectedAccount");
                }
                // Set on every load, outside the guard, so a re-parented control keeps a
                // transparent background.
                webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        System.Timers.Timer m_timerCheckTime;
        /// <summary>
        /// Runs on a timer thread. It regenerates TC_DT and TC_CK and reloads the page with a
        /// search command for the current symbol and period.
        /// </summary>
        private void CalDT(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (System.DateTime.Now.Subtract(m_dtOpenTime).TotalHours >= 23)
                {
                    m_dtOpenTime = System.DateTime.Now;
                    DateTimeOffset dto = DateTime.Now;
                    long unixTimestamp = dto.ToUnixTimeSeconds();
                    TC_DT = unixTimestamp.ToString() + "000";
                    // rk carries the same value as the new TC_DT here, whereas the other
                    // navigations compute rk separately from TC_DT.
                    string rk = unixTimestamp.ToString() + "000";
                    decimal Dec;
                    if (decimal.TryParse(TC_DT, out Dec))
                    {
                        TC_CK = (Dec % 9876).ToString();
                    }
                    // Example: "TC.F2.A.B.C^D.E" becomes "I.F.A.B.C.D.E". An unmatched prefix
                    // leaves symbol null, which concatenates as an empty "s" value.
                    string symbol = null;
                    if (m_symbol.StartsWith("TC.F."))
                    {
                        symbol = m_symbol.Replace("TC.F.", "I.F.");
                    }
                    else if (m_symbol.StartsWith("TC.O."))
                    {
                        symbol = m_symbol.Replace("TC.O.", "I.O.");
                    }
                    else if (m_symbol.StartsWith("TC.F2."))
                    {
                        symbol = m_symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                    }
                    // TC_Minute is inserted as it is, so an empty period is sent as "r":"" here,
                    // unlike ChangeSymbol, which sends "1D".
                    string hash = "{\"to\":\"TVC\",\"s\":\"" + symbol + "\",\"act\":\"search\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\""+ m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                    string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + hash;
                    // webView belongs to the UI thread, so the navigation is marshalled there with
                    // a blocking Invoke.
                    Application.Current.Dispatcher.Invoke((Action)delegate
                   {
                       webView.Source = new Uri(strAddress);
                   });
                }
                
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Set before any checks, so even a non-string DataContext stops Loaded from
                // queuing its empty request.
                m_bIsDataContextChange = true;
                if (this.Parent != null && this.Parent is Grid && (this.Parent as Grid).DataContext != null)
                {
                    // Only a string DataContext on the parent Grid counts. Its expected form is
                    // "guid,dt,symbol,period", the order written by DockTrader_WriteUserSetting.
                    string tmp = (this.Parent as Grid).DataContext as string;
                    if (tmp != null)
                    {
                        SystemLogger(LogStatus.DEBUG, this, new string[] { "[strUserSetting]Enqueue :" + tmp });
                        DataContextChangeQueue.Enqueue(tmp);
                        // The worker is created once and resumed afterwards so it processes the
                        // newly queued entry.
                        if (dataContext_Update == null)
                        {
                            dataContext_Update = new DataContext_Change(this);
                            dataContext_Update.Start();
                        }
                        else
                        {
                            dataContext_Update.Resume();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deferred to ContextIdle, so a control that is unloaded only to be attached
                // elsewhere has a Parent again by then and keeps its timer, registrations and
                // WebView.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        // Only a control still without a parent is torn down.
                        if (this.Parent == null)
                        {
                            m_timerCheckTime.Stop();
                            m_timerCheckTime.Dispose();
                            FUNC.UnRegisterMessage(this, "DockTrader_Visible");
                            FUNC.UnRegisterMessage(this, "DockTrader_Invisible");
                            FUNC.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                            FUNC.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                            FUNC.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                            FUNC.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                            FUNC.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                            FUNC.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                            FUNC.UnRegisterMessage(this, "DockTrader_ExportLayouts");
                            FUNC.UnRegisterMessage(this, "DockTrader_ImportLayouts");
                            FUNC.UnRegisterMessage(this, "I4_ChangeSymbol");
                            FUNC.UnRegisterMessage(this, "I4_ChangeSymbolTVChartCompare" + TC_HashCode);
                            FUNC.UnRegisterMessage(this, "I4_ChangeSymbolTVChart" + TC_HashCode);
                            SystemLogger(LogStatus.DEBUG, this, new string[] { "Dispose" });
                            // Disposed last, after the message unregistrations, so no later
                            // message navigates it.
                            webView.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, new string[] { ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void ChangeSymbol(object sender, EventArgs e)
        {
            try
            {
                // The timer is one-shot: each tick stops it, and it is restarted only when new
                // symbols arrive, when the page reports unlock, or when m_listChangeSymbol still
                // holds entries after this pass.
                m_timerChangeSymbol.Stop();
                // With nothing pending, the timer simply stays stopped.
                if (m_listChangeSymbol.Count > 0 || m_listTVChartSymbol.Count > 0 || m_listTVChartSymbolCompare.Count > 0)
                {
                    // While locked or mid-pass, the lists keep their entries; the page's unlock
                    // reply restarts the timer so they are applied later.
                    if (!m_bChangeSymbol && !m_bIsLock)
                    {
                        m_bChangeSymbol = true;
                        bool bChangeTVChartSymbol = false;
                        bool bChangeTVChartSymbolCompare = false;
                        string strSymbol = "";
                        // Example: TVChart ["A"], compare ["B"] and plain ["C","D"] pending gives
                        // "A" applied, while "B", "C" and "D" are discarded by the clears below.
                        if (m_listTVChartSymbol.Count > 0)
                        {
                            bChangeTVChartSymbol = true;
                            strSymbol = m_listTVChartSymbol.Last();

                        }
                        else if (m_listTVChartSymbolCompare.Count > 0)
                        {
                            bChangeTVChartSymbolCompare = true;
                            strSymbol = m_listTVChartSymbolCompare.Last();
                        }
                        else
                        {
                            strSymbol = m_listChangeSymbol.Last();
                        }
                        // All three lists are cleared whichever source was chosen, so only the
                        // single winning request reaches the page.
                        m_listTVChartSymbol.Clear();
                        m_listTVChartSymbolCompare.Clear();
                        m_listChangeSymbol.Clear();

                        if (strSymbol != m_symbol || strSymbol == m_symbol)
                        {
                            // A compare symbol is only overlaid on the chart, so m_symbol keeps
                            // the main symbol for titles, settings and CalDT.
                            if(!bChangeTVChartSymbolCompare)
                                m_symbol = strSymbol;
                            I4Framework.Func.SendMessage(this, MessageType.Local_Host, strSymbol, "DockTrader_WidgetStatistics");
                            string hash = "";
                            string assymbol = "";
                            DateTimeOffset dto = DateTime.Now;
                            long unixTimestamp = dto.ToUnixTimeSeconds();
                            string rk = unixTimestamp.ToString() + "000";
                            // Host-to-page prefix mapping, the same as in CalDT; other prefixes
                            // leave assymbol empty.
                            if (strSymbol.StartsWith("TC.F."))
                            {
                                assymbol = strSymbol.Replace("TC.F.", "I.F.");
                            }
                            else if (strSymbol.StartsWith("TC.O."))
                            {
                                assymbol = strSymbol.Replace("TC.O.", "I.O.");
                            }
                            else if (strSymbol.StartsWith("TC.F2."))
                            {
                                assymbol = strSymbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                            }
                            // Three command shapes: TVChart requests use act "search" with a
                            // period, compare requests use act "compare" without a period, and
                            // plain requests carry no act. An empty TC_Minute sends "1D".
                            if (bChangeTVChartSymbol)
                            {
                                if (string.IsNullOrWhiteSpace(TC_Minute))
                                {
                                    hash = "{\"to\":\"TVC\",\"s\":\"" + assymbol + "\",\"act\":\"search\",\"r\":\"" + "1D" + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                                }
                                else
                                {
                                    hash = "{\"to\":\"TVC\",\"s\":\"" + assymbol + "\",\"act\":\"search\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                                }
                            }
                            else if (bChangeTVChartSymbolCompare)
                            {
                                hash = "{\"to\":\"TVC\",\"s\":\"" + assymbol + "\",\"act\":\"compare\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(TC_Minute))
                                {
                                    hash = "{\"to\":\"TVC\",\"s\":\"" + assymbol + "\",\"r\":\"" + "1D" + "\",\"rk\":\"" + rk + "\",\"tcSystemName\":\""+ m_strTcSystemName + "\"}";
                                }
                                else
                                {
                                    hash = "{\"to\":\"TVC\",\"s\":\"" + assymbol + "\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                                }                                                               
                            }
                            // Address layout: strTag?id=…&dt=…&ck=…&theme=…&user=…&locale=…#json.
                            // The values are concatenated without URL encoding.
                            string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + hash;
                            FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][WebView.Source]" + strAddress });
                            Grid parentGrid = this.Parent as Grid;
                            if (parentGrid != null)
                            {
                                // The title is refreshed for main-symbol changes only, using the
                                // display name or the raw symbol.
                                if (parentGrid.Tag != null && QuoteAPI != null && !bChangeTVChartSymbolCompare)
                                {
                                    if (!string.IsNullOrEmpty(m_symbol))
                                    {
                                        string strSymbolName = QuoteAPI.GetSymbolName(m_symbol);
                                        if (string.IsNullOrEmpty(strSymbolName))
                                            ((dynamic)parentGrid.Tag).Title = m_symbol;
                                        else
                                            ((dynamic)parentGrid.Tag).Title = strSymbolName;
                                    }
                                    SystemLogger(LogStatus.DEBUG, this, new string[] { "[ChangeSymbol]Symbol : " + m_symbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(m_symbol) });
                                }                                    
                            }
                            // Setting Source raises webView_SourceChanged, which echoes this
                            // fragment's "r" value back into user settings.
                            webView.Source = new System.Uri(strAddress);
                        }
                        m_bChangeSymbol = false;
                        // Restarts the timer if entries were added to the plain list after the
                        // clears above.
                        if (m_listChangeSymbol.Count > 0)
                        {
                            m_timerChangeSymbol.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the guard so that later ticks can still run after an exception.
                m_bChangeSymbol = false;
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { string.Format("[{0}]", this.GetHashCode()) + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is the message name. Shared names go through this switch, and the
                // per-instance names are tested afterwards.
                switch (Group.ToString())
                {
                    case "I4_ChangeSymbol":

                        TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
                        if (dataObj != null)
                        {
                            // Accepted when the sender names this chart's layout or no layout at
                            // all.
                            if ((dataObj.StrParam == m_sMyLayoutName || dataObj.StrParam == ""))
                            {
                                // Rejects blank symbols and symbols containing line breaks or
                                // spaces, so such values never reach the address.
                                if (!string.IsNullOrWhiteSpace(dataObj.Symbol) && !dataObj.Symbol.Contains("\n") && !dataObj.Symbol.Contains(" "))
                                {
                                    SystemLogger(LogStatus.INFO, this, new string[] { "ChangeSymbol-Param :" + dataObj.Symbol });
                                    // The compare prefix is tested first because "TVChartCompare"
                                    // also starts with "TVChart".
                                    if (dataObj.SecurityType.StartsWith("TVChartCompare"))
                                    {
                                        m_listTVChartSymbolCompare.Add(dataObj.Symbol);
                                    }
                                    else if (dataObj.SecurityType.StartsWith("TVChart"))
                                    {
                                        m_listTVChartSymbol.Add(dataObj.Symbol);
                                    }
                                    else
                                    {
                                        m_listChangeSymbol.Add(dataObj.Symbol);
                                    }
                                    m_timerChangeSymbol.Start();
                                }
                            }
                        }
                        break;
                    case "DockTrader_SetLayoutName":
                        // Only the first matching reply is used. The payload is "layout,hash",
                        // e.g. "Main,12345678", which is accepted only by the chart whose
                        // GetHashCode is 12345678.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                        {
                            string[] strSplit = (MsgData as string).Split(',');
                            if (strSplit.Length > 1)
                            {
                                if (strSplit[1] == this.GetHashCode().ToString())
                                {
                                    m_sMyLayoutName = strSplit[0];
                                    SystemLogger(LogStatus.INFO, this, new string[] { "DockTrader_SetLayoutName " + MsgData.ToString() });
                                    // The reply reaches this control only while
                                    // DockTrader_LastSymbol is registered, which DataContextChange
                                    // does for an empty entry.
                                    I4Framework.Func.SendMessage(this, MessageType.Local_Host, null, "DockTrader_RequestLastSymbol");
                                }
                            }
                        }
                        break;
                    case "DockTrader_Visible":
                        // An unknown layout name is requested again whenever visibility changes.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            FUNC.SendMessage(this, MessageType.Local_Host, null, "DockTrader_GetLayoutName");
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            // Records the layout as visible; DockTrader_Invisible removes it.
                            if (!string.IsNullOrWhiteSpace(strLayoutName) && !dictVisibleLayout.ContainsKey(strLayoutName))
                            {
                                dictVisibleLayout[strLayoutName] = strLayoutName;
                            }
                            // Visibility of this chart's own layout is only logged.
                            if (IsLoadedRun)
                            {
                                if (this.Parent != null)
                                {
                                    if (strLayoutName == m_sMyLayoutName)
                                    {
                                        SystemLogger(LogStatus.INFO, this, new string[] { "DockTrader_Visible " + m_sMyLayoutName });
                                    }
                                }
                            }
                        }
                        break;
                    case "DockTrader_Invisible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            FUNC.SendMessage(this, MessageType.Local_Host, null, "DockTrader_GetLayoutName");
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(strLayoutName))
                            {
                                dictVisibleLayout.Remove(strLayoutName);
                            }
                            if (IsLoadedRun)
                            {
                                if (this.Parent != null)
                                {
                                    if (strLayoutName == m_sMyLayoutName)
                                    {
                                        SystemLogger(LogStatus.INFO, this, new string[] { "DockTrader_Invisible " + m_sMyLayoutName });
                                    }
                                }
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutBegin":
                        // IsPopup follows popup begin/end messages for this chart's own layout
                        // only.
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(strLayoutName))
                            {
                                if (strLayoutName == m_sMyLayoutName)
                                {
                                    IsPopup = true;
                                }
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(strLayoutName))
                            {
                                if (strLayoutName == m_sMyLayoutName)
                                {
                                    IsPopup = false;
                                }
                            }
                        }
                        break;
                    case "DockTrader_LayoutChanging":
                        IsDockLayoutChanging = true;
                        break;
                    case "DockTrader_LastSymbol":
                        SystemLogger(LogStatus.DEBUG, this, new string[] { "[DockTrader_LastSymbol]: Method call" });
                        // One-shot: it unregisters before processing, so a repeated reply is
                        // ignored.
                        FUNC.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        TCoreAPI.DataObject obj = MsgData as TCoreAPI.DataObject;
                        if (obj != null)
                        {
                            if (!string.IsNullOrWhiteSpace(obj.Symbol) && !obj.Symbol.Contains("\n") && !obj.Symbol.Contains(" "))
                            {
                                SystemLogger(LogStatus.INFO, this, new string[] { "[DockTrader_LastSymbol] Symbol : " + obj.Symbol });
                                m_listChangeSymbol.Add(obj.Symbol);
                                m_timerChangeSymbol.Start();
                            }
                        }
                        break;
                    case "DockTrader_SelectedAccount":
                        // One-shot as well; later account changes arrive through
                        // DockTrader_ChangeAccount.
                        FUNC.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        strDockAccount = MsgData as string;
                        break;
                    case "DockTrader_ChangeAccount":
                        // A non-string payload sets the account to null, which concatenates as an
                        // empty user= value.
                        strDockAccount = MsgData as string;
                        break;
                    case "DockTrader_ExportLayouts":
                        // Sends a saveToCloud command carrying the current TC_Guid as id, so the
                        // stored layout is keyed by this chart's page id.
                        if (MsgData != null && MsgData is string)
                        {
                            DateTimeOffset dto = DateTime.Now;
                            long unixTimestamp = dto.ToUnixTimeSeconds();
                            string rk = unixTimestamp.ToString() + "000";
                            string hash = "{\"to\":\"TVC\",\"act\":\"saveToCloud\",\"id\":\"" + TC_Guid + "\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                            string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + hash;
                            FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][WebView.Source]" + strAddress });
                            webView.Source = new System.Uri(strAddress);
                        }

                        break;
                    case "DockTrader_ImportLayouts":
                        break;
                    // One-shot reply to DockTrader_GetLayoutLoadType. On "Import" with a restored
                    // id, the old id is kept for a later getFromCloud and this chart switches to a
                    // fresh id.
                    case "DockTrader_LayoutLoadType":
                        if (MsgData != null && MsgData is string)
                        {
                            FUNC.UnRegisterMessage(this, "DockTrader_LayoutLoadType");
                            if (MsgData.Equals("Import") && m_bHasUsersetting)
                            {
                                m_bHasUsersetting = false;
                                m_OldTCGuid = TC_Guid;
                                FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][DockTrader_LayoutLoadType] oldID : " + m_OldTCGuid + " ; newID : " + TC_Guid });
                                TC_Guid = Guid.NewGuid().ToString() + "_" + TC_HashCode;
                            }
                        }
                        break;
                }
                // Per-instance groups: a TVChart or TVChartCompare SecurityType must end with this
                // chart's hash exactly, otherwise the message is dropped.
                if (Group.ToString() == "I4_ChangeSymbolTVChart" + TC_HashCode)
                {
                    TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
                    if (dataObj != null)
                    {
                        if (!string.IsNullOrWhiteSpace(dataObj.Symbol) && !dataObj.Symbol.Contains("\n") && !dataObj.Symbol.Contains(" "))
                        {
                            SystemLogger(LogStatus.INFO, this, new string[] { "ChangeSymbol-Param :" + dataObj.Symbol });
                            if (dataObj.SecurityType.StartsWith("TVChartCompare"))
                            {
                                // Example: for hash 12345678 only "TVChartCompare12345678" passes.
                                if (dataObj.SecurityType != "TVChartCompare" + TC_HashCode)
                                {
                                    return;
                                }
                                m_listTVChartSymbolCompare.Add(dataObj.Symbol);
                            }
                            else if (dataObj.SecurityType.StartsWith("TVChart"))
                            {
                                if (dataObj.SecurityType != "TVChart" + TC_HashCode)
                                {
                                    return;
                                }
                                m_listTVChartSymbol.Add(dataObj.Symbol);
                            }
                            else
                            {
                                m_listChangeSymbol.Add(dataObj.Symbol);
                            }
                            m_timerChangeSymbol.Start();
                        }
                    }
                }
                else if(Group.ToString() == "I4_ChangeSymbolTVChartCompare" + TC_HashCode)
                {
                    TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
                    if (dataObj != null)
                    {
                        if (!string.IsNullOrWhiteSpace(dataObj.Symbol) && !dataObj.Symbol.Contains("\n") && !dataObj.Symbol.Contains(" "))
                        {
                            SystemLogger(LogStatus.INFO, this, new string[] { "ChangeSymbol-Param :" + dataObj.Symbol });
                            if (dataObj.SecurityType.StartsWith("TVChartCompare"))
                            {
                                if (dataObj.SecurityType != "TVChartCompare" + TC_HashCode)
                                {
                                    return;
                                }
                                m_listTVChartSymbolCompare.Add(dataObj.Symbol);
                            }
                            else if (dataObj.SecurityType.StartsWith("TVChart"))
                            {
                                if (dataObj.SecurityType != "TVChart" + TC_HashCode)
                                {
                                    return;
                                }
                                m_listTVChartSymbol.Add(dataObj.Symbol);
                            }
                            else
                            {
                                m_listChangeSymbol.Add(dataObj.Symbol);
                            }
                            m_timerChangeSymbol.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void webView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            try
            {
                // tb1 mirrors the current address, whether this control or the page set it.
                tb1.Text = webView.Source.ToString();
                SystemLogger(LogStatus.INFO, this, new string[] { "SourceChange :" + tb1.Text });
                // Only addresses with a fragment are inspected.
                if (!string.IsNullOrWhiteSpace(webView.Source.ToString()) && webView.Source.ToString().IndexOf('#') >= 0)
                {
                    // The whole address is unescaped and everything after the first '#' is parsed.
                    // A result that is not a dictionary is ignored.
                    string decodedUrl = System.Uri.UnescapeDataString(webView.Source.ToString());
                    string strHash = decodedUrl.Substring(decodedUrl.IndexOf('#') + 1);
                    Dictionary<string, object> hashParse = new JsonParser().Parse(strHash) as Dictionary<string, object>;
                    if (hashParse != null)
                    {
                        if (hashParse.ContainsKey("to"))
                        {
                            // A command needs both "to" and "act". Period handling below needs
                            // only "to".
                            if (hashParse.ContainsKey("act"))
                            {
                                object JO_Act = hashParse["act"];
                                object JO_To = hashParse["to"];

                                if (JO_To is string ToValue && JO_Act is string ActValue)
                                {
                                    // Page search and compare requests open the host's symbol
                                    // finder. They are tagged "TVChart"+hash or
                                    // "TVChartCompare"+hash plus "," and the layout name, the same
                                    // tags OnFrameworkMessageEx checks in SecurityType.
                                    if (ToValue == "AP" && ActValue == "search")
                                    {
                                        FUNC.SendMessage(this, MessageType.Local_Host, "TVChart" + TC_HashCode + "," + m_sMyLayoutName, "DockTrader_OpenFindSymbol");
                                    }
                                    else if (ToValue == "AP" && ActValue == "compare")
                                    {
                                        FUNC.SendMessage(this, MessageType.Local_Host, "TVChartCompare" + TC_HashCode + "," + m_sMyLayoutName, "DockTrader_OpenFindSymbol");
                                    }
                                    else if (JO_To as string == "AP")
                                    {
                                        if (JO_Act as string == "lock" || JO_Act as string == "unlock")
                                        {
                                            if (JO_Act as string == "lock")
                                            {
                                                m_bIsLock = true;
                                            }
                                            else if (JO_Act as string == "unlock")
                                            {
                                                m_bIsLock = false;
                                                // Unlocking restarts the timer so any requests held
                                                // while locked are applied.
                                                m_timerChangeSymbol.Start();
                                            }
                                            // Reverse mapping: "I.F.A.B.C" (five parts) becomes
                                            // "TC.F.A.B.C", "I.O." becomes "TC.O.", and
                                            // "I.F.A.B.C.D.E" becomes "TC.F2.A.B.C^D.E", with the
                                            // caret restored between the fifth and sixth parts.
                                            string strSymbol = hashParse["s"] as string;
                                            if (strSymbol.StartsWith("I.F.") && strSymbol.Split('.').Length == 5)
                                            {
                                                strSymbol = strSymbol.Replace("I.F.", "TC.F.");
                                            }
                                            else if (strSymbol.StartsWith("I.O."))
                                            {
                                                strSymbol = strSymbol.Replace("I.O.", "TC.O.");
                                            }
                                            else if (strSymbol.StartsWith("I.F."))
                                            {
                                                strSymbol = strSymbol.Replace("I.F.", "TC.F2.");
                                                string[] symbol = strSymbol.Split('.');
                                                strSymbol = symbol[0] + "." + symbol[1] + "." + symbol[2] + "." + symbol[3] + "." + symbol[4] + "^" + symbol[5] + "." + symbol[6];
                                            }
                                            if (!string.IsNullOrEmpty(strSymbol))
                                            {
                                                // Updates the dock title from the page's symbol,
                                                // using the display name or the raw symbol.
                                                Grid parentGrid = this.Parent as Grid;

                                                if (parentGrid != null)
                                                {
                                                    if (parentGrid.Tag != null)
                                                    {
                                                        string strSymbolName = QuoteAPI.GetSymbolName(strSymbol);
                                                        if (string.IsNullOrEmpty(strSymbolName))
                                                            ((dynamic)parentGrid.Tag).Title = strSymbol;
                                                        else
                                                            ((dynamic)parentGrid.Tag).Title = strSymbolName;
                                                    }

                                                }
                                                SystemLogger(LogStatus.DEBUG, this, new string[] { "[webView_SourceChanged]Symbol : " + strSymbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(strSymbol) });
                                            }
                                            // Pending import restore: the page is asked for the
                                            // layout stored under the old id while TC_Guid stays
                                            // the new one, and the old id is cleared so this runs
                                            // once.
                                            if (!string.IsNullOrEmpty(m_OldTCGuid))
                                            {
                                                DateTimeOffset dto = DateTime.Now;
                                                long unixTimestamp = dto.ToUnixTimeSeconds();
                                                string rk = unixTimestamp.ToString() + "000";
                                                string hash = "{\"to\":\"TVC\",\"act\":\"getFromCloud\",\"id\":\"" + m_OldTCGuid + "\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                                                string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + hash;
                                                FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][WebView.Source]" + strAddress });
                                                webView.Source = new System.Uri(strAddress);
                                                m_OldTCGuid = null;
                                            }
                                        }
                                        else if (JO_Act as string == "unlock")
                                        {
                                            m_bIsLock = false;
                                        }
                                    }
                                }
                            }
                            // Any fragment with "to" and "r" counts, including the addresses this
                            // control navigates to itself, so each search navigation also writes
                            // the settings.
                            if (hashParse.ContainsKey("r"))
                            {
                                SystemLogger(LogStatus.DEBUG, this, new string[] { "[DockTrader_WriteUserSetting]Symbol : " + TC_Guid + "," + TC_DT + "," + m_symbol + "," + hashParse["r"]?.ToString() });
                                // The payload "guid,dt,symbol,period" matches what
                                // DataContextChange parses (index 0 id, 2 symbol, 3 period). It is
                                // sent before validation, so "r":"2" is written as "2" while
                                // TC_Minute becomes "1D".
                                FUNC.SendMessage(this, MessageType.Local_Host, TC_Guid + "," + TC_DT + "," + m_symbol + "," + hashParse["r"]?.ToString(), "DockTrader_WriteUserSetting");
                                TC_Minute = hashParse["r"].ToString();
                                FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][Hash][TC_Minute]" + TC_Minute });
                                if (!m_listPeriod.Contains(TC_Minute))
                                {
                                    TC_Minute = "1D";
                                }
                                // Stored as the global default period, which DataContextChange
                                // reads for charts without a saved one.
                                I4Framework.Func.SetAppCommonProperty("DockWebCef_TimeType", TC_Minute);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 初始的連線網址範例
        /// </summary>
        private void setIniUrl()
        {
            try
            {
                // Builds a start address like ChangeSymbol's, but the fragment is addressed
                // "to":"AP" and carries no act.
                string hash = "";
                string newSymbol = "";
                DateTimeOffset dto = DateTime.Now;
                long unixTimestamp = dto.ToUnixTimeSeconds();
                string rk = unixTimestamp.ToString() + "000";
               
                if (m_symbol.StartsWith("TC.F."))
                {
                    newSymbol = m_symbol.Replace("TC.F.", "I.F.");
                }
                else if (m_symbol.StartsWith("TC.O."))
                {
                    newSymbol = m_symbol.Replace("TC.O.", "I.O.");
                }
                else if (m_symbol.StartsWith("TC.F2."))
                {
                    newSymbol = m_symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                }
                // An empty period is sent as "1D".
                if(string.IsNullOrWhiteSpace(TC_Minute))
                {
                    hash = "{\"to\":\"AP\",\"s\":\"" + newSymbol + "\",\"r\":\"" + "1D" + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                }
                else
                {
                    hash = "{\"to\":\"AP\",\"s\":\"" + newSymbol + "\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                }
                string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + hash;
                webView.Source = new System.Uri(strAddress);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// 下載webview2 Runtime點下去網址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uses the configured download address, or a built-in fallback when none is set.
            string url = I4Framework.Func.GetAppGlobalPermanentData("WebViewUrl", "", false);
            if(string.IsNullOrEmpty(url))
            {
                url = "https://downloads.example/ext/resc/dl/MicrosoftEdgeWebView2RuntimeInstallerX64.exe";
            }
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(new ProcessStartInfo(url));
            }
        }

        public void DataContextChange(object state)
        {
            try
            {
                // The 500 ms pause lets quick successive enqueues accumulate, so only the newest
                // one is processed.
                System.Threading.Thread.Sleep(500);
                string strTest = null;
                // Drains the queue keeping the last item, e.g. ["", "g,d,SYM,5"] leaves strTest
                // "g,d,SYM,5".
                while (true)
                {
                    string result;
                    if (!DataContextChangeQueue.TryDequeue(out result))
                    {
                        break;
                    }
                    else
                    {
                        strTest = result;
                    }
                }
                if (strTest != null)
                {
                    // DockTrader_LastSymbol is registered before the request is sent, so the reply
                    // finds a listener.
                    if (strTest.Equals(""))
                    {
                        FUNC.RegisterMessage(this, "DockTrader_LastSymbol");
                        FUNC.SendMessage(this, MessageType.Local_Host, null, "DockTrader_RequestLastSymbol");
                    }
                    else
                    {
                        string[] listSplit = strTest.Split(',');
                        // At least three comma fields are needed. Field 0 restores the page id and
                        // asks for the layout load type, field 3 sets the period and field 2
                        // queues the symbol.
                        if (listSplit.Length > 2)
                        {
                            if (!string.IsNullOrWhiteSpace(listSplit[0]))
                            {
                                m_bHasUsersetting = true;
                                TC_Guid = listSplit[0];
                                FUNC.RegisterMessage(this, "DockTrader_LayoutLoadType");
                                FUNC.SendMessage(this, MessageType.Local_Host, null, "DockTrader_GetLayoutLoadType");
                            }
                            if (listSplit.Length > 3)
                            {
                                if (!string.IsNullOrWhiteSpace(listSplit[3]))
                                {
                                    TC_Minute = listSplit[3];

                                    FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][UserSetting][TC_Minute]" + TC_Minute });

                                    // Example: a saved "7" is not an accepted period and becomes
                                    // "1D".
                                    if (!m_listPeriod.Contains(TC_Minute))
                                    {
                                        TC_Minute = "1D";
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(listSplit[2]))
                            {
                                m_listChangeSymbol.Add(listSplit[2]);
                                m_timerChangeSymbol.Start();
                            }
                        }

                        // Also accepts the "address symbol" form used by Tag and queues the second
                        // token as a symbol.
                        listSplit = strTest.Split(' ');
                        if (listSplit.Length > 1)
                        {
                            if (!string.IsNullOrWhiteSpace(listSplit[1]))
                            {
                                m_listChangeSymbol.Add(listSplit[1]);
                                m_timerChangeSymbol.Start();
                            }
                        }
                    }
                }
                // Charts without a period fall back to the global DockWebCef_TimeType value,
                // defaulting to "1D" and validated like the others.
                if (string.IsNullOrWhiteSpace(TC_Minute))
                {
                    TC_Minute = FUNC.GetAppCommonProperty("DockWebCef_TimeType", "1D").ToString();
                    FUNC.SystemLogger(LogStatus.DEBUG, this, new string[] { "[" + GetHashCode().ToString() + "][TC_Minute]" + TC_Minute });
                    if (!m_listPeriod.Contains(TC_Minute))
                    {
                        TC_Minute = "1D";
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
