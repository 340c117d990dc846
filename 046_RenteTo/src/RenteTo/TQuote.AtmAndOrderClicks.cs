/*
 * Sets the at-the-money (ATM) strike for the option quote board and handles mouse clicks on its
 * rows. SetATM picks a reference price, marks the matching or bracketing strike rows with colours,
 * and stores the ATM prices and the ATM implied volatility in the shared globalUserControl.mCommon
 * state. The same state feeds FindTargetPrice, JumpToATM and the order boxes. The click handlers
 * read the row object from the clicked element's Tag and either open an order box, send an
 * I4_ChangeSymbol message, open a day trend chart or ask to switch to custom mode. Each handler
 * catches every exception and logs it through Func.SystemLogger rather than letting it reach the
 * UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using BraroVan;
using System.Windows.Media.Animation;
using TCoreAPI;

namespace RenteTo
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Finds the ATM strike for the current target and repaints every strike row in list_price.
        /// It also sets atm_price, atm_price_close, atm_price_prime1/2 and atm_iv in mCommon. It
        /// may also call FindTargetPrice once to fill target_price_future while that value is still
        /// 0.
        /// </summary>
        public void SetATM()
        {
            // Any exception in this method, such as a missing dictionary key, a neighbour index
            // outside list_price or an IV string that will not parse, is caught below and only
            // logged, so the rows painted before the failure keep their new colours.
            try
            {

                // Stays 0 when no source below gives a price, which sends control to the price_S
                // fallback further down.
                decimal target_price = new decimal();
                // Symbols containing "TC.S." choose their reference by ATMPriceType and by which
                // prices are non-zero. Every other symbol always uses the underlying price.
                if (globalUserControl.mCommon.target_symbol_underlying.Contains("TC.S."))
                {

                    // The three sources are tried in order: the underlying when ATMPriceType is 0,
                    // otherwise target_price if non-zero, then target_price_future if non-zero. If
                    // both of the last two are 0, target_price remains 0.
                    if (globalUserControl.mCommon.ATMPriceType == 0)
                    {
                        target_price = globalUserControl.mCommon.target_price_underlying;//以國內指數做平價的比較
                    }
                    else if (globalUserControl.mCommon.target_price != 0)
                    {
                        target_price = globalUserControl.mCommon.target_price;//以國內期貨做平價的比較
                    }
                    else if (globalUserControl.mCommon.target_price_future != 0)
                    {
                        target_price = globalUserControl.mCommon.target_price_future;//以期貨月份轉天做平價的比較
                    }
                }
                else
                {
                    target_price = globalUserControl.mCommon.target_price_underlying;//以國外指數做平價的比較
                }

                // SetPrices receives the chosen reference before any row is compared with it. It
                // may be 0 here.
                globalUserControl.mCommon.SetPrices(target_price);

                // 若沒有ATM，就設定最近的Price為ATM
                if (target_price <= 0 && globalUserControl.mCommon.dict_priceDatas.ContainsKey(globalUserControl.mCommon.price_S))
                {
                    // Fallback when there is no usable reference price: price_S is treated as the
                    // ATM strike, marked Orange to tell it apart from the DarkOrange exact match
                    // below, and used for atm_price and atm_price_close.
                    PriceData newData = globalUserControl.mCommon.dict_priceDatas[globalUserControl.mCommon.price_S];
                    newData.PriceBG = Brushes.Orange;
                    globalUserControl.mCommon.atm_price = globalUserControl.mCommon.price_S;
                    globalUserControl.mCommon.atm_price_close = globalUserControl.mCommon.price_S;
                    // The prime strikes are the entries on each side of price_S in list_price, so
                    // price_S needs a neighbour on both sides. At either end of the list the index
                    // is out of range and the exception is logged.
                    int atmIndex = globalUserControl.mCommon.list_price.IndexOf(globalUserControl.mCommon.price_S);
                    globalUserControl.mCommon.atm_price_prime1 = globalUserControl.mCommon.list_price[atmIndex - 1];// ATM Prime價左
                    globalUserControl.mCommon.atm_price_prime2 = globalUserControl.mCommon.list_price[atmIndex + 1];// ATM Prime價右                  

                    // Both dictionaries are indexed by strike, so a strike in dict_priceDatas
                    // without a call and a put entry throws here.
                    OptionData optionData_call = globalUserControl.mCommon.dict_optionDatas_call[newData.Price];
                    OptionData optionData_put = globalUserControl.mCommon.dict_optionDatas_put[newData.Price];
                    double new_atm_iv = 0;

                    if (optionData_call.IV != null && optionData_put.IV != null && optionData_call.IV != "" && optionData_put.IV != "")
                    {
                        // ATM IV is the mean of the call and put IV strings with "%" removed,
                        // turned into a fraction. For example, "20%" and "22%" give (20 + 22) / 2
                        // / 100 = 0.21. If either string is null or empty it stays 0.
                        new_atm_iv = (double.Parse(optionData_call.IV.Replace("%", "").Trim()) + double.Parse(optionData_put.IV.Replace("%", "").Trim())) / 2.0 / 100.0;
                    }

                    // defalut_iv is a floor. A missing IV (0) or a low mean is replaced by it, so
                    // atm_iv never drops below that value.
                    if (new_atm_iv < globalUserControl.mCommon.defalut_iv)
                    {
                        new_atm_iv = globalUserControl.mCommon.defalut_iv;
                    }

                    // The change message is sent only when the value actually differs, so repeated
                    // calls with the same strike do not resend it.
                    if (!globalUserControl.mCommon.atm_iv.Equals(new_atm_iv))
                    {
                        globalUserControl.mCommon.atm_iv = new_atm_iv;
                        Func.SendMessage(this, Define.MessageType.Command, globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                    }

                    // In this fallback, FindTargetPrice gets only the single call/put pair at
                    // price_S, and only when futureMonthShift is on and target_price_future is
                    // still 0.
                    if (globalUserControl.mCommon.futureMonthShift)
                    {
                        List<OptionData> optionCallData = new List<OptionData>();
                        optionCallData.Add(optionData_call);

                        List<OptionData> optionPutData = new List<OptionData>();
                        optionPutData.Add(optionData_put);

                        if (globalUserControl.mCommon.target_price_future == 0)
                        {
                            globalUserControl.mCommon.target_price_future = FindTargetPrice(optionCallData, optionPutData);
                        }
                    }
                    // Returns before the row loop, so in this case the other rows keep whatever
                    // colours they had before.
                    return;
                }

                // These lists collect the call and put data of the ATM row, or of both bracketing
                // rows, for the FindTargetPrice call after the loop. If no row matches they stay
                // empty.
                List<OptionData> optionCallData2 = new List<OptionData>();
                List<OptionData> optionPutData2 = new List<OptionData>();

                // list_price is in ascending order, so each strike is compared with the next one
                // up. The target lies between two adjacent strikes when newPrice < target_price <
                // oldPrice.
                for (int i = 0; i < globalUserControl.mCommon.list_price.Count; i++) // 因為是由小到大Add
                {
                    decimal newPrice = 0;
                    decimal oldPrice = 0;

                    // For the last entry both values are the same strike, so the bracketing test
                    // can never match there and only the exact-match or reset branches apply.
                    if (i < globalUserControl.mCommon.list_price.Count - 1)
                    {
                        newPrice = globalUserControl.mCommon.list_price[i];
                        oldPrice = globalUserControl.mCommon.list_price[i + 1];
                    }
                    else
                    {
                        newPrice = globalUserControl.mCommon.list_price[i];
                        oldPrice = globalUserControl.mCommon.list_price[i];
                    }

                    // Exact match: the strike equals the reference, so it is both atm_price and
                    // atm_price_close, and it is painted DarkOrange.
                    if (newPrice == target_price) //停損點=原用Pricedata中Price
                    {
                        PriceData newData = globalUserControl.mCommon.dict_priceDatas[newPrice];
                        newData.PriceBG = Brushes.DarkOrange;
                        globalUserControl.mCommon.atm_price = newPrice; //原用Pricedata中Price
                        globalUserControl.mCommon.atm_price_close = newPrice; //停損點=原用Pricedata中Price
                        // The prime strikes are the direct neighbours i - 1 and i + 1. This needs
                        // the matched strike to be neither the first nor the last entry, or the
                        // index throws and the exception is logged.
                        globalUserControl.mCommon.atm_price_prime1 = globalUserControl.mCommon.list_price[i - 1];// ATM Prime價左
                        globalUserControl.mCommon.atm_price_prime2 = globalUserControl.mCommon.list_price[i + 1];// ATM Prime價右
                        OptionData optionData_call = globalUserControl.mCommon.dict_optionDatas_call[newData.Price];
                        OptionData optionData_put = globalUserControl.mCommon.dict_optionDatas_put[newData.Price];

                        double new_atm_iv = 0;

                        if (optionData_call.IV != null && optionData_put.IV != null && optionData_call.IV != "" && optionData_put.IV != "")
                        {
                            new_atm_iv = (double.Parse(optionData_call.IV.Replace("%", "").Trim()) + double.Parse(optionData_put.IV.Replace("%", "").Trim())) / 2.0 / 100.0;
                        }

                        if (new_atm_iv < globalUserControl.mCommon.defalut_iv)
                        {
                            new_atm_iv = globalUserControl.mCommon.defalut_iv;
                        }

                        if (!globalUserControl.mCommon.atm_iv.Equals(new_atm_iv))
                        {
                            globalUserControl.mCommon.atm_iv = new_atm_iv;
                            Func.SendMessage(this, Define.MessageType.Command, globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                        }

                        // isScrollIntoView makes JumpToATM run only while the flag is false. After
                        // the first jump the flag is set, so later refreshes do not move the view
                        // again.
                        if (!globalUserControl.mCommon.isScrollIntoView)
                        {
                            globalUserControl.mCommon.isScrollIntoView = true;
                            JumpToATM();
                        }

                        optionCallData2.Add(optionData_call);
                        optionPutData2.Add(optionData_put);
                    }
                    else if (newPrice < target_price && oldPrice > target_price) //停損點=原用Pricedata中Price
                    {
                        if (globalUserControl.mCommon.dict_priceDatas.ContainsKey(newPrice) && globalUserControl.mCommon.dict_priceDatas.ContainsKey(oldPrice))
                        {
                            PriceData newData = globalUserControl.mCommon.dict_priceDatas[newPrice];
                            PriceData oldData = globalUserControl.mCommon.dict_priceDatas[oldPrice];
                            // The lower strike gets the Up background and the upper strike gets
                            // the Down background. Both use the Par foreground to mark the pair as
                            // the ATM boundary.
                            newData.PriceBG = Func.GetResource("DockQuote_BG_Up") as SolidColorBrush;
                            oldData.PriceBG = Func.GetResource("DockQuote_BG_Down") as SolidColorBrush;
                            newData.PriceFG = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                            oldData.PriceFG = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                            globalUserControl.mCommon.atm_price = newPrice; //原用Pricedata中Price
                            // atm_price is always the lower strike, while atm_price_close is the
                            // nearer one, with ties going to the lower. For strikes 110 and 120
                            // and a reference of 113: |113 - 110| = 3 <= |113 - 120| = 7, so close
                            // = 110, prime1 = 110 and prime2 = 120.
                            if (Math.Abs(target_price - newPrice) <= Math.Abs(target_price - oldPrice))
                            {
                                globalUserControl.mCommon.atm_price_close = newPrice; //停損點=原用Pricedata中Price
                            }
                            else
                            {
                                globalUserControl.mCommon.atm_price_close = oldPrice; //停損點=原用Pricedata中Price
                            }
                            globalUserControl.mCommon.atm_price_prime1 = newPrice;// ATM Prime價左
                            globalUserControl.mCommon.atm_price_prime2 = oldPrice;// ATM Prime價右

                            // The ATM IV in the bracketing case comes only from the lower strike's
                            // call and put. The upper strike's data is collected for
                            // FindTargetPrice but does not affect atm_iv.
                            OptionData optionData_call_new = globalUserControl.mCommon.dict_optionDatas_call[newData.Price];
                            OptionData optionData_put_new = globalUserControl.mCommon.dict_optionDatas_put[newData.Price];
                            double new_atm_iv = 0;

                            if (optionData_call_new.IV != null && optionData_put_new.IV != null && optionData_call_new.IV != "" && optionData_put_new.IV != "")
                            {
                                new_atm_iv = (double.Parse(optionData_call_new.IV.Replace("%", "").Trim()) + double.Parse(optionData_put_new.IV.Replace("%", "").Trim())) / 2.0 / 100.0;
                            }
                            if (new_atm_iv < globalUserControl.mCommon.defalut_iv)
                            {
                                new_atm_iv = globalUserControl.mCommon.defalut_iv;
                            }

                            if (!globalUserControl.mCommon.atm_iv.Equals(new_atm_iv))
                            {
                                globalUserControl.mCommon.atm_iv = new_atm_iv;
                                Func.SendMessage(this, Define.MessageType.Command, globalUserControl.mCommon.atm_iv, "OptionTrader_ChangeATMIV");
                            }

                            if (!globalUserControl.mCommon.isScrollIntoView)
                            {
                                globalUserControl.mCommon.isScrollIntoView = true;
                                JumpToATM();
                            }
                            // Skips the upper strike on the next pass. Without this, the else
                            // branch would reset its Down and Par colours to the defaults straight
                            // away.
                            i++;

                            OptionData optionData_call_old = globalUserControl.mCommon.dict_optionDatas_call[oldData.Price];
                            OptionData optionData_put_old = globalUserControl.mCommon.dict_optionDatas_put[oldData.Price];

                            optionCallData2.Add(optionData_call_new);
                            optionCallData2.Add(optionData_call_old);

                            optionPutData2.Add(optionData_put_new);
                            optionPutData2.Add(optionData_put_old);
                        }
                    }
                    else
                    {
                        // Every row that is neither the ATM strike nor part of the bracketing pair
                        // goes back to the default price colours, which clears a highlight left by
                        // an earlier ATM.
                        if (globalUserControl.mCommon.dict_priceDatas.ContainsKey(newPrice))
                        {
                            PriceData newData = globalUserControl.mCommon.dict_priceDatas[newPrice];
                            newData.PriceBG = Func.GetResource("RenteTo.DataGrid.Price.Background") as SolidColorBrush;
                            newData.PriceFG = Func.GetResource("RenteTo.Foreground") as SolidColorBrush;
                        }
                    }
                }

                // target_price_future is filled only once. After it becomes non-zero, later calls
                // keep it, and when no row matched, FindTargetPrice gets empty lists.
                if (globalUserControl.mCommon.target_price_future == 0)
                {
                    globalUserControl.mCommon.target_price_future = FindTargetPrice(optionCallData2, optionPutData2);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Unsubscribes the quotes and the Greeks for each symbol in parallel. Parallel.ForEach
        /// returns only after every symbol is done, so first_time_quote_coming is set to true only
        /// after all unsubscriptions. A failure in any iteration arrives as an AggregateException
        /// and is logged.
        /// </summary>
        public void UnSubQuote(List<string> list_symbol)
        {
            try
            {
                Parallel.ForEach(list_symbol, symbol =>
                {
                    Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, symbol);
                    Quote.UnSubGreeks(globalUserControl.QuoteAPI, symbol, "");
                });
                first_time_quote_coming = true;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A left click on an Ask cell opens order box 3 for the row's option with side 1 and no
        /// preset price. This is skipped when the app property UseLastFiveOrderBox is "1".
        /// </summary>
        private void Ask_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        OptionData dataObj = lbl.Tag as OptionData;
                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {
                                globalUserControl.mCommon.ShowOrderBox3(2, dataObj.Symbol, dataObj.SecurityName, 1, 1, "", null);
                            }
                        }
                        // The event is marked handled whenever the cell has a Tag, even when the
                        // Tag is not an OptionData and no box was opened.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same as the Ask cell handler except the side passed to ShowOrderBox3 is 2, the code this
        /// file uses for the bid side.
        /// </summary>
        private void Bid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        OptionData dataObj = lbl.Tag as OptionData;
                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {
                                globalUserControl.mCommon.ShowOrderBox3(2, dataObj.Symbol, dataObj.SecurityName, 1, 2, "", null);
                            }
                        }
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the day trend chart for the call at the strike stored in the image's Tag. A Tag
        /// that does not parse leaves the price at 0, and nothing happens unless the call
        /// dictionary has that key.
        /// </summary>
        private void Image_MouseLeftButtonUp1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Image btn = sender as Image;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        decimal price = 0;
                        decimal.TryParse(btn.Tag.ToString(), out price);

                        bool call = globalUserControl.mCommon.dict_optionDatas_call.ContainsKey(price);
                        if (call)
                        {
                            OptionData data = globalUserControl.mCommon.dict_optionDatas_call[price];
                            globalUserControl.TargetQuoteControl.ShowDayTrendChart(data.Symbol, globalUserControl.mCommon.target.Name);
                        }
                    }
                }

                // Marked handled even when no chart was opened, so the click never reaches the row
                // underneath.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Put-side copy of the call chart handler: the strike is looked up in dict_optionDatas_put
        /// instead.
        /// </summary>
        private void Image_MouseLeftButtonUp2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Image btn = sender as Image;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        decimal price = 0;
                        decimal.TryParse(btn.Tag.ToString(), out price);

                        bool put = globalUserControl.mCommon.dict_optionDatas_put.ContainsKey(price);
                        if (put)
                        {
                            OptionData data = globalUserControl.mCommon.dict_optionDatas_put[price];
                            globalUserControl.TargetQuoteControl.ShowDayTrendChart(data.Symbol, globalUserControl.mCommon.target.Name);
                        }
                    }
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Bid button: opens order box 3 with side 2 and the bid as a preset price. A bid equal to
        /// strMarketPrice is passed as an empty string instead of a number. Afterwards it always
        /// sends I4_ChangeSymbol, whatever UseLastFiveOrderBox is set to.
        /// </summary>
        private void BidButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        OptionData dataObj = btn.Tag as OptionData;
                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {
                                globalUserControl.mCommon.ShowOrderBox3(2, dataObj.Symbol, dataObj.SecurityName, 1, 2, (dataObj.Bid == strMarketPrice) ? "" : dataObj.Bid, null);
                            }
                        }

                        // The message carries the symbol, the name, the bid as Price and this
                        // layout's name in StrParam for whoever handles I4_ChangeSymbol.
                        TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                        Guard.NotNull(dataObj, "data");
                        data.Symbol = dataObj.Symbol;
                        data.SecurityName = dataObj.SecurityName;
                        data.Price = dataObj.Bid;
                        data.StrParam = globalUserControl.m_sMyLayoutName;

                        Func.SendMessage(this, Define.MessageType.Command, data, "I4_ChangeSymbol");
                        e.Handled = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Ask button: mirrors BidButton_Click with side 1 and the ask price. An ask equal to
        /// strMarketPrice is sent to the order box as an empty price.
        /// </summary>
        private void AskButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        OptionData dataObj = btn.Tag as OptionData;
                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {
                                globalUserControl.mCommon.ShowOrderBox3(2, dataObj.Symbol, dataObj.SecurityName, 1, 1, (dataObj.Ask == strMarketPrice) ? "" : dataObj.Ask, null);
                            }
                        }

                        TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                        Guard.NotNull(dataObj, "data");
                        data.Symbol = dataObj.Symbol;
                        data.SecurityName = dataObj.SecurityName;
                        data.Price = dataObj.Ask;
                        data.StrParam = globalUserControl.m_sMyLayoutName;

                        Func.SendMessage(this, Define.MessageType.Command, data, "I4_ChangeSymbol");
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Combination button for one strike: it builds a two-leg call/put order. Leg 1 is side 1
        /// on the call ("1") and leg 2 is side 2 on the put ("2"). It opens order box 4 with type
        /// 100 and then sends both legs in one I4_ChangeSymbol message.
        /// </summary>
        private void BidComButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        #region [ Set BidCom Parameters Value ]

                        // Locals start with the defaults that the message below uses when the
                        // order-box block is skipped.
                        CombineData dataObj = btn.Tag as CombineData;
                        decimal price = 0;
                        int buysell = 1;
                        int buysell2 = 2;
                        string cp = "1";
                        string cp2 = "2";
                        string month = "";
                        string contractName = "";

                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {

                                // The contract name is exchange.product.month, with group and
                                // group2 appended when they are non-empty. month takes the group
                                // text when there is one, otherwise the month text.
                                contractName = globalUserControl.OptionSelectorControl.combobox_exchange.Text + "." + globalUserControl.OptionSelectorControl.combobox_product.Text + "." + globalUserControl.OptionSelectorControl.combobox_month.Text;
                                if (globalUserControl.OptionSelectorControl.combobox_group.Text != "")
                                {
                                    month = globalUserControl.OptionSelectorControl.combobox_group.Text;
                                    contractName += "." + globalUserControl.OptionSelectorControl.combobox_group.Text;
                                }
                                else
                                {
                                    month = globalUserControl.OptionSelectorControl.combobox_month.Text;
                                }
                                if (globalUserControl.OptionSelectorControl.combobox_group2.Text != "")
                                {
                                    contractName += "." + globalUserControl.OptionSelectorControl.combobox_group2.Text;
                                }

                                // The combination price is the absolute difference of the
                                // TradingPrice of the selected put row and the selected call row,
                                // with an empty string counting as 0. For example, put "35.5" and
                                // call "120" give 84.5. Both grids need a selected OptionData row,
                                // or this line throws and the exception is logged.
                                price = Math.Abs(((dataGrid_Put.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Put.SelectedItem as OptionData).TradingPrice)) - ((dataGrid_Call.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Call.SelectedItem as OptionData).TradingPrice)));
                                buysell = 1;
                                buysell2 = 2;

                                globalUserControl.mCommon.ShowOrderBox4(100, contractName, dataObj.Symbol, buysell, buysell2, month, dataObj.StrikePrice.ToString(), price.ToString(), cp, cp2, globalUserControl);
                            }

                            // This part runs even when UseLastFiveOrderBox is "1". In that case
                            // contractName and month are still "" and price is 0, because they are
                            // set only inside the block above.
                            if (dataObj != null)
                            {
                                // Both leg symbols are rebuilt from dataObj.Symbol. Dot-separated
                                // parts 0 to 4 and part 6 are kept, and part 5 is replaced by "C"
                                // for the call leg and "P" for the put leg. The symbol needs at
                                // least seven parts.
                                string symbol = dataObj.Symbol.Split(new[] { '.' })[0] + "." + dataObj.Symbol.Split(new[] { '.' })[1] + "." + dataObj.Symbol.Split(new[] { '.' })[2] + "." + dataObj.Symbol.Split(new[] { '.' })[3] + "." + dataObj.Symbol.Split(new[] { '.' })[4] + ".C." + dataObj.Symbol.Split(new[] { '.' })[6];
                                string symbol2 = dataObj.Symbol.Split(new[] { '.' })[0] + "." + dataObj.Symbol.Split(new[] { '.' })[1] + "." + dataObj.Symbol.Split(new[] { '.' })[2] + "." + dataObj.Symbol.Split(new[] { '.' })[3] + "." + dataObj.Symbol.Split(new[] { '.' })[4] + ".P." + dataObj.Symbol.Split(new[] { '.' })[6];

                                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                                Guard.NotNull(dataObj, "data");
                                // Multi-leg fields hold one value per leg separated by "\n", in
                                // the order call then put. Symbol, Month, StrikePrice, Side and
                                // CallPut all follow this order, while Price holds the single
                                // combination price.
                                data.Symbol = symbol + "\n" + symbol2;
                                data.SecurityType = "100";
                                data.SecurityName = contractName;
                                data.Month = month + "\n" + month;
                                data.Price = string.Format("{0}", price);
                                data.StrikePrice = string.Format("{0}\n{1}", dataObj.StrikePrice, dataObj.StrikePrice);
                                data.Side = string.Format("{0}\n{1}", buysell, buysell2);

                                data.CallPut = cp + "\n" + cp2;
                                data.StrParam = globalUserControl.m_sMyLayoutName;

                                Func.SendMessage(this, Define.MessageType.Command, data, "I4_ChangeSymbol");
                            }
                        }
                        #endregion
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same as BidComButton_Click except the sides are swapped: the call leg is side 2 and the
        /// put leg is side 1.
        /// </summary>
        private void AskComButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        #region [ Set AskCom Parameters Value ]
                        CombineData dataObj = btn.Tag as CombineData;
                        decimal price = 0;
                        int buysell = 2;
                        int buysell2 = 1;
                        string cp = "1";
                        string cp2 = "2";
                        string month = "";
                        string contractName = "";

                        if (dataObj != null)
                        {
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {

                                contractName = globalUserControl.OptionSelectorControl.combobox_exchange.Text + "." + globalUserControl.OptionSelectorControl.combobox_product.Text + "." + globalUserControl.OptionSelectorControl.combobox_month.Text;
                                if (globalUserControl.OptionSelectorControl.combobox_group.Text != "")
                                {
                                    month = globalUserControl.OptionSelectorControl.combobox_group.Text;
                                    contractName += "." + globalUserControl.OptionSelectorControl.combobox_group.Text;
                                }
                                else
                                {
                                    month = globalUserControl.OptionSelectorControl.combobox_month.Text;
                                }
                                if (globalUserControl.OptionSelectorControl.combobox_group2.Text != "")
                                {
                                    contractName += "." + globalUserControl.OptionSelectorControl.combobox_group2.Text;
                                }

                                price = Math.Abs(((dataGrid_Put.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Put.SelectedItem as OptionData).TradingPrice)) - ((dataGrid_Call.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Call.SelectedItem as OptionData).TradingPrice)));
                                buysell = 2;
                                buysell2 = 1;

                                globalUserControl.mCommon.ShowOrderBox4(100, contractName, dataObj.Symbol, buysell, buysell2, month, dataObj.StrikePrice.ToString(), price.ToString(), cp, cp2, globalUserControl);
                            }

                            if (dataObj != null)
                            {
                                string symbol = dataObj.Symbol.Split(new[] { '.' })[0] + "." + dataObj.Symbol.Split(new[] { '.' })[1] + "." + dataObj.Symbol.Split(new[] { '.' })[2] + "." + dataObj.Symbol.Split(new[] { '.' })[3] + "." + dataObj.Symbol.Split(new[] { '.' })[4] + ".C." + dataObj.Symbol.Split(new[] { '.' })[6];
                                string symbol2 = dataObj.Symbol.Split(new[] { '.' })[0] + "." + dataObj.Symbol.Split(new[] { '.' })[1] + "." + dataObj.Symbol.Split(new[] { '.' })[2] + "." + dataObj.Symbol.Split(new[] { '.' })[3] + "." + dataObj.Symbol.Split(new[] { '.' })[4] + ".P." + dataObj.Symbol.Split(new[] { '.' })[6];

                                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                                Guard.NotNull(dataObj, "data");
                                data.Symbol = symbol + "\n" + symbol2;
                                data.SecurityType = "100";
                                data.SecurityName = contractName;
                                data.Month = month + "\n" + month;
                                data.Price = string.Format("{0}", price);
                                data.StrikePrice = string.Format("{0}\n{1}", dataObj.StrikePrice, dataObj.StrikePrice);
                                data.Side = string.Format("{0}\n{1}", buysell, buysell2);

                                data.CallPut = cp + "\n" + cp2;
                                data.StrParam = globalUserControl.m_sMyLayoutName;

                                Func.SendMessage(this, Define.MessageType.Command, data, "I4_ChangeSymbol");
                            }
                        }
                        #endregion
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows a modal confirmation owned by the main window. Only an explicit true result calls
        /// ChangeScenarioType(2). A false or null result leaves the scenario type unchanged.
        /// </summary>
        private void AskChangeToCustomMode()
        {
            try
            {
                TCoreAPI.DialogWindow DialogWindow = new TCoreAPI.DialogWindow(false);
                DialogWindow.Owner = Application.Current.MainWindow;
                DialogWindow.txtBlock1.Text = Func.GetResource("RenteTo.k1405", "Change to custom mode?").ToString();

                DialogWindow.ShowDialog();

                if (DialogWindow.DialogResult != null)
                {
                    if (DialogWindow.DialogResult == true)
                    {
                        globalUserControl.mCommon.ChangeScenarioType(2);
                    }
                }
             }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// A click on a disabled box asks to switch to custom mode instead. A click on a checked
        /// box is marked handled in the preview phase, so the box does not toggle and a mouse click
        /// cannot uncheck it. A sender that is not a CheckBox throws here and the exception is
        /// logged.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                CheckBox lbl = sender as CheckBox;

                if (lbl.IsEnabled == false)
                {
                    AskChangeToCustomMode();
                    return;
                }

                if (lbl.IsChecked == true)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The four grid preview handlers differ only in the PriceData flag they check:
        /// EnableBuyCall here, then EnableSellCall, EnableBuyPut and EnableSellPut. When the flag
        /// is false, the click is swallowed and the custom-mode prompt is shown.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        PriceData dataObj = lbl.Tag as PriceData;
                        if (dataObj != null)
                        {
                            if (dataObj.EnableBuyCall == false)
                            {
                                AskChangeToCustomMode();
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Checks EnableSellCall. See the first grid preview handler for the shared behaviour.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        PriceData dataObj = lbl.Tag as PriceData;
                        if (dataObj != null)
                        {
                            if (dataObj.EnableSellCall == false)
                            {
                                AskChangeToCustomMode();
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Checks EnableBuyPut. See the first grid preview handler for the shared behaviour.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        PriceData dataObj = lbl.Tag as PriceData;
                        if (dataObj != null)
                        {
                            if (dataObj.EnableBuyPut == false)
                            {
                                AskChangeToCustomMode();
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Checks EnableSellPut. See the first grid preview handler for the shared behaviour.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown4(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid lbl = sender as Grid;
                if (lbl != null)
                {
                    if (lbl.Tag != null)
                    {
                        PriceData dataObj = lbl.Tag as PriceData;
                        if (dataObj != null)
                        {
                            if (dataObj.EnableSellPut == false)
                            {
                                AskChangeToCustomMode();
                                e.Handled = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A double click (ClickCount 2) scrolls back to the ATM row. Single clicks do nothing here
        /// and are not marked handled.
        /// </summary>
        private void grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                JumpToATM();
            }

        }
        /// <summary>
        /// The group status comes first: when currentGroupStatus is 4 it is returned as is.
        /// Otherwise a positive productStatus wins, then a positive currentContractStatus, and only
        /// then the group status. For example, group 0, product 0 and contract 2 give 2, while
        /// group 4 and product 1 give 4.
        /// </summary>
        private int calculateProductStatus(int productStatus)
        {
            //merge comprice and future price group/contract trading status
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
        /// Turns a status code from calculateProductStatus into display text through resource keys
        /// k2800 to k2803, falling back to the built-in text. 0 and any code outside 1 to 4 give an
        /// empty string, so no status label is shown for them.
        /// </summary>
        private string stringProductStatus(int finalProductStatus)
        {
            switch (finalProductStatus)
            {
                case 0:
                    return "";
                case 1:
                    return Func.GetResource("RenteTo.k2800", "試撮").ToString();
                case 2:
                    return Func.GetResource("RenteTo.k2801", "暫停").ToString();
                case 3:
                    return Func.GetResource("RenteTo.k2802", "禁刪").ToString();
                case 4:
                    return Func.GetResource("RenteTo.k2803", "收盤").ToString();
                default:
                    return "";
            }
        }
    }
}
