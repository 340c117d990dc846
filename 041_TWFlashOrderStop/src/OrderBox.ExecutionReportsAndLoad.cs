/*
 * Keeps an order box's view of working orders in step with execution reports read from TradeAPI,
 * and restores or saves the box's settings. Each report is read by ID and filed in three indexes
 * that share the key "account,brokerID,symbol": reportMap by report ID, reportMapbySymbol per key,
 * and reportMapbyPrice per key and display price, where a price or stop change moves the ID from
 * its old price bucket to the new one. TradeAPI_OnReportReset clears the same indexes and rebuilds
 * them from a full report list. After each change, ReportUpdate looks only at the selected account
 * and symbol and has ReportUpdateOrder sum mapBuyQty and mapSellQty and push the totals to
 * orderData on the dispatcher thread. UserControl_Loaded parses the "key:value|key:value" string
 * that WriteUserSetting builds, and creates the strGuid that the report handler matches in
 * UserKey2 to queue this control's own orders for m_timerCheckOrder.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TCoreAPI;
using TCTradeWrapperAPILib;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using TCoreAPI.Define;

namespace TWFlashOrderStop
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        /// <summary>
        /// Handles one execution report notification by reading the report again from TradeAPI by
        /// ID. On TCTRADE_OK it updates all three indexes, using the previous copy in reportMap to
        /// find the price bucket the ID must leave. On TCTRADE_NO_MORE_DATA it drops the ID from
        /// each index. Any other return code changes no index. ReportUpdate runs at the end in
        /// every case that gets that far, with the report object as the call filled it.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            // Once end is true, notifications return before any API, index or UI work starts.
            if (end)
            {
                return;
            }
            string reportID = strReportID;
            try
            {
                // A new object is filled on each call and this same instance is what the indexes
                // store, so a later report for the same ID replaces the stored object rather than
                // changing it.
                RPTExecutionReport report = new RPTExecutionReport();
                // Stays null when the ID is not yet in reportMap. That null decides both the
                // new-order check below and whether CalBuySellQty is also called for a previous
                // copy.
                RPTExecutionReport oldReport = null;

                if (TradeAPI == null)
                {
                    return;
                }

                // The return code picks the branch below: TCTRADE_OK updates the indexes,
                // TCTRADE_NO_MORE_DATA removes the ID, and anything else leaves the indexes
                // untouched.
                var ret = TradeAPI.GetReportData((int)TCRP_ITEMS.TCRP_ITEM_EX_REPORT, reportID, report);
                // Scratch variables reused throughout: one report-ID-to-report dictionary and one
                // display-price-to-dictionary map for a single key.
                Dictionary<string, RPTExecutionReport> dictReports = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dictReportBySymbol = null;
                // Bucket key for reportMapbyPrice. It first holds the old bucket to leave and is
                // cleared before the new bucket is worked out.
                string price = "";

                // Shared index key. For example, Account "123", BrokerID "F001" and Symbol "TXF"
                // give "123,F001,TXF". It is built before the return code is checked, so on
                // NO_MORE_DATA it comes from whatever fields the call left in report.
                string symbol = report.Account + "," + report.BrokerID + "," + report.Symbol;

                if (ret == (int)TCTRADE_ERRORS.TCTRADE_OK)
                {
                    // Every report that is read successfully goes into reportMapbySymbol whatever
                    // its ExecType, and the per-key dictionary is created on first use.
                    if (reportMapbySymbol.ContainsKey(symbol))
                    {
                        dictReports = reportMapbySymbol[symbol];
                    }
                    else
                    {
                        dictReports = new Dictionary<string, RPTExecutionReport>();
                        reportMapbySymbol[symbol] = dictReports;
                    }
                    // Indexed by the full report ID, so a repeat report for the same ID overwrites
                    // the entry instead of adding one.
                    dictReports[strReportID] = report;

                    //取舊的report，比較有沒有改價
                    if (reportMap.TryGetValue(strReportID, out oldReport))
                    {
                        // Stop-type and cover orders are bucketed by StopPrice, so only a
                        // StopPrice change moves them.
                        if (report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOP ||
                            report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT || report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT_MARKET ||
                            report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT_RANGE ||
                            report.OrderType == (int)eOrderType.COVERMARKET || report.OrderType == (int)eOrderType.COVERLIMIT)
                        {
                            // The old stop price must differ and must have been set. long.MinValue
                            // serves throughout as "no price", and a report with no price has no
                            // bucket to leave.
                            if (oldReport.StopPrice != report.StopPrice && oldReport.StopPrice != long.MinValue)
                            {
                                //刪除舊的報價
                                price = Util.ConvertToDisplay2(oldReport.Symbol, oldReport.StopPrice, true, (int)PRICE_TYPE.DISPLAY);
                            }
                        }
                        else if (report.OrderType == (int)eOrderType.MarketIfTouched || report.OrderType == (int)eOrderType.LimitIfTouched)
                        {
                            // Touch orders carry their trigger either as a numeric TouchPrice item
                            // or inside TouchCondition. t1 and t2 start at long.MinValue so that
                            // an empty TouchPrice can be recognised at the comparison below.
                            long t1 = long.MinValue;
                            long t2 = long.MinValue;

                            // For the old report, a missing or non-numeric TouchPrice falls back
                            // to the last space-separated token of TouchCondition. With a
                            // condition such as "Last >= 17500", the token "17500" parses as a
                            // decimal and becomes the key exactly as written, without going
                            // through ConvertToDisplay2.
                            var touchPriceStr = oldReport.GetItemData("TouchPrice");
                            if(string.IsNullOrEmpty(touchPriceStr) || !long.TryParse(touchPriceStr, out t1))
                            {
                                var touchCondition = oldReport.TouchCondition;
                                if(!string.IsNullOrEmpty(touchCondition))
                                {
                                    var aryCon = touchCondition.Split(' ');
                                    if(aryCon.Length > 1)
                                    {
                                        var sprice = aryCon[aryCon.Length - 1];
                                        var t = new decimal(long.MinValue); 
                                        // On failure TryParse leaves t at zero, so the extra
                                        // comparison only excludes a token equal to long.MinValue.
                                        if(decimal.TryParse(sprice, out t) && t != new decimal(long.MinValue))
                                        {
                                            price = aryCon[aryCon.Length - 1];
                                        }
                                    }
                                }
                            }

                            // The new report goes through the same fallback. A token found here
                            // overwrites any key taken from the old report's condition.
                            touchPriceStr = report.GetItemData("TouchPrice");
                            if (string.IsNullOrEmpty(touchPriceStr) || !long.TryParse(touchPriceStr, out t2))
                            {
                                var touchCondition = report.TouchCondition;
                                if (!string.IsNullOrEmpty(touchCondition))
                                {
                                    var aryCon = touchCondition.Split(' ');
                                    if (aryCon.Length > 1)
                                    {
                                        var sprice = aryCon[aryCon.Length - 1];
                                        var t = new decimal(long.MinValue);
                                        if (decimal.TryParse(sprice, out t) && t != new decimal(long.MinValue))
                                        {
                                            price = aryCon[aryCon.Length - 1];
                                        }
                                    }
                                }
                            }
                            // When the old TouchPrice was read and differs from the new one, for
                            // example 17500 against 17450, the old numeric value converted by
                            // ConvertToDisplay2 takes precedence over any token taken above.
                            if(t1 != t2 && t1 != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(oldReport.Symbol, t1, true, (int)PRICE_TYPE.DISPLAY);
                            }
                        }
                        else
                        {
                            // All other order types are bucketed by Price. If the old report had
                            // no Price but did have a StopPrice, the old stop price names the
                            // bucket to leave.
                            if (oldReport.Price != report.Price)
                            {
                                if(oldReport.Price != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(oldReport.Symbol, oldReport.Price, true, (int)PRICE_TYPE.DISPLAY);
                                }else if (oldReport.StopPrice != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(oldReport.Symbol, oldReport.StopPrice, true, (int)PRICE_TYPE.DISPLAY);
                                }
                            }
                        }
                        // With an old key found, the ID is taken out of that one bucket only. A
                        // missing symbol entry or bucket just leaves nothing to remove.
                        if (!string.IsNullOrWhiteSpace(price))
                        {
                            if(reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                if(dictReportBySymbol.TryGetValue(price, out dictReports))
                                {
                                    if (dictReports.ContainsKey(strReportID))
                                    {
                                        //刪除舊的報價
                                        dictReports.Remove(strReportID);
                                    }
                                }
                            }
                        }
                        // The reset is required. The working-order section below fills price from
                        // Price only while it is still blank, so a leftover old key would file a
                        // limit order under its old price again.
                        price = "";
                    }
                    else if (SelectedAccount != null && symbol == SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol &&
                        execType_processing.Contains(report.ExecType) &&
                        report.UserKey2 == "TWFlashOrderStop" + strGuid)
                    {
                        // Only a report ID not yet in reportMap qualifies here. It must also be
                        // for the selected account and symbol, have an ExecType in
                        // execType_processing, and carry UserKey2 equal to "TWFlashOrderStop" plus
                        // this control's strGuid. Such an ID is queued in listCheckOrderData with
                        // nTimes at 0 for the m_timerCheckOrder tick handler.
                        CheckOrderData checkOrderData = default(CheckOrderData);
                        checkOrderData.nTimes = 0;
                        checkOrderData.strReportId = strReportID;
                        checkOrderData.strAccSymbol = symbol;
                        listCheckOrderData.Add(checkOrderData);

                        // Starting the timer only when it is stopped avoids restarting its
                        // interval for every order that gets queued.
                        if (!m_timerCheckOrder.IsEnabled)
                        {
                            m_timerCheckOrder.Start();
                        }
                    }

                    // These ExecTypes keep the ID filed under its current price. Any other
                    // ExecType takes the ID out of every bucket in the else branch.
                    if (report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_NEW ||
                        report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_PENDINGREPLACE ||
                        report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_REPLACED ||
                        report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_SPLITFILL ||
                        report.ExecType == (int)eExecType.PENDING_CANCEL ||
                        report.ExecType == (int)eExecType.REJECTCANCELREJECT ||
                        report.ExecType == (int)eExecType.CANCELREJECT ||
                        report.ExecType == (int)eExecType.PENDINGREPLACE ||
                        report.ExecType == (int)eExecType.REPLACED_DETAIL)
                    {
                        // Only STOP and STOPLIMIT prefer StopPrice here. The other stop and cover
                        // types that change detection treats by StopPrice fall through to Price
                        // when Price is set.
                        if(report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOP ||
                            report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT)
                        {
                            if(report.StopPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.StopPrice, true, (int)PRICE_TYPE.DISPLAY);
                            }
                        }

                        if(string.IsNullOrWhiteSpace(price))
                        {
                            if(report.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(price))
                        {
                            //把不是這次的改價刪除
                            if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                // This sweep handles an ID that may still sit in a bucket other
                                // than the new key, for example after a reset filed it under both
                                // Price and StopPrice. Every other bucket under this symbol drops
                                // it, and a matching bucket gets the fresh object. Only inner
                                // dictionaries change, so enumerating the outer Keys is not
                                // disturbed.
                                foreach (var p in dictReportBySymbol.Keys)
                                {
                                    dictReports = dictReportBySymbol[p];
                                    if (dictReports.ContainsKey(strReportID))
                                    {
                                        if (p != price)
                                        {
                                            dictReports.Remove(strReportID);
                                        }
                                        else
                                        {
                                            dictReports[strReportID] = report;
                                        }
                                    }
                                }
                            }

                            // The ID is then written into the bucket for the new key, creating
                            // that bucket and the per-symbol dictionary if needed. For example, a
                            // limit order moved from 17500 to 17450 ends up only in the bucket for
                            // the display string of 17450.
                            if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                if (dictReportBySymbol.TryGetValue(price, out dictReports))
                                {
                                    dictReports[strReportID] = report;
                                }
                                else
                                {
                                    dictReports = new Dictionary<string, RPTExecutionReport>();
                                    dictReports[strReportID] = report;
                                    dictReportBySymbol[price] = dictReports;
                                    reportMapbyPrice[symbol] = dictReportBySymbol;
                                }
                            }
                            else
                            {
                                dictReportBySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
                                dictReports = new Dictionary<string, RPTExecutionReport>();
                                dictReports[strReportID] = report;
                                dictReportBySymbol[price] = dictReports;
                                reportMapbyPrice[symbol] = dictReportBySymbol;
                            }
                        }
                        else
                        {
                            // With no price at all the ID is not moved. Only the stored copies in
                            // buckets that already hold it are refreshed.
                            if(reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                foreach(var p in dictReportBySymbol.Keys)
                                {
                                    dictReports = dictReportBySymbol[p];
                                    if (dictReports.ContainsKey(strReportID))
                                    {
                                        dictReports[strReportID] = report;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //把舊的刪除
                        if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                        {
                            // For a report that is no longer working, both branches remove the ID
                            // from every bucket under the symbol. When a Price is known, the
                            // bucket for that display price is checked once more after the sweep.
                            if (report.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                            }

                            if (price != "")
                            {
                                if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                                {
                                    foreach(var p in dictReportBySymbol.Keys)
                                    {
                                        dictReports = dictReportBySymbol[p];
                                        if (dictReports.ContainsKey(strReportID))
                                        {
                                            dictReports.Remove(strReportID);
                                        }
                                    }
                                }
                                if (dictReportBySymbol.TryGetValue(price, out dictReports))
                                {
                                    if (dictReports.ContainsKey(strReportID))
                                    {
                                        dictReports.Remove(strReportID);
                                    }
                                }
                            }
                            else
                            {
                                if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                                {
                                    foreach (var p in dictReportBySymbol.Keys)
                                    {
                                        dictReports = dictReportBySymbol[p];
                                        if (dictReports.ContainsKey(strReportID))
                                        {
                                            dictReports.Remove(strReportID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // CalBuySellQty receives the previous copy first and then the new report, as
                    // two separate calls.
                    if (oldReport != null)
                    {
                        CalBuySellQty(oldReport);
                    }
                    CalBuySellQty(report);
                    // reportMap is written last so that the next report for this ID sees this one
                    // as oldReport during change detection.
                    reportMap[strReportID] = report;
                }
                else if (ret == (int)TCTRADE_ERRORS.TCTRADE_NO_MORE_DATA)
                {
                    // The report could not be read, so the ID leaves reportMapbySymbol, one price
                    // bucket, and reportMap.
                    if (reportMapbySymbol.TryGetValue(symbol, out dictReports))
                    {
                        if (dictReports.ContainsKey(strReportID))
                        {
                            dictReports.Remove(strReportID);
                            reportMapbySymbol[symbol] = dictReports;
                        }
                    }

                    if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                    {
                        // The bucket key follows the same precedence as change detection: Price,
                        // then StopPrice for stop and cover types, then TouchPrice or the
                        // TouchCondition token for touch orders. Only the bucket with that one key
                        // is searched.
                        if (report.Price != long.MinValue)
                        {
                            price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                        }

                        if (report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOP ||
                            report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT || report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT_MARKET ||
                            report.OrderType == (int)TCORDER_TYPE.TCORDER_TYPE_STOPLIMIT_RANGE ||
                            report.OrderType == (int)eOrderType.COVERMARKET || report.OrderType == (int)eOrderType.COVERLIMIT)
                        {
                            if (report.StopPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.StopPrice, true, (int)PRICE_TYPE.DISPLAY);
                            }
                        }
                        else if (report.OrderType == (int)eOrderType.MarketIfTouched || report.OrderType == (int)eOrderType.LimitIfTouched)
                        {
                            long t = long.MinValue;
                            var touchPriceStr = report.GetItemData("TouchPrice");
                            // Here a numeric TouchPrice is converted for display first, and the
                            // TouchCondition token is only the fallback.
                            if (!string.IsNullOrEmpty(touchPriceStr) && long.TryParse(touchPriceStr, out t) && t != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, t, true, (int)PRICE_TYPE.DISPLAY);
                            }
                            else
                            {
                                var touchCondition = report.TouchCondition;
                                if (!string.IsNullOrWhiteSpace(touchCondition))
                                {
                                    var aryCon = touchCondition.Split(' ');
                                    if (aryCon.Length > 1)
                                    {
                                        var sprice = aryCon[aryCon.Length - 1];
                                        var small = new decimal(long.MinValue);
                                        if (decimal.TryParse(sprice, out small) && small != new decimal(long.MinValue))
                                        {
                                            price = aryCon[aryCon.Length - 1];
                                        }
                                    }
                                }
                            }
                        }

                        if (dictReportBySymbol.TryGetValue(price, out dictReports))
                        {
                            if (dictReports.ContainsKey(strReportID))
                            {
                                dictReports.Remove(strReportID);
                            }
                        }
                    }

                    // CalBuySellQty runs with this report before the ID leaves reportMap.
                    CalBuySellQty(report);
                    if (reportMap.ContainsKey(strReportID))
                    {
                        reportMap.Remove(strReportID);
                    }
                }

                // Reached after either branch and also after other return codes. ReportUpdate
                // filters by account and symbol itself.
                ReportUpdate(report);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Any index changes made before the exception
                // stay in place.
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //報價更新
        public void ReportUpdate(RPTExecutionReport report = null)
        {
            // Refreshes the order totals and, where it applies, the quote list for the selected
            // account and symbol. With no report, as after a reset, it always refreshes. With a
            // report, it refreshes only when the report's account, broker and symbol match the
            // selection.
            try
            {
                // With no symbol or account selected, the display is reset to its empty state.
                // Account + BrokerID being empty covers the case where both parts are blank.
                if (strSymbol == string.Empty || SelectedAccount == null || SelectedAccount.Account + SelectedAccount.BrokerID == "")
                {
                    ReportUpdateOrder();
                    ReportUpdateQuotelist();
                    return;
                }

                Dictionary<string, RPTExecutionReport> dictReports = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dictReportBySymbol = null;

                // Holds the single selected key, so each loop below runs once.
                List<string> symbols = new List<string>();
                symbols.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);

                // This is the full-refresh path: the selected key's price buckets are passed when
                // they exist, and no argument is passed otherwise.
                if (report == null)
                {
                    foreach (var symboln in symbols)
                    {
                        if (reportMapbyPrice != null)
                        {
                            if (reportMapbyPrice.TryGetValue(symboln, out dictReportBySymbol))
                            {

                                ReportUpdateOrder(dictReportBySymbol);
                            }
                            else
                            {
                                ReportUpdateOrder();
                            }
                        }
                        else
                        {
                            ReportUpdateOrder();
                        }
                        ReportUpdateQuotelist();
                    }
                    return;
                }

                // A quick reject on the symbol alone, before the full-key check that also covers
                // account and broker.
                if (strSymbol != report.Symbol)
                {
                    return;
                }

                if (!symbols.Contains(report.Account + "," + report.BrokerID + "," + report.Symbol))
                {
                    return;
                }

                foreach (var symboln in symbols)
                {
                    if (reportMapbyPrice != null)
                    {
                        if (reportMapbyPrice.TryGetValue(symboln, out dictReportBySymbol))
                        {
                            ReportUpdateOrder(dictReportBySymbol);
                        }
                        else
                        {
                            ReportUpdateOrder();
                        }
                    }
                    else
                    {
                        ReportUpdateOrder();
                    }
                    // The quote list is refreshed only when the selected key already has an entry
                    // in reportMapbySymbol.
                    if (reportMapbySymbol != null && reportMapbySymbol.TryGetValue(symboln, out dictReports))
                    {
                        ReportUpdateQuotelist();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Adds up every value stored under the selected key in mapBuyQty and mapSellQty. The sell
        /// total goes to L_ask and the sell cancel button, and the buy total to L_bid and the buy
        /// cancel button. For example, values 2 and 3 under the key give nBuyOrder 5, so "(5)" is
        /// appended to the bid label and the buy cancel text and that button is enabled. A total of
        /// 0 shows the plain resource text and disables the button.
        /// </summary>
        public void ReportUpdateOrder(Dictionary<string, Dictionary<string, RPTExecutionReport>> report = null)
        {
            try
            {
                int nBuyOrder = 0;
                int nSellOrder = 0;
                // Without a selected account and symbol, both cancel buttons go back to their
                // plain text and are disabled.
                if (SelectedAccount == null || strSymbol == string.Empty || orderData == null)
                {
                    // The UI changes are queued to the control's Dispatcher at Background
                    // priority, so they run later on its thread, after this method has returned.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrderStop.k003", null).ToString();
                            orderData.btn_CancelSellIsEnable = false;

                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrderStop.k001", null).ToString();
                            orderData.btn_CancelBuyIsEnable = false;
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    }));
                    return;
                }

                Dictionary<string, int> dictOrderQtys = null;

                List<string> symbols = new List<string>();
                symbols.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);

                foreach (var symboln in symbols)
                {
                    if (mapBuyQty.TryGetValue(symboln, out dictOrderQtys))
                    {
                        // ToList copies the values before summing, so the loop does not enumerate
                        // the live dictionary.
                        foreach (var val in dictOrderQtys.Values.ToList())
                        {
                            nBuyOrder += val;
                        }
                    }

                    if (mapSellQty.TryGetValue(symboln, out dictOrderQtys))
                    {
                        foreach (var val in dictOrderQtys.Values.ToList())
                        {
                            nSellOrder += val;
                        }
                    }
                }

                // The totals are computed now and captured by the lambda. The bound orderData
                // properties are then set on the dispatcher thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        if (nSellOrder > 0)
                        {
                            orderData.L_ask = Func.GetResource("TWFlashOrderStop.k017", null).ToString() + "(" + nSellOrder.ToString() + ")";
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrderStop.k003", null).ToString() + "(" + nSellOrder.ToString() + ")";
                            orderData.btn_CancelSellIsEnable = true;
                        }
                        else
                        {

                            orderData.L_ask = Func.GetResource("TWFlashOrderStop.k017", null).ToString();
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrderStop.k003", null).ToString();
                            orderData.btn_CancelSellIsEnable = false;
                        }

                        if (nBuyOrder > 0)
                        {
                            orderData.L_bid = Func.GetResource("TWFlashOrderStop.k016", null).ToString() + "(" + nBuyOrder.ToString() + ")";
                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrderStop.k001", null).ToString() + "(" + nBuyOrder.ToString() + ")";
                            orderData.btn_CancelBuyIsEnable = true;
                        }
                        else
                        {
                            orderData.L_bid = Func.GetResource("TWFlashOrderStop.k016", null).ToString();
                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrderStop.k001", null).ToString();
                            orderData.btn_CancelBuyIsEnable = false;
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public override void OnApplyTemplate()
        {
        }

        /// <summary>
        /// Clears all three indexes and rebuilds them from the report list that
        /// TCRP_FUNC_REPORTRESET returns. The maps are cleared before TradeAPI is checked, so a
        /// missing TradeAPI leaves them empty. Each listed ID is then read the way a single report
        /// is, and ReportUpdate runs once at the end.
        /// </summary>
        void TradeAPI_OnReportReset()
        {
            if (end)
            {
                return;
            }

            try
            {
                reportMap.Clear();
                reportMapbySymbol.Clear();
                reportMapbyPrice.Clear();


                RPTReports reports = new RPTReports();
                if (TradeAPI == null)
                {
                    return;
                }

                // This call fills reports, and the loop below reads the IDs from it by index. An
                // empty list leaves every map empty.
                TradeAPI.GetReportData((int)TCRP_FUNCS.TCRP_FUNC_REPORTRESET, "", reports);

                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[" + this.GetHashCode() + "] [TradeAPI_OnReportReset] reports.Count = " + reports.Count.ToString() });

                Dictionary<string, RPTExecutionReport> dictReports = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dictReportBySymbol = null;

                for (int i = 0; i < reports.Count; i++)
                {
                    string strReportID = reports.GetReportID(i);
                    // reportID is the part before the first '-'; every map holds the full ID.
                    var arrStrReportId = strReportID.Split('-');
                    string reportID = arrStrReportId[0];

                    RPTExecutionReport report = new RPTExecutionReport();

                    if (TradeAPI == null)
                    {
                        return;
                    }

                    var result = TradeAPI.GetReportData((int)TCRP_ITEMS.TCRP_ITEM_EX_REPORT, strReportID, report);
                    string price = "";
                    string beforeprice = "";

                    string symbol = report.Account + "," + report.BrokerID + "," + report.Symbol;

                    if (result == (int)TCTRADE_ERRORS.TCTRADE_OK)
                    {
                        // Unlike the live handler, reportMap is written before bucketing, because
                        // a rebuild compares against no previous copy.
                        reportMap[strReportID] = report;

                        // Each report read successfully is also added under its key in
                        // reportMapbySymbol, whatever its ExecType.
                        if (reportMapbySymbol.TryGetValue(symbol, out dictReports))
                        {
                            dictReports[strReportID] = report;
                            reportMapbySymbol[symbol] = dictReports;
                        }
                        else
                        {
                            dictReports = new Dictionary<string, RPTExecutionReport>();
                            dictReports[strReportID] = report;
                            reportMapbySymbol[symbol] = dictReports;
                        }

                        // These are the working ExecTypes for a rebuild. This list leaves out
                        // REJECTCANCELREJECT and CANCELREJECT, which the live handler also treats
                        // as working, so those reports fall into the removal branch here.
                        if (report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_NEW ||
                            report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_REPLACED ||
                            report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_PENDINGREPLACE ||
                            report.ExecType == (int)TCEXEC_TYPE.TCEXECTYPE_SPLITFILL ||
                            report.ExecType == (int)eExecType.PENDING_CANCEL ||
                            report.ExecType == (int)eExecType.PENDINGREPLACE ||
                            report.ExecType == (int)eExecType.REPLACED_DETAIL)
                        {
                            // Here the first bucket entry is keyed by Price alone, through
                            // ConvertToDisplay2.
                            if (report.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                            }

                            if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                if (dictReportBySymbol.TryGetValue(price, out dictReports))
                                {
                                    dictReports[strReportID] = report;
                                    dictReportBySymbol[price] = dictReports;
                                    reportMapbyPrice[symbol] = dictReportBySymbol;
                                }
                                else
                                {
                                    dictReports = new Dictionary<string, RPTExecutionReport>();
                                    dictReports[strReportID] = report;
                                    dictReportBySymbol[price] = dictReports;
                                    reportMapbyPrice[symbol] = dictReportBySymbol;
                                }
                            }
                            else
                            {
                                dictReportBySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
                                dictReports = new Dictionary<string, RPTExecutionReport>();
                                dictReports[strReportID] = report;
                                dictReportBySymbol[price] = dictReports;
                                reportMapbyPrice[symbol] = dictReportBySymbol;
                            }

                            var touchConditionAry = report.TouchCondition.Split(' ');
                            if (touchConditionAry.Length != 0)
                            {
                                decimal dtmp = 0M;

                                var instrument = Util.GetInstrumentInfo(report.Symbol);
                                if (decimal.TryParse(touchConditionAry[touchConditionAry.Length - 1], out dtmp))
                                {
                                    beforeprice = (double.Parse(touchConditionAry[touchConditionAry.Length - 1]) * long.Parse(instrument.Numerator)).ToString();
                                }
                            }
                            // Working orders with a stop price are also filed under it as shown by
                            // ConvertToDisplay, so one ID can sit in two buckets after a reset.
                            beforeprice = Util.ConvertToDisplay(report.Symbol, report.StopPrice);
                            if (report.StopPrice != long.MinValue && reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                if (dictReportBySymbol.TryGetValue(beforeprice, out dictReports))
                                {
                                    dictReports[strReportID] = report;
                                    dictReportBySymbol[beforeprice] = dictReports;
                                    reportMapbyPrice[symbol] = dictReportBySymbol;
                                }
                                else
                                {
                                    dictReports = new Dictionary<string, RPTExecutionReport>();
                                    dictReports[strReportID] = report;
                                    dictReportBySymbol[beforeprice] = dictReports;
                                    reportMapbyPrice[symbol] = dictReportBySymbol;
                                }
                            }
                            else if (report.StopPrice != long.MinValue)
                            {
                                dictReportBySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
                                dictReports = new Dictionary<string, RPTExecutionReport>();
                                dictReports[strReportID] = report;
                                dictReportBySymbol[beforeprice] = dictReports;
                                reportMapbyPrice[symbol] = dictReportBySymbol;
                            }
                        }
                        else
                        {
                            //把舊的刪除
                            if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                            {
                                // A report that is not working is dropped only from the bucket for
                                // its Price. Because the maps were cleared at the start, it can
                                // only be there if an earlier entry with the same ID in this loop
                                // filed it.
                                if (report.Price != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                                }

                                if (dictReportBySymbol.TryGetValue(price, out dictReports))
                                {
                                    if (dictReports.ContainsKey(strReportID))
                                    {
                                        //刪除舊的報價
                                        dictReports.Remove(strReportID);
                                    }
                                }
                            }
                        }

                        // CalBuySellQty runs for every report read successfully, whether it is
                        // working or not.
                        CalBuySellQty(report);
                    }
                    else if (result == (int)TCTRADE_ERRORS.TCTRADE_NO_MORE_DATA)
                    {
                        if (reportMapbySymbol.TryGetValue(symbol, out dictReports))
                        {
                            if (dictReports.ContainsKey(strReportID))
                            {
                                dictReports.Remove(strReportID);
                                reportMapbySymbol[symbol] = dictReports;
                            }
                        }

                        if (reportMapbyPrice.TryGetValue(symbol, out dictReportBySymbol))
                        {
                            // Here a Price above zero is required to form the key, rather than the
                            // long.MinValue test used elsewhere.
                            if (report.Price > 0)
                            {
                                price = Util.ConvertToDisplay2(report.Symbol, report.Price, true, (int)PRICE_TYPE.DISPLAY);
                            }
                            if (dictReportBySymbol.TryGetValue(price, out dictReports))
                            {
                                if (dictReports.ContainsKey(strReportID))
                                {
                                    dictReports.Remove(strReportID);
                                }
                            }
                        }

                        CalBuySellQty(report);
                        if (reportMap.ContainsKey(strReportID))
                        {
                            reportMap.Remove(strReportID);
                        }
                    }
                }
                // Called with no argument, so ReportUpdate takes its full-refresh path for the
                // selected key.
                ReportUpdate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A depth-first search of the visual tree below dep. Each child is tested, and its whole
        /// subtree searched, before the next sibling. Returns the first Image it meets, or null
        /// when there is none.
        /// </summary>
        private static Image GetImageBtn(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                var child = VisualTreeHelper.GetChild(dep, i);

                if (child != null && child is Image)
                {
                    return child as Image;
                }
                else
                {
                    Image childItem = GetImageBtn(child);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }
            return null;
        }
        //第一次呼叫，看layout是什麼 讀取帳號
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // isloaded is set after the try block, so it is false only on the first Loaded event.
            // The first pass restores saved settings and asks the host for the account and symbol.
            // Later passes only queue the symbol again and reset the layout state.
            try
            {

                if (isloaded)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[" + this.GetHashCode() + "]" + "[UserControl1_Loaded]" });

                    isLoaded2 = true;

                    // A docked, non-popup control whose layout name is in dictVisibleLayout, and
                    // which is not in a custom layout switch, queues again the symbol saved in
                    // m_UnloadedSymbol, or null when there is none. The saved value is cleared so
                    // it is used only once.
                    if (!IsPopup && dictVisibleLayout.ContainsKey(m_sMyLayoutName) &&
                        m_nDockLayoutChanging != (int)DockLayoutChangingType.CUSTOM_LAYOUT_SWITCH)
                    {
                        string oldSymbol = null;

                        if (!string.IsNullOrEmpty(m_UnloadedSymbol))
                        {
                            oldSymbol = m_UnloadedSymbol;
                            m_UnloadedSymbol = "";
                        }
                        

                        // widget_ChangeSymbol takes its symbols from WidgetChangeSymbolQueue. It
                        // is created and started on first use and resumed after that.
                        this.WidgetChangeSymbolQueue.Enqueue(oldSymbol);
                        if (widget_ChangeSymbol == null)
                        {
                            widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                            widget_ChangeSymbol.Start();
                        }
                        else
                        {
                            widget_ChangeSymbol.Resume();
                        }
                    }

                    m_nDockLayoutChanging = (int)DockLayoutChangingType.NORMAL;
                    IsDockLayoutChanging = false;

                    // The layout name comes from the Tag string of the Grid held in the Tag of the
                    // parent Grid's parent Control. It stays blank if any step in that chain has
                    // another type.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        if (this.Parent is Grid)
                        {
                            var grid = this.Parent as Grid;

                            if (grid.Parent is Control)
                            {
                                if (((Control)(grid.Parent)).Tag is Grid)
                                {
                                    var ggrid = ((Control)(grid.Parent)).Tag as Grid;
                                    if (ggrid.Tag is string)
                                    {
                                        m_sMyLayoutName = ggrid.Tag as string;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[" + this.GetHashCode() + "]" + "[UserControl1_Loaded]" });

                    isLoaded2 = true;

                    // Saved settings come from the parent Grid's DataContext as a
                    // "key:value|key:value" string in the format WriteUserSetting builds, for
                    // example
                    // "TWFlashOrderStopAccount:F001-123|TWFlashOrderStopSymbol:TXF|ShowQuote:▲|HideStoop:0".
                    if (this.Parent != null && this.Parent is Grid)
                    {
                        try
                        {
                            string str = (this.Parent as Grid).DataContext as string;
                            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[" + this.GetHashCode() + "] " + "[Loaded]" + " setting=" + str });
                            if (str != "")
                            {
                                var stemp = str.Split('|');

                                for (int i = 0; i < stemp.Length; i++)
                                {
                                    if (stemp[i].Split(':')[0] == "TWFlashOrderStopAccount")
                                    {
                                        var restore_account = stemp[i].Split(':')[1];
                                        // An empty value means no locked account was saved. "-" is
                                        // what an empty broker and an empty account join to, and
                                        // it is skipped as well.
                                        if (restore_account != "" && restore_account != "-")
                                        {
                                            // Locks the account, then matches BrokerID + "-" +
                                            // Account against accountMap. Without a match,
                                            // ChangeAccount is called with empty strings.
                                            DoLockAcc();
                                            var tempAccount = restore_account;
                                            TempAccount = tempAccount;
                                            var account = "";
                                            var brokerid = "";
                                            foreach (var acc in accountMap)
                                            {
                                                if (acc.Value.BrokerID + "-" + acc.Value.Account == tempAccount)
                                                {
                                                    account = acc.Value.Account;
                                                    brokerid = acc.Value.BrokerID;
                                                    break;
                                                }
                                            }

                                            if (bFirst_ComboboxSelectedChanged)
                                            {
                                                m_account_brokerid = tempAccount;
                                            }
                                            ChangeAccount(account, brokerid);
                                        }
                                    }
                                    else if (stemp[i].Split(':')[0] == "TWFlashOrderStopSymbol")
                                    {
                                        var restore_symbol = stemp[i].Split(':')[1];

                                        if (!string.IsNullOrEmpty(restore_symbol))
                                        {
                                            // The saved symbol is locked and handed to the
                                            // symbol-change worker the same way as on reload.
                                            this.DoLock();
                                            this.WidgetChangeSymbolQueue.Enqueue(restore_symbol);
                                            if (widget_ChangeSymbol == null)
                                            {
                                                widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                                                widget_ChangeSymbol.Start();
                                            }
                                            else
                                            {
                                                widget_ChangeSymbol.Resume();
                                            }
                                        }
                                    }
                                    else if (stemp[i].Split(':')[0] == "ShowQuote")
                                    {
                                        // Only "▲" shows the quote area. Any other non-empty value
                                        // hides it and resets the button to "▼".
                                        var b_showquote = stemp[i].Split(':')[1];
                                        if (b_showquote != "")
                                        {
                                            btnShowQuote.Content = b_showquote;
                                            if (b_showquote == "▲")
                                            {
                                                borderQuoteArea.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                borderQuoteArea.Visibility = Visibility.Collapsed;
                                                btnShowQuote.Content = "▼";
                                            }
                                        }
                                    }
                                    else if (stemp[i].Split(':')[0] == "HideStoop")
                                    {
                                        // The key is spelled exactly as WriteUserSetting writes
                                        // it. "1" hides the stop grid, "0" shows it, and any other
                                        // value keeps the current state.
                                        var sHideStop = stemp[i].Split(':')[1];
                                        if (sHideStop == "1")
                                        {
                                            BoolStopGridVisibility = false;
                                            StopGrid.Visibility = Visibility.Collapsed;
                                        }
                                        else if (sHideStop == "0")
                                        {
                                            BoolStopGridVisibility = true;
                                            StopGrid.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With an empty settings string, the stop grid follows the
                                // application property TWFlashOrderStop_HideStop. Its default "0"
                                // means visible.
                                var sHideStop = Func.GetAppCommonProperty("TWFlashOrderStop_HideStop", "0").ToString();
                                if (sHideStop == "1")
                                {
                                    BoolStopGridVisibility = false;
                                    StopGrid.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BoolStopGridVisibility = true;
                                    StopGrid.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }

                    }

                    // SetData runs with m_account, m_brokerid and strSymbol as they stand after
                    // the restore steps above.
                    SetData(m_account, m_brokerid, strSymbol);
                    // A new GUID is made on each first load. The report handler queues only orders
                    // whose UserKey2 is "TWFlashOrderStop" plus this value, so orders tagged under
                    // an earlier GUID are never queued for checking.
                    strGuid = Guid.NewGuid().ToString();
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        if (this.Parent is Grid)
                        {
                            var grid = this.Parent as Grid;

                            if (grid.Parent is Control)
                            {
                                if (((Control)(grid.Parent)).Tag is Grid)
                                {
                                    var ggrid = ((Control)(grid.Parent)).Tag as Grid;
                                    if (ggrid.Tag is string)
                                    {
                                        m_sMyLayoutName = ggrid.Tag as string;
                                    }
                                }
                            }
                        }

                        // If the parent chain gave no layout name, the host is asked for it by
                        // message.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, MessageType.Command, null, "DockTrader_GetLayoutName");
                        }
                    }
                    
                    // Asks the host for its selected account and then its last symbol.
                    Func.SendMessage(this, MessageType.Command, null, "DockTrader_RequestSelectedAccount");
                    Func.SendMessage(this, MessageType.Command, null, "DockTrader_RequestLastSymbol");
                }

                // Set only when no exception escaped the steps above.
                m_bIsLoadedOver = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // This line is outside the try, so even a first load that failed makes later Loaded
            // events take the reload branch.
            isloaded = true;
        }

        //寫入目前帳號及符號
        public void WriteUserSetting()
        {
            // Builds the same "key:value|..." string that UserControl_Loaded parses and sends it
            // to the host to store. Account and symbol values are written only while they are
            // locked, otherwise they are left empty so a restore skips them. For example, a locked
            // account 123 at broker F001, an unlocked symbol, the quote area shown and the stop
            // grid visible give
            // "TWFlashOrderStopAccount:F001-123|TWFlashOrderStopSymbol:|ShowQuote:▲|HideStoop:0".
            try
            {
                string param = "TWFlashOrderStopAccount:";
                if (isLockedAcc)
                {
                    // Broker comes first because the restore matches BrokerID + "-" + Account.
                    param += m_brokerid + "-" + m_account;
                }
                param += "|TWFlashOrderStopSymbol:";
                if (isLocked)
                {
                    param += strSymbol;
                }
                // The button's current glyph is saved as it is, so "▲" brings the quote area back
                // as shown.
                param += "|ShowQuote:" + btnShowQuote.Content.ToString();
                // Stored as a hide flag, so a visible stop grid writes "0" and a hidden one writes
                // "1".
                param += "|HideStoop:" + (BoolStopGridVisibility? "0" : "1");
                Func.SendMessage(this, MessageType.Command, param, "DockTrader_WriteUserSetting");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
}
