/*
 * Hosts a Chromium browser (CefSharp) in a dockable WPF panel and drives a web chart page by
 * rebuilding the browser address. The query string carries an instance id, a timestamp, a check
 * value, the theme, the account and the locale, and the fragment after '#' carries a JSON command.
 * Symbol requests come in as framework messages through OnFrameworkMessageEx, and saved user
 * settings come in as DataContext strings that DataContextChange drains. Both feed three pending
 * lists, which a 50 ms DispatcherTimer hands to ChangeSymbol; it picks one symbol and navigates.
 * The page answers by changing its own address, and cefBrowser_AddressChanged parses that fragment
 * to open a symbol finder, track a lock flag, retitle the panel and persist the chosen period. A
 * static quote API, created once on a background thread, supplies symbol names and the login token
 * topic.
 */
using CefSharp;
using CefSharp.Wpf;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using TCoreAPI;
using Timer = System.Timers.Timer;
using DataObject = TCoreAPI.DataObject;

namespace DockWebCef2
{
    public partial class TVChart : UserControl
    {
        /// <summary>
        /// Shared by every instance. The constructor creates it only while it is still null, and
        /// does so on a background thread, so it can be null while early handlers run. That is why
        /// each user checks it before calling it.
        /// </summary>
        public static GarviRex.LormeLinAPIEx QuoteAPI = null;

        /// <summary>
        /// Fires every 30 minutes (1800000 ms) once UserControl_Loaded has run its setup. CalDT
        /// uses it to reload the page after 23 hours. It is stopped and disposed in
        /// UserControl_Unloaded.
        /// </summary>
        private System.Timers.Timer m_timerCheckTime;
        /// <summary>
        /// This control's hash code as a string. It is appended to TC_Guid, to log prefixes and to
        /// per-instance message group names, so that replies reach only this panel.
        /// </summary>
        private string TC_HashCode { get; set; }
        /// <summary>
        /// Sent as "id" in every address. DataContextChange replaces it with the first field of a
        /// saved setting, and a layout "Import" replaces it with a fresh value.
        /// </summary>
        private string TC_Guid { get; set; }
        /// <summary>
        /// Unix seconds with "000" appended, so it reads like milliseconds. It is set in the
        /// constructor and refreshed by CalDT.
        /// </summary>
        private string TC_DT { get; set; }
        /// <summary>
        /// TC_DT modulo 9876 as a string, so always in 0..9875. It is recomputed whenever TC_DT is.
        /// </summary>
        private string TC_CK { get; set; }
        /// <summary>
        /// Chart resolution sent as the "r" field. Every assignment from settings, configuration or
        /// the page replaces a value not found in m_listPeriod with "1D".
        /// </summary>
        private string TC_Minute { get; set; }
        
        #region private varlibes
        /// <summary>
        /// Base address of the page: the control's Tag, or the global TVChartDomain when that is
        /// set. Anything after the first space is split off as an initial symbol.
        /// </summary>
        private string strTag = "";
        /// <summary>
        /// Current symbol in its source form (prefixes TC.F., TC.O. or TC.F2.). Compare requests
        /// never overwrite it.
        /// </summary>
        private string m_symbol = "";
        /// <summary>
        /// Pending plain symbol requests. ChangeSymbol uses only the last entry and then clears
        /// this list along with the two TVChart lists.
        /// </summary>
        private List<string> m_listChangeSymbol = new List<string>();
        /// <summary>
        /// Re-entrancy guard, held while ChangeSymbol builds and applies one navigation.
        /// </summary>
        private bool m_bChangeSymbol = false;
        /// <summary>
        /// Behaves as a one-shot timer, because ChangeSymbol stops it first. Requests added within
        /// the same 50 ms window therefore collapse into a single navigation.
        /// </summary>
        private DispatcherTimer m_timerChangeSymbol = null;
        /// <summary>
        /// Pending requests that came back from the symbol finder opened by the page's "search"
        /// action. ChangeSymbol serves this list first and navigates with act "search".
        /// </summary>
        private List<string> m_listTVChartSymbol = new List<string>();
        /// <summary>
        /// Pending compare requests, served second. They navigate with act "compare" and leave
        /// m_symbol unchanged.
        /// </summary>
        private List<string> m_listTVChartSymbolCompare = new List<string>();

        /// <summary>
        /// Makes the setup in UserControl_Loaded run only on the first Loaded event. Later Loaded
        /// events only reset the browser background.
        /// </summary>
        private bool IsLoadedRun = false;
        private bool DoneFirstTimeLoaded = false;
        /// <summary>
        /// Name of the dock layout page this panel belongs to, learned from
        /// DockTrader_SetLayoutName. It filters the visibility, popup and I4_ChangeSymbol messages.
        /// </summary>
        private string m_sMyLayoutName = "";
        /// <summary>
        /// Names of layout pages currently reported visible; each key maps to itself.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        private string theme = "";
        private List<string> listSub = new List<string>();
        private string strDockAccount = "";
        /// <summary>
        /// Toggled by the popup begin and end messages, but only those naming this panel's layout.
        /// </summary>
        private bool IsPopup = false;
        private bool IsDockLayoutChanging = false;
        private int m_nDockLayoutChanging = 0;
        /// <summary>
        /// True while the page reports "lock". ChangeSymbol does nothing while it is set.
        /// </summary>
        private bool m_bIsLock = false;
        /// <summary>
        /// Static, so one token serves all panels. QuoteAPI_OnSetTopic stores it, and GetToken
        /// publishes a new request only while it is empty.
        /// </summary>
        private static String token = "";
        private string DCoreServer = "";
        /// <summary>
        /// Hash code of the instance that last published the login request. A LOGIN.EXTEND reply
        /// with a different strParam is ignored.
        /// </summary>
        private string UniKey = "";
        /// <summary>
        /// Allowed resolutions. Any other value headed for TC_Minute becomes "1D".
        /// </summary>
        private List<string> m_listPeriod = new List<string> { "1", "3", "5", "15", "30", "60", "240", "1D", "1W", "1M" };
        #endregion

