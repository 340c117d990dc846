/*
 * Keeps the order box in step with execution reports from the trade API.
 * TradeAPI_OnExecutionReport handles one report at a time, and TradeAPI_OnReportReset rebuilds
 * everything from the full report list. Both file each report into three shared indexes: reportMap
 * by report ID, reportMapbySymbol by an "Account,BrokerID,Symbol" key, and reportMapbyPrice by
 * that key plus a display price string. After the indexes change, CalBuySellQty recomputes
 * per-price open, matched and pending quantities from the reportMapbyPrice bucket, so the indexes
 * must be updated before it runs. ReportUpdate then picks the selected account and symbol, and
 * ReportUpdateOrder sums the totals and posts the cancel-button labels to the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using I4Framework;
using TCTradeWrapperAPILib;
using Microsoft.Win32;
using TCoreAPI;
using BraroVan;
using System.Threading;
using static I4Framework.Define;
using Xceed.Wpf;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Documents;
using System.Xml.XPath;
using System.Windows.Threading;
using System.Security.Policy;
using TWFlashOrderStop;

namespace TWFlashOrder
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>

    public partial class OrderBox : UserControl, IDisposable
    {
        /// <summary>
        /// Rebuilds the quantity totals for one price level of one account/broker/symbol key from
        /// the orders currently filed under that level in reportMapbyPrice. The report passed in
        /// only supplies the key and the price; its own quantities count only if it still sits in
        /// that bucket. Callers therefore update reportMapbyPrice first, or the totals reflect the
        /// previous state of the bucket.
        /// </summary>
        private void CalBuySellQty(RPTExecutionReport report)
        {
            try
            {
                string key = "";
                string price = ""; 

                Dictionary<string, RPTExecutionReport> dicbyPrice = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dicbySymbol = null;

                // Same comma-joined key format as the indexes built by both report handlers; a
                // different format here would find no bucket and leave all totals for this price
                // removed.
                key = report.Account + "," + report.BrokerID + "," + report.Symbol;

                // Int64.MinValue marks an absent price throughout this file. With a price, the
                // string from ConvertToDisplay2 names the bucket, so it has to be produced with
                // the same arguments used when the order was filed, or the lookup misses.
                if (report.Price != Int64.MinValue)
                {
                    price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                }
                else
                {
                    // Without a limit price, the level comes first from the TouchPrice item parsed
                    // as an integer. Failing that, it is the last space-separated token of
                    // TouchCondition if it parses as a decimal, and that token is used as written
                    // rather than reformatted. If neither applies, price stays empty.
                    Int64 touchprice = Int64.MinValue;
                    if (Int64.TryParse(report.GetItemData("TouchPrice"), out touchprice) && touchprice != Int64.MinValue)
                    {
                        price = report.Symbol.ConvertToDisplay2(touchprice, true, 0);
                    }
                    else if (!string.IsNullOrWhiteSpace(report.TouchCondition))
                    {
                        // Only the final token is taken, and only when there are at least two
                        // tokens; for example a condition "A B 105" yields "105", while a
                        // single-token condition yields nothing.
                        string[] touch = report.TouchCondition.Split(' ');
                        if (touch.Length > 1)
                        {
                            // decimal.TryParse overwrites pp; the second test rejects a token
                            // whose value equals Int64.MinValue.
                            decimal pp = Int64.MinValue;
                            if (decimal.TryParse(touch[touch.Length - 1], out pp) && pp != Int64.MinValue)
                            {
                                price = touch[touch.Length - 1];
                            }
                        }
                    }
                }
                #region 买卖量删除,買賣量刪除
                // All eight totals for this price are dropped first, so this call writes fresh
                // values instead of adding to the previous result. A level whose bucket has
                // emptied out stays absent, and ReportUpdateOrder then adds nothing for it.
                if (mapBuyQty.ContainsKey(key))
                {
                    mapBuyQty[key].Remove(price);
                }
                if (mapBuyMatchQty.ContainsKey(key))
                {
                    mapBuyMatchQty[key].Remove(price);
                }
                if (mapSellQty.ContainsKey(key))
                {
                    mapSellQty[key].Remove(price);
                }
                if (mapSellMatchQty.ContainsKey(key))
                {
                    mapSellMatchQty[key].Remove(price);
                }

                if (mapBuyQty_L.ContainsKey(key))
                {
                    mapBuyQty_L[key].Remove(price);
                }
                if (mapSellQty_L.ContainsKey(key))
                {
                    mapSellQty_L[key].Remove(price);
                }
                if (mapProcessingBuyQty_L.ContainsKey(key))
                {
                    mapProcessingBuyQty_L[key].Remove(price);
                }
                if (mapProcessingSellQty_L.ContainsKey(key))
                {
                    mapProcessingSellQty_L[key].Remove(price);
                }
                #endregion
                // When the key or the price bucket is missing, nothing below runs and the removals
                // above are the whole effect of the call.
                if (reportMapbyPrice.TryGetValue(key, out dicbySymbol) && dicbySymbol.TryGetValue(price, out dicbyPrice))
                {//账户商品下面所有委托,成交Qty
                    int buynocover = 0;
                    int sellnocover = 0;
                    int buycover = 0;
                    int sellcover = 0;
                    int buynocover_level = 0;
                    int sellnocover_level = 0;
                    int processingbuy_l = 0;
                    int processingsell_l = 0;
                    // ToList snapshots the bucket's reports before iterating.
                    foreach (var item in dicbyPrice.Values.ToList())
                    {
                        #region 买卖量计算
                        // Side 1 feeds the buy totals and side 2 the sell totals; reports with any
                        // other side value add nothing.
                        if (item.Side == 1)
                        {
                            // Open quantity counts only for limit orders with LeavesQty above
                            // zero. An ExecType found in execType_processing sends the quantity to
                            // the pending total instead of the open total, and the if/else keeps
                            // one order out of both at once.
                            if (item.LeavesQty > 0 && item.OrderType == (int)TCGlobal_Order_OrderType.LIMIT)
                            {//限价单
                                if (execType_processing.Contains(item.ExecType))
                                {
                                    processingbuy_l += item.LeavesQty;//暂存单
                                }
                                else
                                {
                                    buynocover += item.LeavesQty;//挂单
                                    // buynocover and buynocover_level receive the same amounts, so
                                    // mapBuyQty and mapBuyQty_L get equal values for a price.
                                    buynocover_level += item.LeavesQty;//挂单
                                }
                            }
                            // Matched quantity is added for every buy report with CumQty above
                            // zero, whatever its order type or ExecType.
                            if (item.CumQty > 0)
                            {//成交量
                                buycover += item.CumQty;
                            }
                        }
                        else if (item.Side == 2)
                        {
                            if (item.LeavesQty > 0 && item.OrderType == (int)TCGlobal_Order_OrderType.LIMIT)
                            {
                                if (execType_processing.Contains(item.ExecType))
                                {
                                    processingsell_l += item.LeavesQty;
                                }
                                else
                                {
                                    sellnocover += item.LeavesQty;
                                    sellnocover_level += item.LeavesQty;
                                }
                            }
                            if (item.CumQty > 0)
                            {
                                sellcover += item.CumQty;
                            }
                        }
                        #endregion
                    }

                    #region 买卖量加总
                    // The per-key inner dictionaries of all eight maps are created on demand, but
                    // only once a price bucket exists for the key.
                    if (!mapBuyQty.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapBuyQty[key] = values;
                    }
                    if (!mapSellQty.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapSellQty[key] = values;
                    }
                    if (!mapBuyMatchQty.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapBuyMatchQty[key] = values;
                    }
                    if (!mapSellMatchQty.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapSellMatchQty[key] = values;
                    }

                    //订单量档位
                    if (!mapBuyQty_L.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapBuyQty_L[key] = values;
                    }
                    if (!mapSellQty_L.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapSellQty_L[key] = values;
                    }
                    //订单量档位-暂存
                    if (!mapProcessingBuyQty_L.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapProcessingBuyQty_L[key] = values;
                    }
                    if (!mapProcessingSellQty_L.ContainsKey(key))
                    {
                        Dictionary<string, int> values = new Dictionary<string, int>();
                        mapProcessingSellQty_L[key] = values;
                    }

                    // Buy totals are written only if the bucket holds some open or matched buy
                    // quantity, and the price entries were cleared at the top, so each write
                    // stores this call's total. Example: two buy limit orders at "100.5", one with
                    // LeavesQty 3, CumQty 2 and an ordinary ExecType, one with LeavesQty 1 and an
                    // ExecType in execType_processing, give mapBuyQty 3, mapBuyMatchQty 2,
                    // mapBuyQty_L 3 and mapProcessingBuyQty_L 1 at that price.
                    if (buynocover > 0 || buycover > 0)
                    {
                        if (mapBuyQty[key].ContainsKey(price))
                        {
                            mapBuyQty[key][price] += buynocover;
                        }
                        else
                        {
                            mapBuyQty[key][price] = buynocover;
                        }
                        if (mapBuyMatchQty[key].ContainsKey(price))
                        {
                            mapBuyMatchQty[key][price] += buycover;
                        }
                        else
                        {
                            mapBuyMatchQty[key][price] = buycover;
                        }

                        if (mapBuyQty_L[key].ContainsKey(price))
                        {
                            mapBuyQty_L[key][price] += buynocover_level;
                        }
                        else
                        {
                            mapBuyQty_L[key][price] = buynocover_level;
                        }
                    }

                    // Pending totals are written only when positive, so a price with no pending
                    // orders keeps no entry in the pending map.
                    if (processingbuy_l > 0)
                    {
                        if (mapProcessingBuyQty_L[key].ContainsKey(price))
                        {
                            mapProcessingBuyQty_L[key][price] += processingbuy_l;
                        }
                        else
                        {
                            mapProcessingBuyQty_L[key][price] = processingbuy_l;
                        }
                    }

                    // Mirror of the buy branch for side 2 reports, writing the three sell maps.
                    if (sellnocover > 0 || sellcover > 0)
                    {
                        if (mapSellQty[key].ContainsKey(price))
                        {
                            mapSellQty[key][price] += sellnocover;
                        }
                        else
                        {
                            mapSellQty[key][price] = sellnocover;
                        }
                        if (mapSellMatchQty[key].ContainsKey(price))
                        {
                            mapSellMatchQty[key][price] += sellcover;
                        }
                        else
                        {
                            mapSellMatchQty[key][price] = sellcover;
                        }

                        if (mapSellQty_L[key].ContainsKey(price))
                        {
                            mapSellQty_L[key][price] += sellnocover_level;
                        }
                        else
                        {
                            mapSellQty_L[key][price] = sellnocover_level;
                        }
                    }

                    // Pending sell quantity follows the same positive-only rule as pending buy
                    // quantity.
                    if (processingsell_l > 0)
                    {
                        if (mapProcessingSellQty_L[key].ContainsKey(price))
                        {
                            mapProcessingSellQty_L[key][price] += processingsell_l;
                        }
                        else
                        {
                            mapProcessingSellQty_L[key][price] = processingsell_l;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception err)
            {
                // Failures are logged and swallowed, leaving whatever totals were already removed
                // or written for this price.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// Handles one report notification. It fetches the report by ID and updates the three
        /// indexes according to whether the API reports it as new or changed, or as removed. It
        /// then recomputes totals for the affected price levels and refreshes the view. A set end
        /// flag stops all processing.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            if (end)
                return;
            try
            {
                // GetReportData fills this fresh object; its return code selects the branch below,
                // and any other code skips straight to ReportUpdate.
                RPTExecutionReport report = (RPTExecutionReport)new RPTExecutionReport();
                RPTExecutionReport reportOld = null;
                if (TradeAPI == null)
                    return;
                int iRet = TradeAPI.GetReportData((int)RPTTYPES.ExecutionReport, strReportID, report);
                #region
                Dictionary<string, RPTExecutionReport> dicbyPrice = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dicbySymbol = null;
                var price = "";
                string key = report.Account + "," + report.BrokerID + "," + report.Symbol;
                #endregion
                #region 1:新委托,,
                if (iRet == (int)GetReportDataRESULT.NEW_REPORT)
                {
                    #region reportMapbySymbol
                    // Every new or changed report is indexed by key and ID regardless of ExecType,
                    // replacing the earlier object stored for the same ID.
                    if (reportMapbySymbol.ContainsKey(key))
                    {
                        dicbyPrice = reportMapbySymbol[key];
                    }
                    else
                    {
                        dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                        reportMapbySymbol[key] = dicbyPrice;
                    }

                    dicbyPrice[strReportID] = report;
                    #endregion

                    #region reportMap
                    #region 修改成功将老委托订单取消
                    // A hit in reportMap means this ID was seen before, so the report is an
                    // update. The old level is worked out per order type so the ID can leave the
                    // price bucket it was filed under before the new level is applied.
                    if (reportMap.TryGetValue(strReportID, out reportOld))
                    {
                        // For the stop-style types listed, the old level is the old StopPrice,
                        // used only when the stop price changed and the old one was set.
                        if (report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_MKT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_MC ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_LMT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.MARKET_TO_LIMIT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.MIT_LMT)
                        {
                            if (reportOld.StopPrice != report.StopPrice && reportOld.StopPrice != Int64.MinValue)
                            {
                                price = reportOld.Symbol.ConvertToDisplay2(reportOld.StopPrice, true, 0);
                            }
                        }
                        else if (report.OrderType == (int)TCGlobal_Order_OrderType.TRAILING_STOP ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.IF_TOUCHED_ORDER)
                        {
                            // For these two types the touch price is read from the TouchPrice item
                            // of the old and then the new report, with the last TouchCondition
                            // token as fallback. Each fallback writes price directly, so the new
                            // report's token can replace the old one's. A set old TouchPrice that
                            // differs from the new one overrides both.
                            Int64 reportOldPrice = Int64.MinValue;
                            var reportOldTouchprice = reportOld.GetItemData("TouchPrice");
                            if (string.IsNullOrEmpty(reportOldTouchprice) || !Int64.TryParse(reportOldTouchprice, out reportOldPrice))
                            {
                                if (!string.IsNullOrEmpty(reportOld.TouchCondition))
                                {
                                    string[] touch = reportOld.TouchCondition.Split(' ');
                                    if (touch.Length > 1)
                                    {
                                        decimal pp = Int64.MinValue;
                                        if (decimal.TryParse(touch[touch.Length - 1], out pp) && pp != Int64.MinValue)
                                        {
                                            price = touch[touch.Length - 1];
                                        }
                                    }
                                }
                            }
                            Int64 reportPrice = Int64.MinValue;
                            var reportTouchprice = report.GetItemData("TouchPrice");
                            if (string.IsNullOrEmpty(reportTouchprice) || !Int64.TryParse(reportTouchprice, out reportPrice))
                            {
                                if (!string.IsNullOrEmpty(report.TouchCondition))
                                {
                                    string[] touch = report.TouchCondition.Split(' ');
                                    if (touch.Length > 1)
                                    {
                                        decimal pp = Int64.MinValue;
                                        if (decimal.TryParse(touch[touch.Length - 1], out pp) && pp != Int64.MinValue)
                                        {
                                            price = touch[touch.Length - 1];
                                        }
                                    }
                                }
                            }
                            if (reportOldPrice != reportPrice && reportOldPrice != Int64.MinValue)
                            {
                                price = reportOld.Symbol.ConvertToDisplay2(reportOldPrice, true, 0);
                            }
                        }
                        else if (reportOld.Price != report.Price)
                        {
                            if (reportOld.Price != Int64.MinValue)
                            {
                                price = reportOld.Symbol.ConvertToDisplay2(reportOld.Price, true, 0);
                            }
                            else if (reportOld.StopPrice != Int64.MinValue)
                            {
                                price = reportOld.Symbol.ConvertToDisplay2(reportOld.StopPrice, true, 0);
                            }
                        }
                        #region 移除老报价
                        // The ID is removed only from the bucket named by the old level, and only
                        // if it is present there; an empty price skips this step.
                        if (!string.IsNullOrWhiteSpace(price) && reportMapbyPrice.TryGetValue(key, out dicbySymbol) && dicbySymbol.TryGetValue(price, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                        {
                            dicbyPrice.Remove(strReportID);
                        }
                        #endregion

                        // Cleared so the insertion below derives the level from the new report
                        // only.
                        price = "";
                    }
                    else
                    {
                        // A report never seen before is checked further only if it belongs to the
                        // account, broker and symbol on screen, has an ExecType in
                        // execType_processing, and carries a UserKey2 equal to "TWFlashOrder"
                        // followed by strGuid. Such a report queues a CheckOrderData entry with
                        // nTimes 0 and starts m_timerCheckOrder if it is not already enabled.
                        if (key == SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol && execType_processing.Contains(report.ExecType) && report.UserKey2== "TWFlashOrder"+ strGuid)
                        {
                            CheckOrderData chk = new CheckOrderData();
                            chk.nTimes = 0;
                            chk.strReportId = strReportID;
                            chk.strAccSymbol = key;
                            listCheckOrderData.Add(chk);
                            if (!m_timerCheckOrder.IsEnabled)
                            {
                                m_timerCheckOrder.Start();
                            }
                        }
                    }
                    #endregion
                    #endregion

                    #region 插入新的订单
                    // These ExecType values file the report under its limit-price level; other
                    // values take the removal branch further down. This list includes 14 and 16,
                    // which the list in TradeAPI_OnReportReset lacks, so the two lists must be
                    // edited separately.
                    if (report.ExecType == 0 || report.ExecType == 4 || report.ExecType == 6 || report.ExecType == 11 || report.ExecType == 13 || report.ExecType == 14 || report.ExecType == 16 || report.ExecType == 20 || report.ExecType == 23)
                    {
                        if (report.Price != Int64.MinValue)
                        {
                            price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                        }

                        // With a price, the ID is first swept out of every other level of the key
                        // and refreshed in the matching one, so afterwards it sits under this
                        // level only.
                        if (!string.IsNullOrWhiteSpace(price))
                        {
                            #region 暂时没有找到解决取消丢失取消的办法,补上取消

                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                // Only inner dictionaries change inside this loop; the outer
                                // dictionary being enumerated is not modified, so the enumeration
                                // stays valid.
                                foreach (var price2 in dicbySymbol.Keys)
                                {
                                    dicbyPrice = dicbySymbol[price2];
                                    if (dicbyPrice.ContainsKey(strReportID))
                                    {
                                        if (price2 != price)
                                        {
                                            dicbyPrice.Remove(strReportID);
                                        }
                                        else
                                        {
                                            dicbyPrice[strReportID] = report;
                                        }
                                    }
                                }
                            }
                            #endregion
                            // Files the ID under key, then level, creating the outer and inner
                            // dictionaries when they are missing.
                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                if (dicbySymbol.TryGetValue(price, out dicbyPrice))
                                {
                                    dicbyPrice[strReportID] = report;
                                }
                                else
                                {
                                    dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                                    dicbyPrice[strReportID] = report;
                                    dicbySymbol[price] = dicbyPrice;
                                }
                            }
                            else
                            {
                                dicbySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
                                dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                                dicbyPrice[strReportID] = report;
                                dicbySymbol[price] = dicbyPrice;
                                reportMapbyPrice[key] = dicbySymbol;
                            }
                        }
                        else//将误操作取消的订单添加回去
                        {
                            #region 暂时没有找到解决取消丢失取消的办法,补上取消

                            // Without a limit price the order is not moved; any bucket already
                            // holding the ID simply receives the new report object.
                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                foreach (var price2 in dicbySymbol.Keys)
                                {
                                    dicbyPrice = dicbySymbol[price2];
                                    if (dicbyPrice.ContainsKey(strReportID))
                                    {
                                        dicbyPrice[strReportID] = report;
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    else if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))//其它状态的订单,防止未及时取消
                    {
                        // For any other ExecType, and only when the key has price levels, the ID
                        // is removed from the price index. Whether or not a price is derived, the
                        // sweep takes it out of every level of the key.
                        if (report.Price != Int64.MinValue)
                        {
                            price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                        }
                        if (price != "")
                        {
                            #region 暂时没有找到解决取消丢失取消的办法,补上取消

                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                foreach (var price2 in dicbySymbol.Keys)
                                {
                                    dicbyPrice = dicbySymbol[price2];
                                    if (dicbyPrice.ContainsKey(strReportID))
                                    {
                                        dicbyPrice.Remove(strReportID);
                                    }
                                }
                            }
                            #endregion
                            if (dicbySymbol.TryGetValue(price, out dicbyPrice))
                            {
                                if (dicbyPrice.ContainsKey(strReportID))
                                {
                                    dicbyPrice.Remove(strReportID);
                                }
                            }
                        }
                        else if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))//误操作
                        {
                            #region 暂时没有找到解决取消丢失取消的办法,补上取消

                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                foreach (var price2 in dicbySymbol.Keys)
                                {
                                    dicbyPrice = dicbySymbol[price2];
                                    if (dicbyPrice.ContainsKey(strReportID))
                                    {
                                        dicbyPrice.Remove(strReportID);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    #endregion
                    //订单变化写入map
                    if (reportOld != null)
                    {
                        // Totals are recomputed first for the old report's level, after the ID
                        // left that bucket, so the level it moved away from stops counting it. The
                        // next call then recomputes the new report's level.
                        CalBuySellQty(reportOld);
                    }
                    //订单变化
                    CalBuySellQty(report);
                    // reportMap is updated only after reportOld was read above, so the next report
                    // for this ID is compared with this one.
                    reportMap[strReportID] = report;
                }
                #endregion
                #region 3取消
                else if (iRet == (int)GetReportDataRESULT.REMOVE_REPORT)//移除资料
                {
                    // For a removal the ID leaves the key index first. The level is then derived
                    // from Price, overridden by StopPrice for stop-style types or by the touch
                    // price for trailing and if-touched types.
                    if (reportMapbySymbol.TryGetValue(key, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                    {
                        dicbyPrice.Remove(strReportID);
                        // Stores the same dictionary object back, so the index is unchanged by
                        // this assignment.
                        reportMapbySymbol[key] = dicbyPrice;
                    }

                    if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                    {
                        if (report.Price != Int64.MinValue)
                        {
                            price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                        }
                        if (report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_MKT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_MC ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.STOP_ORDER_LMT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.MARKET_TO_LIMIT ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.MIT_LMT)
                        {
                            if (report.StopPrice != Int64.MinValue)
                            {
                                price = report.Symbol.ConvertToDisplay2(report.StopPrice, true, 0);
                            }
                        }
                        else if (report.OrderType == (int)TCGlobal_Order_OrderType.TRAILING_STOP ||
                            report.OrderType == (int)TCGlobal_Order_OrderType.IF_TOUCHED_ORDER)
                        {
                            Int64 reportPrice = Int64.MinValue;
                            var reportTouchprice = report.GetItemData("TouchPrice");
                            if (Int64.TryParse(reportTouchprice, out reportPrice) && reportPrice != Int64.MinValue)
                            {
                                price = report.Symbol.ConvertToDisplay2(reportPrice, true, 0);
                            }
                            else if (!string.IsNullOrWhiteSpace(report.TouchCondition))
                            {
                                string[] touch = report.TouchCondition.Split(' ');
                                if (touch.Length > 1)
                                {
                                    decimal pp = Int64.MinValue;
                                    if (decimal.TryParse(touch[touch.Length - 1], out pp) && pp != Int64.MinValue)
                                    {
                                        price = touch[touch.Length - 1];
                                    }
                                }
                            }
                        }

                        // Only the bucket named by the derived level is searched; no sweep over
                        // other levels happens on removal.
                        if (dicbySymbol.TryGetValue(price, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                        {
                            dicbyPrice.Remove(strReportID);
                        }
                    }
                    //peer cli 订单变化
                    CalBuySellQty(report);

                    // The ID leaves reportMap last, so a later report with the same ID is treated
                    // as new.
                    if (reportMap.ContainsKey(strReportID))
                    {
                        reportMap.Remove(strReportID);
                    }
                }
                #endregion
                // Runs for every return code, including codes neither branch handles.
                ReportUpdate(report);
            }
            catch (Exception err)
            {
                // Failures are logged and swallowed; the indexes keep whatever changes were made
                // before the exception.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes the cancel buttons and quote list for the account, broker and symbol currently
        /// selected. Without a report it refreshes unconditionally. With a report it refreshes only
        /// when the report's key matches the selected one, so reports for other symbols or accounts
        /// leave the screen alone.
        /// </summary>
        public void ReportUpdate(RPTExecutionReport report = null)
        {
            try
            {
                // Short-circuit order checks SelectedAccount for null before reading its fields.
                // An empty symbol, no account, or empty account and broker resets the buttons and
                // the quote list.
                if (strSymbol == string.Empty||SelectedAccount == null ||SelectedAccount.Account + SelectedAccount.BrokerID == "")
                {
                    ReportUpdateOrder(null);
                    ReportUpdateQuotelist();
                    return;
                }

                Dictionary<string, RPTExecutionReport> dicbyPrice = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dicbySymbol = null;
                // The list holds only the selected key, so each loop below runs once.
                List<string> listAccSymbols = new List<string>();
                listAccSymbols.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);

                if (report == null)//刷新
                {
                    #region 订单board更新
                    foreach (var accSymbol in listAccSymbols)
                    {
                        if (reportMapbyPrice != null)
                        {
                            if (reportMapbyPrice.TryGetValue(accSymbol, out dicbySymbol))
                            {
                                ReportUpdateOrder(dicbySymbol);
                            }
                            else
                            {
                                ReportUpdateOrder(null);
                            }
                        }
                        else
                        {
                            ReportUpdateOrder(null);
                        }
                        ReportUpdateQuotelist();
                    }
                    #endregion

                }
                else//单个更新
                {
                    // A report for another symbol, or for another account or broker, returns
                    // without touching the view.
                    if ((strSymbol != report.Symbol))
                    {
                        return;
                    }

                    if (!listAccSymbols.Contains((report.Account + "," + report.BrokerID + "," + report.Symbol)))
                    {
                        return;
                    }

                    foreach (var accSymbol in listAccSymbols)
                    {
                        if (reportMapbyPrice != null)
                        {
                            if (reportMapbyPrice.TryGetValue(accSymbol, out dicbySymbol))
                            {
                                ReportUpdateOrder(dicbySymbol);
                            }
                            else
                            {
                                ReportUpdateOrder(null);
                            }
                        }
                        else
                        {
                            ReportUpdateOrder(null);
                        }

                        // In the single-report case the quote list is refreshed only when the key
                        // has an entry in reportMapbySymbol; the full refresh above calls
                        // ReportUpdateQuotelist without that check.
                        if (reportMapbySymbol != null && reportMapbySymbol.TryGetValue(accSymbol, out dicbyPrice))
                        {
                            ReportUpdateQuotelist();
                        }
                    }

                }
            }
            catch (Exception err)
            {
                // Errors here are logged with a null sender, unlike the other handlers in this
                // file, which pass this.
                Func.SystemLogger(LogStatus.ERROR, null, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Sets the label and enabled state of the cancel-sell and cancel-buy buttons. Open
        /// quantities are summed from mapSellQty and mapBuyQty for the selected key on the calling
        /// thread. The UI properties are set later through Dispatcher.BeginInvoke at Background
        /// priority.
        /// </summary>
        public void ReportUpdateOrder(Dictionary<string, Dictionary<string, RPTExecutionReport>> report = null)
        {
            try
            {
                int nBuyOrder = 0;
                int nSellOrder = 0;
                // Missing account or symbol posts a reset: bare resource labels with both buttons
                // disabled.
                if (SelectedAccount == null || strSymbol == string.Empty || orderData == null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrder.k003", null).ToString();
                            orderData.btn_CancelSellIsEnable = false;

                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrder.k001", null).ToString();
                            orderData.btn_CancelBuyIsEnable = false;
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }));
                    return;
                }
                Dictionary<string, int> dic = null;
                List<string> listAccSymbols = new List<string>();
                listAccSymbols.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);
                foreach (var accSymbol in listAccSymbols)
                {
                    if (mapBuyQty.TryGetValue(accSymbol, out dic))
                    {
                        // Adds the open quantity of every price level; ToList copies the values
                        // first. Example: mapBuyQty[key] holding {"100.5": 3, "101": 2} gives
                        // nBuyOrder 5.
                        foreach (var q in dic.Values.ToList())
                        {
                            nBuyOrder += q;
                        }
                    }
                    if (mapSellQty.TryGetValue(accSymbol, out dic))
                    {
                        foreach (var q in dic.Values.ToList())
                        {
                            nSellOrder += q;
                        }
                    }
                }

                // The totals are captured by the closure, so the UI shows the values computed here
                // even if the maps change before the dispatcher runs it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        // A positive total is appended in parentheses to the resource label and
                        // enables the button; for example nSellOrder 5 shows the k003 text
                        // followed by "(5)". Zero or less shows the bare label and disables the
                        // button.
                        if (nSellOrder > 0)
                        {
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrder.k003", null).ToString() + "(" + nSellOrder.ToString() + ")";
                            orderData.btn_CancelSellIsEnable = true;
                        }
                        else
                        {
                            orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrder.k003", null).ToString();
                            orderData.btn_CancelSellIsEnable = false;
                        }

                        if (nBuyOrder > 0)
                        {
                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrder.k001", null).ToString() + "(" + nBuyOrder.ToString() + ")";
                            orderData.btn_CancelBuyIsEnable = true;
                        }
                        else
                        {
                            orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrder.k001", null).ToString();
                            orderData.btn_CancelBuyIsEnable = false;
                        }
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                    }
                }));

            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

      
        /// <summary>
        /// Nothing runs here when the control's template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
        }

        /// <summary>
        /// Rebuilds the three report indexes from the complete report list. They are cleared, every
        /// report ID is fetched again and filed much as in TradeAPI_OnExecutionReport, with no
        /// old-level handling or order checks. Totals are recomputed per report, and one full
        /// ReportUpdate runs at the end.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            if (end)
                return;
            try
            {
                // The quantity-total maps are not cleared here; each CalBuySellQty call below
                // removes and rewrites the entries for its own price level.
                reportMap.Clear();
                reportMapbySymbol.Clear();
                reportMapbyPrice.Clear();

                RPTReports reports = new RPTReports();
                if (TradeAPI == null)
                    return;
                // ExecutionReportAll fills reports with the list of report IDs; each report is
                // then fetched individually in the loop, and the count is logged at debug level.
                TradeAPI.GetReportData((int)RPTTYPES.ExecutionReportAll, "", reports);
                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);

                Dictionary<string, RPTExecutionReport> dicbyPrice = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> dicbySymbol = null;
                for (int i = 0; i < reports.Count; i++)
                {
                    string strReportID = reports.GetReportID(i);
                    string[] strReportIDs = strReportID.Split('-');
                    // tmpReportID is the part of the ID before the first '-'; every map holds the full ID.
                    string tmpReportID = strReportIDs[0];
                    RPTExecutionReport report = (RPTExecutionReport)new RPTExecutionReport();
                    // A null TradeAPI ends the rebuild here, before the final ReportUpdate.
                    if (TradeAPI == null)
                        return;
                    int iRet = TradeAPI.GetReportData((int)RPTTYPES.ExecutionReport, strReportID, report);
                    string price = "";
                    string key = report.Account + "," + report.BrokerID + "," + report.Symbol;
                    #region 新订单
                    if (iRet == (int)GetReportDataRESULT.NEW_REPORT)
                    {
                        reportMap[strReportID] = report;
                        #region 新订单插入
                        // New reports are indexed by key and ID whatever their ExecType.
                        if (reportMapbySymbol.TryGetValue(key, out dicbyPrice))
                        {
                            dicbyPrice[strReportID] = report;
                            reportMapbySymbol[key] = dicbyPrice;
                        }
                        else
                        {
                            dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                            dicbyPrice[strReportID] = report;
                            reportMapbySymbol[key] = dicbyPrice;
                        }
                        #endregion
                        #region 报价，订单订单插入
                        // This ExecType list lacks 14 and 16 from the live handler's list. Unlike
                        // the live handler, the report is filed even when no price is derived, so
                        // it then goes under an empty price string.
                        if (report.ExecType == 0 ||
                            report.ExecType == 13 ||
                            report.ExecType == 11 ||
                            report.ExecType == 4 ||
                            report.ExecType == 6 ||
                            report.ExecType == 20 ||
                            report.ExecType == 23)
                        {
                            if (report.Price != Int64.MinValue)
                            {
                                price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                            }
                            #region 报价，订单订单插入
                            if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                            {
                                if (dicbySymbol.TryGetValue(price, out dicbyPrice))
                                {
                                    dicbyPrice[strReportID] = report;
                                    dicbySymbol[price] = dicbyPrice;
                                    reportMapbyPrice[key] = dicbySymbol;
                                }
                                else
                                {
                                    dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                                    dicbyPrice[strReportID] = report;
                                    dicbySymbol[price] = dicbyPrice;
                                    reportMapbyPrice[key] = dicbySymbol;
                                }
                            }
                            else
                            {
                                dicbySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
                                dicbyPrice = new Dictionary<string, RPTExecutionReport>();
                                dicbyPrice[strReportID] = report;
                                dicbySymbol[price] = dicbyPrice;
                                reportMapbyPrice[key] = dicbySymbol;
                            }
                            #endregion
                        }
                        else if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))//其它情况订单状态，取消处理
                        {
                            // Other ExecTypes remove the ID from its derived price level only,
                            // without the sweep over all levels that the live handler does.
                            if (report.Price != Int64.MinValue)
                            {
                                price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                            }

                            if (dicbySymbol.TryGetValue(price, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                            {
                                dicbyPrice.Remove(strReportID);
                            }
                        }
                        #endregion
                        //累计买卖量
                        CalBuySellQty(report);
                    }
                    #endregion
                    #region 取消订单
                    else if (iRet == (int)GetReportDataRESULT.REMOVE_REPORT)//移除资料
                    {
                        // Removal mirrors the live handler but derives the level from Price alone,
                        // without the stop or touch prices.
                        if (reportMapbySymbol.TryGetValue(key, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                        {
                            dicbyPrice.Remove(strReportID);
                            reportMapbySymbol[key] = dicbyPrice;
                        }
                        #region 
                        //报价
                        if (reportMapbyPrice.TryGetValue(key, out dicbySymbol))
                        {
                            if (report.Price != Int64.MinValue)
                            {
                                price = report.Symbol.ConvertToDisplay2(report.Price, true, 0);
                            }
                            if (dicbySymbol.TryGetValue(price, out dicbyPrice) && dicbyPrice.ContainsKey(strReportID))
                            {
                                dicbyPrice.Remove(strReportID);
                            }
                        }
                        #endregion
                        //累计买卖量
                        CalBuySellQty(report);
                        //订单删除
                        if (reportMap.ContainsKey(strReportID))
                        {
                            reportMap.Remove(strReportID);
                        }
                    }
                    #endregion
                }

                // One full refresh after all reports are processed, instead of one per report.
                ReportUpdate(null);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree below dep that returns the first Image found. Each
        /// child is checked, then searched below, before the next sibling is visited; null comes
        /// back when no Image exists at any depth.
        /// </summary>
        private static System.Windows.Controls.Image GetImageBtn(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dep, i);

                if (child != null && child is System.Windows.Controls.Image)
                {
                    return child as System.Windows.Controls.Image;
                }

                var listImage = GetImageBtn(child);
                if (listImage != null)
                {
                    return listImage;
                }

            }

            return null;
        }

    }
}
