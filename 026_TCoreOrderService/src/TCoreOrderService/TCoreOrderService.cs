/*
 * Sets up a trading-service object that sits between the application and a native trading API: it
 * answers account lookups, reports which time-in-force values an account may use for a symbol and
 * order type, and forwards outgoing process messages to the API as topic publishes. A static
 * constructor runs once per process before the class is first used. It checks the file versions of
 * two native DLLs, loads two XML property stores, and derives the system name, host address,
 * service key and strategy file paths. Account queries read shared dictionaries guarded by a
 * reader/writer lock. The event-platform factory is resolved lazily from the service locator.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TCoreAPI;
using static TCoreAPI.Util;
using TCTradeWrapperAPILib;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using CommonServiceLocator;
using Puzzle.Predefine.Domains.Services;

using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using I4Framework;
using System.Reflection;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces;

#endregion

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Set by the EventPlatformFactory getter, together with the factory, the first time that
        /// getter finds no factory.
        /// </summary>
        private ISymbolInfoService symbolInfoService;

        //應用共通變數
        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";
        /// <summary>
        /// Keys read at type load: TCSystemName through GetAppGlobalPermanentData, TCHostAddress
        /// from the permanent-data store, and ServiceKey from the app-info store.
        /// </summary>
        private const string APPINFO_FILE_NAME = "AppInfo.xml";
        private const string PROPERTY_ENTRY = "property";
        private const string GET_SYSTEMNAME = "TCSystemName";
        private const string GET_TCHOSTADDRESS = "TCHostAddress";
        private const string GET_SERVICE_KEY = "ServiceKey";

        //非標(投資組合功能專屬)
        private const string PORTFOLIO_DEFAULT_FILE_NAME = "InvestGroupSetting_default.ini";
        private const string PORTFOLIO_FILE_NAME = "InvestGroupSetting.ini";

        private const string GET_APP_ID = "APPID";
        private const string GET_APP_NAME = "APPNAME";
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";
        private const string GET_WEB_URL = "WEBURL";
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        /// <summary>
        /// Both stores are built in the static constructor from the "property" entries of their XML
        /// files. They are then used only for the host-address and service-key lookups there.
        /// </summary>
        private static XmlDictionary _xmlAppInfo_ = null;
        private static XmlDictionary _xmlPermanentData_ = null;

        /// <summary>
        /// Defaults that stay in effect when the matching XML lookup returns null or an empty
        /// string.
        /// </summary>
        private static string _serviceID_ = "YOUR_SERVICE_KEY";
        private static string _hostAddress_ = ".";

        /// <summary>
        /// Replaced in the static constructor by the TCSystemName value, with "_SIM" appended when
        /// the session type is SIM. The initializer value survives only if the constructor throws
        /// before that assignment.
        /// </summary>
        private static string _systemName_ = "AlgoMaster64UAT";
        /// <summary>
        /// Target of GetNoMarketTrans, GetTimeInForce and the process-message publish, so it must
        /// be assigned before any of those is called.
        /// </summary>
        private TCTradeWrapperAPILib.CTCTradeAPIEx _tradeApi;
        private TCTradeAdvAPILib.TradeAdvAPI _tradeAdvAPI;
        private static int _connectType_ = 1;
        private bool _isConnected = false;
        private bool _isConnecting = false;
        private bool _isProcessMessageServiceInitialized;
        private static ConcurrentDictionary<string, string> _productShowNameDict_ = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, string> _productNameDict_ = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, string> _productDict_ = new ConcurrentDictionary<string, string>();
        private static ReaderWriterLock _instrumentLock_ = new ReaderWriterLock();
        private static ICommonLogs _logManager;
        public static string TCoreExtCommand_FitOrderFreq = "FitOrderFreq=1";
        public static string _workSetOrderGroupName_ = "TCoreOrderService";
        public static string _workSetOrderSubGroup_ = "WorkSetOrderGroup";
        private const int NUM_OF_ORDWORKSET_ACTOR = 5;
        private string _orderWorkSetID;
        private string _reportStoreID;
        private IDedicatedEventServiceFactory _dsFactor;
        private IMassiveEventService _orderWorkSet;
        private IDedicatedEventService _reportStore;

        private static IGobalSetting _gobalSetting;

        private static readonly ReaderWriterLockSlim infoReaderWriterLockSlim = new ReaderWriterLockSlim();
        private static readonly ConcurrentDictionary<string, InstrumentInfo> infoDictionary = new ConcurrentDictionary<string, InstrumentInfo>();

        private const int CancelTimerWaitTime = 300;
        private static PositionUpdateWorker qPosUptWorker = null;
        private static CombPositionUpdateWorker qCombPosUptWorker = null;

        private static ConcurrentQueue<string> _queueRtPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentQueue<string> _queueGreeksPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentDictionary<string, int> _dctPosRtUpt = new ConcurrentDictionary<string, int>();
        private static ConcurrentDictionary<string, int> _dctPosGreeksUpt = new ConcurrentDictionary<string, int>();
        private IEventPlatformFactory _eventPlatformFactory;
        private bool bFireAccountUpdate;

        private static ConcurrentQueue<string> _queueCombPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentDictionary<string, int> _dctPosCombUpt = new ConcurrentDictionary<string, int>();

        private static PositionUpdateWorker qGrpPosUptWorker = null;
        private static ConcurrentDictionary<string, int> _dctGrpPosUpt = new ConcurrentDictionary<string, int>();

        private static ConcurrentQueue<string> _queueGrpPosUpt = new ConcurrentQueue<string>();

        private Puzzle.Predefine.Domains.Services.Order.FilledReport lastFillReport;

        public static ConcurrentDictionary<string, string> dict_brokerGroup = new ConcurrentDictionary<string, string>();

        private bool bSilentMode = false;

        public bool _bReplyWorgingOrderQty;

        private static LeavesQtyWorker leavesqtyWorker = null;

        //檢測DLL版本是否正確
        public static bool TCTradeAPI_is_ready = true;
        public static bool ApiLoader_is_ready = true;

        /// <summary>
        /// Win32 call that sets an extra directory for the process DLL search path.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Native entry point that takes a root path and a DLL name and returns a COM IDispatch
        /// object.
        /// </summary>
        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void FreeApiLib();

        private ADIPosition m_adiPosition;
        private ADIPosition m_adiCombPosition;
        private ADIPosition m_adiSimPosition;
        private ADIPosition m_adiGroupPosition;
        private ADIPosition m_adiStrategyPosition;
        private ADIPosition m_adiSpreadPosition;
        private adiPositionTracker m_adiPosTracker;

        /// <summary>
        /// Filled in by the static constructor with paths in the entry assembly's directory, but
        /// only while they are still empty.
        /// </summary>
        public static string OrderStrategyFile = "";
        public static string OrderSpreadFile = "";
        public static string OrderStrategyHistoryFile = "";
        /// <summary>
        /// A plain Dictionary, so concurrent access must be coordinated by whoever uses it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, StrategyReport>> dict_strategy_report = new Dictionary<string, Dictionary<string, StrategyReport>>();

        private StrategyReportWorker strategyReportWorker;

        private static ConcurrentQueue<RPTExecutionReport> queue_report = new ConcurrentQueue<RPTExecutionReport>();
        private System.Threading.Timer reloadTimer_queryCombReport;
        public static List<string> list_showLoading_closedPosition = new List<string>();

        public static ConcurrentDictionary<string, string> dict_display_price = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, string> dict_display_money = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Read once when the type loads; the second argument is the fallback used when no resource
        /// or stored value exists.
        /// </summary>
        private static string DisplayUnitString_100000000 = I4Framework.Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
        private static string DisplayUnitString_10000 = I4Framework.Func.GetResource("DisplayUnitString.10000", "万").ToString();
        private static string QuoteMultiplier = I4Framework.Func.GetAppGlobalPermanentData("QuoteMultiplier", "4");  //2019-03-26 示值放大倍數
        private static string QuoteDenominator = I4Framework.Func.GetAppGlobalPermanentData("QuoteDenominator", "5");  //2019-03-26 示值分母

        private static string VersionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "");  //2021-06-08 標準版0/海外版1

        public System.Threading.Timer setSimPositionTimer;
        private System.Threading.Timer reloadTimer_queryOrder;

        /// <summary>
        /// The runtime runs this once, before any static member is touched or any instance is
        /// built. The outer catch only writes a trace, so an exception stops the remaining steps
        /// and leaves those statics at their field initializers. For example, a failure while
        /// reading SessionType.ini keeps the initializer system name and the empty strategy file
        /// paths.
        /// </summary>
        static TCoreOrderService()
        {
            //檢查TCTradeWrapperAPI.dll版本
            try
            {
                // Prefers the non-64 DLL name and falls back to the 64 name. If neither file
                // exists, nothing is logged and the flag is unchanged.
                try
                {
                    string dllPath = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\TCTradeWrapperAPI.dll";
                    if (!File.Exists(dllPath))
                    {
                        dllPath = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\TCTradeWrapperAPI64.dll";
                    }
                    if (File.Exists(dllPath))
                    {
                        var newVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllPath).FileVersion;
                        Logger.Debug("TCoreService", "TCTradeWrapperAPI.dll version=" + newVersion);
                        Version currentVersion = new Version("1.0.1.67");
                        Version tempVersion = new Version(newVersion);
                        if (currentVersion > tempVersion)
                        {
                            TCTradeAPI_is_ready = false;
                            Logger.Debug("OrderService", "TCTradeWrapperAPI.dll version=" + newVersion + " is less than 1.0.1.67");
                        }
                    }
                }
                catch (Exception exTCTradeWrapperAPI)
                {
                }

                //檢查ApiLoader.dll版本
                try
                {
                    string dllPath = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\ApiLoader.dll";
                    if (!File.Exists(dllPath))
                    {
                        dllPath = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\ApiLoader64.dll";
                    }
                    if (File.Exists(dllPath))
                    {
                        var newVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllPath).FileVersion;
                        Logger.Debug("TCoreService", "ApiLoader.dll version=" + newVersion);
                        Version currentVersion = new Version("1.0.0.20");
                        Version tempVersion = new Version(newVersion);
                        if (currentVersion > tempVersion)
                        {
                            ApiLoader_is_ready = false;
                            Logger.Debug("OrderService", "ApiLoader.dll version=" + newVersion + " is less than 1.0.0.20");
                        }
                    }
                }
                catch (Exception exApiLoader)
                {
                }

                // The permanent-data file is looked for three directory levels above the base
                // directory's parent, and AppInfo.xml in the parent itself. The null-conditional
                // chain yields a null path when the base directory is too close to the drive root.
                var rootApp = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                _xmlPermanentData_ = new XmlDictionary(rootApp?.Parent?.Parent?.Parent?.FullName, PERMENENTDATA_FILE_NAME, PROPERTY_ENTRY);
                _xmlAppInfo_ = new XmlDictionary(rootApp?.Parent?.FullName, APPINFO_FILE_NAME, PROPERTY_ENTRY);

                string system_name = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME);
                string session_type = "";
                // Every non-blank line overwrites session_type, so the last non-blank trimmed line
                // wins. For example, lines "REAL", "", " SIM " give "SIM".
                String SessionType_Path = Prop.AppManagerPath + "SessionType.ini";
                if (File.Exists(SessionType_Path))
                {
                    string[] sessionTypeLines = File.ReadAllLines(SessionType_Path);
                    foreach (var line in sessionTypeLines)
                    {
                        if (line.Trim() != "")
                        {
                            session_type = line.Trim();
                        }
                    }
                }
                // The match is exact and case-sensitive. The suffix is added at most once: "X"
                // becomes "X_SIM", while "X_SIM" is left as is.
                if (session_type == "SIM")
                {
                    if (!system_name.EndsWith("_SIM"))
                    {
                        system_name = system_name + "_SIM";
                    }
                }
                _systemName_ = system_name;

                // The host address can only come from the permanent-data store; the service key
                // below only comes from the app-info store.
                var hostAddress = _xmlPermanentData_.LookupXml(GET_TCHOSTADDRESS);
                if (!string.IsNullOrEmpty(hostAddress))
                {
                    _hostAddress_ = hostAddress;
                }

                var serviceKey = _xmlAppInfo_.LookupXml(GET_SERVICE_KEY);
                if (!string.IsNullOrEmpty(serviceKey))
                {
                    _serviceID_ = serviceKey;
                }

                // Each path is built from the directory of the entry assembly's file, so all three
                // .ini files sit beside the launching executable.
                if (string.IsNullOrEmpty(OrderStrategyFile))
                {
                    FileInfo entryAssemblyDI = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderStrategyFile = entryAssemblyDI.Directory.FullName + "\\OrderStrategy.ini";
                }

                if (string.IsNullOrEmpty(OrderSpreadFile))
                {
                    FileInfo entryAssemblyDI = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderSpreadFile = entryAssemblyDI.Directory.FullName + "\\OrderSpread.ini";
                }

                if (string.IsNullOrEmpty(OrderStrategyHistoryFile))
                {
                    FileInfo entryAssemblyDI = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderStrategyHistoryFile = entryAssemblyDI.Directory.FullName + "\\OrderStrategyHistory.ini";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region "初始化"

        /// <summary>
        /// 檢查是否要作交易所區分的交易帳戶記錄
        /// </summary>
        /// <returns></returns>
        public List<TradingAccount> GetTradingAccount()
        {
            // Parameterless callers bind to this overload rather than to the optional-parameter
            // one, so they always get the single-exchange account list.
            return GetTradingAccount(true);
        }

        /// <summary>
        /// Copies the dictionary values into a new list while holding the reader lock, so callers
        /// can enumerate the result without the lock. Only the single-exchange branch logs and
        /// catches errors; on an exception it returns the empty list created first.
        /// </summary>
        public List<TradingAccount> GetTradingAccount(bool SingleExchangeMode = true)
        {
            var tradingAccounts = new List<TradingAccount>();
            // A timeout of -1 makes the reader wait with no limit until no writer holds the lock.
            _AccountLock.AcquireReaderLock(-1);
            if (SingleExchangeMode)
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService GetTradingAccount", _shortID));
                try
                {
                    tradingAccounts = _singleExchangeAccounts.Values.ToList();
                }
                catch (Exception ex)
                {
                    _logManager.Error(string.Format("[{0}] TCoreOrderService GetTradingAccount Excpetion[{1}]", _shortID, ex.ToString()));
                }
            }
            else
            {
                tradingAccounts = _accounts.Values.ToList();
            }
            _AccountLock.ReleaseReaderLock();
            return tradingAccounts;
        }

        /// <summary>
        /// 取得期權指標
        /// </summary>
        /// <param name="tradingAccount">交易帳戶</param>
        /// <param name="symbol">指標</param>
        public string GetNoMarketTrans(TradingAccount tradingAccount, string symbol)
        {
            // Dereferences tradingAccount directly, so a null account throws before the API is
            // called.
            return GetNoMarketTrans(tradingAccount.BrokerId, tradingAccount.AccountId, symbol);
        }

        /// <summary>
        /// 取得期權指標
        /// </summary>
        /// <param name="brokerId">經紀商代碼</param>
        /// <param name="accountId">帳戶代碼</param>
        /// <param name="symbol">指標</param>
        public string GetNoMarketTrans(string brokerId, string accountId, string symbol)
        {
            // The API account key is broker and account joined by a hyphen. For example, broker
            // "B1" and account "A9" become "B1-A9".
            return _tradeApi.GetNoMarketTrans(brokerId + "-" + accountId, symbol);
        }

        /// <summary>
        /// 取得交易帳戶資訊
        /// </summary>
        /// <param name="accountKey"></param>
        /// <returns></returns>
        public TradingAccount GetTradingAccount(string accountKey)
        {
            // The single-exchange dictionary is checked first, so a key present in both
            // dictionaries returns the single-exchange entry. A key found in neither returns null.
            if (_singleExchangeAccounts.ContainsKey(accountKey))
            {
                return _singleExchangeAccounts[accountKey];
            }
            else
            {
                TradingAccount account;
                if (_accounts.TryGetValue(accountKey, out account))
                {
                    return account;
                }
                return null;
            }
        }

        /// <summary>
        /// 取得帳戶可下單的時效設定
        /// </summary>
        /// <param name="tradingAccount">交易帳戶</param>
        /// <param name="symbol">指標</param>
        public string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0)
        {
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, synthetic);
        }

        /// <summary>
        /// 取得帳戶可下單的時效設定
        /// </summary>
        /// <param name="brokerId">經紀商代碼</param>
        /// <param name="accountId">帳戶代碼</param>
        /// <param name="symbol">指標</param>
        public string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0)
        {
            // Returns the whole upper-cased matrix string for the account and symbol, without
            // splitting it by order type.
            return _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();
        }

        /// <summary>
        /// 取得帳戶可下單的時效設定
        /// </summary>
        /// <param name="tradingAccount">交易帳戶</param>
        /// <param name="symbol">指標</param>
        /// <param name="orderType">委託書類型</param>
        public List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType, int synthetic = 0)
        {
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, orderType, synthetic);
        }

        /// <summary>
        /// 取得帳戶可下單的時效設定
        /// </summary>
        /// <param name="brokerId">經紀商代碼</param>
        /// <param name="accountId">帳戶代碼</param>
        /// <param name="symbol">指標</param>
        /// <param name="orderType">委託書類型</param>
        public List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType, int synthetic = 0)
        {
            // The matrix is split on ';' into one segment per price type. For a hypothetical
            // string "LIMIT=ROD,IOC;MARKET=IOC,FOK", a MARKET order selects the second segment and
            // yields IOC then FOK. A string without any ';' returns [None] even if it names
            // time-in-force values.
            string allTIFs = _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();
            if (!allTIFs.Contains(";"))
            {
                return new List<TimeInForce>() { TimeInForce.None };
            }

            string[] allTIFsArr = allTIFs.Split(';');
            string priceTypeTIFs = "";
            string TIFKey = "";
            // STOP_LIMIT and STOP_MARKET share the "STOP" segment. Any other order type returns
            // [None] without scanning the matrix.
            switch (orderType)
            {
                case OrderType.LIMIT:
                    TIFKey = "LIMIT";
                    break;
                case OrderType.MARKET:
                    TIFKey = "MARKET";
                    break;
                case OrderType.STOP_LIMIT:
                case OrderType.STOP_MARKET:
                    TIFKey = "STOP";
                    break;
                default:
                    return new List<TimeInForce>() { TimeInForce.None };
            }

            // Takes the first segment that contains the key text anywhere, since the test is a
            // substring match, not an exact match on the segment's label.
            for (int i = 0; i < allTIFsArr.Length; i++)
            {
                if (allTIFsArr[i].ToUpper().Contains(TIFKey))
                {
                    priceTypeTIFs = allTIFsArr[i].ToUpper();
                    break;
                }
            }

            // If no segment matched, priceTypeTIFs stays empty and an empty list is returned, not
            // [None]. Results always come in the fixed order below, whatever order the segment
            // lists them in.
            List<TimeInForce> timeInForces = new List<TimeInForce>();

            if (priceTypeTIFs.Contains("ROD")) timeInForces.Add(TimeInForce.ROD);
            if (priceTypeTIFs.Contains("IOC")) timeInForces.Add(TimeInForce.IOC);
            if (priceTypeTIFs.Contains("FOK")) timeInForces.Add(TimeInForce.FOK);
            if (priceTypeTIFs.Contains("GTC")) timeInForces.Add(TimeInForce.GTC);
            if (priceTypeTIFs.Contains("GTD")) timeInForces.Add(TimeInForce.GTD);
            if (priceTypeTIFs.Contains("OPG")) timeInForces.Add(TimeInForce.OPG);
            if (priceTypeTIFs.Contains("GIS")) timeInForces.Add(TimeInForce.GIS);
            if (priceTypeTIFs.Contains("TFXQ")) timeInForces.Add(TimeInForce.TFXQ);
            return timeInForces;
        }

        /// <summary>
        /// 依據交易所、委託書類型取得交易帳戶
        /// </summary>
        /// <param name="brokerId"></param>
        /// <param name="accountId"></param>
        /// <param name="orderExchange"></param>
        /// <param name="symbolType"></param>
        /// <returns></returns>
        public TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange, Puzzle.Predefine.Domains.Services.Quote.SymbolType symbolType)
        {
            TradingAccount tradingAccount = null;
            // Any empty string argument, or an Unknown symbol type, returns null without taking
            // the lock.
            if (!string.IsNullOrEmpty(brokerId) && !string.IsNullOrEmpty(accountId) && !string.IsNullOrEmpty(orderExchange) && symbolType != Puzzle.Predefine.Domains.Services.Quote.SymbolType.Unknown)
            {
                _AccountLock.AcquireReaderLock(-1);
                // The map is nested as broker, then account, then order exchange, then symbol
                // type. Each level is checked with ContainsKey before the next indexer so that a
                // missing key yields null instead of a KeyNotFoundException.
                if (_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(brokerId) && _brokerid_accountid_orderexchange_symboltype_map[brokerId].ContainsKey(accountId) && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId].ContainsKey(orderExchange) && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange].ContainsKey(symbolType))
                {
                    tradingAccount = _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange][symbolType];
                }
                _AccountLock.ReleaseReaderLock();
            }
            return tradingAccount;
        }

        /// <summary>
        /// The flag makes repeat calls return early, so the send channel gets one subscription and
        /// each message is published once.
        /// </summary>
        public void InitializeProcessMessageService()
        {
            if (_isProcessMessageServiceInitialized)
            {
                return;
            }

            _isProcessMessageServiceInitialized = true;

            // Each non-null object sent on the send channel is published through its ToString text
            // on the "ProcessMessageServiceTopicName" topic. Whatever the API writes back into
            // topicParam is discarded.
            EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ProcessMessageServiceSendChannel)
                .Subscribe(new Action<object>(obj =>
                {
                    if (obj == null) return;
                    object topicParam = string.Empty;
                    _tradeApi.TopicPublish("ProcessMessageServiceTopicName", 0, obj.ToString(), ref topicParam);
                }));
        }

        /// <summary>
        /// The receive and send channels are separate platforms from the same lazily resolved
        /// factory. Reading either one triggers service-locator resolution on first use.
        /// </summary>
        public IEventPlatform GetReceiveEventPlatform()
        {
            return EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ProcessMessageServiceReceiveChannel);
        }

        public IEventPlatform GetSendEventPlatform()
        {
            return EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ProcessMessageServiceSendChannel);
        }

        /// <summary>
        /// The first read resolves both the event-platform factory and the symbol info service from
        /// ServiceLocator.Current, which must already be configured. Later reads return the cached
        /// factory without touching the locator.
        /// </summary>
        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                if (_eventPlatformFactory == null)
                {
                    _eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                    symbolInfoService = ServiceLocator.Current.GetInstance<ISymbolInfoService>();
                }
                return _eventPlatformFactory;
            }
        }

        #endregion
        #region "IOrderService"

        public event Action OnReportReset;
        public event Action OnSpreadReportReset;
        public event Action<bool> OnInitialized;
        public event Action OnAccountUpdate;
        public event Action<string, string, string, List<string>> OnPositionRemove;
        public event Action<string, string, string, List<string>> OnGrpAcctPositionRemove;
        public event Action<string, string, string, List<string>> OnCombPositionRemove;
        public event Action<Position, string, bool> OnPosition;
        public event Action<string, int> OnPositionCount;
        public event Action<string, int> OnCombPositionCount;
        public event Action<Position, string, bool> OnGrpAcctPosition;
        public event Action<Position, string, bool> OnCombPosition;
        public event Action<BalanceMargin, string, bool> OnBalanceMargin;
        public event Action<ExecutionReport, string, bool> OnExecutionReport;
        public event Action<ExecutionReport, string, bool> OnQueryExecutionReport;
        public event Action<FilledReport, string, bool> OnFilledReport;
        public event Action<HedgePool, string, bool> OnHedgePool;
        public event Action<string, string, string> OnError;
        public event Action<SimPosition, bool> OnSimPosition;
        public event Action<Position, string, bool> OnSpreadPosition;
        public event Action<List<SimPosition>> OnQuerySimPosition;
        public event Action<List<Position>> OnQuerySpreadPosition;
        public event Action<List<Portfolio>> OnPortfolioUpdate;
        public event Action<string, string, string, int, int> OnWorgingOrderQty;

        public event Action<StrategyReport, string, bool> OnStrategyReport;
        public event Action<StrategyReport, string, string, string, bool> OnQueryStrategyReport;

        public event Action<SpreadReport, string, bool> OnSpreadReport;
        public event Action<SpreadReport, string, bool> OnQuerySpreadReport;

        public event Action<Position, string, bool> OnStrategyPosition;
        public event Action<ExerciseData, string, bool> OnExerciseData;

        public event Action<CombReportData, string, bool> OnCombReportData;
        public event Action<ClosedPositionData, string, bool> OnClosedPositionData;
        public event Action<LockReportData, string, bool> OnLockReportData;

        public event Action<int, string, Object> OnGeneralQueryReturn;
        #endregion

        #region "IAccountService"

         /// <summary>
         /// 允許轉送的交易所
         /// </summary>
         public HashSet<string> AllowExchange
         {
             // Returns the service's own set rather than a copy, so callers that add or remove
             // entries change which exchanges the service allows.
             get
             {
                 return _allowExchange;
             }
         }
        #endregion
    }
}
