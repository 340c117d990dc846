/*
 * Implements the cancel, close-all and lock commands of the order service and the helpers they
 * rely on. Cancels ask the trade API for reports matching a broker@account@symbol key and cancel
 * each one by report ID. CloseAllPosition and LockNetPosition expand an account into one or more
 * position keys, copy each matching portfolio under the shared position reader lock, and then
 * build and send one OrderData per matching position through NewOrder. The limit price text on
 * those orders comes from SetFlatReversePriceByTradePreference, which reads two INI files through
 * GetTradePreferenceSetting. GetTCoreLog renders the trade API's report and order objects as
 * key:value text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Puzzle.Interfaces.Infrastructure;

using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows;
using System.Windows.Threading;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {

        /// <summary>
        /// Returns comma-separated "Key":value pairs for whichever of four trade API types obj
        /// turns out to be, tried in the order shown. Values are inserted unquoted and there are no
        /// enclosing braces, so the text is a fragment rather than a complete JSON object. If obj
        /// is null or of any other type, every cast yields null and the method returns "undefined".
        /// </summary>
        private string GetTCoreLog(object obj)
        {
            // An execution report is tried first. Its string ends with a trailing comma after
            // ErrorCode.
            TCTradeWrapperAPILib.RPTExecutionReport rpt = obj as TCTradeWrapperAPILib.RPTExecutionReport;
            if (rpt != null)
                return string.Format(@"""ReportID"":{0}, ""Account"":{1}, ""BrokerID"":{2}, ""Symbol"":{3}, ""Side"":{4}, ""OriginalQty"":{5}, ""OrderQty"":{6}, ""Price"":{7}, ""OrderType"":{8}, ""PositionEffect"":{9}, ""TimeInForce"":{10}, ""UserKey2"":{11}, ""CumQty"":{12}, ""LeavesQty"":{13}, ""ExecType"":{14}, ""TransactDate"":{15}, ""TransactTime"":{16}, ""ExecTypeText"":{17}, ""FilledOrdersCount"":{18}, ""OrderResult"":{19}, ""OrderID"":{20},  ""ErrorCode"":{21},",
    rpt.ReportID,
    rpt.Account,
    rpt.BrokerID,
    rpt.Symbol,
    rpt.Side,
    rpt.OriginalQty,
    rpt.OrderQty,
    rpt.Price,
    rpt.OrderType,
    rpt.PositionEffect,
    rpt.TimeInForce,
    rpt.UserKey2,
    rpt.CumQty,
    rpt.LeavesQty,
    rpt.ExecType,
    rpt.TransactDate,
    rpt.TransactTime,
    rpt.ExecTypeText,
    rpt.FilledOrdersCount,
    rpt.OrderResult,
    rpt.OrderID,
    rpt.ErrorCode
);
            // A fill report lists the matched price and quantity instead of the order and leaves
            // quantities.
            TCTradeWrapperAPILib.RptFilledOrder rptFilledOrder = obj as TCTradeWrapperAPILib.RptFilledOrder;
            if (rptFilledOrder != null)
                return string.Format(@"""ReportID"":{0}, ""Account"":{1}, ""BrokerID"":{2}, ""Symbol"":{3}, ""Side"":{4}, ""OrderID"":{5}, ""MatchedPrice"":{6}, ""MatchedQty"":{7}, ""PositionEffect"":{8}, ""TransactDate"":{9}, ""TransactTime"":{10}, ""UserKey2"":{11}, ""TradeType"":{12}, ""ExCode"":{13}",
    rptFilledOrder.ReportID,
    rptFilledOrder.Account,
    rptFilledOrder.BrokerID,
    rptFilledOrder.Symbol,
    rptFilledOrder.Side,
    rptFilledOrder.OrderID,
    rptFilledOrder.MatchedPrice,
    rptFilledOrder.MatchedQty,
    rptFilledOrder.PositionEffect,
    rptFilledOrder.TransactDate,
    rptFilledOrder.TransactTime,
    rptFilledOrder.UserKey2,
    rptFilledOrder.TradeType,
    rptFilledOrder.ExCode
);
            // The futures/options new-order object includes PositionEffect, which the stock
            // variant below does not.
            var noo = obj as TCTradeWrapperAPILib.NOPFutOpt;
            if (noo != null)
                return string.Format(@"""BrokerID"":{0}, ""Account"":{1}, ""Symbol"":{2}, ""Price"":{3}, ""Side"":{4}, ""TimeInForce"":{5}, ""OrderType"":{6}, ""OrderQty"":{7}, ""PositionEffect"":{8}, ""ExtCommands"":{9}, ""UserKey1"":{10}, ""UserKey2"":{11}, ""UserKey3"":{12}, ""SlicedType"":{13},",
    noo.BrokerID,
    noo.Account,
    noo.Symbol,
    noo.Price,
    noo.Side,
    noo.TimeInForce,
    noo.OrderType,
    noo.OrderQty,
    noo.PositionEffect,
    noo.ExtCommands,
    noo.UserKey1,
    noo.UserKey2,
    noo.UserKey3,
    noo.SlicedType
);
            // The stock new-order object has the same fields except PositionEffect, and SlicedType
            // appears earlier in the output.
            var nos = obj as TCTradeWrapperAPILib.NOPStock;
            if (nos != null)
                return string.Format(@"""BrokerID"":{0}, ""Account"":{1}, ""Symbol"":{2}, ""Price"":{3}, ""Side"":{4}, ""TimeInForce"":{5}, ""OrderType"":{6}, ""OrderQty"":{7}, ""SlicedType"":{8}, ""ExtCommands"":{9}, ""UserKey1"":{10}, ""UserKey2"":{11}, ""UserKey3"":{12}, ",
    nos.BrokerID,
    nos.Account,
    nos.Symbol,
    nos.Price,
    nos.Side,
    nos.TimeInForce,
    nos.OrderType,
    nos.OrderQty,
    nos.SlicedType,
    nos.ExtCommands,
    nos.UserKey1,
    nos.UserKey2,
    nos.UserKey3
);

            // Reached for null input and for any object that is none of the four types above.
            return "undefined";
        }

        #region == Command Function ==

        #region[==CancelMarketOrder==]
        /// <summary>
        /// Cancels every report the trade API returns for selector 4 and the given broker, account
        /// and symbol, passing no extra commands to CancelOrder.
        /// </summary>
        public void CancelLastOne(string brokerID, string account, string symbol)
        {
            try
            {
                // A fresh report collection, which GetReportData then fills.
                var rpts = new TCTradeWrapperAPILib.RPTReports();
                // The lookup key joins the three identifiers with '@'. For example, broker B1,
                // account A1 and symbol S give "B1@A1@S".
                string tmpKey = string.Format("{0}@{1}@{2}", brokerID, account, symbol);
                // The selector value is passed through unchanged, and rpts is filled in place by
                // the call.
                _tradeApi.GetReportData(4, tmpKey, rpts);
                for (int i = 0; i < rpts.Count; i++)
                {
                    string reportID = rpts.GetReportID(i);
                    // Each report is cancelled in turn. If one cancel throws, the loop stops, the
                    // cancels already sent stay sent, and the exception is logged below.
                    CancelOrder(reportID, "");
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
        }
        #endregion

        #region[==CancelAllMarketOrder==]
        /// <summary>
        /// Same flow as CancelLastOne, but uses selector 5 and sends each cancel with a
        /// flow-control extra command.
        /// </summary>
        public void CancelAllOrders(string brokerID, string account, string symbol)
        {
            try
            {
                var rpts = new TCTradeWrapperAPILib.RPTReports();
                string tmpKey = string.Format("{0}@{1}@{2}", brokerID, account, symbol);
                _tradeApi.GetReportData(5, tmpKey, rpts);
                for (int i = 0; i < rpts.Count; i++)
                {
                    string reportID = rpts.GetReportID(i);
                    // The extra command string is handed to CancelOrder for every report, so all
                    // cancels in this batch carry the same flow-control setting.
                    CancelOrder(reportID, "FlowControl;FitOrderFreq=1");
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
        }
        #endregion

        #region GetTradePreferenceSetting
        /// <summary>
        /// Looks up one trade-preference value for a symbol. The user file TradePreference.ini is
        /// checked first and TradePreference_default.ini second. Any failure, such as a short
        /// symbol or a missing default section, is logged and yields the empty string. Both files
        /// are reread on every call, and nothing found here is cached.
        /// </summary>
        public string GetTradePreferenceSetting(string symbol, string key)
        {
            string str = "";
            try
            {
                string sym = "";

                // The section name is the first three dot-separated parts. For example, a symbol
                // "TC.F.X.Y" gives "TC.F.X". Fewer than three parts throws
                // IndexOutOfRangeException, which the catch below turns into "".
                string[] StringList = symbol.Split('.');
                sym = StringList[0] + "." + StringList[1] + "." + StringList[2];

                // The default file is parsed into section → key → value. If the file is missing,
                // settingListDefault stays empty, and the lookup at the end then throws and
                // returns "".
                string tradePreference = Prop.AppManagerPath + "TradePreference_default.ini";
                string[] KeyList;
                Dictionary<string, string> keySetting = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> settingListDefault = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, Dictionary<string, string>> settingList;
                if (File.Exists(tradePreference))
                {
                    string[] sections = TCoreAPI.Util.ReadSections(tradePreference);
                    if (sections != null)
                    {
                        foreach (string Section in sections.ToList())
                        {
                            KeyList = TCoreAPI.Util.ReadKeys(Section, tradePreference);
                            if (KeyList != null)
                            {
                                keySetting = new Dictionary<string, string>();
                                foreach (string Key in KeyList.ToList())
                                {
                                    // A repeated key within a section keeps the last value read,
                                    // because the dictionary indexer overwrites.
                                    keySetting[Key] = TCoreAPI.Util.ReadValue(Section, Key, tradePreference, "");
                                }
                                settingListDefault[Section] = keySetting;
                            }
                        }
                    }
                }


                // The user file is parsed the same way into a separate dictionary, so its sections
                // can override the defaults section by section.
                tradePreference = Prop.AppManagerPath + "TradePreference.ini";
                settingList = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(tradePreference))
                {
                    string[] sections = TCoreAPI.Util.ReadSections(tradePreference);
                    if (sections != null)
                    {
                        foreach (string Section in sections.ToList())
                        {
                            KeyList = TCoreAPI.Util.ReadKeys(Section, tradePreference);
                            if (KeyList != null)
                            {
                                keySetting = new Dictionary<string, string>();
                                foreach (string Key in KeyList.ToList())
                                {
                                    keySetting[Key] = TCoreAPI.Util.ReadValue(Section, Key, tradePreference, "");
                                }
                                settingList[Section] = keySetting;
                            }
                        }
                    }
                }


                keySetting = new Dictionary<string, string>();
                // The category fallback depends only on the default file. If the defaults have an
                // exact section for the symbol, sym stays exact even when the user file holds only
                // a FUTURE/OPTION/STOCK section, and that user section is then not consulted.
                if (!settingListDefault.ContainsKey(sym))
                {
                    // The futures and options prefixes are matched without a trailing dot, while
                    // the stock prefix includes one. A symbol matching none of the three keeps its
                    // three-part name.
                    if (symbol.StartsWith("TC.F"))
                    {
                        sym = "FUTURE";
                    }
                    else if (symbol.StartsWith("TC.O"))
                    {
                        sym = "OPTION";
                    }
                    else if (symbol.StartsWith("TC.S."))
                    {
                        sym = "STOCK";
                    }

                }


                keySetting = new Dictionary<string, string>();
                // A user section wins when it has a non-empty value for key. The two injected
                // defaults only change this per-call dictionary and are never written back to the
                // file.
                if (settingList.ContainsKey(sym))
                {
                    keySetting = settingList[sym];
                    if (!keySetting.ContainsKey("THEORY_PL_PRICE_TYPE"))
                    {
                        keySetting["THEORY_PL_PRICE_TYPE"] = "0";
                    }
                    if (!keySetting.ContainsKey("POSITION_EFFECT"))
                    {
                        keySetting["POSITION_EFFECT"] = "1";//平倉模式-可選:0覆蓋、1平倉
                    }
                    // A key that is absent leaves str empty, and a key present with an empty value
                    // does too, so both cases fall through to the defaults.
                    if (keySetting.ContainsKey(key))
                    {
                        str = keySetting[key];
                    }

                }
                // The default section is used whenever the user lookup produced nothing. For
                // example, a user section with FLAT_TICK= (empty) still yields the default file's
                // FLAT_TICK.
                if (String.IsNullOrEmpty(str))
                {
                    // Throws KeyNotFoundException when the defaults have no section named sym. The
                    // catch logs it, and the method returns "".
                    keySetting = settingListDefault[sym];
                    if (!keySetting.ContainsKey("THEORY_PL_PRICE_TYPE"))
                    {
                        keySetting["THEORY_PL_PRICE_TYPE"] = "0";
                    }
                    if (!keySetting.ContainsKey("POSITION_EFFECT"))
                    {
                        keySetting["POSITION_EFFECT"] = "1";//平倉模式-可選:0覆蓋、1平倉
                    }
                    if (keySetting.ContainsKey(key))
                    {
                        str = keySetting[key];
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

            // Callers compare the result against exact strings such as "0", "1" and "2", so ""
            // never matches any option.
            return str;
        }

        /// <summary>
        /// Builds the DisplayPrice text for a close or reverse order. Market orders are left
        /// unchanged. Other non-market types get "LAST". Limit orders may instead get a
        /// BID/ASK/LAST base plus a signed tick offset taken from trade preferences.
        /// </summary>
        private void SetFlatReversePriceByTradePreference(OrderData ord, string symbol, string key)
        {
            //取價格
            if (ord.OrderType != OrderType.Market)
            {
                // This is the value non-limit, non-market orders keep. It is also the fallback for
                // limit orders when the preference is disabled.
                ord.DisplayPrice = "LAST";
                if (ord.OrderType == OrderType.Limit)
                {

                    // Only the keys "FLAT" and "REVERSE" can enable the preference. Any other key
                    // leaves enable at "0", so the price stays "LAST" with no tick suffix.
                    string enable = "0";
                    if (key == "FLAT")
                    {
                        enable = Func.GetAppGlobalPermanentData("EnableTradePreferenceFlat", "0", false);
                    }
                    else if (key == "REVERSE")
                    {
                        enable = Func.GetAppGlobalPermanentData("EnableTradePreferenceReverse", "0", false);
                    }
                    if (enable == "1")
                    {

                        string PricePicker = "";
                        // Reads the <key>_PRICE setting, for example FLAT_PRICE. "0" selects the
                        // price on the side the order trades against, "1" selects last, and "2"
                        // selects the order's own side. Any other value keeps "LAST".
                        PricePicker = GetTradePreferenceSetting(symbol, key + "_PRICE");
                        if (PricePicker == "0")
                        {
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice = "BID";
                            }
                            else
                            {
                                ord.DisplayPrice = "ASK";
                            }
                        }
                        else if (PricePicker == "1")
                        {
                            ord.DisplayPrice = "LAST";
                        }
                        else if (PricePicker == "2")
                        {
                            // Option "2" mirrors option "0": a sell uses ASK and a buy uses BID.
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice = "ASK";
                            }
                            else
                            {
                                ord.DisplayPrice = "BID";
                            }
                        }

                        // Three separate preference lookups follow, and each one rereads both INI
                        // files.
                        string tick = "0";
                        tick = GetTradePreferenceSetting(symbol, key + "_TICK");
                        // When ticks are enabled, sells subtract and buys add. For example, a sell
                        // with PRICE "0", TICK_ENABLE "1" and TICK "2" gives "BID-2T", and a buy
                        // with the same settings gives "ASK+2T".
                        if (GetTradePreferenceSetting(symbol, key + "_TICK_ENABLE") == "1")
                        {
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice = ord.DisplayPrice + "-" + tick + "T";
                            }
                            else
                            {
                                ord.DisplayPrice = ord.DisplayPrice + "+" + tick + "T";
                            }
                        }
                        else
                        {
                            // With ticks disabled, a zero offset is still appended, so the text
                            // always ends in a "T" suffix once the preference is enabled. For
                            // example, a buy with PRICE "1" gives "LAST+0T".
                            ord.DisplayPrice = ord.DisplayPrice + "+" + "0" + "T";
                        }
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Sends closing orders for every position in symbol under the account, or under its
        /// sub-accounts when the account is an aggregate. It returns 1 after sending
        /// futures/options close orders for a single position key, and 0 when the user declines the
        /// confirmation dialog. Every other path returns -1, including the stock path, multiple
        /// keys, no matching position and errors.
        /// </summary>
        public int CloseAllPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Default, TimeInForce timeInForce = TimeInForce.Default, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0) _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Start list_sub_broker_acc={1}", _shortID, string.Join(",", list_sub_broker_acc)));
            try
            {
                // The third dot-separated part of the symbol is used in the position key format. A
                // symbol with fewer than three parts throws, which is logged below, and the method
                // returns -1.
                string strSymbol = symbol.Split('.')[2];
                // An account not present in _accounts leaves the key list empty, so nothing is
                // closed and the method returns -1.
                string account_key = string.Format("{0}-{1}", brokerID, account);
                List<string> alPositions_Acc_Key = new List<string>();
                if (_accounts.ContainsKey(account_key))
                {
                    // An aggregate account contributes one position key per sub-account. Any other
                    // account contributes exactly one key.
                    if (_accounts[account_key].AccountGroupType == AccountGroupType.Aggregate)
                    {
                        foreach (SubAccount subAcc in _accounts[account_key].SubAccounts)
                        {
                            string pos_acc_key = string.Format(PuzzleConstant.AccountKeyFormat, strSymbol, subAcc.BrokerId, subAcc.AccountId);
                            alPositions_Acc_Key.Add(pos_acc_key);
                        }
                    }
                    else
                    {
                        string pos_acc_key = string.Format(PuzzleConstant.AccountKeyFormat, strSymbol, brokerID, account);
                        alPositions_Acc_Key.Add(pos_acc_key);
                    }
                }
                //防止有二次詢問,判斷是否為第一次詢問
                bool isFirstPopMsg = true;
                foreach (var portfolio_acc_key in alPositions_Acc_Key)
                {
                    //應該要判斷子帳號是否要做平倉的判斷
                    bool DO_Close_Pos_Acc = true;
                    // With a filter list, a key is processed only if it contains one of the
                    // entries as a substring. A null or empty list processes every key.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        DO_Close_Pos_Acc = false;
                        foreach (string sub_broker_acc in list_sub_broker_acc)
                        {
                            if (portfolio_acc_key.Contains(sub_broker_acc))
                            {
                                DO_Close_Pos_Acc = true;
                                break;
                            }
                        }
                    }
                    if (DO_Close_Pos_Acc)
                    {
                        Dictionary<string, Position> portfolio = new Dictionary<string, Position>();
                        // An infinite timeout is used. On the missing-key path the lock is
                        // released before continue, so the release after the catch is not reached
                        // twice.
                        _PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            if (!_positions.ContainsKey(portfolio_acc_key))
                            {
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                            _positions.TryGetValue(portfolio_acc_key, out portfolio);
                            portfolio = new Dictionary<string, Position>(portfolio);

                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _PositionLock.ReleaseReaderLock();

                        // A copy of the dictionary taken under the lock is iterated after the lock
                        // is released, so a writer changing the shared dictionary does not affect
                        // this loop.
                        foreach (Position pl in portfolio.Values)
                        {
                            if (pl != null && pl.Symbol == symbol)
                            {
                                var ord = new OrderData();
                                try
                                {
                                    // objParam is parsed from its ToString text. If parsing fails,
                                    // or the result is not a JSON object, the exception is traced
                                    // and the order goes out without UserKey3.
                                    if (objParam != null)
                                    {
                                        var objParam1 = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                        if (objParam1["UserKey3"] != null)
                                        {
                                            ord.UserKey3 = objParam1["UserKey3"].ToString();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                                ord.AccountId = pl.AccountID;
                                ord.BrokerId = pl.BrokerID;
                                ord.Exchange = pl.Exchange;
                                ord.Symbol = pl.Symbol;
                                ord.OrderAction = OrderAction.NewOrder;
                                // If either argument is Default, both are replaced: the type
                                // becomes Limit and the time in force is taken from the order-type
                                // matrix. A caller-supplied TimeInForce is therefore ignored
                                // whenever orderType is Default.
                                if ((orderType.Equals(OrderType.Default)) || (timeInForce == TimeInForce.Default))
                                {
                                    ord.OrderType = OrderType.Limit;
                                    ord.TimeInForce = TimeInForce.ROD;
                                    // The matrix string is upper-cased and split on ';'. The first
                                    // entry containing LIMIT decides the time in force. Within
                                    // that entry ROD is checked before IOC, and IOC before FOK.
                                    // For example, "market ioc;limit fok" yields FOK.
                                    string[] orderTypeMatrixArray = this._tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(';');
                                    for (int index = 0; index < orderTypeMatrixArray.Length; index++)
                                    {
                                        string oTypeStr = orderTypeMatrixArray[index];
                                        if (oTypeStr.IndexOf("LIMIT") != -1)
                                        {
                                            if (oTypeStr.IndexOf("ROD") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.ROD;
                                                break;
                                            }
                                            else if (oTypeStr.IndexOf("IOC") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.IOC;
                                                break;
                                            }
                                            else if (oTypeStr.IndexOf("FOK") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.FOK;
                                                break;
                                            }
                                            else
                                            {
                                                // A LIMIT entry that names none of the three stops
                                                // the search and keeps ROD. If no entry contains
                                                // LIMIT at all, ROD is also kept.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    ord.OrderType = orderType;
                                    ord.TimeInForce = timeInForce;
                                }
                                // Position lines are skipped entirely when
                                // GetNoMktTransByOrderMatrix returns false for the prepared order.
                                ord.OpenClose = OpenCloseType.CloseAll;
                                if (this.GetNoMktTransByOrderMatrix(ord))
                                {
                                    ord.SymbolType = pl.SymbolType;
                                    bool DialogResult = true;
                                    // The confirmation dialog is considered only for the first
                                    // position reaching this point in the call. Later positions
                                    // skip it, and their local DialogResult stays true.
                                    if (showCancelCloseWorkingMsg)
                                    {
                                        if (isFirstPopMsg)
                                        {
                                            isFirstPopMsg = false;
                                            // The dialog is skipped when the user setting file
                                            // holds anything but "0" for this flag. The flag
                                            // defaults to "0" when it is missing.
                                            if (TCoreAPI.Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8", 1024) == "0")
                                            {
                                                Action mainFunction = () => { };
                                                mainFunction = () =>
                                                {
                                                    TCoreAPI.DialogWindow w = new TCoreAPI.DialogWindow(false);
                                                    w.Height = 220;
                                                    w.txtBlock1.Text = Func.GetResource("CommonDialogMsg.4", "是否确定平仓？/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                    w.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                    w.checkBox.Visibility = Visibility.Visible;
                                                    w.Owner = Application.Current.MainWindow;
                                                    // A main window shorter than 100 pixels causes the
                                                    // dialog to be centred on the screen rather than
                                                    // placed by its owner.
                                                    if (Application.Current.MainWindow.ActualHeight < 100)
                                                    {
                                                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                    w.ShowDialog();
                                                    // Only an explicit false result cancels. A null
                                                    // result, such as closing the window without
                                                    // choosing, leaves DialogResult true, so the close
                                                    // proceeds.
                                                    if (w.DialogResult != null && w.DialogResult != true)
                                                    {
                                                        DialogResult = w.DialogResult.Value;
                                                    }
                                                    // Ticking the checkbox writes "1" to the flag, so
                                                    // future calls skip the dialog regardless of the
                                                    // button chosen.
                                                    if (w.checkBox.IsChecked == true)
                                                    {
                                                        TCoreAPI.Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm, "utf-8");
                                                    }
                                                };
                                                var dispatcher = Application.Current.Dispatcher;
                                                // The dialog runs on the UI dispatcher, and Wait
                                                // blocks this thread until the lambda finishes. That
                                                // guarantees DialogResult and the flag are set
                                                // before the check below.
                                                dispatcher.BeginInvoke(DispatcherPriority.Normal, mainFunction).Wait();
                                            }
                                        }
                                    }

                                    // A declined dialog returns 0 at once, so no positions are
                                    // closed for any account key.
                                    if (DialogResult)
                                    {
                                        // Stock positions are closed only from the long side, and
                                        // this path never returns 1.
                                        if (pl.Symbol.StartsWith("TC.S."))
                                        {
                                            // For example, LongAvailable 300 and WorkingShort 200
                                            // give a sell of 500. A sum of zero or below sends
                                            // nothing.
                                            int netQty = pl.LongAvailable + pl.WorkingShort;
                                            ord.ExtCommands = "CancelCloseWorking=2";
                                            if (netQty > 0)
                                            {
                                                ord.BSType = BSType.Sell;
                                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                                ord.OrderQty = Math.Abs(netQty);
                                                this.NewOrder(ord);
                                            }
                                        }
                                        else
                                        {
                                            bool hasLongPosition = false;
                                            bool hasShortPosition = false;
                                            int sumLongQty = pl.SumLongQty;
                                            int sumShortQty = pl.SumShortQty;
                                            //上海的組合倉要先排除，不然會報錯說該合約組合單無法直接平倉
                                            //如果有組合單，用 CloseAllPosition 平倉時必須先解除組合單後才能平倉
                                            if (pl.Symbol.Contains(".SSE.") || pl.Symbol.Contains(".SZSE."))
                                            {
                                                // Combination quantities are removed only for
                                                // symbols containing .SSE. or .SZSE. For example,
                                                // SumLongQty 5 with CombLongPosition 2 sells 3, and
                                                // a result of zero or below sends no long order.
                                                if (pl.CombLongPosition > 0)
                                                {
                                                    sumLongQty = sumLongQty - pl.CombLongPosition;
                                                }
                                                if (pl.CombShortPosition > 0)
                                                {
                                                    sumShortQty = sumShortQty - pl.CombShortPosition;
                                                }
                                            }

                                            if (sumLongQty > 0)
                                            {
                                                hasLongPosition = true;
                                            }
                                            if (sumShortQty > 0)
                                            {
                                                hasShortPosition = true;
                                            }
                                            if (hasLongPosition && hasShortPosition) // 如果購存有多倉又有空倉
                                            {
                                                // With both sides present, two orders go out from
                                                // the same OrderData instance. It is changed to Buy
                                                // and the short quantity, and its price is
                                                // recomputed, before the second NewOrder call.
                                                ord.ExtCommands = "CancelCloseWorking=1";
                                                ord.BSType = BSType.Sell;
                                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                                ord.OrderQty = sumLongQty;
                                                this.NewOrder(ord);
                                                ord.BSType = BSType.Buy;
                                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                                ord.OrderQty = sumShortQty;
                                                this.NewOrder(ord);
                                                // The early return happens only when a single
                                                // position key was built. With several keys the loop
                                                // continues, and the method ends with -1.
                                                if (alPositions_Acc_Key.Count == 1)
                                                    return 1;
                                            }
                                            else if (hasLongPosition) //如果購存只有多倉
                                            {
                                                ord.ExtCommands = "CancelCloseWorking=2";
                                                ord.BSType = BSType.Sell;
                                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                                ord.OrderQty = sumLongQty;
                                                this.NewOrder(ord);
                                                if (alPositions_Acc_Key.Count == 1)
                                                    return 1;
                                            }
                                            else if (hasShortPosition)  //如果購存只有空倉
                                            {
                                                ord.ExtCommands = "CancelCloseWorking=2";
                                                ord.BSType = BSType.Buy;
                                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                                ord.OrderQty = sumShortQty;
                                                this.NewOrder(ord);
                                                if (alPositions_Acc_Key.Count == 1)
                                                    return 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached only from the dialog, because DialogResult
                                        // starts true for every other position.
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Error {1}", _shortID, e.Message));
            }
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition End", _shortID));
            // Also returned after a successful stock close, or after closes across several
            // sub-account keys.
            return -1;
        }

        /// <summary>
        /// Sends an opening order against each position in symbol under the account or its
        /// aggregate sub-accounts. The order is on the opposite side and for the absolute quantity,
        /// so the net position is offset rather than closed. The expansion of accounts, the
        /// sub-account filter and the portfolio copy follow the same rules as CloseAllPosition. No
        /// dialog is shown, and nothing is returned.
        /// </summary>
        public void LockNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Default, TimeInForce timeInForce = TimeInForce.Default, object objParam = null, List<string> list_sub_broker_acc = null)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            try
            {
                // A symbol with fewer than three dot-separated parts throws here, and the
                // exception is logged below.
                string strSymbol = symbol.Split('.')[2];
                string account_key = string.Format("{0}-{1}", brokerID, account);
                List<string> alPositions_Acc_Key = new List<string>();
                if (_accounts.ContainsKey(account_key))
                {
                    if (_accounts[account_key].AccountGroupType == AccountGroupType.Aggregate)
                    {
                        foreach (SubAccount subAcc in _accounts[account_key].SubAccounts)
                        {
                            string pos_acc_key = string.Format(PuzzleConstant.AccountKeyFormat, strSymbol, subAcc.BrokerId, subAcc.AccountId);
                            alPositions_Acc_Key.Add(pos_acc_key);
                        }
                    }
                    else
                    {
                        string pos_acc_key = string.Format(PuzzleConstant.AccountKeyFormat, strSymbol, brokerID, account);
                        alPositions_Acc_Key.Add(pos_acc_key);
                    }
                }
                foreach (var portfolio_acc_key in alPositions_Acc_Key)
                {
                    //應該要判斷子帳號是否要做平倉的判斷
                    bool DO_Close_Pos_Acc = true;
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        DO_Close_Pos_Acc = false;
                        foreach (string sub_broker_acc in list_sub_broker_acc)
                        {
                            if (portfolio_acc_key.Contains(sub_broker_acc))
                            {
                                DO_Close_Pos_Acc = true;
                                break;
                            }
                        }
                    }
                    if (DO_Close_Pos_Acc)
                    {
                        Dictionary<string, Position> portfolio = new Dictionary<string, Position>();
                        _PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            if (!_positions.ContainsKey(portfolio_acc_key))
                            {
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                            _positions.TryGetValue(portfolio_acc_key, out portfolio);
                            // The copy lets the orders below be built without holding the reader
                            // lock.
                            portfolio = new Dictionary<string, Position>(portfolio);

                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _PositionLock.ReleaseReaderLock();
                        foreach (Position pl in portfolio.Values)
                        {
                            if (pl != null && pl.Symbol == symbol)
                            {
                                var ord = new OrderData();
                                try
                                {
                                    if (objParam != null)
                                    {
                                        var objParam1 = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                        if (objParam1["UserKey3"] != null)
                                        {
                                            ord.UserKey3 = objParam1["UserKey3"].ToString();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                                ord.AccountId = pl.AccountID;
                                ord.BrokerId = pl.BrokerID;
                                ord.Exchange = pl.Exchange;
                                ord.Symbol = pl.Symbol;
                                ord.OrderAction = OrderAction.NewOrder;
                                // The defaulting matches CloseAllPosition except that the type is
                                // Market and the matrix is searched for MARKET entries. Either
                                // Default argument again replaces both values.
                                if ((orderType.Equals(OrderType.Default)) || (timeInForce == TimeInForce.Default))
                                {
                                    ord.OrderType = OrderType.Market;
                                    ord.TimeInForce = TimeInForce.ROD;
                                    string[] orderTypeMatrixArray = this._tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(';');
                                    // For example, "limit rod;market ioc" yields Market with IOC.
                                    // An entry with MARKET but none of the three keeps ROD.
                                    foreach (string oTypeStr in orderTypeMatrixArray)
                                    {
                                        if (oTypeStr.IndexOf("MARKET") != -1)
                                        {
                                            if (oTypeStr.IndexOf("ROD") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.ROD;
                                                break;
                                            }
                                            else if (oTypeStr.IndexOf("IOC") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.IOC;
                                                break;
                                            }
                                            else if (oTypeStr.IndexOf("FOK") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.FOK;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    ord.OrderType = orderType;
                                    ord.TimeInForce = timeInForce;
                                }
                                // The order opens rather than closes, which is why it also carries
                                // a different CancelCloseWorking value than the close paths.
                                ord.OpenClose = OpenCloseType.Open;  //鎖一定為 Open
                                // Flat positions are skipped. Quantity carries a sign, so one
                                // value decides the side.
                                if (this.GetNoMktTransByOrderMatrix(ord) && pl.Quantity != 0)
                                {
                                    // For example, Quantity -3 produces a Buy of 3, and Quantity 4
                                    // produces a Sell of 4.
                                    if (pl.Quantity > 0)
                                        ord.BSType = BSType.Sell;
                                    else if (pl.Quantity < 0)
                                        ord.BSType = BSType.Buy;

                                    // With the defaulted Market type this leaves DisplayPrice
                                    // untouched. A price is set only when the caller passes a
                                    // non-market orderType.
                                    SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                    ord.SymbolType = pl.SymbolType;
                                    ord.ExtCommands = "CancelCloseWorking=4";
                                    ord.OrderQty = Math.Abs(pl.Quantity);

                                    if (ord.OrderQty != 0)
                                    {
                                        this.NewOrder(ord);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition Error {1}", _shortID, e.Message));
            }
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition End", _shortID));
        }
        #endregion

    }
}