        /// <summary>
        /// Raw DataContext strings. DataContextChange keeps only the newest entry and discards the
        /// rest. An empty string means "no saved setting, ask for the last symbol".
        /// </summary>
        private ConcurrentQueue<string> DataContextChangeQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Created on the first enqueue and resumed on later ones, from both UserControl_Loaded and
        /// UserControl_DataContextChanged.
        /// </summary>
        private DataContext_Change dataContext_Update = null;

        /// <summary>
        /// Time of the last timestamp refresh, which CalDT measures against.
        /// </summary>
        private DateTime m_dtOpenTime = new DateTime();
        /// <summary>
        /// Set by the first DataContext change, so that UserControl_Loaded does not also queue the
        /// empty "no setting" entry.
        /// </summary>
        private bool m_bIsDataContextChange = false;
        /// <summary>
        /// Locale sent in the address. It defaults to "zh_TW" and is overridden only by the three
        /// AppCulture values the constructor maps.
        /// </summary>
        private string m_strLocale = "zh_TW";
        private string m_strTcSystemName = null;
        /// <summary>
        /// Holds the id in use before an import gave this panel a new TC_Guid.
        /// cefBrowser_AddressChanged uses it once to request that layout with "getFromCloud", then
        /// clears it.
        /// </summary>
        private string m_OldTCGuid = null; // 為了處理 複製面板 造成的不同步問題
        /// <summary>
        /// True once a saved setting supplied TC_Guid. This makes the id regeneration on an
        /// "Import" load happen at most once per setting.
        /// </summary>
        private bool m_bHasUsersetting = false;

        /// <summary>
        /// Builds the browser, derives the identity and timestamp values, reads the theme, locale
        /// and system-name settings, and starts the shared quote API when none exists yet.
        /// </summary>
        public TVChart()
        {
            InitializeComponent();

            // Cef can be initialized only once per process. Later panels skip the call and run
            // under the settings of the first panel.
            var settings = new CefSharp.Wpf.CefSettings()
            {
                LogSeverity = LogSeverity.Error,
                CachePath = I4Framework.Prop.AppRootPath + "Cache",
            };
            if (!Cef.IsInitialized)
                Cef.Initialize(settings);

            cefBrowser = new ChromiumWebBrowser();
            // Each browser gets its own request context, pointing at the shared cache folder and
            // keeping session cookies.
            cefBrowser.RequestContext = new RequestContext(new RequestContextSettings()
            {
                CachePath = I4Framework.Prop.AppRootPath + "Cache",
                PersistSessionCookies = true
            });
            Grid.SetRow(cefBrowser, 1);
            ChartGrid.Children.Add(cefBrowser);
            cefBrowser.Visibility = Visibility.Visible;

            cefBrowser.KeyboardHandler = new CEFKeyBoardHandler();
            cefBrowser.AddressChanged += cefBrowser_AddressChanged;

            // browserMode also gates cefBrowser_AddressChanged. Any value other than "1" makes
            // that handler return at once.
            if (browserMode == "0")
            {
                cefBrowser.Visibility = Visibility.Collapsed;
            }
            else if(browserMode=="1")
            {
                cefBrowser.Visibility = Visibility.Visible;
                cefBrowser.KeyboardHandler = new CEFKeyBoardHandler();
            }

            // Saved settings arrive through the parent Grid's DataContext, which the handler reads
            // instead of the event arguments.
            DataContextChanged += UserControl_DataContextChanged;

            TC_HashCode = this.GetHashCode().ToString();
            // The id is a fresh GUID, then "_", then the hash code. TC_HashCode must be set first.
            TC_Guid = Guid.NewGuid().ToString() + "_" + TC_HashCode;
            var result = "";
            // A missing value only shows border_error. Nothing else here depends on it, and the
            // result is only logged.
            object resultValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "location", null);
            if (resultValue != null)
            {
                result = resultValue.ToString();
            }
            else
            {
                border_error.Visibility = Visibility.Visible;
            }

            SystemLogger(LogStatus.INFO, this, "WebView location=" + result);

            
            m_dtOpenTime = DateTime.Now;
            // Seconds plus "000" always parse as a decimal, so TC_CK is always set. For a TC_DT of
            // "10000000" the check value is "5488" (10000000 - 9876*1012).
            var dt1 = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            TC_DT = dt1.ToString() + "000";

            if (decimal.TryParse(TC_DT, out decimal result1))
            {
                TC_CK = (result1 % 9876).ToString();
            }


            // Created but not started. Each pending request calls Start, and the first Tick runs
            // ChangeSymbol.
            m_timerChangeSymbol = new DispatcherTimer();
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(50);
            m_timerChangeSymbol.Tick += ChangeSymbol;
            theme = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
            if (string.IsNullOrWhiteSpace(theme))
            {
                theme = "Dark";
            }

            // tb1 shows the current address only when DockWebCef_TVChart_ShowURL is "1".
            var showUrl = Func.GetAppCommonProperty("DockWebCef_TVChart_ShowURL", "0");
            if (showUrl != null && showUrl.ToString() == "1")
            {
                tb1.Visibility = Visibility.Visible;
            }
            else
            {
                tb1.Visibility = Visibility.Collapsed;
            }

            var sLocale= Func.GetAppGlobalPermanentData("AppCulture", "", false);
            var tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);

            // Only zh-CHS, zh-CHT and en-US are mapped; any other culture keeps "zh_TW".
            if (!string.IsNullOrEmpty(sLocale))
            {
                if (sLocale.Equals("zh-CHS"))
                {
                    m_strLocale = "zh";
                }
                else if (sLocale.Equals("zh-CHT"))
                {
                    m_strLocale = "zh_TW";
                }
                else if (sLocale.Equals("en-US"))
                {
                    m_strLocale = "en";
                }
            }
            if (!string.IsNullOrEmpty(tcSystemName))
            {
                m_strTcSystemName = tcSystemName;
            }


