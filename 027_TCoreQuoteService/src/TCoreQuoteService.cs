/*
 * Rebuilds the service's shared symbol catalogue from the quote API's classification tree and
 * tells subscribers when it is ready. QuoteAPI_OnSymbolClassificationsUpdate schedules
 * LoadAllSymbolInfos on a background task. That method takes the write side of
 * readerWriterLockSlim, clears the lookup maps, and hands each classification source to
 * LoadFutures, LoadOption or LoadStock. Each loader asks _quoteApi one level deeper per call,
 * builds ExchangeInfo and ClassTypeInfo objects, creates symbols through CreateSymbolInfoBase and
 * registers classes under composite keys. ServiceReady handlers then run, followed by the platform
 * event and SymbolInfoUpdate.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        #region const

        /// <summary>
        /// Default classification names for futures, options and stocks. LoadAllSymbolInfos uses
        /// them as load names when Master2_Classification is empty, and as the kind prefixes it
        /// matches when that setting is present.
        /// </summary>
        private const string Futures_Symbol_Source = "FUT";

        private const string Option_Symbol_Source = "OPT";

        private const string Stock_Symbol_Source = "STK";

        #region SymbolInfoService

        /// <summary>
        /// Static lock shared by every instance. LoadAllSymbolInfos holds its write side while it
        /// clears and refills the maps below, so any code taking the read side waits until a
        /// rebuild finishes.
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Symbol-row codes that LoadOption treats as virtual groupings rather than real symbols.
        /// Each gets its own virtual ClassTypeInfo, and the HOT, HOT1 and HOT2 rows also set month
        /// fields on the real class.
        /// </summary>
        private static readonly HashSet<string> virtualKeywords = new HashSet<string> { "BID", "ASK", "HOT", "HOT1", "HOT2" };

        private static readonly HashSet<string> indexKeywords = new HashSet<string> { "C", "P", "D", "I" };

        /// <summary>
        /// Exchanges grouped by symbol type. Each loader adds an ExchangeInfo only after that
        /// exchange's class loop has finished without an exception.
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ExchangeInfo>> symbolTypeExchangeInfosMap = new Dictionary<SymbolType, HashSet<ExchangeInfo>>();

        private static readonly Dictionary<string, HashSet<ExchangeInfo>> classifyExchangeInfosMap = new Dictionary<string, HashSet<ExchangeInfo>>();

        /// <summary>
        /// Classes grouped by symbol type. Only LoadFutures and LoadOption fill it; stock classes
        /// and virtual option classes are not added.
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ClassTypeInfo>> symbolTypeClassInfosMap = new Dictionary<SymbolType, HashSet<ClassTypeInfo>>();

        /// <summary>
        /// Class lookup by composite key from GetClassTypeInfoKey: exchange code, class code and
        /// symbol type, plus the classification name for the extra futures key. The first class
        /// stored under a key is kept, and later ones are at most logged.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ClassTypeInfo> exchangeCodeClassInfosMap = new ConcurrentDictionary<string, ClassTypeInfo>();

        private static readonly Dictionary<string, ClassTypeInfo> symbolClassInfoMap = new Dictionary<string, ClassTypeInfo>();
        //專門放置商品檔為Key Value是SymbolInfo
        private static readonly Dictionary<string, SymbolInfoBase> allSymbolMap = new Dictionary<string, SymbolInfoBase>();

        /// <summary>
        /// Cleared at the start of every load together with the maps above.
        /// </summary>
        private static readonly HashSet<string> hotMonthHashSet = new HashSet<string>();

        private static readonly Dictionary<string, string> adjDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Control characters used as separators in the API's classification text: code 21 between
        /// rows, 22 between columns and 17 as the symbol separator.
        /// </summary>
        private static readonly string TCORE_ROWS_SPLIT_CHAR = ((char)21).ToString();

        private static readonly string TCORE_COLUMNS_SPLIT_CHAR = ((char)22).ToString();

        private static readonly string TCORE_SYMBOL_SPLIT_CHAR = ((char)17).ToString();

        private const string OPTION_TYPE_C = "C";

        private const string OPTION_TYPE_P = "P";

        private const string SYMBOL_TYPE_S = "S";

        private const string SYMBOL_TYPE_F = "F";

        private const string SYMBOL_TYPE_O = "O";

        /// <summary>
        /// Single-element arrays so each separator can be passed to the string-array overload of
        /// String.Split without building an array per call.
        /// </summary>
        private static readonly string[] TCoreSymbolSplitCharArray = { TCORE_SYMBOL_SPLIT_CHAR };

        private static readonly string[] TCoreRowsSplitCharArray = { TCORE_ROWS_SPLIT_CHAR };

        private static readonly string[] TCoreColumnsSplitCharArray = { TCORE_COLUMNS_SPLIT_CHAR };

        #endregion

        #endregion

        #region event

        /// <summary>
        /// Custom accessors ensure a handler added after the catalogue is ready is still told. The
        /// add accessor stores the handler under serviceReadyEventLock, then calls it at once on
        /// the subscribing thread if IsSymbolInfoServiceReady is already true.
        /// </summary>
        public event Action ServiceReady
        {
            add
            {
                lock (serviceReadyEventLock)
                {
                    serviceReady += value;
                }


                // During a reload the flag is false, so a handler added then is not called here;
                // it is called instead when LoadAllSymbolInfos invokes serviceReady at the end of
                // that load.
                if (IsSymbolInfoServiceReady == false) return;

                // Combining a null handler above leaves the delegate unchanged, but invoking it
                // here would throw, hence the check.
                if (value == null) return;
                value(); // call service
            }
            remove
            {
                // Removal takes the same lock as add, so concurrent subscribe and unsubscribe
                // calls cannot overwrite each other's delegate update.
                lock (serviceReadyEventLock)
                {
                    serviceReady -= value;
                }
            }
        }

        /// <summary>
        /// Raised only after a background reload started by QuoteAPI_OnSymbolClassificationsUpdate
        /// completes, and after the platform event is published. LoadAllSymbolInfos itself never
        /// raises it.
        /// </summary>
        public event Action SymbolInfoUpdate;

        /// <summary>
        /// Plain unsynchronised flag. LoadAllSymbolInfos sets it false under the write lock before
        /// clearing the maps and true after loading, even when no symbol was found. It stays false
        /// if an exception escapes the load.
        /// </summary>
        public bool IsSymbolInfoServiceReady
        {
            get { return isSymbolInfoServiceReayd; }
            set { isSymbolInfoServiceReayd = value; }
        }

        #endregion

        /// <summary>
        /// Shared by all instances and published once per completed, non-faulted reload in
        /// QuoteAPI_OnSymbolClassificationsUpdate.
        /// </summary>
        private static readonly IEventPlatform symbolInfoUpdateEventPlatform;

        //期貨專屬
        private static readonly Regex exchangeRegex = new Regex(@"^(?<ClassifyCode>([\w]+._[\w]+.[\w]+.[\w]+))\^?(?<exch>([\w]+).?)");

        //期貨專屬
        private static readonly Regex symbolCodeRegex = new Regex(@"$((?<ClassifyCode>([\w]+._[\w]+.[\w]+.[\w]+))\.(?<exch>([\w]+[0-9]{4}))\^?(?<firstExch>([A-Za-z0-9]+))\.?(?<opt_Type>(OFT[0-9]{2}))\.([\w]+.[\w]+.[\w]+.[\w]+))");

        #region application const stuff

        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";

        private const string APPINFO_FILE_NAME = "AppInfo.xml";

        private const string PROPERTY_ENTRY = "property";

        // Enable modifier use
        private const string GET_SYSTEMNAME = "TCSystemName";
        private const string GET_TCHOSTADDRESS = "TCHostAddress";
        private const string GET_SERVICE_KEY = "ServiceKey";
        private const string GET_APP_ID = "APPID";
        private const string GET_APP_NAME = "APPNAME";
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";
        private const string GET_WEB_URL = "WEBURL";
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        #endregion

        private static XmlDictionary _xmlAppInfo_;

        private static XmlDictionary _xmlPermanentData_;

        public static string TCSystemName;

        //0 使用訂閱前3檔 1.使用訂閱全部
        private static int _connectType_;

        /// <summary>
        /// API object every loader queries. GetSymbolClassifications takes a classification name
        /// and four path codes; leaving the trailing codes empty asks for the children of the path
        /// given so far.
        /// </summary>
        private static GarviRex.LormeLinAPIEx _quoteApi;

        private static bool _isConnected;

        private static int _nLoginType;

        /// <summary>
        /// When equal to "TW", the duplicate-class-key error logs are skipped. LoadFutures and
        /// LoadOption also skip their per-level debug dumps.
        /// </summary>
        private static string VersionType;

        private static ReaderWriterLock _coverterLock_ = new ReaderWriterLock();

        private static Dictionary<string, decimal> _convertDict_ = new Dictionary<string, decimal>();

        private static ConcurrentDictionary<string, bool> m_mapHoliday = new ConcurrentDictionary<string, bool>();

        private ICommonLogs _logManager;

        private string _quoteWorkSetID;

        private string _quoteStoreID;

        private string _quoteHistoryWorkSetID;

        private string _quoteHistoryStoreID;

        private IDedicatedEventServiceFactory _dsFactor;

        private IMassiveEventService _quoteWorkSet;

        private IMassiveEventService _quoteHistoryWorkSet;

        private IDedicatedEventService _quoteStore;

        private IDedicatedEventService _quoteHistoryStore;

        protected IEventPlatform QryParityByRefPlatform;

        protected IEventPlatform RtnParityByRefPlatform;

        private IEventPlatform LoadWidgetOKPlatform;

        private IEventPlatformFactory _eventPlatformFactory;

        private static GarviRex.DataParameters dataParam;

        private static ConcurrentDictionary<string, string> _QuoteUpdateDicct_ = new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> _GreeksUpdateDicct_ = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Backing delegate for ServiceReady. LoadAllSymbolInfos invokes it after every load, once
        /// the write lock has been released.
        /// </summary>
        private Action serviceReady;

        private bool isSymbolInfoServiceReayd;

        private static ConcurrentQueue<QueueObject> SubUnsubQueue = new ConcurrentQueue<QueueObject>();

        private static Worker worker;

        private static QuoteUpdateWorker qUptWorker;

        private static QuoteUpdateWorker gkUptWorker;

        /////////////////////////////////////////////////////特化///////////////////////////////////////////////////////////
        //{設計構想}

        // step1.分類(grk, q) ,步驟2. (grk-->grkQueue, grkToObj, grkModified)

        //分類
        private static List<string> grkUptQueue;

        private static ConcurrentDictionary<string, object> grkUptToObj;

        private static Dictionary<string, List<string>> grkUptModified;

        ///////////////////////////////報價處理//////////////////////////
        //分類

        private static List<string> quoteUptQueue;

        private static ConcurrentDictionary<string, object> quoteUptToObj;

        private static Dictionary<string, List<string>> quoteUptModified;

        private static ConcurrentDictionary<string, int> quoteSymbolToType;

        private static ConcurrentQueue<GarviRex.TimeAndSalesItem> queueTimeAndSalesItem = new ConcurrentQueue<GarviRex.TimeAndSalesItem>();

        private static ConcurrentQueue<GarviRex.TechanicalAnalysisItem> queueTechanicalAnalysisItem = new ConcurrentQueue<GarviRex.TechanicalAnalysisItem>();

        private static IGobalSetting _gobalSetting;

        //1.標記是否為報單的程式,若是true, 需要訂閱系統所有key,若是false,則依需求訂閱即可(參考常數 ServerName)
        private bool bSingleWidgetApp;

        /// <summary>
        /// The log type
        /// </summary>
        private int logType;





        #region 更新小數位數

        private static int frac_Greeks;
        private static int frac_Delta;
        private static int frac_Gamma;
        private static int frac_Theta;
        private static int frac_Vega;
        private static int frac_Rho;
        private static int frac_IV;
        private static int frac_TV;
        private static Dictionary<string, string> dict_ProductCurrency;

        #endregion

        /// <summary>
        /// Win32函數：設置系統DLL搜索路徑
        /// </summary>
        /// <param name="lpPathName">目錄</param>
        /// <returns>成功返回true，失敗返回false</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// 為了支持AnyCPU編譯環境，所以要加這個
        /// </summary>
        /// <param name="TCorePath">c core的路徑</param>
        /// <param name="DllName">dll名</param>
        /// <returns>dll實例，注意是 COM 而不是 CsQuoteAPI </returns>
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        public static bool isReachMaxSubCount;
        #region SG特化
        //需求,一次沒訂到的key丟進來
        private static ConcurrentQueue<string> quoteQueueU;
        private static ConcurrentDictionary<string, object> quoteObjU;
        private static ConcurrentDictionary<string, int> qSymbolToTypeU;
        private static ConcurrentDictionary<string, Dictionary<int, int>> qOptUpdField;
        private static ConcurrentQueue<string> grkQueueU;
        private static ConcurrentDictionary<string, object> grkObjU;
        private static ConcurrentDictionary<string, Dictionary<string, string>> grkGreeksUpdField;

        #endregion

        #region SymbolInfoService 載入

        /// <summary>
        /// Returns as soon as the reload is scheduled. The outer catch only covers scheduling
        /// failures, because errors inside the load surface through the continuation's task.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                _logManager.Info(string.Format("[{0}] SymbolInfoService QuoteAPI_OnSymbolClassificationsUpdate", _shortID));

                // The reload runs on a thread-pool task so this callback returns at once. A
                // faulted load is logged, and the platform event and SymbolInfoUpdate fire only
                // when the load completed.
                Task.Factory.StartNew(() => LoadAllSymbolInfos()).ContinueWith(task =>
                {
                    try
                    {
                        // A faulted task carries an AggregateException wrapping whatever escaped
                        // LoadAllSymbolInfos, for example a failure in a loader's first top-level
                        // API call.
                        if (task.IsFaulted)
                        {
                            _logManager.Error(this, task.Exception);
                            return;
                        }

                        symbolInfoUpdateEventPlatform.Publish();

                        if (SymbolInfoUpdate != null)
                        {
                            _logManager.Info(string.Format("[{0}] SymbolInfoService QuoteAPI_OnSymbolClassificationsUpdate SymbolInfoUpdate.Invoke", _shortID));
                            SymbolInfoUpdate();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the catalogue synchronously on the calling thread, and the order of steps
        /// matters. Maps are cleared only after the write lock is taken, readiness is reset before
        /// clearing and restored after loading, and serviceReady runs only after the lock is
        /// released. If anything throws before the flag is set, the finally still frees the lock,
        /// but serviceReady is skipped and the service stays not ready.
        /// </summary>
        private void LoadAllSymbolInfos()
        {
            try
            {
                // Set on every load, before the lock is taken, so the static
                // SymbolInfoBase.SymbolInfoService refers to whichever instance reloaded last.
                SymbolInfoBase.SymbolInfoService = this;
                // A default ReaderWriterLockSlim disallows recursion, so this throws if the same
                // thread already holds this lock in any mode.
                readerWriterLockSlim.EnterWriteLock();
                IsSymbolInfoServiceReady = false;

                // Only these five collections are reset here; the other static maps keep whatever
                // they hold across reloads.
                allSymbolMap.Clear();
                symbolTypeExchangeInfosMap.Clear();
                symbolTypeClassInfosMap.Clear();
                exchangeCodeClassInfosMap.Clear();
                hotMonthHashSet.Clear();

                // Lists the classification names to load as comma-separated KIND:name pairs. When
                // it is empty, the three default sources load in futures, options, stocks order.
                string classification = Func.GetAppGlobalPermanentData("Master2_Classification", "", false);
                if (string.IsNullOrEmpty(classification))
                {
                    LoadFutures(Futures_Symbol_Source);
                    LoadOption(Option_Symbol_Source);
                    LoadStock(Stock_Symbol_Source);
                }
                else
                {
                    // Example: "FUT:A,OPT:B,XYZ:C,STK" loads futures from A, then options from B.
                    // XYZ:C has an unknown kind and STK has no name, so both are skipped. Pairs
                    // load in string order, and a repeated pair loads twice.
                    foreach (string item in classification.Split(','))
                    {
                        // Extra colons are ignored, so "FUT:A:x" still loads A.
                        string[] pair = item.Split(':');
                        if (pair.Length > 1)
                        {
                            if (pair[0] == Futures_Symbol_Source)
                            {
                                LoadFutures(pair[1]);
                            }
                            else if (pair[0] == Option_Symbol_Source)
                            {
                                LoadOption(pair[1]);
                            }
                            else if (pair[0] == Stock_Symbol_Source)
                            {
                                LoadStock(pair[1]);
                            }
                        }
                    }
                }

                // An empty catalogue is only logged. The service is still marked ready below and
                // handlers still run.
                if (allSymbolMap.Count == 0)
                {
                    _logManager.Error(string.Format("[{0}] SymbolInfoService loadsymbol no data.", _shortID));
                }

                IsSymbolInfoServiceReady = true;
            }
            finally
            {
                // Checked because EnterWriteLock can fail before the lock is held. Exiting a lock
                // that is not held would throw and hide the original error.
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }

            try
            {
                // Runs outside the lock so handlers can take the read side without a recursion
                // exception. A throwing handler stops the rest of the invocation list, and that
                // exception is only logged.
                if (serviceReady != null)
                {
                    serviceReady();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Loads stock classifications three levels deep: exchanges, their classes, and the symbols
        /// of each class. Only here is the exchange explicitly typed as SymbolType.Stock. Classes
        /// are not added to symbolTypeClassInfosMap, and only the three-part class key is built.
        /// </summary>
        private void LoadStock(string loadName)
        {
            // This top-level call sits outside the per-exchange try, as in the other two loaders.
            // A failure here propagates to LoadAllSymbolInfos and aborts the whole load.
            string result = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + result);

            // Each exchange has its own try. An error abandons the rest of that exchange, is
            // logged, and moves on to the next exchange without writing the timing log.
            foreach (Tuple<string, string> exchangeRow in GetRowData(GetRows(result)))
            {
                DateTime startTime = DateTime.Now;
                try
                {
                    ExchangeInfo exchangeInfo = new ExchangeInfo
                    {
                        OriCode = exchangeRow.Item1,
                        Code = exchangeRow.Item1,
                        Name = exchangeRow.Item2,
                        ClissifyName = loadName,
                        SymbolType = SymbolType.Stock
                    };

                    // Second level: the exchange's classes, requested by passing the exchange
                    // code.
                    foreach (Tuple<string, string> classRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, string.Empty, string.Empty, string.Empty))))
                    {
                        // Created with a placeholder ExchangeInfo, so while its symbols are
                        // created below, the class still points at that placeholder. The real
                        // exchange is attached only after the symbol loop.
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo
                        {
                            Code = classRow.Item1,
                            Name = classRow.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = new ExchangeInfo()
                        };
                        // Registered in both the set and the dictionary keyed by class code; a
                        // repeated class code overwrites the dictionary entry.
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        exchangeInfo.ClassTypeDictionary[classRow.Item1] = classTypeInfo;

                        foreach (Tuple<string, string> symbolRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, string.Empty, string.Empty))))
                        {
                            CreateSymbolInfoBase(symbolRow.Item1, "", symbolRow.Item2, exchangeInfo, classTypeInfo);
                        }

                        classTypeInfo.ExchangeInfo = exchangeInfo;

                        // Key made of exchange code, class code and the class's symbol type text.
                        // The first class is kept, and a later duplicate is logged unless
                        // VersionType is "TW".
                        string key = GetClassTypeInfoKey(exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap[key] = classTypeInfo;
                        }
                        else if (VersionType != "TW")
                        {
                            _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + key, _shortID));
                        }
                    }

                    // Reached only if every class of this exchange loaded without error; an
                    // exchange whose loop threw never appears in symbolTypeExchangeInfosMap.
                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchangeRow.Item1, ex);
                    continue;
                }

                // Covers every API call made for this exchange.
                double elapsedSeconds = DateTime.Now.Subtract(startTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " 耗時(s):" + elapsedSeconds.ToString());
            }

            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        /// <summary>
        /// Loads futures classifications up to five levels: exchanges, classes, symbols, months and
        /// contracts, creating a symbol entry at each of the last three. It also filters spread
        /// exchanges, renames exchanges of the TEST_SPREAD classification, and derives a spread
        /// code for classes whose symbols contain '^'.
        /// </summary>
        private void LoadFutures(string loadName)
        {
            string result = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + result);

            foreach (Tuple<string, string> exchangeRow in GetRowData(GetRows(result)))
            {
                DateTime startTime = DateTime.Now;
                try
                {
                    // Read again for every exchange row. Codes containing "_SPREAD" are skipped
                    // unless the system name starts with "mctrader" or the setting differs from
                    // "0". The name test runs first, so a null TCSystemName throws for every
                    // exchange row and the catch drops each one.
                    string enableSpread = Func.GetAppGlobalPermanentData("EnableSpreadClassification", "0", false);
                    if (!TCSystemName.StartsWith("mctrader") && enableSpread == "0" && exchangeRow.Item1.Contains("_SPREAD"))
                    {
                        continue;
                    }

                    string exchangeCode = exchangeRow.Item1;
                    string exchangeName = exchangeRow.Item2;
                    // The name falls back to the code before any suffix is added, so TEST_SPREAD
                    // exchanges always end up with a non-empty name.
                    if (string.IsNullOrEmpty(exchangeName))
                    {
                        exchangeName = exchangeCode;
                    }
                    // Only Code and Name get the "(Spread)" suffix. OriCode keeps the raw code,
                    // which every later API call uses, while the suffixed Code goes into the class
                    // keys.
                    if (loadName == "TEST_SPREAD")
                    {
                        exchangeCode += "(Spread)";
                        exchangeName += "(Spread)";
                    }

                    // Reset for each class, and stays empty until a symbol containing '^' is met
                    // in that class.
                    string spreadCode = "";

                    ExchangeInfo exchangeInfo = new ExchangeInfo
                    {
                        OriCode = exchangeRow.Item1,
                        Code = exchangeCode,
                        Name = exchangeName,
                        ClissifyName = loadName
                    };

                    result = _quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, string.Empty, string.Empty, string.Empty);
                    if (VersionType != "TW")
                    {
                        _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " " + result);
                    }

                    foreach (Tuple<string, string> classRow in GetRowData(GetRows(result)))
                    {
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo
                        {
                            Code = classRow.Item1,
                            Name = classRow.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchangeInfo
                        };
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        exchangeInfo.ClassTypeDictionary[classRow.Item1] = classTypeInfo;
                        CheckVirtualAndIndex(classTypeInfo, classRow.Item1);
                        spreadCode = "";

                        result = _quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, string.Empty, string.Empty);
                        if (VersionType != "TW")
                        {
                            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " " + classRow.Item1 + result);
                        }

                        // Symbol rows of this class; each becomes a symbol entry before its months
                        // are requested.
                        foreach (Tuple<string, string> symbolRow in GetRowData(GetRows(result)))
                        {
                            CreateSymbolInfoBase(symbolRow.Item1, "", symbolRow.Item2, exchangeInfo, classTypeInfo);

                            // A '^' marks a two-leg symbol, and the class code is replaced by a
                            // code built from both legs. Example: "A.B.C.D.E^F.G" splits into
                            // "A.B.C.D.E" and "F.G", giving "D" + "^" + "F" = "D^F". A first leg
                            // with fewer than four dot parts throws, and the whole exchange is
                            // dropped. When several such symbols exist, the last one decides the
                            // code.
                            if (symbolRow.Item1.Contains("^"))
                            {
                                string[] legs = symbolRow.Item1.Split('^');
                                spreadCode = legs[0].Split('.')[3] + "^" + legs[1].Split('.')[0];
                                classTypeInfo.Code = spreadCode;
                            }

                            // Months are requested with the symbol code, and contracts with the
                            // month code as well. Both levels create symbol entries under the same
                            // class.
                            foreach (Tuple<string, string> monthRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, string.Empty))))
                            {
                                CreateSymbolInfoBase(monthRow.Item1, "", monthRow.Item2, exchangeInfo, classTypeInfo);

                                foreach (Tuple<string, string> contractRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, monthRow.Item1))))
                                {
                                    CreateSymbolInfoBase(contractRow.Item1, "", contractRow.Item2, exchangeInfo, classTypeInfo);
                                }
                            }
                        }

                        // Stored after the symbol loop, so the set holds the class with its final
                        // code, possibly the spread code.
                        if (!symbolTypeClassInfosMap.ContainsKey(classTypeInfo.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classTypeInfo.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classTypeInfo.SymbolType].Add(classTypeInfo);

                        string key = GetClassTypeInfoKey(exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        // When a spread symbol was met, the key uses spreadCode, e.g. the exchange
                        // code with "D^F" instead of the original class code.
                        if (!string.IsNullOrEmpty(spreadCode))
                        {
                            key = GetClassTypeInfoKey(exchangeInfo.Code, spreadCode, classTypeInfo.SymbolType.ToString());
                        }

                        if (exchangeCodeClassInfosMap.ContainsKey(key) && VersionType != "TW")
                        {
                            _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + key, _shortID));
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap[key] = classTypeInfo;
                        }

                        // Second, four-part key that also includes the classification name, so the
                        // same exchange and class loaded under different classifications can each
                        // be found. Again the first entry wins, here without any log.
                        string classifyKey = GetClassTypeInfoKey(exchangeInfo.ClissifyName, exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        if (!exchangeCodeClassInfosMap.ContainsKey(classifyKey))
                        {
                            exchangeCodeClassInfosMap[classifyKey] = classTypeInfo;
                        }
                    }

                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchangeRow.Item1, ex);
                    continue;
                }

                double elapsedSeconds = DateTime.Now.Subtract(startTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " 耗時(s):" + elapsedSeconds.ToString());
            }

            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        /// <summary>
        /// Loads option classifications: exchanges, classes, then for each symbol row either a
        /// virtual grouping or a real symbol with its months and strikes. For real symbols, the
        /// month and strike levels pass the symbol's own code as the second argument of
        /// CreateSymbolInfoBase. The futures and stock loaders always pass an empty string there.
        /// </summary>
        private void LoadOption(string loadName)
        {
            string result = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + result);

            foreach (Tuple<string, string> exchangeRow in GetRowData(GetRows(result)))
            {
                DateTime startTime = DateTime.Now;
                try
                {
                    ExchangeInfo exchangeInfo = new ExchangeInfo
                    {
                        OriCode = exchangeRow.Item1,
                        Code = exchangeRow.Item1,
                        Name = exchangeRow.Item2,
                        ClissifyName = loadName
                    };

                    result = _quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, string.Empty, string.Empty, string.Empty);
                    if (VersionType != "TW")
                    {
                        _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " " + result);
                    }

                    foreach (Tuple<string, string> classRow in GetRowData(GetRows(result)))
                    {
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo
                        {
                            Code = classRow.Item1,
                            Name = classRow.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchangeInfo
                        };
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        exchangeInfo.ClassTypeDictionary[classRow.Item1] = classTypeInfo;

                        result = _quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, string.Empty, string.Empty);
                        if (VersionType != "TW")
                        {
                            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " " + classRow.Item1 + result);
                        }

                        foreach (Tuple<string, string> symbolRow in GetRowData(GetRows(result)))
                        {
                            if (virtualKeywords.Contains(symbolRow.Item1))
                            {
                                // Shares the real class's code and name but is marked virtual. It
                                // is stored in the exchange dictionary under the keyword, e.g.
                                // "HOT", so it does not replace the real class entry keyed by
                                // class code.
                                ClassTypeInfo virtualClassTypeInfo = new ClassTypeInfo
                                {
                                    Code = classRow.Item1,
                                    Name = classRow.Item2,
                                    ClissifyName = loadName,
                                    ExchangeInfo = exchangeInfo,
                                    IsVirtual = true,
                                    VirtualString = symbolRow.Item1
                                };
                                exchangeInfo.ClassTypeInfoHashSet.Add(virtualClassTypeInfo);
                                exchangeInfo.ClassTypeDictionary[symbolRow.Item1] = virtualClassTypeInfo;

                                // Contracts beneath a virtual row are created under the virtual
                                // class, not the real one.
                                foreach (Tuple<string, string> monthRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, string.Empty))))
                                {
                                    foreach (Tuple<string, string> contractRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, monthRow.Item1))))
                                    {
                                        // The fifth dot-separated part of the contract code is
                                        // taken as the month, e.g. "A.B.C.D.E" gives "E"; a code
                                        // with fewer than five parts throws and the exchange is
                                        // dropped. HOT and HOT1 both write HOT, and when several
                                        // contracts are read, the last one wins.
                                        string hotMonth = contractRow.Item1.Split('.')[4];
                                        CreateSymbolInfoBase(contractRow.Item1, "", contractRow.Item2, exchangeInfo, virtualClassTypeInfo);

                                        if (symbolRow.Item1 == "HOT" || symbolRow.Item1 == "HOT1")
                                        {
                                            classTypeInfo.HOT = hotMonth;
                                        }
                                        else if (symbolRow.Item1 == "HOT2")
                                        {
                                            classTypeInfo.HOT2 = hotMonth;
                                        }
                                    }
                                }
                                // Virtual rows create no entry for the row itself and are never
                                // registered in symbolTypeClassInfosMap or in the class-key map.
                                continue;
                            }

                            CreateSymbolInfoBase(symbolRow.Item1, "", symbolRow.Item2, exchangeInfo, classTypeInfo);

                            foreach (Tuple<string, string> monthRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, string.Empty))))
                            {
                                CreateSymbolInfoBase(monthRow.Item1, symbolRow.Item1, monthRow.Item2, exchangeInfo, classTypeInfo);

                                foreach (Tuple<string, string> strikeRow in GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeRow.Item1, classRow.Item1, symbolRow.Item1, monthRow.Item1))))
                                {
                                    CreateSymbolInfoBase(strikeRow.Item1, symbolRow.Item1, strikeRow.Item2, exchangeInfo, classTypeInfo);
                                }
                            }
                        }

                        // Only the real class is registered, under the three-part key. Option
                        // classes get no classification-qualified key, unlike futures.
                        if (!symbolTypeClassInfosMap.ContainsKey(classTypeInfo.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classTypeInfo.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classTypeInfo.SymbolType].Add(classTypeInfo);

                        string key = GetClassTypeInfoKey(exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        if (exchangeCodeClassInfosMap.ContainsKey(key) && VersionType != "TW")
                        {
                            _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + key, _shortID));
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap[key] = classTypeInfo;
                        }
                    }

                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    // There is no continue here, so unlike the other loaders the timing is logged
                    // even for a failed exchange. That exchange is still left out of
                    // symbolTypeExchangeInfosMap.
                    _logManager.Error("ISymbolInfoService LoadOption() Error. Classify = " + loadName + " Exchange = " + exchangeRow.Item1, ex);
                }

                double elapsedSeconds = DateTime.Now.Subtract(startTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchangeRow.Item1 + " 耗時(s):" + elapsedSeconds.ToString());
            }

            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        #endregion
    }






}
