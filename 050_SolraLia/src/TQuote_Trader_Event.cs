/*
 * Turns clicks on the buy-call, sell-call, buy-put and sell-put check boxes of an option quote
 * grid into add or delete messages for the main form, and sets which check box columns stay
 * enabled. Each click handler finds the strike's OptionData in the shared call or put dictionary,
 * may clear the same kind of box at other strikes, and passes each change to AddDeleteOrder.
 * LockBuySell uses scenarioSelect and the checked rows to set the Enable flags on every PriceData
 * row. SetOldOderType and SetOrderType save and restore order types through the shared
 * oldOrderType list. SetScrollBarVisibility refits both grids' column widths when the dispatcher
 * is idle.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RenteTo
{
    public partial class TQuote : UserControl
    {
        #region 策略

        /// <summary>更新槓桿與溢價率</summary>
        private void UpdateLeverageAndPremiumRate()
        {
            if (globalUserControl.mCommon.is_ETF_Ver)
            {
            }
            else
            {
            }
        }
        #endregion

        #region UpdatePositionValue
        public void UpdatePositionValue()
        {
        }
        #endregion

        #region AddDeleteOrder
        /// <summary>
        /// Builds the payload [option data, side, 1] used by both message kinds. It first sends a
        /// default HV change request with no payload, then either an add-to-strategy message or a
        /// delete. Any type other than "Add" counts as a delete. In this file, side is "1" from the
        /// buy handlers and "2" from the sell handlers.
        /// </summary>
        private void AddDeleteOrder(OptionData data, string side, string type)
        {
            try
            {
                List<object> objs = new List<object>();
                objs.Add(data);
                objs.Add(side);

                // The third payload item is a fixed 1, passed in both the add and the delete
                // message.
                objs.Add(1);

                // Sent before the add or delete on every call, so it goes out for each click and
                // again for each extra delete issued by the handlers' clean-up loops.
                Func.SendMessage(this, MessageType.MainForm_Exchange, null, "OptionTrader_ChangeDefaultHV");

                // The comparison is exact and case-sensitive, so "add" or any other text takes the
                // delete branch.
                if (type == "Add")
                {
                    Func.SendMessage(this, MessageType.MainForm_Exchange, objs, "OptionTrader_AddOrderToStrategyOrder");
                }
                else
                {
                    // A delete sends two messages: the strategy-side delete with the shared list,
                    // then I4_DeleteSymbol with a separate DataObject that carries only symbol,
                    // security name and side.
                    Func.SendMessage(this, MessageType.MainForm_Exchange, objs, "OptionTrader_DeleteOrder");

                    TCoreAPI.DataObject obj = new TCoreAPI.DataObject();
                    obj.Symbol = data.Symbol;
                    obj.SecurityName = data.SecurityName;
                    obj.Side = side;
                    Func.SendMessage(this, MessageType.MainForm_Exchange, obj, "I4_DeleteSymbol");
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the log file and swallowed, so the caller cannot tell
                // which messages went out. For example, a null data argument throws on the delete
                // path after the first two messages were already sent.
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region CheckBoxBuyCall_Click
        /// <summary>
        /// Handles the buy-call box of one strike row; the box's Tag carries the strike as a boxed
        /// decimal, which is used to find the call OptionData. Checking adds the order with side
        /// "1", and unchecking deletes it. Unless noDisableCheckBox is set, a check first records
        /// the current order types, then unchecks and deletes the buy-call box at every other
        /// strike, so only the clicked strike keeps buy call checked.
        /// </summary>
        private void CheckBoxBuyCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The as cast yields null for a sender that is not a CheckBox, which then throws
                // on Tag and lands in the catch below.
                CheckBox checkBox = sender as CheckBox;

                // A box with no Tag is ignored and no message is sent.
                if (checkBox.Tag != null)
                {
                    // Unboxing requires the Tag to hold exactly a decimal; an int or double Tag
                    // throws InvalidCastException, which is caught and logged.
                    decimal price = (decimal)checkBox.Tag;
                    // The indexer throws KeyNotFoundException when the strike has no call entry,
                    // so the null check below only stops entries stored as null.
                    OptionData data = globalUserControl.mCommon.dict_optionDatas_call[price];

                    if (data != null)
                    {
                        // IsChecked is a nullable bool, so comparing it to true sends both false
                        // and the indeterminate null to the delete branch.
                        if (checkBox.IsChecked == true)
                        {
                            // When noDisableCheckBox is set, the single-strike rule is off:
                            // checking simply adds, and other strikes' boxes are left alone.
                            if (!noDisableCheckBox)
                            {
                                #region Old Order Type
                                // The snapshot of order types is taken before any delete message
                                // goes out, so it reflects the orders as they stood before this
                                // click.
                                SetOldOderType();
                                #endregion

                                #region 同Call or Put 用防呆
                                // Walks every row and clears each other row that has buy call
                                // checked. Example: buy call is checked at 100 and the user checks
                                // 110; row 100 is unchecked and deleted with side "1", then 110 is
                                // added.
                                foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                                {
                                    if (priceData.CheckBuyCall && priceData.Price != data.StrikePrice)
                                    {
                                        priceData.CheckBuyCall = false;
                                        // The lookup uses the other row's price, so that row must
                                        // also exist in the call dictionary. Otherwise the
                                        // exception ends the loop, later rows are left as they
                                        // were, and the add for the clicked strike is never sent.
                                        OptionData optionData_delete = globalUserControl.mCommon.dict_optionDatas_call[priceData.Price];
                                        AddDeleteOrder(optionData_delete, "1", "Delete");
                                    }
                                }
                                #endregion
                            }
                            // The add for the clicked strike is sent after the clean-up deletes.
                            AddDeleteOrder(data, "1", "Add");
                        }
                        else
                        {
                            // Unchecking always deletes, whatever noDisableCheckBox holds.
                            AddDeleteOrder(data, "1", "Delete");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the check box keeps the state the click gave
                // it.
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region CheckBoxSellCall_Click
        /// <summary>
        /// Same flow as the buy-call handler, applied to the sell-call column. It uses side "2" and
        /// the call dictionary, and the clean-up clears CheckSellCall at other strikes. Buy-call
        /// boxes are not touched, so a buy call and a sell call can be checked at the same time.
        /// </summary>
        private void CheckBoxSellCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;

                if (checkBox.Tag != null)
                {
                    decimal price = (decimal)checkBox.Tag;
                    OptionData data = globalUserControl.mCommon.dict_optionDatas_call[price];

                    if (data != null)
                    {
                        if (checkBox.IsChecked == true)
                        {
                            if (!noDisableCheckBox)
                            {
                                #region Old Order Type
                                SetOldOderType();
                                #endregion

                                #region 同Call or Put 用防呆
                                foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                                {
                                    // Only the sell-call flag of other rows is tested here; the
                                    // row of the clicked strike is skipped by the price
                                    // comparison.
                                    if (priceData.CheckSellCall && priceData.Price != data.StrikePrice)
                                    {
                                        priceData.CheckSellCall = false;
                                        OptionData optionData_delete = globalUserControl.mCommon.dict_optionDatas_call[priceData.Price];
                                        // Deletes go out with side "2", the same side these orders
                                        // were added with.
                                        AddDeleteOrder(optionData_delete, "2", "Delete");
                                    }
                                }
                                #endregion
                            }
                            // Added after any clean-up deletes, as in the buy-call handler.
                            AddDeleteOrder(data, "2", "Add");
                        }
                        else
                        {
                            AddDeleteOrder(data, "2", "Delete");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region CheckBoxBuyPut_Click
        /// <summary>
        /// Mirror of the buy-call handler for puts. The strike is looked up in the put dictionary,
        /// side is "1", and other rows' CheckBuyPut flags are cleared.
        /// </summary>
        private void CheckBoxBuyPut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;

                if (checkBox.Tag != null)
                {
                    decimal price = (decimal)checkBox.Tag;
                    // Uses the put dictionary, so a strike that exists only in the call dictionary
                    // throws here.
                    OptionData data = globalUserControl.mCommon.dict_optionDatas_put[price];

                    if (data != null)
                    {
                        if (checkBox.IsChecked == true)
                        {
                            if (!noDisableCheckBox)
                            {
                                #region Old Order Type
                                SetOldOderType();
                                #endregion

                                #region 同Call or Put 用防呆
                                foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                                {
                                    if (priceData.CheckBuyPut && priceData.Price != data.StrikePrice)
                                    {
                                        priceData.CheckBuyPut = false;
                                        OptionData optionData_delete = globalUserControl.mCommon.dict_optionDatas_put[priceData.Price];
                                        // AddDeleteOrder receives no call/put flag, so the
                                        // OptionData taken from the put dictionary is what marks
                                        // this delete as a put.
                                        AddDeleteOrder(optionData_delete, "1", "Delete");
                                    }
                                }
                                #endregion
                            }
                            AddDeleteOrder(data, "1", "Add");
                        }
                        else
                        {
                            AddDeleteOrder(data, "1", "Delete");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region CheckBoxSellPut_Click
        /// <summary>
        /// Mirror of the sell-call handler for puts. It uses the put dictionary and side "2", and
        /// clears other rows' CheckSellPut flags.
        /// </summary>
        private void CheckBoxSellPut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;

                if (checkBox.Tag != null)
                {
                    decimal price = (decimal)checkBox.Tag;
                    OptionData data = globalUserControl.mCommon.dict_optionDatas_put[price];

                    if (data != null)
                    {
                        if (checkBox.IsChecked == true)
                        {
                            if (!noDisableCheckBox)
                            {
                                #region Old Order Type
                                SetOldOderType();
                                #endregion

                                #region 同Call or Put 用防呆
                                foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                                {
                                    // Only sell-put flags of rows at other strikes are cleared;
                                    // buy-put boxes stay as they are.
                                    if (priceData.CheckSellPut && priceData.Price != data.StrikePrice)
                                    {
                                        priceData.CheckSellPut = false;
                                        OptionData optionData_delete = globalUserControl.mCommon.dict_optionDatas_put[priceData.Price];
                                        AddDeleteOrder(optionData_delete, "2", "Delete");
                                    }
                                }
                                #endregion
                            }
                            AddDeleteOrder(data, "2", "Add");
                        }
                        else
                        {
                            AddDeleteOrder(data, "2", "Delete");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetOldOderType 紀錄舊單型態
        /// <summary>
        /// Appends one (kind, OrderType2) pair for each order whose symbol contains ".P." (saved as
        /// "Put") or ".C." (saved as "Call"); other symbols are skipped. The list is not cleared
        /// here, so each call adds to what earlier calls left until SetOrderType clears it.
        /// Example: a call order with type 3 and a put order with type 5 add ("Call", 3) and
        /// ("Put", 5).
        /// </summary>
        private void SetOldOderType()
        {
            foreach (OrderData data in globalUserControl.mCommon.orderDatas)
            {
                // ".P." is tested first, so a symbol containing both markers is saved as Put. A
                // null Symbol throws here, and this method has no catch, so the exception goes to
                // the caller.
                if (data.Symbol.Contains(".P."))
                    globalUserControl.mCommon.oldOrderType.Add(new Tuple<string, int>("Put", data.OrderType2));
                else if (data.Symbol.Contains(".C."))
                    globalUserControl.mCommon.oldOrderType.Add(new Tuple<string, int>("Call", data.OrderType2));
            }
        }
        #endregion

        #region SetOrderType 回復舊單型態
        /// <summary>
        /// Restores OrderType2 on each put or call order from the first saved entry of the same
        /// kind, then empties the saved list. FirstOrDefault is used, so when several entries of a
        /// kind exist, every order of that kind gets the earliest saved type. Several entries can
        /// come from several orders or from repeated SetOldOderType calls.
        /// </summary>
        private void SetOrderType()
        {
            foreach (OrderData data in globalUserControl.mCommon.orderDatas)
            {
                if (data.Symbol.Contains(".P."))
                {
                    Tuple<string, int> t = globalUserControl.mCommon.oldOrderType.FirstOrDefault(x => x.Item1 == "Put");
                    // If no entry of this kind was saved, the order's type is left unchanged.
                    if (t != null)
                    {
                        data.OrderType2 = t.Item2;
                    }
                }
                else if (data.Symbol.Contains(".C."))
                {
                    Tuple<string, int> t = globalUserControl.mCommon.oldOrderType.FirstOrDefault(x => x.Item1 == "Call");
                    if (t != null)
                    {
                        data.OrderType2 = t.Item2;
                    }
                }
            }
            // Clearing means the next SetOldOderType starts from an empty list; it runs even when
            // no order matched.
            globalUserControl.mCommon.oldOrderType.Clear();
        }
        #endregion

        #region LockBuySell
        /// <summary>
        /// Sets EnableBuyCall, EnableSellCall, EnableBuyPut and EnableSellPut on every PriceData
        /// row from scenarioSelect and the rows currently checked. It first finds up to two checked
        /// call strikes and up to two checked put strikes, with the side of each. A switch then
        /// picks the rule; several cases only switch flags on and leave the other flags as they
        /// were.
        /// </summary>
        private void LockBuySell()
        {
            try
            {
                // With noDisableCheckBox set, no flag is changed. The click handlers also skip
                // their clean-up in that case.
                if (noDisableCheckBox)
                    return;
                // A value of 1 means the strike's buy box was checked and 2 its sell box; 0 means
                // no strike was found.
                int call_Buy_Sell = 0;
                int call_Buy_Sell2 = 0;

                int put_Buy_Sell = 0;
                int put_Buy_Sell2 = 0;
                // decimal.Zero also means "not found". A checked row priced 0 therefore leaves its
                // slot still looking empty, and the next checked row takes that slot.
                decimal callPrice = decimal.Zero;
                decimal callPrice2 = decimal.Zero;

                decimal putPrice = decimal.Zero;
                decimal putPrice2 = decimal.Zero;

                foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                {
                    // Rows are taken in collection order. If both buy and sell call are checked on
                    // one row, the ternary records that row as a buy (1).
                    if (priceData.CheckBuyCall || priceData.CheckSellCall) // Call
                    {
                        if (callPrice == decimal.Zero)
                        {
                            callPrice = priceData.Price;
                            call_Buy_Sell = (priceData.CheckBuyCall ? 1 : 2);
                        }
                        else if (callPrice2 == decimal.Zero)
                        {
                            callPrice2 = priceData.Price;
                            call_Buy_Sell2 = (priceData.CheckBuyCall ? 1 : 2);
                            // This break ends the whole row scan, not only the call search, once a
                            // second call strike is recorded.
                            break;
                        }
                    }

                    if (priceData.CheckBuyPut || priceData.CheckSellPut) // Put
                    {
                        if (putPrice == decimal.Zero)
                        {
                            putPrice = priceData.Price;
                            put_Buy_Sell = (priceData.CheckBuyPut ? 1 : 2);
                        }
                        else if (putPrice2 == decimal.Zero)
                        {
                            putPrice2 = priceData.Price;
                            put_Buy_Sell2 = (priceData.CheckBuyPut ? 1 : 2);
                            // Likewise ends the whole scan once a second put strike is recorded.
                            break;
                        }
                    }
                }

                // Switch on the string code; a null scenarioSelect matches no case label and goes
                // to default. Cases 1 to 6, 11, 12 and 203 to 210 only set their columns to true
                // and never disable anything.
                switch (globalUserControl.mCommon.scenarioSelect)
                {
                    case "1":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                        }
                        break;
                    case "2":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyPut = true;
                        }
                        break;
                    case "3":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellCall = true;
                        }
                        break;
                    case "4":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellPut = true;
                        }
                        break;
                    case "5":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                            item.EnableBuyPut = true;
                        }
                        break;
                    case "6":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellCall = true;
                            item.EnableSellPut = true;
                        }
                        break;
                    
                    case "7":
                        #region 勇奔形
                        // For a checked buy call at strike K, sell-call boxes are disabled at K
                        // and below and enabled above. For a sell call, buy-call boxes are
                        // disabled at K and above and enabled below. Example: a buy call at 100
                        // with rows 90, 100 and 110 leaves sell call enabled only at 110.
                        if (callPrice != decimal.Zero)
                        {
                            if (call_Buy_Sell == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= callPrice)
                                    {
                                        item.EnableSellCall = false;
                                    }
                                    else
                                    {
                                        item.EnableSellCall = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= callPrice)
                                    {
                                        item.EnableBuyCall = false;
                                    }
                                    else
                                    {
                                        item.EnableBuyCall = true;
                                    }
                                }
                            }
                        }

                        // The second strike is applied after the first and rewrites every row of
                        // its flag, so when both strikes are on the same side, the second boundary
                        // wins. Example: buy calls at 100 and 110 leave sell call enabled only
                        // above 110.
                        if (callPrice2 != decimal.Zero)
                        {
                            if (call_Buy_Sell2 == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= callPrice2)
                                    {
                                        item.EnableSellCall = false;
                                    }
                                    else
                                    {
                                        item.EnableSellCall = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= callPrice2)
                                    {
                                        item.EnableBuyCall = false;
                                    }
                                    else
                                    {
                                        item.EnableBuyCall = true;
                                    }
                                }
                            }
                        }
                        #endregion
                        break;
                    case "8":
                        #region 勇浪形
                        // All put boxes are reset to enabled first, so the strike passes below can
                        // only disable, and the limits from both strikes add up. A buy put at K
                        // disables sell put at K and above; a sell put at K disables buy put at K
                        // and below.
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyPut = true;
                            item.EnableSellPut = true;
                        }

                        // Example: rows 90, 100 and 110 with a buy put at 100 leave sell put
                        // enabled only at 90.
                        if (putPrice != decimal.Zero)
                        {
                            if (put_Buy_Sell == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= putPrice)
                                    {
                                        item.EnableSellPut = false;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= putPrice)
                                    {
                                        item.EnableBuyPut = false;
                                    }
                                }
                            }
                        }

                        // With no reset between passes, a second buy put at 90 after one at 100
                        // disables sell put at 90 and above, combining both limits.
                        if (putPrice2 != decimal.Zero)
                        {
                            if (put_Buy_Sell2 == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= putPrice2)
                                    {
                                        item.EnableSellPut = false;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= putPrice2)
                                    {
                                        item.EnableBuyPut = false;
                                    }
                                }
                            }
                        }
                        #endregion
                        break;
                    case "9":
                        #region 同買不同洨
                        // Same pattern as case "7" but on puts. A buy put at K disables sell put
                        // at K and below and enables it above; a sell put disables buy put at K
                        // and above and enables it below. Each pass rewrites every row.
                        if (putPrice != decimal.Zero)
                        {
                            if (put_Buy_Sell == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= putPrice)
                                    {
                                        item.EnableSellPut = false;
                                    }
                                    else
                                    {
                                        item.EnableSellPut = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= putPrice)
                                    {
                                        item.EnableBuyPut = false;
                                    }
                                    else
                                    {
                                        item.EnableBuyPut = true;
                                    }
                                }
                            }
                        }

                        // The second put strike overwrites the first one's result for the same
                        // flag, as in case "7".
                        if (putPrice2 != decimal.Zero)
                        {
                            if (put_Buy_Sell2 == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= putPrice2)
                                    {
                                        item.EnableSellPut = false;
                                    }
                                    else
                                    {
                                        item.EnableSellPut = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= putPrice2)
                                    {
                                        item.EnableBuyPut = false;
                                    }
                                    else
                                    {
                                        item.EnableBuyPut = true;
                                    }
                                }
                            }
                        }
                        #endregion
                        break;
                    case "10":
                        #region 同賣不同洨
                        // Mirror of case "8" on calls. Both call columns are reset to enabled,
                        // then a buy call at K disables sell call at K and above, and a sell call
                        // at K disables buy call at K and below.
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                            item.EnableSellCall = true;
                        }

                        // Example: a sell call at 100 with rows 90, 100 and 110 leaves buy call
                        // enabled only at 110.
                        if (callPrice != decimal.Zero)
                        {
                            if (call_Buy_Sell == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= callPrice)
                                    {
                                        item.EnableSellCall = false;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= callPrice)
                                    {
                                        item.EnableBuyCall = false;
                                    }
                                }
                            }
                        }

                        if (callPrice2 != decimal.Zero)
                        {
                            if (call_Buy_Sell2 == 1)
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price >= callPrice2)
                                    {
                                        item.EnableSellCall = false;
                                    }
                                }
                            }
                            else
                            {
                                foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                                {
                                    if (item.Price <= callPrice2)
                                    {
                                        item.EnableBuyCall = false;
                                    }
                                }
                            }
                        }
                        #endregion
                        break;
                    case "11":
                        #region 多頭避險
                        // Enables both buy columns on every row and leaves the sell columns as
                        // they were.
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                            item.EnableBuyPut = true;
                        }
                        break;
                    #endregion
                    case "12":
                        #region 空頭避險
                        // Enables both sell columns on every row and leaves the buy columns as
                        // they were.
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellCall = true;
                            item.EnableSellPut = true;
                        }
                        break;
                    #endregion
                    
                    // Codes 101 to 109 share one rule: each of the four columns is enabled on
                    // every row when at least one row has that box checked, and disabled
                    // everywhere otherwise. Example: with one buy call checked and nothing else,
                    // only the buy-call column stays enabled; with nothing checked, all four
                    // columns are disabled.
                    case "101":
                    case "102":
                    case "103":
                    case "104":
                    case "105":
                    case "106":
                    case "107":
                    case "108":
                    case "109":
                        #region 鎖住
                        {
                            // Unlike the strike scan above, these flags look at every row and are
                            // not limited to two strikes.
                            bool checkBuyCall = false;
                            bool checkSellCall = false;
                            bool checkBuyPut = false;
                            bool checkSellPut = false;

                            foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                            {
                                if (item.CheckBuyCall)
                                {
                                    checkBuyCall = true;
                                }

                                if (item.CheckSellCall)
                                {
                                    checkSellCall = true;
                                }

                                if (item.CheckBuyPut)
                                {
                                    checkBuyPut = true;
                                }

                                if (item.CheckSellPut)
                                {
                                    checkSellPut = true;
                                }
                            }
                            // The second pass applies the four results to all rows, including the
                            // checked ones.
                            foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                            {
                                if (checkBuyCall)
                                {
                                    item.EnableBuyCall = true;
                                }
                                else
                                {
                                    item.EnableBuyCall = false;
                                }

                                if (checkSellCall)
                                {
                                    item.EnableSellCall = true;
                                }
                                else
                                {
                                    item.EnableSellCall = false;
                                }

                                if (checkBuyPut)
                                {
                                    item.EnableBuyPut = true;
                                }
                                else
                                {
                                    item.EnableBuyPut = false;
                                }

                                if (checkSellPut)
                                {
                                    item.EnableSellPut = true;
                                }
                                else
                                {
                                    item.EnableSellPut = false;
                                }
                            }
                        }
                        break;
                    #endregion

                    // Codes 201 and 202 leave every Enable flag as it was.
                    case "201":
                        //全暗
                        break;
                    case "202":
                        //全開
                        break;
                    // Codes 203 to 210 each switch one column on for all rows. They pair up: 203
                    // and 207 both enable buy put, 204 and 208 buy call, 205 and 209 sell call,
                    // and 206 and 210 sell put.
                    case "203":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyPut = true;
                        }
                        break;
                    case "204":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                        }
                        break;
                    case "205":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellCall = true;
                        }
                        break;
                    case "206":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellPut = true;
                        }
                        break;
                    case "207":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyPut = true;
                        }
                        break;
                    case "208":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                        }
                        break;
                    case "209":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellCall = true;
                        }
                        break;
                    case "210":
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableSellPut = true;
                        }
                        break;
                    // Any other code, null included, enables all four columns on every row.
                    default:
                        foreach (PriceData item in globalUserControl.mCommon.priceDatas)
                        {
                            item.EnableBuyCall = true;
                            item.EnableBuyPut = true;
                            item.EnableSellCall = true;
                            item.EnableSellPut = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as one from a null priceDatas, are logged and swallowed; rows
                // already updated keep their new flags.
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetScrollBarVisibility 調整 Grid 顯示

        /// <summary>
        /// Queues the same refit twice on the UI dispatcher, first at ContextIdle and then at the
        /// lower ApplicationIdle priority, and returns at once. Each pass auto-sizes the columns of
        /// dataGrid_Call and dataGrid_Put and compares their total visible width with the matching
        /// scroll viewer. If the columns are too wide, it shows the horizontal scroll bar; if they
        /// fit, it hides the bar and turns the columns into proportional star widths that fill the
        /// viewer.
        /// </summary>
        public void SetScrollBarVisibility()
        {
            try
            {
                // ContextIdle      ApplicationIdle
                for (int i = 0; i <= 1; i++)
                {
                    // ContextIdle outranks ApplicationIdle in WPF, so the first queued pass runs
                    // before the second, and the second sees the layout the first left behind.
                    System.Windows.Threading.DispatcherPriority priority = (i == 0) ? System.Windows.Threading.DispatcherPriority.ContextIdle : System.Windows.Threading.DispatcherPriority.ApplicationIdle;

                    // The null-conditional skips queuing when Dispatcher is null. BeginInvoke does
                    // not wait, so the work runs later on the UI thread.
                    this.Dispatcher?.BeginInvoke(priority, (ThreadStart)(() =>
                    {
                        try
                        {
                            //並行線程 threads（如 ApplicationIdle）用以保留 CPU 以處理較高優先順序的工作，例如處理使用者輸入,等到空閒才會執行這個代碼BLOCK,避免無限迴圈導致CPU佔用過高

                            foreach (var col in dataGrid_Call.Columns)
                            {
                                // Setting 0 and then Auto makes each column re-measure to its
                                // content, which drops any star width left by an earlier pass.
                                col.Width = new DataGridLength(0);
                                col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            foreach (var col in dataGrid_Put.Columns)
                            {
                                col.Width = new DataGridLength(0);
                                col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            // UpdateLayout forces the measure now, so the ActualWidth values read
                            // below hold the auto-sized widths.
                            dataGrid_Call.UpdateLayout();
                            dataGrid_Put.UpdateLayout();

                            bool isWidthCall, isWidthPut;

                            isWidthCall = true;
                            isWidthPut = true;

                            // 紀錄原始 ColumnWidth 以便  Grid尺寸不足時 的 columns 寬度自動調整(s寬度固定 / size只增不減)
                            Dictionary<string, double> callColWidths = new Dictionary<string, double>();
                            Dictionary<string, double> putColWidths = new Dictionary<string, double>();


                            double total_call_col_width = 0;
                            double total_put_col_width = 0;

                            foreach (var item in dataGrid_Call.Columns)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    total_call_col_width += item.ActualWidth;
                                    // Keyed by header text, so two visible columns with the same
                                    // header share one entry that holds the later width, while
                                    // both still add to the total. A null Header throws here and
                                    // ends the pass in the inner catch.
                                    callColWidths[item.Header.ToString()] = item.ActualWidth;
                                }
                            }

                            foreach (var item in dataGrid_Put.Columns)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    total_put_col_width += item.ActualWidth;
                                    putColWidths[item.Header.ToString()] = item.ActualWidth;
                                }
                            }

                            Func.SystemLogger(LogStatus.DEBUG, this, "[SetScrollBarVisibility] total_call_col_width=" + total_call_col_width + " scrollViewer_Call.ActualWidth=" + scrollViewer_Call.ActualWidth);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[SetScrollBarVisibility] total_put_col_width=" + total_put_col_width + " scrollViewer_Put.ActualWidth=" + scrollViewer_Put.ActualWidth);

                            // The 2 subtracted from the viewer's width is for the border line; a
                            // grid whose columns fit in what remains gets no scroll bar.
                            if (total_call_col_width <= scrollViewer_Call.ActualWidth - 2)//-2指的是 黑色的邊線,這個BORDER +用來顯示玩SHOW/HIDE SCROLLBAR
                            {
                                isWidthCall = false;
                            }
                            else
                            {
                                isWidthCall = true;
                            }

                            // The call grid's result also drives dataGrid_Price's horizontal
                            // scroll bar; the put grid's result only drives scrollViewer_Put.
                            if (isWidthCall)
                            {
                                dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                            else
                            {
                                dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                                foreach (var item in dataGrid_Call.Columns)
                                {
                                    if (item.Visibility == Visibility.Visible)
                                    {
                                        // Cleared to 0 before the star value is set, as in the
                                        // reset loop above.
                                        item.Width = new DataGridLength(0);
                                        // Each column's share of the auto-sized total becomes its
                                        // star weight. Example: widths 60 and 40 give weights 0.6
                                        // and 0.4, which in a 300-wide area become 180 and 120.
                                        double colWidth = callColWidths[item.Header.ToString()] / total_call_col_width; // 紀錄原始 ColumnWidth
                                        item.Width = new DataGridLength(colWidth, DataGridLengthUnitType.Star);
                                    }
                                }
                                // Forces the new star widths to take effect within this pass.
                                dataGrid_Call.UpdateLayout();
                            }

                            if (total_put_col_width <= scrollViewer_Put.ActualWidth - 2)//-2指的是 黑色的邊線,這個BORDER +用來顯示玩SHOW/HIDE SCROLLBAR
                            {
                                isWidthPut = false;
                            }
                            else
                            {
                                isWidthPut = true;
                            }
                            if (isWidthPut)
                            {
                                scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                            else
                            {
                                scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                                foreach (var item in dataGrid_Put.Columns)
                                {
                                    // The Count check skips the star step when no visible put
                                    // column was recorded.
                                    if (item.Visibility == Visibility.Visible && putColWidths.Count > 0)
                                    {
                                        item.Width = new DataGridLength(0);
                                        // Same proportional weight as on the call side, using the
                                        // put grid's own total.
                                        double colWidth = putColWidths[item.Header.ToString()] / total_put_col_width;// 紀錄原始 ColumnWidth
                                        item.Width = new DataGridLength(colWidth, DataGridLengthUnitType.Star);
                                    }
                                }
                                dataGrid_Put.UpdateLayout();
                            }

                            // The outer grid is re-laid out last, after both grids have their new
                            // widths.
                            myGrid.UpdateLayout();

                        }
                        catch (Exception ex)
                        {
                            // Failures inside the queued work are caught here, because the outer
                            // catch only covers the queuing.
                            Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while queuing the two passes reach this catch.
                Func.SystemLogger(LogStatus.LOGFILE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
