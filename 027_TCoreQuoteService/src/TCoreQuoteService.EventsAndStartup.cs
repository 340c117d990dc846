/*
 * Builds this quote service's shared startup state, its per-instance wiring, and its handlers for
 * framework and quote-API callbacks. The static constructor runs first and fills every shared
 * cache, separator, regex and display precision, then reads four display settings. Each instance
 * constructor then creates an ID for logging, starts the shared background workers if they do not
 * exist yet, and attaches event-platform handlers. Initialize only prepares the service; the
 * actual connection starts when the framework sends its system-ready message. After login,
 * user-config replies are merged into the global settings, and the snapshot getters read nested
 * date/product caches.
 */
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Ref;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services;
using TCoreAPI;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// C# field-like events stay null until a handler is added, so any code that raises them
        /// must check for null or use ?.Invoke.
        /// </summary>
        public event Action<string, string, QuoteData> OnSnapshotQuoteData;
        public event Action<string, string, GreeksData> OnSnapshotGreeksData;
        public event Action<string, string> OnSnapshotSymbolList;
        public event Action<string, UserDefineData> OnUserDefineData;
        public event Action<string, int, int, int, string> On1SecData;
        public event Action<string, int, int, int> OnMatchListData;
        public event Action<string, int, int, int> OnPriceListData;

        public event Action<string, int, int, int, string> OnMinKData;
        public event Action<string, int, int, int> OnDayKData;
        public event Action<string, int, int, int> OnDayIvData;
        public event Action<string, int, int, int> OnDayPCRatioData;
        public event Action<string, int, int, int, string> OnMinGreeksData;
        public event Action<string, int, int, int> OnDayGreeksData;
        public event Action<string, int, int, int, string> OnMinIvData;
        public event Action<string, int, int, int, string> OnMinPCRatioData;
        public event Action<string, int, int, int> OnHistoryTickData;
        public event Action<string, int, int, int, string> On1SecGreeksData;
        public event Action<string, int, int, int, string> On1SecIvData;
        public event Action<string> OnSubSecurityClear;
        public event Action<string, int, string, object> OnSetTopic;
        public event Action OnInitialized;

        /// <summary>
        /// Runs once per process, before the first instance or static member is used, so every
        /// field it sets is shared by all service instances. The fixed setup comes first and cannot
        /// fail. The settings block after it is wrapped in try, so a missing service registration
        /// or an unreadable file leaves the defaults assigned above (for example frac_IV = 2 and
        /// frac_Delta = 4) and only writes a trace line.
        /// </summary>
        static TCoreQuoteService()
        {
            // The system name is stored in lower case, so any comparison against it must use
            // lower-case text.
            TCSystemName = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false).ToLower();
            VersionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "", false);
            readerWriterLockSlim = new ReaderWriterLockSlim();
            virtualKeywords = new HashSet<string>() { "HOT", "HOT1", "HOT2" };
            indexKeywords = new HashSet<string>() { "FutIndex00", "FutIndex01", "FutIndex02" };
            // Only exchangeCodeClassInfosMap is a ConcurrentDictionary; the other maps and sets
            // here have no built-in thread safety.
            symbolTypeExchangeInfosMap = new Dictionary<SymbolType, HashSet<ExchangeInfo>>();
            classifyExchangeInfosMap = new Dictionary<string, HashSet<ExchangeInfo>>();
            symbolTypeClassInfosMap = new Dictionary<SymbolType, HashSet<ClassTypeInfo>>();
            exchangeCodeClassInfosMap = new ConcurrentDictionary<string, ClassTypeInfo>();
            symbolClassInfoMap = new Dictionary<string, ClassTypeInfo>();
            allSymbolMap = new Dictionary<string, SymbolInfoBase>();
            hotMonthHashSet = new HashSet<string>();
            adjDictionary = new Dictionary<string, string>();
            // Each separator is also wrapped below in a one-element string array, which is the
            // form that string.Split(string[], StringSplitOptions) needs.
            TCORE_ROWS_SPLIT_CHAR = "|";
            TCORE_COLUMNS_SPLIT_CHAR = ",";
            TCORE_SYMBOL_SPLIT_CHAR = ".";
            TCoreSymbolSplitCharArray = new string[] { TCORE_SYMBOL_SPLIT_CHAR };
            TCoreRowsSplitCharArray = new string[] { TCORE_ROWS_SPLIT_CHAR };
            TCoreColumnsSplitCharArray = new string[] { TCORE_COLUMNS_SPLIT_CHAR };
            symbolInfoUpdateEventPlatform = null;
            // exchangeRegex needs "TC.", then one of S, F or O, a dot, then a greedy run of
            // non-digits that ends at a dot. In "TC.O.XYZ.202412" it matches "TC.O.XYZ.", and in
            // "TC.F.AB.CD.1" the greedy \D+ stretches the match to "TC.F.AB.CD.".
            exchangeRegex = new Regex(@"TC\.[SFO]\.\D+\.");
            symbolCodeRegex = new Regex("TC[.][F|O|S][.]");
            _xmlAppInfo_ = null;
            _xmlPermanentData_ = null;
            _connectType_ = 0;
            _quoteApi = null;
            _isConnected = false;
            _nLoginType = 0;
            _coverterLock_ = new ReaderWriterLock();
            _convertDict_ = new Dictionary<string, decimal>();
            m_mapHoliday = new ConcurrentDictionary<string, bool>();
            dataParam = null;
            _QuoteUpdateDicct_ = new ConcurrentDictionary<string, string>();
            _GreeksUpdateDicct_ = new ConcurrentDictionary<string, string>();
            SubUnsubQueue = new ConcurrentQueue<QueueObject>();
            worker = null;
            qUptWorker = null;
            gkUptWorker = null;
            // There are two kinds of update queue: List-based ones (quoteUptQueue, grkUptQueue)
            // and concurrent ones (quoteQueueU, grkQueueU). Only the concurrent ones are safe to
            // share between threads without extra locking.
            grkUptQueue = new List<string>();
            grkUptToObj = new ConcurrentDictionary<string, object>();
            grkUptModified = new Dictionary<string, List<string>>();
            quoteUptQueue = new List<string>();
            quoteUptToObj = new ConcurrentDictionary<string, object>();
            quoteUptModified = new Dictionary<string, List<string>>();
            quoteSymbolToType = new ConcurrentDictionary<string, int>();
            queueTimeAndSalesItem = new ConcurrentQueue<GarviRex.TimeAndSalesItem>();
            queueTechanicalAnalysisItem = new ConcurrentQueue<GarviRex.TechanicalAnalysisItem>();
            // These are the default decimal places for greeks values. The settings block below
            // changes only frac_IV and frac_Delta.
            frac_Greeks = 4;
            frac_Delta = 4;
            frac_Gamma = 4;
            frac_Theta = 4;
            frac_Vega = 4;
            frac_Rho = 4;
            frac_IV = 2;
            frac_TV = 4;
            dict_ProductCurrency = new Dictionary<string, string>();
            isReachMaxSubCount = false;
            quoteQueueU = new ConcurrentQueue<string>();
            quoteObjU = new ConcurrentDictionary<string, object>();
            qSymbolToTypeU = new ConcurrentDictionary<string, int>();
            qOptUpdField = new ConcurrentDictionary<string, Dictionary<int, int>>();
            grkQueueU = new ConcurrentQueue<string>();
            grkObjU = new ConcurrentDictionary<string, object>();
            grkGreeksUpdField = new ConcurrentDictionary<string, Dictionary<string, string>>();

            try
            {
                // Both XML stores are found relative to the executable folder: permanent data
                // three directory levels up, app info one level up. If the folder is too shallow,
                // the ?. chain passes null as the directory.
                DirectoryInfo baseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                _xmlPermanentData_ = new XmlDictionary(baseDir?.Parent?.Parent?.Parent?.FullName, PERMENENTDATA_FILE_NAME, PROPERTY_ENTRY);
                _xmlAppInfo_ = new XmlDictionary(baseDir?.Parent?.FullName, APPINFO_FILE_NAME, PROPERTY_ENTRY);

                // Both lookups go through the service locator. The container must already have
                // IEventPlatformFactory and IGobalSetting registered when this type is first used;
                // otherwise the catch below skips every setting.
                symbolInfoUpdateEventPlatform = ServiceLocator.Current.GetInstance<IEventPlatformFactory>().FetchEventPlatform(EventPlatformChannelEnum.EventPlatform_SymbolInfoUpdate);
                _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

                // Each of the four settings defaults to "0" from permanent data. When the ini file
                // exists, its values can override these.
                string leftDayType = I4Framework.Func.GetAppGlobalPermanentData("LeftDayType", "0", false);
                string ivDisplayType = I4Framework.Func.GetAppGlobalPermanentData("IVDisplayType", "0", false);
                string deltaDisplayType = I4Framework.Func.GetAppGlobalPermanentData("DeltaDisplayType", "0", false);
                string atmStraddleDisplayType = I4Framework.Func.GetAppGlobalPermanentData("ATMStraddleDisplayType", "0", false);

                string userSettingPath = Prop.AppGlobalRootPath + "UserSetting.ini";
                if (File.Exists(userSettingPath))
                {
                    string iniLeftDayType = Util.ReadString("Common", "LeftDayType", null, userSettingPath, "utf-8", 1024);
                    string iniIVDisplayType = Util.ReadString("Common", "IVDisplayType", null, userSettingPath, "utf-8", 1024);
                    string iniDeltaDisplayType = Util.ReadString("Common", "DeltaDisplayType", null, userSettingPath, "utf-8", 1024);
                    string iniATMStraddleDisplayType = Util.ReadString("Common", "ATMStraddleDisplayType", null, userSettingPath, "utf-8", 1024);

                    // LeftDayType behaves differently from the other three settings. An empty or
                    // missing ini value replaces the permanent-data value with "", which the parse
                    // below turns into the default 2. The other three keep their permanent-data
                    // value unless the ini gives a non-empty one.
                    leftDayType = string.IsNullOrEmpty(iniLeftDayType) ? "" : iniLeftDayType;
                    if (!string.IsNullOrEmpty(iniIVDisplayType))
                        ivDisplayType = iniIVDisplayType;
                    if (!string.IsNullOrEmpty(iniDeltaDisplayType))
                        deltaDisplayType = iniDeltaDisplayType;
                    if (!string.IsNullOrEmpty(iniATMStraddleDisplayType))
                        atmStraddleDisplayType = iniATMStraddleDisplayType;
                }

                int leftDay;
                // For example, "5" sets LeftDayType to 5, while "", "abc" or a number too large
                // for int all fall back to 2.
                if (leftDayType != "" && int.TryParse(leftDayType, out leftDay))
                    _gobalSetting.LeftDayType = leftDay;
                else
                    _gobalSetting.LeftDayType = 2;

                // Any value other than "0" switches the display type to 1, so "2" or "yes" also
                // give 1. A value of "0" leaves the existing global value untouched rather than
                // writing 0.
                if (ivDisplayType != "0")
                    _gobalSetting.IVDisplayType = 1;
                if (deltaDisplayType != "0")
                    _gobalSetting.DeltaDisplayType = 1;
                if (atmStraddleDisplayType != "0")
                    _gobalSetting.ATMStraddleDisplayType = 1;

                // Precision follows the resulting global flag, not just the strings above, so a
                // flag that IGobalSetting already holds as 1 also takes effect. IV then goes from
                // 2 to 4 decimals, and Delta from 4 to 2.
                if (_gobalSetting.IVDisplayType == 1)
                    frac_IV = 4;
                if (_gobalSetting.DeltaDisplayType == 1)
                    frac_Delta = 2;
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the type still finishes initialising with whatever
                // was assigned before the exception.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private readonly object serviceReadyEventLock = new object();
        private Dictionary<string, string> dict_fut_product_hot = new Dictionary<string, string>();
        private Dictionary<string, string> dict_fut_product_hot2 = new Dictionary<string, string>();

        #region Đã thuộc về Intenal 20190111
        private Dictionary<string, List<string>> dict_symbolKey_symbol = new Dictionary<string, List<string>>();
        private readonly char[] __delim = { ':' };

        private string _serviceGUID = Guid.NewGuid().ToString();
        private string _shortID = string.Empty;

        //QryPrtByRef start
        private Dictionary<string, string> _dctQryPrtSym = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<string, List<decimal>>> _dctSubQuotePrtRef = new Dictionary<string, Dictionary<string, List<decimal>>>();
        private ReaderWriterLock _QryPrtByRefLock = new ReaderWriterLock();
        private Dictionary<string, List<ATMbyRef>> _dctSubQuoteCPQtyPrt = new Dictionary<string, List<ATMbyRef>>();
        private ReaderWriterLock _SubQuoteCPQtyPrtLock = new ReaderWriterLock();
        ///QryPrtByRef end

        private ConcurrentDictionary<string, Dictionary<long, string>> _dctConvertToDsp = new ConcurrentDictionary<string, Dictionary<long, string>>();
        private ConcurrentDictionary<string, string> _dctGreeksConvertToDsp = new ConcurrentDictionary<string, string>();

        //自己維護的 QuoteData / GreeksData
        private Dictionary<string, QuoteData> _dctQuoteData = new Dictionary<string, QuoteData>();
        private Dictionary<string, GreeksData> _dctGreeksData = new Dictionary<string, GreeksData>();

        //對應到 API 的 Subscribe
        private Dictionary<string, int> _dctSubQuoteCount = new Dictionary<string, int>();
        private Dictionary<string, int> _dctSubGreeksCount = new Dictionary<string, int>();

        //單次虛擬港需要訂閱的 symbolCode
        private ConcurrentDictionary<string, string> _dctSubcribeQuote = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctSubcribeGreeks = new ConcurrentDictionary<string, string>();

        private string[] GreeksMultiple100 = new string[] { "ImpVol", "PreImpVol", "MIV", "CPIV", "YCloseImpVol", "VIX", "Delta", "BIV", "SIV", "RealLR", "IV-Open", "IV-High", "IV-Low", "IV-AVG" };

        private Dictionary<string, GarviRex.TimeAndSales> dict_HistoryTickData = new Dictionary<string, GarviRex.TimeAndSales>();
        private Dictionary<string, GarviRex.TimeAndSales> dict_matchListData = new Dictionary<string, GarviRex.TimeAndSales>();
        private Dictionary<string, Tuple<GarviRex.PriceByVolume, GarviRex.PriceByVolumeItem>> dict_priceListData = new Dictionary<string, Tuple<GarviRex.PriceByVolume, GarviRex.PriceByVolumeItem>>();

        private Dictionary<string, GarviRex.TimeAndSales> dict_SecGreeks = new Dictionary<string, GarviRex.TimeAndSales>();
        private Dictionary<string, GarviRex.TimeAndSales> dict_SecIv = new Dictionary<string, GarviRex.TimeAndSales>();

        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_minK = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_minGreeks = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_minIv = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_minPCRatio = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_dayK = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_dayGreeks = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_dayIv = new Dictionary<string, GarviRex.TechanicalAnalysis>();
        private Dictionary<string, GarviRex.TechanicalAnalysis> dict_dayPCRatio = new Dictionary<string, GarviRex.TechanicalAnalysis>();

        private decimal quote_tick_time_s = -1;
        private decimal quote_tick_time_f = -1;
        private decimal quote_tick_time_o = -1;
        private Dictionary<string, decimal> dict_quote_tick_time = new Dictionary<string, decimal>();

        private decimal greeks_tick_time_f = -1;
        private decimal greeks_tick_time_o = -1;
        private Dictionary<string, decimal> dict_greeks_tick_time = new Dictionary<string, decimal>();



        /// <summary>
        /// The snapshot caches nest by date, then product, then (for the map types) month or
        /// another key. The four GetSnapshot methods below read them with ContainsKey checks and no
        /// lock.
        /// </summary>
        private Dictionary<string, Dictionary<string, QuoteData>> snap_dict_date_symbol_snap_quote = new Dictionary<string, Dictionary<string, QuoteData>>();
        private Dictionary<string, Dictionary<string, GreeksData>> snap_dict_date_symbol_snap_greeks = new Dictionary<string, Dictionary<string, GreeksData>>();
        //計算ATM的底層
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_underlying = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_underlying_f = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_hot = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, List<string>>> snap_dict_date_product_symbol_list = new Dictionary<string, Dictionary<string, List<string>>>();
        private Dictionary<string, Dictionary<string, List<string>>> snap_dict_date_product_month_list = new Dictionary<string, Dictionary<string, List<string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_month_underlying = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_month_underlying_f = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> snap_dict_date_product_month_symbol = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, int> dict_digit = new Dictionary<string, int>();
        private ConcurrentDictionary<long, string> dict_longToPriceAllDigit = new ConcurrentDictionary<long, string>();

        private ConcurrentDictionary<string, string> dict_underlying_o = new ConcurrentDictionary<string, string>();
        #endregion

        /// <summary>
        /// Instance field initialisers run before the constructor body, so this ini read happens
        /// for every new instance. An absent key yields the "" default.
        /// </summary>
        string ShortDollarGreeks = Util.ReadString("Common", "ShortDollarGreeks", "", Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);

        /// <summary>
        /// Each instance gets its own GUID and short ID for its log lines. The three background
        /// workers are static and are created only by the first instance, which is passed to them
        /// as their owner. Later instances reuse those same workers.
        /// </summary>
        public TCoreQuoteService()
        {
            // Guid.ToString() uses the 8-4-4-4-12 hex form by default, so this keeps the first
            // eight characters: "1b4e28ba-2fa1-..." gives "1b4e28ba".
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));

            ICommonLogsFactory logsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = logsFactory.GetInstance();

            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();

            SetWorkSetAndStore(_serviceGUID);
            if (worker == null)
            {
                worker = new Worker(this);
                worker.Start();
            }

            // The same worker type is started twice, once with false (qUptWorker) and once with
            // true (gkUptWorker). Each runs only if its static field is still null.
            if (qUptWorker == null)
            {
                qUptWorker = new QuoteUpdateWorker(this, false);
                qUptWorker.Start();
            }
            if (gkUptWorker == null)
            {
                gkUptWorker = new QuoteUpdateWorker(this, true);
                gkUptWorker.Start();
            }

            // Of the two parity channels, only the query channel gets a handler here. The result
            // channel is fetched and kept, but nothing in this constructor subscribes to it.
            QryParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatform_QueryParityByRef);
            QryParityByRefPlatform.Subscribe(QueryParityByRef);

            RtnParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatform_ResultParityByRef);

            LoadWidgetOKPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatform_LoadWidgetOK);
            LoadWidgetOKPlatform.Subscribe(OnLoadWidgetOK);


            _logManager.Info($"[{_shortID}] TCoreQuoteService Created _serviceGUID[{_serviceGUID}]");
        }

        private void OnLoadWidgetOK(object obj)
        {
        }

        /// <summary>
        /// Handles user-config callbacks from the quote API. After the login-status reply, it
        /// subscribes to and queries three config names, each with function code 2. Each later
        /// reply for those names that starts with "2" is parsed and merged key by key into
        /// IGobalSetting, so keys missing from a reply keep their earlier values. Any exception,
        /// including a JSON error, is logged and that reply is dropped.
        /// </summary>
        private void _quoteApi_OnUserConfigUpdate(string strQueryName, string strData)
        {
            try
            {
                _logManager.Debug(this, "[_quoteApi_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);
                if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
                {
                    _quoteApi.SubUserConfig("BreakRefMultiple", 2);
                    _quoteApi.QueryUserConfig("BreakRefMultiple", 2);
                    _quoteApi.SubUserConfig("BreakRefPercent", 2);
                    _quoteApi.QueryUserConfig("BreakRefPercent", 2);
                    _quoteApi.SubUserConfig("TASPriceLimit", 2);
                    _quoteApi.QueryUserConfig("TASPriceLimit", 2);

                }
                else if (strQueryName == "BreakRefMultiple")
                {
                    if (strData.StartsWith("2"))
                    {
                        // Collapsing "||" to "|" lets both separators work: "2||{"A":3}" becomes
                        // "2|{"A":3}", and element [1] is the JSON text {"A":3}. A reply with no
                        // '|' throws on [1], and the outer handler catches it.
                        string realData = strData.Replace("||", "|").Split('|')[1];
                        Dictionary<string, int> mutipleDic = JsonConvert.DeserializeObject<Dictionary<string, int>>(realData);
                        if (mutipleDic != null)
                        {
                            foreach (var k in mutipleDic.Keys)
                            {
                                // Assigning through the indexer adds new keys and overwrites
                                // existing ones; this code never clears the dictionary.
                                _gobalSetting.BreakRefMultiple[k] = mutipleDic[k];
                            }
                        }
                    }
                }
                else if (strQueryName == "BreakRefPercent")
                {
                    if (strData.StartsWith("2"))
                    {
                        string realData = strData.Replace("||", "|").Split('|')[1];
                        Dictionary<string, decimal> percentDic = JsonConvert.DeserializeObject<Dictionary<string, decimal>>(realData);
                        if (percentDic != null)
                        {
                            foreach (var k in percentDic.Keys)
                            {
                                _gobalSetting.BreakRefPercent[k] = percentDic[k];
                            }
                        }
                    }
                }
                else if (strQueryName == "TASPriceLimit")
                {
                    if (strData.StartsWith("2"))
                    {
                        string realData = strData.Replace("||", "|").Split('|')[1];
                        Dictionary<string, string> limitDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(realData);
                        if (limitDic != null)
                        {
                            foreach (var k in limitDic.Keys)
                            {
                                // The inner try makes a bad entry, such as a null value, skip only
                                // that key rather than the rest of the reply.
                                try
                                {
                                    // Each value has the form "price,quantity", so "101.5,20"
                                    // gives {101.5, 20}. Fields after the second are ignored, and
                                    // a value that fails to parse leaves the key's earlier entry
                                    // in place.
                                    string[] vArr = limitDic[k].Split(',');
                                    decimal p, q;
                                    if (vArr.Length > 1 && decimal.TryParse(vArr[0], out p) && decimal.TryParse(vArr[1], out q))
                                    {
                                        // Values are replaced, so every repeated reply for the
                                        // same key leaves only its latest price/quantity pair.
                                        _gobalSetting.TASPriceLimit[k] = new List<decimal>() { p, q };
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }



            }
            catch (Exception exception)
            {
                Logger.Exception(this, exception);
            }

        }

        private void _quoteApi_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
        }

        /// <summary>
        /// Only calls Init. The connection to the quote API starts later, when the I4_SystemReady
        /// message reaches OnFrameworkMessageEx.
        /// </summary>
        public void Initialize()
        {
            _logManager.Info($"[{_shortID}] TCoreQuoteService Initialize");
            Init();
        }

        /// <summary>
        /// Dispatches framework broadcasts by Group name. A classification update runs on its own
        /// new thread, so the sender is not blocked. System-ready triggers Connect on a thread-pool
        /// continuation after a 100 ms delay, and its exceptions are logged rather than thrown.
        /// Other groups are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "QuoteAPI_OnSymbolClassificationsUpdate")
            {
                new Thread(() => QuoteAPI_OnSymbolClassificationsUpdate()).Start();
                return;
            }
            if (Group.ToString() == "I4_SystemReady")
            {
                Task.Delay(100).ContinueWith(x =>
                {
                    try
                    {
                        Connect(_quoteApi);
                    }
                    catch (Exception exception)
                    {
                        _logManager.Error(this, exception);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the cached List itself, not a copy, so a caller that changes it also changes the
        /// snapshot cache. Returns null when the date or product is unknown.
        /// </summary>
        public List<string> GetSnapshotSymbolList(string date, string product)
        {
            if (snap_dict_date_product_symbol_list.ContainsKey(date) && snap_dict_date_product_symbol_list[date].ContainsKey(product))
            {
                return snap_dict_date_product_symbol_list[date][product];
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetSnapshotSymbolList, applied to the month lists, and likewise
        /// returns the cached List itself.
        /// </summary>
        public List<string> GetSnapshotMonthList(string date, string product)
        {
            if (snap_dict_date_product_month_list.ContainsKey(date) && snap_dict_date_product_month_list[date].ContainsKey(product))
            {
                return snap_dict_date_product_month_list[date][product];
            }
            return null;
        }

        /// <summary>
        /// All three keys must exist: a known date and product with an unknown month still returns
        /// null. It reads only snap_dict_date_product_underlying, not the _f variant.
        /// </summary>
        public string GetSnapshotUnderlying(string date, string product, string month)
        {
            if (snap_dict_date_product_underlying.ContainsKey(date) && snap_dict_date_product_underlying[date].ContainsKey(product) && snap_dict_date_product_underlying[date][product].ContainsKey(month))
            {
                return snap_dict_date_product_underlying[date][product][month];
            }
            return null;
        }

        /// <summary>
        /// Unlike the two list getters, this builds a new List from the hot-month map's values. The
        /// map keys are dropped, callers cannot change the cache through the result, and the order
        /// follows Dictionary value enumeration.
        /// </summary>
        public List<string> GetSnapshotHotMonth(string date, string product)
        {
            if (snap_dict_date_product_hot.ContainsKey(date) && snap_dict_date_product_hot[date].ContainsKey(product))
            {
                return snap_dict_date_product_hot[date][product].Values.ToList();
            }
            return null;
        }

        /// <summary>
        /// Forwards the arguments unchanged to the quote API, so _quoteApi must already be assigned
        /// when this is called.
        /// </summary>
        public void SetUserConfig(string Name, int FuncCode, string JsonDataString)
        {
            _quoteApi.SetUserConfig(Name, FuncCode, JsonDataString);
        }

    }
}
