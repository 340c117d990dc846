/*
 * Places new orders and replaces or changes existing ones through the TCore trade API held in
 * _tradeApi, and turns TCore's fixed-point values into display text. NewOrder refuses index
 * contracts that lack a dated segment and sets the symbol type from the symbol prefix. It also
 * packs any sub-account split into one string, then builds and submits the order on a worker
 * thread that the caller waits on. The replacement methods each send a fresh NOPReplaceOrder whose
 * ReplaceExecType selects a price change, a quantity change, both, or market conversion. They
 * report negative return codes through the system log and a dialog queued on the WPF dispatcher.
 * The formatting methods divide longs scaled by 10^10 and cache results per product prefix in
 * dict_display_price, dict_display_money and dict_digit, shaped by settings in _gobalSetting.
 */
using I4Framework;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region 新增訂單

        /// <summary>
        /// 新增訂單
        /// </summary>
        /// <param name="ordData"></param>
        protected void NewOrder(OrderData ordData)
        {
            string strSubOrdData;
            try
            {
                // When either the trade API or the order work set is null, nothing happens and
                // nothing is logged; the whole body, including the worker thread, is skipped.
                if (_tradeApi != null && _orderWorkSet != null)
                {
                    SymbolInfoBase symbolInfo = symbolInfoService.GetSymbolInfo(ordData.Symbol);

                    bool ret = false;
                    // Index-class symbols are blocked unless the fifth dot-separated segment is
                    // dated. "TC.F.TWF.FITX.HOT" splits into five parts and "HOT" fails
                    // int.TryParse, so ret stays true and the order is refused. A fifth segment of
                    // digits starting with "20" parses and clears ret. A null symbolInfo or an
                    // empty class name never blocks.
                    if (symbolInfo != null && ! string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name) && symbolInfo.ClassTypeInfo.Name.Contains("指数"))
                    {
                        ret = true;
                        string[] split = ordData.Symbol.Split('.'); //TC.F.TWF.FITX.HOT
                        int pesult;
                        if (split.Length > 4 && int.TryParse(split[4], out pesult) && split[4].StartsWith("20"))
                        {
                            ret = false;
                        }                        
                    }

                    if (ret)
                    {          
                        // The refusal dialog is queued with BeginInvoke, so NewOrder returns at
                        // once without waiting for the user, and no order reaches the API.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                            DialogWindow frm = new DialogWindow(false) {
                                txtBlock1 = { Text = Func.GetResource("CommonDialogMsg.5", "該合約為指數合約，無法下單！").ToString() },
                                btn_no = { Visibility = Visibility.Collapsed }
                            };
                            frm.Owner = System.Windows.Application.Current.MainWindow;

                            // When the main window reports an ActualHeight under 100, the dialog
                            // is centred on the screen instead of taking its default placement.
                            if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                            {
                                frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            frm.ShowDialog();
                        }));
                        return;
                    }

                    NOPStock objectNOPStock = null;
                    NOPFutOpt objectNOPFutOpt = null;
                    object orderObject = null;
                    int securityType = 0;

                    // SymbolType is overwritten from the symbol prefix, whatever the caller set.
                    // "TC.S." gives STOCK, "TC.F." and "TC.F2." give FUTURE, and every other
                    // prefix falls to OPTION.
                    if (ordData.Symbol.StartsWith("TC.S."))
                        ordData.SymbolType = SymbolType.STOCK;
                    else if (ordData.Symbol.StartsWith("TC.F."))
                        ordData.SymbolType = SymbolType.FUTURE;
                    else if (ordData.Symbol.StartsWith("TC.F2."))
                        ordData.SymbolType = SymbolType.FUTURE;
                    else
                        ordData.SymbolType = SymbolType.OPTION;

                    //Hot: TC.F.TWF.TXO.HOT019050320
                    //Old: TC.O.TWF.TXO.201602.07100.C
                    //New: TC.F2.TWF.TXO.20160200.07100.C

                    strSubOrdData = "";
                    // The inner if is the only body of the outer one. Sub-account data is
                    // therefore built only for group accounts with at least one sub-account order;
                    // otherwise strSubOrdData stays empty and is passed that way to the order
                    // builders.
                    if (IsGroupAccount(ordData.BrokerId, ordData.AccountId))
                        if (ordData.SubAcctOrder != null && ordData.SubAcctOrder.Count > 0)
                        {
                            strSubOrdData = "SubAcctOrdData:";
                            List<string> lst = new List<string>();
                            foreach (SubAcctOrdData OSub in ordData.SubAcctOrder)
                            {
                                OpenCloseType openClose = OSub.OpenClose;
                                //--當【商品類別+下單類別】為【組合單＋新倉】時，要改回【現股】，所以會傳【OpenClose:1現股】給給TCore
                                if (ordData.BSType == BSType.STRATEGY && openClose == OpenCloseType.NEW)
                                    openClose = OpenCloseType.STOCK;

                                // Each entry is broker|account|quantity-or-multiple|position
                                // effect|send flag plus a trailing '~'. The TrimEnd below drops
                                // only the last '~', so two sub-accounts give "SubAcctOrdData:"
                                // followed by the two entries joined by one '~'.
                                lst.Add(OSub.SubBrokerId + "|" + OSub.SubAccount + "|" + OSub.QtyOrMtpl + "|" + GetTCorePositionEffect(openClose) + "|" + OSub.SendOrder + "~");
                            }
                            foreach (string sl in lst)
                                strSubOrdData += sl;

                            strSubOrdData = strSubOrdData.TrimEnd('~');
                        }

                    // The order is built and submitted on a separate thread, and Join below blocks
                    // the calling thread until that thread ends. NewOrder therefore returns only
                    // after NewOrder2 has been called and logged. The closure writes the outer
                    // locals orderObject, securityType and the two typed order variables.
                    Thread trd = new Thread(delegate ()
                    {
                        try
                        {
                        // Stocks get an NOPStock from GenTCoreNOPStock and securityType 8. Every
                        // other type gets an NOPFutOpt from GenTCoreNOPFutOpt, with 9 for FUTURE
                        // or INDEX and 10 otherwise. Both builders receive the sub-account string.
                        if (SymbolType.STOCK.Equals(ordData.SymbolType))
                        {
                            objectNOPStock = this.GenTCoreNOPStock(ordData, strSubOrdData);
                            orderObject = objectNOPStock;
                            securityType = 8;
                        }
                        else
                        {
                            objectNOPFutOpt = this.GenTCoreNOPFutOpt(ordData, strSubOrdData);
                            orderObject = objectNOPFutOpt;
                            if (SymbolType.FUTURE.Equals(ordData.SymbolType))
                            {
                                securityType = 9;
                            }
                            else if (SymbolType.INDEX.Equals(ordData.SymbolType))
                            {
                                securityType = 9;
                            }
                            else
                            {
                                securityType = 10;
                            }
                        }

                        // A builder that returns null skips submission and all logging without any
                        // message.
                        if (orderObject != null)
                        {
                            int iReturn = _tradeApi.NewOrder2(securityType, orderObject);

                            // The field dump is chosen by runtime type: NOPStock fields, else
                            // NOPFutOpt fields, which add position effect, touch and group
                            // settings. An exception while composing this text is caught by the
                            // worker's handler, after NewOrder2 has already been called.
                            NOPStock co = orderObject as NOPStock;
                            if (co != null)
                                _logManager.Info($"TCoreOrderService _tradeApi.NewOrder2 ret=" + iReturn.ToString() +
                                " ●[Symbol]"+co.Symbol.ToString() +
                                " ●[BrokerID]" + co.BrokerID.ToString() +
                                " ●[Account]" + co.Account.ToString() +
                                " ●[OrderQty]" + co.OrderQty.ToString() +

                                " ●[UserKey1]" + co.UserKey1.ToString() +
                                " ●[UserKey2]" + co.UserKey2.ToString() +
                                " ●[UserKey3]" + co.UserKey3.ToString() +

                                " ●[Side]" + co.Side.ToString() +
                                " ●[OrderType]" + co.OrderType.ToString() +
                                " ●[TimeInForce]" + co.TimeInForce.ToString() +
                                " ●[Price]" + co.Price.ToString() +
                                " ●[StopPrice]" + co.StopPrice.ToString() +
                                " ●[ChasePrice]" + co.ChasePrice.ToString() +
                                " ●[ExtCommands]" + co.ExtCommands.ToString() +
                                " ●[Synthetic]" + co.Synthetic.ToString() +
                                " ●[SliceType]" + co.SlicedType.ToString() +
                                " ●[DiscloseQty]" + co.DiscloseQty.ToString() +
                                " ●[Variance]" + co.Variance.ToString() +
                                " ●[TrailingField]" + co.TrailingField.ToString() +
                                " ●[TrailingType]" + co.TrailingType.ToString() +
                                " ●[TrailingAmount]" + co.TrailingAmount.ToString()
                                );
                            else
                            {
                                NOPFutOpt cf = orderObject as NOPFutOpt;
                                if (cf != null)
                                    _logManager.Info($"TCoreOrderService _tradeApi.NewOrder2 ret=" + iReturn.ToString() +
                                    " ●[Symbol]" + cf.Symbol.ToString() +
                                    " ●[BrokerID]" + cf.BrokerID.ToString() +
                                    " ●[Account]" + cf.Account.ToString() +
                                    " ●[OrderQty]" + cf.OrderQty.ToString() +

                                    " ●[UserKey1]" + cf.UserKey1.ToString() +
                                    " ●[UserKey2]" + cf.UserKey2.ToString() +
                                    " ●[UserKey3]" + cf.UserKey3.ToString() +

                                    " ●[Side]" + cf.Side.ToString() +
                                    " ●[OrderType]" + cf.OrderType.ToString() +
                                    " ●[PositionEffect]" + cf.PositionEffect.ToString() +
                                    " ●[TimeInForce]" + cf.TimeInForce.ToString() +
                                    " ●[Price]" + cf.Price.ToString() +
                                    " ●[StopPrice]" + cf.StopPrice.ToString() +
                                    " ●[ChasePrice]" + cf.ChasePrice.ToString() +
                                    " ●[TouchPrice]" + cf.TouchPrice.ToString() +
                                    " ●[TouchField]" + cf.TouchField.ToString() +
                                    " ●[TouchCondition]" + cf.TouchCondition.ToString() +
                                    " ●[GroupType]" + cf.GroupType.ToString() +
                                    " ●[GroupID]" + cf.GroupID.ToString() +
                                    " ●[ExtCommands]" + cf.ExtCommands.ToString() +
                                    " ●[Synthetic]" + cf.Synthetic.ToString() +
                                    " ●[SlicedType]" + cf.SlicedType.ToString() +
                                    " ●[DiscloseQty]" + cf.DiscloseQty.ToString() +
                                    " ●[TrailingField]" + cf.TrailingField.ToString() +
                                    " ●[TrailingType]" + cf.TrailingType.ToString() +
                                    " ●[TrailingAmount]" + cf.TrailingAmount.ToString()
                                    );
                            }

                            // TC_SUCCESS logs a success line. A "TC.S" symbol returning
                            // TC_AFFECT_ORDER_RETRY logs nothing more. Every other code logs a
                            // failure line with the text from Util.GetNewOrderErrorMsg.
                            if (iReturn == (int)TCoreRetCode.TC_SUCCESS)
                            {
                                _logManager.Info(string.Format(@"[{1}] TCoreOrderService _tradeApi.NewOrder2[{0}] success", orderObject.ToString(), _shortID));
                            }
                            else if (!(ordData.Symbol.StartsWith("TC.S") && iReturn == (int)TCoreRetCode.TC_AFFECT_ORDER_RETRY))//--成功不印錯誤log，因為會讓人以為失敗
                            {
                                string strMsg = Util.GetNewOrderErrorMsg(iReturn);

                                _logManager.Info(string.Format(@"[{3}] TCoreOrderService _tradeApi.NewOrder2[{0}] fail[{1}] [{2}]", orderObject.ToString(), iReturn, strMsg, _shortID));

                                // Only negative return codes reach the user as a dialog; failing
                                // codes of zero or above are only logged.
                                if (iReturn < 0)
                                {
                                    // The dialog is queued without waiting, so the worker, and
                                    // NewOrder through Join, can finish before the user sees the
                                    // message.
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                        DialogWindow frm = new DialogWindow(false) {
                                            txtBlock1 = { Text = strMsg },
                                            btn_no = { Visibility = Visibility.Collapsed }
                                        };
                                        frm.Owner = System.Windows.Application.Current.MainWindow;

                                        if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                        {
                                            frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }

                                        frm.ShowDialog();
                                    }));
                                }
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions thrown on the worker thread do not reach the thread that
                            // calls Join, so this handler is the only place they are recorded. An
                            // unhandled one there would end the process.
                            _logManager.Error(this, ex);
                        }
                    }
                    );
                    // Start must come before Join; calling Join on a thread that was never started
                    // throws ThreadStateException.
                    trd.Start();
                    trd.Join();

                }
            }
            catch (Exception ex)
            {
                // Catches failures in the steps before the worker starts, such as the symbol
                // lookup or building the sub-account string.
                _logManager.Error(this, ex);
            }
        }
        #endregion
        #region 立即市價訂單改單
        /// <summary>
        /// Converts an existing order, identified by ReportID, to a market order through
        /// ReplaceOrder with ReplaceExecType 6. It picks a TimeInForce that the broker's order-type
        /// matrix allows for MARKET.
        /// </summary>
        public void ChangeMarketOrder(OrderData ord)
        {
            NOPReplaceOrder objectNOPReplaceOrder = new NOPReplaceOrder();
            objectNOPReplaceOrder.ReplaceExecType = 6;
            objectNOPReplaceOrder.ReportID = ord.ReportID;
            int timeInForce = 0;
            Dictionary<string, List<string>> dictOrderTypeMatrix = new Dictionary<string, List<string>>();
            // The matrix text is upper-cased and read as ';'-separated entries of the form
            // TYPE:TIF,TIF. "Market:IOC,FOK;Limit:ROD" gives MARKET→[IOC,FOK] and LIMIT→[ROD].
            // Empty entries are skipped and a repeated type keeps its last list. Each non-empty
            // entry needs a ':', because reading columnItems[1] otherwise throws out of this
            // method, which has no handler.
            foreach (string st in _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(';'))
            {
                if (st != "")
                {
                    string[] columnItems = st.Split(':');
                    List<string> list = columnItems[1].Split(',').ToList();
                    dictOrderTypeMatrix[columnItems[0]] = list;
                }
            }
            // ROD (1) is preferred over IOC (2) over FOK (3), so the example above resolves to 2.
            // A missing MARKET row also gives 2, while a MARKET row listing none of the three
            // leaves 0 and the field is not set.
            if (dictOrderTypeMatrix.ContainsKey("MARKET"))
            {
                List<string> list = dictOrderTypeMatrix["MARKET"];
                if (list.Contains("ROD"))
                {
                    timeInForce = 1;
                }
                else if (list.Contains("IOC"))
                {
                    timeInForce = 2;
                }
                else if (list.Contains("FOK"))
                {
                    timeInForce = 3;
                }
            }
            else
            {
                timeInForce = 2;
            }
            // The matrix is read before this check, but the replacement is sent only when
            // GetNoMktTransByOrderMatrix returns true. A false result ends the method without any
            // log entry.
            if (!GetNoMktTransByOrderMatrix(ord))
            {
                return;
            }
            if (timeInForce >= 1)
            {
                objectNOPReplaceOrder.TimeInForce = timeInForce;
            }
            int iReturn = _tradeApi.ReplaceOrder(objectNOPReplaceOrder);
            _logManager.Debug($"[ChangeMarketOrder] ReportID=" + ord.ReportID + " ret=" + iReturn.ToString() );
            // Negative codes go to the system log with the ReportID and are shown in an OK-only
            // dialog queued on the UI thread. Non-negative codes only produce the debug line
            // above.
            if (iReturn < 0)
            {
                string strMsg = Util.GetNewOrderErrorMsg(iReturn);
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "[ChangeMarketOrder] error message = " + strMsg + " ReportID = " + objectNOPReplaceOrder.ReportID);

                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                    DialogWindow frm = new DialogWindow(false) {
                        Owner = System.Windows.Application.Current.MainWindow,
                        txtBlock1 = { Text = strMsg },
                        btn_no = { Visibility = Visibility.Collapsed },
                        btn_ok = { Margin = new Thickness(0) }
                    };
                    frm.ShowDialog();
                }));
            }
        }
        #endregion
        #region 變更訂單動作
        /// <summary>
        /// Passes ReportID and the numeric Action to the API as given; Action is not checked here.
        /// </summary>
        public void ChangeOrderAction(OrderData ord, int Action)
        {
            // The same debug line is written whether the call returns or throws, and the exception
            // is swallowed, so callers never see a failure.
            try
            {
                _tradeApi.ChangeOrderAction(ord.ReportID, Action);
                _logManager.Debug($"[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" +Action);
            }
            catch(Exception)
            {
                _logManager.Debug($"[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" + Action);
            }
        }

        #endregion

        #region 修改價格

        /// <summary>
        /// 修改價格
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplacePriceOrder(OrderData ordData)
        {
            // Builds a fresh request on every call and sends it on the calling thread. Exceptions
            // from price conversion or the API are logged and not rethrown.
            try
            {
                //--更換物件，原來是在不同Thread中，物件被註銷導致它失敗
                NOPReplaceOrder objectNOPReplaceOrder = new NOPReplaceOrder();
                objectNOPReplaceOrder.ReplaceExecType = 0;//改價
                objectNOPReplaceOrder.ReportID = ordData.ReportID;

                decimal o;
                // A non-empty StopPrice that parses as a decimal is sent alone. Otherwise a valid
                // DisplayPrice sets Price, and when neither parses no price field is set. TryParse
                // only validates; the original string goes to Util.ConvertToTrade for the symbol's
                // trade format.
                if (!string.IsNullOrEmpty(ordData.StopPrice) && decimal.TryParse(ordData.StopPrice, out o))
                    objectNOPReplaceOrder.StopPrice = Util.ConvertToTrade(ordData.Symbol, ordData.StopPrice);
                else if (!string.IsNullOrEmpty(ordData.DisplayPrice) && decimal.TryParse(ordData.DisplayPrice, out o))
                    objectNOPReplaceOrder.Price = Util.ConvertToTrade(ordData.Symbol, ordData.DisplayPrice);

                // TimeInForce is cast to its integer code and sent only when it is 1 or more, so 0
                // leaves the request's default.
                int timeInForce = (int)ordData.TimeInForce;
                if (timeInForce >= 1)
                    objectNOPReplaceOrder.TimeInForce = timeInForce;

                int iReturn = _tradeApi.ReplaceOrder(objectNOPReplaceOrder);
                _logManager.Debug($"[ReplacePriceOrder] ReportID=" + ordData.ReportID
                    +" OrderAction="+ ordData.OrderAction +" OrderQty="+ ordData.OrderQty + " ret=" + iReturn.ToString() );
                // Failures are reported as in ChangeMarketOrder: a system log line plus a dialog
                // that does not block this thread.
                if (iReturn < 0)
                {
                    string strMsg = Util.GetNewOrderErrorMsg(iReturn);
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "[ReplacePriceOrder] error message = " + strMsg + " ReportID = "+ objectNOPReplaceOrder.ReportID );

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        DialogWindow frm = new DialogWindow(false) {
                            Owner = System.Windows.Application.Current.MainWindow,
                            txtBlock1 = { Text = strMsg },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0) }
                        };
                        frm.ShowDialog();
                    }));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion

        #region 修改委託量
        /// <summary>
        /// 修改委託量
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplaceQtyOrder(OrderData ordData)
        {
            try
            {
                //--更換物件，原來是在不同Thread中，物件被註銷導致它失敗
                NOPReplaceOrder objectNOPReplaceOrder = new NOPReplaceOrder();
                objectNOPReplaceOrder.ReplaceExecType = 1;//改量
                objectNOPReplaceOrder.ReportID = ordData.ReportID;
                // The quantity is passed through unchecked; the API's return code decides whether
                // it is accepted.
                objectNOPReplaceOrder.OrderQty = ordData.OrderQty;
                int timeInForce = (int)ordData.TimeInForce;
                if (timeInForce >= 1)
                    objectNOPReplaceOrder.TimeInForce = timeInForce;

                int iReturn = _tradeApi.ReplaceOrder(objectNOPReplaceOrder);
                _logManager.Debug($"[ReplaceQtyOrder] ReportID=" + ordData.ReportID
                  + " OrderAction=" + ordData.OrderAction + " OrderQty=" + ordData.OrderQty + " ret=" + iReturn.ToString());
                if (iReturn < 0)
                {
                    string strMsg = Util.GetNewOrderErrorMsg(iReturn);
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "[ReplaceQtyOrder] error message = " + strMsg + " ReportID = " + objectNOPReplaceOrder.ReportID);

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        DialogWindow frm = new DialogWindow(false) {
                            Owner = System.Windows.Application.Current.MainWindow,
                            txtBlock1 = { Text = strMsg },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0) }
                        };
                        frm.ShowDialog();
                    }));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion

        #region 修改價格與委託量
        /// <summary>
        /// 修改價格與委託量
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplacePriceAndQtyOrder(OrderData ordData)
        {
            try
            {
                //--更換物件，原來是在不同Thread中，物件被註銷導致它失敗
                NOPReplaceOrder objectNOPReplaceOrder = new NOPReplaceOrder();
                // Combines the price rules of ReplacePriceOrder with the quantity of
                // ReplaceQtyOrder. Unlike those two, it copies no TimeInForce onto the request.
                objectNOPReplaceOrder.ReplaceExecType = 2;//改價與改量
                objectNOPReplaceOrder.ReportID = ordData.ReportID;
                objectNOPReplaceOrder.OrderQty = ordData.OrderQty;

                decimal o;
                if (!string.IsNullOrEmpty(ordData.StopPrice) && decimal.TryParse(ordData.StopPrice, out o))
                    objectNOPReplaceOrder.StopPrice = Util.ConvertToTrade(ordData.Symbol, ordData.StopPrice);
                else if (!string.IsNullOrEmpty(ordData.DisplayPrice) && decimal.TryParse(ordData.DisplayPrice, out o))
                    objectNOPReplaceOrder.Price = Util.ConvertToTrade(ordData.Symbol, ordData.DisplayPrice);

                int iReturn = _tradeApi.ReplaceOrder(objectNOPReplaceOrder);

                _logManager.Debug($"[ReplacePriceAndQtyOrder] ReportID=" + ordData.ReportID
                    + " OrderAction=" + ordData.OrderAction + " OrderQty=" + ordData.OrderQty + " ret=" + iReturn.ToString() );
                if (iReturn < 0)
                {
                    string strMsg = Util.GetNewOrderErrorMsg(iReturn);
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "[ReplacePriceAndQtyOrder] error message = " + strMsg + " ReportID = " + objectNOPReplaceOrder.ReportID);

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        DialogWindow frm = new DialogWindow(false) {
                            Owner = System.Windows.Application.Current.MainWindow,
                            txtBlock1 = { Text = strMsg },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0) }
                        };
                        frm.ShowDialog();
                    }));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion

        #region 轉換Dollar Greeks顯示格式
        /// <summary>
        /// Formats a Dollar Greeks value held as a fixed-point long scaled by 10^10. long.MinValue
        /// is the no-value marker and shows as "-".
        /// </summary>
        public string ConvertToDollarGreeksString(long val)
        {
            try
            {
                if (val == long.MinValue)
                {
                    return "-";
                }

                // With ShortDollarGreeks "1", values from 100,000,000 up are divided by
                // 100,000,000 and rounded to two places. Values from 100,000 up are divided by
                // 10,000 and rounded to whole units. Each is followed by a space and the matching
                // unit string. For val 25,000,000,000,000,000 the scaled value is 2,500,000,
                // giving "250" plus DisplayUnitString_10000.
                if (ShortDollarGreeks == "1")
                {
                    decimal dec = (decimal)val / 10000000000;
                    if (Math.Abs(dec) >= 100000000)
                    {
                        decimal convVal = Math.Round(dec / 100000000, 2);
                        return convVal.ToString() + " " + DisplayUnitString_100000000;
                    }
                    else if (Math.Abs(dec) >= 100000)
                    {
                        decimal convVal = Math.Round(dec / 10000, 0);
                        return convVal.ToString() + " " + DisplayUnitString_10000;
                    }
                    else
                    {
                        // Below 100,000 the value has no group separators, and zero or two
                        // decimals follow MarginIsIntegerType.
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                        {
                            return dec.ToString("F0");
                        }
                        else
                        {
                            return dec.ToString("F2");
                        }
                    }
                }

                // Without abbreviation the N formats add the current culture's group separators. A
                // scaled 1234567.891 prints as "1,234,567.89" with N2 or "1,234,568" with N0 under
                // comma grouping.
                decimal val2 = (decimal)val / 10000000000;
                
                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                {
                    return val2.ToString("N0");
                }
                else
                {
                    return val2.ToString("N2");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and yield an empty string rather than "-".
                _logManager.Error(this, ex);
            }
            return "";
        }

        /// <summary>
        /// Uses the same rules as the long overload, but the input is already in display units, so
        /// there is no division by 10^10. The marker test compares against long.MinValue converted
        /// to decimal.
        /// </summary>
        public string ConvertToDollarGreeksString(decimal val)
        {
            try
            {
                if (val == long.MinValue)
                {
                    return "-";
                }
                // For 123,456,789.4 the first branch gives 1.23 followed by
                // DisplayUnitString_100000000.
                if (ShortDollarGreeks == "1")
                {
                    if (Math.Abs(val) >= 100000000)
                    {
                        decimal convVal = Math.Round(val / 100000000, 2);
                        return convVal.ToString() + " " + DisplayUnitString_100000000;
                    }
                    else if (Math.Abs(val) >= 100000)
                    {
                        decimal convVal = Math.Round(val/ 10000, 0);
                        return convVal.ToString() + " " + DisplayUnitString_10000;
                    }
                    else
                    {
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                        {
                            return val.ToString("F0");
                        }
                        else
                        {
                            return val.ToString("F2");
                        }
                    }
                }

                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                {
                    return val.ToString("N0");
                }
                else
                {
                    return val.ToString("N2");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";
        }

        /// <summary>
        /// 轉換Dollar Greeks顯示格式
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string ConvertToDollarGreeksString(string val)
        {
            try
            {
                // Null or empty text shows "-". Text that is not a whole number and the
                // long.MinValue marker both return "", whereas the long overload shows "-" for the
                // marker.
                if (string.IsNullOrEmpty(val))
                {
                    return "-";
                }

                long lng;

                if (long.TryParse(val, out lng))
                {
                    if (lng == long.MinValue)
                    {
                        return "";
                    }

                    if (ShortDollarGreeks == "1")
                    {
                        // Past the parse, the steps match the long overload: scale down by 10^10,
                        // then abbreviate or format by the same thresholds and settings.
                        decimal dec = (decimal)lng / 10000000000;
                        if (Math.Abs(dec) >= 100000000)
                        {
                            decimal convVal = Math.Round(dec / 100000000,2);
                            return convVal.ToString() + " " + DisplayUnitString_100000000;
                        }
                        else if (Math.Abs(dec) >= 100000)
                        {
                            decimal convVal = Math.Round(dec / 10000, 0);
                            return convVal.ToString() + " " + DisplayUnitString_10000;
                        }
                        else
                        {
                            if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                            {
                                return dec.ToString("F0");
                            }
                            else
                            {
                                return dec.ToString("F2");
                            }
                        }
                    }

                    decimal val2 = (decimal)lng / 10000000000;

                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                    {
                        return val2.ToString("N0");
                    }
                    else
                    {
                        return val2.ToString("N2");
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";
        }
        #endregion

        #region 轉換TCore格式顯示
        /// <summary>
        /// Converts a decimal price into TCore's fixed-point long by multiplying by 10^10 and
        /// truncating toward zero, so 12.5 becomes 125000000000. The result is formatted by the
        /// long overload. The decimal-to-long cast throws OverflowException above about
        /// 922,337,203.68 in magnitude; the handler logs it and returns "".
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, decimal price, int digit)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return "-";
                }

                return TCoreConvertToDisplay(symbolkey, (long)(price * 10000000000), digit);
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";
        }

        /// <summary>
        /// An empty symbol, an empty value and non-integer text all return "". An integer string
        /// goes to the long overload, which returns "-" for its own empty-symbol and marker cases.
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, string val, int digit)
        {
            if (string.IsNullOrEmpty(symbolkey))
            {
                return "";
            }

            if (string.IsNullOrEmpty(val))
            {
                return "";
            }

            long lng = 0;

            if (long.TryParse(val, out lng))
            {
                return TCoreConvertToDisplay(symbolkey, long.Parse(val), digit);
            }
            return "";
        }

        /// <summary>
        /// 轉換TCore格式顯示
        /// digit為-1時，用TickSize判斷正確位數
        /// digit為-2時，用TickSize+平均成本顯示小數位數判斷正確位數
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        /// <param name="digit"></param>
        /// <returns></returns>
        public string TCoreConvertToDisplay(string symbolkey, long lng, int digit)
        {
            try
            {
                int openDigit = digit;//--要暫存原始數字，不然會影響判斷

                if (string.IsNullOrEmpty(symbolkey))
                {
                    return "-";
                }
                if (lng == long.MinValue)
                {
                    return "-";
                }

                bool isMoney = false;
                // -1 uses the tick size's decimal count, -2 adds AvgPriceShowDigitLength to that
                // count, and -3 marks money with 0 or 2 decimals. Any other value is the decimal
                // count itself. With tick size "0.05" and AvgPriceShowDigitLength 2, -2 resolves
                // to 4.
                if (digit == -1 || digit == -2)//浮動損益看『TickSize』
                {
                    // The "2" selector is passed unchanged and its result is treated as the
                    // tick-size text. GetTickSizeDigit ignores that text when the product is
                    // already cached.
                    string TickSize = Util.GetSingleInstrumentInfo("2", symbolkey);
                    int tickDigit = GetTickSizeDigit(symbolkey, TickSize);
                    if (digit == -1)
                    {
                        digit = tickDigit;
                    }
                    if (digit == -2)
                    {
                        digit = tickDigit + _gobalSetting.AvgPriceShowDigitLength;
                    }
                }
                else if (digit == -3)//這是特別給金額顯示的
                {
                    isMoney = true;

                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                    {
                        digit = 0;
                    }
                    else
                    {
                        digit = 2;
                    }
                }

                string price = "";
                // The cache key joins the product prefix, the raw value and the resolved digit, so
                // all contracts of one product share entries. "TC.F.TWF.FITX.HOT" with
                // 125000000000 and digit 1 uses "TC.F.TWF.FITX,125000000000,1". Money and price
                // text sit in separate caches because the same key formats differently.
                string key = ConvertSymbolToProduct(symbolkey) + "," + lng + "," + digit;

                string cachePrice;

                if (isMoney)
                {
                    if (dict_display_money.TryGetValue(key, out cachePrice))
                    {
                        return cachePrice;
                    }
                }
                else
                {
                    if (dict_display_price.TryGetValue(key, out cachePrice))
                    {
                        return cachePrice;
                    }
                }

                try
                {
                    if (isMoney == false)//金額顯示不會有複合式商品
                    {
                        // When either the quote multiplier or the quote denominator parses to more
                        // than 1, Util.ConvertToDisplay formats the value and the resolved digit
                        // is not used. A null or non-numeric setting counts as 0 and does not
                        // select this path.
                        bool isDenominatorMultiple = false;
                        string GD_multiplier = Util.GetSingleInstrumentInfo(QuoteMultiplier, symbolkey);
                        string GD_Denominator = Util.GetSingleInstrumentInfo(QuoteDenominator, symbolkey);

                        if (GD_multiplier != null)
                        {
                            decimal GD_multiplierD = 0;
                            decimal.TryParse(GD_multiplier, out GD_multiplierD);
                            if (GD_multiplierD > 1)
                                isDenominatorMultiple = true;
                        }

                        if (GD_Denominator != null)
                        {
                            decimal GD_DenominatorD = 0;
                            decimal.TryParse(GD_Denominator, out GD_DenominatorD);
                            if (GD_DenominatorD > 1)
                                isDenominatorMultiple = true;
                        }

                        if (isDenominatorMultiple)//複合式商品的倍分母要解決
                        {
                            price = Util.ConvertToDisplay(symbolkey, lng);
                            dict_display_price[key] = price;
                        }
                        else
                        {
                            // Other products divide by 10^10 and print exactly digit decimals, so
                            // 125000000000 with digit 2 gives "12.50".
                            price = ((decimal)lng / 10000000000).ToString("F" + digit);

                            // Only for version "TW" with an original digit of -2 are trailing
                            // zeros and then a trailing point removed. "123.4500" becomes "123.45"
                            // and "120.000" becomes "120", and the trimmed text is cached under
                            // the resolved digit.
                            if (VersionType == "TW")
                                if (openDigit == -2)
                                {
                                    price = price.TrimEnd('0').TrimEnd('.');
                                }

                            dict_display_price[key] = price;
                        }

                        return price;
                    }
                    else
                    {
                        // Money uses N formatting with group separators: 12345678900000000 with
                        // digit 2 gives "1,234,567.89" under comma grouping.
                        price = ((decimal)lng / 10000000000).ToString("N" + digit);
                        dict_display_money[key] = price;
                        return price;
                    }
                }
                catch (Exception) { }
            }
            catch
            {
                // An exception outside the inner block, such as from the tick-size lookup, also
                // shows as "-" and is not logged.
                return "-";
            }

            // Reached only when the inner block throws, for example in an instrument lookup or in
            // formatting. The error is swallowed, the result is "-", and nothing is cached.
            return "-";
        }

        /// <summary>
        /// Returns the symbol up to, but not including, its fourth '.', so "TC.F.TWF.FITX.HOT"
        /// yields "TC.F.TWF.FITX". A symbol with fewer than four dots comes back whole, and null or
        /// empty gives "". This prefix keys the display and digit caches.
        /// </summary>
        private string ConvertSymbolToProduct(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }

            string product = "";

            try
            {
                List<char> trimChar = new List<char>();
                int splitCount = 0;

                foreach (char c in symbol)
                {
                    if (c == '.')
                    {
                        splitCount++;
                    }

                    if (splitCount == 4)
                    {
                        break;
                    }

                    trimChar.Add(c);
                }

                product = new string(trimChar.ToArray());
            }
            catch (Exception) { }

            return product;
        }

        /// <summary>
        /// 取出商品的小數位數，要給看價格變化時使用
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="TickSize"></param>
        /// <returns></returns>
        private int GetTickSizeDigit(string symbolkey, string TickSize)
        {
            int digit = -1;
            string key = ConvertSymbolToProduct(symbolkey);

            try
            {
                int tickSize;

                // The digit is cached per product, so the first tick size seen for a product
                // decides all later results for it, whatever TickSize is passed afterwards.
                if (dict_digit.TryGetValue(key, out tickSize))
                {
                    return tickSize;
                }

                // The digit is the length of the text after the first '.': "0.05" gives 2, "5.0"
                // gives 1 and "1" gives 0. A null or empty tick size leaves -1, which becomes the
                // default 4 below and is cached as well.
                if (!(TickSize == null || TickSize == ""))
                {
                    if (TickSize.Contains("."))
                    {
                        digit = TickSize.Split('.')[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }
                }
            }
            catch (Exception) { }
            if (digit < 0)
            {
                digit = 4;
            }
            dict_digit[key] = digit;
            return digit;
        }

        /// <summary>
        /// 轉換為decimal格式
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="getitemdata"></param>
        /// <returns></returns>
        public decimal TCoreConvertToDecimal(string symbolkey, string getitemdata)
        {
            // An empty symbol, empty text or non-integer text all return 0, so a zero result looks
            // the same as a failed conversion. Valid integers go to the long overload.
            if (string.IsNullOrEmpty(symbolkey))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(getitemdata))
            {
                return 0;
            }

            long lng = 0;

            if (long.TryParse(getitemdata, out lng))
            {
                return TCoreConvertToDecimal(symbolkey, lng);
            }
            return 0;
        }
        #endregion
    }
}
