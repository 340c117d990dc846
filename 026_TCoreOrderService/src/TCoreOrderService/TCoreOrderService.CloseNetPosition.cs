/*
 * Turns a request to flatten one symbol into closing orders, for a single account or for every
 * sub-account of a group account, using the position cache in _positions that _PositionLock
 * guards. Both public close methods first resolve the position keys. They then pick the order type
 * and time in force from the broker's order type matrix unless the caller supplies both. They ask
 * once per call for confirmation through a modal WPF dialog, which a user setting can switch off,
 * and pass each order to NewOrder. CloseNetPosition sends the full net quantity, while
 * CloseNetPositionByPercent asks QtyOfCloseNetPositionByPercent for a rounded share of it. The
 * close methods return 1 when an order was sent and the method stopped there, 0 when the user
 * declined, and -1 otherwise.
 */
#define Broker_CS_Standard
#define j1_cs_tab

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static Puzzle.Predefine.Constants.PuzzleConstant;
using static System.Math;
using static System.Windows.Visibility;
using System.Threading;
using System.Windows;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Enum.Services.Quote;
using TCTradeWrapperAPILib;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using Puzzle.Predefine.Interfaces;
using Prism.Events;
using static I4Framework.Func;
using System.Diagnostics;
using System.Windows.Controls;

