/*
 * Handles the quote API's callbacks for this service: connection messages, per-symbol clear
 * requests, and live quote and greeks updates. Live updates pass through a once-per-minute debug
 * log. They are then staged in per-key pending dictionaries and ordered lists (quoteUptQueue,
 * grkUptQueue), and the matching worker (qUptWorker or gkUptWorker) is resumed. Keys flagged in
 * _dctSubcribeQuote or _dctSubcribeGreeks jump to the front of those lists. A clear request flags
 * buffered quote and greeks entries, drops matching order-book entries and announces each dropped
 * one through OnPriceListData. The shared dictionaries and lists are each guarded by locking the
 * collection itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using GarviRex;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {

        #region 시세 종목 변경, Clear
        /// <summary>
        /// Clears buffered state for every key containing the Clear string, in three steps. Quote
        /// entries are flagged first, then greeks entries, then order-book entries are removed and
        /// announced. Quote and greeks entries are only flagged and stay in their dictionaries.
        /// Order-book entries are actually deleted.
        /// </summary>
        protected void ClearQuoteObj(string Clear)
        {
            //버퍼 종목 Clear
            lock (_dctQuoteData)
            {
                // Matching uses Contains, so any key that includes the string anywhere is
                // affected, not only an equal key. A null Clear string makes Contains throw here,
                // before the try block below.
                foreach (string key in _dctQuoteData.Keys)
                {
                    if (key.Contains(Clear))
                    {
                        _dctQuoteData[key].Clear = true;
                    }
                }
            }

            // The greeks buffer is flagged under its own lock, taken after the quote lock is
            // released, so the two locks are never held together.
            lock (_dctGreeksData)
            {
                foreach (string key in _dctGreeksData.Keys)
                {
                    if (key.Contains(Clear))
                    {
                        _dctGreeksData[key].Clear = true;
                    }
                }
            }

            // Any failure while collecting or removing order-book keys is swallowed, so this block
            // never throws to the caller.
            try
            {
                // QuoteClear 후 Hoga Clear
                List<string> keylist = new List<string>();
                // Matching keys are gathered first and removed in a second loop because a
                // Dictionary cannot be modified while its Keys are being enumerated.
                lock (dict_priceListData)
                {
                    foreach (string key in dict_priceListData.Keys)
                    {
                        if (key.Contains(Clear))
                        {
                            keylist.Add(key);
                        }
                    }

                    foreach (string key in keylist)
                    {
                        dict_priceListData.Remove(key);
                    }
                }

                // Notices are raised after the dict_priceListData lock is released, so handlers do
                // not run while it is held.
                foreach (string key in keylist)
                {
                    try
                    {
                        // Order-book keys are "Symbol,StartTime,EndTime", passed on in that order.
                        // A key with fewer than three parts throws here and is skipped.
                        string[] stritems = key.Split(',');

                        // With no subscriber the entries are still removed, just without a notice.
                        if (OnPriceListData != null)
                        {
                            string symbol = stritems[0];
                            // The second and third parts must parse as integers, because they are
                            // passed on as hogaDecimal and hogaCount. If int.Parse fails, the
                            // catch below skips only this key's notice and the loop goes on to the
                            // next key.
                            int hogaDecimal = int.Parse(stritems[1]);
                            int hogaCount = int.Parse(stritems[2]);

                            OnPriceListData(symbol, hogaDecimal, hogaCount, 0);
                        }
                    }
                    catch
                    {

                    }
                }

            }
            catch
            {

            }


        }
        #endregion

        #region 이벤트
        /// <summary>
        /// Receives status messages from the quote API. Type 2 messages drive connection state and
        /// clear requests; all other types are only logged.
        /// </summary>
        protected void QuoteAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            // Every message is logged except type 1 with code 5.
            if (!(msgType == 1
                     && msgCode == 5))
            {
                _logManager.Info(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnCommandMsg[{1},{2},{3}] ",
                    _shortID, msgType, msgCode, msgContent));
            }

            // Type 2 codes other than 1, 0 and 5 fall through and do nothing.
            if (msgType == 2)
            {
                switch (msgCode)
                {
                    // On connect, OnInitialized is raised before the three topic subscriptions are
                    // issued. _isConnected is not set here; it is set in
                    // QuoteAPI_OnGeneralServiceUpdate.
                    case 1:
                        _logManager.Info(string.Format("[{0}] TCoreQuoteService Connected", _shortID));
                        OnInitialized?.Invoke();
                        _quoteApi.TopicSub("App_ShortDollarGreeks");
                        _quoteApi.TopicSub("App_UpdateGreeksSetting2");
                        _quoteApi.TopicSub("SpreadSetting_UpdateOrderSpread");
                        return;
                    case 0:
                        _logManager.Info(string.Format("[{0}] TCoreQuoteService Disconnected", _shortID));
                        // Resetting the flag lets the next QuoteAPI_OnGeneralServiceUpdate run its
                        // one-time start-up again.
                        _isConnected = false;
                        return;
                    case 5:
                        // msgContent is the substring used by ClearQuoteObj. Buffers are cleared
                        // before OnSubSecurityClear subscribers are told.
                        ClearQuoteObj(msgContent);
                        OnSubSecurityClear?.Invoke(msgContent);
                        return;

                }
            }
        }
        /// <summary>
        /// Runs start-up only on the change from disconnected to connected. Later calls while
        /// _isConnected is true do nothing, so worker is resumed once per connection cycle.
        /// </summary>
        protected void QuoteAPI_OnGeneralServiceUpdate()
        {
            if (!_isConnected)
            {
                _isConnected = true;

                int nLoginType;
                // If the permission value is missing or not an integer, TryParse fails and
                // _nLoginType keeps its earlier value.
                if (int.TryParse(_quoteApi.GetGeneralService("PERMISSIONS.General.LoginType"), out nLoginType)) { _nLoginType = nLoginType; }

                //Worker 동작 시작
                worker.Resume();

            }
        }

        #region LOG 집계

        /// <summary>
        /// Writes a debug line for a stock, future or option quote at most once per minute. Either
        /// one shared marker per symbol type or one marker per symbol is used, chosen by logType.
        /// </summary>
        private void LogQuoteData(int symbolType, object quoteData)
        {
            // Any exception is swallowed, for example an InvalidCastException when quoteData does
            // not match symbolType, so logging never interrupts quote handling.
            try
            {
                // Symbol types other than stock, future and option fall through with nothing
                // logged.
                switch (symbolType)
                {
                    case (int)SymbolType.Stock:
                        QuoteDataStock qUpdateStock = (QuoteDataStock)quoteData;
                        decimal quote_tick_time;
                        // TryParse leaves 0 on failure, and the > 0 check below then skips
                        // logging.
                        decimal.TryParse(DateTime.Now.ToString("yyyyMMddHHmmss"), out quote_tick_time);
                        if (quote_tick_time > 0)
                        {
                            //분까지만 본다.
                            quote_tick_time = Decimal.Truncate(quote_tick_time / 100);

                            // With logType 0, one marker covers all stock symbols, so only the
                            // first stock tick of each minute is logged across the whole market.
                            // Any other logType uses a marker per symbol.
                            if (logType == 0)
                            {
                                // The != test is implied by >, so only a strictly later minute
                                // logs. If the clock steps back, nothing logs until the old marker
                                // is passed.
                                if (quote_tick_time != quote_tick_time_s && quote_tick_time > quote_tick_time_s)
                                {
                                    quote_tick_time_s = quote_tick_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateStock.Symbol, qUpdateStock.TradeDate, qUpdateStock.FilledTime, qUpdateStock.TradingPrice, qUpdateStock.TradeQuantity, qUpdateStock.Bid, qUpdateStock.BidVolume, qUpdateStock.Ask, qUpdateStock.AskVolume, qUpdateStock.TradeVolume));
                                }
                            }
                            else
                            {
                                bool logWrite = false;
                                decimal tick_time;
                                // dict_quote_tick_time is shared by stocks, futures and options
                                // and keyed on symbol alone. The first tick seen for a symbol
                                // always logs.
                                if (dict_quote_tick_time.TryGetValue(qUpdateStock.Symbol, out tick_time))
                                {
                                    if (quote_tick_time != tick_time && quote_tick_time > tick_time)
                                    {
                                        logWrite = true;
                                    }
                                }
                                else
                                {
                                    logWrite = true;
                                }

                                if (logWrite)
                                {
                                    dict_quote_tick_time[qUpdateStock.Symbol] = quote_tick_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateStock.Symbol, qUpdateStock.TradeDate, qUpdateStock.FilledTime, qUpdateStock.TradingPrice, qUpdateStock.TradeQuantity, qUpdateStock.Bid, qUpdateStock.BidVolume, qUpdateStock.Ask, qUpdateStock.AskVolume, qUpdateStock.TradeVolume));
                                }
                            }
                        }
                        break;
                    // Futures follow the stock logic, but shared mode uses quote_tick_time_f as
                    // its marker.
                    case (int)SymbolType.Future:
                        QuoteDataFuture qUpdateFuture = (QuoteDataFuture)quoteData;
                        decimal quote_tick_f_time;
                        decimal.TryParse(DateTime.Now.ToString("yyyyMMddHHmmss"), out quote_tick_f_time);
                        if (quote_tick_f_time > 0)
                        {
                            //분까지만 본다.
                            quote_tick_f_time = Decimal.Truncate(quote_tick_f_time / 100);

                            if (logType == 0)
                            {
                                if (quote_tick_f_time != quote_tick_time_f && quote_tick_f_time > quote_tick_time_f)
                                {
                                    quote_tick_time_f = quote_tick_f_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateFuture.Symbol, qUpdateFuture.TradeDate, qUpdateFuture.FilledTime, qUpdateFuture.TradingPrice, qUpdateFuture.TradeQuantity, qUpdateFuture.Bid, qUpdateFuture.BidVolume, qUpdateFuture.Ask, qUpdateFuture.AskVolume, qUpdateFuture.TradeVolume));
                                }
                            }
                            else
                            {
                                bool logWrite = false;
                                decimal tick_time;
                                if (dict_quote_tick_time.TryGetValue(qUpdateFuture.Symbol, out tick_time))
                                {
                                    if (quote_tick_f_time != tick_time && quote_tick_f_time > tick_time)
                                    {
                                        logWrite = true;
                                    }
                                }
                                else
                                {
                                    logWrite = true;
                                }

                                if (logWrite)
                                {
                                    dict_quote_tick_time[qUpdateFuture.Symbol] = quote_tick_f_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateFuture.Symbol, qUpdateFuture.TradeDate, qUpdateFuture.FilledTime, qUpdateFuture.TradingPrice, qUpdateFuture.TradeQuantity, qUpdateFuture.Bid, qUpdateFuture.BidVolume, qUpdateFuture.Ask, qUpdateFuture.AskVolume, qUpdateFuture.TradeVolume));
                                }
                            }
                        }
                        break;
                    // Options follow the same logic, with quote_tick_time_o as the shared-mode
                    // marker.
                    case (int)SymbolType.Option:
                        QuoteDataOption qUpdateOption = (QuoteDataOption)quoteData;
                        decimal quote_tick_o_time;
                        decimal.TryParse(DateTime.Now.ToString("yyyyMMddHHmmss"), out quote_tick_o_time);
                        if (quote_tick_o_time > 0)
                        {
                            //분까지만 본다.
                            quote_tick_o_time = Decimal.Truncate(quote_tick_o_time / 100);

                            if (logType == 0)
                            {
                                if (quote_tick_o_time != quote_tick_time_o && quote_tick_o_time > quote_tick_time_o)
                                {
                                    quote_tick_time_o = quote_tick_o_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateOption.Symbol, qUpdateOption.TradeDate, qUpdateOption.FilledTime, qUpdateOption.TradingPrice, qUpdateOption.TradeQuantity, qUpdateOption.Bid, qUpdateOption.BidVolume, qUpdateOption.Ask, qUpdateOption.AskVolume, qUpdateOption.TradeVolume));
                                }
                            }
                            else
                            {
                                bool logWrite = false;
                                decimal tick_time;
                                if (dict_quote_tick_time.TryGetValue(qUpdateOption.Symbol, out tick_time))
                                {
                                    if (quote_tick_o_time != tick_time && quote_tick_o_time > tick_time)
                                    {
                                        logWrite = true;
                                    }
                                }
                                else
                                {
                                    logWrite = true;
                                }

                                if (logWrite)
                                {
                                    dict_quote_tick_time[qUpdateOption.Symbol] = quote_tick_o_time;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}", qUpdateOption.Symbol, qUpdateOption.TradeDate, qUpdateOption.FilledTime, qUpdateOption.TradingPrice, qUpdateOption.TradeQuantity, qUpdateOption.Bid, qUpdateOption.BidVolume, qUpdateOption.Ask, qUpdateOption.AskVolume, qUpdateOption.TradeVolume));
                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the same once-per-minute debug throttling to greeks updates. Only symbols
        /// starting with TC.O or TC.F are handled; every other symbol is skipped.
        /// </summary>
        private void LogGreeksData(int symbolType, object quoteData)
        {
            try
            {
                // A quoteData that is not OptionGreeks throws here, and the catch below swallows
                // it.
                OptionGreeks greeksUpdate = (OptionGreeks)quoteData;
                if (greeksUpdate.Symbol.StartsWith("TC.O"))
                {
                    decimal greeks_tick_time;
                    decimal.TryParse(DateTime.Now.ToString("yyyyMMddHHmmss"), out greeks_tick_time);
                    if (greeks_tick_time > 0)
                    {
                        //분까지만 본다.
                        greeks_tick_time = Decimal.Truncate(greeks_tick_time / 100);

                        // In shared mode, all TC.O symbols share greeks_tick_time_o, so one greeks
                        // line per minute is written for the whole group.
                        if (logType == 0)
                        {
                            if (greeks_tick_time != greeks_tick_time_o && greeks_tick_time > greeks_tick_time_o)
                            {
                                greeks_tick_time_o = greeks_tick_time;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}", greeksUpdate.Symbol, greeksUpdate.ImpVol, greeksUpdate.BIV, greeksUpdate.SIV, greeksUpdate.Delta, greeksUpdate.Gamma, greeksUpdate.Theta, greeksUpdate.Vega));
                            }
                        }
                        else
                        {
                            bool logWrite = false;
                            decimal tick_time;
                            // dict_greeks_tick_time is keyed by symbol only, not by greeks type.
                            // Two greeks types of one symbol therefore share a slot, and only the
                            // first to arrive in a minute is logged.
                            if (dict_greeks_tick_time.TryGetValue(greeksUpdate.Symbol, out tick_time))
                            {
                                if (greeks_tick_time != tick_time && greeks_tick_time > tick_time)
                                {
                                    logWrite = true;
                                }
                            }
                            else
                            {
                                logWrite = true;
                            }

                            if (logWrite)
                            {
                                dict_greeks_tick_time[greeksUpdate.Symbol] = greeks_tick_time;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}", greeksUpdate.Symbol, greeksUpdate.ImpVol, greeksUpdate.BIV, greeksUpdate.SIV, greeksUpdate.Delta, greeksUpdate.Gamma, greeksUpdate.Theta, greeksUpdate.Vega));
                            }
                        }
                    }

                }
                else if (greeksUpdate.Symbol.StartsWith("TC.F"))
                {
                    // The TC.F branch repeats the TC.O logic, with greeks_tick_time_f as the
                    // shared-mode marker.
                    decimal greeks_tick_time;
                    decimal.TryParse(DateTime.Now.ToString("yyyyMMddHHmmss"), out greeks_tick_time);
                    if (greeks_tick_time > 0)
                    {
                        //분까지만 본다.
                        greeks_tick_time = Decimal.Truncate(greeks_tick_time / 100);

                        if (logType == 0)
                        {
                            if (greeks_tick_time != greeks_tick_time_f && greeks_tick_time > greeks_tick_time_f)
                            {
                                greeks_tick_time_f = greeks_tick_time;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}", greeksUpdate.Symbol, greeksUpdate.ImpVol, greeksUpdate.BIV, greeksUpdate.SIV, greeksUpdate.Delta, greeksUpdate.Gamma, greeksUpdate.Theta, greeksUpdate.Vega));
                            }
                        }
                        else
                        {
                            bool logWrite = false;
                            decimal tick_time;
                            if (dict_greeks_tick_time.TryGetValue(greeksUpdate.Symbol, out tick_time))
                            {
                                if (greeks_tick_time != tick_time && greeks_tick_time > tick_time)
                                {
                                    logWrite = true;
                                }
                            }
                            else
                            {
                                logWrite = true;
                            }

                            if (logWrite)
                            {
                                dict_greeks_tick_time[greeksUpdate.Symbol] = greeks_tick_time;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}", greeksUpdate.Symbol, greeksUpdate.ImpVol, greeksUpdate.BIV, greeksUpdate.SIV, greeksUpdate.Delta, greeksUpdate.Gamma, greeksUpdate.Theta, greeksUpdate.Vega));
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// Entry point for live data. Extension data goes to _quoteWorkSet. Per-symbol quotes and
        /// greeks are merged into pending state, queued for their worker, and the worker is
        /// resumed. Other dataType values are ignored.
        /// </summary>
        protected void QuoteAPI_OnQuoteDataSyn(int symbolType, int dataType, object quoteData, string strModified)
        {
            try
            {
                // Extension data is converted only when OnUserDefineData has subscribers;
                // otherwise it is dropped before conversion.
                if (dataType == (int)GarviRex.QuoteDataType.qdtExtension)
                {
                    if (OnUserDefineData != null)
                    {
                        UserDefineData usrQuoteData = null;
                        // A null result from GetUserDefineQuote means nothing is fed and nothing
                        // is logged.
                        usrQuoteData = GetUserDefineQuote((UsedefQuote)quoteData);

                        if (usrQuoteData != null)
                        {
                            if (_quoteWorkSet == null)
                            {
                                _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteWorkSet is null", _shortID, usrQuoteData.Symbol));
                            }
                            else
                            {
                                // The work item is keyed by the converted symbol, so _quoteWorkSet
                                // receives one context per update with the symbol as Key.
                                UserDefineWorkSetDataContext context = new UserDefineWorkSetDataContext
                                {
                                    Key = usrQuoteData.Symbol,
                                    Value = usrQuoteData
                                };

                                _quoteWorkSet.Feed(context);
                            }
                        }
                    }
                }
                else
                {


                    if (dataType == (int)GarviRex.QuoteDataType.qdtByUnitSec)
                    {
                        if (quoteData != null)
                        {
                            string symbol = "";
                            List<string> strModifiedList = new List<string>();

                            switch (symbolType)
                            {
                                case (int)SymbolType.Stock:
                                    symbol = ((QuoteDataStock)quoteData).Symbol;
                                    break;
                                case (int)SymbolType.Future:
                                    symbol = ((QuoteDataFuture)quoteData).Symbol;
                                    break;
                                case (int)SymbolType.Option:
                                    symbol = ((QuoteDataOption)quoteData).Symbol;
                                    // Only options track changed field names. strModified must not
                                    // be null here, or Split throws and the outer catch logs an
                                    // error and drops the update.
                                    strModifiedList = strModified.Split(';').ToList();
                                    // Changed field names build up as a union for each symbol. For
                                    // example, a stored {Bid} plus an incoming "Bid;Ask" gives
                                    // {Bid, Ask}, with no duplicates.
                                    lock (quoteUptModified)
                                    {
                                        if (quoteUptModified.ContainsKey(symbol))
                                        {
                                            List<string> arrModifiedList = quoteUptModified[symbol];
                                            if (arrModifiedList != null)
                                            {
                                                foreach (string st in strModifiedList)
                                                {
                                                    if (!(arrModifiedList.Contains(st)))
                                                    {
                                                        arrModifiedList.Add(st);
                                                    }
                                                }
                                                // The merged list is copied, and the copy replaces
                                                // the dictionary entry below.
                                                strModifiedList = arrModifiedList.ToList();
                                            }
                                        }
                                        // A symbol seen for the first time, or one whose stored
                                        // list is null, keeps just the incoming names.
                                        quoteUptModified[symbol] = strModifiedList;
                                    }
                                    break;
                            }

                            //spread는 log 찍히지 않게
                            if (!symbol.StartsWith("TC.SP.Algo."))
                            {
                                LogQuoteData(symbolType, quoteData);
                            }

                            //Worker Thread에서 Update를 통한 Refresh를 하기 위한 Queue에 담는 작업
                            lock (_QuoteUpdateDicct_)
                            {
                                // _QuoteUpdateDicct_ works as the set of symbols already waiting.
                                // This method adds a symbol to quoteUptQueue only while its key is
                                // absent, and otherwise only moves it, so it appears once.
                                if (_QuoteUpdateDicct_.ContainsKey(symbol))
                                {
                                    //Quote를 실시간으로 호출 시 이미 Queue에 있으면 Pass, 없으면 Add하고 Signal 전송
                                    if (_dctSubcribeQuote.ContainsKey(symbol)){
                                        string value;
                                        // A symbol already waiting that is flagged in
                                        // _dctSubcribeQuote has its flag consumed and is moved to
                                        // the front, so it is served before the others.
                                        _dctSubcribeQuote.TryRemove(symbol, out value);


                                        lock (quoteUptQueue)
                                        {
                                            quoteUptQueue.Remove(symbol);
                                            quoteUptQueue.Insert(0, symbol);
                                        }
                                    }
                                    // This early return leaves quoteUptToObj and quoteSymbolToType
                                    // as they were when the symbol was first queued, and it does
                                    // not resume qUptWorker.
                                    return;
                                }

                                _QuoteUpdateDicct_[symbol] = symbol;

                                // Flagged symbols go to the front and unflagged ones to the back.
                                // For example, from [A,B], a flagged C gives [C,A,B], and then an
                                // unflagged D gives [C,A,B,D]. Removing the flag means only the
                                // first update after it gets priority.
                                if (_dctSubcribeQuote.ContainsKey(symbol))
                                {
                                    string value;
                                    _dctSubcribeQuote.TryRemove(symbol, out value);

                                    lock (quoteUptQueue)
                                    {
                                        quoteUptQueue.Insert(0, symbol);
                                    }
                                }
                                else
                                {
                                    lock (quoteUptQueue)
                                    {
                                        quoteUptQueue.Add(symbol);
                                    }
                                }

                                // The object and its symbol type are stored under the same lock as
                                // the pending mark, so both are in place before qUptWorker is
                                // resumed.
                                quoteUptToObj[symbol] = quoteData;
                                quoteSymbolToType[symbol] = symbolType; 
                            }

                            // The worker is resumed after all locks are released, so it can take
                            // them without waiting on this thread.
                            qUptWorker.Resume();
                        }

                    }
                    else if (dataType == (int)GarviRex.QuoteDataType.qdtGreeks)
                    {
                        // Greeks updates follow the same pipeline as quotes, but use their own
                        // dictionaries, queue and worker.
                        if (quoteData != null)
                        {
                            List<string> strModifiedList = new List<string>();
                            string symbol = ((OptionGreeks)quoteData).Symbol;
                            //symbol, quoteData 두개만 관리하면 서로 다른 옵션 Type Greeks가 Drop될 가능성 있다.
                            string greeksType = ((OptionGreeks)quoteData).GreeksType;

                            // A null strModified makes Split throw; the outer catch then logs an
                            // error and drops the update.
                            strModifiedList = strModified.Split(';').ToList();
                            if (!symbol.StartsWith("TC.SP.Algo."))
                            {
                                LogGreeksData(symbolType, quoteData);
                            }

                            // The pending key joins symbol and greeks type, so symbol X with types
                            // T1 and T2 queues as "X,T1" and "X,T2", two separate entries.
                            string grkUptKey = symbol + "," + greeksType;

                            // Changed field names are merged per symbol-and-type key, as for
                            // options above.
                            lock (grkUptModified)
                            {
                                if (grkUptModified.ContainsKey(grkUptKey))
                                {
                                    List<string> arrModifiedList = grkUptModified[grkUptKey];
                                    if (arrModifiedList != null)
                                    {
                                        foreach (string st in strModifiedList)
                                        {
                                            if (!(arrModifiedList.Contains(st)))
                                            {
                                                arrModifiedList.Add(st);
                                            }
                                        }
                                        strModifiedList = arrModifiedList.ToList();
                                    }
                                }
                                grkUptModified[grkUptKey] = strModifiedList;
                            }

                            //Worker Thread에서 Update를 통한 Refresh를 하기 위한 Queue에 담는 작업
                            lock (_GreeksUpdateDicct_)
                            {
                                // A key that is already waiting is only moved forward if flagged
                                // in _dctSubcribeGreeks; it is never added twice.
                                if (_GreeksUpdateDicct_.ContainsKey(grkUptKey))
                                {
                                    //Quote를 실시간으로 호출 시 이미 Queue에 있으면 Pass, 없으면 Add하고 Signal 전송
                                    if (_dctSubcribeGreeks.ContainsKey(grkUptKey))
                                    {
                                        string value;
                                        _dctSubcribeGreeks.TryRemove(grkUptKey, out value);
                                        lock (grkUptQueue)
                                        {
                                            grkUptQueue.Remove(grkUptKey);
                                            grkUptQueue.Insert(0, grkUptKey);
                                        }
                                    }
                                    // Returning here keeps the grkUptToObj entry from when the key
                                    // was first queued and does not resume gkUptWorker.
                                    return;
                                }

                                _GreeksUpdateDicct_[grkUptKey] = grkUptKey;

                                // A flagged key jumps to the front and its flag is consumed;
                                // unflagged keys are appended in arrival order.
                                if (_dctSubcribeGreeks.ContainsKey(grkUptKey))
                                {
                                    string value;
                                    _dctSubcribeGreeks.TryRemove(grkUptKey, out value);

                                    lock (grkUptQueue)
                                    {
                                        grkUptQueue.Insert(0, grkUptKey);
                                    }
                                }
                                else
                                {
                                    lock (grkUptQueue)
                                    {
                                        grkUptQueue.Add(grkUptKey);
                                    }
                                }


                                grkUptToObj[grkUptKey] = quoteData;
                            }

                            // gkUptWorker is resumed only after a new key has been queued.
                            gkUptWorker.Resume();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is logged with the full exception text and the update is dropped;
                // the callback does not throw back to the API.
                _logManager.Error(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData Exception[{1}]", _shortID, e.ToString()));
            }
        }


        /// <summary>
        /// Returns the token's text for a present key, or null when the key is absent.
        /// </summary>
        private string GetStringFromJObject(JObject jobj, string key)
        {
            if (jobj[key] != null)
            {
                return jobj[key].ToString();
            }

            return null;
        }

        /// <summary>
        /// A missing key returns long.MinValue as a decimal (-9223372036854775808), and callers
        /// must test for that value. A token that cannot be converted makes the cast throw to the
        /// caller.
        /// </summary>
        private decimal GetDecimalFromJObject(JObject jobj, string key)
        {
            if (jobj[key] != null)
            {
                return (decimal)jobj[key];
            }

            return long.MinValue;
        }

        /// <summary>
        /// A missing key returns long.MinValue, the same marker as the decimal helper. A token that
        /// cannot be converted throws, because neither helper catches.
        /// </summary>
        private long GetLongFromJObject(JObject jobj, string key)
        {
            if (jobj[key] != null)
            {
                return (long)jobj[key];
            }

            return long.MinValue;
        }

        #endregion
    }

}
