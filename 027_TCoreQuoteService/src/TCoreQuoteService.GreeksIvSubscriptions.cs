/*
 * Turns subscribe and unsubscribe calls into QueueObject requests and hands them to a background
 * worker. Each Sub/UnSub method first checks that _quoteApi exists. It then fills in a data type,
 * a flag (1 subscribes, 2 unsubscribes), the symbol, the time range and an optional ExtParam
 * string. It enqueues the request on the shared SubUnsubQueue and wakes worker only while
 * _isConnected is true. Unsubscribing a minute series with a PiecewiseKey also drops the matching
 * entry from the series' dictionary under a lock. SubSnapshotSymbol sends nothing upstream; it
 * looks up an already cached snapshot and feeds it to _quoteWorkSet.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace TCoreQuoteService
{
   public partial class TCoreQuoteService : ISymbolInfoService,
                                    IQuoteService
   {
      #region Snapshot

      /// <summary>
      /// 需要取消訂閱某一個商品的 historyTick 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="strGreeksType">Greeks類型</param>
      public void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "")
      {
         // Any exception is logged and swallowed, so the caller gets no signal of failure besides
         // the log.
         try
         {
            // Without a quote API nothing is queued; the request is dropped and only an Info line
            // records it.
            if (_quoteApi != null)
            {
               // Each call enqueues a new request, and nothing here looks for an identical pending
               // one, so repeated calls queue repeated requests.
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_HistoryTick;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // Unlike the Greeks methods, this request carries the caller's Greeks type in its
               // own field and sets no ExtParam; the default "" is passed through as is.
               subunsubTemp.GreeksType = strGreeksType;
               // Enqueueing comes before the Resume call, so the worker finds the item as soon as
               // it wakes.
               SubUnsubQueue.Enqueue(subunsubTemp);
               // While disconnected the request stays in SubUnsubQueue and this method does not
               // wake the worker.
               if (_isConnected)
                  worker.Resume();
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubVolT[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            // The success line is written only while connected, even though the request was queued
            // whether or not a connection exists.
            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubVolT[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            // ex.ToString() includes the stack trace, which keeps the failure point visible in the
            // log.
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubVolT[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 DayGreeks
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void SubDayGreeks(string Symbol, int StartTime, int EndTime)
      {
         // Follows the same queue-and-wake pattern as the other methods; failures end in the catch
         // log rather than reaching the caller.
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               // SubDayGreeks, SubDayIv and SubDayPCRatio all use OPT_DayGreeks and differ only in
               // the ExtendGreeks value of 0, 1 or 2 in ExtParam.
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // ExtParam is a semicolon-terminated key=value string; ExtendGreeks=0 marks the
               // Greeks variant of the day request.
               subunsubTemp.ExtParam = "ExtendGreeks=0;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               // Unlike the unsubscribe methods, this success log is written whenever the API
               // exists, connected or not.
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayGreeks[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 MinGreeks
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void SubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         // The minute requests take an optional PiecewiseKey, which the matching unsubscribe also
         // uses to find and clear a cached dictionary entry.
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               // The minute Greeks, IV and PC-ratio requests all use OPT_MinPolling, so ExtParam
               // is what tells them apart.
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               subunsubTemp.ExtParam = "ExtendGreeks=0;";
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam = @"PiecewiseKey=" + PiecewiseKey;
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinGreeks[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 MinIv
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void SubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         // Builds an OPT_MinPolling subscription whose ExtParam selects variant 1, optionally with
         // a piecewise key appended.
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // ExtendGreeks=1 selects the IV variant among the OPT_MinPolling requests.
               subunsubTemp.ExtParam = "ExtendGreeks=1;";
               // The key is appended after the semicolon, e.g. PiecewiseKey "K" gives
               // "ExtendGreeks=1;PiecewiseKey=K"; a null or empty key leaves "ExtendGreeks=1;".
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam += @"PiecewiseKey=" + PiecewiseKey;
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinIv[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 MinPCRatio
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void SubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // ExtendGreeks=2 selects the PC-ratio variant; a key is appended the same way as in
               // SubMinIv, e.g. "ExtendGreeks=2;PiecewiseKey=K".
               subunsubTemp.ExtParam = "ExtendGreeks=2;";
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam += @"PiecewiseKey=" + PiecewiseKey;
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinPCRatio[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinPCRatio[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 DayGreeks 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void UnSubDayGreeks(string Symbol, int StartTime, int EndTime)
      {
         // Unsubscribing uses the same data type and ExtParam as the matching subscribe, with only
         // the flag set to 2.
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // Must stay the same as SubDayGreeks' ExtParam, since ExtParam is the only field
               // that separates this request from the day IV and PC-ratio requests.
               subunsubTemp.ExtParam = "ExtendGreeks=0;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayGreeks[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 MinGreeks 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void UnSubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         try
         {
            // The cache cleanup below runs only inside this branch, so with a null API the
            // dictionary entry is kept.
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               subunsubTemp.ExtParam = "ExtendGreeks=0";
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam = @"PiecewiseKey=" + PiecewiseKey;
               // The request is queued before the cached entry is removed; the two steps are not
               // atomic with respect to the worker.
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();

               //移除訂閱時, 該股息 key pool出錯
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
               {
                  //行情由多執行緒接收資料(Unit from received Method: "OnMarketMinPolling"), 實際的鍵值對內容因行情有推送不完整(掉封包)時, 造成KeyNotFound
                  lock (dict_minGreeks)
                  {
                     // The key joins symbol, piecewise key and end time with commas, e.g. Symbol
                     // "S", key "K", EndTime 1330 gives "S,K,1330"; a different EndTime than the
                     // one used when data was stored will miss the entry.
                     if (dict_minGreeks.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                     {
                        // The check and the removal sit inside the same lock, so other code
                        // locking dict_minGreeks cannot change the entry between them.
                        dict_minGreeks.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                     }
                  }
               }
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinGreeks[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 MinIv 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void UnSubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         try
         {
            // Mirrors UnSubMinGreeks but uses variant 1 and clears dict_minIv.
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // Matches the SubMinIv string, so an unsubscribe with key "K" sends
               // "ExtendGreeks=1;PiecewiseKey=K".
               subunsubTemp.ExtParam = "ExtendGreeks=1;";
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam += @"PiecewiseKey=" + PiecewiseKey;
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();

               //移除訂閱時, 該股息 key pool出錯
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
               {
                  //行情由多執行緒接收資料(Unit from received Method: "OnMarketMinPolling"), 實際的鍵值對內容因行情有推送不完整(掉封包)時, 造成KeyNotFound
                  lock (dict_minIv)
                  {
                     // Uses the same "symbol,key,endTime" layout as the other minute caches;
                     // without a PiecewiseKey this block is skipped and nothing is removed.
                     if (dict_minIv.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                     {
                        dict_minIv.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                     }
                  }
               }

            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinIv[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 MinPCRatio 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      /// <param name="PiecewiseKey">分段取值</param>
      public void UnSubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_MinPolling;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               subunsubTemp.ExtParam = "ExtendGreeks=2;";
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                  subunsubTemp.ExtParam += @"PiecewiseKey=" + PiecewiseKey;
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();

               //移除訂閱時, 該股息 key pool出錯
               if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
               {
                  //行情由多執行緒接收資料(Unit from received Method: "OnMarketMinPolling"), 實際的鍵值對內容因行情有推送不完整(掉封包)時, 造成KeyNotFound
                  lock (dict_minPCRatio)
                  {
                     // Locking dict_minPCRatio itself keeps this removal serialized with any other
                     // code that locks the same dictionary.
                     if (dict_minPCRatio.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                     {
                        dict_minPCRatio.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                     }
                  }
               }

            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinPCRatio[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinPCRatio[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 DayIv
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void SubDayIv(string Symbol, int StartTime, int EndTime)
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               // Still OPT_DayGreeks; only the ExtendGreeks=1 in ExtParam separates this request
               // from SubDayGreeks.
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // Must match UnSubDayIv's ExtParam so both requests describe the same series.
               subunsubTemp.ExtParam = "ExtendGreeks=1;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayIv[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 呼叫此 method 訂閱某個期貨/選擇權商品的 DayPCRatio
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void SubDayPCRatio(string Symbol, int StartTime, int EndTime)
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 1; //sub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               // Variant 2 is shared with UnSubDayPCRatio.
               subunsubTemp.ExtParam = "ExtendGreeks=2;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayPCRatio[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayPCRatio[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 DayIv 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void UnSubDayIv(string Symbol, int StartTime, int EndTime)
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               // Uses the same type and ExtParam as SubDayIv with the unsubscribe flag.
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               subunsubTemp.ExtParam = "ExtendGreeks=1;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayIv[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// 需要取消訂閱某一個商品的 DayPCRatio 時, 需呼叫此 method.
      /// </summary>
      /// <param name="Symbol">期貨/選擇權商品代號</param>
      /// <param name="StartTime">起始時間</param>
      /// <param name="EndTime">結束時間</param>
      public void UnSubDayPCRatio(string Symbol, int StartTime, int EndTime)
      {
         try
         {
            if (_quoteApi != null)
            {
               var subunsubTemp = new QueueObject();
               // Uses the same type and ExtParam as SubDayPCRatio with the unsubscribe flag.
               subunsubTemp.DataType = (int)eTinkDataType.OPT_DayGreeks;
               subunsubTemp.SubUnsubType = 2; //unsub
               subunsubTemp.Symbol = Symbol;
               subunsubTemp.StartTime = StartTime;
               subunsubTemp.EndTime = EndTime;
               subunsubTemp.ExtParam = "ExtendGreeks=2;";
               SubUnsubQueue.Enqueue(subunsubTemp);
               if (_isConnected)
                  worker.Resume();
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }

            if (_isConnected)
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayPCRatio[{1}]", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayPCRatio[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// Queues an unsubscribe for snapshot data over the given time range; it follows the same
      /// null-API check, queue, wake and log steps as the other methods.
      /// </summary>
      public void UnSubSnapshot(string Symbol, int StartTime, int EndTime)
      {
         try
         {
            if (_quoteApi != null)
            {
               var subUnsubTemp = new QueueObject();
               // Snapshot requests carry no ExtParam, so only the data type, symbol and times
               // describe them.
               subUnsubTemp.DataType = (int)eTinkDataType.Sanp;
               subUnsubTemp.SubUnsubType = 2; //unsub
               subUnsubTemp.Symbol = Symbol;
               subUnsubTemp.StartTime = StartTime;
               subUnsubTemp.EndTime = EndTime;
               SubUnsubQueue.Enqueue(subUnsubTemp);
               if (_isConnected)
                  worker.Resume();
               // This success line is logged whenever the API exists, whether or not the worker
               // was woken.
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubSnapshot[{1}]", _shortID, Symbol));
            }
            else
            {
               this._logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubSnapshot[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
         }
         catch (Exception ex)
         {
            this._logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubSnapshot[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
         }
      }

      /// <summary>
      /// Serves a snapshot from the local cache and sends no request; a symbol not found in the
      /// cache is silently ignored.
      /// </summary>
      public void SubSnapshotSymbol(string symbol, string date)
      {
         
         // There is no try/catch here, so a symbol with fewer than four dot-separated parts makes
         // the next line throw IndexOutOfRangeException to the caller.
         var splitSymbol = symbol.Split('.');
        
         // The third and fourth parts form the product key, e.g. "A.B.U_C.D" gives "U_C.D".
         var productSymbol = $"{splitSymbol[2]}.{splitSymbol[3]}";
         // Replace removes every "U_" in the string, not only a leading one, so "U_C.D" becomes
         // "C.D".
         productSymbol=productSymbol.Replace("U_",""); //美股
         // The outer key is "product,date", e.g. "C.D,20240102" for date "20240102", and the inner
         // dictionary is keyed by the full symbol. Both lookups must succeed or the method does
         // nothing.
         if (snap_dict_date_symbol_snap_quote.ContainsKey(productSymbol + "," + date)
            && snap_dict_date_symbol_snap_quote[productSymbol + "," + date].ContainsKey(symbol))
         {
            // The cached QuoteData object is handed on directly; the same value is read again by
            // index after the ContainsKey check.
            QuoteData quoteData = snap_dict_date_symbol_snap_quote[productSymbol + "," + date][symbol];
            // With no OnSnapshotQuoteData handlers attached, the cached quote is found but never
            // forwarded.
            if (OnSnapshotQuoteData != null)
            {
               // A missing work set is logged as a warning and ends the call, since there is
               // nowhere to feed the quote.
               if (this._quoteWorkSet == null)
               {
                  this._logManager.Warn(string.Format("[{0}] TCoreQuoteService SubSnapshotSymbol[{1}] fail, _quoteWorkSet is null", _shortID, symbol));
                  return;
               }
               // The full symbol is the key, and the value pairs the requested date with the
               // cached quote, so consumers get both.
               var responseWorkSetDataContext = new SnapshotQuoteWorkSetDataContext()
               {
                  Key = symbol,
                  Value = Tuple.Create(date, quoteData)
               };
               // Delivery goes through the work set rather than raising the event directly here.
               this._quoteWorkSet.Feed(responseWorkSetDataContext);
            }

         }
      }

      #endregion
   }
}
