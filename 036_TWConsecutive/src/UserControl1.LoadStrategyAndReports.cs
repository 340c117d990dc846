/*
 * Restores saved consecutive-order strategy rows from per-login INI files into ConditionList1 and
 * keeps them in step with execution reports from the trade API. LoadStrategy reads each section,
 * rebuilds a ConditionRowData, subscribes quotes for its symbols and replays any report IDs
 * already stored for its UserKey1. TradeAPI_OnExecutionReport only queues report IDs and wakes a
 * worker. DoExecutionReport drains that queue, records filled quantities per report, updates
 * matching rows through UpdateStrategyExecutionReport and may add a row to ConditionList2.
 * UpdateSpeStrategyExecutionReport drops stale reports using per-key sequence and retry
 * dictionaries, then changes status, memo, trigger count, the saved INI values and the cached
 * touch price. Clearing and adding rows in ConditionList1 and ConditionList2 goes through the WPF
 * application dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TCoreAPI;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// 載入未完成的策略單
        /// </summary>
        private void LoadStrategy()
        {
            // Reads every saved strategy section for each login and rebuilds ConditionList1 from
            // scratch. An exception outside the inner price-substitution try is logged under the
            // tag LoadStrategy and ends the whole load, so sections after the failing one are not
            // added.
            try
            {
                // Collects the distinct login IDs of the non-null accounts in dict_AcctData. Each
                // login names its own INI file, so two accounts under the same login load that
                // file only once.
                List<string> listLoginID = new List<string>();
                foreach (TCTradeWrapperAPILib.ADIAccount adiAccount in dict_AcctData.Values)
                {
                    if (adiAccount != null && !listLoginID.Contains(adiAccount.LoginID))
                    {
                        listLoginID.Add(adiAccount.LoginID);
                    }
                }

                // The symbol list and the visible rows are both emptied before reloading, so
                // calling LoadStrategy again replaces the rows rather than duplicating them. The
                // list clear runs on the UI thread through a blocking Invoke, so it finishes
                // before any row is added.
                list_strategy_symbol.Clear();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConditionList1.Clear();
                }), System.Windows.Threading.DispatcherPriority.Normal);

                // Queues an "UnSub" request for widget_CheckUnSub. The widget is created and
                // started the first time and only resumed afterwards, so one instance serves every
                // reload.
                WidgetCheckUnSubQueue.Enqueue("UnSub");
                if (widget_CheckUnSub == null)
                {
                    widget_CheckUnSub = new Widget_CheckUnSub(this);
                    widget_CheckUnSub.Start();
                }
                else
                    widget_CheckUnSub.Resume();

                SystemLogger(LogStatus.INFO, this, "[LoadStrategy]listLoginID " + listLoginID.Count.ToString());

                for (int i = 0; i < listLoginID.Count; i++)
                {
                    string loginId = listLoginID[i];
                    // Builds the per-login INI path under AppUsersRootPath.
                    // UpdateSpeStrategyExecutionReport builds the same path from the row's LoginID
                    // when it writes progress back.
                    string ApConfigPath = I4Framework.Prop.AppUsersRootPath + "TWConsecutive_" + loginId + ".ini";

                    // A null result skips this login. Each returned section is read as one
                    // strategy.
                    string[] sections = IniFileHelper.ReadSections(ApConfigPath);
                    if (sections != null)
                    {
                        for (int i2 = 0; i2 < sections.Count(); i2++)
                        {
                            string section = sections[i2];
                            ConditionRowData conditionRowData;
                            // AddTime acts as the presence marker. A section where it is missing
                            // or blank is ignored without reading any other key.
                            string text_AddTime = IniFileHelper.ReadValue(section, "AddTime", ApConfigPath);
                            if (!String.IsNullOrWhiteSpace(text_AddTime))
                            {
                                string text_BrokerID = IniFileHelper.ReadValue(section, "BrokerID", ApConfigPath);
                                string text_Account = IniFileHelper.ReadValue(section, "Account", ApConfigPath);
                                string text_AccountName = IniFileHelper.ReadValue(section, "AccountName", ApConfigPath);
                                string text_SymbolName = IniFileHelper.ReadValue(section, "SymbolName", ApConfigPath);
                                string text_OrderData = IniFileHelper.ReadValue(section, "OrderData", ApConfigPath);
                                // When a key is absent, the defaults given here apply: OrderQty 0,
                                // both price types 1 and PriceCondition 0. The other keys use
                                // ReadValue's own default.
                                string text_OrderQty = IniFileHelper.ReadValue(section, "OrderQty", ApConfigPath, "0");
                                string text_CumQty = IniFileHelper.ReadValue(section, "CumQty", ApConfigPath);
                                string text_LeaveQty = IniFileHelper.ReadValue(section, "LeaveQty", ApConfigPath);
                                string text_TriggerCondition = IniFileHelper.ReadValue(section, "TriggerCondition", ApConfigPath);
                                string text_Memo = IniFileHelper.ReadValue(section, "Memo", ApConfigPath);
                                string text_NewOrder2 = IniFileHelper.ReadValue(section, "NewOrder2", ApConfigPath);
                                string text_UserKey1 = IniFileHelper.ReadValue(section, "UserKey1", ApConfigPath);
                                string text_LoginID = IniFileHelper.ReadValue(section, "LoginID", ApConfigPath);
                                string text_ReportID = IniFileHelper.ReadValue(section, "ReportID", ApConfigPath);
                                string text_ExecType = IniFileHelper.ReadValue(section, "ExecType", ApConfigPath);
                                string text_UserStop = IniFileHelper.ReadValue(section, "UserStop", ApConfigPath);
                                string text_Trigger = IniFileHelper.ReadValue(section, "Trigger", ApConfigPath);
                                string text_TriggerTimes = IniFileHelper.ReadValue(section, "TriggerTimes", ApConfigPath);
                                string text_StartTimes = IniFileHelper.ReadValue(section, "StartTimes", ApConfigPath);
                                string text_SymbolID1 = IniFileHelper.ReadValue(section, "SymbolID1", ApConfigPath);
                                string text_SymbolID2 = IniFileHelper.ReadValue(section, "SymbolID2", ApConfigPath);
                                string text_priceType1 = IniFileHelper.ReadValue(section, "priceType1", ApConfigPath, "1");
                                string text_priceType2 = IniFileHelper.ReadValue(section, "priceType2", ApConfigPath, "1");
                                string text_PriceCondition = IniFileHelper.ReadValue(section, "PriceCondition", ApConfigPath, "0");
                                string text_ShowOrderData = IniFileHelper.ReadValue(section, "ShowOrderData", ApConfigPath);

                                int intOrderQty, intCumQty, intLeaveQty;
                                DateTime dAddTime = DateTime.Now;

                                // Quantities that do not parse become 0. The DateTime.Now fallback
                                // for AddTime never reaches the list, because the if on the same
                                // line fills and adds the row only when AddTime parses. A section
                                // with a malformed AddTime is therefore dropped.
                                conditionRowData = new ConditionRowData(false, text_AccountName, text_BrokerID + "-" + text_Account
                                                            , text_SymbolName, text_OrderData, Int32.TryParse(text_OrderQty, out intOrderQty) ? intOrderQty : 0
                                                            , Int32.TryParse(text_CumQty, out intCumQty) ? intCumQty : 0
                                                            , Int32.TryParse(text_LeaveQty, out intLeaveQty) ? intLeaveQty : 0
                                                            , text_TriggerCondition, text_Memo, DateTime.TryParse(text_AddTime, out dAddTime) ? dAddTime : DateTime.Now); if (DateTime.TryParse(text_AddTime, out dAddTime))
                                {
                                    conditionRowData.NewOrder2 = text_NewOrder2;
                                    conditionRowData.Section = section;
                                    conditionRowData.UserKey1 = text_UserKey1;
                                    conditionRowData.LoginID = text_LoginID;
                                    conditionRowData.ReportID = text_ReportID;
                                    int intExecType = 0;
                                    conditionRowData.ExecType = Int32.TryParse(text_ExecType, out intExecType) ? intExecType : 0;
                                    // TryParse writes straight into the row's fields, so a missing
                                    // or malformed TriggerTimes or StartTimes sets that field to
                                    // 0.
                                    Int32.TryParse(text_TriggerTimes, out conditionRowData.TriggerTimes);
                                    Int32.TryParse(text_StartTimes, out conditionRowData.startTimes);
                                    int inttmp1 = 0;
                                    // A price type that does not parse falls back to 1, the same
                                    // value used when the key is missing.
                                    conditionRowData.priceType1 = Int32.TryParse(text_priceType1, out inttmp1) ? inttmp1 : 1;
                                    int inttmp2 = 0;
                                    conditionRowData.priceType2 = Int32.TryParse(text_priceType2, out inttmp2) ? inttmp2 : 1;
                                    int intPriceCondition = 0;
                                    conditionRowData.PriceCondition = Int32.TryParse(text_PriceCondition, out intPriceCondition) ? intPriceCondition : 0;
                                    // Commas in the stored ShowOrderData become line breaks for
                                    // display; for example "a,b" shows as two lines.
                                    conditionRowData.ShowOrderData = text_ShowOrderData.Replace(",", "\r\n");
                                    // LeaveQty is recomputed from the loaded quantities, replacing
                                    // the value taken from the LeaveQty key. For example, OrderQty
                                    // 5 and CumQty 2 give 3.
                                    conditionRowData.LeaveQty = conditionRowData.OrderQty - conditionRowData.CumQty;
                                    // A row whose memo carries the trading-session-changed text
                                    // loads with its checkbox disabled. The test is a substring
                                    // match on the memo.
                                    if (conditionRowData.Memo.Contains(memo_string_already_change_trade_time))
                                        conditionRowData.ChkEnable = false;
                                    else
                                        conditionRowData.ChkEnable = true;

                                    // Only the exact text "True", which is what bool.ToString
                                    // writes back in UpdateSpeStrategyExecutionReport, sets the
                                    // flag. Any other value, including "true", gives false.
                                    if (text_UserStop == "True")
                                        conditionRowData.UserStop = true;
                                    else
                                        conditionRowData.UserStop = false;

                                    if (text_Trigger == "True")
                                        conditionRowData.Trigger = true;
                                    else
                                        conditionRowData.Trigger = false;

                                    // strUserKey2 only feeds the log line below.
                                    string strUserKey2 = conditionRowData.LoginID + "," + conditionRowData.AccountName + "," + conditionRowData.SymbolName + "," + conditionRowData.OrderData + "," + conditionRowData.OrderQty + "," + conditionRowData.TriggerCondition;
                                    SystemLogger(LogStatus.INFO, this, "[LoadStrategy] 條件清單 Add UserKey2=" + strUserKey2 + " UserKey1=" + text_UserKey1);

                                    try
                                    {
                                        string strValue;
                                        // dict_userkey_price holds a touch price cached by
                                        // UpdateSpeStrategyExecutionReport. When the row's
                                        // UserKey1 has an entry, it replaces the last
                                        // space-separated word of TriggerCondition; for example "X
                                        // >= 100" with a stored "105" becomes "X >= 105". A
                                        // condition of a single word is left unchanged.
                                        if (dict_userkey_price.TryGetValue(conditionRowData.UserKey1, out strValue))
                                        {
                                            // 修改conditionRowData.TriggerCondition中價格
                                            List<string> listTriggerCondition = conditionRowData.TriggerCondition.Split(' ').ToList();
                                            if (listTriggerCondition.Count > 1)
                                            {
                                                listTriggerCondition[listTriggerCondition.Count - 1] = strValue;
                                                conditionRowData.TriggerCondition = string.Join(" ", listTriggerCondition);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Exception(this, ex);
                                    }
                                    
                                    // An empty lookup result for text_SymbolID1 is handled as a
                                    // delisted symbol, as the log text says. The row is still
                                    // added, but stopped and disabled, and its symbols are neither
                                    // recorded nor subscribed.
                                    List<string> list_SymbolMarginInfo = Quote.SymbolLookup(QuoteAPI, 0, text_SymbolID1);
                                    if (list_SymbolMarginInfo.Count == 0)
                                    {
                                        conditionRowData.Memo = memo_string_already_change_trade_time;
                                        conditionRowData.StartStatus = false;
                                        conditionRowData.ChkEnable = false;
                                        SystemLogger(LogStatus.INFO, this, "[LoadStrategy] 下市 UserKey1=" + conditionRowData.UserKey1 + " --> StartStatus=" + conditionRowData.StartStatus.ToString());
                                    }
                                    else
                                    {
                                        // Records both legs in list_strategy_symbol. DoSubSymbol
                                        // is called only for a leg that has no entry in dictPrice
                                        // yet.
                                        list_strategy_symbol.Add(conditionRowData.SymbolID1);
                                        list_strategy_symbol.Add(conditionRowData.SymbolID2);

                                        if (!(dictPrice.ContainsKey(conditionRowData.SymbolID1)))
                                            DoSubSymbol(conditionRowData.SymbolID1);
                                        if (!(dictPrice.ContainsKey(conditionRowData.SymbolID2)))
                                            DoSubSymbol(conditionRowData.SymbolID2);

                                        bool boFindOrder = false;
                                        // Report IDs stored in dict_userkey_report for this
                                        // UserKey1 are replayed in list order on a new background
                                        // thread through UpdateStrategyExecutionReport. The row is
                                        // added to ConditionList1 below without waiting, so its
                                        // status can change after it appears. conditionRowData is
                                        // declared inside the section loop, so each thread works
                                        // only on its own row.
                                        if (this.dict_userkey_report.ContainsKey(conditionRowData.UserKey1) && this.dict_userkey_report[conditionRowData.UserKey1].Count > 0)
                                        {
                                            boFindOrder = true;
                                            List<string> roport_data = this.dict_userkey_report[conditionRowData.UserKey1];
                                            new Thread(delegate ()
                                            {
                                                try
                                                {
                                                    foreach (string reportid in roport_data)
                                                    {
                                                        UpdateStrategyExecutionReport(reportid, ref conditionRowData);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }).Start();
                                        }

                                        // When no report is stored for the key, a memo still
                                        // showing washing is rewritten as system stop. Any row
                                        // whose memo shows system stop then loads stopped and
                                        // disabled.
                                        if (!boFindOrder)
                                        {
                                            if (conditionRowData.Memo.Contains(memo_string_washing))
                                            {
                                                conditionRowData.Memo = conditionRowData.Memo.Replace(memo_string_washing, memo_string_system_stop);
                                            }

                                            if (conditionRowData.Memo.Contains(memo_string_system_stop))
                                            {
                                                conditionRowData.StartStatus = false;
                                                conditionRowData.ChkEnable = false;
                                            }
                                        }
                                    }

                                    // Rows are added one at a time on the UI thread through a
                                    // blocking Invoke. Delisted rows are added as well.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ConditionList1.Add(conditionRowData);
                                    }), System.Windows.Threading.DispatcherPriority.Normal);
                                }
                            }
                        }
                    }
                }

                // After all files are read, the strategy price is computed only for rows whose two
                // symbols both already have a price in dictPrice. Other rows keep their current
                // StrategyPrice.
                foreach (ConditionRowData conditionRowData in ConditionList1)
                {
                    if (dictPrice.ContainsKey(conditionRowData.SymbolID1) && dictPrice.ContainsKey(conditionRowData.SymbolID2))
                        conditionRowData.StrategyPrice = GetStrategyPrice(conditionRowData);
                }

            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "LoadStrategy");
            }
        }

        /// <summary>
        /// Trade API callback that does no report work itself. It queues the ID and wakes
        /// Worker_ExecutionReport, which is created and started on the first report and resumed on
        /// later ones. DoExecutionReport drains the same ExecutionReportQueue.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            try
            {
                SystemLogger(LogStatus.INFO, this, "[TradeAPI_OnExecutionReport] ReportID = " + strReportID);

                ExecutionReportQueue.Enqueue(strReportID);

                if (worker_ExecutionReport == null)
                {
                    worker_ExecutionReport = new Worker_ExecutionReport(this);
                    worker_ExecutionReport.Start();
                }
                else
                    worker_ExecutionReport.Resume();

            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "TradeAPI_OnExecutionReport");
            }
        }

        /// <summary>
        /// Handles queued report IDs in one batch. Each report is fetched from the trade API and
        /// applied to every ConditionList1 row whose UserKey1 is a prefix of the report's UserKey1.
        /// The state argument is not read. An exception is logged under the tag DoExecutionReport
        /// and ends the batch, and IDs already dequeued but not yet handled are not requeued.
        /// </summary>
        public void DoExecutionReport(object state)
        {
            try
            {
                // The 500 ms pause lets IDs that arrive close together be handled in the same
                // pass.
                Thread.Sleep(500);

                if (ExecutionReportQueue.Count > 0)
                {
                    List<string> list = new List<string>();
                    string strReportID;
                    // Empties the whole queue into a list without duplicates, in arrival order. An
                    // ID reported several times within the pause is handled once.
                    while (ExecutionReportQueue.TryDequeue(out strReportID))
                    {
                        if (!list.Contains(strReportID))
                            list.Add(strReportID);
                    }

                    foreach (string str in list)
                    {
                        // When TradeAPI is null, the IDs of this batch are skipped, and they have
                        // already left the queue.
                        if (TradeAPI != null)
                        {
                            // A fresh report object is created for each report, and GetReportData
                            // fills it.
                            TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                            int ret = TradeAPI.GetReportData(0, str, report);
                            SystemLogger(LogStatus.INFO, this, "[TradeAPI_OnExecutionReport] ThreadStart (" + ret + ") ReportID=" + str + " OrderID=" + report.OrderID + " UserKey1=" + report.UserKey1 + " ContIOCState=" + report.GetItemData("ContIOCState") + " NumberOfRetries=" + report.GetItemData("NumberOfRetries") + " ExecTypeHis=" + report.GetItemData("ExecTypeHis") + " TouchCondition=" + report.TouchCondition);
                            // Only ret 1 counts as a successful fetch, here as in
                            // UpdateStrategyExecutionReport. A report with an empty UserKey1
                            // cannot be matched by prefix and is skipped.
                            if (ret == 1 && !string.IsNullOrEmpty(report.UserKey1))
                            {
                                // 更新到ConditionList裡面
                                for (int i = 0; i < ConditionList1.Count; i++)
                                {
                                    ConditionRowData item = ConditionList1[i];
                                    if (string.IsNullOrEmpty(item.UserKey1))
                                        continue;
                                    SystemLogger(LogStatus.INFO, this, "Trigger ReportID=" + str + " OrderID=" + report.OrderID + " ExecType=" + report.ExecType);
                                    // Matching is by prefix: a report key such as "K_3" updates
                                    // the row keyed "K". UpdateSpeStrategyExecutionReport reads
                                    // the part after '_' as a sequence number.
                                    if (report.UserKey1.StartsWith(item.UserKey1))
                                    {
                                        // m_dicPositionKeyCumQty keeps, for each row key, the
                                        // latest CumQty of each report ID. A repeated report
                                        // overwrites its own entry instead of adding to it. For
                                        // example, R1 reporting 2 and then 3, and R2 reporting 1,
                                        // leave entries 3 and 1, whose sum 4 becomes the row's
                                        // CumQty.
                                        if (!this.m_dicPositionKeyCumQty.ContainsKey(item.UserKey1))
                                        {
                                            this.m_dicPositionKeyCumQty[item.UserKey1] = new ConcurrentDictionary<string, int>();
                                        }
                                        if (!this.m_dicPositionKeyCumQty[item.UserKey1].ContainsKey(report.ReportID))
                                        {
                                            this.m_dicPositionKeyCumQty[item.UserKey1].TryAdd(report.ReportID, report.CumQty);
                                        }
                                        else
                                        {
                                            this.m_dicPositionKeyCumQty[item.UserKey1][report.ReportID] = report.CumQty;
                                        }

                                        // UpdateStrategyExecutionReport fetches the report again
                                        // and changes this row object in place. ConditionRowData
                                        // is a reference type (a variable of it is set to null
                                        // below), so the change shows in ConditionList1 without
                                        // replacing the list entry.
                                        item.ReportID = str;
                                        UpdateStrategyExecutionReport(str, ref item);

                                        // This search stops at the first ConditionList2 row whose
                                        // key is a prefix of the report key. Only when no such row
                                        // exists is a new row considered, so this method does not
                                        // add a second row for a key it already covers.
                                        ConditionRowData conditionRowData = null;
                                        bool boFindOrder = false;
                                        for (int ii = 0; ii < ConditionList2.Count; ii++)
                                        {
                                            conditionRowData = ConditionList2[ii];
                                            if (report.UserKey1.StartsWith(conditionRowData.UserKey1))
                                            {
                                                boFindOrder = true;
                                                break;
                                            }
                                        }

                                        if (!boFindOrder)
                                        {
                                            string OrderID = report.OrderID;
                                            string ExecTypeText = report.ExecTypeText;
                                            bool boOnlyOneAddConditionList = false;
                                            switch (report.ExecType)     // 3:倉單 10:委託失敗 8:委託書(一次) 20:委託書(2次以上) 13:洗價 31:離開市場中
                                            {
                                                case 8:     // 防止網路斷線導致漏單
                                                    boOnlyOneAddConditionList = String.IsNullOrEmpty(OrderID) ? true : false;
                                                    break;
                                                case 20:     // 防止網路斷線導致漏單
                                                    boOnlyOneAddConditionList = String.IsNullOrEmpty(OrderID) ? true : false;
                                                    break;
                                                case 10:     // 委託失敗
                                                    // Any failure text other than that exact string adds
                                                    // a row. The comparison is case-sensitive.
                                                    boOnlyOneAddConditionList = ExecTypeText.Equals("Order Failed [can't get price]") ? false : true;
                                                    break;
                                                case 13:     // 洗價
                                                    boOnlyOneAddConditionList = false;
                                                    break;
                                                case 31:     // 離開市場中
                                                    boOnlyOneAddConditionList = false;
                                                    break;
                                                default:
                                                    boOnlyOneAddConditionList = true;   // 不使用策略觸發單中
                                                    break;
                                            }
                                            // Example: an ExecType 8 report with an empty OrderID
                                            // adds a row, while the same type with an OrderID
                                            // leaves ConditionList2 unchanged.
                                            if (boOnlyOneAddConditionList)
                                            {
                                                // The new row copies the strategy's account, symbol,
                                                // order data, quantity, trigger condition and
                                                // AddTime. It starts with zero filled and remaining
                                                // quantities and an empty memo.
                                                conditionRowData = new ConditionRowData(false, item.AccountName, item.AccMask
                                                                            , item.SymbolName, item.OrderData, item.OrderQty, 0, 0
                                                                            , item.TriggerCondition, "", item.AddTime);
                                                string[] ss = report.UserKey1.Split('_');
                                                // The new row is keyed by the part of the report key
                                                // before the first '_', for example "K" for "K_3",
                                                // so later reports with any sequence number find it
                                                // by prefix.
                                                conditionRowData.UserKey1 = ss[0];
                                                conditionRowData.ReportID = str;
                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    ConditionList2.Add(conditionRowData);
                                                }), System.Windows.Threading.DispatcherPriority.Normal);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "DoExecutionReport");
            }
        }

        /// <summary>
        /// Fetches one report by ID and passes it on only when its key has the row's UserKey1 as a
        /// prefix. LoadStrategy's replay thread and DoExecutionReport both call it. A fetch that
        /// does not return 1 marks the row stopped with a system-stop memo. Nothing changes when
        /// TradeAPI is null or the report key is empty.
        /// </summary>
        private void UpdateStrategyExecutionReport(string strReportID, ref ConditionRowData item)
        {
            try
            {
                TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                if (TradeAPI != null)
                {
                    int ret = TradeAPI.GetReportData(0, strReportID, report);
                    if (ret == 1)
                    {
                        if (string.IsNullOrEmpty(report.UserKey1))
                            return;
                        if (report.UserKey1.StartsWith(item.UserKey1))
                            UpdateSpeStrategyExecutionReport(strReportID, ref report, ref item);
                    }
                    else
                    {
                        // Keeps the first word of the old memo as the time, so "09:15:02 ..."
                        // keeps "09:15:02". A memo without a space gives an empty time part, and
                        // the new memo then starts with a space.
                        string strOldTime = item.Memo.Contains(" ") ? item.Memo.Split(' ')[0] : "";
                        item.Memo = strOldTime + " " + memo_string_system_stop;
                        item.StartStatus = false;
                        SystemLogger(LogStatus.INFO, this, "[UpdateStrategyExecutionReport] 回報有誤 UserKey1=" + item.UserKey1 + " ret=" + ret.ToString() + " --> StartStatus=" + item.StartStatus.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "UpdateStrategyExecutionReport");
            }
        }

        /// <summary>
        /// Applies one report to a strategy row after two filters. dict_userkey_Times keeps the
        /// highest sequence number seen per key (the part after '_'), and
        /// dict_userkey_NumberOfRetries keeps the lowest retry count seen. A report older than the
        /// stored sequence, or with more retries than stored, changes nothing. A key without '_'
        /// makes ss[1] throw, and the outer catch only logs it.
        /// </summary>
        private void UpdateSpeStrategyExecutionReport(string strReportID, ref TCTradeWrapperAPILib.RPTExecutionReport report, ref ConditionRowData item)
        {
            try
            {
                string text_ExecTypeHis = report.GetItemData("ExecTypeHis");
                // A missing or malformed NumberOfRetries reads as 0.
                int intNumberOfRetries = 0; Int32.TryParse(report.GetItemData("NumberOfRetries"), out intNumberOfRetries);
                int old_intNumberOfRetries = 99;
                string[] ss = report.UserKey1.Split('_');
                int point = 0;
                // A malformed sequence part reads as 0.
                int point2 = 0; Int32.TryParse(ss[1], out point2);
                if (!this.dict_userkey_Times.TryGetValue(ss[0], out point))
                {
                    this.dict_userkey_Times[ss[0]] = point2;
                    point = point2;
                }
                else
                {
                    // A newer sequence replaces the stored one and removes the retry entry stored
                    // under the row's UserKey1, so retry tracking starts over. point keeps the
                    // older value, so the check below still passes.
                    if (point2 > point)
                    {
                        this.dict_userkey_Times[ss[0]] = point2;
                        int oldPoint;
                        this.dict_userkey_NumberOfRetries.TryRemove(item.UserKey1, out oldPoint);
                    }
                }
                // Example: with stored sequence 3, a report "K_2" stops here, while "K_3" or "K_4"
                // continues.
                if (point2 >= point)
                {
                    // Example: with 3 retries stored, a report with 2 stores 2 and is applied, one
                    // with 3 is applied and stores nothing, and one with 4 is ignored.
                    if (!this.dict_userkey_NumberOfRetries.TryGetValue(ss[0], out old_intNumberOfRetries))
                    {
                        this.dict_userkey_NumberOfRetries[ss[0]] = intNumberOfRetries;
                        old_intNumberOfRetries = intNumberOfRetries;
                    }
                    else
                    {
                        if (intNumberOfRetries < old_intNumberOfRetries)
                            this.dict_userkey_NumberOfRetries[ss[0]] = intNumberOfRetries;
                    }
                    if (intNumberOfRetries <= old_intNumberOfRetries)
                    {
                        #region 更新UI item
                        // These fields are overwritten from the report each time a report passes
                        // both filters.
                        item.ReportID = strReportID;
                        item.OrderID = report.OrderID;
                        item.ItsOdSeq = report.GetItemData("ItsOdSeq");
                        item.ExecType = report.ExecType;
                        item.ContIOCState = report.GetItemData("ContIOCState");
                        // Dict_CumQty records only positive fills per report ID. The displayed
                        // CumQty instead is the sum from m_dicPositionKeyCumQty, which
                        // DoExecutionReport fills. It is 0 when the key has no entry there, for
                        // example when no live report for the key has passed through
                        // DoExecutionReport yet.
                        if (report.CumQty > 0)
                            item.Dict_CumQty[strReportID] = report.CumQty;
                        item.CumQty = m_dicPositionKeyCumQty.ContainsKey(item.UserKey1) ? m_dicPositionKeyCumQty[item.UserKey1].Values.Sum() : 0;
                        // Example: entries 2 and 3 with OrderQty 5 give CumQty 5, LeaveQty 0 and a
                        // disabled checkbox. With OrderQty 8 they give LeaveQty 3 and the checkbox
                        // enabled.
                        if (item.CumQty >= item.OrderQty)
                            item.ChkEnable = false;
                        else
                            item.ChkEnable = true;
                        item.LeaveQty = item.OrderQty - item.CumQty;
                        SystemLogger(LogStatus.INFO, this, $"[Qty][UpdateSpeStrategyExecutionReport] LeaveQty = {item.LeaveQty}, OrderQty = {item.OrderQty}, CumQty = {item.CumQty}, UserKey1 = {item.UserKey1}, ReportID = {strReportID}, ReportCumQty = {report.CumQty}");

                        // Converts the report's UTC date and time to local time. Its HH:mm:ss form
                        // prefixes the memos written below.
                        DateTime dDateTime = UtcToLocal(report.TransactDate, report.TransactTime);
                        // Negative ContIOCState values take precedence over ExecType. -1, -2 and
                        // -3 stamp the report time and stop the row, and -2 also disables it. -4
                        // keeps the previous memo's first word instead of the report time.
                        if (item.ContIOCState == "-1")  // 使用者停止
                        {
                            item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_user_stop;
                            item.StartStatus = false;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] 使用者停止 UserKey1=" + item.UserKey1 + " ContIOCState=" + item.ContIOCState + " --> StartStatus=" + item.StartStatus.ToString());
                        }
                        else if (item.ContIOCState == "-2")  // 換盤
                        {
                            item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_already_change_trade_time;
                            item.StartStatus = false;
                            item.ChkEnable = false;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] 換盤 UserKey1=" + item.UserKey1 + " ContIOCState=" + item.ContIOCState + " --> StartStatus=" + item.StartStatus.ToString());
                        }
                        else if (item.ContIOCState == "-3")  // 交易連線斷線
                        {
                            item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_trade_disconnect;
                            item.StartStatus = false;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] 交易連線斷線 UserKey1=" + item.UserKey1 + " ContIOCState=" + item.ContIOCState + " --> StartStatus=" + item.StartStatus.ToString());
                        }
                        else if (item.ContIOCState == "-4")  // 系統停止
                        {
                            string strOldTime = item.Memo.Contains(" ") ? item.Memo.Split(' ')[0] : "";
                            item.Memo = strOldTime + " " + memo_string_system_stop;
                            item.StartStatus = false;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] (-4) UserKey1=" + item.UserKey1 + " ContIOCState=" + item.ContIOCState + " --> StartStatus=" + item.StartStatus.ToString());
                        }
                        else
                        {
                            // ExecType is read only when ContIOCState is none of -1 to -4. Types
                            // 13 and 16 and the already-triggered group keep the row running,
                            // while 3, 10 and 21 stop it.
                            switch (report.ExecType)
                            {
                                case 1:     // New
                                case 2:     // Partial Filled
                                case 4:     // Canceled
                                case 6:     // Pending Cancel
                                case 7:     // Stopped
                                case 12:    // Trade
                                case 15:    // Rejected
                                default:
                                    // 目前不動作
                                    break;
                                case 13:    // 洗價
                                    item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_washing;
                                    item.StartStatus = true;
                                    break;
                                case 16:    // 觸發單
                                    // Only this case sets Trigger. Nothing in this method clears
                                    // it again, and it is saved to the INI below.
                                    item.Trigger = true;
                                    item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_trigger_order;
                                    item.StartStatus = true;
                                    break;
                                case 0:     // Zero
                                case 5:     // Replaced
                                case 8:     // Calculated
                                case 9:     // Expired
                                case 11:    // Partial Trade
                                case 14:    // Cash Order
                                    item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_already_trigger_order;
                                    item.StartStatus = true;
                                    break;
                                case 3:     // 倉單
                                case 10:    // 委託失敗
                                case 21:    // 已完成
                                    item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_system_stop;
                                    item.StartStatus = false;
                                    SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] UserKey1=" + item.UserKey1 + " ExecType=" + report.ExecType + " --> StartStatus=" + item.StartStatus.ToString());
                                    break;
                            }
                        }

                        #region 固定次數
                        // TriggerTimes is the configured limit m_iRetriesTime minus the report's
                        // NumberOfRetries. The substring test matches any history text containing
                        // "16". When the history has no "16" and the report has no OrderID, one
                        // retry is added back, capped at the limit. Example with limit 5 and 2
                        // retries: with "16" in the history or an OrderID present, TriggerTimes is
                        // 3; otherwise it is 2.
                        if (text_ExecTypeHis.Contains("16"))
                            item.TriggerTimes = this.m_iRetriesTime - intNumberOfRetries;
                        else
                        {
                            if (string.IsNullOrEmpty(report.OrderID))
                                intNumberOfRetries = (intNumberOfRetries == this.m_iRetriesTime) ? intNumberOfRetries : intNumberOfRetries + 1;    // 防止網路斷線導致漏單
                            item.TriggerTimes = this.m_iRetriesTime - intNumberOfRetries;
                        }
                        #endregion

                        SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] TriggerTimes=" + item.TriggerTimes + " old_intNumberOfRetries =" + old_intNumberOfRetries + " intNumberOfRetries=" + intNumberOfRetries + " UserKey1=" + report.UserKey1);

                        // The order-count text is appended only when the memo does not already
                        // contain it. A memo that kept it from an earlier report keeps the earlier
                        // count.
                        if (!item.Memo.Contains(memo_string_already_order))
                        {
                            item.Memo = item.Memo + " " + memo_string_already_order + item.TriggerTimes + memo_count;
                        }

                        // TriggerTimes reaches the limit when the retry count is 0 or below, for
                        // example limit 5 with 0 retries. The memo is then replaced entirely,
                        // which drops the count text appended above.
                        if (item.TriggerTimes >= this.m_iRetriesTime)    // 達上限次數
                        {
                            item.StartStatus = false;
                            item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_reach_trigger_limit;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] 達次數上限 UserKey1=" + item.UserKey1 + " TriggerTimes=" + item.TriggerTimes + " --> StartStatus=" + item.StartStatus.ToString());
                        }

                        // 修改INI
                        String strSection = item.Section, strAppConfigPath = I4Framework.Prop.AppUsersRootPath + "TWConsecutive_" + item.LoginID + ".ini";

                        // The INI receives the report's own CumQty and LeavesQty, not the summed
                        // values on the row. AddTime is written with ToString and read back by
                        // LoadStrategy with DateTime.TryParse, which drops the section if it fails
                        // to parse.
                        IniFileHelper.WriteValue(strSection, "CumQty", report.CumQty.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "LeaveQty", report.LeavesQty.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "Memo", item.Memo, strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "ReportID", item.ReportID, strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "ExecType", item.ExecType.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "UserStop", item.UserStop.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "Trigger", item.Trigger.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "TriggerTimes", item.TriggerTimes.ToString(), strAppConfigPath);
                        IniFileHelper.WriteValue(strSection, "AddTime", item.AddTime.ToString(), strAppConfigPath);

                        // 修改 成交數量 減少到0
                        if (item.OrderQty == item.CumQty)
                        {
                            // This full-fill check runs after the INI write, so the stop memo set
                            // here shows on the row but reaches the file only with a later report.
                            // The test is exact equality, so a CumQty above OrderQty does not
                            // match.
                            item.Memo = dDateTime.ToString("HH:mm:ss") + " " + memo_string_system_stop;
                            item.StartStatus = false;
                            SystemLogger(LogStatus.INFO, this, "[UpdateSpeStrategyExecutionReport] 已完全成交 UserKey1=" + item.UserKey1 + " OrderQty=" + item.OrderQty + " CumQty=" + item.CumQty + " --> StartStatus=" + item.StartStatus.ToString());
                        }
                        #endregion


                        #region 修改策略觸發價格(條件單觸發時)
                        string strGetPrice = report.TouchCondition;// "TCT(T) Touch [1] [BTC-202305] >= 26600";
                        string strPrice = "";
                        string[] ss3 = strGetPrice.Split(' ');
                        decimal dPrice;
                        // Only a numeric last word counts as a price. For example, a touch
                        // condition ending in "]" leaves strPrice empty and TriggerCondition
                        // unchanged.
                        if (ss3.Length > 0 && decimal.TryParse(ss3[ss3.Length - 1], out dPrice))
                        {
                            strPrice = ss3[ss3.Length - 1];
                        }
                        if (!String.IsNullOrEmpty(strPrice))
                        {
                            try
                            {
                                // Caches the price under the part of the report key before '_'.
                                // LoadStrategy looks up the cache by a row's UserKey1 and makes
                                // the same last-word substitution that follows here.
                                dict_userkey_price[ss[0]] = strPrice;
                                Logger.Debug(this, "[UpdateSpeStrategyExecutionReport] add price UserKey1=" + ss[0] + " Price=" + strPrice);

                                // 修改conditionRowData.TriggerCondition中價格
                                List<string> listTriggerCondition = item.TriggerCondition.Split(' ').ToList();
                                if (listTriggerCondition.Count > 1)
                                {
                                    listTriggerCondition[listTriggerCondition.Count - 1] = strPrice;
                                    item.TriggerCondition = string.Join(" ", listTriggerCondition);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "UpdateSpeStrategyExecutionReport");
            }
        }

        /// <summary>
        /// Builds a DateTime from a date packed as yyyymmdd and a time packed as hhmmss; for
        /// example, itime 93005 splits into 9, 30 and 5. The value has unspecified kind, which
        /// ToLocalTime treats as UTC. Out-of-range parts such as a zero date throw. The error is
        /// logged and the default DateTime is returned, so a memo built from it shows "00:00:00".
        /// </summary>
        private DateTime UtcToLocal(int idate, int itime)
        {
            DateTime dateTime = new DateTime();
            try
            {
                DateTime dUTCTime = new DateTime(idate / 10000, idate % 10000 / 100, idate % 100, itime / 10000, itime % 10000 / 100, itime % 100);
                dateTime = dUTCTime.ToLocalTime();
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true, "UtcToLocal");
            }
            return dateTime;
        }
    }
}
