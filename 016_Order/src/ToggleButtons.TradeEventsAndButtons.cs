/*
 * Keeps the order panel's account selector in step with trading data. It rolls closed-position
 * rows into one summary per symbol, stores execution reports from the trading API in
 * Common.reportMap and passes them on, and builds one toggle button per account or account group.
 * AddBtn wires each button to tBtn_Click. Both read and write the shared selection lists
 * (list_select_tag, list_select_tag_group, list_unchecked_account) and the shown-account list
 * Common.dict_groupID_showAcc[groupID]. A click compares the shown accounts before and after,
 * updates that list, and calls the Show* methods, each of which sends a refresh message through
 * Func.SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using I4Framework;
using System.Threading;
using TCoreAPI;
using CommonControl;

namespace Order
{
    /// <summary>
    /// 接單&下單的帳號選單
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Rebuilds the closed-position summary rows for one key of the form BrokerID-Account. It
        /// first drops that key's old rows from Common.closedPositionSummary, then folds every
        /// matching row of Common.closedPositionDatas into one row per Symbol, and finally turns
        /// the summed average prices into per-unit values before adding the rows back. Both
        /// collection edits run on the UI thread, either directly or through BeginInvoke. When both
        /// are queued at the same Normal priority, the removal runs before the additions.
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            try
            {
                // On the UI thread the old rows are removed at once; on any other thread the
                // removal is queued, so this method changes the collection only on the dispatcher
                // thread.
                if (this.Dispatcher.CheckAccess())
                {
                    // Iterates over a ToList copy so rows can be removed from the collection
                    // inside the loop.
                    foreach (ClosedPositionData data in Common.closedPositionSummary.ToList())
                    {
                        if (data.BrokerID + "-" + data.Account == AccMask)
                        {
                            Common.closedPositionSummary.Remove(data);
                        }
                    }
                }
                else
                {
                    // The queued removal has its own try/catch, because it runs after the outer
                    // catch block has already been left.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        try
                        {
                            foreach (ClosedPositionData data in Common.closedPositionSummary.ToList())
                            {
                                if (data.BrokerID + "-" + data.Account == AccMask)
                                {
                                    Common.closedPositionSummary.Remove(data);
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }));
                }


                // list_summary holds one row per Symbol of this account. qty and point are keyed
                // by Account+BrokerID+Symbol and hold the summed CloseVolume and the decimal
                // places used to round the averages at the end. All three are captured by the
                // closure of the final pass.
                List<ClosedPositionData> list_summary = new List<ClosedPositionData>();
                Dictionary<string, long> qty = new Dictionary<string, long>();
                Dictionary<string, int> point = new Dictionary<string, int>();
                // Rows whose BrokerID-Account differs from AccMask are passed over, so an AccMask
                // that matches no row produces no summary rows.
                foreach (ClosedPositionData data in Common.closedPositionDatas)
                {
                    ClosedPositionData summaryData = null;
                    if (data.BrokerID + "-" + data.Account == AccMask)
                    {
                        // Linear search for an existing summary of the same symbol. Every row in
                        // list_summary already matches AccMask, so only Symbol decides.
                        foreach (ClosedPositionData summary in list_summary)
                        {
                            if (summary.BrokerID + "-" + summary.Account == AccMask && summary.Symbol == data.Symbol)
                            {
                                summaryData = summary;
                                break;
                            }
                        }
                        // First row for this symbol: start a fresh summary that copies the
                        // identity fields, with the volume and decimal-place counters set to 0.
                        if (summaryData == null)
                        {
                            summaryData = new ClosedPositionData();
                            summaryData.Account = data.Account;
                            summaryData.AccountName = data.AccountName;
                            summaryData.BrokerID = data.BrokerID;
                            summaryData.BrokerName = data.BrokerName;
                            summaryData.Symbol = data.Symbol;
                            qty[summaryData.Account + summaryData.BrokerID + summaryData.Symbol] = 0;
                            list_summary.Add(summaryData);
                            point[summaryData.Account + summaryData.BrokerID + summaryData.Symbol] = 0;

                        }

                        // Each text field is parsed to decimal, added to the running total and
                        // written back. A field that fails to parse counts as 0, because TryParse
                        // leaves its out value at 0 on failure. For example, a summary of 1200 and
                        // a row of -200 give 1000, written in the "N" number format.
                        decimal cPDate = 0;
                        decimal cPDateTemp = 0;
                        decimal.TryParse(summaryData.CloseProfitByDate, out cPDate);
                        decimal.TryParse(data.CloseProfitByDate, out cPDateTemp);

                        decimal cPTrade = 0;
                        decimal cPTradeTemp = 0;
                        decimal.TryParse(summaryData.CloseProfitByTrade, out cPTrade);
                        decimal.TryParse(data.CloseProfitByTrade, out cPTradeTemp);

                        summaryData.CloseProfitByDate = (cPDate + cPDateTemp).ToString("N");
                        summaryData.CloseProfitByTrade = (cPTrade + cPTradeTemp).ToString("N");//此欄位實際是summaryCloseProfitAmt加總,非CloseProfitByTrade加總

                        // Lot counts are numeric properties, so they are added without parsing.
                        summaryData.LongLots = summaryData.LongLots + data.LongLots;
                        summaryData.ShortLots = summaryData.ShortLots + data.ShortLots;

   
                        // Fee uses the "N" format like the profit fields, while Tax below is
                        // written with plain ToString().
                        decimal fee = 0;
                        decimal feeTemp = 0;
                        decimal.TryParse(summaryData.Fee, out fee);
                        decimal.TryParse(data.Fee, out feeTemp);
                        summaryData.Fee = (fee + feeTemp).ToString("N");

                        decimal tax = 0;
                        decimal taxTemp = 0;
                        decimal.TryParse(summaryData.Tax, out tax);
                        decimal.TryParse(data.Tax, out taxTemp);
                        summaryData.Tax = (tax + taxTemp).ToString();

                        // Converts both average price strings with Util.ConvertToTrade for the
                        // symbol. CloseVolume is converted to a long and added into qty for this
                        // key, so qty sums the volume of every row of the symbol, whichever side
                        // the row has a price on.
                        long longAvgPrice = Util.ConvertToTrade(data.Symbol, data.LongAvgPrice);
                        long shortAvgPrice = Util.ConvertToTrade(data.Symbol, data.ShortAvgPrice);
                        long qtyTemp = Convert.ToInt64(data.CloseVolume);
                        qty[summaryData.Account + summaryData.BrokerID + summaryData.Symbol] = qtyTemp + qty[summaryData.Account + summaryData.BrokerID + summaryData.Symbol];
                        
                        // For a row with a long average price, point takes the number of decimal
                        // places of that price string. For example, "123.45" has length 6 and its
                        // dot at index 3, so 6-3-1 = 2; the last such row wins. The summary's
                        // LongAvgPrice accumulates price times CloseVolume: the previous sum is
                        // converted back to trade units, the new product is added, and the total
                        // is stored through Util.ConvertToDisplay.
                        if (longAvgPrice > 0)
                        {
                            int p = data.LongAvgPrice.Length - data.LongAvgPrice.IndexOf('.') - 1;
                            point[summaryData.Account + summaryData.BrokerID + summaryData.Symbol] = p;

                            long summaryAvgPriceTemp = Util.ConvertToTrade(summaryData.Symbol, summaryData.LongAvgPrice);
                            if(summaryAvgPriceTemp > 0)
                                summaryData.LongAvgPrice = Util.ConvertToDisplay(summaryData.Symbol, longAvgPrice * qtyTemp + summaryAvgPriceTemp);
                            else
                                summaryData.LongAvgPrice = Util.ConvertToDisplay(summaryData.Symbol, longAvgPrice * qtyTemp);
                        }

                        // Same accumulation for the short side. It shares the point entry with the
                        // long side, so whichever side a row sets last decides the rounding for
                        // both.
                        if (shortAvgPrice > 0)
                        {
                            int p = data.ShortAvgPrice.Length - data.ShortAvgPrice.IndexOf('.') - 1;
                            point[summaryData.Account + summaryData.BrokerID + summaryData.Symbol] = p;

                            long summaryAvgPriceTemp = Util.ConvertToTrade(summaryData.Symbol, summaryData.ShortAvgPrice);
                            if (summaryAvgPriceTemp > 0)
                                summaryData.ShortAvgPrice = Util.ConvertToDisplay(summaryData.Symbol, shortAvgPrice * qtyTemp + summaryAvgPriceTemp);
                            else
                                summaryData.ShortAvgPrice = Util.ConvertToDisplay(summaryData.Symbol, shortAvgPrice * qtyTemp);
                        }
                        // Colour codes follow the sign of the running total: 0 for zero, 1 for
                        // positive, 2 for negative. Each row overwrites them, so after the last
                        // row they match the final total.
                        int colorCPDate = 0;
                        if (cPDate + cPDateTemp == 0) colorCPDate = 0; else if (cPDate + cPDateTemp > 0) colorCPDate = 1; else if (cPDate + cPDateTemp < 0) colorCPDate = 2;
                        summaryData.ColorCloseProfitByDate = colorCPDate;

                        int colorCPTrade = 0;
                        if (cPTrade + cPTradeTemp == 0) colorCPTrade = 0; else if (cPTrade + cPTradeTemp > 0) colorCPTrade = 1; else if (cPTrade + cPTradeTemp < 0) colorCPTrade = 2;
                        summaryData.ColorCloseProfitByTrade = colorCPTrade;
                    }
                }
                // Final pass, run directly on the UI thread or queued: each summed price becomes
                // an average, and the row is added to Common.closedPositionSummary.
                if (this.Dispatcher.CheckAccess())
                {
                    foreach (ClosedPositionData data in list_summary)
                    {
                        decimal shortAvgPrice = 0;
                        decimal longAvgPrice = 0;
                        // A sum that parses to zero or less is shown as "-". Otherwise it is
                        // divided by half the summed volume and rounded to point decimals; for
                        // example, a sum of 2000 with qty 40 gives 2000 / 20 = 100. A field that
                        // does not parse is left unchanged.
                        if (decimal.TryParse(data.LongAvgPrice, out longAvgPrice))
                        {
                            if (longAvgPrice <= 0)
                            {
                                data.LongAvgPrice = "-";
                            }
                            else
                            {
                                longAvgPrice = Decimal.Round(longAvgPrice / (qty[data.Account + data.BrokerID + data.Symbol] / 2m), point[data.Account + data.BrokerID + data.Symbol]);
                                data.LongAvgPrice = longAvgPrice.ToString();
                            }
                        }
                        // The short side is handled the same way, using the same qty and point
                        // entries as the long side.
                        if (decimal.TryParse(data.ShortAvgPrice, out shortAvgPrice))
                        {
                            if (shortAvgPrice <= 0)
                            {
                                data.ShortAvgPrice = "-";
                            }
                            else
                            {
                                shortAvgPrice = Decimal.Round(shortAvgPrice / (qty[data.Account + data.BrokerID + data.Symbol] / 2m), point[data.Account + data.BrokerID + data.Symbol]);
                                data.ShortAvgPrice = shortAvgPrice.ToString();
                            }
                        }

                        Common.closedPositionSummary.Add(data);
                    }
                }
                else
                {
                    // Queued copy of the pass above for calls made off the UI thread. It reads
                    // list_summary, qty and point through the closure and logs its own failures.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        try
                        {
                            foreach (ClosedPositionData data in list_summary)
                            {
                                decimal shortAvgPrice = 0;
                                decimal longAvgPrice = 0;
                                if (decimal.TryParse(data.LongAvgPrice, out longAvgPrice))
                                {
                                    if (longAvgPrice <= 0)
                                    {
                                        data.LongAvgPrice = "-";
                                    }
                                    else
                                    {
                                        longAvgPrice = Decimal.Round(longAvgPrice / (qty[data.Account + data.BrokerID + data.Symbol] / 2m), point[data.Account + data.BrokerID + data.Symbol]);
                                        data.LongAvgPrice = longAvgPrice.ToString();
                                    }
                                }
                                if (decimal.TryParse(data.ShortAvgPrice, out shortAvgPrice))
                                {
                                    if (shortAvgPrice <= 0)
                                    {
                                        data.ShortAvgPrice = "-";
                                    }
                                    else
                                    {
                                        shortAvgPrice = Decimal.Round(shortAvgPrice / (qty[data.Account + data.BrokerID + data.Symbol] / 2m), point[data.Account + data.BrokerID + data.Symbol]);
                                        data.ShortAvgPrice = shortAvgPrice.ToString();
                                    }
                                }
                                Common.closedPositionSummary.Add(data);
                            }
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }));
                }

            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 當TC下單API有執行回報時,TC會fire到此事件,
        /// 此事件會更新委單回報的資訊
        /// </summary>
        /// <param name="recReportID"></param>
        void TradeAPI_OnExecutionReport(string recReportID)
        {
            string ReportID = recReportID;
            try
            {
                // Fetches the full report for this ID into a new RPTExecutionReport. A return code
                // of 1 is treated as success; any other code removes the ID from Common.reportMap.
                TCTradeWrapperAPILib.RPTExecutionReport executionReport = new TCTradeWrapperAPILib.RPTExecutionReport();
                int errorCode = TradeAPI.GetReportData((int)TCTradeWrapperAPILib.RPTType.EXECUTION_REPORT, ReportID, executionReport);
                if (errorCode == 1)
                {

                    // Stores or replaces the report under its ID, so a later report with the same
                    // ID overwrites the earlier one.
                    Common.reportMap[ReportID] = executionReport;


                    // An empty SpreadType is logged as "0"; the adjusted value is used only in the
                    // log line below.
                    string spreadType = executionReport.GetItemData("SpreadType");
                    if (spreadType == "") spreadType = "0";
                    Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnExecutionReport] " +
                        "●ReportID=" + executionReport.ReportID +
                        " ●OrderID=" + executionReport.OrderID +
                        " ●BrokerID=" + executionReport.BrokerID +
                        " ●Account=" + executionReport.Account +
                        " ●Symbol=" + executionReport.Symbol +
                        " ●SymbolA=" + executionReport.SymbolA +
                        " ●SymbolB=" + executionReport.SymbolB +
                        " ●Price=" + executionReport.Price +
                        " ●StopPrice=" + executionReport.StopPrice +
                        " ●AvgPrice=" + executionReport.AvgPrice +
                        " ●Side=" + executionReport.Side +
                        " ●OrderType=" + executionReport.OrderType +
                        " ●OrderQty=" + executionReport.OrderQty +
                        " ●OriginalQty=" + executionReport.OriginalQty +
                        " ●LeavesQty=" + executionReport.LeavesQty +
                        " ●TransactDate=" + executionReport.TransactDate +
                        " ●TransactTime=" + executionReport.TransactTime +
                        " ●ExecType=" + executionReport.ExecType +
                        " ●ExecTypeText=" + executionReport.ExecTypeText +
                        " ●ErrorCode=" + executionReport.ErrorCode +
                        " ●TimeInForce=" + executionReport.TimeInForce +
                        " ●TouchCondition=" + executionReport.TouchCondition +
                        " ●TrailingAmount=" + executionReport.TrailingAmount +
                        " ●TriggeredPrice=" + executionReport.TriggeredPrice +
                        " ●SlicedType=" + executionReport.GetItemData("SlicedType") +
                        " ●UserKey1=" + executionReport.UserKey1 +
                        " ●UserKey2=" + executionReport.UserKey2 +
                        " ●UserKey3=" + executionReport.UserKey3 +
                        " ●SpreadType=" + spreadType +
                        " ●SetPRIADJ=" + executionReport.GetItemData("SetPRIADJ"));

                    //↓通知介面委單進來了
                    try
                    {
                        // Passes the report on with true and Normal priority, whereas the reset
                        // path passes false and ContextIdle. The inner try/catch keeps a failure
                        // here from reaching the outer handler after the report is already stored.
                        SendMessageToUC2(executionReport, true, System.Windows.Threading.DispatcherPriority.Normal, 0);
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
                    }

                }
                else
                {
                    // A failed fetch removes any stale entry for the ID and logs the returned code
                    // next to the ID.
                    if (Common.reportMap.ContainsKey(ReportID))
                        Common.reportMap.Remove(ReportID);


                    Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnExecutionReport] (" + errorCode + ") ReportID = " + recReportID);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 當TC執行重送報告時,會Fire到此事件
        /// 連線後、重送所有報告時,也會Fire此事件
        /// </summary>
        void TradeAPI_OnReportReset()
        {
            try
            {
                // Without a TradeAPI instance there is nothing to reload, so the reset is skipped.
                if (TradeAPI == null) return;
                // A RESET request fills reports with the IDs of all reports to resend. Both local
                // report stores are then emptied, so only the reports reloaded below remain.
                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                //↓重送報告
                TradeAPI.GetReportData((int)TCTradeWrapperAPILib.RPTType.RESET, "", reports);
                //↓清空委單紀錄
                Common.reportMap.Clear();
                Common.list_all_report.Clear();

                Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnReportReset] reports.Count = " + reports.Count);


                // Queues the loading indicator and the view deletion on the UI thread. dp.Wait()
                // blocks this thread until that operation finishes, so the old view is gone before
                // any report is sent again.
                System.Windows.Threading.DispatcherOperation dp = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    try
                    {
                        Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_ShowLoadingReport");
                        Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_DeleteView");
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
                    }
                }));
                dp.Wait();


                // Walks the reports from the last index to the first and fetches each one again by
                // its ID. As in TradeAPI_OnExecutionReport, only code 1 is stored and passed on,
                // here with false and ContextIdle priority. IDs that fail are skipped without a
                // log entry.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    string reportID = reports.GetReportID(i);


                    TCTradeWrapperAPILib.RPTExecutionReport executionReport;
                    executionReport = new TCTradeWrapperAPILib.RPTExecutionReport();
                    int errorCode = TradeAPI.GetReportData((int)TCTradeWrapperAPILib.RPTType.EXECUTION_REPORT, reportID, executionReport);

                    if (errorCode == 1)
                    {
                        Common.reportMap[reportID] = executionReport;
                        SendMessageToUC2(executionReport, false, System.Windows.Threading.DispatcherPriority.ContextIdle, 0);
                    }
                }
                Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnReportReset] end");
                // Rebuilds the view once every report has been passed on. This message is sent
                // from the calling thread, not through the dispatcher.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_CreateView");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
            }

        }

        /// <summary>
        /// 當TC下單API有成交回報時,TC會fire到此事件
        /// </summary>
        /// <param name="ReportID"></param>
        void TradeAPI_OnExecTCReport(string ReportID)
        {

        }

        /// <summary>
        /// 將帳號顯示成ToggleUtton,並在勾選的狀態改變時,改變接單的連線
        /// </summary>
        /// <param name="acc"></param>
        public void AddBtn(TCTradeWrapperAPILib.ADIAccount acc, bool isGroupAccount)
        {
            try
            {
                if (Visibility != Visibility.Visible) return;//若被使用者關閉帳號選單,則不顯示帳號
                //↓預防重複帳號
                bool isExist = false;
                // Duplicate check: if a button in the target panel already has the Tag
                // BrokerID-Account, the call returns without changing anything. Only the panel
                // that matches isGroupAccount is searched.
                if (isGroupAccount)
                {
                    foreach (ToggleButton child in wrapPanel_Group.Children)
                    {
                        if (child.Tag.ToString() == acc.BrokerID + "-" + acc.Account) isExist = true;
                    }
                }
                else
                {
                    foreach (ToggleButton child in wrapPanel.Children)
                    {
                        if (child.Tag.ToString() == acc.BrokerID + "-" + acc.Account) isExist = true;
                    }
                }
                if (isExist) return;


                //↓將AccountType的S轉成股票
                string accType = Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();

                // The regex puts a slash after every character, so AccountType "SF" becomes
                // "S/F/". The trailing slash is cut, and each letter S, F and O is replaced by its
                // resource text, giving for example "Stock/Future" if the resources hold those
                // texts. An empty AccountType leaves accType empty and skips this block.
                if (accType.Length > 1)
                {
                    accType = accType.Substring(0, accType.Length - 1);
                    accType = accType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                    accType = accType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                    accType = accType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                }

                //↓開始建立toggle button
                ToggleButton tBtn = new ToggleButton();
                // The Tag BrokerID-Account is the key used everywhere in this class: in the
                // duplicate check, the selection lists and the shown-account list. The Click
                // handler is attached before the checked state is set.
                tBtn.Tag = acc.BrokerID + "-" + acc.Account;
                tBtn.Click += new RoutedEventHandler(tBtn_Click);
                // The button starts checked if its key is in either selection list; the code below
                // can still change that for single-account buttons.
                if (list_select_tag_group.Contains(tBtn.Tag.ToString())) tBtn.IsChecked = true;
                if (list_select_tag.Contains(tBtn.Tag.ToString())) tBtn.IsChecked = true;


                if (isGroupAccount)
                {
                    // Group buttons show only the account type and account, use the red style, and
                    // skip the default-account and unchecked-list handling below.
                    tBtn.Content = string.Format("{0} {1}", accType, acc.Account);
                    tBtn.Style = (Style)Func.GetResource("MyToggleButtonRedStyle", null);
                }
                else
                {
                    // A name set for the key in dict_brokerAcc_showName replaces the whole
                    // content, including type and AccountName. Otherwise accounts starting with
                    // 1998_ or 1999_ are shown in full. Other accounts show the second
                    // dash-separated part, so "ABC-12345" shows "12345", or the whole account if
                    // there is no dash.
                    string[] names = acc.Account.Split('-');
                    string display_name = "";
                    //↓客戶於 【基本設定】->【二元單位】 中有設定
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(acc.BrokerID + "-" + acc.Account))
                    {
                        tBtn.Content = ToggleButtons.dict_brokerAcc_showName[acc.BrokerID + "-" + acc.Account];
                    }
                    else
                    {
                        //↓儘可能讓不同券商的帳號看起來不同(正式環境)
                        if (acc.Account.StartsWith("1998_") || acc.Account.StartsWith("1999_"))
                        {
                            display_name = acc.Account;
                        }
                        else
                        {
                            if (names.Length > 1)
                                display_name = names[1];
                            else
                                display_name = acc.Account;
                        }
                        tBtn.Content = string.Format("{0} {1} ({2})", accType, display_name, acc.AccountName);

                    }
                    tBtn.Style = (Style)Func.GetResource("MyToggleButtonStyle", null);



                }

                //↓如果是接單帳號選單才做下列動作
                if (!isGroupAccount)
                {

                    // For a single-account button, a non-empty default_BrokerAccount decides
                    // alone: only the matching button is checked, which overrides the state taken
                    // from the selection lists. The checked key is added once to the shown-account
                    // list, followed by a tooltip refresh.
                    if (default_BrokerAccount != "")//預設下單帳號，優先判斷
                    {
                        tBtn.IsChecked = (default_BrokerAccount == acc.BrokerID + "-" + acc.Account);
                        if (tBtn.IsChecked == true)
                        {
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(default_BrokerAccount))
                            {
                                Common.dict_groupID_showAcc[ToggleButtons.groupID].Add(default_BrokerAccount);
                                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                    else
                    {

                        // Only group buttons already in wrapPanel_Group at this call are counted.
                        // If one of them is checked, the new button keeps the state it got from
                        // the selection lists.
                        bool isGroupChecked = false;
                        foreach (ToggleButton child in wrapPanel_Group.Children)
                        {
                            if (child.IsChecked == true)
                            {
                                isGroupChecked = true;//若群組帳號選單其中一個群組帳號被勾選了,那個群組帳號的所有證券帳號會自動被勾選
                                break;
                            }
                        }

                        if (!isGroupChecked)
                        {
                            // With no group checked, the button is checked unless its key is in
                            // list_unchecked_account. A checked key is added once to the
                            // shown-account list, and each addition triggers a tooltip refresh.
                            if (list_unchecked_account.Contains(tBtn.Tag.ToString())) tBtn.IsChecked = false; else tBtn.IsChecked = true;
                            if (tBtn.IsChecked == true)//若帳號被勾選,則在介面上新增此分頁
                            {
                                string brokerAcc = acc.BrokerID + "-" + acc.Account;
                                if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(brokerAcc))
                                {
                                    Common.dict_groupID_showAcc[ToggleButtons.groupID].Add(brokerAcc);
                                    Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                }
                            }
                        }

                    }
                }

                // The button joins its panel only after its checked state is settled, so
                // SetCheckAllStatus below sees the final state.
                if (isGroupAccount)
                    wrapPanel_Group.Children.Add(tBtn);
                else
                    wrapPanel.Children.Add(tBtn);

                //當有outlook隱藏設定時會用到
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                    this.checkBox_all.Visibility = System.Windows.Visibility.Hidden;
                else
                    this.checkBox_all.Visibility = System.Windows.Visibility.Visible;

                //判斷帳號單選全選按鈕要勾還是不勾
                SetCheckAllStatus();


            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 判斷帳號單選全選按鈕要勾還是不勾
        /// </summary>
        private void SetCheckAllStatus()
        {
            try
            {
                // Only single-account buttons in wrapPanel count; group buttons are ignored.
                // IsChecked == false is false for a null state, so only a button that is
                // explicitly unchecked clears the box, and an empty panel leaves it checked.
                bool isAllChecked = true;
                foreach (var item in wrapPanel.Children)
                {
                    ToggleButton btn = item as ToggleButton;
                    if (btn != null)
                    {
                        if (btn.IsChecked == false)
                        {
                            isAllChecked = false;
                            break;
                        }
                    }
                }
                checkBox_all.IsChecked = isAllChecked;
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 當帳號選單中的某個按鈕被點擊則...
        /// </summary>
        void tBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's Tag is either a BrokerID-Account key or a group key. Its new
                // checked state is first mirrored into list_unchecked_account.
                ToggleButton tBtn = sender as ToggleButton;
                string acc = tBtn.Tag.ToString();

                //↓紀錄被取消勾選的帳號,讓接單UC不讀相關訊息
                if (tBtn.IsChecked == true)
                {
                    if (list_unchecked_account.Contains(acc))//勾選顯示帳號
                        list_unchecked_account.Remove(acc);
                }
                else
                {
                    if (!list_unchecked_account.Contains(acc))//取消顯示帳號
                        list_unchecked_account.Add(acc);
                }

                //↓是否有某分頁改變被選取情況
                List<string> list_before_select_account = new List<string>();
                List<string> list_after_select_account = new List<string>();

                // Copies the shown-account list as it was before the click, to compare it later
                // with the new selection.
                list_before_select_account = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();


                // A key found in Common.accountGroupMap is a group, and group and single
                // selections exclude each other. Choosing a group clears both selection lists and
                // records the group only if it is now checked. It then unchecks every
                // single-account button and every other group button, adding their keys to
                // list_unchecked_account.
                if (Common.accountGroupMap.ContainsKey(acc))//↓選取了群組帳號
                {
                    list_select_tag.Clear();//單一證券帳號將全部取消勾選
                    list_select_tag_group.Clear();
                    if (tBtn.IsChecked == true)
                    {
                        if (!list_select_tag_group.Contains(acc))
                            list_select_tag_group.Add(acc);
                    }
                    foreach (ToggleButton child in wrapPanel.Children)
                    {
                        child.IsChecked = false;
                        if (!list_unchecked_account.Contains(child.Tag.ToString()))
                            list_unchecked_account.Add(child.Tag.ToString());
                    }
                    //↓群組帳號代表此群帳號勾選後,其他群組帳號選單將被取消勾選
                    foreach (ToggleButton child in wrapPanel_Group.Children)
                    {
                        if (child != tBtn)
                        {
                            child.IsChecked = false;
                            if (!list_unchecked_account.Contains(child.Tag.ToString()))
                                list_unchecked_account.Add(child.Tag.ToString());
                        }
                    }
                }
                else//↓選取了單一證券帳號
                {
                    //↓紀錄被點擊的帳號
                    if (tBtn.IsChecked == true)
                    {
                        // A single account is added to or removed from list_select_tag according
                        // to its new state. Then the group selection is cleared and all group
                        // buttons are unchecked.
                        if (!list_select_tag.Contains(acc))
                            list_select_tag.Add(acc);
                    }
                    else
                    {
                        if (list_select_tag.Contains(acc))
                            list_select_tag.Remove(acc);
                    }

                    //↓單一證券帳號代表此證券帳號勾選後,群帳號選單將被全部取消勾選
                    list_select_tag_group.Clear();
                    foreach (ToggleButton child in wrapPanel_Group.Children)
                    {
                        child.IsChecked = false;
                        if (!list_unchecked_account.Contains(child.Tag.ToString())) list_unchecked_account.Add(child.Tag.ToString());
                    }

                }


                //↓一個一個看證券帳號選單是否有被選擇到
                foreach (ToggleButton child in wrapPanel.Children)
                {
                    // The new selection is read back from the buttons themselves, so it includes
                    // the unchecking done above.
                    if (child.IsChecked == true)
                    {
                        string tag = child.Tag.ToString();
                        list_after_select_account.Add(tag);
                    }
                }

                //↓一個一個看群組帳號選單是否有被選擇到
                foreach (ToggleButton child in wrapPanel_Group.Children)
                {
                    if (child.IsChecked == true)
                    {
                        string tag = child.Tag.ToString();
                        // A checked group expands to its member accounts from
                        // Common.accountGroupDetail, whose entries have the form BrokerID:account.
                        // For example, "B01:12345" becomes "B01-12345"; an entry without a colon
                        // is skipped.
                        List<string> detail = Common.accountGroupDetail[tag];//↓列出此群組有哪些證券帳號
                        foreach (string b in detail)
                        {
                            string[] accAry = b.Split(':');
                            if (accAry.Length > 1)
                            {
                                string BrokerID = accAry[0];
                                string account = accAry[1];
                                list_after_select_account.Add(BrokerID + "-" + account);

                            }
                        }
                    }
                }




                //↓更改選取帳號後,繼續保持該分頁
                List<string> list_not_select_on_before = new List<string>();
                List<string> list_select_on_after = new List<string>();
                // Set difference in both directions: keys shown before but not selected now will
                // be hidden, and keys selected now but not shown before will be shown. Keys in
                // both lists are left alone.
                foreach (string accBefore in list_before_select_account)
                {
                    if (!list_after_select_account.Contains(accBefore))
                    {
                        list_not_select_on_before.Add(accBefore);
                    }
                }
                foreach (string accAfter in list_after_select_account)
                {
                    if (!list_before_select_account.Contains(accAfter))
                    {
                        list_select_on_after.Add(accAfter);
                    }
                }

                //↓判斷帳號全選按鈕要勾還是不勾
                SetCheckAllStatus();

                // Each changed key updates the shown-account list before the Show* calls, so their
                // refresh messages are sent after the list already holds the new selection. Every
                // Show* call sends its message once per changed key, so several changed keys send
                // several refreshes of each kind.
                foreach (string account in list_not_select_on_before)
                {
                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(account))
                        Common.dict_groupID_showAcc[ToggleButtons.groupID].Remove(account);
                    ShowMarginData(false, account);
                    ShowReportData(false, account);
                    ShowPositionData(false, account);
                    ShowExerciseData(false, account);
                    ShowClosedPositionData(false, account);

                }
                foreach (string account in list_select_on_after)
                {
                    if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(account))
                        Common.dict_groupID_showAcc[ToggleButtons.groupID].Add(account);
                    ShowMarginData(true, account);
                    ShowReportData(true, account);
                    ShowPositionData(true, account);
                    ShowExerciseData(true, account);
                    ShowClosedPositionData(true, account);
                }

                //↓同步去改變保證金表的UI
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 依照帳號顯示/關閉保證金資訊
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowMarginData(bool show, string broker_account)
        {
            try
            {
                // Asks for a margin refresh. When called from tBtn_Click, the shown-account list
                // already holds the new selection; the message carries neither show nor
                // broker_account.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_RefreshMarginData");


                if (UserControl1.self != null)//解決TC10.0.3發生error的問題
                {
                    bool isTCF = false;
                    // Looks up each shown key, first as the first key of Common.accountMap that
                    // starts with it, then as an exact key of Common.accountGroupMap. It reads the
                    // account's BrokerType and stops at the first account whose type is "1".
                    foreach (string brokerAccount in Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList())
                    {
                        TCTradeWrapperAPILib.ADIAccount acc = null;
                        foreach (string key in Common.accountMap.Keys.ToList())
                        {
                            if (key.StartsWith(brokerAccount))
                            {
                                acc = Common.accountMap[key];
                                break;
                            }
                        }

                        if (acc == null)
                        {
                            if (Common.accountGroupMap.ContainsKey(brokerAccount))
                            {
                                acc = Common.accountGroupMap[brokerAccount];
                            }
                        }

                        if (acc != null)
                        {
                            string brokerType = acc.GetStringItem("BrokerType"); //0[TC_DEMO_BROKER]TC測試模式、2[TCSIMULATOR_BROKER]模擬環境、1[TCF_BROKER]TC17環境、3[FIX_BROKER]電文環境
                            if (brokerType == "1") //1[TCF_BROKER]TC17環境
                            {
                                isTCF = true;
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 依照帳號顯示/關閉委單資訊
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowReportData(bool show, string broker_account)
        {
            try
            {
                // Sends the immediate refresh for order reports.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_RefreshReportData_Now");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 依照帳號顯示/關閉部位資訊
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowPositionData(bool show, string broker_account)
        {
            try
            {

                // Sends the immediate refresh for positions.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_RefreshPositionData_Now");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 依照帳號顯示/關閉履約資訊
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowExerciseData(bool show, string broker_account)
        {
            try
            {
                // Sends the refresh for exercise data.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_RefreshExerciseData");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 依照帳號顯示/關閉平倉損益資訊
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowClosedPositionData(bool show, string broker_account)
        {
            try
            {
                // Sends the refresh for closed-position data.
                Func.SendMessage(this, I4Framework.Define.MessageType.Function, null, "OrderManager_RefreshClosedPositionData");
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + err.Message + Environment.NewLine + err.StackTrace);
            }
        }
    }
}