namespace TCoreOrderService
{
    /// <summary>
    /// TCore Order Service
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Returns 1 after sending an order for a single-key call, 0 when the user declines the
        /// confirmation, and -1 when nothing matched, an exception was caught, or several keys were
        /// walked. In that last case the orders for every matching position have already gone to
        /// NewOrder. objParam, when given, is parsed as JSON only to copy its UserKey3 value, and
        /// list_sub_broker_acc narrows which position keys are closed.
        /// </summary>
        public int CloseNetPosition(
            string brokerID,
            string account,
            string symbol,
            OrderType orderType = OrderType.None,
            TimeInForce timeInForce = TimeInForce.None,
            object objParam = null, List<string> list_sub_broker_acc = null,
            bool showCancelCloseWorkingMsg = true)
        {
            // Start is logged at Info and the end at Debug. The end line is skipped by every early
            // return, so it appears only on the -1 path.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPosition Start {1},{2},{3}",
                _shortID,
                brokerID,                
                account,
                symbol));
            try
            {
                // The contract id is the third dot-separated part of the symbol, so "A.B.C.D"
                // gives "C". A symbol with fewer than three parts throws here, and the outer catch
                // logs it before the method returns -1.
                var contractId = symbol.Split('.')[2];
                // _accounts is keyed as broker, hyphen, account, while position keys come from
                // AccountKeyFormat with the contract id in front. An unknown account leaves
                // LST_accountKey empty, so nothing is closed and -1 is returned.
                var accountKey = $"{brokerID}-{account}";
                List<string> LST_accountKey = new List<string>();
                if (_accounts.ContainsKey(accountKey))
                {
                    // A group account expands to one position key per sub-account, each built from
                    // that sub-account's own broker and account ids. Any other account type yields
                    // the single key for the caller's pair.
                    if (_accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var subAccount in _accounts[accountKey].SubAccounts)
                        {
                            var key = string.Format(AccountKeyFormat, contractId, subAccount.BrokerId, subAccount.AccountId);
                            LST_accountKey.Add(key);
                        }
                    }
                    else
                    {
                        var key = string.Format(AccountKeyFormat, contractId, brokerID, account);
                        LST_accountKey.Add(key);
                    }
                }
                // Shared across all keys and positions, so the confirmation dialog appears at most
                // once per call, just before the first order that passes every check.
                bool cancelCloseMsgFirst = true;
                foreach (var key in LST_accountKey)
                {
                    bool enableCloseAcct = true;
                    // A null or empty filter closes every key. Otherwise a key is kept when any
                    // filter entry occurs in it as a substring, so an entry that matches part of
                    // several keys keeps them all.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        enableCloseAcct = false;
                        foreach (var sr in list_sub_broker_acc)
                        {
                            if (key.Contains(sr))
                            {
                                enableCloseAcct = true;
                                break;
                            }
                        }
                    }

                    if (enableCloseAcct)
                    {
                        Dictionary<string, Position> positionDic = new Dictionary<string, Position>();
                        // The reader lock covers only the lookup and a copy. The copy is
                        // walked after the lock has been released.
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            // The lock must be released on this path before continue, because
                            // continue skips the release after the try block.
                            if (!_positions.ContainsKey(key))
                            {
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                            _positions.TryGetValue(key, out positionDic);
                            // The copy lets the position loop run without holding the reader lock
                            // while the dialog and NewOrder run.
                            positionDic = new Dictionary<string, Position>(positionDic);
                        }
                        catch (Exception ex)
                        {
                            // If the lookup or copy throws, the error is logged and the loop goes
                            // on with whatever positionDic then holds. The lock is released just
                            // below either way.
                            _logManager.Error(this, ex);
                        }
                        _PositionLock.ReleaseReaderLock();
                        foreach (var pos in positionDic.Values)
                        {
                            // A key can hold several positions, and only those whose full symbol
                            // equals the requested one are closed.
                            if (pos != null && pos.Symbol == symbol)
                            {
                                OrderData orderRequest = new OrderData();
                                try
                                {
                                    // With no objParam, ToString throws here and the catch only
                                    // traces it, so UserKey3 stays unset. Unparseable or
                                    // non-object JSON ends the same way.
                                    JObject param = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                    if (param["UserKey3"] != null)
                                    {
                                        orderRequest.UserKey3 = param["UserKey3"].ToString();
                                    }
                                }
                                catch (Exception exx)
                                {
                                    Trace.WriteLine(exx.Message + Environment.NewLine + exx.StackTrace);
                                }
                                orderRequest.AccountId = pos.AccountID;
                                orderRequest.BrokerId = pos.BrokerID;
                                orderRequest.Exchange = pos.Exchange;
                                orderRequest.Symbol = pos.Symbol;
                                orderRequest.OrderAction = OrderAction.Normal;
                                // The matrix lookup runs when the caller left either the order
                                // type or the time in force as None. Supplying both skips the
                                // lookup and uses the two values unchanged.
                                if (orderType == OrderType.None || timeInForce == TimeInForce.None)
                                {
                                    orderRequest.OrderType = OrderType.Limit;
                                    orderRequest.TimeInForce = TimeInForce.ROD;
                                    // The matrix reply is upper-cased and split on semicolons. The
                                    // first segment that contains LIMIT decides the time in force,
                                    // checking ROD, then IOC, then FOK within that segment. For a
                                    // reply such as "market;limit ioc fok" the second segment
                                    // yields IOC. A LIMIT segment with none of the three, or no
                                    // LIMIT segment at all, keeps ROD.
                                    var orderTypeOption = _tradeApi.GetOrderTypeMatrix(orderRequest.BrokerId, orderRequest.AccountId, orderRequest.Symbol, 0)
                                        .ToUpper().Split(';');
                                    for (int i = 0; i < orderTypeOption.Length; i++)
                                    {
                                        var str = orderTypeOption[i];
                                        // Containment, not equality, is tested, so a segment such
                                        // as STOPLIMIT also counts as a limit entry.
                                        if (str.IndexOf("LIMIT") != -1)
                                        {
                                            if (str.IndexOf("ROD") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.ROD;
                                                break;
                                            }
                                            else if (str.IndexOf("IOC") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.IOC;
                                                break;
                                            }
                                            else if (str.IndexOf("FOK") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.FOK;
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
                                    orderRequest.OrderType = orderType;
                                    orderRequest.TimeInForce = timeInForce;
                                }
                                orderRequest.OpenClose = OpenCloseType.Closing;
                                // The order goes further only when GetNoMktTransByOrderMatrix
                                // accepts it; otherwise this position is skipped silently.
                                if (GetNoMktTransByOrderMatrix(orderRequest))
                                {
                                    // The absolute gross quantity only decides whether to
                                    // continue. The quantity actually sent is replaced with NetQty
                                    // a few lines below.
                                    orderRequest.OrderQty = Abs(pos.Quantity);
                                    if (orderRequest.OrderQty != 0)
                                    {
                                        // Symbols with the TC.S. prefix get CancelCloseWorking=2
                                        // and all others get 3. The value travels with the order
                                        // in ExtCommands.
                                        if (pos.Symbol.StartsWith("TC.S."))
                                        {
                                            orderRequest.ExtCommands = "CancelCloseWorking=2";
                                        }
                                        else
                                        {
                                            orderRequest.ExtCommands = "CancelCloseWorking=3";
                                        }
                                        orderRequest.OrderQty = pos.NetQty;
                                        // NetSide 1 yields a sell and 2 a buy. Any other value
                                        // leaves BSType at whatever OrderData starts with.
                                        if (pos.NetSide == 1)
                                        {
                                            orderRequest.BSType = BSType.SELL;
                                        }
                                        else if (pos.NetSide == 2)
                                        {
                                            orderRequest.BSType = BSType.BUY;
                                        }
                                        // A position with a gross quantity but a zero net quantity
                                        // stops here, so it produces no order and no dialog.
                                        if (orderRequest.OrderQty != 0)
                                        {
                                            // The price is set through the trade preference in
                                            // FLAT mode once side and quantity are filled in.
                                            SetFlatReversePriceByTradePreference(orderRequest, symbol, "FLAT");
                                            orderRequest.SymbolType = pos.SymbolType;
                                            // Stays true unless the dialog is shown and closes
                                            // with false, so a suppressed or skipped dialog lets
                                            // the order through.
                                            var DialogResult = true;
                                            if (showCancelCloseWorkingMsg && cancelCloseMsgFirst)
                                            {
                                                cancelCloseMsgFirst = false;
                                                // A missing setting reads as "0", so the dialog
                                                // keeps showing until the user ticks the checkbox,
                                                // which writes "1" to the same key.
                                                if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8") == "0")
                                                {
                                                    // BeginInvoke queues the dialog on the UI thread,
                                                    // and Wait blocks this thread until it closes.
                                                    // DialogResult below therefore already holds the
                                                    // user's answer.
                                                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                                    {
                                                        DialogWindow dw = new DialogWindow(false);
                                                        dw.Owner = Application.Current.MainWindow;
                                                        dw.Height = 220;
                                                        // The resource text marks line breaks with a slash
                                                        // followed by n, which are swapped for real newlines
                                                        // here. The fallback asks the user to confirm and
                                                        // warns that working and exercise orders for the
                                                        // contract are cancelled before the close goes out
                                                        // at the preferred price, with no fill assured.
                                                        dw.txtBlock1.Text = GetResource("CommonDialogMsg.4", "是否确定平仓？/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        dw.checkBox.Content = GetResource("CommonDialogMsg.2", "下次不再提示");
                                                        dw.checkBox.Visibility = System.Windows.Visibility.Visible;
                                                        // When the main window is under 100 pixels high, the
                                                        // dialog is centred on the screen instead of using
                                                        // its default placement.
                                                        if (Application.Current.MainWindow.ActualHeight < 100)
                                                        {
                                                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                        }
                                                        dw.ShowDialog();
                                                        // Only an explicit false is copied out. A dialog
                                                        // closed without a result leaves DialogResult true.
                                                        if (dw.DialogResult.HasValue && dw.DialogResult != true)
                                                        {
                                                            DialogResult = dw.DialogResult.Value;
                                                        }
                                                        // The checkbox choice is saved whether the user
                                                        // confirmed or declined.
                                                        if (dw.checkBox.IsChecked == true)
                                                        {
                                                            Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", this.userSettingFile_appm, "utf-8");
                                                        }
                                                    })).Wait();
                                                }
                                            }
                                            if (DialogResult == true)
                                            {
                                                this.NewOrder(orderRequest);
                                                // With one key the method returns after its first
                                                // order. Otherwise continue moves to the next
                                                // position of the same key, not the next key, so
                                                // every matching position is sent and the method
                                                // falls through to return -1.
                                                if (LST_accountKey.Count == 1)
                                                {
                                                    return 1;
                                                }
                                                else { continue; }
                                            }
                                            else
                                            {
                                                // A decline returns at once, and because the dialog
                                                // comes before the first order, nothing has been
                                                // sent for any key.
                                                return 0;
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
                // Only the exception message is logged, not its stack trace.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPosition Error {1}",
                    _shortID,
                    ex.Message));
            }
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPosition End",
                _shortID));
            return -1;
        }
        /// <summary>
        /// 按比例计算平仓数量
        /// </summary>
        public int QtyOfCloseNetPositionByPercent(
            string brokerID,
            string account,
            string symbol,
            decimal percent, Position pos = null)
        {
            // Stays 0 only when no position is found. Every other path ends capped at pos.NetQty.
            var qty = 0;
            // Without a supplied position, the lookup uses the single key for this broker and
            // account, with no group expansion, and takes the first cached position whose symbol
            // matches.
            if (pos == null)
            {
                var contractId = symbol.Split('.')[2];
                var key = string.Format(AccountKeyFormat, contractId, brokerID, account);
                Dictionary<string, Position> positionDic = new Dictionary<string, Position>();
                _PositionLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    // TryGetValue sets positionDic to null for a missing key, which the check
                    // below handles. The dictionary found is walked after the lock is released,
                    // without the copy the close methods make.
                    _positions.TryGetValue(key, out positionDic);
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                _PositionLock.ReleaseReaderLock();
                if (positionDic != null)
                {
                    foreach (var _pos in positionDic.Values)
                    {
                        if (_pos != null && _pos.Symbol == symbol)
                        {
                            pos = _pos;
                            break;
                        }
                    }
                }
            }

            if (pos == null)
            {
                return qty;
            }
            if (pos.SymbolType == SymbolType.DCE_OPTION)
            {
                //v1.7 修正平仓快捷按钮比例例如 30%*180 = 54; 电指1手=100股;, 按比例平仓50张不是交易所规则,需要转换成整手下单,否则会被交易所拦截成下单失败
                qty = (int)Round(percent * (decimal)pos.NetQty, 0, MidpointRounding.AwayFromZero);
                // percent is a fraction of NetQty, rounded half away from zero. Integer division
                // then cuts the result down to whole hundreds, so 0.5 of 250 rounds to 125 and
                // becomes 100.
                qty = qty / 100 * 100;
                // Below one hundred, the remainder of LongAvailable beyond whole hundreds is used
                // if there is one, otherwise a full 100. With percent 0.2, NetQty 250 and
                // LongAvailable 250, the 50 truncates to 0 and the result is 50.
                if (qty < 100)
                {
                    if ((pos.LongAvailable % 100) > 0)
                    {
                        qty = (pos.LongAvailable % 100);
                    }
                    else
                    {
                        qty = 100;
                    }
                }
                // The cap runs last, so a fallback of 100 against a net of 60 becomes 60.
                if (qty > pos.NetQty)
                {
                    qty = pos.NetQty;
                }
            }
            else
            {
                // Other symbol types round the same way with no lot step. For example, 0.5 of 5
                // gives 3, and 0.1 of 3 gives 0.3, which rounds to 0 and is raised to 1.
                qty = (int)Round(percent * (decimal)pos.NetQty, 0, MidpointRounding.AwayFromZero);
                if (qty < 1)
                {
                    qty = 1;
                }
                // A zero net quantity therefore yields 0, because the floor of 1 is then capped.
                if (qty > pos.NetQty)
                {
                    qty = pos.NetQty;
                }
            }
            return qty;
        }

        /// <summary>
        /// Closes the net position by percent.
        /// </summary>
        /// <param name="brokerID">The broker identifier.</param>
        /// <param name="account">The account.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="percent">The percent.</param>
        /// <param name="orderType">Type of the order.</param>
        /// <param name="timeInForce">The time in force.</param>
        /// <param name="objParam">The object parameter.</param>
        /// <returns>System.Int32.</returns>
        public int CloseNetPositionByPercent(
            string brokerID,
            string account,
            string symbol,
            decimal percent,
            OrderType orderType = OrderType.None,
            TimeInForce timeInForce = TimeInForce.None,
            object objParam = null,
            List<string> list_sub_broker_acc = null,
            bool showCancelCloseWorkingMsg = true)
        {
            // Returns 1 after the first order sent, even for a group account, 0 on a decline, and
            // -1 otherwise. Unlike CloseNetPosition it stops after one order, so any other
            // sub-accounts and positions stay open.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByPercent Start {1},{2},{3},{4}",
               _shortID,
               brokerID,
               account,
               symbol,
               percent));
            try
            {
                // Key resolution, the sub-account filter and the locked copy below follow the same
                // rules as in CloseNetPosition.
                var contractId = symbol.Split('.')[2]; 
                var accountKey = $"{brokerID}-{account}";
                List<string> LST_accountKey = new List<string>();
                if (_accounts.ContainsKey(accountKey))
                {
                    if (_accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var subAccount in _accounts[accountKey].SubAccounts)
                        {
                            var key = string.Format(AccountKeyFormat, contractId, subAccount.BrokerId, subAccount.AccountId);
                            LST_accountKey.Add(key);
                        }
                    }
                    else
                    {
                        var key = string.Format(AccountKeyFormat, contractId, brokerID, account);
                        LST_accountKey.Add(key);
                    }
                }
                bool cancelCloseMsgFirst = true;
                foreach (var key in LST_accountKey)
                {
                    bool enableCloseAcct = true;
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        enableCloseAcct = false;
                        foreach (var sr in list_sub_broker_acc)
                        {
                            if (key.Contains(sr))
                            {
                                enableCloseAcct = true;
                                break;
                            }
                        }
                    }

                    if (enableCloseAcct)
                    {

                        Dictionary<string, Position> positionDic = new Dictionary<string, Position>();
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            if (!_positions.ContainsKey(key))
                            {
                                // Released here because continue skips the release after the try
                                // block.
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                            _positions.TryGetValue(key, out positionDic);
                            positionDic = new Dictionary<string, Position>(positionDic);
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _PositionLock.ReleaseReaderLock();
                        foreach (var pos in positionDic.Values)
                        {
                            if (pos != null && pos.Symbol == symbol)
                            {
                                OrderData orderRequest = new OrderData();
                                try
                                {
                                    JObject param = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                    if (param["UserKey3"] != null)
                                    {
                                        orderRequest.UserKey3 = param["UserKey3"].ToString();
                                    }
                                }
                                catch (Exception exx)
                                {
                                    Trace.WriteLine(exx.Message + Environment.NewLine + exx.StackTrace);
                                }
                                orderRequest.AccountId = pos.AccountID;
                                orderRequest.BrokerId = pos.BrokerID;
                                // The side is set before the order type is chosen. NetSide 1 gives
                                // a sell, 2 a buy, and any other value leaves the OrderData
                                // default.
                                if (pos.NetSide == 1)
                                {
                                    orderRequest.BSType = BSType.SELL;
                                }
                                else if (pos.NetSide == 2)
                                {
                                    orderRequest.BSType = BSType.BUY;
                                }
                                orderRequest.Exchange = pos.Exchange;
                                orderRequest.Symbol = pos.Symbol;
                                orderRequest.OrderAction = OrderAction.Normal;
                                if (orderType == OrderType.None || timeInForce == TimeInForce.None)
                                {
                                    orderRequest.OrderType = OrderType.Limit;
                                    orderRequest.TimeInForce = TimeInForce.ROD;
                                    var orderTypeOption = _tradeApi.GetOrderTypeMatrix(orderRequest.BrokerId, orderRequest.AccountId, orderRequest.Symbol, 0)
                                        .ToUpper().Split(';');
                                    for (int i = 0; i < orderTypeOption.Length; i++)
                                    {
                                        var str = orderTypeOption[i];
                                        if (str.IndexOf("LIMIT") != -1)
                                        {
                                            if (str.IndexOf("ROD") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.ROD;
                                                break;
                                            }
                                            else if (str.IndexOf("IOC") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.IOC;
                                                break;
                                            }
                                            else if (str.IndexOf("FOK") != -1)
                                            {
                                                orderRequest.TimeInForce = TimeInForce.FOK;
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
                                    orderRequest.OrderType = orderType;
                                    orderRequest.TimeInForce = timeInForce;
                                }
                                // Here the price preference is applied before OpenClose is set and
                                // before the matrix check, whether or not an order follows.
                                SetFlatReversePriceByTradePreference(orderRequest, symbol, "FLAT");
                                orderRequest.OpenClose = OpenCloseType.Closing;
                                // Needs both an accepted order and a non-zero gross quantity.
                                // There is no TC.S. case here, so every order carries
                                // CancelCloseWorking=3.
                                if (GetNoMktTransByOrderMatrix(orderRequest) && pos.Quantity != 0)
                                {
                                    orderRequest.SymbolType = pos.SymbolType;
                                    orderRequest.ExtCommands = "CancelCloseWorking=3";


                                    // pos is not passed in, so QtyOfCloseNetPositionByPercent
                                    // looks the position up again in the live cache under the same
                                    // key. A result of 0 skips this position.
                                    orderRequest.OrderQty = QtyOfCloseNetPositionByPercent(pos.BrokerID, pos.AccountID, symbol, percent);
                                    if (orderRequest.OrderQty != 0)
                                    {
                                        var DialogResult = true;
                                        // The same once-per-call confirmation as in
                                        // CloseNetPosition, shared across all keys.
                                        if (showCancelCloseWorkingMsg && cancelCloseMsgFirst)
                                        {
                                            cancelCloseMsgFirst = false;
                                            if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8") == "0")
                                            {
                                                // Wait holds this thread until the dialog closes, so
                                                // DialogResult is final when checked below.
                                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    DialogWindow dw = new DialogWindow(false);
                                                    dw.Owner = Application.Current.MainWindow;
                                                    dw.Height = 220;
                                                    dw.txtBlock1.Text = GetResource("CommonDialogMsg.4", "是否确定平仓？/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                    dw.checkBox.Content = GetResource("CommonDialogMsg.2", "下次不再提示");
                                                    dw.checkBox.Visibility = System.Windows.Visibility.Visible;
                                                    if (Application.Current.MainWindow.ActualHeight < 100)
                                                    {
                                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                    dw.ShowDialog();
                                                    // An explicit false declines, and a dialog closed
                                                    // with no result counts as confirmation.
                                                    if (dw.DialogResult.HasValue && dw.DialogResult != true)
                                                    {
                                                        DialogResult = dw.DialogResult.Value;
                                                    }
                                                    if (dw.checkBox.IsChecked == true)
                                                    {
                                                        Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", this.userSettingFile_appm, "utf-8");
                                                    }
                                                })).Wait();
                                            }
                                        }
                                        if (DialogResult == true)
                                        {
                                            this.NewOrder(orderRequest);
                                            // Returning here means a group call sends an order for
                                            // at most one sub-account.
                                            return 1;
                                        }
                                        else
                                        {
                                            return 0;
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
                // Only the exception message is logged, not its stack trace.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByPercent Error {1}",
                  _shortID,
                  ex.Message));
            }
            _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByPercent End",
                _shortID));
            return -1;
        }


    }
}
