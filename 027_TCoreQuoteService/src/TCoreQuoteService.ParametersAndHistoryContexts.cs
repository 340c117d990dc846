using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using GarviRex;
using static I4Framework.Define;
using System.Threading;
using System.IO;
using System.Reflection;
using I4Framework;
using Ioc = Prism.Ioc;

using System.Collections.Concurrent;
using Newtonsoft.Json;
using static I4Framework.Func;
using System.Runtime.InteropServices;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        #region DLL加载
        /// <summary>
        /// Only the first three IDispatch methods are declared. COM interop maps them by vtable
        /// position, so their order must match IDispatch and nothing may be inserted before them.
        /// The GUID is the standard IDispatch interface ID.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch
        {
            int GetTypeInfoCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs(UnmanagedType.U4)] int lcid);
            void GetIDsOfNames([In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray)] string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames,
                [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);
        }
        #endregion
        /// <summary>
        /// Writes the subscribed symbols to two text files beside the entry assembly, overwriting
        /// them on every call. Only symbols whose subscription count is above zero are written. Any
        /// exception is swallowed, so callers get no signal when writing fails.
        /// </summary>
        public void SaveQuoteSymbol()
        {
            try
            {
                FileInfo curFile = new FileInfo(Assembly.GetEntryAssembly().Location);
                using (StreamWriter sw = new StreamWriter(curFile.Directory.FullName + "\\QuoteSymbols.txt"))
                {
                    // The keys are copied first so the loop does not enumerate the live
                    // collection. TryGetValue then covers a key that was removed after the copy
                    // was taken.
                    foreach (string symbol in _dctSubQuoteCount.Keys.ToList())
                    {
                        int quoteCount;
                        // Of the quote subscriptions, only symbols starting with "TC.O" are saved.
                        // The Greeks file below has no prefix filter.
                        if (symbol.StartsWith("TC.O"))
                        {
                            if (_dctSubQuoteCount.TryGetValue(symbol, out quoteCount))
                            {
                                if (quoteCount > 0)
                                {
                                    sw.WriteLine(symbol);
                                }
                            }
                        }
                    }
                    sw.Close();
                }
                using (StreamWriter sw = new StreamWriter(curFile.Directory.FullName + "\\GreeksSymbols.txt"))
                {
                    foreach (string symbol in _dctSubGreeksCount.Keys.ToList())
                    {
                        int count;
                        if (_dctSubGreeksCount.TryGetValue(symbol, out count))
                        {
                            if (count > 0)
                            {
                                sw.WriteLine(symbol);
                            }
                        }
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Finds the installed engine and loads its QuoteDataParameters object. It falls back to the
        /// client library's own object when that load does not produce one.
        /// </summary>
        private DataParameters GetDataParameters()
        {
            DataParameters DataParam = null;
            // The load runs on a new thread. A thread created this way starts in the multithreaded
            // apartment, whatever the caller's apartment is.
            var thread = new Thread(() =>
            {
                try
                {
                    string systemName = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false).ToString();
                    // In a SIM session the engine's registry key carries a "_SIM" suffix. For
                    // example, a system name "ABC" becomes "ABC_SIM". A name that already ends in
                    // "SIM" is left unchanged.
                    string tcSystemName = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false);
                    if (systemName == "SIM" && !tcSystemName.EndsWith("SIM"))
                    {
                        tcSystemName = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false) + "_SIM";
                    }

                    // The 64-bit registry path is tried first, then WOW6432Node. Registry.GetValue
                    // returns null when the key is missing. It returns the "" default when the key
                    // exists but has no "TCore" value.
                    Object o = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + tcSystemName, "TCore", "");
                    string sExePath = "";
                    if (o != null)
                    {
                        sExePath = o.ToString();
                    }
                    else
                    {
                        o = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + tcSystemName, "TCore", "");
                        if (o != null)
                        {
                            sExePath = o.ToString();
                        }
                    }
                    if (!File.Exists(sExePath))
                    {
                        // If the registered executable is missing, the 64-bit executable in the
                        // same folder is tried. An empty path stays empty here and falls through
                        // to the next step.
                        sExePath = sExePath.Replace("TCore.exe", "TCore64.exe");
                    }
                    // With no registry entry, the engine is looked for under the application root,
                    // first as TCore.exe and then as TCore64.exe.
                    if (string.IsNullOrEmpty(sExePath))
                    {
                        sExePath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                    }
                    if (!File.Exists(sExePath))
                    {
                        sExePath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";
                    }
                    if (File.Exists(sExePath))
                    {
                        FileInfo FileShortcut = new FileInfo(sExePath);
                        // Loading happens only when ApiLoader64.dll sits in the Components folder
                        // next to the executable. That folder is set as the DLL directory before
                        // LoadApi, so native dependencies placed there can be resolved.
                        if (File.Exists(FileShortcut.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(FileShortcut.DirectoryName + @"\Components");
                            IDispatch disp = LoadApi(FileShortcut.DirectoryName, "TCore.QuoteDataParameters.1");
                            DataParam = (DataParameters)disp;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are only logged. DataParam stays null and the fallback below is
                    // used.
                    Func.SystemLogger(LogStatus.Info, "Common", e.Message + Environment.NewLine + e.StackTrace);
                }
            });

            thread.Start();
            // Join blocks the caller until the worker finishes, so DataParam is final before it is
            // read.
            thread.Join();

            // This fallback runs on the calling thread and creates the client library's own
            // QuoteDataParameters.
            if (DataParam == null)
            {
                DataParam = new DataParameters();
            }

            return DataParam;
        }

        #region Subscribe & UnSubscribe
        /// <summary>
        /// Counts trading days from now until the symbol's expiration date. Returns int.MinValue
        /// when the expiration date cannot be parsed as an integer, so callers must check for that
        /// value before doing arithmetic.
        /// </summary>
        public int GetTradeingDays(string Symbol)
        {
            int intEndDate = 0;
            if (int.TryParse(Util.GetExpirationDate(Symbol).Trim(), out intEndDate))
            {
                return _quoteApi.GetTradeingDays(Symbol, intEndDate);
            }

            return int.MinValue;
        }

        /// <summary>
        /// The start date is passed inside the symbol argument, joined with "|#|". For example,
        /// symbol "S" with StartDate 7 is sent as "S|#|7".
        /// </summary>
        public int GetTradeingDays(string Symbol, int StartDate, int EndDate)
        {
            return _quoteApi.GetTradeingDays(Symbol + "|#|" + StartDate.ToString(), EndDate);
        }

        /// <summary>
        /// One queued subscribe or unsubscribe request. DataType and SubUnsubType take the
        /// constants listed beside them.
        /// </summary>
        struct QueueObject
        {
            public int DataType;        //DT_DAY_DATA / DT_MIN_DATA / DT_SEC_DATA
            public int SubUnsubType;    //SENDDATA_INIT / SENDDATA_UPDATE / SENDDATA_FINISH /
                                        //SENDDATA_SYSTEMSTOP / SENDDATA_REALTIME_UPDATE /
                                        //SENDDATA_GETTRADEDAY_FINISH / SENDDATA_FILTER
            public string Symbol;
            public string GreeksType;



            public string ExtParam;
            public int StartTime;
            public int EndTime;
            public int OnlyCache { get; set; }
        }

        #endregion

#if SYMBOLLOOKUP_COUNT_FIRST // left out: SymbolLookup(pageIndex, getCount, filterString) in TCoreQuoteService.SymbolInfoLookups.cs is built; its caller (024) passes the page first
        /// <summary>
        /// Returns one page of symbols matching the filter. Symbols not seen before are built from
        /// the engine's reply and added to allSymbolMap for later lookups.
        /// </summary>
        public Puzzle.Predefine.Domains.SymbolLookupStruct SymbolLookup(int getCount, int pageIndex, string filterString)
        {
            SymbolLookupStruct res = new SymbolLookupStruct();
            res.PageIndex = pageIndex;
            // The request is packed as "page||count||filter". For example, pageIndex 2, getCount
            // 50 and filter "AB" give "2||50||AB".
            string param = $"{pageIndex.ToString()}||{getCount.ToString()}||{filterString}";
            try
            {
                Logger.Debug(this, $"[SymbolLookup] start SymbolLookup {param}");
                List<string> ret = Quote.SymbolLookup(_quoteApi, 0, param);
                Logger.Debug(this, $"[SymbolLookup] end SymbolLookup {param}");

                int retCount = 0;
                // The first reply element is the total match count. An empty reply leaves
                // TotalCount at its default and returns an empty list. A non-numeric first element
                // throws, and the catch below returns only PageIndex.
                if (ret.Count == 0)
                {
                    _logManager.Debug($"{nameof(ISymbolInfoService)}{nameof(SymbolLookup)}() count is 0, parameters = {param}");
                }
                else if (int.TryParse(ret[0], out retCount))
                {
                    res.TotalCount = retCount;
                }
                else
                {
                    throw new Exception("totalCount parse fail");
                }

                // The loop starts at 1 to skip the count element. Each later element is expected
                // to be "symbol,name".
                for (int index = 1; index < ret.Count; index++)
                {
                    // The engine may return more rows than requested, so the list is capped at
                    // getCount.
                    if (res.SymbolList.Count >= getCount)
                    {
                        break;
                    }
                    string str = ret[index];
                    // Rows without a comma are skipped, so info[1] always exists below.
                    if (str.Contains(","))
                    {
                        string[] info = str.Split(',');
                        string symbol = info[0];
                        _logManager.Debug($"{nameof(ISymbolInfoService)}{nameof(SymbolLookup)}() symbol = {info[0]}, name = {info[1]}");
                        bool isVirtaul = false;
                        // Symbols containing any virtual keyword take their name from the engine
                        // rather than from the reply row.
                        foreach (string key in virtualKeywords)
                        {
                            if (symbol.Contains(key))
                            {
                                isVirtaul = true;
                                break;
                            }
                        }

                        if (allSymbolMap.ContainsKey(symbol))
                        {
                            // A cached entry with an empty Name is kept in the map but never
                            // returned.
                            if (!string.IsNullOrEmpty(allSymbolMap[symbol].Name))
                            {
                                res.SymbolList.Add(allSymbolMap[symbol]);
                            }

                        }
                        else
                        {
                            var name = isVirtaul ? _quoteApi.GetSymbolName(symbol) : info[1];

                            SymbolInfoBase symbolInfoBase = this.MakeSymbolInfo(symbol, "", out var exChgCode, out var claTypCode);
                            if (symbolInfoBase == null)
                            {
                                continue;
                            }
                            symbolInfoBase.Name = info.Length > 0 ? name : symbol;
                            symbolInfoBase.ShortName = Util.GetProductShowName3(symbol);
                            symbolInfoBase.ExchangeInfo = new ExchangeInfo() { Code = exChgCode };
                            symbolInfoBase.ClassTypeInfo = new ClassTypeInfo() { Code = claTypCode };
                            symbolInfoBase.SymbolName = name;
                            // Only SSE and SZSE symbols get a TradeSymbol, taken from the
                            // instrument info.
                            if (symbol.Contains(".SSE") || symbol.Contains(".SZSE"))
                            {
                                string mInstrument = Util.GetSingleInstrumentInfo("Instrument", symbol);
                                symbolInfoBase.TradeSymbol = mInstrument;
                            }

                            // Symbols with an empty name are still cached below, even though they
                            // are not returned.
                            if (!string.IsNullOrEmpty(symbolInfoBase.Name))
                            {
                                res.SymbolList.Add(symbolInfoBase);
                            }

                            bool readLockWasHeld = false;
                            try
                            {
                                // A ReaderWriterLockSlim created without recursion support throws
                                // if a thread holding a read lock asks for the write lock. So a
                                // read lock held by the caller is released here. It is taken
                                // again once the write lock is released.
                                if (readerWriterLockSlim.IsReadLockHeld)
                                {
                                    readLockWasHeld = true;
                                    readerWriterLockSlim.ExitReadLock();
                                }

                                readerWriterLockSlim.EnterWriteLock();
                                // Add throws on a duplicate key, for example when another thread
                                // cached the same symbol after the ContainsKey check. That
                                // exception is logged, and the symbol stays in this page's result.
                                allSymbolMap.Add(symbolInfoBase.Symbol, symbolInfoBase);
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                            finally
                            {
                                readerWriterLockSlim.ExitWriteLock();
                                if (readLockWasHeld)
                                {
                                    readerWriterLockSlim.EnterReadLock();
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error($"[{_shortID}] {nameof(TCoreQuoteService)} {nameof(SymbolLookup)}[{0} {param}] Exception[{e.ToString()}]");
            }

            return res;
        }
#endif
    }

    /// <summary>
    /// Child event carrying DayKDataCount within a hierarchy group. Assigning a value of any other
    /// type to Value stores null.
    /// </summary>
    public class DayKWorkSetChildDataContext : EPHeirarchySubEventBase
    {

        private DayKDataCount _value;

        private string _parentKey;

        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;


        private string _subGroupName;

        public override string ParentKey
        {
            get
            {
                return this._parentKey;
            }
            set
            {
                this._parentKey = value;
            }
        }



        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as DayKDataCount;
            }
        }

        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return this._heirarchySubTask;
            }
            set
            {
                this._heirarchySubTask = value;
            }
        }
        public override string SubGroupName
        {
            get
            {
                return this._subGroupName;
            }
            set
            {
                this._subGroupName = value;
            }
        }

        /// <summary>
        /// An empty parentKey falls back to this event's own ParentKey. A non-empty one overrides
        /// it for this single event only.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new DayKWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };
            }
            else
            {
                return new DayKWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
            }
        }
    }
    /// <summary>
    /// Event sent from a DayK child to its parent. Value is untyped here, unlike the child's.
    /// </summary>
    public class DayKWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }

        public override object Value { get; set; }

        public DayKWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {

        }
    }

    /// <summary>
    /// Dedicated DayK event. As in the other contexts, setting Value with a non-DayKDataCount
    /// object leaves it null.
    /// </summary>
    public class DayKWorkSetDataContext : EPDedicatedEventBase
    {
        private DayKDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as DayKDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class DayKStoreDataContext : EPDedicatedEventBase
    {
        private DayKDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as DayKDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }


    /// <summary>
    /// Child event carrying GreeksData. Other value types are stored as null.
    /// </summary>
    public class GreeksWorkSetChildDataContext : EPHeirarchySubEventBase
    {

        private GreeksData _value;

        private string _parentKey;

        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;


        private string _subGroupName;

        public override string ParentKey
        {
            get
            {
                return this._parentKey;
            }
            set
            {
                this._parentKey = value;
            }
        }



        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as GreeksData;
            }
        }

        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return this._heirarchySubTask;
            }
            set
            {
                this._heirarchySubTask = value;
            }
        }
        public override string SubGroupName
        {
            get
            {
                return this._subGroupName;
            }
            set
            {
                this._subGroupName = value;
            }
        }

        /// <summary>
        /// An empty parentKey falls back to this event's own ParentKey.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new GreeksWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };
            }
            else
            {
                return new GreeksWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
            }
        }
    }
    public class GreeksWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }

        public override object Value { get; set; }

        public GreeksWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {

        }
    }

    /// <summary>
    /// Holds the raw OptionGreeks, while the WorkSet and Store contexts below hold GreeksData.
    /// </summary>
    public class GreeksRawDataContext : EPDedicatedEventBase
    {
        private OptionGreeks _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as OptionGreeks;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
    public class GreeksWorkSetDataContext : EPDedicatedEventBase
    {
        private GreeksData _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as GreeksData;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class GreeksStoreDataContext : EPDedicatedEventBase
    {
        private GreeksData _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as GreeksData;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }


    /// <summary>
    /// Child event carrying MatchListDataCount. Other value types are stored as null.
    /// </summary>
    public class MatchListWorkSetChildDataContext : EPHeirarchySubEventBase
    {

        private MatchListDataCount _value;

        private string _parentKey;

        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;


        private string _subGroupName;

        public override string ParentKey
        {
            get
            {
                return this._parentKey;
            }
            set
            {
                this._parentKey = value;
            }
        }



        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as MatchListDataCount;
            }
        }

        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return this._heirarchySubTask;
            }
            set
            {
                this._heirarchySubTask = value;
            }
        }
        public override string SubGroupName
        {
            get
            {
                return this._subGroupName;
            }
            set
            {
                this._subGroupName = value;
            }
        }

        /// <summary>
        /// An empty parentKey falls back to this event's own ParentKey.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new MatchListWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };
            }
            else
            {
                return new MatchListWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
            }
        }
    }
    public class MatchListWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }

        public override object Value { get; set; }

        public MatchListWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {

        }
    }

    /// <summary>
    /// Dedicated event for SecDataCount. Other value types are stored as null.
    /// </summary>
    public class SecWorkSetDataContext : EPDedicatedEventBase
    {
        private SecDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as SecDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class SecStoreDataContext : EPDedicatedEventBase
    {
        private SecDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as SecDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class MatchListWorkSetDataContext : EPDedicatedEventBase
    {
        private MatchListDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as MatchListDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class MatchListStoreDataContext : EPDedicatedEventBase
    {
        private MatchListDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as MatchListDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// Child event carrying MinKDataCount. Other value types are stored as null.
    /// </summary>
    public class MinKWorkSetChildDataContext : EPHeirarchySubEventBase
    {

        private MinKDataCount _value;

        private string _parentKey;

        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;


        private string _subGroupName;

        public override string ParentKey
        {
            get
            {
                return this._parentKey;
            }
            set
            {
                this._parentKey = value;
            }
        }



        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as MinKDataCount;
            }
        }

        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return this._heirarchySubTask;
            }
            set
            {
                this._heirarchySubTask = value;
            }
        }
        public override string SubGroupName
        {
            get
            {
                return this._subGroupName;
            }
            set
            {
                this._subGroupName = value;
            }
        }

        /// <summary>
        /// An empty parentKey falls back to this event's own ParentKey.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new MinKWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };
            }
            else
            {
                return new MinKWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
            }
        }
    }
    public class MinKWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }

        public override object Value { get; set; }

        public MinKWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {

        }
    }
    public class MinKWorkSetDataContext : EPDedicatedEventBase
    {
        private MinKDataCount _value;

        private string _key;

        public override string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public override object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value as MinKDataCount;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
