/*
 * Handles callbacks from the trade API and keeps per-account caches of trading data for the rest
 * of the order service. General-query results are first forwarded to OnGeneralQueryReturn
 * subscribers. "CheckTradeCost", "ReQueryOrder" and cover-quantity replies are then turned into
 * framework messages, and ReQueryOrder replies also drain a pending list and trigger a report
 * reset. The Store methods merge incoming fills, execution and spread reports, positions, margins,
 * hedge pools and several append-only report lists into dictionaries, each guarded by its own
 * ReaderWriterLock except the hedge-pool map. ReplyPosition reads the position cache under a
 * reader lock and replays the matching entries through OnPosition in groups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using System.Windows;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System.Threading;
using System.Threading.Tasks;
using Puzzle.Predefine;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static I4Framework.Define;
using I4Framework;
using Prism;
using Prism.Modularity;
using TCTradeWrapperAPILib;
using System.Windows.Threading;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IAccountService, IOrderService
    {
        #region InstrumentAPI Event Delegate Function
        /// <summary>
        /// Dispatches one general-query result by its query name. The cover-quantity names
        /// "CoverQty", "COVER_QTY" and "COVER_QTY_UPDATE" share one branch. Any other name only
        /// reaches the OnGeneralQueryReturn subscribers. The ref parameter is read but never
        /// reassigned here.
        /// </summary>
        private void _tradeApi_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            // Raised before any name-specific handling, so subscribers see every result, including
            // error replies and names this method does not otherwise handle.
            if (OnGeneralQueryReturn != null)
            {
                OnGeneralQueryReturn(lIndex, strQueryName, varQueryResult);
            }

            if (strQueryName == "CheckTradeCost")
            {
                string strParam = null;
                if (varQueryResult != null)
                {
                    strParam = varQueryResult.ToString();
                }
                _logManager.Debug(this, "[TradeApi_OnGeneralQueryReturn] " + lIndex + " " + strQueryName + " " + strParam);



                // Replies whose text begins with "ERROR", in any letter case, are only logged;
                // nothing is relayed for them.
                if (!strParam.ToUpper().StartsWith("ERROR"))
                {
                    // The reply is read as a JSON object with ID and RESULT properties. For
                    // example, {"ID":"7","RESULT":"1"} is relayed under the group
                    // "CheckTradeCostResult" as the text "7,1".
                    object obj = JsonConvert.DeserializeObject(strParam);

                    if (obj != null)
                    {
                        JObject json = obj as JObject;
                        string id = "";
                        string result = "";
                        if (json["ID"] != null)
                        {
                            id = json["ID"].ToString();
                        }
                        if (json["RESULT"] != null)
                        {
                            result = json["RESULT"].ToString();
                        }


                        // Both fields must be non-empty. If either is missing or empty, the reply
                        // is dropped without a message.
                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(result))
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.MsgData, id + "," + result, "CheckTradeCostResult");
                        }
                    }
                }                
            }
            else if (strQueryName == "ReQueryOrder")
            {
                string strParam = null;
                if (varQueryResult != null)
                {
                    strParam = varQueryResult.ToString();
                }

                _logManager.Debug(this, "[TradeApi_OnGeneralQueryReturn] " + lIndex + " " + strQueryName + " " + strParam);

                // Error replies are acted on only when lIndex is 1. With any other index the reply
                // is logged and nothing else happens, so list_ReQueryOrder is not consumed.
                if (strParam.ToUpper().StartsWith("ERROR"))
                {
                    if (lIndex == 1)
                    {
                        // The raw error text is broadcast before any dialog is built, so listeners
                        // receive it whether or not a dialog appears.
                        Func.SendMessage(this, I4Framework.Define.MessageType.MsgData, strParam, "ReQueryOrder_Error");

                        if (!string.IsNullOrEmpty(strParam))
                        {
                            // The code is upper-cased and its "ERROR:" prefix removed. For
                            // example, "ERROR:-400;x" becomes "-400;X", which selects the -400
                            // message and gives the account label "X".
                            string strCMD = strParam.ToUpper().Replace("ERROR:", "");
                            string strMessage = "查询回报:" + System.Environment.NewLine;

                            // The leading code selects a message through Func.GetResource, using
                            // the resource key and a built-in fallback text. Matching is by prefix
                            // and in this order, so any code beginning with "0" takes the first
                            // message. A code that matches none of the four prefixes keeps the
                            // default heading text followed by a newline.
                            if (strCMD.StartsWith("0"))
                            {
                                strMessage = Func.GetResource("GeneralQueryReturn.Error.0", "查无资料").ToString();
                            }
                            else if (strCMD.StartsWith("-300"))
                            {
                                strMessage = Func.GetResource("GeneralQueryReturn.Error.-300", "未支援此功能").ToString();
                            }
                            else if (strCMD.StartsWith("-400"))
                            {
                                strMessage = Func.GetResource("GeneralQueryReturn.Error.-400", "查询逾时").ToString();
                            }
                            else if (strCMD.StartsWith("-500"))
                            {
                                strMessage = Func.GetResource("GeneralQueryReturn.Error.-500", "柜台查询逾时/失败，请稍候再试").ToString();
                            }

                            // The text after the first ';' becomes a label shown above the
                            // message. With no ';' the dialog shows only the message.
                            string broker_acc = "";
                            string[] errCmds = strCMD.Split(';');
                            if (errCmds.Length > 1)
                            {
                                broker_acc = errCmds[1];
                            }
                            if (strMessage != "")
                            {
                                // BeginInvoke queues the dialog onto the application's dispatcher
                                // (UI) thread and returns at once. This callback therefore does
                                // not wait for the modal dialog to be closed.
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Threading.ThreadStart(() =>
                                    {
                                        try
                                        {
                                            TCoreAPI.DialogWindow cw = new TCoreAPI.DialogWindow(false);

                                            // broker_acc is captured by the lambda, so the label
                                            // is prepended when the queued action runs on the UI
                                            // thread.
                                            if (!string.IsNullOrEmpty(broker_acc))
                                            {
                                                strMessage = broker_acc + Environment.NewLine + strMessage;
                                            }

                                            cw.txtBlock1.Text = strMessage;
                                            // Only the confirm button stays visible; the "no"
                                            // button is collapsed.
                                            cw.btn_no.Visibility = Visibility.Collapsed;
                                            cw.Owner = Application.Current.MainWindow;
                                            // When the main window's rendered height is under 100
                                            // pixels, the dialog is centered on the screen instead
                                            // of taking its default placement relative to the
                                            // owner.
                                            if (Application.Current.MainWindow.ActualHeight < 100)
                                            {
                                                cw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                            cw.ShowDialog();
                                        }
                                        catch (Exception ex)
                                        {
                                            
                                        }
                                    }
                                ));
                            }
                        }

                        // Each ReQueryOrder reply handled here removes the oldest entry of
                        // list_ReQueryOrder, whether it is an error or a success. The list
                        // therefore counts outstanding re-queries. A reply that arrives when the
                        // list is already empty changes nothing.
                        if (list_ReQueryOrder.Count > 0)
                        {
                            list_ReQueryOrder.RemoveAt(0);
                            // Only the reply that empties the list finishes the re-query. It
                            // disposes and clears both reload timers, broadcasts "ReQueryOrder_OK"
                            // with the reply text, and then runs TradeAPI_OnReportReset.
                            if (list_ReQueryOrder.Count == 0)
                            {
                                if (reloadTimer_queryOrder != null)
                                {
                                    reloadTimer_queryOrder.Dispose();
                                    reloadTimer_queryOrder = null;
                                }

                                if (reloadTimer_queryCombReport != null)
                                {
                                    reloadTimer_queryCombReport.Dispose();
                                    reloadTimer_queryCombReport = null;
                                }

                                Func.SendMessage(this, I4Framework.Define.MessageType.MsgData, strParam, "ReQueryOrder_OK");

                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[OnFrameworkMessageEx] ReQueryOrder_OK --> trigger OnReportReset");
                                TradeAPI_OnReportReset();
                            }
                        }
                    }
                }
                else
                {
                    // Success branch. The reply is comma-separated, and its second field is a
                    // symbol split at the first '-'. For example, "1,EXA-P1-Z" gives exchange
                    // "EXA" and product "P1-Z", which are passed to QueryCombReportData. A symbol
                    // with no '-' gives the whole symbol for both values, because Replace finds
                    // nothing to remove.
                    if (list_ReQueryOrder.Count > 0)
                    {
                        list_ReQueryOrder.RemoveAt(0);
                        if (strParam.Split(',').Length > 1)
                        {
                            string symbol = strParam.Split(',')[1];
                            string ex = symbol.Split('-')[0];
                            string product = symbol.Replace(ex + "-", "");
                            QueryCombReportData(ex, product);
                        }

                        // As in the error branch, the reply that empties the pending list disposes
                        // the timers, broadcasts "ReQueryOrder_OK" and resets reports.
                        if (list_ReQueryOrder.Count == 0)
                        {
                            if (reloadTimer_queryOrder != null)
                            {
                                reloadTimer_queryOrder.Dispose();
                                reloadTimer_queryOrder = null;
                            }

                            if (reloadTimer_queryCombReport != null)
                            {
                                reloadTimer_queryCombReport.Dispose();
                                reloadTimer_queryCombReport = null;
                            }

                            Func.SendMessage(this, I4Framework.Define.MessageType.MsgData, strParam, "ReQueryOrder_OK");


                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[OnFrameworkMessageEx] ReQueryOrder_OK --> trigger OnReportReset");
                            TradeAPI_OnReportReset();
                        }
                    }
                }
            }
            else if (strQueryName == "CoverQty" || strQueryName == "COVER_QTY" || strQueryName == "COVER_QTY_UPDATE")
            {
                // Cover-quantity replies are relayed unchanged under "UpdateEnableCoverQty".
                _logManager.Debug(this, "[TradeApi_OnGeneralQueryReturn] strQueryName="+strQueryName+" strParam=" + varQueryResult.ToString());

                try
                {
                    // Unlike the other branches, this prefix check is case-sensitive and includes
                    // the colon. The text must also parse to a JSON object that has both ACCOUNT
                    // and Data properties. Parse failures are caught and logged.
                    if (!varQueryResult.ToString().StartsWith("ERROR:"))
                    {
                        object obj = Newtonsoft.Json.JsonConvert.DeserializeObject(varQueryResult.ToString());
                        if (obj != null)
                        {
                            Newtonsoft.Json.Linq.JObject obj1 = obj as Newtonsoft.Json.Linq.JObject;
                            if (obj1 != null && obj1 != null)
                            {
                                if (obj1["ACCOUNT"] != null && obj1["Data"] != null)
                                {
                                    Func.SendMessage(this, I4Framework.Define.MessageType.MsgData, varQueryResult.ToString(), "UpdateEnableCoverQty");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Acts only on the group "I4_SystemReady"; other groups are just logged. The connects run
        /// in a continuation 400 ms later, so this handler returns without waiting for them.
        /// Exceptions raised during the connects are logged inside the continuation.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            Logger.Debug(this, "[OnFrameworkMessageEx] Group=" + Group);

            if (Group.ToString() == "I4_SystemReady")
            {
                Task.Delay(400).ContinueWith((x) =>
                {
                    try
                    {
                        // Silent mode skips only the trade API connect. The advanced API below
                        // still connects if it exists.
                        if (!bSilentMode)
                        {
                            Logger.Debug(this, "[OnFrameworkMessageEx] Group="+ Group + " do QuoteAPI Connect");
                            Connect(_tradeApi);
                        }
                        else 
                        {
                            Logger.Debug(this, "[OnFrameworkMessageEx] Group=" + Group + " bSilentMode=" + bSilentMode + " --> do not connect");
                        }

                        // The advanced API connect starts at least 100 ms after the trade API
                        // Connect call has returned.
                        Thread.Sleep(100);

                        if (_tradeAdvAPI != null)
                        {
                            Logger.Debug(this, "[OnFrameworkMessageEx] Group=" + Group + " do TradeAdvAPI Connect");

                            // The connect result code is logged at info level together with
                            // _systemName_.
                            int result = _tradeAdvAPI.Connect(Func.GetAppGlobalPermanentData(GET_TCHOSTADDRESS, ".").ToString(), _systemName_);
                            _logManager.Info(string.Format("[{0}] TCTradeAdvAPI Connect result[{0}], {1}", result, _systemName_));
                        }
                        else 
                        {
                            Logger.Debug(this, "[OnFrameworkMessageEx] Group=" + Group + " _tradeAdvAPI is null");
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
        }

        /// <summary>
        /// Loads the report with the given ID into the item from GetReportItem and returns unless
        /// GetReportData returns 1. Otherwise it writes every field to one debug log line. Nothing
        /// is stored or forwarded here.
        /// </summary>
        private void _tradeApi_OnExecutionReport(string strReportID)
        {
            TCTradeWrapperAPILib.RPTExecutionReport RptItem = GetReportItem();
            if (_tradeApi.GetReportData(0, strReportID, RptItem) != 1)
            {
                return;
            }

            string spreadType = RptItem.GetItemData("SpreadType");
            // A blank SpreadType is logged as "0".
            if (spreadType == "")
            {
                spreadType = "0";
            }

            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAPI_OnExecutionReport] " +
                "●ReportID=" + RptItem.ReportID +
                " ●OrderID=" + RptItem.OrderID +
                " ●BrokerID=" + RptItem.BrokerID +
                " ●Account=" + RptItem.Account +
                " ●Symbol=" + RptItem.Symbol +
                " ●SymbolA=" + RptItem.SymbolA +
                " ●SymbolB=" + RptItem.SymbolB +
                " ●Price=" + RptItem.Price +
                " ●StopPrice=" + RptItem.StopPrice +
                " ●AvgPrice=" + RptItem.AvgPrice +
                " ●Side=" + RptItem.Side +
                " ●OrderType=" + RptItem.OrderType +
                " ●OrderQty=" + RptItem.OrderQty +
                " ●OriginalQty=" + RptItem.OriginalQty +
                " ●SendQty=" + RptItem.GetItemData("SendQty") +
                " ●CumQty=" + RptItem.CumQty +
                " ●LeavesQty=" + RptItem.LeavesQty +
                " ●TransactDate=" + RptItem.TransactDate +
                " ●TransactTime=" + RptItem.TransactTime +
                " ●ExecType=" + RptItem.ExecType +
                " ●ExecTypeText=" + RptItem.ExecTypeText +
                " ●ErrorCode=" + RptItem.ErrorCode +
                " ●TimeInForce=" + RptItem.TimeInForce +
                " ●PositionEffect=" + RptItem.PositionEffect +
                " ●TouchPrice=" + RptItem.GetItemData("TouchPrice") +
                " ●TouchCondition=" + RptItem.TouchCondition +
                " ●TrailingAmount=" + RptItem.TrailingAmount +
                " ●TriggeredPrice=" + RptItem.TriggeredPrice +
                " ●SlicedType=" + RptItem.GetItemData("SlicedType") +
                " ●UserKey1=" + RptItem.UserKey1 +
                " ●UserKey2=" + RptItem.UserKey2 +
                " ●UserKey3=" + RptItem.UserKey3 +
                " ●SpreadType=" + spreadType +
                " ●SetPRIADJ=" + RptItem.GetItemData("SetPRIADJ")
                );
        }
        #region Report Requests

        /// <summary>
        /// Fills are kept in a two-level map: account key, then ReportID. A later fill with the
        /// same ReportID for the same account replaces the earlier one. AcquireWriterLock(-1) waits
        /// without a timeout.
        /// </summary>
        private void StoreFilledReport(FilledReport filled)
        {
            try
            {
                string key = filled.ToAccountKey();
                string reportId = filled.ReportID;
                _FillReportLock.AcquireWriterLock(-1);
                if (!_filledReports.ContainsKey(key))
                {
                    _filledReports[key] = new Dictionary<string, FilledReport>();
                }

                _filledReports[key][reportId] = filled;
            }
            finally
            {
                _FillReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Stores an execution report under ToReportKey, or under ReportID when that key is empty;
        /// a report with neither is dropped. Four structures are updated under the same lock: the
        /// per-account map, the global map, and the per-account and global key lists. The
        /// per-account map and list are created together, so they always cover the same accounts.
        /// </summary>
        private void StoreExecutionReport(ExecutionReport execution)
        {
            try
            {
                string accountKey = execution.ToAccountKey();
                string reportKey = execution.ToReportKey(); ;//orderId*clOrderID
                if (string.IsNullOrEmpty(reportKey))
                {
                    reportKey = execution.ReportID;
                }

                if (string.IsNullOrEmpty(reportKey))
                {
                    return;
                }

                _ExecReportLock.AcquireWriterLock(-1);
                if (!_executionReport.ContainsKey(accountKey))
                {
                    _executionReport[accountKey] = new Dictionary<string, ExecutionReport>();
                    _executionReport_list[accountKey] = new List<string>();
                }

                if (_executionReport[accountKey].ContainsKey(reportKey))
                {
                    _executionReport[accountKey][reportKey] = execution;
                }
                else
                {
                    _executionReport[accountKey].Add(reportKey, execution);
                }
                _executionReport_all[reportKey] = execution;
                // Removing and then re-adding the key moves a re-reported order to the end. Each
                // list therefore holds each key once, ordered by most recent update. For example,
                // [A,B] updated with A becomes [B,A].
                _executionReport_list[accountKey].Remove(reportKey);
                _executionReport_list[accountKey].Add(reportKey);


                _executionReport_list_all.Remove(reportKey);
                _executionReport_list_all.Add(reportKey);
            }
            finally
            {
                // The lock is acquired only after the key checks. An early return runs this
                // finally without holding the lock, and releasing an unheld ReaderWriterLock
                // throws, so the release is guarded.
                if (_ExecReportLock.IsWriterLockHeld) _ExecReportLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Uses the same keying as StoreExecutionReport but keeps only a global map and a
        /// recency-ordered key list, with no per-account partition.
        /// </summary>
        private void StoreSpreadReport(SpreadReport spreadReport)
        {
            try
            {
                string reportKey = spreadReport.ToReportKey(); ;//orderId*clOrderID
                if (string.IsNullOrEmpty(reportKey))
                {
                    reportKey = spreadReport.ReportID;
                }

                if (string.IsNullOrEmpty(reportKey))
                {
                    return;
                }

                _SpreadReportLock.AcquireWriterLock(-1);

                _spreadReport_all[reportKey] = spreadReport;
                _spreadReport_list_all.Remove(reportKey);
                _spreadReport_list_all.Add(reportKey);
            }
            finally
            {
                if (_SpreadReportLock.IsWriterLockHeld) _SpreadReportLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Routes a position into one of five maps according to iUpdateType. Existing entries are
        /// merged in place with update, and the method returns the cached instance, which may not
        /// be the argument. It returns null for "warn" rows, rows that fail the guard, unknown
        /// accounts, exceptions, and the validation after the lock.
        /// </summary>
        private Position StorePosition(Position position)
        {
            Position result = null;
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                string key = position.ToAccountKey();
                string poKey = position.Key;
                // && binds tighter than ||. Spread-position updates therefore pass this guard even
                // when the account or symbol is empty, while every other type needs both.
                if (!Utility.IsNullOrEmpty(position.AccountID) && !Utility.IsNullOrEmpty(position.Symbol) ||
                    position.iUpdateType == (int)I4Define.I4Request.QueryPositionSpr)
                {
                    // Rows whose exchange is "warn" are discarded. The finally still releases the
                    // writer lock.
                    if (position.Exchange == "warn") { return result; }

                    string broker_acc = position.BrokerID + "-" + position.AccountID;
                    if (position.iUpdateType == (int)I4Define.I4Request.QueryStrategyPosition)
                    {
                        // Strategy positions are grouped by AccountID alone rather than by the
                        // account key.
                        key = position.AccountID;
                        if (!_strategypositions.ContainsKey(key))
                        {
                            _strategypositions[key] = new Dictionary<string, Position>();
                        }
                        if (_strategypositions[key].ContainsKey(poKey))
                        {
                            _strategypositions[key][poKey].update(position);
                        }
                        else
                        {
                            _strategypositions[key].Add(poKey, position);
                        }
                        result = _strategypositions[key][poKey];
                    }
                    else if (position.iUpdateType == (int)I4Define.I4Request.QueryPositionSpr)
                    {
                        // Spread positions are keyed only by position key, and a newer one
                        // replaces the older one instead of being merged.
                        _spreadpositions[poKey] = position;
                        result = _spreadpositions[poKey];
                    }
                    else if (position.iUpdateType == (int)I4Define.I4Request.QuerySimPosition)
                    {
                        // Simulated positions use an "account:symbol" key. For example, account
                        // "A1" with symbol "S1" gives "A1:S1", and after the merge the stored
                        // entry's Symbol is overwritten with "A1:S1".
                        key = string.Format("{0}:{1}", position.AccountID, position.Symbol);
                        if (!_simPositions.ContainsKey(key))
                        {
                            _simPositions[key] = new SimPosition();
                        }

                        ((Position)_simPositions[key]).update(position);
                        ((Position)_simPositions[key]).Symbol = key;
                        result = _simPositions[key];
                    }
                    else if (_accounts.ContainsKey(broker_acc))
                    {
                        if (position.iUpdateType == (int)I4Define.I4Request.QueryGrpAccPositions)
                        {
                            if (!_grpacctpositions.ContainsKey(key))
                            {
                                _grpacctpositions[key] = new Dictionary<string, Position>();
                            }

                            if (_grpacctpositions[key].ContainsKey(poKey))
                            {
                                _grpacctpositions[key][poKey].update(position);
                            }
                            else
                            {
                                _grpacctpositions[key].Add(poKey, position);
                            }
                            result = _grpacctpositions[key][poKey];
                        }
                        else
                        {
                            if (!_positions.ContainsKey(key))
                            {
                                _positions[key] = new Dictionary<string, Position>();
                            }

                            if (_positions[key].ContainsKey(poKey))
                            {
                                _positions[key][poKey].update(position);
                            }
                            else
                            {
                                // A new entry stores the passed instance itself, so later updates
                                // for the same key change that object.
                                _positions[key][poKey] = position;
                            }
                            result = _positions[key][poKey];
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                result = null;
            }
            finally
            {
                _PositionLock.ReleaseWriterLock();
            }

            // Validation after the lock, for every type except spread positions. It returns null
            // when the cached entry lacks an account or symbol, or has a symbol starting "TC.O"
            // with an empty StrikeString. The entry has already been stored, so it stays in the
            // cache even though null is returned.
            if (result != null && position.iUpdateType != (int)I4Define.I4Request.QueryPositionSpr)
            {
                if (Utility.IsNullOrEmpty(result.AccountID) || Utility.IsNullOrEmpty(result.Symbol) ||
                ((result.Symbol.StartsWith("TC.O") && string.IsNullOrEmpty(result.StrikeString))))
                {
                     return null;
                }
            }
            return result;
        }
        /// <summary>
        /// Shares _positions with StorePosition's regular branch but appends OptCombID to the
        /// position key. For example, key "K" with combination ID "7" gives "K,7", so combination
        /// entries never collide with plain entries under key "K". There is no routing by update
        /// type, and unknown accounts are ignored.
        /// </summary>
        private Position StoreCombPosition(Position position)
        {
            Position result = null;
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                string accId = position.BrokerID + "-" + position.AccountID;
                string key = position.ToAccountKey();
                string poKey = position.Key + "," + position.OptCombID;
                if (!Utility.IsNullOrEmpty(position.AccountID) && !Utility.IsNullOrEmpty(position.Symbol))
                {
                    if (position.Exchange == "warn") { return result; }

                    if (_accounts.ContainsKey(accId))
                    {
                        if (!_positions.ContainsKey(key))
                        {
                            _positions[key] = new Dictionary<string, Position>();
                        }

                        if (_positions[key].ContainsKey(poKey))
                        {
                            _positions[key][poKey].update(position);
                        }
                        else
                        {
                            _positions[key][poKey] = position;
                        }
                        result = _positions[key][poKey];
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                result = null;
            }
            finally
            {
                _PositionLock.ReleaseWriterLock();
            }

            if (result != null)
            {
                if (Utility.IsNullOrEmpty(result.AccountID) || Utility.IsNullOrEmpty(result.Symbol) ||
                ((result.Symbol.StartsWith("TC.O") && string.IsNullOrEmpty(result.StrikeString))))
                {
                    return null;
                }
            }
            return result;
        }
        /// <summary>
        /// Margins are kept by account key, then margin key. The cache holds the result of
        /// balMargin.clone() rather than the argument, and an existing entry is merged with update.
        /// The method returns the cached entry, or null after an exception.
        /// </summary>
        private BalanceMargin StoreMargin(BalanceMargin balMargin)
        {
            BalanceMargin result = null;
            try
            {
                string key = balMargin.ToAccountKey();
                string mKey = balMargin.Key;
                _MarginLock.AcquireWriterLock(-1);
                if (!_balMargins.ContainsKey(key))
                {
                    _balMargins[key] = new Dictionary<string, BalanceMargin>();
                }

                if (_balMargins[key].ContainsKey(mKey))
                {
                    _balMargins[key][mKey].update(balMargin.clone() as BalanceMargin);
                }
                else
                {
                    _balMargins[key].Add(mKey, balMargin.clone() as BalanceMargin);
                }
                result = _balMargins[key][mKey];
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                result = null;
            }
            finally
            {
                _MarginLock.ReleaseWriterLock();
            }

            return result;
        }
        /// <summary>
        /// Follows the same clone-and-merge pattern as StoreMargin for hedge pools, keyed by
        /// account key and then hedge key. It returns null after an exception.
        /// </summary>
        private HedgePool StoreHedgePool(HedgePool hedgePool)
        {
            HedgePool result = null;
            try
            {
                string key = hedgePool.ToAccountKey();
                string hdKey = hedgePool.Key;
                if (!_hedgePools.ContainsKey(key))
                {
                    _hedgePools[key] = new Dictionary<string, HedgePool>();
                }

                if (_hedgePools[key].ContainsKey(hdKey))
                {
                    _hedgePools[key][hdKey].update(hedgePool.clone() as HedgePool);
                }
                else
                {
                    _hedgePools[key].Add(hdKey, hedgePool.clone() as HedgePool);
                }
                result = _hedgePools[key][hdKey];
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                result = null;
            }

            return result;
        }
        /// <summary>
        /// Exercise data is append-only per account: every call adds an entry, so the same data
        /// stored twice appears twice.
        /// </summary>
        private void StoreExerciseData(ExerciseData data)
        {
            _ExerciseLock.AcquireWriterLock(-1);
            try
            {
                string key = data.ToAccountKey();
                if (!_exerciseDatas.ContainsKey(key))
                {
                    _exerciseDatas[key] = new List<ExerciseData>();
                }

                _exerciseDatas[key].Add(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                _ExerciseLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Combination report rows are appended per account, with no check for duplicates.
        /// </summary>
        private void StoreCombReportData(CombReportData data)
        {
            _CombReportLock.AcquireWriterLock(-1);
            try
            {
                string key = data.ToAccountKey();
                if (!_combReportDatas.ContainsKey(key))
                {
                    _combReportDatas[key] = new List<CombReportData>();
                }

                _combReportDatas[key].Add(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                _CombReportLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// isDetail selects the detail map or the summary map. Both are append-only per account and
        /// share one lock.
        /// </summary>
        private void StoreClosedPositionData(ClosedPositionData data, bool isDetail)
        {
            _ClosedPositionLock.AcquireWriterLock(-1);
            try
            {
                string key = data.ToAccountKey();
                if (isDetail)
                {
                    if (!_closedPositionDatas_detail.ContainsKey(key))
                    {
                        _closedPositionDatas_detail[key] = new List<ClosedPositionData>();
                    }
                    _closedPositionDatas_detail[key].Add(data);
                }
                else
                {
                    if (!_closedPositionDatas.ContainsKey(key))
                    {
                        _closedPositionDatas[key] = new List<ClosedPositionData>();
                    }
                    _closedPositionDatas[key].Add(data);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                _ClosedPositionLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Lock report rows are appended per account, with no check for duplicates.
        /// </summary>
        private void StoreLockReportData(LockReportData data)
        {
            _LockReportLock.AcquireWriterLock(-1);
            try
            {
                string key = data.ToAccountKey();
                if (!_lockReportDatas.ContainsKey(key))
                {
                    _lockReportDatas[key] = new List<LockReportData>();
                }

                _lockReportDatas[key].Add(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                _LockReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Runs only when OnPosition has subscribers. An empty account key selects every account's
        /// positions; any other key selects that account only, and an unknown key sends nothing.
        /// Symbols, when set, filters by symbol, and multi-leg positions are always skipped.
        /// Matches are collected under a reader lock, which is released before any event is raised,
        /// so handlers run outside the lock.
        /// </summary>
        private void ReplyPosition(PositionRequestCommand request)
        {
            try
            {
                if (OnPosition != null)
                {
                    string key = request.ToAccountKey();
                    Position po = null;

                    Dictionary<string, Position> dicTemp = new Dictionary<string, Position>();
                    List<string> list_key = new List<string>();

                    _PositionLock.AcquireReaderLock(-1);
                    try
                    {
                        if (ReportRequest.IsEmptyAccountAccountKey(key))
                        {
                            try
                            {
                                foreach (KeyValuePair<string, Dictionary<string, Position>> kp in _positions)
                                {
                                    foreach (KeyValuePair<string, Position> kp1 in kp.Value)
                                    {
                                        if (request.Symbols == null || request.Symbols.Contains(kp1.Value.Symbol))
                                        {
                                            po = kp1.Value;

                                            if (po != null && !po.IsMultiLegs)
                                            {
                                                // The dollar-greek text is refreshed on the cached
                                                // object before it is collected, so subscribers
                                                // receive the updated value.
                                                UpdateDollarGreeksString(po);

                                                list_key.Add(po.ToPositionKey());
                                                dicTemp.Add(po.ToPositionKey(), po);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }

                        }
                        else if (_positions.ContainsKey(key))
                        {
                            Dictionary<string, Position> dicPo = _positions[key];
                            try
                            {
                                foreach (KeyValuePair<string, Position> kp in dicPo)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(kp.Value.Symbol))
                                    {
                                        po = kp.Value;

                                        if (po != null && !po.IsMultiLegs)
                                        {
                                            UpdateDollarGreeksString(po);

                                            list_key.Add(po.ToPositionKey());
                                            dicTemp.Add(po.ToPositionKey(), po);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                    _PositionLock.ReleaseReaderLock();

                    if (list_key.Count > 0)
                    {
                        // Keys are sorted and then grouped by everything after their second '-'.
                        // For example, "B-A1-S1" groups under "S1" and "B-A1-X-Y" under "X-Y". A
                        // key with fewer than three parts falls into the "" group.
                        list_key.Sort();

                        Dictionary<string, List<string>> Dict1 = new Dictionary<string, List<string>>();

                        foreach (string komKey1 in list_key)
                        {
                            string[] z1 = komKey1.Split('-');
                            string z2 = "";
                            for (int j = 2; j < z1.Length; j++)
                            {
                                if (z2.Length > 0)
                                {
                                    z2 += "-";
                                }
                                z2 += z1[j];
                            }

                            if (!Dict1.ContainsKey(z2))
                            {
                                Dict1[z2] = new List<string>();
                            }
                            Dict1[z2].Add(komKey1);
                        }

                        foreach (string tempKey in Dict1.Keys)
                        {
                            List<string> tempList = Dict1[tempKey];
                            for (int i = 0; i < tempList.Count; i++)
                            {
                                string temp = tempList[i];

                                po = dicTemp[temp];

                                // Within each group, entries are raised in sorted order, and only
                                // the last one carries true. The flag therefore marks the end of a
                                // group, not the end of the whole reply.
                                if (i == tempList.Count - 1)
                                {
                                    if (OnPosition != null)
                                    {
                                        OnPosition(po, request.TxID, true);
                                    }
                                }
                                else
                                {
                                    if (OnPosition != null)
                                    {
                                        OnPosition(po, request.TxID, false);
                                    }
                                }
                            }
                        }

                        list_key.Clear();
                        dicTemp.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any stage, including the event handlers, are logged here with
                // _shortID and are not passed on to the caller.
                _logManager.Error(string.Format("[{0}] TCoreOrderService ReplyPosition :{1}", _shortID, ex.Message));
            }
        }
        #endregion
    }
}
