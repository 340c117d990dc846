/*
 * Tracks working quantities and acts on the orders of one strategy order for TCoreOrderService.
 * FireLeavesQty clears spent entries from the shared _dctLeavesQty and totals what remains per
 * account key and symbol. It raises OnWorgingOrderQty for totals that changed, or for all of them
 * when a reply is forced, and keeps the last raised values in _dctFireLeavesQty. The strategy
 * methods find a StrategyReport in dict_strategy_report, first by strategy GUID plus order GUID,
 * then by symbol plus broker-account. From it they cancel live reports, reprice them by ticks
 * through ReplaceOrder, or send the unsent remainder through NewOrder. QueryStrategyReport feeds a
 * strategy report request into _reportStore.
 */
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using System.Xml.Linq;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Prism.Events;

namespace TCoreOrderService
{
    #region TCoreOrderService Class
    /// <summary>
    /// TCoreOrderService Class
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Makes one pass over p._dctLeavesQty, whose keys look like "symbol:account" and whose
        /// values map report IDs to leaves quantities. Pass one removes zero-quantity reports and
        /// empty keys, and totals the remaining quantity per account and symbol. Pass two compares
        /// those totals with p._dctFireLeavesQty and raises OnWorgingOrderQty per symbol and then
        /// with the account total. For example, {"TXF:BRK-ACC-B": {"r1":3, "r2":0}} loses r2 and,
        /// on first sight, fires ("TXF", "BRK", "ACC", 0, 3) and then ("", "BRK", "ACC", 0, 3).
        /// </summary>
        public static void FireLeavesQty(TCoreOrderService p)
        {
            try
            {
                // The reply flag is read once here, so each check in this pass sees the same
                // value. It is cleared only at the end of a pass that completes without an
                // exception.
                bool bReply = p._bReplyWorgingOrderQty;

                // liReports is reused for two jobs: first for empty outer keys to drop, then for
                // symbols to drop from _dctFireLeavesQty. It is cleared after each use.
                List<string> liReports = new List<string>(), liWipSymbol = new List<string>();
                // The account key maps to a second dictionary from symbol to the summed leaves
                // quantity of every report under that symbol and account.
                Dictionary<string, Dictionary<string, int>> dctAccWorkingQty = new Dictionary<string, Dictionary<string, int>>();

                // ToList takes a snapshot of the keys, so the TryRemove calls below cannot disturb
                // this enumeration. TryGetValue also tolerates a key that vanished meanwhile.
                foreach (string strAccKey in p._dctLeavesQty.Keys.ToList())
                {
                    Dictionary<string, int> dct;
                    if (p._dctLeavesQty.TryGetValue(strAccKey, out dct))
                    {
                        // The left part of the key is taken as the symbol and the right part as
                        // the account. A key without exactly one ':' is not totalled, but it is
                        // still dropped below if its dictionary is empty.
                        string[] arr = strAccKey.Split(':');

                        if (arr.Count() == 2)
                        {
                            string strSymbol = arr[0];
                            string strAccount = arr[1];
                            foreach (string strRptID in dct.Keys)
                            {
                                // A zero report is still added to the total below, adding nothing,
                                // so its symbol gets an entry even when every report under it is
                                // zero.
                                if (dct[strRptID] == 0)
                                {
                                    liWipSymbol.Add(strRptID);
                                }

                                // Sums per account, then per symbol. Two reports with quantities 2
                                // and 5 under the same symbol and account give a total of 7.
                                if (dctAccWorkingQty.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> dctSymbol = dctAccWorkingQty[strAccount];
                                    if (dctSymbol.ContainsKey(strSymbol))
                                    {
                                        int iTotal = dctSymbol[strSymbol];
                                        iTotal += dct[strRptID];
                                        dctSymbol[strSymbol] = iTotal;
                                    }
                                    else
                                    {
                                        dctSymbol.Add(strSymbol, dct[strRptID]);
                                    }
                                }
                                else
                                {
                                    Dictionary<string, int> dctSymbol = new Dictionary<string, int>();
                                    dctAccWorkingQty.Add(strAccount, dctSymbol);
                                    dctSymbol.Add(strSymbol, dct[strRptID]);
                                }
                            }

                            // Zero reports are removed only after the foreach over dct.Keys ends,
                            // because changing a Dictionary while enumerating it throws.
                            for (int i = liWipSymbol.Count - 1; i >= 0; i--)
                            {
                                string strRptID = liWipSymbol[i];
                                dct.Remove(strRptID);
                            }
                            liWipSymbol.Clear();
                        }

                        // Drops a symbol-account entry once all its reports have been removed, so
                        // the map does not keep empty inner dictionaries.
                        if (dct.Count == 0) liReports.Add(strAccKey);
                    }
                }

                for (int i = liReports.Count - 1; i >= 0; i--)
                {
                    string strAccount = liReports[i];
                    Dictionary<string, int> dct;
                    p._dctLeavesQty.TryRemove(strAccount, out dct);
                }
                liReports.Clear();

                // Pass two goes over each account that had at least one report in this pass. An
                // account missing from this pass fires nothing.
                foreach (string strAccKey in dctAccWorkingQty.Keys)
                {
                    int iBsType = 0;
                    // The account key is split on '-' into broker, account and an optional side.
                    // "BRK-ACC-S" gives broker BRK, account ACC and iBsType 1. A key with two
                    // parts, or an unrecognised side, leaves iBsType at 0.
                    string[] arr = strAccKey.Split('-');
                    string brokerID = arr[0];
                    string accountID = arr[1];
                    if (arr.Count() == 3)
                    {
                        if (arr[2] == Puzzle.Predefine.Domains.Services.Order.BSType.B.ToString())
                        {
                            iBsType = 0;
                        }
                        else if (arr[2] == Puzzle.Predefine.Domains.Services.Order.BSType.S.ToString())
                        {
                            iBsType = 1;
                        }
                    }

                    Dictionary<string, int> dct;
                    if (dctAccWorkingQty.TryGetValue(strAccKey, out dct))
                    {
                        bool bFireOnLeaveQty = false;
                        // _dctFireLeavesQty holds the last quantity raised for each account and
                        // symbol. An account seen for the first time takes the else branch, where
                        // every symbol is stored and fired.
                        if (p._dctFireLeavesQty.ContainsKey(strAccKey))
                        {
                            foreach (string strRptID in dct.Keys)
                            {
                                if (p._dctFireLeavesQty[strAccKey].ContainsKey(strRptID))
                                {
                                    // A known symbol fires only when the reply flag is set or its
                                    // quantity differs from the last one raised. Otherwise it
                                    // stays silent.
                                    if (bReply || p._dctFireLeavesQty[strAccKey][strRptID] != dct[strRptID])
                                    {
                                        bFireOnLeaveQty = true;
                                        int iQty = dct[strRptID];
                                        // A positive quantity updates the stored value. Zero is
                                        // still fired, so listeners see the drop, and the symbol
                                        // is then queued for removal from the stored values.
                                        if (iQty > 0)
                                        {
                                            p._dctFireLeavesQty[strAccKey][strRptID] = iQty;
                                        }
                                        else
                                        {
                                            liReports.Add(strRptID);
                                        }
                                        if (p.OnWorgingOrderQty != null)
                                        {
                                            p.OnWorgingOrderQty(strRptID, brokerID, accountID, iBsType, iQty);
                                        }
                                    }
                                }
                                else
                                {
                                    // A symbol not yet stored under this account is always added
                                    // and fired, even when its quantity is zero.
                                    bFireOnLeaveQty = true;
                                    int iQty = dct[strRptID];
                                    p._dctFireLeavesQty[strAccKey].Add(strRptID, iQty);
                                    if (p.OnWorgingOrderQty != null)
                                    {
                                        p.OnWorgingOrderQty(strRptID, brokerID, accountID, iBsType, iQty);
                                    }
                                }
                            }
                        }
                        else
                        {
                            bFireOnLeaveQty = true;
                            Dictionary<string, int> dctQty = new Dictionary<string, int>();
                            p._dctFireLeavesQty[strAccKey] = dctQty;
                            foreach (string strRptID in dct.Keys)
                            {
                                int iQty = dct[strRptID];
                                dctQty.Add(strRptID, iQty);
                                if (p.OnWorgingOrderQty != null)
                                {
                                    p.OnWorgingOrderQty(strRptID, brokerID, accountID, iBsType, iQty);
                                }
                            }
                        }

                        // A forced reply makes the account total fire even when no symbol changed.
                        if (bReply)
                        {
                            bFireOnLeaveQty = true;
                        }

                        // The account total sums every symbol of this account in this pass. The
                        // empty first argument marks it apart from the per-symbol calls.
                        if (bFireOnLeaveQty)
                        {
                            int iTotalQty = 0;
                            foreach (string strRptID in dct.Keys)
                            {
                                iTotalQty += dct[strRptID];
                            }
                            if (p.OnWorgingOrderQty != null)
                            {
                                p.OnWorgingOrderQty("", brokerID, accountID, iBsType, iTotalQty);
                            }
                        }

                        // Removes the zero-quantity symbols only after the loop over dct.Keys, so
                        // the enumeration is left intact. A symbol that later reappears is then
                        // treated as new.
                        for (int i = liReports.Count - 1; i >= 0; i--)
                        {
                            string strRptID = liReports[i];
                            p._dctFireLeavesQty[strAccKey].Remove(strRptID);
                        }
                        liReports.Clear();
                    }
                }
                dctAccWorkingQty.Clear();

                if (bReply)
                {
                    p._bReplyWorgingOrderQty = false;
                }

                // The sleep sits inside the try, so each successful call takes at least
                // CancelTimerWaitTime. A pass that throws returns right after logging.
                Thread.Sleep(CancelTimerWaitTime);
            }
            catch (Exception ex)
            {
                // Any exception in the pass is logged and swallowed. The reply flag then stays
                // set, so the next pass forces a full reply.
                _logManager.Error(string.Format("TCoreOrderService FireLeavesQty exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 取得交易日
        /// </summary>
        /// <param name="symbol"> 商品名稱</param>
        /// <param name="date"> 目前的日期 ex: 20151005</param>
        /// <param name="time"> 目前的時間 ex: 154230</param>
        /// <param name="n"> 回推的交易日天數</param>
        public int GetTradeDate(string symbol, int date, int time, int n)
        {
           // Passes the arguments unchanged to the trade API and returns its result.
           return _tradeApi.GetTradeDate(symbol, date, time, n);
        }

        /// <summary>
        /// 取消某策略的某onOrder 單子
        /// </summary>
        /// <param name="strStrategyGuid"></param>
        /// <param name="strOrderGuid"></param>
        public void CancelStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, string brokerID, string accountID)
        {
            // dict_strategy_report is keyed first by "strategyGuid_orderGuid" and then by
            // "symbol,broker-account". CancelStrategyOrder, ChaseStrategyOrder and
            // ResendStrategyOrder all build the same two keys.
            string strKey = strStrategyGuid + "_" + strOrderGuid;
            string strBrokerAndAccountID = brokerID + "-" + accountID;

            _logManager.Info("[CancelStrategyOrder] strategyGuid=" + strStrategyGuid + ", orderGuid=" + strOrderGuid + ", symbol=" + strSymbol);

            // A missing outer key or symbol key only logs at debug level. Nothing is cancelled and
            // no error reaches the caller.
            if (dict_strategy_report.ContainsKey(strKey))
            {
                if (dict_strategy_report[strKey].ContainsKey(strSymbol + "," + strBrokerAndAccountID))
                {
                    foreach (StrategyReport objReport in dict_strategy_report[strKey][strSymbol + "," + strBrokerAndAccountID].AllReports.Values)
                    {
                        //只取消可取消的單子，否則會收到錯誤
                        _logManager.Info(string.Format("[CancelStrategyOrder] reportID={0}, ExecType={1}", objReport.ReportID, objReport.ExecType));
                        // Only reports whose ExecType is in this list are sent a cancel. Reports
                        // in any other state, such as Cancelled or Filled, are skipped.
                        if (objReport.ExecType == (int)ExecutionReportHandler.ExecType.New
                            || objReport.ExecType == (int)ExecutionReportHandler.ExecType.PartialFill
                            || objReport.ExecType == (int)ExecutionReportHandler.ExecType.Replace
                            || objReport.ExecType == (int)ExecutionReportHandler.ExecType.PendingCancel
                            || objReport.ExecType == (int)ExecutionReportHandler.ExecType.TcoreSlipageCancel
                            || objReport.ExecType == (int)ExecutionReportHandler.ExecType.LimitQtyPartialFillCancel)
                        {
                            // Each report is cancelled on its own by ReportID. The return code is
                            // only logged, and a failure does not stop the loop.
                            int iRet = _tradeApi.CancelOrder(objReport.ReportID, "");
                            _logManager.Info(string.Format("[CancelStrategyOrder] reportID={0}, return={1}", objReport.ReportID, iRet));
                        }
                    }
                }
                else
                {
                    _logManager.Debug(this, "[CancelStrategyOrder] dict_strategy_report strKey=" + strKey + " NO contains strSymbol=" + strSymbol);
                    return;
                }
            }
            else
            {
                _logManager.Debug(this, "[CancelStrategyOrder] dict_strategy_report NO contains strKey=" + strKey);
            }
        }


        /// <summary>
        /// 追價
        /// 該function只提供給Robot觸發
        /// </summary>
        /// <param name="strStrategyGuid"></param>
        /// <param name="strOrderGuid"></param>
        /// <param name="strSymbol"> 由Robot端送出的symbol</param>
        /// <param name="brokerID"></param>
        /// <param name="accountID"></param>
        /// <param name="iTick"> 要追加幾個tick(正數，無論新多、新空都用正數)</param>
        /// <param name="price"></param>
        public void ChaseStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, string brokerID, string accountID, int iTick, decimal price = long.MinValue, int timeInForce = -1)
        {
            //T16670
            string strKey = strStrategyGuid + "_" + strOrderGuid;
            string strBrokerAndAccountID = brokerID + "-" + accountID;

            _logManager.Info(string.Format("[ChaseStrategyOrder] strategyGuid={0}, orderGuid={1}, symbol={2}, tick={3}", strStrategyGuid, strOrderGuid, strSymbol, iTick));

            // A missing outer key or symbol key makes the method return without doing anything or
            // logging.
            if (dict_strategy_report.ContainsKey(strKey))
            {
                if (dict_strategy_report[strKey].ContainsKey(strSymbol + "," + strBrokerAndAccountID))
                {
                    // Iterates a copy of AllReports, so changes made to it while orders are
                    // replaced cannot break the loop.
                    foreach (StrategyReport objReport in dict_strategy_report[strKey][strSymbol + "," + strBrokerAndAccountID].AllReports.Values.ToList())
                    {
                        // Only reports with quantity still working are repriced.
                        if (objReport.LeavesQty > 0)
                        {
                            int index = 0;
                            decimal dPrice = price;
                            // 如果沒有指定price則當做原本單子的價格                            
                            if (dPrice <= 0)
                            {
                                // The default price, long.MinValue, is not positive, so it falls
                                // back to the report's stored price. That price is scaled by
                                // 10^10: a stored 1050000000000 gives 105.
                                dPrice = (decimal)objReport.Price / (decimal)10000000000; ;
                            }

                            // iTick is always positive. A buy moves the price up by iTick ticks
                            // and any other side moves it down, so a buy at 105 with iTick 2
                            // becomes GetPriceByTick(symbol, 105, 2). ReplaceOrder then keeps the
                            // report's SendQty.
                            if (objReport.Side == (int)TCoreAPI.BSType.B)
                            {
                                // 新多 方向判斷
                                dPrice = TCoreAPI.Util.GetPriceByTick(strSymbol, dPrice, iTick);
                            }
                            else
                            {
                                // 新空
                                dPrice = TCoreAPI.Util.GetPriceByTick(strSymbol, dPrice, iTick * -1);
                            }
                            //T16670
                            ReplaceOrder(index, objReport.ReportID, objReport.SendQty, objReport.Symbol, dPrice, 0, timeInForce);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重送order
        /// </summary>
        /// <param name="strStrategyGuid"></param>
        /// <param name="strOrderGuid"></param>
        public void ResendStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, string brokerID, string accountID, OrderData objOrder = null)
        {
            string strKey = strStrategyGuid + "_" + strOrderGuid;
            string strBrokerAndAccountID = brokerID + "-" + accountID;

            _logManager.Info("[ResendStrategyOrder] strategyGuid=" + strStrategyGuid + ", orderGuid=" + strOrderGuid + ", symbol=" + strSymbol);

            if (dict_strategy_report.ContainsKey(strKey))
            {
                if (dict_strategy_report[strKey].ContainsKey(strSymbol + "," + strBrokerAndAccountID))
                {
                    StrategyReport objStrategyReport = dict_strategy_report[strKey][strSymbol + "," + strBrokerAndAccountID];
                    List<StrategyReport> objStrategyReportList = objStrategyReport.AllReports.Values.ToList();
                    // iSentleavesqty counts only quantity still live at the exchange. Together
                    // with the filled iCumQty, it gives what is already covered.
                    int iQty = 0, iCumQty = 0, iSentleavesqty = 0;
                    
                    // With no order given, a template is built from the stored strategy report. A
                    // caller's order keeps its own OpenClose, TimeInForce, OrderType and
                    // DisplayPrice.
                    if (objOrder == null)
                    {
                        objOrder = new OrderData();
                        objOrder.OpenClose = objStrategyReport.OpenClose;
                        // Maps the stored numeric TimeInForce code "1" to "8" onto the enum. Any
                        // other code leaves objOrder.TimeInForce at its default value.
                        switch (objStrategyReport.TimeInForce.ToString())
                        {
                            case "1":
                                objOrder.TimeInForce = TimeInForce.FOK;
                                break;

                            case "2":
                                objOrder.TimeInForce = TimeInForce.FAK;
                                break;

                            case "3":
                                objOrder.TimeInForce = TimeInForce.ROD;
                                break;

                            case "4":
                                objOrder.TimeInForce = TimeInForce.IOS;
                                break;

                            case "5":
                                objOrder.TimeInForce = TimeInForce.GTD;
                                break;

                            case "6":
                                objOrder.TimeInForce = TimeInForce.GFN;
                                break;

                            case "7":
                                objOrder.TimeInForce = TimeInForce.GFD;
                                break;

                            case "8":
                                objOrder.TimeInForce = TimeInForce.GFS;
                                break;
                        }
                        objOrder.OrderType = objStrategyReport.OrderType;
                        objOrder.DisplayPrice = objStrategyReport.PriceString; //T16670 改成string型態 - 20141015
                    }
                   
                    iQty = objStrategyReport.SendQty;
                    foreach (StrategyReport objReport in objStrategyReportList)
                    {
                        iCumQty += objReport.CumQty;

                        // Creating, Cancelled, Rejected and Filled reports hold no live quantity,
                        // so their leaves quantity is left out. Their CumQty is still counted
                        // above.
                        if (objReport.ExecType != (int)ExecutionReportHandler.ExecType.Creating &&
                            objReport.ExecType != (int)ExecutionReportHandler.ExecType.Cancelled &&
                            objReport.ExecType != (int)ExecutionReportHandler.ExecType.Rejected &&
                            objReport.ExecType != (int)ExecutionReportHandler.ExecType.Filled)
                        {
                            iSentleavesqty += objReport.LeavesQty;
                        }
                    }
                    // The resend quantity is the original quantity minus what is filled and what
                    // is still working. With SendQty 10, a filled report with CumQty 4, and a New
                    // report with LeavesQty 3, this gives 10 - 4 - 3 = 3.
                    objOrder.OrderQty = iQty - iCumQty - iSentleavesqty;
                    _logManager.Info(string.Format("[ResendStrategyOrder] OrderQty={0}, qty={1}, cum_qty={2}, leaves_qty={3}", objOrder.OrderQty, iQty, iCumQty, iSentleavesqty));
                    
                    // Nothing is sent when everything is already filled or working, or when more
                    // than SendQty is accounted for.
                    if (objOrder.OrderQty <= 0)
                    {
                        _logManager.Debug(this, "[ResendStrategyOrder] OrderQty less than 0 ---> do not send order!!");
                        return;
                    }
                    // Broker, account, strategy, symbol and side always come from the stored
                    // report, even when the caller passed in its own order.
                    objOrder.BrokerId = objStrategyReport.BrokerID;
                    objOrder.AccountId = objStrategyReport.Account;
                    objOrder.Strategy = objStrategyReport.Strategy;
                    objOrder.Symbol = objStrategyReport.Symbol;
                    objOrder.BSType = objStrategyReport.BSType;
                    NewOrder(objOrder);
                }
                else
                {
                    _logManager.Debug(this, "[ResendStrategyOrder] dict_strategy_report no contains key=" + strKey + ", symbol=" + strSymbol + " ---> do not send order!!");
                    return;
                }
            }
            else
            {
                _logManager.Debug(this, "[ResendStrategyOrder] dict_strategy_report no contains key=" + strKey + " ---> do not send order!!");
                return;
            }
        }


        /// <summary>
        /// 為了匯入市場回報時,先抓取最初始回報
        /// QueryStrategyReport
        /// </summary>
        /// <param name="strategyGuid"></param>
        /// <param name="orderGuid"></param>
        /// <param name="txid"></param>
        public void QueryStrategyReport(string strategyGuid, string orderGuid, string txid)
        {
            // With no report store nothing can be queried. The call logs a warning and returns.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryStrategyReport[{1},{2}] txid[{3}] fail, _reportStore is null", this._shortID, strategyGuid, orderGuid, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryStrategyReport[{1},{2}] txid[{3}]", this._shortID, strategyGuid, orderGuid, txid));

            // The request carries the transaction ID and both GUIDs. Its ToChannelKey result
            // becomes the key of the context fed to the store.
            ReportRequest report = new ReportRequest() { Command = ReportCommand.StrategyReportRequest, TxID = txid, StrategyGuid = strategyGuid, OrderGuid = orderGuid };
            ReportCommandContext context = new ReportCommandContext() { Key = report.ToChannelKey(), Value = report };
            this._reportStore.Feed(context);
        }

    }
    #endregion
}
