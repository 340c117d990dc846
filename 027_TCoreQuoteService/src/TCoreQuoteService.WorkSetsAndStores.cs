/*
 * Handles parity-by-reference queries and moves quote and history data through two stages of
 * dedicated event services. SetWorkSetAndStore builds four services that share one fresh GUID
 * prefix: a quote work set, a history work set, and a matching quote store and history store, with
 * each task bound to a data-context type. The work-set handlers check the runtime type of each
 * value and wrap it in the matching store data context for the store. Plain QuoteData and
 * GreeksData are the exception: the quote work set raises their events directly. The store
 * handlers then raise the public events. QueryParityByRef either republishes a cached parity
 * symbol for a five-part symbol key, or records the strike list for that key under its underlying
 * and subscribes the underlying.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Arrives as dynamic and is ignored unless it is a Tuple&lt;string&gt; holding the full
        /// symbol.
        /// </summary>
        private void QueryParityByRef(dynamic args)
        {
            Tuple<string> data = args as Tuple<string>;
            if (data != null)
            {
                string symbol = data.Item1;
                // The symbol must have at least five dot-separated parts, or item[4] throws. Any
                // parts after the fifth are dropped from the key, so "A.B.C.D.E.F" and
                // "A.B.C.D.E.G" share the key "A.B.C.D.E".
                string[] item = symbol.Split('.');
                //IP.TXF,TX,202010,F,0
                string symbolKey = string.Format("{0}.{1}.{2}.{3}.{4}", item[0], item[1], item[2], item[3], item[4]);
                // 查是否有同一個Symbol已經在處理中
                _QryPrtByRefLock.AcquireReaderLock(-1);
                // A key already mapped to a parity symbol is answered from that mapping without
                // touching the strike cache or subscribing again.
                if (_dctQryPrtSym.ContainsKey(symbolKey))
                {
                    // The value is read while the reader lock is held. The lock is then released
                    // before publishing, so event listeners never run under the lock.
                    string prtsymbol = _dctQryPrtSym[symbolKey];
                    _QryPrtByRefLock.ReleaseReaderLock();
                    UpdateQryPrtByRef(symbolKey, prtsymbol);
                    return;
                }
                // The reader lock must be released here because ReaderWriterLock cannot take the
                // writer lock below while this thread still holds a reader lock without upgrading.
                // GetInfo also runs outside any lock.
                _QryPrtByRefLock.ReleaseReaderLock();
                string underlying = GetInfo(symbol).Underlying;
                Dictionary<string, List<decimal>> dctSubQuotePtrRef = null;
                // Another thread may have added the same underlying or key between the reader
                // release and this point. Both branches below therefore work as get-or-add, and
                // the second thread reuses the first thread's entries instead of replacing them.
                _QryPrtByRefLock.AcquireWriterLock(-1);
                try
                {
                // _dctSubQuotePrtRef has two levels: the underlying maps to a dictionary, and that
                // dictionary maps each five-part symbol key to its list of strike prices.
                if (!_dctSubQuotePrtRef.ContainsKey(underlying))
                {
                    dctSubQuotePtrRef = new Dictionary<string, List<decimal>>();
                    _dctSubQuotePrtRef[underlying] = dctSubQuotePtrRef;
                }
                else
                {
                    dctSubQuotePtrRef = _dctSubQuotePrtRef[underlying];
                }
                List<decimal> strikes = null;
                // The strike list for a key is built only once. A repeat query for the same key
                // keeps the stored list and only falls through to SubSymbol.
                if (!dctSubQuotePtrRef.ContainsKey(symbolKey))
                {
                    strikes = new List<decimal>();
                    SymbolInfoBase info = GetSymbolInfo(symbol);
                    List<string> lstStrikes = new List<string>();
                    // If no symbol info is found, an empty strike list is still stored for the
                    // key. Later queries will not retry the lookup.
                    if (info != null)
                    {
                        lstStrikes = info.ClassTypeInfo.StrikeList;
                    }
                    foreach (var strikePx in lstStrikes)
                    {
                        // Every strike string must parse as a decimal. decimal.Parse uses the
                        // current culture and throws on bad input, which escapes this method after
                        // the writer lock is released.
                        strikes.Add(decimal.Parse(strikePx));
                    }
                    // The list is stored only after every strike has parsed. If any parse fails,
                    // nothing is stored for this key, and the finally block still releases the
                    // writer lock.
                    dctSubQuotePtrRef[symbolKey] = strikes;
                }
                }
                finally
                {
                _QryPrtByRefLock.ReleaseWriterLock();
                }
                // Runs outside the lock on every cache-miss path, including repeats for a key
                // whose strikes are already stored.
                SubSymbol(underlying);
            }
        }
        /// <summary>
        /// Publishes a (symbol key, parity symbol) pair on RtnParityByRefPlatform for whoever
        /// listens to parity-by-reference replies.
        /// </summary>
        private void UpdateQryPrtByRef(string symbol, string prtsymbol)
        {
            Tuple<string, string> args = Tuple.Create(symbol, prtsymbol);
            RtnParityByRefPlatform.Publish(args);
        }
        /// <summary>
        /// Each call creates one new GUID and uses it as the prefix for all four service IDs, for
        /// example "&lt;guid&gt;_QuoteWorkSet". A later call first destroys each service recorded
        /// under the old ID, so calling it again replaces the pipeline instead of adding a second
        /// one.
        /// </summary>
        private void SetWorkSetAndStore(string serviceGUID)
        {
            try
            {
                string uid = Guid.NewGuid().ToString();

                #region QuoteWorkSet
                // The stored ID is empty or null on the first call, so there is nothing to destroy
                // until a pipeline already exists.
                if (!string.IsNullOrEmpty(_quoteWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteWorkSetID);
                }
                _quoteWorkSetID = uid + "_QuoteWorkSet";
                IDedicatedEventService dsQuoteWorkSet = _dsFactor.FetchDedicatedEventService(_quoteWorkSetID);
                // All eight tasks point at the same handler. The data-context type only decides
                // which task a fed item goes to. OnQuoteWorkSetTask then branches on the runtime
                // type of the value it receives.
                dsQuoteWorkSet
                .AddTask("OnQuoteWorkSetTask1", typeof(QuoteWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask2", typeof(GreeksWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask3", typeof(UserDefineWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask4", typeof(SnapshotQuoteWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask5", typeof(SnapshotGreeksWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask6", typeof(SnapshotUnderlyingListWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask7", typeof(SnapshotUnderlyingFListWorkSetDataContext), OnQuoteWorkSetTask)
                .AddTask("OnQuoteWorkSetTask8", typeof(SnapshotSymbolListWorkSetDataContext), OnQuoteWorkSetTask);
                // The field is assigned only after every task is registered, so code using
                // _quoteWorkSet never sees a service without tasks.
                _quoteWorkSet = dsQuoteWorkSet;
                #endregion
                #region QuoteHistoryWorkSet
                if (!string.IsNullOrEmpty(_quoteHistoryWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryWorkSetID);
                }
                _quoteHistoryWorkSetID = uid+ "_QuoteHistoryWorkSet";
                IDedicatedEventService dsQuoteHistoryWorkSet = _dsFactor.FetchDedicatedEventService(_quoteHistoryWorkSetID);
                // Task names repeat those of the quote work set. They live in a separate service,
                // so they do not clash. Every task goes to OnQuoteHistoryWorkSetTask.
                dsQuoteHistoryWorkSet
                .AddTask("OnQuoteWorkSetTask1", typeof(MatchListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask2", typeof(PriceListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask3", typeof(MinKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask4", typeof(DayKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask5", typeof(VolWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask6", typeof(VolTWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask7", typeof(SecGreeksWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask8", typeof(SecWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                .AddTask("OnQuoteWorkSetTask9", typeof(DayVolWorkSetDataContext), OnQuoteHistoryWorkSetTask);
                _quoteHistoryWorkSet = dsQuoteHistoryWorkSet;
                #endregion
                #region QuoteStore
                if (!string.IsNullOrEmpty(_quoteStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteStoreID);
                }
                _quoteStoreID = uid + "_QuoteStoreSet";
                // Unlike the work sets, both stores are fetched with an extra argument of 1. The
                // field is assigned before its tasks are added.
                _quoteStore = _dsFactor.FetchDedicatedEventService(_quoteStoreID, 1);
                // These store contexts are the types that OnQuoteWorkSetTask feeds, so each type
                // fed there has a task here routing it to OnQuoteStoreTask.
                _quoteStore
                .AddTask("OnQuoteStoreTask1", typeof(QuoteStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask2", typeof(GreeksStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask3", typeof(UserDefineStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask4", typeof(SnapshotQuoteStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask5", typeof(SnapshotGreeksStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask6", typeof(SnapshotUnderlyingListStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask7", typeof(SnapshotUnderlyingFListStoreDataContext), OnQuoteStoreTask)
                .AddTask("OnQuoteStoreTask8", typeof(SnapshotSymbolListStoreDataContext), OnQuoteStoreTask);
                #endregion
                #region QuoteHistoryStore
                if (!string.IsNullOrEmpty(_quoteHistoryStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryStoreID);
                }
                _quoteHistoryStoreID = uid + "_QuoteHistoryStoreSet";
                _quoteHistoryStore = _dsFactor.FetchDedicatedEventService(_quoteHistoryStoreID, 1);
                // History store contexts are what OnQuoteHistoryWorkSetTask feeds. Note that
                // HistoryTickDataCount arrives wrapped in a VolTStoreDataContext, so it runs
                // through task 6.
                _quoteHistoryStore
                .AddTask("OnQuoteStoreTask1", typeof(MatchListStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask2", typeof(PriceListStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask3", typeof(MinKStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask4", typeof(DayKStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask5", typeof(VolStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask6", typeof(VolTStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask7", typeof(SecGreeksStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask8", typeof(SecStoreDataContext), OnQuoteHistoryStoreTask)
                .AddTask("OnQuoteStoreTask9", typeof(DayVolStoreDataContext), OnQuoteHistoryStoreTask);
                #endregion

            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown. Steps after the failing one are skipped,
                // so their ID and service fields keep whatever values they had before this call.
                _logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// First stage for live and snapshot quotes. The value is tested against one type after
        /// another, and the first match handles it and returns. The Tuple checks come before the
        /// plain QuoteData and GreeksData checks, and a value matching no type does nothing.
        /// </summary>
        private void OnQuoteWorkSetTask(string key, dynamic value, IDictionary<string, dynamic> cache, IDictionary<string, dynamic> shareCache)
        {
            try
            {
                #region SnapshotSymbolList
                // A (string, string) pair is a snapshot symbol-list entry. It is re-keyed with the
                // incoming task key and passed on whole to the store, which splits it back into
                // two strings for OnSnapshotSymbolList.
                Tuple<string, string> data = value as Tuple<string, string>;
                if (data != null)
                {
                    SnapshotSymbolListStoreDataContext sym = new SnapshotSymbolListStoreDataContext()
                    {
                        Key = key,
                        Value = value
                    };
                    _quoteStore.Feed(sym);
                    return;
                }
                #endregion

                #region Snapshot Match Price
                // Snapshot quotes are re-keyed by the symbol inside Item2. If Item2 is null, the
                // NullReferenceException is caught and logged below, and nothing is fed.
                Tuple<string, QuoteData> SnapshotMatch = value as Tuple<string, QuoteData>;
                if (SnapshotMatch != null)
                {
                    SnapshotQuoteStoreDataContext SProMatch = new SnapshotQuoteStoreDataContext()
                    {
                        Key = SnapshotMatch.Item2.Symbol,
                        Value = SnapshotMatch
                    };
                    _quoteStore.Feed(SProMatch);
                    return;
                }
                #endregion
                #region Snapshot Generated Greeks
                Tuple<string, GreeksData> SnapshotGreeks = value as Tuple<string, GreeksData>;
                if (SnapshotGreeks != null)
                {
                    SnapshotGreeksStoreDataContext SProGreeks = new SnapshotGreeksStoreDataContext()
                    {
                        Key = SnapshotGreeks.Item2.Symbol,
                        Value = SnapshotGreeks
                    };
                    _quoteStore.Feed(SProGreeks);
                    return;
                }
                #endregion

                #region Symbol Match Price
                // Plain quote and greeks updates skip the store. Their events fire here on the
                // work-set task, so OnQuoteStoreTask returns without raising anything for these
                // types.
                QuoteData SymbolMatch = value as QuoteData;
                if (SymbolMatch != null)
                {
                    if (OnQuoteData != null) OnQuoteData(SymbolMatch.Symbol, SymbolMatch);
                    return;
                }
                #endregion

                #region Symbol Generated Greeks
                GreeksData SymbolGreeks = value as GreeksData;
                if (SymbolGreeks != null)
                {
                    if (OnGreeksData != null) OnGreeksData(SymbolGreeks.Symbol, SymbolGreeks);
                    return;
                }
                #endregion
                #region UserDefine Symbol
                // User-defined data is keyed by its own Symbol. Unlike plain quotes, it reaches
                // its event only through the store stage.
                UserDefineData UserDefineSymbol = value as UserDefineData;
                if (UserDefineSymbol != null)
                {
                    UserDefineStoreDataContext SUserDefine = new UserDefineStoreDataContext()
                    {
                        Key = UserDefineSymbol.Symbol,
                        Value = UserDefineSymbol
                    };
                    _quoteStore.Feed(SUserDefine);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are logged with message and stack trace and then swallowed, so the
                // failing item is dropped.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// First stage for history queries. Each recognized result type is wrapped in its matching
        /// store context under the key "Symbol,StartTime,EndTime". For example, symbol S with start
        /// T1 and end T2 gives "S,T1,T2". The times are formatted by ToString in the current
        /// culture. The first type that matches handles the value.
        /// </summary>
        private void OnQuoteHistoryWorkSetTask(string key, dynamic value, IDictionary<string, dynamic> cache, IDictionary<string, dynamic> shareCache)
        {
            try
            {
                #region SecData
                SecDataCount SData = value as SecDataCount;
                if (SData != null)
                {
                    SecStoreDataContext SecSConText = new SecStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", SData.Symbol, SData.StartTime.ToString(), SData.EndTime.ToString()),
                        Value = SData
                    };
                    _quoteHistoryStore.Feed(SecSConText);
                    return;
                }
                #endregion
                #region MatchListData
                MatchListDataCount ListData = value as MatchListDataCount;
                if (ListData != null)
                {
                    MatchListStoreDataContext MatchSConText = new MatchListStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", ListData.Symbol, ListData.StartTime.ToString(), ListData.EndTime.ToString()),
                        Value = ListData
                    };
                    _quoteHistoryStore.Feed(MatchSConText);
                    return;
                }
                #endregion
                #region PriceListData
                PriceListDataCount List = value as PriceListDataCount;
                if (List != null)
                {
                    PriceListStoreDataContext PriceSConText = new PriceListStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", List.Symbol, List.StartTime.ToString(), List.EndTime.ToString()),
                        Value = List
                    };
                    _quoteHistoryStore.Feed(PriceSConText);
                    return;
                }
                #endregion
                #region MinKData
                MinKDataCount MinK = value as MinKDataCount;
                if (MinK != null)
                {
                    MinKStoreDataContext MinKSConText = new MinKStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", MinK.Symbol, MinK.StartTime.ToString(), MinK.EndTime.ToString()),
                        Value = MinK
                    };
                    _quoteHistoryStore.Feed(MinKSConText);
                    return;
                }
                #endregion
                #region DayKData
                DayKDataCount DayK = value as DayKDataCount;
                if (DayK != null)
                {
                    DayKStoreDataContext DayKSConText = new DayKStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", DayK.Symbol, DayK.StartTime.ToString(), DayK.EndTime.ToString()),
                        Value = DayK
                    };
                    _quoteHistoryStore.Feed(DayKSConText);
                    return;
                }
                #endregion
                #region MinGreeksvalueData
                // VolDataCount goes to the history store whatever its ExtendGreeks value. The
                // store stage is where that value picks the event.
                VolDataCount VData = value as VolDataCount;
                if (VData != null)
                {
                    VolStoreDataContext VolSConText = new VolStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", VData.Symbol, VData.StartTime.ToString(), VData.EndTime.ToString()),
                        Value = VData
                    };
                    _quoteHistoryStore.Feed(VolSConText);
                    return;
                }
                #endregion
                #region  DayVolData
                DayVolDataCount DVData = value as DayVolDataCount;
                if (DVData != null)
                {
                    DayVolStoreDataContext DayVolSConText = new DayVolStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", DVData.Symbol, DVData.StartTime.ToString(), DVData.EndTime.ToString()),
                        Value = DVData
                    };
                    _quoteHistoryStore.Feed(DayVolSConText);
                    return;
                }
                #endregion
                #region HistoryTickData
                // Tick history uses VolTStoreDataContext as its wrapper. No store context of its
                // own is registered.
                HistoryTickDataCount VTData = value as HistoryTickDataCount;
                if (VTData != null)
                {
                    VolTStoreDataContext VTolSConText = new VolTStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", VTData.Symbol, VTData.StartTime.ToString(), VTData.EndTime.ToString()),
                        Value = VTData
                    };
                    _quoteHistoryStore.Feed(VTolSConText);
                    return;
                }
                #endregion
                #region Sec Greeks Data              
                // This is the last check, so it has no return. A value of any unlisted type falls
                // through and is ignored.
                SecGreeksDataCount SGData = value as SecGreeksDataCount;
                if (SGData != null)
                {
                    SecGreeksStoreDataContext SecGreeksSConText = new SecGreeksStoreDataContext()
                    {
                        Key = string.Format("{0},{1},{2}", SGData.Symbol, SGData.StartTime.ToString(), SGData.EndTime.ToString()),
                        Value = SGData
                    };
                    _quoteHistoryStore.Feed(SecGreeksSConText);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the quote work-set handler.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Second stage for quote data. The store tasks call it with the values the quote work set
        /// fed. It tests the same types in the same order and raises the public event that matches,
        /// if a handler is attached.
        /// </summary>
        private void OnQuoteStoreTask(string key, dynamic value, IDictionary<string, dynamic> cache, IDictionary<string, dynamic> shareCache)
        {
            try
            {
                #region SnapshotSymbolList
                Tuple<string, string> data = value as Tuple<string, string>;
                if (data != null)
                {
                    // Item1 and Item2 are the two strings the work set received, passed through
                    // unchanged.
                    if (OnSnapshotSymbolList != null) OnSnapshotSymbolList(data.Item1, data.Item2);
                    return;
                }
                #endregion

                #region Snapshot Match Price
                Tuple<string, QuoteData> SnapshotMatch = value as Tuple<string, QuoteData>;
                if (SnapshotMatch != null)
                {
                    // The symbol comes from the QuoteData, and Item1 is passed as the second
                    // argument. A snapshot event therefore carries the tuple's string beside the
                    // quote.
                    if (OnSnapshotQuoteData != null) OnSnapshotQuoteData(SnapshotMatch.Item2.Symbol, SnapshotMatch.Item1, SnapshotMatch.Item2);
                    return;
                }
                #endregion
                #region Snapshot Generated Greeks
                Tuple<string, GreeksData> SnapshotGreeks = value as Tuple<string, GreeksData>;
                if (SnapshotGreeks != null)
                {
                    if (OnSnapshotGreeksData != null) OnSnapshotGreeksData(SnapshotGreeks.Item2.Symbol, SnapshotGreeks.Item1, SnapshotGreeks.Item2);
                    return;
                }
                #endregion

                #region Symbol Match Price
                // QuoteData and GreeksData stop here and raise nothing. Their events were already
                // raised by OnQuoteWorkSetTask, so raising them again would fire twice.
                QuoteData SymbolMatch = value as QuoteData;
                if (SymbolMatch != null)
                {
                    return;
                }
                #endregion

                #region Symbol Generated Greeks
                GreeksData SymbolGreeks = value as GreeksData;
                if (SymbolGreeks != null)
                {
                    return;
                }
                #endregion
                #region UserDefine Symbol
                // Only user-defined data raises its event from this stage rather than from the
                // work set.
                UserDefineData UserDefineSymbol = value as UserDefineData;
                if (UserDefineSymbol != null)
                {
                    if (OnUserDefineData != null) OnUserDefineData(UserDefineSymbol.Symbol, UserDefineSymbol);
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Second stage for history data. It turns each result type into the matching event, with
        /// symbol, start, end and count, plus PiecewiseKey for the second, minute and per-second
        /// greeks kinds. Matching is by runtime type and stops at the first hit.
        /// </summary>
        private void OnQuoteHistoryStoreTask(string key, dynamic value, IDictionary<string, dynamic> cache, IDictionary<string, dynamic> shareCache)
        {
            try
            {
                #region SecData
                SecDataCount SData = value as SecDataCount;
                if (SData != null)
                {
                    if (On1SecData != null)
                        On1SecData(SData.Symbol, SData.StartTime, SData.EndTime, SData.Count, SData.PiecewiseKey);
                    return;
                }
                #endregion
                #region MatchListData
                MatchListDataCount ListData = value as MatchListDataCount;
                if (ListData != null)
                {
                    if (OnMatchListData != null)
                        OnMatchListData(ListData.Symbol, ListData.StartTime, ListData.EndTime, ListData.Count);
                    return;
                }
                #endregion
                #region PriceListData
                PriceListDataCount List = value as PriceListDataCount;
                if (List != null)
                {
                    if (OnPriceListData != null)
                        OnPriceListData(List.Symbol, List.StartTime, List.EndTime, List.Count);
                    return;
                }
                #endregion
                #region MinKData
                MinKDataCount MinK = value as MinKDataCount;
                if (MinK != null)
                {
                    if (OnMinKData != null)
                        OnMinKData(MinK.Symbol, MinK.StartTime, MinK.EndTime, MinK.Count, MinK.PiecewiseKey);
                    return;
                }
                #endregion
                #region DayKData
                DayKDataCount DayK = value as DayKDataCount;
                if (DayK != null)
                {
                    if (OnDayKData != null)
                        OnDayKData(DayK.Symbol, DayK.StartTime, DayK.EndTime, DayK.Count);
                    return;
                }
                #endregion
                #region MinGreeksvalueData
                VolDataCount VData = value as VolDataCount;
                if (VData != null)
                {
                    // ExtendGreeks selects the minute event: 0 raises OnMinGreeksData, 1 raises
                    // OnMinIvData and 2 raises OnMinPCRatioData. Any other value raises nothing
                    // but still returns.
                    if (VData.ExtendGreeks == 0)
                    {
                        if (OnMinGreeksData != null)
                            OnMinGreeksData(VData.Symbol, VData.StartTime, VData.EndTime, VData.Count, VData.PiecewiseKey);
                    }
                    else if (VData.ExtendGreeks == 1)
                    {
                        if (OnMinIvData != null)
                            OnMinIvData(VData.Symbol, VData.StartTime, VData.EndTime, VData.Count, VData.PiecewiseKey);
                    }
                    else if (VData.ExtendGreeks == 2)
                    {
                        if (OnMinPCRatioData != null)
                            OnMinPCRatioData(VData.Symbol, VData.StartTime, VData.EndTime, VData.Count, VData.PiecewiseKey);
                    }
                    return;
                }
                #endregion
                #region  DayVolData
                DayVolDataCount DVData = value as DayVolDataCount;
                if (DVData != null)
                {
                    // The same 0, 1 and 2 selection applies to day data, but these events carry no
                    // PiecewiseKey.
                    if (DVData.ExtendGreeks == 0)
                    {
                        if (OnDayGreeksData != null)
                            OnDayGreeksData(DVData.Symbol, DVData.StartTime, DVData.EndTime, DVData.Count);
                    }
                    else if (DVData.ExtendGreeks == 1)
                    {
                        if (OnDayIvData != null)
                            OnDayIvData(DVData.Symbol, DVData.StartTime, DVData.EndTime, DVData.Count);
                    }
                    else if (DVData.ExtendGreeks == 2)
                    {
                        if (OnDayPCRatioData != null)
                            OnDayPCRatioData(DVData.Symbol, DVData.StartTime, DVData.EndTime, DVData.Count);
                    }
                    return;
                }
                #endregion
                #region HistoryTickData
                // Tick history raises OnHistoryTickData with no PiecewiseKey, even though it came
                // through the VolT store task.
                HistoryTickDataCount VTData = value as HistoryTickDataCount;
                if (VTData != null)
                {
                    if (OnHistoryTickData != null)
                        OnHistoryTickData(VTData.Symbol, VTData.StartTime, VTData.EndTime, VTData.Count);
                    return;
                }
                #endregion
                #region Sec Greeks Data              
                SecGreeksDataCount SGData = value as SecGreeksDataCount;
                if (SGData != null)
                {
                    // Per-second greeks have only two kinds: 0 raises On1SecGreeksData and 1
                    // raises On1SecIvData. A value of 2 or any other value raises nothing.
                    if (SGData.ExtendGreeks == 0)
                    {
                        if (On1SecGreeksData != null)
                            On1SecGreeksData(SGData.Symbol, SGData.StartTime, SGData.EndTime, SGData.Count, SGData.PiecewiseKey);
                    }
                    else if (SGData.ExtendGreeks == 1)
                    {
                        if (On1SecIvData != null)
                            On1SecIvData(SGData.Symbol, SGData.StartTime, SGData.EndTime, SGData.Count, SGData.PiecewiseKey);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failing event handler does not reach the store
                // service.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Connects the _quoteApi field with _connectType_ and logs the returned code. The
        /// subscription level is then set to 1 whatever that code is.
        /// </summary>
        protected void Connect(GarviRex.LormeLinAPIEx quoteApi)
        {
            int ret =  TCoreAPI.Quote.Connect(_quoteApi, _connectType_);
            _logManager.Info($"[{ret}] TCoreQuoteService Connect result[{ret}]");
            _quoteApi.SetSubscriptionLevel(1);
        }

        public void SubSavedQuoteSymbols()
        {
        }
    }
}
