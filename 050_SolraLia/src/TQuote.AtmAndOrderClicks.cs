using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using I4Framework;
using System.Diagnostics;
using BraroVan;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static I4Framework.Define;
using System.Windows.Threading;

namespace RenteTo
{
#if SOLRALIA_TQUOTE_REPEAT // left out: this piece repeats 046's TQuote (TQuote.AtmAndOrderClicks.cs etc.), which is built
    public partial class TQuote : UserControl, IDisposable
    {
        public void SetATM()
        {
            try
            {
                decimal by_price = 0;
                if (globalUserControl.mCommon.target_symbol_underlying.Contains("TC.S."))
                {
                    if (globalUserControl.mCommon.ATMPriceType == 0)
                        by_price = globalUserControl.mCommon.target_price_underlying;
                    else
                    {
                        if (globalUserControl.mCommon.target_price != 0)
                            by_price = globalUserControl.mCommon.target_price;
                        else if (globalUserControl.mCommon.target_price_future != 0)
                            by_price = globalUserControl.mCommon.target_price_future;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(globalUserControl.mCommon.target.TradingPrice_Underlying))
                {
                    if (globalUserControl.mCommon.target.TradingPrice_Underlying.Contains('/'))
                    {
                        by_price = Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol_Underlying, globalUserControl.mCommon.target.TradingPrice_Underlying);
                        // Scales the converted price down by 10^10. For example, a converted value
                        // of 1234500000000000 becomes 123450.
                        by_price = by_price / 10000000000;
                    }
                    else
                    {
                        // If the text does not parse, by_price stays 0, and the fallback branch
                        // below picks the strike from price_S.
                        decimal.TryParse(globalUserControl.mCommon.target.TradingPrice_Underlying, out by_price);
                    }

                }
                // SetPrices runs before the early-return check, so price_S always reflects the
                // latest by_price, even when nothing else is redone.
                globalUserControl.mCommon.SetPrices(by_price);
                // The unchanged-price shortcut applies only once price_S is set. While price_S is
                // 0, every call redoes the full ATM pass.
                if (globalUserControl.mCommon.price_S != 0)
                {
                    // When the same price arrives again, the method returns here and skips
                    // recolouring, the IV broadcast and FindTargetPrice.
                    if (old_target_price == by_price)
                    {
                        return;
                    }
                    else
                    {
                        old_target_price = by_price;
                    }
                }

                // With no usable underlying price, price_S itself is taken as the ATM strike. This
                // happens only if that strike has a PriceData row.
                if (by_price <= 0 && globalUserControl.mCommon.dict_priceDatas.ContainsKey(globalUserControl.mCommon.price_S))
                {
                    PriceData temp_priceData = globalUserControl.mCommon.dict_priceDatas[globalUserControl.mCommon.price_S];

                    // Orange marks a strike chosen from price_S. DarkOrange, below, marks an exact
                    // match with the underlying price.
                    temp_priceData.PriceBG = Brushes.Orange;

                    globalUserControl.mCommon.atm_price = globalUserControl.mCommon.price_S;
                    globalUserControl.mCommon.atm_price_close = globalUserControl.mCommon.price_S;

                    // The strikes on either side of price_S become the two prime strikes. This
                    // relies on price_S not being the first or last entry in list_price.
                    int n_temp_index = globalUserControl.mCommon.list_price.IndexOf(globalUserControl.mCommon.price_S);
                    globalUserControl.mCommon.atm_price_prime1 = globalUserControl.mCommon.list_price[n_temp_index - 1];
                    globalUserControl.mCommon.atm_price_prime2 = globalUserControl.mCommon.list_price[n_temp_index + 1];

                    // These indexers throw when the strike has no call or put entry. The outer
                    // catch then logs the error and leaves the rest of the ATM update undone.
                    OptionData Call = globalUserControl.mCommon.dict_optionDatas_call[temp_priceData.Price];
                    OptionData Put = globalUserControl.mCommon.dict_optionDatas_put[temp_priceData.Price];
                    double dIV = 0;
                    // IV values arrive as text such as "23.5%". The "%" sign is stripped before
                    // parsing, and text that fails to parse counts as 0.
                    if (Call.IV != null && Put.IV != null && Call.IV != "" && Put.IV != "")
                    {
                        double call_iv = 0;
                        double put_iv = 0;
                        double.TryParse(Call.IV.Replace("%", "").Trim(), out call_iv);
                        double.TryParse(Put.IV.Replace("%", "").Trim(), out put_iv);

                        dIV = ((call_iv + put_iv) / 2) / 100;
                    }
                    // defalut_iv is the floor. Missing, empty or unparseable IVs therefore end up
                    // as defalut_iv, not 0.
                    if (dIV < globalUserControl.mCommon.defalut_iv)
                        dIV = globalUserControl.mCommon.defalut_iv;
                    // The IV is broadcast only when it differs exactly from the last value, so
                    // repeated ticks at the same IV send no message.
                    if (!globalUserControl.mCommon.atm_iv.Equals(dIV))
                    {
                        globalUserControl.mCommon.atm_iv = dIV;
                        Func.SendMessage(this, MessageType.Message, globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                    }

                    // In this branch the grid always jumps to the ATM strike. The price-matching
                    // branches jump only once, guarded by isScrollIntoView.
                    JumpToATM();
                    if (globalUserControl.mCommon.futureMonthShift == true)
                    {
                        List<OptionData> list_optionData_calls = new List<OptionData>();
                        list_optionData_calls.Add(Call);

                        List<OptionData> list_optionData_puts = new List<OptionData>();
                        list_optionData_puts.Add(Put);
                        // The target future price is derived only while it is still 0. Once set,
                        // later calls keep it.
                        if (globalUserControl.mCommon.target_price_future == 0)
                            globalUserControl.mCommon.target_price_future = FindTargetPrice(list_optionData_calls, list_optionData_puts);

                    }
                }
                else
                {
                    List<OptionData> list_optionData_calls = new List<OptionData>();
                    List<OptionData> list_optionData_puts = new List<OptionData>();

                    // Walks adjacent strike pairs in list_price. The "between" test below assumes
                    // the list is in ascending order. The last entry is paired with itself, so it
                    // can match only exactly.
                    for (int i = 0; i < globalUserControl.mCommon.list_price.Count; i++)
                    {
                        decimal temp_big = 0;
                        decimal temp_small = 0;
                        if (i < globalUserControl.mCommon.list_price.Count - 1)
                        {//in case: if i = (Count-1) and still using index i+1 to get value of temp_small will occur Error
                            temp_big = globalUserControl.mCommon.list_price[i];
                            temp_small = globalUserControl.mCommon.list_price[i + 1];
                        }
                        else
                        {
                            temp_big = globalUserControl.mCommon.list_price[i];
                            temp_small = globalUserControl.mCommon.list_price[i];
                        }

                        // An exact strike match wins over the between case. The loop stops at the
                        // first match.
                        if (temp_big == by_price)
                        {
                            #region equal to the price is the best
                            PriceData temp_priceData = globalUserControl.mCommon.dict_priceDatas[temp_big];

                            temp_priceData.PriceBG = Brushes.DarkOrange;
                            globalUserControl.mCommon.atm_price = temp_big;
                            globalUserControl.mCommon.atm_price_close = temp_big;

                            // Takes the neighbours at i-1 and i+1. This assumes the matched strike
                            // is neither the first nor the last in the list.
                            globalUserControl.mCommon.atm_price_prime1 = globalUserControl.mCommon.list_price[i - 1];
                            globalUserControl.mCommon.atm_price_prime2 = globalUserControl.mCommon.list_price[i + 1];

                            OptionData Call = globalUserControl.mCommon.dict_optionDatas_call[temp_priceData.Price];
                            OptionData Put = globalUserControl.mCommon.dict_optionDatas_put[temp_priceData.Price];
                            double dIV = 0;
                            if (Call.IV != null && Put.IV != null && Call.IV != "" && Put.IV != "")
                            {
                                double call_iv = 0;
                                double put_iv = 0;
                                double.TryParse(Call.IV.Replace("%", "").Trim(), out call_iv);
                                double.TryParse(Put.IV.Replace("%", "").Trim(), out put_iv);
                                dIV = ((call_iv + put_iv) / 2) / 100;
                            }
                            if (dIV < globalUserControl.mCommon.defalut_iv)
                                dIV = globalUserControl.mCommon.defalut_iv;
                            if (!globalUserControl.mCommon.atm_iv.Equals(dIV))
                            {
                                globalUserControl.mCommon.atm_iv = dIV;
                                Func.SendMessage(this, MessageType.Message, globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                            }

                            // isScrollIntoView makes the automatic scroll happen once. After that,
                            // later price moves recolour strikes without moving the user's view.
                            if (globalUserControl.mCommon.isScrollIntoView == false)
                            {
                                globalUserControl.mCommon.isScrollIntoView = true;
                                JumpToATM();
                            }
                            // FindTargetPrice below gets a single strike when the price matches
                            // exactly.
                            list_optionData_calls.Add(Call);
                            list_optionData_puts.Add(Put);

                            break;
                            #endregion
                        }
                        else if (temp_big < by_price && by_price < temp_small)
                        {
                            // Both strikes need PriceData rows. Otherwise the loop goes on to the
                            // next pair without marking anything.
                            if (globalUserControl.mCommon.dict_priceDatas.ContainsKey(temp_big) && globalUserControl.mCommon.dict_priceDatas.ContainsKey(temp_small))
                            {
                                #region equal to the price is neither the best move to the best with no color
                                PriceData temp_big_priceData = globalUserControl.mCommon.dict_priceDatas[temp_big];
                                PriceData temp_small_priceData = globalUserControl.mCommon.dict_priceDatas[temp_small];

                                // The strike below the price gets the down colour and the one
                                // above gets the up colour. Both get a white foreground.
                                temp_big_priceData.PriceBG = Func.GetResource("DockQuote_BG_Down2", null) as SolidColorBrush;
                                temp_small_priceData.PriceBG = Func.GetResource("DockQuote_BG_Up2", null) as SolidColorBrush;
                                temp_big_priceData.PriceFG = Brushes.White;
                                temp_small_priceData.PriceFG = Brushes.White;

                                globalUserControl.mCommon.atm_price = temp_big;

                                // atm_price stays the lower strike. atm_price_close is whichever
                                // strike is nearer the price.
                                if (Math.Abs(by_price - temp_big) <= Math.Abs(by_price - temp_small))
                                    globalUserControl.mCommon.atm_price_close = temp_big;
                                else
                                    globalUserControl.mCommon.atm_price_close = temp_small;

                                globalUserControl.mCommon.atm_price_prime1 = temp_big;
                                globalUserControl.mCommon.atm_price_prime2 = temp_small;

                                // The IV broadcast here uses only the lower strike's call and put.
                                // Both strikes are handed to FindTargetPrice below.
                                OptionData call_prime1 = globalUserControl.mCommon.dict_optionDatas_call[temp_big_priceData.Price];
                                OptionData put_prime1 = globalUserControl.mCommon.dict_optionDatas_put[temp_big_priceData.Price];

                                double dIV = 0;
                                if (call_prime1.IV != null && put_prime1.IV != null && call_prime1.IV != "" && put_prime1.IV != "")
                                {
                                    double call_iv = 0;
                                    double put_iv = 0;
                                    double.TryParse(call_prime1.IV.Replace("%", "").Trim(), out call_iv);
                                    double.TryParse(put_prime1.IV.Replace("%", "").Trim(), out put_iv);
                                    dIV = ((call_iv + put_iv) / 2) / 100;
                                }
                                if (dIV < globalUserControl.mCommon.defalut_iv)
                                    dIV = globalUserControl.mCommon.defalut_iv;
                                if (!globalUserControl.mCommon.atm_iv.Equals(dIV))
                                {
                                    globalUserControl.mCommon.atm_iv = dIV;
                                    Func.SendMessage(this, MessageType.Message,
                                            globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                                }

                                if (globalUserControl.mCommon.isScrollIntoView == false)
                                {
                                    globalUserControl.mCommon.isScrollIntoView = true;
                                    JumpToATM();
                                }
                                i++;
                                OptionData call_prime2 = globalUserControl.mCommon.dict_optionDatas_call[temp_small_priceData.Price];
                                OptionData put_prime2 = globalUserControl.mCommon.dict_optionDatas_put[temp_small_priceData.Price];
                                list_optionData_calls.Add(call_prime1);
                                list_optionData_calls.Add(call_prime2);
                                list_optionData_puts.Add(put_prime1);
                                list_optionData_puts.Add(put_prime2);

                                break;
                                #endregion
                            }
                        }
                        else
                        {
                            // Strikes passed over before a match get their default colours back,
                            // which clears any earlier ATM highlight. Strikes after the break keep
                            // their current colours.
                            if (globalUserControl.mCommon.dict_priceDatas.ContainsKey(temp_big))
                            {
                                PriceData temp_priceData = globalUserControl.mCommon.dict_priceDatas[temp_big];

                                temp_priceData.PriceBG = Func.GetResource("SolraLia.DataGrid.Price.Background", null) as SolidColorBrush;

                                temp_priceData.PriceFG = Func.GetResource("SolraLia.Foreground", null) as SolidColorBrush;
                            }
                        }
                    }
                    // If no strike matched, both lists are empty when passed to FindTargetPrice.
                    if (globalUserControl.mCommon.target_price_future == 0)
                        globalUserControl.mCommon.target_price_future = FindTargetPrice(list_optionData_calls, list_optionData_puts);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes quotes and Greeks for every symbol in parallel. This requires
        /// Quote.UnSubSymbol and UnSubGreeks to tolerate concurrent calls.
        /// </summary>
        public void UnSubQuote(List<string> list_symbol)
        {
            try
            {
                System.Threading.Tasks.Parallel.ForEach(list_symbol, (symbol) =>
                {
                    Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, symbol);
                    Quote.UnSubGreeks(globalUserControl.QuoteAPI, symbol);
                });
                // Set after all unsubscribes finish, so that the next incoming quote is handled as
                // a first arrival.
                first_time_quote_coming = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 事件
        /// <summary>
        /// The call-side chart icon. Its Tag holds the strike price. A Tag that does not parse
        /// gives 0, and the chart opens only if 0 is a call key.
        /// </summary>
        private void Image_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                if (img != null && img.Tag != null)
                {
                    decimal price = 0;
                    decimal.TryParse(img.Tag.ToString(), out price);

                    if (globalUserControl.mCommon.dict_optionDatas_call.ContainsKey(price))
                    {
                        OptionData data = globalUserControl.mCommon.dict_optionDatas_call[price];
                        globalUserControl.TargetQuoteControl.ShowDayTrendChart(data.Symbol, globalUserControl.mCommon.target.Name);
                    }
                }
                // The click is marked handled, even when no chart opens, so it does not bubble up
                // to the row.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The put-side counterpart of the call chart icon handler. It looks the strike up in the
        /// put dictionary.
        /// </summary>
        private void Image_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                if (img != null && img.Tag != null)
                {
                    decimal price = 0;
                    decimal.TryParse(img.Tag.ToString(), out price);

                    if (globalUserControl.mCommon.dict_optionDatas_put.ContainsKey(price))
                    {
                        OptionData data = globalUserControl.mCommon.dict_optionDatas_put[price];
                        globalUserControl.TargetQuoteControl.ShowDayTrendChart(data.Symbol, globalUserControl.mCommon.target.Name);
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Bid click opens order entry with side 2. A bid equal to strMarketPrice goes through as
        /// an empty price, not as that text.
        /// </summary>
        private void BidButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    OptionData data = btn.Tag as OptionData;
                    if (data != null)
                    {
                        // When the app property UseLastFiveOrderBox is "1", ShowOrderBox2 is used.
                        // Any other value, or a missing one, uses ShowOrderBox3.
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(data.Symbol, 2);
                        }
                        else
                        {
                            globalUserControl.mCommon.ShowOrderBox3(2, data.Symbol, data.SecurityName, 1, 2, data.Bid == strMarketPrice ? "" : data.Bid, globalUserControl);
                        }
                    }

                    // The selected contract is broadcast through I4_ChangeSymbol whichever order
                    // box opened, carrying this layout's name in StrParam.
                    TCoreAPI.DataObject order_data = new TCoreAPI.DataObject();
                    // Guard throws when the Tag is not an OptionData. The catch then logs it, and
                    // no broadcast is sent.
                    Guard.NotNull(data, "data");
                    order_data.Symbol = data.Symbol;
                    order_data.SecurityName = data.SecurityName;
                    order_data.Price = data.Bid;
                    order_data.StrParam = globalUserControl.m_sMyLayoutName;
                    Func.SendMessage(this, MessageType.Message, order_data, "I4_ChangeSymbol");
                    Func.SystemLogger(LogStatus.Info, this, "[BidButton_Click] I4_ChangeSymbol " + order_data.Symbol);

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Ask click mirrors the bid handler, with side 1 and the ask price.
        /// </summary>
        private void AskButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    OptionData data = btn.Tag as OptionData;
                    if (data != null)
                    {
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(data.Symbol, 1);
                        }
                        else
                        {
                            globalUserControl.mCommon.ShowOrderBox3(2, data.Symbol, data.SecurityName, 1, 1, data.Ask == strMarketPrice ? "" : data.Ask, globalUserControl);
                        }
                    }
                    TCoreAPI.DataObject order_data = new TCoreAPI.DataObject();
                    Guard.NotNull(data, "data");
                    order_data.Symbol = data.Symbol;
                    order_data.SecurityName = data.SecurityName;
                    order_data.Price = data.Ask;
                    order_data.StrParam = globalUserControl.m_sMyLayoutName;
                    Func.SendMessage(this, MessageType.Message, order_data, "I4_ChangeSymbol");
                    Func.SystemLogger(LogStatus.Info, this, "[AskButton_Click] I4_ChangeSymbol " + order_data.Symbol);

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Switches to scenario type 2 only when the user confirms the modal dialog. Cancelling
        /// leaves the scenario unchanged.
        /// </summary>
        private void AskChangeToCustomMode()
        {
            try
            {
                DialogWindow dlg = new DialogWindow(false);
                dlg.Owner = Window.GetWindow(this);
                dlg.txtBlock1.Text = Func.GetResource("OptionTQuote.k1405", "Change to custom mode?").ToString();
                dlg.ShowDialog();
                if (dlg.DialogResult == true)
                {
                    globalUserControl.mCommon.ChangeScenarioType(2);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A click on a disabled checkbox offers to switch to custom mode. A click on a checked,
        /// enabled box is swallowed, so a click cannot uncheck it.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox cbx = sender as CheckBox;
                // cbx is assumed to be a CheckBox. Any other sender throws here, and the exception
                // is logged.
                if (!cbx.IsEnabled)
                {
                    AskChangeToCustomMode();
                }
                else
                {
                    if (cbx.IsChecked == true)
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    OptionData data = g.Tag as OptionData;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Preview handler for the buy-call cell. When the strike does not allow buy-call, it
        /// offers custom mode and stops the click from reaching the cell.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    PriceData priceData = g.Tag as PriceData;
                    if (priceData != null && !priceData.EnableBuyCall)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The sell-call counterpart, gated on EnableSellCall.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    PriceData priceData = g.Tag as PriceData;
                    if (priceData != null && !priceData.EnableSellCall)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The buy-put counterpart, gated on EnableBuyPut.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown3(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    PriceData priceData = g.Tag as PriceData;
                    if (priceData != null && !priceData.EnableBuyPut)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The sell-put counterpart, gated on EnableSellPut.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown4(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    PriceData priceData = g.Tag as PriceData;
                    if (priceData != null && !priceData.EnableSellPut)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click scrolls back to the ATM strike, regardless of isScrollIntoView.
            if (e.ClickCount == 2)
            {
                JumpToATM();
            }
        }
        #endregion
        #region common
        /// <summary>
        /// A group status of 4 overrides everything. Otherwise a positive product status wins, then
        /// a positive contract status. If neither is positive, the group status stays.
        /// </summary>
        private int calculateProductStatus(int productStatus)
        {
            int finalProductStatus = globalUserControl.mCommon.currentGroupStatus;
            if (finalProductStatus != 4)
            {
                if (productStatus > 0)
                {
                    finalProductStatus = productStatus;
                }
                else if (globalUserControl.mCommon.currentContractStatus > 0)
                {
                    finalProductStatus = globalUserControl.mCommon.currentContractStatus;
                }
            }
            return finalProductStatus;
        }
        /// <summary>
        /// Maps a status code to its localized label. Codes 0 and those outside 1–4 show nothing.
        /// </summary>
        private string stringProductStatus(int finalProductStatus)
        {
            switch (finalProductStatus)
            {
                case 0:
                    return "";
                case 1:
                    return Func.GetResource("OptionTQuote.k2800", "試撮").ToString();
                case 2:
                    return Func.GetResource("OptionTQuote.k2801", "暫停").ToString();
                case 3:
                    return Func.GetResource("OptionTQuote.k2802", "禁刪").ToString();
                case 4:
                    return Func.GetResource("OptionTQuote.k2803", "收盤").ToString();
                default:
                    return "";
            }
        }
        #endregion

        #region
        private void FitPriceColumns()
        {
            try
            {
                // Columns 2 and 4 are first set to width 0 and then to Auto, which makes them
                // re-measure to their current content, not keep their old width.
                dataGrid_Price.Columns[2].Width = new DataGridLength(0);
                dataGrid_Price.Columns[4].Width = new DataGridLength(0);

                dataGrid_Price.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                dataGrid_Price.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                dataGrid_Price.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                dataGrid_Price.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                dataGrid_Price.Columns[5].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                dataGrid_Price.Columns[6].Width = new DataGridLength(1, DataGridLengthUnitType.Star);




                // Forces the width changes to lay out right away, not on the next layout pass.
                dataGrid_Price.UpdateLayout();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }



        /// <summary>
        /// Unsubscribes one symbol's quote and Greeks, the same pair of calls as UnSubQuote.
        /// </summary>
        private void UnSubSymbolAndGreeks(string symbol)
        {
            Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, symbol);
            Quote.UnSubGreeks(globalUserControl.QuoteAPI, symbol);
        }

        /// <summary>
        /// Only worker_SaveSetting is released here. Quote subscriptions are not removed by
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            if (this.worker_SaveSetting != null)
            {
                this.worker_SaveSetting.Dispose();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, or
        /// null. It must run after the template is applied, or no children exist.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;

            ScrollViewer ret = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && ret == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    ret = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    ret = this.GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return ret;
        }

        #endregion
    }
#endif

    /// <summary>
    /// A marker attribute. Code analysis treats a parameter carrying it as checked for null.
    /// </summary>
    public sealed class ValidatedNotNullAttribute : Attribute { }

    public static class Guard
    {
        /// <summary>
        /// An extension method, so it can be called on a null reference. It throws
        /// ArgumentNullException with the given name when the value is null.
        /// </summary>
        public static void NotNull<T>([ValidatedNotNull] this T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
