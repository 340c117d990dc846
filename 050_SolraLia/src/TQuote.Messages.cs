/*
 * Handles framework messages for the option-chain quote control and works out where the high and
 * low marks go among the strike rows. OnFrameworkMessageEx switches on the group string of each
 * message. Depending on the group, it rewrites stored app properties, changes the shared row
 * collections held in globalUserControl.mCommon, or changes the three data grids, and then calls
 * helper methods to re-apply the view. FindTargetPrice averages a put-call-parity estimate over
 * paired call and put rows. SetHighLowPrice hides every high and low marker, then shows the ones
 * it finds by scanning list_price in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using I4Framework;
using TCoreAPI;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using SoftwareArchitects.Windows.Controls;

namespace RenteTo
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Single entry point for messages from the framework; Group carries the message name and
        /// MsgData carries its payload, whose type depends on the case. MsgType is not read. Group
        /// must not be null, because ToString is called on it right away.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Any exception from any case is caught at the end and written to the system log, so a
            // bad payload leaves the control running and the message simply has no further effect.
            try
            {
                // Matching is exact and case-sensitive on the group text. Groups that are not
                // listed fall through to the default case.
                switch (Group.ToString())
                {
                    // Toggles the extended style resource. MsgData "0" asks to turn it off; any
                    // other value asks to turn it on. A dialog is shown only when the request
                    // would change the stored value.
                    case "ChangeStyle":
                        {
                            // The current setting is read once and compared with an empty string,
                            // so an empty value means the extended resources are off.
                            string TheExtendedResource = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                            if (MsgData.ToString() == "0")
                            {
                                // Only when extended resources are currently on does turning them
                                // off need confirmation; if they are already off, nothing happens.
                                if (TheExtendedResource != "")
                                {
                                    DialogWindow tdialog = new DialogWindow(false);
                                    tdialog.Owner = Window.GetWindow(this);
                                    // With the no button hidden, the dialog works as a notice that
                                    // the change applies after a restart.
                                    tdialog.btn_no.Visibility = Visibility.Hidden;
                                    tdialog.txtBlock1.Text = Func.GetResource("OptionTQuote.k1410", "Style setting will take effect next time APP starting.").ToString();
                                    tdialog.Width = 350;
                                    tdialog.ShowDialog();
                                    // The property is cleared only when the dialog returns true.
                                    // Closing it any other way leaves the stored setting as it
                                    // was.
                                    if (tdialog.DialogResult != null && tdialog.DialogResult == true)
                                    {
                                        Func.SetAppCommonProperty("AppExtendedResources", "");
                                    }
                                }
                            }
                            else
                            {
                                // Mirror of the branch above: the dialog appears only when the
                                // setting is currently empty. Confirming stores "A", which makes
                                // the next read of AppExtendedResources non-empty.
                                if (TheExtendedResource == "")
                                {
                                    DialogWindow tdialog = new DialogWindow(false);
                                    tdialog.Owner = Window.GetWindow(this);
                                    tdialog.btn_no.Visibility = Visibility.Hidden;
                                    tdialog.txtBlock1.Text = Func.GetResource("OptionTQuote.k1410", "Style setting will work next time start app.").ToString();
                                    tdialog.Width = 350;
                                    tdialog.ShowDialog();
                                    if (tdialog.DialogResult != null && tdialog.DialogResult == true)
                                    {
                                        Func.SetAppCommonProperty("AppExtendedResources", "A");
                                    }
                                }
                            }
                            break;
                        }
                    // Restores the column layout to defaults. Each default value is read with
                    // GetAppCommonDefaultProperty and written back as the current property. After
                    // that, the view-refresh helpers run, so they are called only once every
                    // default has been stored.
                    case "OptionTrader_ResetToDefault":
                        {
                            //套用TWOptionTrader恢復預設
                            string tmp = Func.GetAppCommonDefaultProperty("ColumnFontSize", "").ToString();

                            // Holds the default strike-sort value. ChangeStrikePriceSort receives
                            // it after both branches finish, so it must be declared outside them.
                            string ColumnOrderDefCall = "";
                            // Options-board mode uses its own set of keys ending in _OB, so
                            // resetting one mode leaves the other mode's settings untouched.
                            if (globalUserControl.isOBOPTIONS)
                            {
                                string visibleC = Func.GetAppCommonDefaultProperty("SolraLia_ColumnVisibleCall_OB", "").ToString();
                                string visibleP = Func.GetAppCommonDefaultProperty("SolraLia_ColumnVisiblePut_OB", "").ToString();
                                string orderC = Func.GetAppCommonDefaultProperty("SolraLia_ColumnOrderCall_OB", "").ToString();
                                string orderP = Func.GetAppCommonDefaultProperty("SolraLia_ColumnOrderPut_OB", "").ToString();
                                // ColumnSync and ColumnSymmetry are fields, so the reset also
                                // changes the values the default case later overwrites from the
                                // setting window checkboxes.
                                ColumnSync = Func.GetAppCommonDefaultProperty("ColumnSync_OB", "").ToString();
                                ColumnSymmetry = Func.GetAppCommonDefaultProperty("ColumnSymmetry_OB", "").ToString();
                                // When no default exists, the bar is shown ("1") and change
                                // colouring is off ("0"), as the fallbacks passed to the lookup
                                // show.
                                globalUserControl.mCommon.BarValueShowHide = Func.GetAppCommonDefaultProperty("TQuoteBarValueShowHide_OB", "1").ToString();
                                ColumnOrderDefCall = Func.GetAppCommonDefaultProperty("StrikePriceSortType_OB", "").ToString();
                                globalUserControl.mCommon.UpdateChangeColor = Func.GetAppCommonDefaultProperty("TQuoteUpdateChangeColor_OB", "0").ToString();
                                //2023/7/18 SOLO-15923 幫客戶加TQuote BarValue欄位反應量(DDE可用)
                                globalUserControl.mCommon.BarValuePropertyName = Func.GetAppCommonDefaultProperty("SolraLia_BarValuePropertyName_OB", "TradeVolume").ToString();

                                // The bar-value property name falls back to TradeVolume when no
                                // default is stored, and it is persisted right away.
                                Func.SetAppCommonProperty("SolraLia_BarValuePropertyName_OB", globalUserControl.mCommon.BarValuePropertyName);

                                Func.SetAppCommonProperty("ColumnSync_OB", ColumnSync);
                                Func.SetAppCommonProperty("ColumnSymmetry_OB", ColumnSymmetry);
                                Func.SetAppCommonProperty("SolraLia_ColumnVisibleCall_OB", visibleC);
                                Func.SetAppCommonProperty("SolraLia_ColumnVisiblePut_OB", visibleP);
                                Func.SetAppCommonProperty("SolraLia_ColumnOrderCall_OB", orderC);
                                Func.SetAppCommonProperty("SolraLia_ColumnOrderPut_OB", orderP);
                                Func.SetAppCommonProperty("TQuoteBarValueShowHide_OB", globalUserControl.mCommon.BarValueShowHide);
                                Func.SetAppCommonProperty("StrikePriceSortType_OB", ColumnOrderDefCall);
                                Func.SetAppCommonProperty("TQuoteUpdateChangeColor_OB", globalUserControl.mCommon.UpdateChangeColor);
                            }
                            else
                            {
                                // Same reset for the normal mode, using the key names without the
                                // _OB suffix.
                                string visibleC = Func.GetAppCommonDefaultProperty("SolraLia_ColumnVisibleCall", "").ToString();
                                string visibleP = Func.GetAppCommonDefaultProperty("SolraLia_ColumnVisiblePut", "").ToString();
                                string orderC = Func.GetAppCommonDefaultProperty("SolraLia_ColumnOrderCall", "").ToString();
                                string orderP = Func.GetAppCommonDefaultProperty("SolraLia_ColumnOrderPut", "").ToString();
                                ColumnSync = Func.GetAppCommonDefaultProperty("ColumnSync", "").ToString();
                                ColumnSymmetry = Func.GetAppCommonDefaultProperty("ColumnSymmetry", "").ToString();
                                globalUserControl.mCommon.BarValueShowHide = Func.GetAppCommonDefaultProperty("TQuoteBarValueShowHide", "1").ToString();
                                ColumnOrderDefCall = Func.GetAppCommonDefaultProperty("StrikePriceSortType", "").ToString();
                                globalUserControl.mCommon.UpdateChangeColor = Func.GetAppCommonDefaultProperty("TQuoteUpdateChangeColor", "0").ToString();
                                //2023/7/18 SOLO-15923 幫客戶加TQuote BarValue欄位反應量(DDE可用)
                                globalUserControl.mCommon.BarValuePropertyName = Func.GetAppCommonDefaultProperty("SolraLia_BarValuePropertyName", "TradeVolume").ToString();

                                Func.SetAppCommonProperty("SolraLia_BarValuePropertyName", globalUserControl.mCommon.BarValuePropertyName);

                                Func.SetAppCommonProperty("ColumnSync", ColumnSync);
                                Func.SetAppCommonProperty("ColumnSymmetry", ColumnSymmetry);
                                // Here the column visibility and order values read from the
                                // SolraLia_ default keys are stored under the RenteTo_ key names.
                                Func.SetAppCommonProperty("RenteTo_ColumnVisibleCall", visibleC);
                                Func.SetAppCommonProperty("RenteTo_ColumnVisiblePut", visibleP);
                                Func.SetAppCommonProperty("RenteTo_ColumnOrderCall", orderC);
                                Func.SetAppCommonProperty("RenteTo_ColumnOrderPut", orderP);
                                Func.SetAppCommonProperty("TQuoteBarValueShowHide", globalUserControl.mCommon.BarValueShowHide);
                                Func.SetAppCommonProperty("StrikePriceSortType", ColumnOrderDefCall);
                                Func.SetAppCommonProperty("TQuoteUpdateChangeColor", globalUserControl.mCommon.UpdateChangeColor);
                            }
                            // The font size default is read before the mode branch and written for
                            // both modes.
                            Func.SetAppCommonProperty("ColumnFontSize", tmp);

                            // After the stored values are reset, the columns, their order, the
                            // scroll bars, the strike sort and the bar value are re-applied to the
                            // grids in that sequence.
                            RestoreColumnSetting();
                            SetColumnOrderFromCall();
                            SetScrollBarVisibility();
                            ChangeStrikePriceSort(ColumnOrderDefCall);
                            ChangeBarValue();
                            // Dropping the settings window makes the next font-size message build
                            // a new one, so it cannot keep showing the values from before the
                            // reset.
                            setting_win = null;

                            // The restored layout is saved last, after every refresh step has run.
                            SaveColumnSetting();
                        }
                        break;
                    // Refreshes the position values displayed for option rows when the order
                    // manager reports a change.
                    case "OrderManager_UpdatePosition":
                        {
                            UpdatePositionValue();
                            break;
                        }
                    // Applies the font size chosen in the settings window to all three grids and
                    // to the button heights in every row.
                    case "OptionTrader_ChangeFontSize":
                        {
                            // The settings window is created on demand, because its numeric box is
                            // where the new size is read from. Its owner is the window that hosts
                            // this control.
                            if (setting_win == null)
                            {
                                setting_win = new ColumnSettingWindow(this, globalUserControl);
                                Window owner = Window.GetWindow(this);
                                setting_win.Owner = owner;
                            }
                            // The double Value unwraps a nullable number; if the box is empty this
                            // throws, and the outer catch logs it, so no size is applied.
                            fontsize = setting_win.int_fontsize.Value.Value;
                            dataGrid_Price.FontSize = fontsize;
                            dataGrid_Call.FontSize = fontsize;
                            dataGrid_Put.FontSize = fontsize;
                            // Each price row's tech button height and each call and put row's
                            // bid/ask button height follow the font size, so the buttons grow with
                            // the text.
                            foreach (PriceData tmp in globalUserControl.mCommon.priceDatas)
                            {
                                tmp.TechButtonHeight = fontsize;
                            }
                            foreach (OptionData tmp in globalUserControl.mCommon.optionDatasCall)
                            {
                                tmp.BidAskButtonMaxHeight = fontsize;
                            }
                            foreach (OptionData tmp in globalUserControl.mCommon.optionDatasPut)
                            {
                                tmp.BidAskButtonMaxHeight = fontsize;
                            }
                            SaveColumnSetting();
                            // UpdateExtensitionBar is queued at ApplicationIdle priority, so it
                            // runs only after the dispatcher has handled pending higher-priority
                            // work such as the layout pass for the new font size.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(UpdateExtensitionBar));
                            SetScrollBarVisibility();
                            break;
                        }
                    case "OptionTrader_ChangeStrikePriceSort":
                        {
                            // The sort type comes straight from the payload text and is passed on
                            // unchanged.
                            string sort = MsgData.ToString();
                            ChangeStrikePriceSort(sort);
                            break;
                        }
                    // Marks a strike row as selected for a buy or sell of a call or put. The
                    // payload is a list: the first element is an OptionData and the second is the
                    // side, where 1 means buy and any other number means sell.
                    case "OptionTrader_AddOrderToTQuote":
                        {
                            List<object> input = MsgData as List<object>;
                            OptionData odata = input[0] as OptionData;

                            // Rows with an open position are not marked, and the return leaves the
                            // whole handler, so SetOrderType and LockBuySell do not run either.
                            if (odata.Position != 0) return;

                            int bs = int.Parse(input[1].ToString());

                            if (odata != null)
                            {
                                foreach (var pdata in globalUserControl.mCommon.priceDatas)
                                {
                                    // Only the first price row whose Price equals the strike is
                                    // marked, because of the break. Call or put is decided by a
                                    // case-insensitive "c"; any other value counts as a put.
                                    if (pdata.Price == odata.StrikePrice && odata.CallPut != null)
                                    {
                                        if (odata.CallPut.ToLower() == "c")
                                        {
                                            if (bs == 1)
                                            {
                                                pdata.CheckBuyCall = true;
                                            }
                                            else
                                            {
                                                pdata.CheckSellCall = true;
                                            }
                                        }
                                        else
                                        {
                                            if (bs == 1)
                                            {
                                                pdata.CheckBuyPut = true;
                                            }
                                            else
                                            {
                                                pdata.CheckSellPut = true;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }

                            // Once the selection flags are updated, the order type is recomputed
                            // and the buy/sell controls are locked again.
                            SetOrderType();
                            LockBuySell();
                            break;
                        }
                    // Relocks the buy/sell controls and sets the isreload flag in the shared
                    // common object.
                    case "OptionTrader_TQuoteClassificationsUpdate":
                        {
                            LockBuySell();
                            globalUserControl.mCommon.isreload = true;
                            break;
                        }
                    // Clears one selection flag. MsgData is text in the form
                    // "strike,callput,side". For example, "18000,C,1" finds the row priced 18000
                    // and clears CheckBuyCall, while "18000,p,2" clears CheckSellPut on that row.
                    case "OptionTrader_DeleteOrder":
                        {
                            string msg = MsgData.ToString();
                            string[] msgsplit = msg.Split(',');
                            decimal s;
                            // The TryParse result is ignored, so a strike that cannot be parsed
                            // becomes 0. The side, by contrast, goes through int.Parse and throws
                            // on bad input, which the outer catch logs.
                            decimal.TryParse(msgsplit[0], out s);
                            string callput = msgsplit[1];
                            int bs = int.Parse(msgsplit[2]);

                            // The scan stops at the first row whose price matches; rows after it
                            // are not touched.
                            for (int i = 0; i < globalUserControl.mCommon.priceDatas.Count; i++)
                            {
                                var odata = globalUserControl.mCommon.priceDatas[i];
                                if (odata.Price == s)
                                {
                                    if (callput.ToLower() == "c")
                                    {
                                        if (bs == 1)
                                        {
                                            odata.CheckBuyCall = false;
                                        }
                                        else
                                        {
                                            odata.CheckSellCall = false;
                                        }
                                    }
                                    else
                                    {
                                        if (bs == 1)
                                        {
                                            odata.CheckBuyPut = false;
                                        }
                                        else
                                        {
                                            odata.CheckSellPut = false;
                                        }
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    // Clears all four selection flags on every price row, whatever its strike.
                    case "OptionTrader_DeleteAllOrder":
                        {
                            for (int i = 0; i < globalUserControl.mCommon.priceDatas.Count; i++)
                            {
                                var odata = globalUserControl.mCommon.priceDatas[i];

                                odata.CheckBuyCall = false;
                                odata.CheckSellCall = false;
                                odata.CheckBuyPut = false;
                                odata.CheckSellPut = false;
                            }
                            break;
                        }
                    case "OptionTrader_UnSubSymbols":
                        {
                            // The payload is cast to a list of symbol strings and passed on to
                            // UnSubQuote.
                            List<string> symbolIndexes = MsgData as List<string>;
                            UnSubQuote(symbolIndexes);
                            break;
                        }
                    // Enables buy and sell for both calls and puts on every price row.
                    case "OptionTrader_EnableBuySell":
                        {
                            for (int i = 0; i < globalUserControl.mCommon.priceDatas.Count; i++)
                            {
                                var pdata = globalUserControl.mCommon.priceDatas[i];
                                pdata.EnableBuyCall = true;
                                pdata.EnableSellCall = true;
                                pdata.EnableBuyPut = true;
                                pdata.EnableSellPut = true;
                            }
                            break;
                        }
                    case "OptionTrader_DisableBuySell":
                        {
                            // When noDisableCheckBox is set, the disable request is ignored and
                            // the checkboxes stay enabled. The return leaves the handler at once.
                            if (noDisableCheckBox) return;

                            for (int i = 0; i < globalUserControl.mCommon.priceDatas.Count; i++)
                            {
                                var pdata = globalUserControl.mCommon.priceDatas[i];
                                pdata.EnableBuyCall = false;
                                pdata.EnableSellCall = false;
                                pdata.EnableBuyPut = false;
                                pdata.EnableSellPut = false;
                            }
                            break;
                        }
                    // A new at-the-money setting triggers a recalculation of leverage and premium
                    // rate.
                    case "OptionTrader_SetATM":
                        {
                            UpdateLeverageAndPremiumRate();
                            break;
                        }
                    case "OptionTrader_ChangeExchange":
                        {
                            break;
                        }
                    case "OptionTrader_ChangeBarValue":
                        {
                            ChangeBarValue();
                            break;
                        }
                    // Sets bar values and their maximums to zero in both the temp-keep
                    // dictionaries and the live dictionaries, for calls and for puts.
                    case "OptionTrader_ClearBarValue":
                        {
                            // Holding lockerUpdateGrid blocks any other code that locks the same
                            // object, so it cannot run at the same time as this reset.
                            lock (lockerUpdateGrid)
                            {
                                // Keys are taken from the temp-keep dictionary and then used to
                                // index the live dictionary as well, so each strike in the
                                // temp-keep set is zeroed in both.
                                foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_call_tempkeep.Keys)
                                {
                                    globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].MaxBarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_call[key].BarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_call[key].MaxBarValue = 0;
                                }

                                foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Keys)
                                {
                                    globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].MaxBarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_put[key].BarValue = 0;
                                    globalUserControl.mCommon.dict_optionDatas_put[key].MaxBarValue = 0;
                                }
                            }

                            break;
                        }
                    // Stores the end date from the payload and rebuilds the fourth price-grid
                    // column header from the days left plus a localized day label. For example, 5
                    // days gives "5Day" when the resource falls back to its default text.
                    case "OptionTrader_ChangeHeaderEndDate":
                        {
                            enddate = MsgData.ToString();
                            string colday = globalUserControl.mCommon.left_day_option.ToString() + Func.GetResource("OptionTQuote.k0247", "Day").ToString();
                            dataGrid_Price.Columns[3].Header = colday;
                            globalUserControl.mCommon.enddata.EndDateValue = enddate;
                            break;
                        }
                    default:
                        {
                            // Column show/hide messages carry the hash code of globalUserControl
                            // appended to the group name. A control reacts only when that suffix
                            // matches its own hash, which keeps other instances from applying a
                            // change meant for one of them.
                            if (Group is string)
                            {
                                if (Group.ToString() == "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode().ToString())
                                {
                                    // The checkbox states are turned into "1" or "0" strings and
                                    // stored in the fields before the columns are re-applied. This
                                    // reads setting_win, which has to exist at that point.
                                    ColumnSync = (setting_win.checkbox_sync.IsChecked == true) ? "1" : "0";
                                    ColumnSymmetry = (setting_win.checkbox_symmetry.IsChecked == true) ? "1" : "0";
                                    ChangeColumnShowHide(ColumnSync, ColumnSymmetry);
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged; the exception is not rethrown.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Estimates an underlying price from call and put rows paired by index. The put list must
        /// have at least as many entries as the call list. For each pair, C minus P is multiplied
        /// by e^(m*years) and added to the call's strike, and the method returns the average over
        /// all pairs. It returns 0 when the call list is empty.
        /// </summary>
        public decimal FindTargetPrice(List<OptionData> list_call, List<OptionData> list_put)
        {
            // Stays 0 when the call list is empty, which also avoids dividing by zero further
            // down.
            decimal target = 0;
            decimal sumIkm = 0;
            for (int i = 0; i < list_call.Count; i++)
            {
                OptionData call_data = list_call[i];
                OptionData put_data = list_put[i];

                //Call價格
                decimal ck = (decimal)TCoreAPI.Util.ConvertToTrade(call_data.Symbol, call_data.TradingPrice) / 10000000000m;
                // When the call has no traded price, the midpoint of bid and ask is used. If
                // either side is zero, the reference price is used instead.
                if (ck == 0)
                {
                    //最高買價與最低賣價之平均價
                    decimal tmp_bid = (decimal)TCoreAPI.Util.ConvertToTrade(call_data.Symbol, call_data.Bid) / 10000000000m;
                    decimal tmp_ask = (decimal)TCoreAPI.Util.ConvertToTrade(call_data.Symbol, call_data.Ask) / 10000000000m;
                    // Both sides must be non-zero; otherwise a one-sided quote would give a
                    // midpoint that is only half the real price.
                    if (tmp_bid != 0 && tmp_ask != 0)
                        ck = (tmp_bid + tmp_ask) / 2;
                    else
                        ck = (decimal)TCoreAPI.Util.ConvertToTrade(call_data.Symbol, call_data.ReferencePrice) / 10000000000m;
                }

                //Put價格
                decimal pk = (decimal)TCoreAPI.Util.ConvertToTrade(put_data.Symbol, put_data.TradingPrice) / 10000000000m;
                // The put price falls back in the same order as the call price: traded price, then
                // the bid/ask midpoint, then the reference price.
                if (pk == 0)
                {
                    //最高買價與最低賣價之平均價
                    decimal tmp_bid = (decimal)TCoreAPI.Util.ConvertToTrade(put_data.Symbol, put_data.Bid) / 10000000000m;
                    decimal tmp_ask = (decimal)TCoreAPI.Util.ConvertToTrade(put_data.Symbol, put_data.Ask) / 10000000000m;
                    if (tmp_bid != 0 && tmp_ask != 0)
                        pk = (tmp_bid + tmp_ask) / 2;
                    else
                        pk = (decimal)TCoreAPI.Util.ConvertToTrade(put_data.Symbol, put_data.ReferencePrice) / 10000000000m;
                }

                // The time in years comes from the selected days-left value and the market rate
                // comes from the shared common object. Both are the same for every pair, but they
                // are read again on each pass of the loop.
                double years = globalUserControl.mCommon.CalcTime(globalUserControl.mCommon.select_left_day);
                double m = globalUserControl.mCommon.market_rate;

                //C-P+PV(k):買權－賣權＋履約價格*無風險利率連續複利的現實之永續計息
                sumIkm += ((ck - pk) * (decimal)Math.Exp(m * years)) + call_data.StrikePrice;
            }

            //履約價格總和數/個數
            if (list_call.Count != 0)
                target = sumIkm / list_call.Count;

            return target;
        }

        /// <summary>
        /// Marks where the session high and low fall among the strike rows. An exact match shows
        /// marker 2 on that row. A value below the first price shows marker 1 on the first row, and
        /// a value above the last price shows marker 2 on the last row. A value between two
        /// neighbouring middle prices shows a marker on the later row, marker 1 when sorted
        /// ascending and marker 2 otherwise.
        /// </summary>
        public void SetHighLowPrice(decimal high, decimal low)
        {
            try
            {
                // All four markers are hidden on every row before any are shown. The loop runs in
                // parallel over a list copied from the dictionary's values, so changes to the
                // dictionary do not disturb it.
                Parallel.ForEach(globalUserControl.mCommon.dict_priceDatas.Values.ToList(), (priceData) =>
                {
                    priceData.HighVisibility1 = Visibility.Collapsed;
                    priceData.HighVisibility2 = Visibility.Collapsed;
                    priceData.LowVisibility1 = Visibility.Collapsed;
                    priceData.LowVisibility2 = Visibility.Collapsed;
                });

                // When high or low is not positive, the method returns with every marker still
                // hidden.
                if (high <= 0 || low <= 0) return;

                // The sort direction is read from the stored sort-type property for the current
                // mode. "1", which is also the default, means ascending.
                bool isAscending = (globalUserControl.isOBOPTIONS) ? Func.GetAppCommonProperty("StrikePriceSortType_OB", "1").ToString() == "1" : Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString() == "1";

                // The scan stops once both values have been placed between rows. Exact matches do
                // not set these flags, so the loop goes on after one.
                bool highFind = false, lowFind = false;
                for (int i = 0; i < globalUserControl.mCommon.list_price.Count; i++)
                {
                    decimal p = globalUserControl.mCommon.list_price[i];

                    if (p == high)
                    {
                        globalUserControl.mCommon.dict_priceDatas[p].HighVisibility2 = Visibility.Visible;
                    }
                    else
                    {
                        // The first element is only checked for a value below it; the gap between
                        // the first and second prices is not tested at this index.
                        if (i == 0)
                        {
                            if (high < p)
                            {
                                globalUserControl.mCommon.dict_priceDatas[p].HighVisibility1 = Visibility.Visible;
                                highFind = true;
                            }
                        }
                        else if (i == globalUserControl.mCommon.list_price.Count - 1)
                        {
                            if (p < high)
                            {
                                globalUserControl.mCommon.dict_priceDatas[p].HighVisibility2 = Visibility.Visible;
                                highFind = true;
                            }
                        }
                        else
                        {
                            // Example with list_price [100, 105, 110] and high 107. At i = 1, p is
                            // 105 and np is 110, and 105 < 107 < 110 holds, so row 110 gets
                            // HighVisibility1 when the sort is ascending.
                            decimal np = globalUserControl.mCommon.list_price[i + 1];
                            if (p < high && high < np)
                            {
                                if (isAscending)
                                    globalUserControl.mCommon.dict_priceDatas[np].HighVisibility1 = Visibility.Visible;
                                else
                                    globalUserControl.mCommon.dict_priceDatas[np].HighVisibility2 = Visibility.Visible;

                                highFind = true;
                            }
                        }
                    }


                    // The low is placed with the same rules as the high, using the Low markers and
                    // lowFind.
                    if (p == low)
                    {
                        globalUserControl.mCommon.dict_priceDatas[p].LowVisibility2 = Visibility.Visible;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            if (low < p)
                            {
                                globalUserControl.mCommon.dict_priceDatas[p].LowVisibility1 = Visibility.Visible;
                                lowFind = true;
                            }
                        }
                        else if (i == globalUserControl.mCommon.list_price.Count - 1)
                        {
                            if (p < low)
                            {
                                globalUserControl.mCommon.dict_priceDatas[p].LowVisibility2 = Visibility.Visible;
                                lowFind = true;
                            }
                        }
                        else
                        {
                            decimal np = globalUserControl.mCommon.list_price[i + 1];
                            // Example with list_price [100, 105, 110] and low 102. At i = 0
                            // nothing happens, because 102 is not below 100. At i = 1, 105 < 102
                            // is false, and the last index only checks for a value above 110, so
                            // no low marker is shown.
                            if (p < low && low < np)
                            {
                                if (isAscending)
                                    globalUserControl.mCommon.dict_priceDatas[np].LowVisibility1 = Visibility.Visible;
                                else
                                    globalUserControl.mCommon.dict_priceDatas[np].LowVisibility2 = Visibility.Visible;

                                lowFind = true;
                            }
                        }
                    }

                    if (highFind && lowFind)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the stack trace. Any markers hidden before the failure
                // stay hidden.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
