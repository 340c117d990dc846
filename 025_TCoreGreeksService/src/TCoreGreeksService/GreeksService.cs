/*
 * Connects the application to two COM quote APIs whose install folder is found through the
 * registry, and forwards greeks settings, subscriptions and spread edits to them. The constructor
 * works out the system name, adding a _SIM suffix in simulation sessions. When the framework
 * reports that the system is ready, both static API objects are connected in turn under a shared
 * lock. Each spread edit is copied field by field into a Spread object and sent to the advanced
 * API. If that API has not yet reported a connection, the edit is queued, and the command-message
 * callback replays the queue on a worker thread. Because both API objects are static, every
 * instance of the service shares them.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TCoreGreeksService.Properties;
using LormeLinAdvAPILib;
using GarviRex;
using I4Framework;

namespace TCoreGreeksService
{
    partial class GreeksService : IGreeksService, IDisposable
    {
        #region 宣告
        /// <summary>
        /// Static, so every instance sees the name set by the most recent constructor call. The
        /// name is used both in the registry lookup and in the Connect call.
        /// </summary>
        private static string _systemName_ = "AlgoMaster64UAT";

        //常數宣告
        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";     //通用參數設定檔名稱
        private const string PROPERTY_ENTRY = "property";                                   //通用參數設定Entry書鍵
        /// <summary>
        /// Key passed to Func.GetAppGlobalPermanentData to read the base system name.
        /// </summary>
        private const string GET_SYSTEMNAME = "TCSystemName";                               //通用參數設定TCSystemName
        /// <summary>
        /// Passed as the connection type when the quote API is connected.
        /// </summary>
        private const int CONNECT_TYPE = 0;

        //私有變數
        private static QuoteAdvAPI GS_quoteAdvAPI = null;
        /// <summary>
        /// Both API objects are static and shared by all instances. SetCustomGreekSetting,
        /// EditSpread and RemoveSpread return early while the advanced one is null.
        /// </summary>
        private static LormeLinAPIEx GS_quoteAPIEx = null;
        /// <summary>
        /// Locked around the connect sequence, so it cannot overlap with any other code that locks
        /// on this object.
        /// </summary>
        private static object loadapi = new object();

        /// <summary>
        /// Set to true only in QuoteAdvAPI_OnCommandMsg, on message type 2 with code 1. Until then,
        /// EditSpread queues its input instead of sending it.
        /// </summary>
        private static bool _bAdvAPIConnected = false;
        /// <summary>
        /// Holds spread edits that arrive before the connected message; they are replayed oldest
        /// first once that message comes.
        /// </summary>
        private static ConcurrentQueue<SpreadSetting> _EditSpreadQueue = new ConcurrentQueue<SpreadSetting>();

        #region 初始化ApiLoader
        /// <summary>
        /// Minimal COM view of the object that LoadApi returns; the code only ever casts it to the
        /// COM class type it expects.
        /// </summary>
        [System.Runtime.InteropServices.ComImport]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        [System.Runtime.InteropServices.Guid("00020400-0000-0000-C000-000000000046")]
        interface IDispatch
        {
            int GetTypeInfoCount();
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int iTInfo,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int lcid);

            void GetIDsOfNames(
                [System.Runtime.InteropServices.In] ref System.Guid riid,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] string[] rgszNames,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int cNames,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int lcid,
                [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] int[] rgDispId);
        }

        /// <summary>
        /// Sets the folder Windows searches for DLLs loaded from now on. It is called before
        /// LoadApi so that the ApiLoader64.dll import below resolves from the Components folder.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// Takes the install folder and a name and returns a COM object. The code passes either a
        /// DLL file name or the name SpreadSetting.
        /// </summary>
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IDispatch LoadApi(string TCorePath, string DllName);
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern void FreeApiLib();
        #endregion
        IGobalSetting gobalSetting;
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        private ReaderWriterLockSlim queryCountReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// One-shot flag for InitializeVolatility; it is static, so it is shared by all instances.
        /// </summary>
        private static bool isVolatilityInitialized = false;
        private ICommonLogs _logManager;
        private const string Volatility = "Volatility";
        #endregion
        /// <summary>
        /// Works out the system name before any API use, then attempts a connection only when a
        /// settings object is supplied.
        /// </summary>
        public GreeksService(IGobalSetting gobalSetting)
        {
            // This logger serves most methods here; SubGreeks, UnSubGreeks and
            // SetCustomGreekSetting log through the module's static logger instead.
            var factory = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = factory.GetInstance();

            // Returns the empty default when the setting is absent.
            string tcsysname = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false);
            string sessionType = "";
            // Each non-blank line overwrites sessionType, so the last non-blank trimmed line
            // decides. A missing file leaves the value empty.
            string filename = Prop.AppManagerPath + "SessionType.ini";
            if (System.IO.File.Exists(filename))
            {
                string[] allText = System.IO.File.ReadAllLines(filename);
                foreach (string line in allText)
                {
                    if (line.Trim() != "")
                    {
                        sessionType = line.Trim();
                    }
                }
            }
            // Example: a base name X in a SIM session becomes X_SIM. A name that already ends in
            // _SIM is left as it is, so the suffix is not added twice.
            if ((sessionType == "SIM") && (!tcsysname.EndsWith("_SIM")))
            {
                tcsysname = tcsysname + "_SIM";
            }
            _systemName_ = tcsysname;



            this.gobalSetting = gobalSetting;
            // Connection is called only when a setting object was given; otherwise this
            // constructor makes no connection attempt.
            if (this.gobalSetting != null)
                Connection();
        }

        /// <summary>
        /// Reacts only when the string form of Group is I4_SystemReady; all other framework
        /// messages are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "I4_SystemReady")
            {
                // Runs the connect sequence on a pool thread after a 200 ms delay, so the
                // framework callback returns at once.
                Task.Delay(200).ContinueWith(x =>
                {
                    try
                    {
                        lock (loadapi)
                        {
                            // The advanced API connects first, using "." and the current system
                            // name. Its result code is only logged and not checked, so a failed
                            // connect does not stop the second one.
                            int QuoteAdvAPI_ConnResult = GS_quoteAdvAPI.Connect(".", _systemName_);
                            _logManager.Info(string.Format("[{0}] TCoreGreeksService QuoteAdvAPI Connect result[{0}], TCSystemName[{1}]", QuoteAdvAPI_ConnResult, _systemName_));

                            // Pauses 100 ms between the two connects, while still holding the
                            // lock.
                            Thread.Sleep(100);

                            // The quote API connects through the TCoreAPI.Quote helper with
                            // CONNECT_TYPE.
                            int QuoteAPIEx_ConnResult = TCoreAPI.Quote.Connect(GS_quoteAPIEx, CONNECT_TYPE);
                            _logManager.Info(string.Format("[{0}] TCoreGreeksService QuoteAPI Connect result[{0}]", QuoteAPIEx_ConnResult));

                        }
                    }
                    catch (Exception ex)
                    {
                        // Nothing else observes this task, so this log entry is the only trace of
                        // a failure.
                        this._logManager.Error(this, ex);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the advanced API object. It prefers one loaded through ApiLoader64.dll from the
        /// install folder and falls back to a plain COM creation.
        /// </summary>
        private QuoteAdvAPI GetQuoteAdvAPI()
        {
            QuoteAdvAPI QuoteAdvAPI = null;

            // The lookup runs on its own thread, and the caller blocks on Join until it ends, so
            // the result is ready when the method returns.
            Thread t = new Thread(() =>
            {
                try
                {
                    // 取出HKEY_LOCAL_MACHINE\Software\JALRELOR\AlgoMaster64中的TCore完整路徑
                    object TCorpath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string regPath = "";
                    // Registry.GetValue returns null when the key is missing, so the 64-bit key is
                    // tried first and the WOW6432Node key second. A key that exists but has no
                    // TCore value yields the empty default.
                    if (TCorpath != null)
                    {
                        regPath = TCorpath.ToString();
                    }
                    else
                    {
                        TCorpath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (TCorpath != null)
                        {
                            regPath = TCorpath.ToString();
                        }
                    }
                    // The registry value is the full path of a file, and that file's folder must
                    // contain Components. An empty or nonexistent path skips loading and leads to
                    // the fallback below.
                    if (File.Exists(regPath))
                    {
                        FileInfo TCorefile = new FileInfo(regPath);
                        // 初始呼叫Ktplus.exe的資料夾中的Components中的ApiLoader.dll -- START
                        string apiLoader = TCorefile.DirectoryName + @"\Components\ApiLoader64.dll";
                        // SetDllDirectory must come before LoadApi, because the ApiLoader64.dll
                        // import is resolved at its first call and this folder is where it lives.
                        if (File.Exists(apiLoader))
                        {
                            SetDllDirectory(TCorefile.DirectoryName + @"\Components");
                            IDispatch main = LoadApi(TCorefile.DirectoryName, "LormeLinAdvAPI.dll");
                            // The cast asks the returned COM object for QuoteAdvAPI. If it fails,
                            // it throws and is caught below, leaving the result null.
                            QuoteAdvAPI = (QuoteAdvAPI)main;
                            _logManager.Debug(@"GetQuoteAdvAPI use ApiLoader.dll");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching inside the thread stops an exception from ending the process; the
                    // fallback after Join still runs.
                    _logManager.Error(this, ex);
                }
            });
            t.Start();
            t.Join();
            // Used when the registry path, the loader file or the load itself did not produce an
            // object.
            if (QuoteAdvAPI == null)
            {
                QuoteAdvAPI = new QuoteAdvAPI();
                _logManager.Debug(@"GetQuoteAdvAPI use new api");
            }
            return QuoteAdvAPI;
        }

        /// <summary>
        /// Command messages from the quote API are received but ignored.
        /// </summary>
        void QuoteAPIEx_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Type 2 with code 1 is taken as the connected signal; every other message is ignored.
        /// </summary>
        void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2 && MsgCode == 1)
            {
                // Setting the flag before the drain starts means EditSpread calls from now on go
                // straight to the API instead of into the queue.
                _bAdvAPIConnected = true;
                System.Diagnostics.Trace.WriteLine("[QuoteAdvAPI_OnCommandMsg] " + MsgString);
                // Sends the volatility greeks setting each time this message arrives. It calls
                // SetCustomGreekSetting directly, so the InitializeVolatility flag is left
                // untouched.
                this.SetCustomGreekSetting("{\"GreeksType\" : \"Volatility\", \"RequestFunc\" : \"Volatility\"}");

                // Queued edits are replayed on a new thread, so the COM callback returns without
                // waiting for them.
                new Thread(() =>
                {
                    try
                    {
                        // 依序編輯三階
                        SpreadSetting obj = new SpreadSetting();
                        // TryDequeue returns items oldest first and ends the loop once the queue
                        // is empty. An exception stops the drain and leaves any later items in the
                        // queue.
                        while (_EditSpreadQueue.TryDequeue(out obj))
                        {
                            // Each edit starts from a fresh Spread object, obtained the same way
                            // as the API object.
                            Spread _spToEdit = GetSpreadSettingItem();

                            // Each text field is cleared first and then copied only when
                            // non-empty, so null and empty inputs both reach the API as an empty
                            // string. Example: SymbolB null gives "".
                            _spToEdit.Symbol = "";
                            if (!string.IsNullOrEmpty(obj.Symbol))
                            {
                                _spToEdit.Symbol = obj.Symbol;
                            }

                            _spToEdit.SymbolName = "";
                            if (!string.IsNullOrEmpty(obj.SymbolName))
                            {
                                _spToEdit.SymbolName = obj.SymbolName;
                            }

                            _spToEdit.Formula = "";
                            if (!string.IsNullOrEmpty(obj.Formula))
                            {
                                _spToEdit.Formula = obj.Formula;
                            }

                            _spToEdit.SymbolA = "";
                            if (!string.IsNullOrEmpty(obj.SymbolA))
                            {
                                _spToEdit.SymbolA = obj.SymbolA;
                            }

                            _spToEdit.SymbolB = "";
                            if (!string.IsNullOrEmpty(obj.SymbolB))
                            {
                                _spToEdit.SymbolB = obj.SymbolB;
                            }

                            _spToEdit.SymbolC = "";
                            if (!string.IsNullOrEmpty(obj.SymbolC))
                            {
                                _spToEdit.SymbolC = obj.SymbolC;
                            }

                            _spToEdit.SymbolD = "";
                            if (!string.IsNullOrEmpty(obj.SymbolD))
                            {
                                _spToEdit.SymbolD = obj.SymbolD;
                            }

                            _spToEdit.SymbolE = "";
                            if (!string.IsNullOrEmpty(obj.SymbolE))
                            {
                                _spToEdit.SymbolE = obj.SymbolE;
                            }

                            _spToEdit.AccountA = "";
                            if (!string.IsNullOrEmpty(obj.AccountA))
                            {
                                _spToEdit.AccountA = obj.AccountA;
                            }

                            _spToEdit.AccountB = "";
                            if (!string.IsNullOrEmpty(obj.AccountB))
                            {
                                _spToEdit.AccountB = obj.AccountB;
                            }

                            _spToEdit.AccountC = "";
                            if (!string.IsNullOrEmpty(obj.AccountC))
                            {
                                _spToEdit.AccountC = obj.AccountC;
                            }

                            _spToEdit.AccountD = "";
                            if (!string.IsNullOrEmpty(obj.AccountD))
                            {
                                _spToEdit.AccountD = obj.AccountD;
                            }

                            _spToEdit.AccountE = "";
                            if (!string.IsNullOrEmpty(obj.AccountE))
                            {
                                _spToEdit.AccountE = obj.AccountE;
                            }

                            _spToEdit.ChasePriceA = "";
                            if (!string.IsNullOrEmpty(obj.ChasePriceA))
                            {
                                _spToEdit.ChasePriceA = obj.ChasePriceA;
                            }

                            _spToEdit.ChasePriceB = "";
                            if (!string.IsNullOrEmpty(obj.ChasePriceB))
                            {
                                _spToEdit.ChasePriceB = obj.ChasePriceB;
                            }

                            _spToEdit.ChasePriceC = "";
                            if (!string.IsNullOrEmpty(obj.ChasePriceC))
                            {
                                _spToEdit.ChasePriceC = obj.ChasePriceC;
                            }

                            _spToEdit.ChasePriceD = "";
                            if (!string.IsNullOrEmpty(obj.ChasePriceD))
                            {
                                _spToEdit.ChasePriceD = obj.ChasePriceD;
                            }

                            _spToEdit.ChasePriceE = "";
                            if (!string.IsNullOrEmpty(obj.ChasePriceE))
                            {
                                _spToEdit.ChasePriceE = obj.ChasePriceE;
                            }
                            // Numeric and flag fields are copied unconditionally, zero values
                            // included.
                            _spToEdit.Storage = obj.Storage;
                            _spToEdit.MultiplierA = obj.MultiplierA;
                            _spToEdit.MultiplierB = obj.MultiplierB;
                            _spToEdit.MultiplierC = obj.MultiplierC;
                            _spToEdit.MultiplierD = obj.MultiplierD;
                            _spToEdit.MultiplierE = obj.MultiplierE;
                            _spToEdit.CalBidAsk = obj.CalBidAsk;
                            _spToEdit.Order = obj.Order;
                            _spToEdit.RatioA = obj.RatioA;
                            _spToEdit.RatioB = obj.RatioB;
                            _spToEdit.RatioC = obj.RatioC;
                            _spToEdit.RatioD = obj.RatioD;
                            _spToEdit.RatioE = obj.RatioE;
                            _spToEdit.ActiveA = obj.ActiveA;
                            _spToEdit.ActiveB = obj.ActiveB;
                            _spToEdit.ActiveC = obj.ActiveC;
                            _spToEdit.ActiveD = obj.ActiveD;
                            _spToEdit.ActiveE = obj.ActiveE;
                            _spToEdit.TicksSize = obj.TicksSize;
                            _spToEdit.LeanVolA = obj.LeanVolA;
                            _spToEdit.LeanVolB = obj.LeanVolB;
                            _spToEdit.LeanVolC = obj.LeanVolC;
                            _spToEdit.LeanVolD = obj.LeanVolD;
                            _spToEdit.LeanVolE = obj.LeanVolE;
                            _spToEdit.InsideQuote = obj.InsideQuote;
                            _spToEdit.QuoteLimit = obj.QuoteLimit;
                            _spToEdit.HedgeRound = obj.HedgeRound;
                            // A TimeInForce value is copied only when it is positive; zero or
                            // negative keeps the fresh Spread's own value. Example: TimeInForceA 0
                            // leaves that value, while 3 overwrites it.
                            if (obj.TimeInForceA > 0)
                            {
                                _spToEdit.TimeInForceA = obj.TimeInForceA;
                            }

                            if (obj.TimeInForceB > 0)
                            {
                                _spToEdit.TimeInForceB = obj.TimeInForceB;
                            }

                            if (obj.TimeInForceC > 0)
                            {
                                _spToEdit.TimeInForceC = obj.TimeInForceC;
                            }

                            if (obj.TimeInForceD > 0)
                            {
                                _spToEdit.TimeInForceD = obj.TimeInForceD;
                            }

                            if (obj.TimeInForceE > 0)
                            {
                                _spToEdit.TimeInForceE = obj.TimeInForceE;
                            }
                            _spToEdit.SideA = obj.SideA;
                            _spToEdit.SideB = obj.SideB;
                            _spToEdit.SideC = obj.SideC;
                            _spToEdit.SideD = obj.SideD;
                            _spToEdit.SideE = obj.SideE;

                            // The spread is sent keyed by its Symbol and SymbolName, which may be
                            // empty strings after the mapping above.
                            GS_quoteAdvAPI.EditSpread(_spToEdit.Symbol, _spToEdit.SymbolName, _spToEdit);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error and ends the drain thread.
                        this._logManager.Error(this, ex);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Passes the symbol straight to the quote API and returns whatever string it gives back.
        /// </summary>
        private string GetExpirationDate(string symbol)
        {
            return GS_quoteAPIEx.GetExpirationDate(symbol);
        }

        /// <summary>
        /// Logs through the module's static logger, then subscribes through the TCoreAPI.Quote
        /// helper; UnSubGreeks does the same in reverse.
        /// </summary>
        private void SubGreeks(string symbol, string greeksType)
        {
            TCoreGreeksServiceModule.Logger.Debug($"GreeksService SubGreeks() symbol = {symbol}, greeksType = {greeksType}");
            TCoreAPI.Quote.SubGreeks(GS_quoteAPIEx, symbol, greeksType);
        }
        private void UnSubGreeks(string symbol, string greeksType)
        {
            TCoreGreeksServiceModule.Logger.Debug($"GreeksService UnSubGreeks() symbol = {symbol}, greeksType = {greeksType}");
            TCoreAPI.Quote.UnSubGreeks(GS_quoteAPIEx, symbol, greeksType);
        }
        /// <summary>
        /// Sends a greeks settings payload to the advanced API, and silently does nothing while
        /// that API is null.
        /// </summary>
        public void SetCustomGreekSetting(object jobj)
        {
            if (GS_quoteAdvAPI == null)
            {
                return;
            }

            try
            {
                // A string is treated as ready JSON and passed through unchanged; any other object
                // is serialized to JSON first.
                string strParam = jobj as string;
                if (strParam != null)
                {
                    GS_quoteAdvAPI.SetCustomGreeksSetting(strParam);
                }
                else
                {
                    // Only the serialized form is logged; a string input is sent without a log
                    // entry.
                    strParam = Utility.SerializableToJson(jobj);
                    TCoreGreeksServiceModule.Logger.Debug("GreeksService SetCustomGreekSetting() strParam = " + strParam);
                    GS_quoteAdvAPI.SetCustomGreeksSetting(Utility.SerializableToJson(jobj));
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// Applies one spread edit. It is sent at once if the advanced API has reported its
        /// connection; otherwise it is queued.
        /// </summary>
        public void EditSpread(SpreadSetting obj)
        {
            if (GS_quoteAdvAPI == null)
            {
                return;
            }

            try
            {
                if (_bAdvAPIConnected)
                {
                    // This is the same field mapping as the queue drain in
                    // QuoteAdvAPI_OnCommandMsg. Any change to one copy must be made in the other,
                    // or queued and direct edits will reach the API differently.
                    Spread _spToEdit = GetSpreadSettingItem();

                    _spToEdit.Symbol = "";
                    if (!string.IsNullOrEmpty(obj.Symbol))
                    {
                        _spToEdit.Symbol = obj.Symbol;
                    }

                    _spToEdit.SymbolName = "";
                    if (!string.IsNullOrEmpty(obj.SymbolName))
                    {
                        _spToEdit.SymbolName = obj.SymbolName;
                    }

                    _spToEdit.Formula = "";
                    if (!string.IsNullOrEmpty(obj.Formula))
                    {
                        _spToEdit.Formula = obj.Formula;
                    }

                    _spToEdit.SymbolA = "";
                    if (!string.IsNullOrEmpty(obj.SymbolA))
                    {
                        _spToEdit.SymbolA = obj.SymbolA;
                    }

                    _spToEdit.SymbolB = "";
                    if (!string.IsNullOrEmpty(obj.SymbolB))
                    {
                        _spToEdit.SymbolB = obj.SymbolB;
                    }

                    _spToEdit.SymbolC = "";
                    if (!string.IsNullOrEmpty(obj.SymbolC))
                    {
                        _spToEdit.SymbolC = obj.SymbolC;
                    }

                    _spToEdit.SymbolD = "";
                    if (!string.IsNullOrEmpty(obj.SymbolD))
                    {
                        _spToEdit.SymbolD = obj.SymbolD;
                    }

                    _spToEdit.SymbolE = "";
                    if (!string.IsNullOrEmpty(obj.SymbolE))
                    {
                        _spToEdit.SymbolE = obj.SymbolE;
                    }

                    _spToEdit.AccountA = "";
                    if (!string.IsNullOrEmpty(obj.AccountA))
                    {
                        _spToEdit.AccountA = obj.AccountA;
                    }

                    _spToEdit.AccountB = "";
                    if (!string.IsNullOrEmpty(obj.AccountB))
                    {
                        _spToEdit.AccountB = obj.AccountB;
                    }

                    _spToEdit.AccountC = "";
                    if (!string.IsNullOrEmpty(obj.AccountC))
                    {
                        _spToEdit.AccountC = obj.AccountC;
                    }

                    _spToEdit.AccountD = "";
                    if (!string.IsNullOrEmpty(obj.AccountD))
                    {
                        _spToEdit.AccountD = obj.AccountD;
                    }

                    _spToEdit.AccountE = "";
                    if (!string.IsNullOrEmpty(obj.AccountE))
                    {
                        _spToEdit.AccountE = obj.AccountE;
                    }

                    _spToEdit.ChasePriceA = "";
                    if (!string.IsNullOrEmpty(obj.ChasePriceA))
                    {
                        _spToEdit.ChasePriceA = obj.ChasePriceA;
                    }

                    _spToEdit.ChasePriceB = "";
                    if (!string.IsNullOrEmpty(obj.ChasePriceB))
                    {
                        _spToEdit.ChasePriceB = obj.ChasePriceB;
                    }

                    _spToEdit.ChasePriceC = "";
                    if (!string.IsNullOrEmpty(obj.ChasePriceC))
                    {
                        _spToEdit.ChasePriceC = obj.ChasePriceC;
                    }

                    _spToEdit.ChasePriceD = "";
                    if (!string.IsNullOrEmpty(obj.ChasePriceD))
                    {
                        _spToEdit.ChasePriceD = obj.ChasePriceD;
                    }

                    _spToEdit.ChasePriceE = "";
                    if (!string.IsNullOrEmpty(obj.ChasePriceE))
                    {
                        _spToEdit.ChasePriceE = obj.ChasePriceE;
                    }
                    _spToEdit.Storage = obj.Storage;
                    _spToEdit.MultiplierA = obj.MultiplierA;
                    _spToEdit.MultiplierB = obj.MultiplierB;
                    _spToEdit.MultiplierC = obj.MultiplierC;
                    _spToEdit.MultiplierD = obj.MultiplierD;
                    _spToEdit.MultiplierE = obj.MultiplierE;
                    _spToEdit.CalBidAsk = obj.CalBidAsk;
                    _spToEdit.Order = obj.Order;
                    _spToEdit.RatioA = obj.RatioA;
                    _spToEdit.RatioB = obj.RatioB;
                    _spToEdit.RatioC = obj.RatioC;
                    _spToEdit.RatioD = obj.RatioD;
                    _spToEdit.RatioE = obj.RatioE;
                    _spToEdit.ActiveA = obj.ActiveA;
                    _spToEdit.ActiveB = obj.ActiveB;
                    _spToEdit.ActiveC = obj.ActiveC;
                    _spToEdit.ActiveD = obj.ActiveD;
                    _spToEdit.ActiveE = obj.ActiveE;
                    _spToEdit.TicksSize = obj.TicksSize;
                    _spToEdit.LeanVolA = obj.LeanVolA;
                    _spToEdit.LeanVolB = obj.LeanVolB;
                    _spToEdit.LeanVolC = obj.LeanVolC;
                    _spToEdit.LeanVolD = obj.LeanVolD;
                    _spToEdit.LeanVolE = obj.LeanVolE;
                    _spToEdit.InsideQuote = obj.InsideQuote;
                    _spToEdit.QuoteLimit = obj.QuoteLimit;
                    _spToEdit.HedgeRound = obj.HedgeRound;
                    if (obj.TimeInForceA > 0)
                    {
                        _spToEdit.TimeInForceA = obj.TimeInForceA;
                    }

                    if (obj.TimeInForceB > 0)
                    {
                        _spToEdit.TimeInForceB = obj.TimeInForceB;
                    }

                    if (obj.TimeInForceC > 0)
                    {
                        _spToEdit.TimeInForceC = obj.TimeInForceC;
                    }

                    if (obj.TimeInForceD > 0)
                    {
                        _spToEdit.TimeInForceD = obj.TimeInForceD;
                    }

                    if (obj.TimeInForceE > 0)
                    {
                        _spToEdit.TimeInForceE = obj.TimeInForceE;
                    }
                    _spToEdit.SideA = obj.SideA;
                    _spToEdit.SideB = obj.SideB;
                    _spToEdit.SideC = obj.SideC;
                    _spToEdit.SideD = obj.SideD;
                    _spToEdit.SideE = obj.SideE;

                    GS_quoteAdvAPI.EditSpread(_spToEdit.Symbol, _spToEdit.SymbolName, _spToEdit);
                }
                else
                {
                    // The edit waits here until QuoteAdvAPI_OnCommandMsg sees the connected
                    // message and replays the queue.
                    _EditSpreadQueue.Enqueue(obj);
                }
            }
            catch (Exception ex)
            {
                // Errors from the mapping or the COM call are logged and not rethrown, so callers
                // receive no sign of failure.
                this._logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Creates the Spread object used for each edit. It follows the same registry and loader
        /// path as GetQuoteAdvAPI but asks LoadApi for the SpreadSetting name, and it reads the
        /// registry again on every call.
        /// </summary>
        private Spread GetSpreadSettingItem()
        {
            Spread spread = null;

            Thread t = new Thread(() =>
            {
                try
                {
                    // 取出HKEY_LOCAL_MACHINE\Software\JALRELOR\AlgoMaster64中的TCore完整路徑
                    object TCorpath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string regPath = "";
                    if (TCorpath != null)
                    {
                        regPath = TCorpath.ToString();
                    }
                    else
                    {
                        TCorpath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (TCorpath != null)
                        {
                            regPath = TCorpath.ToString();
                        }
                    }
                    if (File.Exists(regPath))
                    {
                        FileInfo TCorefile = new FileInfo(regPath);
                        // 初始呼叫Ktplus.exe的資料夾中的Components中的ApiLoader.dll -- START
                        string apiLoader = TCorefile.DirectoryName + @"\Components\ApiLoader64.dll";
                        if (File.Exists(apiLoader))
                        {
                            SetDllDirectory(TCorefile.DirectoryName + @"\Components");
                            IDispatch main = LoadApi(TCorefile.DirectoryName, "SpreadSetting");
                            // A failed cast throws into the catch below, and spread stays null.
                            spread = (Spread)main;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors here go to the framework's system logger instead of _logManager.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            });
            t.Start();
            t.Join();
            // Falls back to a directly created Spread when loading gave nothing.
            if (spread == null)
            {
                spread = new Spread();
                _logManager.Debug(@"GetSpreadSettingItem use new api");
            }
            return spread;
        }

        /// <summary>
        /// Removes a spread by symbol. It does nothing while the advanced API is null, and errors
        /// are logged.
        /// </summary>
        public void RemoveSpread(string Symbol)
        {
            if (GS_quoteAdvAPI == null)
            {
                return;
            }

            try
            {
                GS_quoteAdvAPI.RemoveSpread(Symbol);
            }
            catch (Exception ex)
            {
                this._logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// Builds a new provider on each call and hands it the pricing inputs plus both shared API
        /// objects as they are at that moment, which can still be null.
        /// </summary>
        public IGreeksDataProvider GetGreeksDataProvider(decimal dTargetPrice, string strCurrentDate, string strEndDate, int iCount, decimal dInterval, decimal dChgIV, double dIV)
        {
            return new GreeksDataProvider(dTargetPrice, strCurrentDate, strEndDate, iCount, dInterval, dChgIV, dIV, GS_quoteAdvAPI, GS_quoteAPIEx);
        }
        /// <summary>
        /// Returns without sending once the static flag is set, whichever instance set it.
        /// </summary>
        public void InitializeVolatility()
        {
            //如果已經做過就不需要再做一次
            if (isVolatilityInitialized)
                return;
            // The flag is set before the send, so later calls skip it even if this send returned
            // early because the advanced API was null.
            isVolatilityInitialized = true;
            SetCustomGreekSetting(@"{""GreeksType"" : ""Volatility"", ""RequestFunc"" : ""Volatility""}");
        }
    }
}