            // The handlers are bound to this instance, so events from the shared API reach the
            // panel that created it. They are attached before the object is stored in QuoteAPI,
            // and Quote.Connect runs after it is stored.
            if (QuoteAPI == null)
            {
                new Thread(() =>
                {
                    try
                    {
                        var api = new GarviRex.LormeLinAPIEx();
                        api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                        api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                        api.OnSetTopic += QuoteAPI_OnSetTopic;
                        QuoteAPI = api;
                        Quote.Connect(QuoteAPI);
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Retitles the panel with the symbol's display name when the classifications change. A new
        /// thread makes a synchronous call to the UI dispatcher, so the API's callback thread does
        /// not wait for the UI.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                new Thread(() =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Grid grid = this.Parent as Grid;
                        if (grid != null && grid.Tag != null && QuoteAPI != null)
                        {
                            // The Title is set through dynamic, so the Grid's Tag must expose a
                            // writable Title at run time. An empty name falls back to the raw
                            // symbol.
                            if (!string.IsNullOrEmpty(m_symbol))
                            {
                                string symbol = QuoteAPI.GetSymbolName(m_symbol);
                                if (string.IsNullOrEmpty(symbol))
                                {
                                    ((dynamic)grid.Tag).Title = this.m_symbol ?? "";
                                }
                                else
                                {
                                    ((dynamic)grid.Tag).Title = symbol ?? "";
                                }
                            }
                            SystemLogger(LogStatus.DEBUG, this, "[OnSymbolClassificantions]Symbol : " + m_symbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(m_symbol));
                        }
                    }));
                }).Start();
            }
            catch (Exception e)
            {
                SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                }
            }
        }

        /// <summary>
        /// Handles LOGIN.EXTEND replies. Only a reply whose strParam equals this instance's UniKey
        /// stores the token, and a null payload leaves the previous token in place.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == "LOGIN.EXTEND")
                {
                    if (strParam == UniKey)
                    {
                        Logger.Debug(this, "[OnSetTopic] strTopic="+strTopic+" lParam="+lParam+ " strParam="+strParam);
                        if (pvParam != null)
                        {
                            token = pvParam.ToString();
                            Logger.Debug(this, "[OnSetTopic] token received");
                        }
                        else{
                            Logger.Debug(this, "[OnSetTopic] token is empty");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes to LOGIN.EXTEND and publishes a request keyed by this instance's hash code.
        /// The reply arrives later through QuoteAPI_OnSetTopic. QuoteAPI must already exist.
        /// </summary>
        private void GetToken()
        {
            if (string.IsNullOrEmpty(token))
            {
                QuoteAPI.TopicSub("LOGIN.EXTEND");
                UniKey = this.GetHashCode().ToString();
                object pvParam = null;
                QuoteAPI.TopicPublish("LOGIN.EXTEND", 1, UniKey, ref pvParam);
                Logger.Debug(this, "[GetToken] TopicPublish LOGIN.EXTEND 1 "+UniKey);
            }
        }

        /// <summary>
        /// Prefixes each line with the instance hash, and joins the arguments with no separator.
        /// </summary>
        private void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            Func.SystemLogger(status, owner, "[" + TC_HashCode + "] " + string.Concat(args));
        }

        /// <summary>
        /// The first Loaded event starts the refresh timer, queues the initial setting request,
        /// resolves the base address and registers the message groups. Every Loaded event resets
        /// the browser background.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsLoadedRun)
                {
                    IsLoadedRun = true;
                    m_timerCheckTime = new Timer();
                    m_timerCheckTime.Interval = 1800000;
                    m_timerCheckTime.Elapsed += CalDT;
                    m_timerCheckTime.Start();
                    // No symbol is pending and no DataContext has arrived, so an empty entry is
                    // queued and DataContextChange asks the dock for the last symbol instead.
                    if (m_listChangeSymbol.Count == 0 && m_bIsDataContextChange == false)
                    {
                        SystemLogger(LogStatus.DEBUG, this, "[loaded]Enqueue :");
                        DataContextChangeQueue.Enqueue("");
                        if (dataContext_Update == null)
                        {
                            dataContext_Update = new DataContext_Change(this);
                            dataContext_Update.Start();
                        }
                        else dataContext_Update.Resume();
                    }
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        // The reply arrives as DockTrader_SetLayoutName, with this instance's hash
                        // code attached.
                        Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_GetLayoutName");
                    }

                    // A null Tag throws here. The catch logs it, and because IsLoadedRun is
                    // already true, the registrations below are never made.
                    strTag = this.Tag.ToString();
                    var TVChartDomain = Func.GetAppGlobalPermanentData("TVChartDomain", "", false);
                    Func.SystemLogger(LogStatus.INFO, this, "TVChartDomain=" + TVChartDomain);
                    if (!string.IsNullOrEmpty(TVChartDomain))
                    {
                        strTag = TVChartDomain;
                    }
                    // For example, "page.html TC.F.ABC" gives strTag "page.html" and queues
                    // "TC.F.ABC". Tokens after the second are dropped.
                    string[] spilt = strTag.Split(' ');
                    if (spilt.Length > 1)
                    {
                        m_listChangeSymbol.Add(spilt[1]);
                        m_timerChangeSymbol.Start();
                        strTag = spilt[0];
                    }

                    Func.RegisterMessage(this, "DockTrader_Visible");
                    Func.RegisterMessage(this, "DockTrader_Invisible");
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.RegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.RegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                    Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                    Func.RegisterMessage(this, "DockTrader_ExportLayouts");
                    Func.RegisterMessage(this, "DockTrader_ImportLayouts");
                    Func.RegisterMessage(this, "I4_ChangeSymbol");
                    // These two group names include the hash code, so only this instance receives
                    // what the symbol finder sends back for it.
                    Func.RegisterMessage(this, "I4_ChangeSymbolTVChartCompare" + TC_HashCode);
                    Func.RegisterMessage(this, "I4_ChangeSymbolTVChart" + TC_HashCode);
                    // The reply is handled once as DockTrader_SelectedAccount, and that group is
                    // then unregistered.
                    Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_RequestSelectedAccount");
                }
                cefBrowser.Background = Brushes.Transparent;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread of System.Timers. Only the navigation is marshalled to the
        /// dispatcher. The timer fires every 30 minutes, so the reload comes between 23 and 23.5
        /// hours after the last refresh.
        /// </summary>
        private void CalDT(object sender, ElapsedEventArgs e)
        {
            try
            {
                var double23 = DateTime.Now.Subtract(m_dtOpenTime).TotalHours;
                if (double23 >= 23)
                {
                    // The open time is reset first, so the next reload is a further 23 hours away.
                    m_dtOpenTime = DateTime.Now;
                    var dt1 = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
                    TC_DT = dt1.ToString() + "000";
                    string rk = dt1.ToString() + "000";

                    if (decimal.TryParse(TC_DT, out decimal result1))
                    {
                        TC_CK = (result1 % 9876).ToString();
                    }
                    // symbol stays null when m_symbol has none of the three prefixes, and the "s"
                    // field is then written empty.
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
                        // For example, "TC.F2.A.B.C^D.E" becomes "I.F.A.B.C.D.E". The check for
                        // "TC.F." does not match "TC.F2." because the fifth character differs.
                        symbol = m_symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                    }

                    // A "search" request carrying the current period. rk is the same
                    // seconds-plus-"000" value as the new TC_DT.
                    string param = "{\"to\":\"TVC\",\"s\":\"" + symbol + "\",\"act\":\"search\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                    string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + param;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        cefBrowser.Address = strAddress;
                    });
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets m_bIsDataContextChange even when the parent's DataContext is not a string. Only
        /// string values are queued.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                m_bIsDataContextChange = true;
                if (Parent != null && Parent is Grid && (this.Parent as Grid).DataContext != null)
                {
                    string str = (this.Parent as Grid).DataContext as string;
                    if (str != null)
                    {
                        SystemLogger(LogStatus.DEBUG, this, "[strUserSetting]Enqueue :" + str);
                        DataContextChangeQueue.Enqueue(str);
                        // 最初的啟動
                        if (dataContext_Update == null)
                        {
                            dataContext_Update = new DataContext_Change(this);
                            dataContext_Update.Start();
                        }
                        // 後續啟動 其他Symbol打開 會走到不一樣的Thread. 不需要每次都創建
                        else dataContext_Update.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                this.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Teardown is deferred to ContextIdle and runs only if Parent is still null then. A
        /// control that gets a new parent before that point keeps its browser and its
        /// registrations.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (this.Parent == null)
                        {
                            // If the Loaded setup never ran, the timer is null here. The inner
                            // catch then logs the error, and the unregistering is skipped.
                            m_timerCheckTime.Stop();
                            m_timerCheckTime.Dispose();
                            Func.UnRegisterMessage(this, "DockTrader_Visible");
                            Func.UnRegisterMessage(this, "DockTrader_Invisible");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                            Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                            Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                            Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                            Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                            Func.UnRegisterMessage(this, "DockTrader_ExportLayouts");
                            Func.UnRegisterMessage(this, "DockTrader_ImportLayouts");
                            Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                            Func.UnRegisterMessage(this, "I4_ChangeSymbolTVChartCompare" + TC_HashCode);
                            Func.UnRegisterMessage(this, "I4_ChangeSymbolTVChart" + TC_HashCode);
                            SystemLogger(LogStatus.DEBUG, this, "Dispose");
                            cefBrowser.Dispose();
                        }
                    }
                    catch (Exception ex3)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex3.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Tick handler. It serves the TVChart list first, then the compare list, then the plain
        /// list, always using the last entry, and then clears all three. With plain ["A","B"] and
        /// TVChart ["C"], it searches for C and drops A and B.
        /// </summary>
        private void ChangeSymbol(object sender, EventArgs e)
        {
            try
            {
                // Stopped first, so the timer yields exactly one pass per Start.
                m_timerChangeSymbol.Stop();
                // While the page reports "lock", requests stay queued without navigating. The
                // unlock that follows restarts the timer, so they are applied then.
                if ((m_listChangeSymbol.Count > 0 || m_listTVChartSymbol.Count > 0 || m_listTVChartSymbolCompare.Count > 0) && !m_bChangeSymbol && m_bIsLock==false)
                {
                    m_bChangeSymbol = true;
                    bool bIsCompare = false;
                    bool bIsTVChartCompare = false;
                    string symbol = "";
                    if (m_listTVChartSymbol.Count > 0)
                    {
                        bIsCompare = true;
                        // From the page's own "search" action. This chooses the act "search"
                        // branch below.
                        symbol = m_listTVChartSymbol.Last();
                    }
                    else if (m_listTVChartSymbolCompare.Count > 0)
                    {
                        bIsTVChartCompare = true;
                        symbol = m_listTVChartSymbolCompare.Last();
                    }
                    else
                    {
                        symbol = m_listChangeSymbol.Last();
                    }
                    m_listTVChartSymbol.Clear();
                    m_listTVChartSymbolCompare.Clear();
                    m_listChangeSymbol.Clear();

                    if (symbol != m_symbol || symbol == m_symbol)
                    {
                        bool bSymbolIsNullOrEmpty = false;
                        if (string.IsNullOrWhiteSpace(symbol))
                        {
                            bSymbolIsNullOrEmpty = true;
                        }
                        // A compare symbol is drawn alongside the main one, so m_symbol keeps the
                        // main symbol.
                        if(!bIsTVChartCompare)
                            m_symbol = symbol;
                        Func.SendMessage(this, MessageType.FUNCTION_REQUEST, symbol, "DockTrader_WidgetStatistics");

                        string param = "";
                        string symbolValue = "";
                        var dt1 = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
                        string rk = dt1.ToString() + "000";
                        // symbolValue stays "" for a symbol with none of the three prefixes, so
                        // the page receives an empty "s".
                        if (symbol.StartsWith("TC.F."))
                        {
                            symbolValue = symbol.Replace("TC.F.", "I.F.");
                        }
                        else if (symbol.StartsWith("TC.O."))
                        {
                            symbolValue = symbol.Replace("TC.O.", "I.O.");
                        }
                        else if (symbol.StartsWith("TC.F2."))
                        {
                            symbolValue = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                        }
                        // The search branch sends act "search" with the period (default "1D"). The
                        // compare branch sends act "compare" with no period. The plain branch
                        // sends no act, only the period.
                        if (bIsCompare)
                        {
                            if (string.IsNullOrWhiteSpace(TC_Minute))
                            {
                                param = "{\"to\":\"TVC\",\"s\":\"" + symbolValue + "\",\"act\":\"search\",\"r\":\"1D\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                            }
                            else
                            {
                                param = "{\"to\":\"TVC\",\"s\":\"" + symbolValue + "\",\"act\":\"search\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                            }
                        }
                        else if (bIsTVChartCompare)
                        {
                            param = "{\"to\":\"TVC\",\"s\":\"" + symbolValue + "\",\"act\":\"compare\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(TC_Minute))
                            {
                                param = "{\"to\":\"TVC\",\"s\":\"" + symbolValue + "\",\"r\":\"1D\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                            }
                            else
                            {
                                param = "{\"to\":\"TVC\",\"s\":\"" + symbolValue + "\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                            }
                        }

                        // Query string and fragment match those in CalDT and setIniUrl. Only the
                        // JSON after '#' differs.
                        string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + param;
                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][WebView.Source]" + strAddress);

                        Grid grid = this.Parent as Grid;
                        // The title is left alone for compare requests, because m_symbol did not
                        // change.
                        if (grid != null && grid.Tag != null && QuoteAPI !=null && !bIsTVChartCompare)
                        {
                            if (!string.IsNullOrEmpty(m_symbol))
                            {
                                string sName = QuoteAPI.GetSymbolName(m_symbol);
                                if (string.IsNullOrEmpty(sName))
                                {
                                    ((dynamic)grid.Tag).Title = this.m_symbol ?? "";
                                }
                                else
                                {
                                    ((dynamic)grid.Tag).Title = sName ?? "";
                                }
                            }
                            SystemLogger(LogStatus.DEBUG, this, "[ChangeSymbol]Symbol : " + m_symbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(m_symbol));
                        }

                        cefBrowser.Address = strAddress;
                    }
                    m_bChangeSymbol = false;
                    // The lists were cleared above, so the timer restarts only if a plain request
                    // arrived during this pass. The two TVChart lists are not checked here.
                    if (m_listChangeSymbol.Count > 0)
                    {
                        m_timerChangeSymbol.Start();
                    }
                }

            }
            catch (Exception ex)
            {
                // The guard is reset, so a failed pass does not block later ones.
                m_bChangeSymbol = false;
                Func.SystemLogger(LogStatus.ERROR, this, string.Format("[{0}]", this.GetHashCode()) + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on the group name. The two per-instance groups are handled after the switch,
        /// because their names carry the hash code and cannot be case labels.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "DockTrader_SetLayoutName":
                        // Expects "layoutName,hashCode", for example "Page1,12345". Only the first
                        // reply carrying this instance's hash sets the name, and it then asks for
                        // the last symbol.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && (MsgData is string))
                        {
                            string[] msgArrayValue = (MsgData as string).Split(',');
                            if (msgArrayValue.Length > 1 && msgArrayValue[1] == this.GetHashCode().ToString())
                            {
                                m_sMyLayoutName = msgArrayValue[0];
                                SystemLogger(LogStatus.INFO, this, "DockTrader_SetLayoutName " + MsgData.ToString());

                                // The answer is handled only while DockTrader_LastSymbol is
                                // registered. DataContextChange registers it for an empty setting.
                                Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_RequestLastSymbol");
                            }
                        }
                        break;
                    case "DockTrader_Visible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_GetLayoutName");
                        }

                        // The first Visible for a name records it, and repeats leave it as is.
                        // Only this panel's own layout is logged.
                        if (MsgData != null && (MsgData is string))
                        {
                            string pageVisible = MsgData as string;
                            bool bIsVisible = true;
                            if (!string.IsNullOrWhiteSpace(pageVisible))
                            {
                                if (dictVisibleLayout.ContainsKey(pageVisible))
                                {
                                    bIsVisible = false;
                                }
                                else
                                {
                                    dictVisibleLayout[pageVisible] = pageVisible;
                                }
                            }
                            if (IsLoadedRun && this.Parent != null && pageVisible == m_sMyLayoutName)
                            {
                                SystemLogger(LogStatus.INFO, this, "DockTrader_Visible " + m_sMyLayoutName);
                            }
                        }
                        break;
                    case "DockTrader_Invisible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_GetLayoutName");
                        }
                        if (MsgData != null && (MsgData is string))
                        {
                            string pageInvisible = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(pageInvisible))
                            {
                                // Removing a name that is not recorded does nothing.
                                dictVisibleLayout.Remove(pageInvisible);
                            }
                            if (IsLoadedRun && this.Parent != null && pageInvisible == m_sMyLayoutName)
                            {
                                SystemLogger(LogStatus.INFO, this, "DockTrader_Invisible " + m_sMyLayoutName);
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData != null && (MsgData is string))
                        {
                            string popupLayoutBegin = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(popupLayoutBegin) && popupLayoutBegin == m_sMyLayoutName)
                            {
                                IsPopup = true;

                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData != null && (MsgData is string))
                        {
                            string popupLayoutEnd = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(popupLayoutEnd) && popupLayoutEnd == m_sMyLayoutName)
                            {
                                IsPopup = false;
                            }
                        }
                        break;
                    case "DockTrader_LastSymbol":
                        SystemLogger(LogStatus.DEBUG, this, "[DockTrader_LastSymbol]: Method call");
                        // One-shot: it unregisters on the first reply. Symbols containing a
                        // newline or a space are rejected.
                        Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        DataObject dataObjectLastSymbol = MsgData as DataObject;
                        if (dataObjectLastSymbol != null)
                        {
                            if (!string.IsNullOrWhiteSpace(dataObjectLastSymbol.Symbol) && !dataObjectLastSymbol.Symbol.Contains("\n") && !dataObjectLastSymbol.Symbol.Contains(" "))
                            {
                                SystemLogger(LogStatus.INFO, this, "[DockTrader_LastSymbol] Symbol : " + dataObjectLastSymbol.Symbol);

                                m_listChangeSymbol.Add(dataObjectLastSymbol.Symbol);
                                m_timerChangeSymbol.Start();
                            }
                        }

                        break;
                    case "I4_ChangeSymbol":
                        DataObject dataObjectParam = MsgData as DataObject;
                        if (dataObjectParam != null)
                        {
                            // An empty StrParam addresses every layout. "TVChartCompare" is tested
                            // before "TVChart" because it also starts with "TVChart". A null
                            // SecurityType throws, and the catch below handles it.
                            if ((dataObjectParam.StrParam == m_sMyLayoutName || dataObjectParam.StrParam == "") && !string.IsNullOrWhiteSpace(dataObjectParam.Symbol) && !dataObjectParam.Symbol.Contains("\n") && !dataObjectParam.Symbol.Contains(" "))
                            {
                                SystemLogger(LogStatus.INFO, this, "ChangeSymbol-Param :" + dataObjectParam.Symbol);
                                if (dataObjectParam.SecurityType.StartsWith("TVChartCompare"))
                                {
                                    m_listTVChartSymbolCompare.Add(dataObjectParam.Symbol);
                                }
                                else if (dataObjectParam.SecurityType.StartsWith("TVChart"))
                                {
                                    m_listTVChartSymbol.Add(dataObjectParam.Symbol);
                                }
                                else
                                {
                                    m_listChangeSymbol.Add(dataObjectParam.Symbol);
                                }

                                m_timerChangeSymbol.Start();
                            }
                        }
                        break;
                    case "DockTrader_SelectedAccount":
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        // The first reply sets the account, and later changes come through
                        // DockTrader_ChangeAccount. A non-string payload leaves the "user"
                        // parameter empty.
                        strDockAccount = MsgData as string;
                        break;
                    case "DockTrader_ChangeAccount":
                        strDockAccount = MsgData as string;
                        break;
                    // Asks the page to "saveToCloud" under the current TC_Guid. The string payload
                    // is checked but not read.
                    case "DockTrader_ExportLayouts":
                        if (MsgData!=null && (MsgData is string) )
                        {
                            DateTime dt3 = DateTime.Now;
                            var dt4 = new DateTimeOffset(dt3).ToUnixTimeSeconds();
                            string rk = dt4.ToString() + "000";
                            string paramExport = "{\"to\":\"TVC\",\"act\":\"saveToCloud\",\"id\":\"" + TC_Guid + "\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                            string strAddressExport = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + paramExport;
                            Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][WebView.Source]" + strAddressExport);
                            cefBrowser.Address = strAddressExport;
                        }
                        
                        break;
                    case "DockTrader_ImportLayouts":
                        break;
                    case "DockTrader_LayoutChanging":
                        IsDockLayoutChanging = true;
                        break;
                    case "DockTrader_LayoutLoadType":
                        if (MsgData!=null && MsgData is string)
                        {
                            Func.UnRegisterMessage(this, "DockTrader_LayoutLoadType");
                            // On an import, a panel whose id came from a saved setting keeps that
                            // id in m_OldTCGuid and takes a fresh one. The old layout is then
                            // fetched once, on the page's next lock or unlock report.
                            if (MsgData.Equals("Import"))
                            {
                                if (m_bHasUsersetting)
                                {
                                    m_bHasUsersetting = false;
                                    m_OldTCGuid = TC_Guid;
                                    SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][DockTrader_LayoutLoadType] oldID : "+ m_OldTCGuid + " ; newID : " + TC_Guid);
                                    TC_Guid = Guid.NewGuid().ToString() + "_" + TC_HashCode;
                                }
                            }
                        }
                        

                        break;
                }

                // Replies from the symbol finder for this instance. SecurityType must equal the
                // prefix plus this hash code exactly, for example "TVChart12345" for hash 12345;
                // otherwise the method returns. No layout-name filter applies here.
                if (Group.ToString() == "I4_ChangeSymbolTVChart" + TC_HashCode || Group.ToString() == "I4_ChangeSymbolTVChartCompare" + TC_HashCode)
                {
                    DataObject dataObjectParam = MsgData as DataObject;
                    if (dataObjectParam != null)
                    {
                        if (!string.IsNullOrWhiteSpace(dataObjectParam.Symbol) && !dataObjectParam.Symbol.Contains("\n") && !dataObjectParam.Symbol.Contains(" "))
                        {
                            SystemLogger(LogStatus.INFO, this, "ChangeSymbol-Param :" + dataObjectParam.Symbol);
                            if (dataObjectParam.SecurityType.StartsWith("TVChartCompare"))
                            {
                                if (dataObjectParam.SecurityType != "TVChartCompare" + TC_HashCode)
                                    return;
                                m_listTVChartSymbolCompare.Add(dataObjectParam.Symbol);
                            }
                            else if (dataObjectParam.SecurityType.StartsWith("TVChart"))
                            {
                                if(dataObjectParam.SecurityType != "TVChart"+ TC_HashCode)
                                    return;
                                m_listTVChartSymbol.Add(dataObjectParam.Symbol);
                            }
                            else
                            {
                                m_listChangeSymbol.Add(dataObjectParam.Symbol);
                            }

                            m_timerChangeSymbol.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the same address as the plain branch of ChangeSymbol, with "to" set to "AP" and
        /// no act, from the current m_symbol and period.
        /// </summary>
        private void setIniUrl()
        {
            try
            {
                string param = "";
                string symbolValue = "";
                var dt1 = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
                string rk = dt1.ToString() + "000";
                if (m_symbol.StartsWith("TC.F."))
                {
                    symbolValue = m_symbol.Replace("TC.F.", "I.F.");
                }
                else if (m_symbol.StartsWith("TC.O."))
                {
                    symbolValue = m_symbol.Replace("TC.O.", "I.O.");
                }
                else if (m_symbol.StartsWith("TC.F2."))
                {
                    symbolValue = m_symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                }
                if (string.IsNullOrWhiteSpace(TC_Minute))
                {
                    param = "{\"to\":\"AP\",\"s\":\"" + symbolValue + "\",\"r\":\"1D\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                }
                else
                {
                    param = "{\"to\":\"AP\",\"s\":\"" + symbolValue + "\",\"r\":\"" + TC_Minute + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"rk\":\"" + rk + "\"}";
                }

                string strAddress = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + param;
                cefBrowser.Address = strAddress;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the configured WebViewUrl through the shell, falling back to a built-in address
        /// when the setting is empty.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string url = I4Framework.Func.GetAppGlobalPermanentData("WebViewUrl", "", false);
            if (string.IsNullOrEmpty(url)) url = "https://downloads.example/ext/resc/dl/MicrosoftEdgeWebView2RuntimeInstallerX64.exe";
            if (!string.IsNullOrEmpty(url)) Process.Start(new ProcessStartInfo(url));
        }

        /// <summary>
        /// Sleeps 500 ms so bursts of settings can pile up, then keeps only the newest queued
        /// string. An empty string asks the dock for the last symbol; anything else is parsed as a
        /// saved setting.
        /// </summary>
        public void DataContextChange(Object state)
        {
            try
            {
                Thread.Sleep(500);
                string str = null;
                while (DataContextChangeQueue.TryDequeue(out var value))
                {
                    str = value;
                }
                if (str != null)
                {
                    if (str.Equals(""))
                    {
                        Func.RegisterMessage(this, "DockTrader_LastSymbol");
                        Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_RequestLastSymbol");
                    }
                    else
                    {
                        // The comma format matches what cefBrowser_AddressChanged writes: id,
                        // timestamp, symbol, period. "g1,1000,TC.F.X,60" sets TC_Guid "g1" and
                        // TC_Minute "60" and queues "TC.F.X". The second field is not read.
                        string[] strValueArray = str.Split(',');
                        if (strValueArray.Length > 2)
                        {
                            if (!string.IsNullOrWhiteSpace(strValueArray[0]))
                            {
                                m_bHasUsersetting = true;
                                TC_Guid = strValueArray[0];
                                // The load type reply decides, in OnFrameworkMessageEx, whether
                                // this restored id must be replaced because of an import.
                                Func.RegisterMessage(this, "DockTrader_LayoutLoadType");
                                Func.SendMessage(this, MessageType.FUNCTION_REQUEST, null, "DockTrader_GetLayoutLoadType");
                            }
                            if (strValueArray.Length > 3 && !string.IsNullOrWhiteSpace(strValueArray[3]))
                            {
                                TC_Minute = strValueArray[3];
                                Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][UserSetting][TC_Minute]" + TC_Minute);
                                if (!m_listPeriod.Contains(TC_Minute))
                                {
                                    TC_Minute = "1D";
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(strValueArray[2]))
                            {
                                m_listChangeSymbol.Add(strValueArray[2]);
                                m_timerChangeSymbol.Start();
                            }
                        }
                        // A string with a space is also read as "base symbol", and its second
                        // token is queued. A comma string without spaces yields one token and is
                        // skipped here.
                        strValueArray = str.Split(' ');
                        if (strValueArray.Length > 1)
                        {
                            if (!string.IsNullOrWhiteSpace(strValueArray[1]))
                            {
                                m_listChangeSymbol.Add(strValueArray[1]);
                                m_timerChangeSymbol.Start();
                            }
                        }
                    }
                }
                // With no period from the setting, it uses the app-wide DockWebCef_TimeType, which
                // cefBrowser_AddressChanged saves whenever the page reports one.
                if (string.IsNullOrWhiteSpace(TC_Minute))
                {
                    TC_Minute = Func.GetAppCommonProperty("DockWebCef_TimeType", "1D").ToString();
                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][TC_Minute]" + TC_Minute);
                    if (!m_listPeriod.Contains(TC_Minute))
                    {
                        TC_Minute = "1D";
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void cefBrowser_Initialized(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Checked in the constructor and in cefBrowser_AddressChanged. Only "1" enables the
        /// address handling.
        /// </summary>
        private string browserMode = "1";
        private ChromiumWebBrowser cefBrowser = null;
        /// <summary>
        /// The page talks back by changing its own address. The fragment after the first '#' is
        /// unescaped and parsed, and it is used only when the result is a dictionary with a "to"
        /// key.
        /// </summary>
        private void cefBrowser_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (browserMode != "1") return;
                tb1.Text = cefBrowser.Address;
                SystemLogger(LogStatus.INFO, this, "SourceChange :" + tb1.Text);
                if (!string.IsNullOrWhiteSpace(cefBrowser.Address))
                {
                    if (cefBrowser.Address.IndexOf('#') >= 0)
                    {
                        var strData = Uri.UnescapeDataString(cefBrowser.Address);

                        var json = strData.Substring(strData.IndexOf('#') + 1);
                        var jsonParser = new JsonParser();
                        var obj = jsonParser.Parse(json) as Dictionary<string, object>;
                        if (obj != null && obj.ContainsKey("to"))
                        {
                            if (obj.ContainsKey("act"))
                            {
                                var actValue = obj["act"];
                                var toValue = obj["to"];
                                // Opens the dock's symbol finder, tagged "TVChart<hash>,layout".
                                // The choice returns through the per-instance group handled at the
                                // end of OnFrameworkMessageEx.
                                if (toValue as string == "AP" && actValue as string == "search")
                                {
                                    Func.SendMessage(this, MessageType.FUNCTION_REQUEST, "TVChart" + TC_HashCode + "," + m_sMyLayoutName, "DockTrader_OpenFindSymbol");
                                }
                                else if (toValue as string == "AP" && actValue as string == "compare")
                                {
                                    Func.SendMessage(this, MessageType.FUNCTION_REQUEST, "TVChartCompare" + TC_HashCode + "," + m_sMyLayoutName, "DockTrader_OpenFindSymbol");
                                }
                                else if (toValue as string == "AP" && (actValue as string == "lock" || actValue as string == "unlock"))
                                {
                                    // Lock blocks ChangeSymbol. Unlock clears the flag and
                                    // restarts the timer, so requests queued meanwhile are
                                    // applied.
                                    if (actValue as string == "lock")
                                    {
                                        m_bIsLock = true;
                                    }
                                    else if (actValue as string == "unlock")
                                    {
                                        m_bIsLock = false;
                                        m_timerChangeSymbol.Start();
                                    }
                                    // A missing "s" key or a null value throws, and the catch
                                    // below handles it. A symbol with none of the three prefixes
                                    // is used unchanged.
                                    string symbol = obj["s"] as string;
                                    // Reverses the mapping in ChangeSymbol: an "I.F." symbol of
                                    // exactly five dot parts becomes "TC.F.". For example,
                                    // "I.F.A.B.C" becomes "TC.F.A.B.C".
                                    if (symbol.StartsWith("I.F.") && symbol.Split('.').Length == 5)
                                    {
                                        symbol = symbol.Replace("I.F.", "TC.F.");
                                    }
                                    else if (symbol.StartsWith("I.O."))
                                    {
                                        symbol = symbol.Replace("I.O.", "TC.O.");
                                    }
                                    else if (symbol.StartsWith("I.F."))
                                    {
                                        // Other "I.F." symbols become "TC.F2." with a caret
                                        // between the fifth and sixth parts, so "I.F.A.B.C.D.E"
                                        // becomes "TC.F2.A.B.C^D.E". Fewer than seven parts
                                        // throws.
                                        symbol = symbol.Replace("I.F.", "TC.F2.");
                                        string[] spilt = symbol.Split('.');
                                        symbol = spilt[0] + "." + spilt[1] + "." + spilt[2] + "." + spilt[3] + "." + spilt[4] + "^" + spilt[5] + "." + spilt[6];
                                    }
                                    
                                    
                                    if (!string.IsNullOrEmpty(symbol) && QuoteAPI != null)
                                    {
                                        Grid grid = this.Parent as Grid;
                                        if (grid != null && grid.Tag != null)
                                        {
                                            string sName = QuoteAPI.GetSymbolName(symbol);
                                            if (string.IsNullOrEmpty(sName))
                                            {
                                                ((dynamic)grid.Tag).Title = symbol ?? "";
                                            }
                                            else
                                            {
                                                ((dynamic)grid.Tag).Title = sName ?? "";
                                            }
                                        }
                                        SystemLogger(LogStatus.DEBUG, this, "[cefBrowser_AddressChanged]Symbol : " + symbol + " ; SymbolName : " + QuoteAPI.GetSymbolName(symbol));
                                    }

                                    // After an import gave this panel a new id, the first lock or
                                    // unlock report asks the page to "getFromCloud" the old id.
                                    // Clearing it afterwards makes that happen only once.
                                    if (!string.IsNullOrEmpty(m_OldTCGuid))
                                    {
                                        DateTime dt3 = DateTime.Now;
                                        var dt4 = new DateTimeOffset(dt3).ToUnixTimeSeconds();
                                        string rk = dt4.ToString() + "000";
                                        string paramExport = "{\"to\":\"TVC\",\"act\":\"getFromCloud\",\"id\":\"" + m_OldTCGuid + "\",\"rk\":\"" + rk + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                                        string strAddressExport = strTag + "?id=" + TC_Guid + "&dt=" + TC_DT + "&ck=" + TC_CK + "&theme=" + theme + "&user=" + strDockAccount + "&locale=" + m_strLocale + "#" + paramExport;
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][cefBrowser.Address]" + strAddressExport);
                                        cefBrowser.Address = strAddressExport;
                                        m_OldTCGuid = null;
                                    }
                                }
                                else if(toValue as string == "AP" && actValue as string == "unlock")
                                {
                                    m_bIsLock = false;
                                }
                            }
                            // Runs for any fragment that has "r", whatever its "to" value.
                            if (obj.ContainsKey("r"))
                            {
                                SystemLogger(LogStatus.DEBUG, this, "[DockTrader_WriteUserSetting]Symbol : " + TC_Guid + "," + TC_DT + "," + m_symbol + "," + obj["r"]?.ToString());
                                // Writes "TC_Guid,TC_DT,m_symbol,r", the same layout
                                // DataContextChange parses. The raw "r" is written before the
                                // check below, so a stored period is checked again when it is read
                                // back.
                                Func.SendMessage(this, MessageType.FUNCTION_REQUEST, TC_Guid + "," + TC_DT + "," + m_symbol + "," + obj["r"]?.ToString(), "DockTrader_WriteUserSetting");
                                TC_Minute = obj["r"].ToString();
                                Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][Hash][TC_Minute]" + TC_Minute);

                                if (!m_listPeriod.Contains(TC_Minute))
                                {
                                    TC_Minute = "1D";
                                }
                                // The checked period becomes the app-wide default that
                                // DataContextChange uses for panels without a saved period.
                                Func.SetAppCommonProperty("DockWebCef_TimeType", TC_Minute, false, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
