/*
 * Turns an account's net position in one symbol into a closing or reversing order, and forwards
 * extended-order, active-report and leaves-quantity requests to the order API and report store.
 * CloseNetPositionByQty and ReverseNetPosition share one path. They expand the broker account into
 * per-exchange account keys and copy each key's position map under _PositionLock. For each
 * matching position they build an OrderData on the opposite side, pick the order type and
 * time-in-force, check GetNoMktTransByOrderMatrix, may show a confirmation dialog on the WPF
 * dispatcher, and pass the order to NewOrder. QueryWorkingOrderQty and ClearLeavesQty both end by
 * resuming leavesqtyWorker.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;

namespace TCoreOrderService
{
    /// <summary>
    /// 帳戶管理的functionality，如帳號登入、登出等。
    /// </summary>
    public partial class TCoreOrderService : IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 平倉
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        /// <param name="qty"></param>
        public int CloseNetPositionByQty(string brokerID, string account, string symbol, int qty, OrderType orderType = OrderType.Unknow, TimeInForce timeInForce = TimeInForce.Unknow, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            // Returns 1 once a closing order has been sent and 0 when the user declines the
            // confirmation. It returns -1 when no order was sent or an exception reached the outer
            // catch.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty Start {1},{2},{3},{4}", _shortID, brokerID, account, symbol, qty));
            try
            {
                // The exchange is the third dot-separated segment of the symbol, so "A.B.C.D"
                // gives "C". A symbol with fewer than three segments throws here, and the call
                // ends in the outer catch with -1.
                String Exchange = symbol.Split(new char[] { '.' })[2];
                // Entries in _accounts are keyed by the broker ID and account ID joined with a
                // hyphen.
                string baAccount = string.Format("{0}-{1}", brokerID, account);
                List<string> list_account = new List<string>();

                #region 取得帳號集合
                // A broker account missing from _accounts leaves list_account empty, so no order
                // is sent and the method returns -1.
                if (_accounts.ContainsKey(baAccount))
                {
                    // A sub-account group expands to one key per sub-account. Each key uses that
                    // sub-account's own broker and account IDs with the exchange taken from the
                    // symbol. Any other group type yields a single key for the given broker and
                    // account.
                    if (_accounts[baAccount].AccountGroupType == AccountGroupType.SubAccount)
                    {
                        foreach (SubAccount sa in _accounts[baAccount].SubAccounts)
                        {
                            string account_key = string.Format(PuzzleConstant.AccountKeyFormat, Exchange, sa.BrokerId, sa.AccountId);
                            list_account.Add(account_key);
                        }
                    }
                    else
                    {
                        string account_key = string.Format(PuzzleConstant.AccountKeyFormat, Exchange, brokerID, account);
                        list_account.Add(account_key);
                    }
                }
                #endregion

                // Cleared on the first order that reaches the confirmation step, so the dialog is
                // considered at most once per call however many accounts are visited.
                bool bFirstCheckbox = true;

                #region 依照帳號及商品逐一送出平倉單
                foreach (string tmp_key in list_account)
                {
                    bool can_neworder = true;
                    // When a filter list is given, an account key is kept only if it contains at
                    // least one filter entry as a substring. A null or empty list keeps every key.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        can_neworder = false;
                        foreach (string tmp_cust_key in list_sub_broker_acc)
                        {
                            if (tmp_key.Contains(tmp_cust_key))
                            {
                                can_neworder = true;
                                break;
                            }
                        }
                    }

                    if (can_neworder == false)
                        continue;

                    Dictionary<string, Position> dict = new Dictionary<string, Position>();

                    // A timeout of -1 waits for the reader lock without limit.
                    _PositionLock.AcquireReaderLock(-1);
                    try
                    {
                        // This early exit releases the reader lock itself, because continue skips
                        // the release after the try block.
                        if (!_positions.ContainsKey(tmp_key))
                        {
                            _PositionLock.ReleaseReaderLock();
                            continue;
                        }
                        _positions.TryGetValue(tmp_key, out dict);
                        // The position map is copied while the lock is held. The loop below can
                        // then build and send orders without holding _PositionLock.
                        dict = new Dictionary<string, Position>(dict);
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                    _PositionLock.ReleaseReaderLock();

                    foreach (Position obj in dict.Values)
                    {
                        // Null entries are skipped. Only positions whose Symbol equals the
                        // requested symbol exactly, letter case included, go on to build an order.
                        if (obj != null)
                        {
                            // 未把此商品代碼全部轉大寫，用這方法測試
                            if (!(obj.Symbol == symbol))
                            {
                                continue;
                            }

                            OrderData ord = new OrderData();
                            try
                            {
                                // objParam is read as JSON object text, and only its UserKey3
                                // member is copied. A null objParam, or text that is not a JSON
                                // object, throws here. The catch writes to Trace and leaves
                                // UserKey3 unset without stopping the order.
                                JObject objUserParam = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                if (objUserParam["UserKey3"] != null)
                                {
                                    ord.UserKey3 = objUserParam["UserKey3"].ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            ord.AccountId = obj.AccountID;
                            ord.BrokerId = obj.BrokerID;
                            // The side is the opposite of the position side, so a long position is
                            // closed with a sell and a short one with a buy.
                            ord.BSType = (obj.BSType == BSType.Buy ? BSType.Sell : BSType.Buy);
                            ord.Exchange = obj.Exchange;
                            ord.Symbol = obj.Symbol;
                            ord.OrderAction = OrderAction.NewOrder;
                            // If either orderType or timeInForce is Unknow, both caller values are
                            // ignored. The order falls back to a limit order whose time-in-force
                            // comes from the order type matrix.
                            if (orderType == OrderType.Unknow || timeInForce == TimeInForce.Unknow)
                            {
                                ord.OrderType = OrderType.Limit;
                                ord.TimeInForce = TimeInForce.ROD;

                                // The matrix string is upper-cased and split on semicolons, and
                                // only the first entry containing LIMIT decides. Within that entry
                                // ROD beats IOC, which beats FOK, and an entry with none of them
                                // stops the search with ROD kept. For entries "MARKET IOC" and
                                // "LIMIT IOC FOK" the result is IOC. If no entry mentions LIMIT,
                                // ROD stays.
                                var supportedTypes = _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(new Char[] { ';' });
                                for (int i = 0; i < supportedTypes.Length; i++)
                                {
                                    String str = supportedTypes[i];
                                    if (str.IndexOf("LIMIT") != -1)
                                    {
                                        if (str.IndexOf("ROD") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.ROD;
                                            break;
                                        }
                                        else if (str.IndexOf("IOC") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.IOC;
                                            break;
                                        }
                                        else if (str.IndexOf("FOK") != -1)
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
                                // Caller values are used as given only when both are known.
                                ord.OrderType = orderType;
                                ord.TimeInForce = timeInForce;
                            }

                            // The price comes from the trade preference under the FLAT setting,
                            // once side, type and time-in-force are in place.
                            SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");

                            ord.OpenClose = OpenCloseType.DayTrading;
                            // GetNoMktTransByOrderMatrix sees ord.OrderType as it stands after the
                            // price step. A false result skips this position without sending
                            // anything.
                            if (GetNoMktTransByOrderMatrix(ord) == true)
                            {
                                // A position with zero quantity gets no closing order.
                                if (obj.Quantity != 0)
                                {
                                    ord.SymbolType = obj.SymbolType;
                                    // This extended command goes with the closing order. The
                                    // confirmation text below tells the user that working orders
                                    // on the contract will be cancelled first.
                                    ord.ExtCommands = "CancelCloseWorking=3";
                                    // The quantity is the caller's qty, not the position size. A
                                    // qty of 0 or less sends nothing for this position, and the
                                    // loop moves on.
                                    ord.OrderQty = qty;
                                    if (ord.OrderQty > 0)
                                    {
                                        // Only an explicit false stored on the dialog changes this
                                        // to false. A null dialog result, or no dialog at all,
                                        // keeps consent.
                                        var DialogResult = true;

                                        if (showCancelCloseWorkingMsg)
                                        {
                                            if (bFirstCheckbox)
                                            {
                                                bFirstCheckbox = false;
                                                // The dialog is shown only while the settings flag
                                                // is "0", which is also the value returned when the
                                                // flag is absent.
                                                if (TCoreAPI.Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8", 1024) == "0")
                                                {
                                                    // The dialog is built on the WPF dispatcher, and
                                                    // Wait blocks this thread until it closes.
                                                    // DialogResult therefore holds the user's answer
                                                    // before it is tested below.
                                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                                    {

                                                        var dialog = new DialogWindow(false);
                                                        dialog.Height = 220;
                                                        dialog.txtBlock1.Text = Func.GetResource("CommonDialogMsg.4", "是否确定平仓？/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        dialog.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                        dialog.checkBox.Visibility = Visibility.Visible;
                                                        dialog.Owner = System.Windows.Application.Current.MainWindow;
                                                        // A main window with ActualHeight under 100, such as
                                                        // a minimized one, would place the dialog badly, so
                                                        // it is centred on the screen instead.
                                                        if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                                        {
                                                            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                        }
                                                        dialog.ShowDialog();
                                                        if (dialog.DialogResult.HasValue && dialog.DialogResult != true)
                                                        {
                                                            DialogResult = dialog.DialogResult.Value;
                                                        }

                                                        // Ticking the checkbox writes "1", and later calls
                                                        // then skip the dialog.
                                                        if (dialog.checkBox.IsChecked == true)
                                                        {
                                                            TCoreAPI.Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm, "utf-8");
                                                        }
                                                    })).Wait();
                                                }
                                            }
                                        }

                                        if (DialogResult == true)
                                        {
                                            NewOrder(ord);
                                        }
                                        else
                                        {
                                            // Declining can only happen on the first order of the
                                            // call, so 0 is returned before any order has been
                                            // sent.
                                            return 0;
                                        }

                                        // Returning right after the first NewOrder means at most
                                        // one closing order goes out per call, even when several
                                        // account keys hold the symbol.
                                        return 1;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, such as the symbol split, is logged, and the
                // call ends with -1.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty Error {1}", _shortID, ex.Message));
            }

            _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty End", _shortID));
            return -1;
        }

        /// <summary>
        /// 反手
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        public int ReverseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Unknow, TimeInForce timeInForce = TimeInForce.Unknow, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            // Uses the same account expansion, filtering, snapshot and order-type choice as
            // CloseNetPositionByQty. It differs in quantity, open/close tag, the point where the
            // price is set, and when it returns.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            try
            {
                // As in the close path, a symbol with fewer than three dot-separated segments ends
                // the call with -1 through the outer catch.
                String Exchange = symbol.Split(new char[] { '.' })[2];
                string baAccount = string.Format("{0}-{1}", brokerID, account);
                List<string> list_account = new List<string>();

                #region 取得帳號集合
                if (_accounts.ContainsKey(baAccount))
                {
                    if (_accounts[baAccount].AccountGroupType == AccountGroupType.SubAccount)
                    {
                        foreach (SubAccount sa in _accounts[baAccount].SubAccounts)
                        {
                            string account_key = string.Format(PuzzleConstant.AccountKeyFormat, Exchange, sa.BrokerId, sa.AccountId);
                            list_account.Add(account_key);
                        }
                    }
                    else
                    {
                        string account_key = string.Format(PuzzleConstant.AccountKeyFormat, Exchange, brokerID, account);
                        list_account.Add(account_key);
                    }
                }
                #endregion

                // Limits the confirmation dialog to the first order this call reaches.
                bool bFirstCheckbox = true;
                #region 依照帳號及商品逐一送出反手單
                foreach (string tmp_key in list_account)
                {
                    bool can_neworder = true;
                    // Keeps only account keys containing at least one filter entry as a substring,
                    // or every key when the filter is null or empty.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        can_neworder = false;
                        foreach (string tmp_cust_key in list_sub_broker_acc)
                        {
                            if (tmp_key.Contains(tmp_cust_key))
                            {
                                can_neworder = true;
                                break;
                            }
                        }
                    }

                    if (can_neworder == false)
                        continue;

                    Dictionary<string, Position> dict = new Dictionary<string, Position>();

                    _PositionLock.AcquireReaderLock(-1);
                    try
                    {
                        if (!_positions.ContainsKey(tmp_key))
                        {
                            // Released here because continue skips the release after the try
                            // block.
                            _PositionLock.ReleaseReaderLock();
                            continue;
                        }
                        _positions.TryGetValue(tmp_key, out dict);
                        // The copy lets the orders below be built and sent without holding the
                        // reader lock.
                        dict = new Dictionary<string, Position>(dict);
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                    _PositionLock.ReleaseReaderLock();

                    foreach (Position obj in dict.Values)
                    {
                        if (obj != null)
                        {
                            // 未把此商品代碼全部轉大寫，用這方法測試
                            if (!(obj.Symbol == symbol))
                            {
                                continue;
                            }

                            OrderData ord = new OrderData();
                            try
                            {
                                // UserKey3 is optional. A null or non-object objParam throws, and
                                // the catch only traces it.
                                JObject objUserParam = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                if (objUserParam["UserKey3"] != null)
                                {
                                    ord.UserKey3 = objUserParam["UserKey3"].ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            ord.AccountId = obj.AccountID;
                            ord.BrokerId = obj.BrokerID;
                            ord.Exchange = obj.Exchange;
                            ord.Symbol = obj.Symbol;
                            ord.OrderAction = OrderAction.NewOrder;
                            // Either value left Unknow makes the order a limit order with its
                            // time-in-force read from the order type matrix.
                            if (orderType == OrderType.Unknow || timeInForce == TimeInForce.Unknow)
                            {
                                ord.OrderType = OrderType.Limit;
                                ord.TimeInForce = TimeInForce.ROD;

                                var supportedTypes = _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(new Char[] { ';' });
                                for (int i = 0; i < supportedTypes.Length; i++)
                                {
                                    String str = supportedTypes[i];
                                    if (str.IndexOf("LIMIT") != -1)
                                    {
                                        if (str.IndexOf("ROD") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.ROD;
                                            break;
                                        }
                                        else if (str.IndexOf("IOC") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.IOC;
                                            break;
                                        }
                                        else if (str.IndexOf("FOK") != -1)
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

                            // The no-market-trading check runs before the reverse price is set, so
                            // it sees the order type chosen above.
                            ord.OpenClose = OpenCloseType.OpenReverse;
                            if (GetNoMktTransByOrderMatrix(ord))
                            {
                                // 以反方向的分靂點數掛出新單。
                                ord.SymbolType = obj.SymbolType;
                                // The quantity is twice the absolute position: half closes the
                                // position and half opens the same size the other way. A long 3
                                // becomes a sell of 6, which leaves a short 3 if fully filled. A
                                // flat position gives 0 and is skipped below.
                                ord.OrderQty = Math.Abs(obj.Quantity) * 2;
                                ord.ExtCommands = "CancelCloseWorking=3";
                                // A buy position is reversed with a sell. Any other side is
                                // reversed with a buy.
                                if (obj.BSType == BSType.Buy)
                                {
                                    ord.BSType = BSType.Sell;
                                }
                                else
                                {
                                    ord.BSType = BSType.Buy;
                                }

                                // The price comes from the REVERSE trade preference, after side
                                // and quantity are set.
                                SetFlatReversePriceByTradePreference(ord, symbol, "REVERSE");

                                if (ord.OrderQty > 0)
                                {
                                    // Only an explicit false on the dialog cancels. A null result
                                    // or no dialog keeps consent.
                                    var DialogResult = true;

                                    if (showCancelCloseWorkingMsg)
                                    {
                                        if (bFirstCheckbox)
                                        {
                                            bFirstCheckbox = false;
                                            // The dialog appears only while the settings flag is
                                            // "0", its default when absent.
                                            if (TCoreAPI.Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8", 1024) == "0")
                                            {
                                                // Wait blocks until the dialog closes, so
                                                // DialogResult is final when tested below.
                                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                                {

                                                    var dialog = new DialogWindow(false);
                                                    dialog.Height = 220;
                                                    dialog.txtBlock1.Text = Func.GetResource("CommonDialogMsg.3", "是否确定反手？/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的反手快捷按钮价格发出平仓和反向开仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                    dialog.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                    dialog.checkBox.Visibility = Visibility.Visible;
                                                    dialog.Owner = System.Windows.Application.Current.MainWindow;
                                                    // Very short main windows, such as minimized ones,
                                                    // get a screen-centred dialog.
                                                    if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                                    {
                                                        dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                    }
                                                    dialog.ShowDialog();
                                                    if (dialog.DialogResult.HasValue && dialog.DialogResult != true)
                                                    {
                                                        DialogResult = dialog.DialogResult.Value;
                                                    }

                                                    if (dialog.checkBox.IsChecked == true)
                                                    {
                                                        // Persisting "1" suppresses the dialog on later
                                                        // calls.
                                                        TCoreAPI.Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm, "utf-8");
                                                    }
                                                })).Wait();
                                            }
                                        }
                                    }

                                    if (DialogResult == true)
                                    {
                                        NewOrder(ord);
                                        // Returns 1 only when a single account key was built. With
                                        // several keys the loop sends an order for each matching
                                        // account, and the call finishes with -1 even though
                                        // orders went out.
                                        if (list_account.Count == 1) return 1;
                                    }
                                    else
                                    {
                                        // The dialog can only appear before the first order, so 0
                                        // here means nothing was sent.
                                        return 0;
                                    }


                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the call falls through to -1.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition Error {1}", _shortID, ex.Message));
            }
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition End", _shortID));
            return -1;
        }

        /// <summary>
        /// Without a _reportStore, logs a warning and returns without calling the callback.
        /// Otherwise it feeds one request to the store and returns at once, without waiting for
        /// results.
        /// </summary>
        public void QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId, HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback)
        {
            if (null == _reportStore)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryActiveReports[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null", _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryActiveReports[{1},{2},{3},{4}] txid[{5}]", _shortID, exchange, symbolType, brokerId, accountId, txid));

            // The callback is passed through Convert before it is stored on the request, together
            // with the query filters and txid.
            ReportRequest request = new ReportRequest
            {
                Command = ReportCommand.ActvieReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                Symbols = symbols,
                TxID = txid,
                Callback = Convert(callback)
            };

            // The context pairs the request with the channel key derived from the request itself.
            ReportCommandContext playload = new ReportCommandContext
            {
                Key = request.ToChannelKey(),
                Value = request
            };

            _reportStore.Feed(playload);
        }

        /// <summary>
        /// Passes the report ID to _tradeApi.ExtendOrder with arguments 2 and 0. Exceptions are
        /// logged and not rethrown, so the caller gets no result either way.
        /// </summary>
        public void DeleteExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService DeleteExtendOrder: start ", _shortID));

            try
            {
                _tradeApi.ExtendOrder(2, 0, reportID);
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.DeleteExtendOrder Error {1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Same call shape as DeleteExtendOrder, with second argument 12. Errors are only logged.
        /// </summary>
        public void StopExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService StopExtendOrder: start ", _shortID));

            try
            {
                _tradeApi.ExtendOrder(2, 12, reportID);
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.StopExtendOrder Error {1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Same call shape as DeleteExtendOrder, with second argument 11. Errors are only logged.
        /// </summary>
        public void ActiveExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService ActiveExtendOrder: start ", _shortID));

            try
            {
                _tradeApi.ExtendOrder(2, 11, reportID);
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.ActiveExtendOrder Error {1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// The order is serialized to JSON by Utility.SerializableToJson, and that string is the
        /// payload, with second argument 1. A serialization or API exception is logged and
        /// swallowed.
        /// </summary>
        public void NewExtendOrder(ExtendOrder ord)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService NewExtendOrder: start ", _shortID));

            try
            {
                string sOrd = Utility.SerializableToJson(ord);
                _tradeApi.ExtendOrder(2, 1, sOrd);
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.NewExtendOrder Error {1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Symbol指派成休市交易，以避免成市價單。
        /// </summary>
        /// <param name="BrokerAccount"></param>
        /// <param name="Symbol"></param>
        public string GetNoMarketTrans(string BrokerAccount, string Symbol)
        {
            // Passes straight through to the trade API. GetNoMktTransByOrderMatrix calls it with
            // the broker and account joined by a hyphen.
            return _tradeApi.GetNoMarketTrans(BrokerAccount, Symbol);
        }

        /// <summary>
        /// Returns true for any non-market order without calling the API. For a market order, a
        /// non-empty no-market-trading message is shown to the user through
        /// Util.ShowMarketDialogMessage. Only a dialog that closes with DialogResult false makes
        /// the result false.
        /// </summary>
        public bool GetNoMktTransByOrderMatrix(OrderData ord)
        {
            string ret_string;
            // Starting at true means an empty message, a null dialog or an exception while showing
            // it all let the order proceed.
            bool ret = true;

            if (ord.OrderType == OrderType.Market)
            {
                ret_string = _tradeApi.GetNoMarketTrans(ord.BrokerId + "-" + ord.AccountId, ord.Symbol);

                if (!string.IsNullOrEmpty(ret_string))
                {
                    _logManager.Debug(this, "[GetNoMktTransByOrderMatrix] GetNoMarketTrans Account=" + ord.BrokerId + "-" + ord.AccountId + " Symbol=" + ord.Symbol + " ret=" + ret_string);

                    // Wait blocks until the dialog work finishes, so ret, captured by the lambda,
                    // is set before it is returned.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            Window parent = System.Windows.Application.Current.MainWindow;
                            Window dlg = Util.ShowMarketDialogMessage(ret_string, parent, ord.Symbol);

                            if (dlg != null)
                            {
                                // Only an explicit false cancels. A null or true result falls
                                // through to true.
                                if (dlg.DialogResult == false)
                                {
                                    ret = false;
                                    return;
                                }
                            }

                            ret = true;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    })).Wait();

                }
            }

            return ret;
        }

        public void QueryWorkingOrderQty(string txid)
        {
            // The flag is raised before the worker resumes, so it is already set when the worker
            // runs. The txid argument is not read here.
            _bReplyWorgingOrderQty = true;
            leavesqtyWorker.Resume();
        }


        public void ClearLeavesQty()
        {
            try
            {
                // Resets every stored leaves quantity to zero but keeps all keys. Dictionaries of
                // counts stay in place for later updates.
                foreach (Dictionary<string, int> dInfo in _dctLeavesQty.Values)
                {
                    // ToList copies the keys first, because assigning through the indexer while
                    // enumerating Keys directly would invalidate the enumerator and throw.
                    foreach (string order_key in dInfo.Keys.ToList())
                    {
                        dInfo[order_key] = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreOrderService ClearLeavesQty exception {1}", _shortID, ex.ToString()));
            }
            // Sits outside the try, so the worker is resumed even when clearing failed partway.
            leavesqtyWorker.Resume();
        }
    }
}
