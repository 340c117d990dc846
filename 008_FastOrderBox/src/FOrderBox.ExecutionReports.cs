/*
 * Keeps per-price order buckets for the shown symbol, built from trade-API execution reports, and
 * reflects them in the order box. TradeAPI_OnExecutionReport only queues report IDs and wakes a
 * worker object. DequeueReport drains that queue, fetches each report, and files it in reportMap,
 * reportMapbySymbol and the price-bucketed reportMapbyPrice; CalBuySellQty then rebuilds the open
 * and matched quantity totals for the buckets touched. These maps share the reportSync lock with
 * ReportUpdate and ReportUpdateOrder, which sum open quantities over the selected account group
 * into the cancel-button captions. GetOrderTypeMatrix separately limits the time-in-force choices
 * to those listed for limit orders.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;
using I4Framework.UI;
using static I4Framework.Define;
using static I4Framework.NetUtil;
using static I4Framework.UI.WPFUtil;
using Xceed.Wpf.Toolkit;

namespace FastOrderBox
{
    public partial class FOrderBox 
    {
        /// <summary>
        /// Guards the report maps and the six quantity maps. DequeueReport changes them inside this
        /// lock, and ReportUpdate and ReportUpdateOrder read them inside it. A C# lock is reentrant
        /// on one thread, so ReportUpdateOrder taking it again while ReportUpdate holds it does not
        /// block.
        /// </summary>
        private readonly object reportSync = new object();

        /// <summary>
        /// Loads the order-type matrix for one broker, account and the current symbol into
        /// dict_orderTypeMatrix. It then queues a UI pass that shows only the time-in-force items
        /// allowed for LIMIT orders and keeps the user's buy and sell choices where they are still
        /// allowed.
        /// </summary>
        public void GetOrderTypeMatrix(string account, string brokerid)
        {
            try
            {
                // Without a trade API the method returns early, leaving the matrix and both combo
                // boxes as they were.
                if (TradeAPI == null)
                    return;

                // The dictionary is emptied before refilling so order types from a previous
                // account or symbol do not linger.
                dict_orderTypeMatrix.Clear();
                // The whole reply is upper-cased, so both order-type keys and time-in-force codes
                // compare against upper-case strings from here on.
                string result = TradeAPI.GetOrderTypeMatrix(brokerid, account, this.strSymbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.DEBUG, this, "[GetOrderTypeMatrix] brokerid=" + brokerid + " account=" + account + " symbol=" + this.strSymbol + " result=" + result);
                // Parsing example: "LIMIT:ROD,IOC;MARKET:IOC;" gives LIMIT mapped to [ROD, IOC]
                // and MARKET mapped to [IOC]. The trailing ';' leaves an empty last segment.
                string[] resultAry = result.Split(';');
                foreach (string typematrix in resultAry)
                {
                    // Empty segments, such as the one after a trailing ';' or between two adjacent
                    // ones, are skipped.
                    if (typematrix != "")
                    {
                        // A non-empty segment with no ':' makes matrix[1] throw. The outer catch
                        // logs it, the dictionary keeps the entries parsed so far, and the UI pass
                        // below is never queued.
                        string[] matrix = typematrix.Split(':');
                        List<string> orderType = matrix[1].Split(',').ToList();
                        // If an order type appears twice, the later segment replaces the earlier
                        // list.
                        dict_orderTypeMatrix[matrix[0]] = orderType;
                    }
                }

                // The combo boxes belong to the UI thread, so the visibility pass is posted at
                // ContextIdle. It reads dict_orderTypeMatrix when it runs, not when it is posted.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new Action(() =>
                    {
                        try
                        {
                            // Both current selections are captured before any visibility changes,
                            // because the fallback selection below overwrites SelectedItem.
                            string tifBuy = "";
                            string tifSell = "";
                            ComboBoxItem selectTifBuy = combobox_TimeInForceBuy.SelectedItem as ComboBoxItem;
                            if (selectTifBuy != null)
                                tifBuy = selectTifBuy.Tag.ToString();
                            ComboBoxItem selectTifSell = combobox_TimeInForceSell.SelectedItem as ComboBoxItem;
                            if (selectTifSell != null)
                                tifSell = selectTifSell.Tag.ToString();

                            // Only the LIMIT entry drives the filter. When the matrix has no LIMIT
                            // key, item visibility and selection in both boxes stay untouched.
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                List<string> test = dict_orderTypeMatrix["LIMIT"];
                                foreach (ComboBoxItem data in combobox_TimeInForceBuy.Items)
                                {
                                    // The item Tag is compared by exact string match against the
                                    // upper-cased list, so a Tag in another case is collapsed.
                                    if (test.Contains(data.Tag.ToString()))		        //ROD,IOC,FOK
                                        data.Visibility = Visibility.Visible;
                                    else
                                        data.Visibility = Visibility.Collapsed;
                                }

                                foreach (ComboBoxItem data in combobox_TimeInForceSell.Items)
                                {
                                    if (test.Contains(data.Tag.ToString()))		        //ROD,IOC,FOK
                                        data.Visibility = Visibility.Visible;
                                    else
                                        data.Visibility = Visibility.Collapsed;
                                }

                                // The first visible item is selected as the fallback.
                                ComboBoxItem firstTifBuy = combobox_TimeInForceBuy.Items.Cast<ComboBoxItem>().FirstOrDefault(x => x.Visibility == Visibility.Visible);
                                ComboBoxItem firstTifSell = combobox_TimeInForceSell.Items.Cast<ComboBoxItem>().FirstOrDefault(x => x.Visibility == Visibility.Visible);
                                // If no item is left visible, FirstOrDefault yields null and the
                                // selection is cleared.
                                combobox_TimeInForceBuy.SelectedItem = firstTifBuy;
                                combobox_TimeInForceSell.SelectedItem = firstTifSell;

                                // An empty tag means nothing was selected before the pass, so the
                                // first visible item stays selected.
                                if (tifBuy != "")
                                {
                                    foreach (ComboBoxItem data in combobox_TimeInForceBuy.Items)
                                    {
                                        if (tifBuy == data.Tag.ToString())
                                        {
                                            // The earlier choice is restored only if it is still
                                            // visible. Otherwise the selection falls back to the
                                            // first visible item.
                                            if (data.Visibility == Visibility.Visible)
                                                combobox_TimeInForceBuy.SelectedItem = data;
                                            else
                                                combobox_TimeInForceBuy.SelectedItem = firstTifBuy;
                                        }
                                    }
                                }
                                // The sell box follows the same restore rule as the buy box: keep
                                // the earlier tag if its item is still visible, otherwise use the
                                // first visible item.
                                if (tifSell != "")
                                {
                                    foreach (ComboBoxItem data in combobox_TimeInForceSell.Items)
                                    {
                                        if (tifSell == data.Tag.ToString())
                                        {
                                            // The else branch re-applies firstTifSell, which may
                                            // be null when every sell item was collapsed.
                                            if (data.Visibility == Visibility.Visible)
                                                combobox_TimeInForceSell.SelectedItem = data;
                                            else
                                                combobox_TimeInForceSell.SelectedItem = firstTifSell;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures inside the UI pass are only logged; any visibility changes
                            // made before the failure remain.
                            Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })
                 );
            }
            catch (Exception ex)
            {
                // Covers failures while fetching or parsing the matrix; in that case no UI pass is
                // queued.
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the aggregate quantities for one account key and one price bucket from the
        /// reports now stored in reportMapbyPrice. DequeueReport calls it after moving a report
        /// between buckets, so the old and new buckets are each recounted from scratch and not
        /// adjusted by deltas.
        /// </summary>
        private void CalBuySellQty(TCTradeWrapperAPILib.RPTExecutionReport report)
        {
            try
            {
                string acckey = "";
                string price = "0";
                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> dict_report = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> dict_dict_report = null;
                // The key format "account,broker,symbol" must match the keys DequeueReport builds
                // and the keys ReportUpdate builds from the account group.
                acckey = report.Account + "," + report.BrokerID + "," + report.Symbol;
                // These six order types are the same stop set DequeueReport uses to choose
                // StopPrice as the bucket.
                bool isStopType = report.OrderType == (int)EnumRPTOrderType.StopLimit
                    || report.OrderType == (int)EnumRPTOrderType.StopMarket
                    || report.OrderType == (int)EnumRPTOrderType.StopPreviousStop
                    || report.OrderType == (int)EnumRPTOrderType.StopReferencePrice
                    || report.OrderType == (int)EnumRPTOrderType.StopLimitEx
                    || report.OrderType == (int)EnumRPTOrderType.MarketStop;
                // Int64.MinValue is the "no price" marker in reports. Stop types use a positive
                // StopPrice as their bucket, as in DequeueReport. A report with neither has no
                // bucket to total, so nothing is removed or rebuilt for it.
                if (report.Price == Int64.MinValue && !(isStopType && report.StopPrice > 0))
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "Report ID = " + report.ReportID + "report.Price <=0");
                    return;
                }

                // The bucket key is the display string from Util.ConvertToDisplay2, not the raw
                // Int64. It must produce the same text DequeueReport used when filing the report,
                // or the lookup below misses.
                price = Util.ConvertToDisplay2(report.Symbol, (isStopType && report.StopPrice > 0) ? report.StopPrice : report.Price);

                #region RemoveOldData

                // All six totals for this price are removed first. A bucket that no longer has any
                // open or matched quantity therefore ends with no entry at all, not a zero.
                if (mapBuyQty.ContainsKey(acckey))
                    mapBuyQty[acckey].Remove(price);
                if (mapBuyMatchQty.ContainsKey(acckey))
                    mapBuyMatchQty[acckey].Remove(price);
                if (mapSellQty.ContainsKey(acckey))
                    mapSellQty[acckey].Remove(price);
                if (mapSellMatchQty.ContainsKey(acckey))
                    mapSellMatchQty[acckey].Remove(price);

                if (mapBuyQty_L.ContainsKey(acckey))
                    mapBuyQty_L[acckey].Remove(price);
                if (mapSellQty_L.ContainsKey(acckey))
                    mapSellQty_L[acckey].Remove(price);

                #endregion

                // If the account has no buckets, or no bucket for this price, the totals stay
                // removed. That is the result when a report was the last one at its price and the
                // bucket was never created.
                if (reportMapbyPrice.TryGetValue(acckey, out dict_dict_report) && dict_dict_report.TryGetValue(price, out dict_report))
                    {
                        int buyqty = 0, sellqty = 0;
                        int buymatchqty = 0, sellmatchqty = 0;
                        int buyqty_L = 0, sellqty_L = 0;

                        // The values are copied into a list before summing, so the loop does not
                        // enumerate the dictionary itself.
                        List<TCTradeWrapperAPILib.RPTExecutionReport> valueList = dict_report.Values.ToList();
                        foreach (var item in valueList)
                        {
                            if (item.Side == (int)EnumRPTSide.Buy)
                            {
                                // LeavesQty counts toward the open total only when positive. The
                                // _L totals are the subset coming from plain Limit orders.
                                if (item.LeavesQty > 0)
                                {
                                    buyqty += item.LeavesQty;
                                    if (item.OrderType == (int)EnumRPTOrderType.Limit)
                                        buyqty_L += item.LeavesQty;
                                }

                                // CumQty is added even when the order has no quantity left, so
                                // fully filled orders still show as matched at their price.
                                if (item.CumQty > 0)
                                {
                                    buymatchqty += item.CumQty;
                                }
                            }
                            else if (item.Side == (int)EnumRPTSide.Sell)
                            {
                                if (item.LeavesQty > 0)
                                {
                                    sellqty += item.LeavesQty;
                                    if (item.OrderType == (int)EnumRPTOrderType.Limit)
                                        sellqty_L += item.LeavesQty;
                                }
                                if (item.CumQty > 0)
                                {
                                    sellmatchqty += item.CumQty;
                                }
                            }
                        }


                        // The inner maps for all six totals are created for this account even if
                        // only one side has quantity, so the writes below can index them directly.
                        if (mapBuyQty.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapBuyQty[acckey] = tmp;
                        }
                        if (mapSellQty.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapSellQty[acckey] = tmp;
                        }
                        if (mapBuyMatchQty.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapBuyMatchQty[acckey] = tmp;
                        }
                        if (mapSellMatchQty.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapSellMatchQty[acckey] = tmp;
                        }

                        if (mapBuyQty_L.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapBuyQty_L[acckey] = tmp;
                        }
                        if (mapSellQty_L.ContainsKey(acckey) == false)
                        {
                            Dictionary<string, int> tmp = new Dictionary<string, int>();
                            mapSellQty_L[acckey] = tmp;
                        }

                        // Example: a bucket holding a buy Limit with LeavesQty 3 and CumQty 2 and
                        // a buy StopLimit with LeavesQty 1 gives buyqty 4, buyqty_L 3 and
                        // buymatchqty 2. A side is written only when its open or matched sum is
                        // positive.
                        if (buyqty > 0 || buymatchqty > 0)
                        {
                            if (mapBuyQty[acckey].ContainsKey(price))
                                mapBuyQty[acckey][price] += buyqty;
                            else
                                mapBuyQty[acckey][price] = buyqty;
                            if (mapBuyMatchQty[acckey].ContainsKey(price))
                                mapBuyMatchQty[acckey][price] += buymatchqty;
                            else
                            {
                                mapBuyMatchQty[acckey][price] = buymatchqty;
                            }
                            if (mapBuyQty_L[acckey].ContainsKey(price))
                                mapBuyQty_L[acckey][price] += buyqty_L;
                            else
                                mapBuyQty_L[acckey][price] = buyqty_L;

                        }
                        // The sell side is handled the same way, so a price with only buy orders
                        // gets no sell entries.
                        if (sellqty > 0 || sellmatchqty > 0)
                        {
                            if (mapSellQty[acckey].ContainsKey(price))
                                mapSellQty[acckey][price] += sellqty;
                            else
                                mapSellQty[acckey][price] = sellqty;
                            if (mapSellMatchQty[acckey].ContainsKey(price))
                                mapSellMatchQty[acckey][price] += sellmatchqty;
                            else
                                mapSellMatchQty[acckey][price] = sellmatchqty;

                              if (mapSellQty_L[acckey].ContainsKey(price))
                                mapSellQty_L[acckey][price] += sellqty_L;
                            else
                                mapSellQty_L[acckey][price] = sellqty_L;       
                        }
                    }
            }
            catch (Exception ex)
            {
                // Any failure leaves the totals for this price removed and is only logged.
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Event handler for a new execution report. It receives only the report ID and does no
        /// lookup here, so the caller's thread is not held up by the report processing in
        /// DequeueReport.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            // The ID is queued before the worker is started or resumed, so the worker finds it
            // when it runs.
            executionReportQueue.Enqueue(strReportID);
            // Just put to queue in order to avoid UI thread stuck.
            if (worker_report == null)
            {
                // The worker object is created on the first report only and given a back-reference
                // to this box. Later reports just call Resume on the same instance.
                worker_report = new Worker_OnExecutionReport();
                worker_report.fOrderBox = this;
                worker_report.Start();
            }
            else
                worker_report.Resume();
        }

        /// <summary>
        /// Drains the report-ID queue and brings the maps up to date for each ID. A report is filed
        /// under its current price bucket, moved out of its old bucket when its price changed, and
        /// dropped from every bucket when its exec type is not one of the listed active types.
        /// After the map work, each report posts a ReportUpdate to the UI thread.
        /// </summary>
        public void DequeueReport()
        {
            try
            {
                string reportID;
                // Every queued ID is handled in arrival order until the queue is empty. An ID
                // queued twice is fetched and processed twice, each time with the data the API
                // returns then.
                while (executionReportQueue.TryDequeue(out reportID))
                {
                    try
                    {
                        #region GetReport

                        string strReportID = reportID;
                        // A new report object is made for each ID, so the instance stored in
                        // reportMap from an earlier pass is kept unchanged and can serve as
                        // report_old.
                        TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                        TCTradeWrapperAPILib.RPTExecutionReport report_old = null;
                        // A return of 1 files or updates the report and -1 removes it. Any other
                        // value changes no map, but a ReportUpdate is still posted below.
                        int getret = TradeAPI.GetReportData(0, strReportID, report);
                        Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> report_addby_symbol = null;
                        Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> report_dict = null;
                        string old_price = "";
                        // The key is built from the fetched report's fields before the return code
                        // is checked, and the removal branch also relies on it.
                        string acckey = report.Account + "," + report.BrokerID + "," + report.Symbol;
                        #endregion


                        // All map changes for one report happen inside this lock, so the UI-thread
                        // readers never see a report removed from one bucket but not yet added to
                        // another.
                        lock (reportSync)
                        {
                        #region GetReport_SUCC
                        if (getret == 1)
                        {
                            // PriceChange reports are skipped entirely. The continue also skips
                            // the UI post at the end of the loop body.
                            if (report.ExecType == (int)EnumRPTExecType.PriceChange)
                                continue;
                            #region ReportMapbySymbol
                            // reportMapbySymbol gets every successfully fetched report, whatever
                            // its exec type, keyed by report ID within the account key.
                            if (reportMapbySymbol.ContainsKey(acckey))
                            {
                                report_addby_symbol = reportMapbySymbol[acckey];
                            }
                            else
                            {
                                report_addby_symbol = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                reportMapbySymbol[acckey] = report_addby_symbol;
                            }
                           
                            report_addby_symbol[reportID] = report;
                            #endregion

                            #region ReportMapbyPrice
                            // When a previous version is stored, the bucket it sat in is worked
                            // out so the report can be taken out of that bucket when its price has
                            // changed.
                            if (reportMap.TryGetValue(reportID, out report_old))
                            {
                                if (report.OrderType == (int)EnumRPTOrderType.StopLimit
                                    || report.OrderType == (int)EnumRPTOrderType.StopMarket
                                    || report.OrderType == (int)EnumRPTOrderType.StopPreviousStop
                                    || report.OrderType == (int)EnumRPTOrderType.StopReferencePrice
                                    || report.OrderType == (int)EnumRPTOrderType.StopLimitEx
                                    || report.OrderType == (int)EnumRPTOrderType.MarketStop)
                                {

                                    // For stop types the old bucket is the old StopPrice, and only
                                    // when the stop price changed and the old one was set.
                                    if (report_old.StopPrice != report.StopPrice)
                                    {
                                        if(report_old.StopPrice!= Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report_old.Symbol, report_old.StopPrice);
                                    }
                                }
                                else if (report.OrderType == (int)EnumRPTOrderType.TouchMarket
                                    || report.OrderType == (int)EnumRPTOrderType.TouchLimit)
                                {
                                    // Touch types keep their trigger price in the "TouchPrice"
                                    // item data. A string that does not parse leaves the value at
                                    // 0.
                                    Int64 TouchPricei = 0;
                                    Int64 TouchPrice = 0;

                                    Int64.TryParse(report_old.GetItemData("TouchPrice"), out TouchPricei);

                                    Int64.TryParse(report.GetItemData("TouchPrice"), out TouchPrice);

                                    if (TouchPricei == Int64.MinValue)
                                    {
                                        // When the old TouchPrice is the no-price marker, the
                                        // price is taken from the last space-separated token of
                                        // TouchCondition if it parses as a decimal. For example, a
                                        // condition ending in "101.5" yields "101.5".
                                        string[] s = report_old.TouchCondition.Split(' ');
                                        if (s.Length != 0)
                                        {
                                            Decimal d = new decimal();
                                            if (Decimal.TryParse(s[s.Length - 1], out d))
                                            {
                                                old_price = s[s.Length - 1];
                                            }
                                        }
                                    }

                                    if (TouchPrice == Int64.MinValue)
                                    {
                                        string[] s = report.TouchCondition.Split(' ');
                                        if (s.Length != 0)
                                        {
                                            Decimal d = new decimal();
                                            if (Decimal.TryParse(s[s.Length - 1], out d))
                                            {
                                                old_price = s[s.Length - 1];
                                            }
                                        }
                                    }

                                    // The converted old TouchPrice is used only when the two
                                    // TouchPrice values differ and the old one is set.
                                    if (TouchPricei != TouchPrice)
                                    {
                                        if (TouchPricei != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report_old.Symbol, TouchPricei);
                                    }
                                }
                                else
                                {

                                    // For other types the old bucket is the old Price when it
                                    // changed, falling back to the old StopPrice if the old Price
                                    // was unset.
                                    if (report_old.Price != report.Price)
                                    {
                                        if (report_old.Price != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report_old.Symbol, report_old.Price);
                                        else if (report_old.StopPrice != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report_old.Symbol, report_old.StopPrice);
                                    }
                                }
                                // The report is removed only from the derived old bucket here; the
                                // sweep further down catches any other stale bucket.
                                if (old_price != "")
                                {
                                    if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                                    {
                                        if (report_dict.TryGetValue(old_price, out report_addby_symbol))
                                        {
                                            if (report_addby_symbol.ContainsKey(reportID))
                                                report_addby_symbol.Remove(reportID);
                                        }
                                    }
                                }
                                // Reset so the next block derives the current bucket from scratch
                                // and an old value cannot be mistaken for it.
                                old_price = "";
                            }

                            // For these exec types the order stays filed under its current price;
                            // any other type falls through to the removal branch further down.
                            if (report.ExecType == (int)EnumRPTExecType.New
                                    || report.ExecType == (int)EnumRPTExecType.Assigned
                                    || report.ExecType == (int)EnumRPTExecType.PriceChange
                                    || report.ExecType == (int)EnumRPTExecType.QuantityChange
                                    || report.ExecType == (int)EnumRPTExecType.Replace
                                    || report.ExecType == (int)EnumRPTExecType.TradeCorrect
                                    || report.ExecType == (int)EnumRPTExecType.IcebergRefill
                                     || report.ExecType == (int)EnumRPTExecType.PriceTriggered)
                            {
                                if (report.OrderType == (int)EnumRPTOrderType.StopLimit
                                    || report.OrderType == (int)EnumRPTOrderType.StopMarket
                                    || report.OrderType == (int)EnumRPTOrderType.StopPreviousStop
                                    || report.OrderType == (int)EnumRPTOrderType.StopReferencePrice
                                    || report.OrderType == (int)EnumRPTOrderType.StopLimitEx
                                    || report.OrderType == (int)EnumRPTOrderType.MarketStop)
                                {
                                    // A stop order is bucketed by a positive StopPrice, otherwise
                                    // by Price when set. This is the same choice CalBuySellQty
                                    // makes, so both use the same key.
                                    if (report.StopPrice > 0)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.StopPrice);
                                    }
                                    else
                                    {
                                        if (report.Price != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                    }
                                }
                                else if (report.OrderType == (int)EnumRPTOrderType.TouchMarket
                                    || report.OrderType == (int)EnumRPTOrderType.TouchLimit)
                                {
                                    Int64 TouchPrice = 0;
                                    // A touch order is bucketed by its TouchPrice item data when
                                    // it parses and is set.
                                    if (Int64.TryParse(report.GetItemData("TouchPrice"), out TouchPrice) && TouchPrice != Int64.MinValue)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, TouchPrice);
                                    }
                                    else
                                    {
                                        // The condition token is used as written and not passed
                                        // through ConvertToDisplay2, so its text becomes the
                                        // bucket key as it appears in the condition.
                                        string[] s = report.TouchCondition.Split(' ');
                                        if (s.Length != 0)
                                        {
                                            Decimal d = new decimal();
                                            if (Decimal.TryParse(s[s.Length - 1], out d))
                                            {
                                                old_price = s[s.Length - 1];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other order types use Price. An unset Price leaves the
                                    // bucket empty, and the order is then kept in place by the
                                    // branch below.
                                    if (report.Price != Int64.MinValue)
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                }
                                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueReport] strReportPrice=" + old_price);

                                if (old_price != "")
                                {
                                    #region RemovePriceBeforeUpdatePrice
                                    if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                                    {
                                        //移除原來設定value內價錢不符,刪除常常導致空掉的Price Column issue.
                                        // 移除原來設定value內價錢不符 
                                        foreach (string old_devicedata_price in report_dict.Keys)
                                        {
                                            report_addby_symbol = report_dict[old_devicedata_price];
                                            //發現每次report中出現價格不一致的時候 ,即可移除,避免DataTable有空行出現
                                            if (report_addby_symbol.ContainsKey(reportID))
                                            {
                                                if (old_devicedata_price != old_price)
                                                {
                                                    report_addby_symbol.Remove(reportID);
                                                }
                                                else
                                                    report_addby_symbol[reportID] = report;
                                            }
                                        }
                                    }
                                    #endregion

                                    #region Modify
                                    //加入新值or更新
                                    if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                                    {                                         
                                            // A new bucket key is added only after the sweep has
                                            // finished, because adding a key to report_dict inside
                                            // that loop would break its enumeration.
                                            if (report_dict.TryGetValue(old_price, out report_addby_symbol))
                                            {
                                                report_addby_symbol[reportID] = report;
                                            }
                                            else
                                            {
                                                report_addby_symbol = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                                report_addby_symbol[reportID] = report;
                                                report_dict[old_price] = report_addby_symbol;
                                            }                                               
                                    }
                                    else
                                    {
                                        // This is the first bucket for this account key, so the
                                        // outer map is created with this report as its only entry.
                                        report_dict = new Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>>();
                                        report_addby_symbol = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                        report_addby_symbol[reportID] = report;
                                        report_dict[old_price] = report_addby_symbol;
                                        reportMapbyPrice[acckey] = report_dict;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // 保留原來的price可以不被修改的方式
                                    if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                                    {
                                        //移除原來設定value內價錢不符 
                                        foreach (string old_devicedata_price in report_dict.Keys)
                                        {
                                            // No current price could be derived, so the new report
                                            // object replaces the old one in whatever bucket
                                            // already holds this ID, and the order is not moved.
                                            report_addby_symbol = report_dict[old_devicedata_price];
                                            //發現每次report中出現價格不一致的時候 ,即可移除,避免DataTable有空行出現
                                            if (report_addby_symbol.ContainsKey(reportID))
                                            {
                                                report_addby_symbol[reportID] = report;
                                            }
                                        }
                                    }
                                }
                            }
                            // For order history
                            else if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                            {
                                // For any other exec type, the price is derived with the same
                                // rules, but the report is then taken out of every bucket. The
                                // order still stays in reportMap and reportMapbySymbol.
                                if (report.OrderType == (int)EnumRPTOrderType.StopLimit
                                   || report.OrderType == (int)EnumRPTOrderType.StopMarket
                                   || report.OrderType == (int)EnumRPTOrderType.StopPreviousStop
                                   || report.OrderType == (int)EnumRPTOrderType.StopReferencePrice
                                   || report.OrderType == (int)EnumRPTOrderType.StopLimitEx
                                   || report.OrderType == (int)EnumRPTOrderType.MarketStop)
                                {
                                    if (report.StopPrice > 0)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.StopPrice);
                                    }
                                    else
                                    {
                                        if (report.Price != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                    }
                                }
                                else if (report.OrderType == (int)EnumRPTOrderType.TouchMarket
                                    || report.OrderType == (int)EnumRPTOrderType.TouchLimit)
                                {
                                    Int64 TouchPrice = 0;
                                    if (Int64.TryParse(report.GetItemData("TouchPrice"), out TouchPrice) && TouchPrice != Int64.MinValue)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, TouchPrice);
                                    }
                                    else
                                    {
                                        string[] s = report.TouchCondition.Split(' ');
                                        if (s.Length != 0)
                                        {
                                            Decimal d = new decimal();
                                            if (Decimal.TryParse(s[s.Length - 1], out d))
                                            {
                                                old_price = s[s.Length - 1];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (report.Price != Int64.MinValue)
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                }
                                
                                if (old_price != "")
                                {
                                    //移除原來設定value內價錢不符,刪除常常導致空掉的Price Column issue.
                                    // 移除原來設定value內價錢不符 
                                    foreach (string old_devicedata_price in report_dict.Keys)
                                    {
                                        report_addby_symbol = report_dict[old_devicedata_price];
                                        //發現每次report中出現價格不一致的時候 ,即可移除,避免DataTable有空行出現
                                        if (report_addby_symbol.ContainsKey(reportID))
                                        {
                                            report_addby_symbol.Remove(reportID);
                                        }
                                    }

                                    if (report_dict.TryGetValue(old_price, out report_addby_symbol))
                                    {
                                        if (report_addby_symbol.ContainsKey(reportID))
                                            report_addby_symbol.Remove(reportID);
                                    }
                                }
                                else
                                {
                                    // 移除原來設定value內價錢不符 
                                    foreach (string old_devicedata_price in report_dict.Keys)
                                    {
                                        // With no derivable price the same full sweep still runs,
                                        // so the order leaves the price list regardless.
                                        report_addby_symbol = report_dict[old_devicedata_price];
                                        //發現每次report中出現價格不一致的時候 ,即可移除,避免DataTable有空行出現
                                        if (report_addby_symbol.ContainsKey(reportID))
                                        {
                                            report_addby_symbol.Remove(reportID);
                                        }
                                    }
                                }
                            }
                            #endregion
                            // The old version is recounted first so its former bucket's totals
                            // drop. The current version is recounted next so its bucket reflects
                            // the move.
                            if (report_old != null)
                                CalBuySellQty(report_old);
                            CalBuySellQty(report);

                            // The new version is stored last because report_old must be read
                            // before this line overwrites it.
                            reportMap[reportID] = report;
                        }
                        #endregion

                        #region GetReport_Remove
                        else if (getret == -1)
                        {
                            // A return of -1 drops the report from the symbol map and from its
                            // derived price bucket, then recounts that bucket.
                            if (reportMapbySymbol.TryGetValue(acckey, out report_addby_symbol) && report_addby_symbol.ContainsKey(strReportID))
                            {
                                report_addby_symbol.Remove(strReportID);
                                reportMapbySymbol[acckey] = report_addby_symbol;
                            }
                            // The price is derived with the same stop, touch and plain rules as
                            // above, so the removal targets the bucket the report was filed under.
                            if (reportMapbyPrice.TryGetValue(acckey, out report_dict))
                            {
                                //保險起見整個report傳進來再檢查一次
                                if (report.OrderType == (int)EnumRPTOrderType.StopLimit
                                    || report.OrderType == (int)EnumRPTOrderType.StopMarket
                                    || report.OrderType == (int)EnumRPTOrderType.StopPreviousStop
                                    || report.OrderType == (int)EnumRPTOrderType.StopReferencePrice
                                    || report.OrderType == (int)EnumRPTOrderType.StopLimitEx
                                    || report.OrderType == (int)EnumRPTOrderType.MarketStop)
                                {
                                    if (report.StopPrice > 0)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.StopPrice);
                                    }
                                    else
                                    {
                                        if (report.Price != Int64.MinValue)
                                            old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                    }
                                }
                                else if (report.OrderType == (int)EnumRPTOrderType.TouchMarket
                                    || report.OrderType == (int)EnumRPTOrderType.TouchLimit)
                                {
                                    Int64 TouchPrice = 0;
                                    if (Int64.TryParse(report.GetItemData("TouchPrice"), out TouchPrice) && TouchPrice != Int64.MinValue)
                                    {
                                        old_price = Util.ConvertToDisplay2(report.Symbol, TouchPrice);
                                    }
                                    else
                                    {
                                        string[] s = report.TouchCondition.Split(' ');
                                        if (s.Length != 0)
                                        {
                                            Decimal d = new decimal();
                                            if (Decimal.TryParse(s[s.Length - 1], out d))
                                            {
                                                old_price = s[s.Length - 1];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (report.Price != Int64.MinValue)
                                        old_price = Util.ConvertToDisplay2(report.Symbol, report.Price);
                                }
                                
                                // Only the derived bucket is checked here, so the removal relies
                                // on the fetched fields giving the same price key the report was
                                // filed under.
                                if (report_dict.TryGetValue(old_price, out report_addby_symbol) && report_addby_symbol.ContainsKey(strReportID))
                                {
                                    report_addby_symbol.Remove(strReportID);
                                }
                            }

                            // Totals are rebuilt after the removal, so a bucket left empty loses
                            // its entries in all six quantity maps.
                            CalBuySellQty(report);
                            if (reportMap.ContainsKey(reportID))
                                reportMap.Remove(reportID);
                        }
                        #endregion


                        }

                        // The refresh is posted after the lock is released and runs on the UI
                        // thread at ContextIdle, where ReportUpdate takes reportSync again to read
                        // the maps.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            ReportUpdate(report); 
                        }));
                    }
                    catch (Exception ex)
                    {
                        // A failure on one report is logged and the loop moves on to the next ID;
                        // any map changes made before the failure stay in place.
                        Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Refreshes the cancel buttons and quote list for the selected account group and symbol.
        /// With no report it refreshes every account in the group. With a report it refreshes only
        /// when that report belongs to the shown symbol and to one of the group's accounts.
        /// </summary>
        public void ReportUpdate(TCTradeWrapperAPILib.RPTExecutionReport report = null)
        {
            try
            {
                // When no symbol or account is selected, both views are refreshed without report
                // data and the method returns.
                if (strSymbol == string.Empty || (SelectedAccount.Account + SelectedAccount.BrokerID) == "")
                {
                    ReportUpdateOrder();
                    ReportUpdateQuotelist();
                    return;
                }

                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> report_bysymbol = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> report_bydevicedata = null;
                List<string> accLst = new List<string>();
                // Group example: key "B1-A1" with entries "B1:A1" and "B2:A9" gives keys
                // "A1,B1,SYM" and "A9,B2,SYM". The group key puts the broker first, while the
                // report key puts the account first.
                if (accountGroupDetail.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                {
                    foreach (string item in accountGroupDetail[SelectedAccount.BrokerID + "-" + SelectedAccount.Account])
                    {
                        string[] subitem = item.Split(':');
                        if (subitem.Length > 1)
                        {
                            string brokerId = subitem[0];
                            string account = subitem[1];
                            accLst.Add(account + "," + brokerId + "," + this.strSymbol);
                        }
                    }
                }
                else
                {
                    accLst.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + this.strSymbol);
                }
                
                // The lock is held through the per-account refresh calls so the maps cannot change
                // between them.
                lock (reportSync)
                {
                // The full refresh runs ReportUpdateOrder and the quote list once per account key
                // in the group.
                if (report == null)
                {
                    foreach (var item in accLst)
                    {
                        if (reportMapbyPrice != null && reportMapbyPrice.TryGetValue(item, out report_bydevicedata))
                        {
                            ReportUpdateOrder(report_bydevicedata);
                        }
                        else
                            ReportUpdateOrder();

                        ReportUpdateQuotelist();
                    }
                }
                else
                {
                    // Reports for another symbol, or for an account outside the group, cause no
                    // refresh.
                    if (this.strSymbol != report.Symbol)
                        return;
                    if (accLst.Contains(report.Account + "," + report.BrokerID + "," + report.Symbol) == false)
                        return;

                    foreach (var item in accLst)
                    {
                        if (reportMapbyPrice != null && reportMapbyPrice.TryGetValue(item, out report_bydevicedata))
                        {
                            ReportUpdateOrder(report_bydevicedata);
                        }
                        else
                            ReportUpdateOrder();
                        // On this path the quote list is refreshed only for accounts that have at
                        // least one report in reportMapbySymbol.
                        if (reportMapbySymbol != null && reportMapbySymbol.TryGetValue(item, out report_bysymbol))
                        {
                            ReportUpdateQuotelist();
                        }
                    }
                }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged without a source object, unlike the other handlers in
                // this class.
                Func.SystemLogger(LogStatus.FATAL, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sums open buy and sell quantities across the selected account group from mapBuyQty and
        /// mapSellQty. The counts become the captions and enabled state of the three cancel
        /// buttons; matched quantities are not counted.
        /// </summary>
        public void ReportUpdateOrder(Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> report = null)
        {
            try
            {
                int nBuyOrder = 0, nSellOrder = 0;
                // With no account or symbol selected, all three cancel buttons are disabled and
                // show their plain resource captions.
                if (SelectedAccount == null || this.strSymbol == string.Empty)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            btn_CancelSell.IsEnabled = false;
                            btn_CancelSell.Content = Func.GetResource("FastOrderBox.k004").ToString();
                            btn_CancelBuy.IsEnabled = false;
                            btn_CancelBuy.Content = Func.GetResource("FastOrderBox.k001").ToString();
                            btn_CancelALL.IsEnabled = false;
                            btn_CancelALL.Content = Func.GetResource("FastOrderBox.k002").ToString();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    return;
                }



                Dictionary<string, int> devicedata_price_qty = null;
                //引入多組Account
                //共用group中多個帳號的買賣量表, 才能正回出多帳號加總量
                //綁定的顯示,取消部份,各段均用此參數即可    
                List<string> accLst = new List<string>();
                // The group is expanded into report keys the same way as in ReportUpdate, so the
                // totals cover every account in the group.
                if (accountGroupDetail.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                {
                    foreach (string item in accountGroupDetail[SelectedAccount.BrokerID + "-" + SelectedAccount.Account])
                    {
                        string[] subitem = item.Split(':');
                        if (subitem.Length > 1)
                        {
                            string brokerId = subitem[0];
                            string account = subitem[1];
                            accLst.Add(account + "," + brokerId + "," + this.strSymbol);
                        }
                    }
                }
                else
                {
                    accLst.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + this.strSymbol);
                }

                
                // The quantity maps are read inside reportSync so a concurrent rebuild in
                // CalBuySellQty cannot be seen half done.
                lock (reportSync)
                {
                foreach (var item in accLst)
                {
                    // Example: A1 has buys {100: 3, 101: 2} and A9 has buys {100: 1} and sells
                    // {102: 4}. That gives nBuyOrder 6 and nSellOrder 4, and the cancel-all
                    // caption shows 10.
                    if (mapBuyQty.TryGetValue(item, out devicedata_price_qty))
                    {
                        int[] devicedata_price_qty_array = (from x in devicedata_price_qty.Values
                                                            select x).ToArray();
                        foreach (int qty in devicedata_price_qty_array)
                        {
                            nBuyOrder += qty;
                        }
                    }
                    if (mapSellQty.TryGetValue(item, out devicedata_price_qty))
                    {
                        int[] devicedata_price_qty_array = (from x in devicedata_price_qty.Values
                                                            select x).ToArray();
                        foreach (int qty in devicedata_price_qty_array)
                        {
                            nSellOrder += qty;
                        }
                    }
                }
                }



                // The counts are captured by the closure and applied on the UI thread. This is
                // posted through BeginInvoke even when the method already runs on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            // A button is enabled only when its count is positive, and the count
                            // is appended in parentheses to its resource caption.
                            if (nSellOrder > 0)
                            {
                                btn_CancelSell.IsEnabled = true;
                                btn_CancelSell.Content = Func.GetResource("FastOrderBox.k004").ToString() + "(" + nSellOrder.ToString() + ")";
                            }
                            else
                            {
                                btn_CancelSell.IsEnabled = false;
                                btn_CancelSell.Content = Func.GetResource("FastOrderBox.k004").ToString();
                            }
                            if (nBuyOrder > 0)
                            {
                                btn_CancelBuy.IsEnabled = true;
                                btn_CancelBuy.Content = Func.GetResource("FastOrderBox.k001").ToString() + "(" + nBuyOrder.ToString() + ")";
                            }
                            else
                            {
                                btn_CancelBuy.IsEnabled = false;
                                btn_CancelBuy.Content = Func.GetResource("FastOrderBox.k001").ToString();
                            }
                            // Cancel-all is enabled when either side has open quantity and shows
                            // the sum of both sides.
                            if (nBuyOrder > 0 || nSellOrder > 0)
                            {
                                btn_CancelALL.IsEnabled = true;
                                btn_CancelALL.Content = Func.GetResource("FastOrderBox.k002").ToString() + "(" + (nBuyOrder + nSellOrder).ToString() + ")";
                            }
                            else
                            {
                                btn_CancelALL.IsEnabled = false;
                                btn_CancelALL.Content = Func.GetResource("FastOrderBox.k002").ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
