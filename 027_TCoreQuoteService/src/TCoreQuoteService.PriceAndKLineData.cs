/*
 * Queues subscribe and unsubscribe requests for price-list, minute-K and day-K data, and reads
 * single records back out of dictionaries this class holds, keyed by symbol and time range. Each
 * Sub/UnSub method checks the shared static quote API and builds a QueueObject tagged with a data
 * type (3 for price lists, 4 for minute K, 5 for day K) and an action (1 subscribe, 2
 * unsubscribe). It pushes that object onto SubUnsubQueue and resumes the worker only while
 * connected. The getters lock the matching dictionary, find the entry by a comma-joined key and
 * copy one item into a plain data object with display-formatted prices, returning null when the
 * entry is missing or an exception was logged. Time-and-sales and minute-K reads borrow scratch
 * items from pools and hand them back after copying, while IsHoliday memoizes API holiday answers
 * and GetRoundLots gives a lot size per exchange and symbol type.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService
    {
        /// <summary>
        /// Requests a price-list subscription for Symbol over StartTime..EndTime without calling
        /// the API directly: the request only goes onto SubUnsubQueue. Failures are only logged, so
        /// the caller gets neither a return value nor an exception.
        /// </summary>
        public void SubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                // The API is a static field shared by every instance; while it is null the request
                // is not queued at all, so a subscribe made at that point has no effect.
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubPriceList[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                // DataType 3 marks a price-list request and SubUnsubType 1 a subscribe;
                // UnSubPriceList sends the same fields with SubUnsubType 2.
                QueueObject qo = new QueueObject();
                qo.DataType = 3;
                qo.SubUnsubType = 1;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                SubUnsubQueue.Enqueue(qo);
                // While disconnected the worker is not resumed here, so the request just stays in
                // the queue.
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService SubPriceList[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubPriceList[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues the matching unsubscribe and also drops the cached price-list entry at once, so
        /// GetPriceListData and GetPriceListLastData return null for this range right after the
        /// call.
        /// </summary>
        public void UnSubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 3;
                qo.SubUnsubType = 2;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}]", _shortID, Symbol));

                // The key must be built exactly as the getters build it: Symbol, StartTime and
                // EndTime joined by commas, so "ABC" with 84500 and 134500 gives
                // "ABC,84500,134500". A different StartTime or EndTime leaves the cached entry in
                // place.
                lock (dict_priceListData)
                {
                    string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                    if (dict_priceListData.ContainsKey(key))
                    {
                        dict_priceListData.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Minute-K subscriptions use DataType 4. A non-empty PiecewiseKey travels in ExtParam as
        /// "PiecewiseKey=&lt;key&gt;"; an empty one leaves ExtParam unset.
        /// </summary>
        public void SubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 4;
                qo.SubUnsubType = 1;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                // The piecewise key also changes the cache key that GetMinKData and Get1SecData
                // use: they then ignore StartTime and look up Symbol, PiecewiseKey and EndTime.
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    qo.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                }
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues the minute-K unsubscribe and removes the cached entry only when a PiecewiseKey is
        /// given. Without one, an entry cached under the "Symbol,StartTime,EndTime" form stays in
        /// dict_minK after this call.
        /// </summary>
        public void UnSubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] fail, QupteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 4;
                qo.SubUnsubType = 2;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    qo.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                }
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                // With Symbol "ABC", PiecewiseKey "P1" and EndTime 134500 the removed key is
                // "ABC,P1,134500"; StartTime plays no part in it.
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    lock (dict_minK)
                    {
                        if (dict_minK.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                        {
                            dict_minK.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                        }
                    }
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Same minute-K subscribe as SubMinK, with Param1 added to the queued request as
        /// OnlyCache.
        /// </summary>
        public void SubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 4;
                qo.SubUnsubType = 1;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                qo.OnlyCache = Param1;
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    qo.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                }
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Mirrors UnSubMinK, carrying Param1 as OnlyCache, and follows the same cache removal
        /// rule: the dict_minK entry goes only when PiecewiseKey is non-empty.
        /// </summary>
        public void UnSubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] fail, QupteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 4;
                qo.SubUnsubType = 2;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                qo.OnlyCache = Param1;
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    qo.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                }
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                if (!PiecewiseKey.IsNullOrEmpty())
                {
                    lock (dict_minK)
                    {
                        if (dict_minK.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                        {
                            dict_minK.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                        }
                    }
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Day-K requests use DataType 5 and take no piecewise key, so ExtParam is never set for
        /// them.
        /// </summary>
        public void SubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayK[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 5;
                qo.SubUnsubType = 1;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike the price-list and piecewise minute-K unsubscribes, this one only queues the
        /// request and removes nothing from any cache.
        /// </summary>
        public void UnSubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 5;
                qo.SubUnsubType = 2;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Day-K subscribe with Param1 carried to the queue as OnlyCache.
        /// </summary>
        public void SubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayKExtend[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 5;
                qo.SubUnsubType = 1;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                qo.OnlyCache = Param1;
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayKExtend[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayKExtend[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Day-K unsubscribe with Param1 carried as OnlyCache; like UnSubDayK it leaves the caches
        /// alone.
        /// </summary>
        public void UnSubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "")
        {
            try
            {
                if (TCoreQuoteService._quoteApi == null)
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayKExtend[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                    return;
                }

                QueueObject qo = new QueueObject();
                qo.DataType = 5;
                qo.SubUnsubType = 2;
                qo.Symbol = Symbol;
                qo.StartTime = StartTime;
                qo.EndTime = EndTime;
                qo.OnlyCache = Param1;
                SubUnsubQueue.Enqueue(qo);
                if (_isConnected)
                {
                    worker.Resume();
                }
                _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayKExtend[{1}]", _shortID, Symbol));
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayKExtend[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Memoizes holiday answers per symbol and date in m_mapHoliday under the key
        /// "symbol-date", so only the first query for a pair reaches the quote API. The API answer
        /// counts as a holiday only when it equals 1; any other value is cached as false and never
        /// asked again. There is no try/catch here, so an exception from the API call, or from a
        /// null _quoteApi, reaches the caller.
        /// </summary>
        public bool IsHoliday(string strDate, string strSymbol)
        {
            string key = strSymbol + "-" + strDate;
            if (!m_mapHoliday.ContainsKey(key))
            {
                m_mapHoliday[key] = _quoteApi.isHoliday(strDate, strSymbol) == 1;
            }

            return m_mapHoliday[key];
        }

        /// <summary>
        /// Returns how many shares make one lot. Both checks must hold: a stock on "SSE" gives 100,
        /// while any other exchange or symbol type, including a non-stock on SSE, gives 1. The
        /// exchange test is an exact, case-sensitive string match, so "sse" gives 1.
        /// </summary>
        protected int GetRoundLots(string exchange, SymbolType symbolType, string symbol)
        {
            if (symbolType.Equals(SymbolType.Stock) && "SSE".Equals(exchange))
            {
                //上海every 100 is 1 lots
                return 100;
            }
            return 1;
        }

        /// <summary>
        /// Copies the time-and-sales record at position Index from a cached series into a new
        /// SecData. With a PiecewiseKey the lookup key is "Symbol,PiecewiseKey,EndTime", the same
        /// form UnSubMinK removes; otherwise it is "Symbol,StartTime,EndTime". Returns null when
        /// nothing is cached under that key or when reading throws.
        /// </summary>
        public SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                if (PiecewiseKey.IsNullOrEmpty())
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // The whole read runs under the dictionary lock, so code taking the same lock
                // cannot remove the series while the record is copied.
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(key))
                    {
                        GarviRex.TimeAndSales ts = dict_matchListData[key];
                        // A pooled scratch item receives the record. Every needed value is copied
                        // into SecData and the display string is computed before the item goes
                        // back to the pool, because a later borrower may overwrite it.
                        GarviRex.TimeAndSalesItem item = GetTimeAndSalesItem();
                        ts.GetItem(Index, item);
                        SecData data = new SecData(ts.Symbol, item.Ask, item.Bid, item.TradingPrice, item.Date, item.FilledTime, item.ItemIndex, item.TradeQuantity, item.TradeVolume);
                        // The raw long price is turned into display text using the series' own
                        // Symbol, not the caller's argument.
                        data.TradingPriceString = TCoreConvertToDisplay(ts.Symbol, item.TradingPrice);
                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Same read as Get1SecData but into MatchListData and only by the
        /// "Symbol,StartTime,EndTime" key, so series stored under a piecewise key cannot be reached
        /// here.
        /// </summary>
        public MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        GarviRex.TimeAndSales ts = dict_matchListData[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        GarviRex.TimeAndSalesItem item = GetTimeAndSalesItem();
                        ts.GetItem(Index, item);
                        MatchListData data = new MatchListData(ts.Symbol, item.Ask, item.Bid, item.TradingPrice, item.Date, item.FilledTime, item.ItemIndex, item.TradeQuantity, item.TradeVolume);
                        data.TradingPriceString = TCoreConvertToDisplay(ts.Symbol, item.TradingPrice);
                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Borrows a TimeAndSalesItem from the shared pool, creating a new one when the pool is
        /// empty. A reused item still holds whatever its previous user left in it, so callers fill
        /// it through GetItem before reading. The pool has no size limit and keeps every item
        /// released into it.
        /// </summary>
        public GarviRex.TimeAndSalesItem GetTimeAndSalesItem()
        {
            GarviRex.TimeAndSalesItem item = null;
            // The lock pairs the IsEmpty test with the dequeue. If TryDequeue still fails, the
            // method falls back to a new item, so it never returns null.
            lock (queueTimeAndSalesItem)
            {
                if (queueTimeAndSalesItem.IsEmpty)
                {
                    item = new GarviRex.TimeAndSalesItem();
                }
                else
                {
                    if (queueTimeAndSalesItem.TryDequeue(out GarviRex.TimeAndSalesItem n))
                    {
                        item = n;
                    }
                    else
                    {
                        item = new GarviRex.TimeAndSalesItem();
                    }
                }

            }

            return item;
        }

        /// <summary>
        /// Returns an item to the pool, after which the caller must stop using it. Releasing the
        /// same item twice puts it in the pool twice, so two later borrowers would share one
        /// object.
        /// </summary>
        public void ReleaseTimeAndSalesItem(GarviRex.TimeAndSalesItem item)
        {
            lock (queueTimeAndSalesItem)
            {
                queueTimeAndSalesItem.Enqueue(item);
            }
        }

        /// <summary>
        /// Reads one price level from the cached price-by-volume data for
        /// "Symbol,StartTime,EndTime". The cached value is a pair: Item1 is the PriceByVolume
        /// series and Item2 a PriceByVolumeItem already holding the levels, and Index2 picks the
        /// level within Item2. PriceString is formatted with the series' Symbol, while the returned
        /// object carries the caller's Symbol.
        /// </summary>
        public PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2)
        {
            try
            {
                lock (dict_priceListData)
                {
                    string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                    if (dict_priceListData.ContainsKey(key))
                    {
                        GarviRex.PriceByVolume pbv = dict_priceListData[key].Item1;
                        GarviRex.PriceByVolumeItem pbvi = dict_priceListData[key].Item2;

                        long lPrice = pbvi.GetPrice(Index2);
                        int quantity = pbvi.GetQuantity(Index2);
                        int upQuantity = pbvi.GetUpQuantity(Index2);
                        int dnQuantity = pbvi.GetDnQuantity(Index2);

                        PriceListData data = new PriceListData(Symbol, lPrice, quantity, upQuantity, dnQuantity);
                        data.PriceString = TCoreConvertToDisplay(pbv.Symbol, lPrice);

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Returns the first level of the last day's price-by-volume data. Unlike GetPriceListData
        /// it ignores the cached Item2, fills a fresh PriceByVolumeItem through GetLastDayItem and
        /// always reads index 0. PriceString is not set on the result.
        /// </summary>
        public PriceListData GetPriceListLastData(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                lock (dict_priceListData)
                {
                    string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                    if (dict_priceListData.ContainsKey(key))
                    {
                        GarviRex.PriceByVolume pbv = dict_priceListData[key].Item1;
                        GarviRex.PriceByVolumeItem pbvi = new GarviRex.PriceByVolumeItem();

                        // lastDayFlag starts as true and is passed by reference to GetLastDayItem;
                        // its value afterwards is not read.
                        bool lastDayFlag = true;
                        pbv.GetLastDayItem(pbvi, ref lastDayFlag);

                        long lPrice = pbvi.GetPrice(0);
                        int quantity = pbvi.GetQuantity(0);
                        int upQuantity = pbvi.GetUpQuantity(0);
                        int dnQuantity = pbvi.GetDnQuantity(0);

                        return new PriceListData(Symbol, lPrice, quantity, upQuantity, dnQuantity);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Copies one minute-K bar at Index into MinKData, building its dict_minK key by the same
        /// rule as Get1SecData. The bar is read through a pooled TechanicalAnalysisItem that is
        /// released once every field is copied. TotalVolume comes from the item's optional "Vol"
        /// value rather than its Volume field, and open, high, low and close each get a display
        /// string.
        /// </summary>
        public MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                if (PiecewiseKey.IsNullOrEmpty())
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }

                lock (dict_minK)
                {
                    if (dict_minK.ContainsKey(key))
                    {
                        GarviRex.TechanicalAnalysis ta = dict_minK[key];
                        GarviRex.TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, item);
                        long totalVol = item.GetOptValue("Vol");
                        MinKData data = new MinKData(ta.Symbol, item.Close, item.Date, item.DownTick, item.DownVolume, item.High, item.ItemIndex, item.Low, item.Open, item.Time, item.UnchVolume, item.UpTick, item.UpVolume, item.Volume);
                        data.TotalVolume = totalVol;
                        data.CloseString = TCoreConvertToDisplay(ta.Symbol, item.Close);
                        data.HighString = TCoreConvertToDisplay(ta.Symbol, item.High);
                        data.LowString = TCoreConvertToDisplay(ta.Symbol, item.Low);
                        data.OpenString = TCoreConvertToDisplay(ta.Symbol, item.Open);
                        // IsLast marks the final bar: with ItemCount 270, Index 269 sets it, and
                        // any smaller index leaves it as the constructor set it.
                        if (Index == ta.ItemCount - 1)
                        {
                            data.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(item);

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }
    }
}
