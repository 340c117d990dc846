/*
 * Turns real-time option and future quotes into a two-leg strategy price, and keeps the strategy,
 * symbol, month, call/put and strike combo boxes consistent with each other. QuoteAPI_OnQuoteData
 * moves each callback onto a new thread and passes it to QuoteAPI_OnQuoteDataSyn. For futures,
 * that method records the underlying's whole-number price and moves both strike boxes to the first
 * strike at or above it. For options, it stores last, bid and ask per symbol in dictPrice and in
 * the leg-1 and leg-2 fields, then queues "UpdateStrategyPrice" for the Widget_UpdateStrategyPrice
 * object. UpdateStrategyPrice picks one quote per leg through m_nPriceType1/2 (0 last, 1 bid, 2
 * ask) and combines the two as set by m_nStrategyPriceType. The selection handlers run only after
 * m_isInit is set, cascade symbol → month → call/put → strikes, make leg 2 follow leg 1 according
 * to the chosen strategy, and end with WriteUserSetting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using I4Framework;
using TWAccountSelector;
using TCoreAPI;

namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Builds the strategy price text for the two selected legs and refreshes StrategyPrice on
        /// each condition row. It reads only cached fields and dictPrice, and touches tBlockPrice
        /// and the combo boxes directly, so it must run where those controls may be accessed.
        /// </summary>
        private void UpdateStrategyPrice()
        {
            try
            {
                if (QuoteAPI != null)
                {
                    // Zeroes the pending-request count raised by the quote and strategy handlers,
                    // and sets m_bUpdateStrategyPrice while the recalculation runs. The flag is
                    // cleared only at the end of the try block, so an exception leaves it set.
                    m_nUpdateStrategyPrice = 0;
                    m_bUpdateStrategyPrice = true;
                    // Cleared first so that no earlier value stays on screen when a leg has no
                    // price yet or the combination is N/A.
                    tBlockPrice.Text = "";
                    tBlockPrice.Tag = "";
                    // long.MinValue marks "no price chosen": it stays when m_nPriceType1 is
                    // outside 0–2, or when the chosen field itself holds long.MinValue; either
                    // case suppresses the display below.
                    long p1 = long.MinValue;
                    switch (m_nPriceType1)
                    {
                        case 0:
                            p1 = m_lLastPrice1;
                            break;
                        case 1:
                            p1 = m_lBidPrice1;
                            break;
                        case 2:
                            p1 = m_lAskPrice1;
                            break;
                    }
                    // Same selection for leg 2, driven by m_nPriceType2.
                    long p2 = long.MinValue;
                    switch (m_nPriceType2)
                    {
                        case 0:
                            p2 = m_lLastPrice2;
                            break;
                        case 1:
                            p2 = m_lBidPrice2;
                            break;
                        case 2:
                            p2 = m_lAskPrice2;
                            break;
                    }

                    // Both legs formatting with m_symbol1's display rules is deliberate: the Tag
                    // keeps the two raw leg prices and Text keeps their combination. Example with
                    // m_nStrategyPriceType 0, p1 = 120 and p2 = 85: Text is the display form of
                    // 35, and Tag is "120-85" in display form.
                    if (p1 != long.MinValue && p2 != long.MinValue)
                    {
                        // The condition box is shown again whenever both legs have prices, even if
                        // the combination is then reported as N/A.
                        cbStrategyCondition.Visibility = Visibility.Visible;
                        // Strategy 0 needs two different strikes and strategy 1 needs two
                        // different months; if the leg texts match, the legs coincide, and N/A is
                        // shown instead of a number.
                        if (cbStrategy.SelectedIndex == 0 && cbStrike1.Text == cbStrike2.Text)
                        {
                            tBlockPrice.Text = "N/A";
                            tBlockPrice.Tag = "N/A";
                        }
                        else if (cbStrategy.SelectedIndex == 1 && cbMonth1.Text == cbMonth2.Text)
                        {
                            tBlockPrice.Text = "N/A";
                            tBlockPrice.Tag = "N/A";
                        }
                        else
                        {
                            // Type 0 is leg 1 minus leg 2, type 1 is leg 2 minus leg 1, type 2 is
                            // their sum; any other value leaves the cleared text in place.
                            switch (m_nStrategyPriceType)
                            {
                                case 0:
                                    tBlockPrice.Text = Util.ConvertToDisplay(m_symbol1, p1 - p2);
                                    tBlockPrice.Tag = Util.ConvertToDisplay(m_symbol1, p1) + "-" + Util.ConvertToDisplay(m_symbol1, p2);
                                    break;
                                case 1:
                                    tBlockPrice.Text = Util.ConvertToDisplay(m_symbol1, p2 - p1);
                                    tBlockPrice.Tag = Util.ConvertToDisplay(m_symbol1, p2) + "-" + Util.ConvertToDisplay(m_symbol1, p1);
                                    break;
                                case 2:
                                    tBlockPrice.Text = Util.ConvertToDisplay(m_symbol1, p1 + p2);
                                    tBlockPrice.Tag = Util.ConvertToDisplay(m_symbol1, p1) + "+" + Util.ConvertToDisplay(m_symbol1, p2);
                                    break;
                            }

                        }
                    }

                    // Each row is recalculated only when dictPrice already holds quotes for both
                    // of its symbols; rows missing either side keep their previous StrategyPrice.
                    foreach (ConditionRowData cRow in ConditionList1)
                    {
                        if (dictPrice.ContainsKey(cRow.SymbolID1) && dictPrice.ContainsKey(cRow.SymbolID2)) // 兩邊都有才算
                        {
                            cRow.StrategyPrice = GetStrategyPrice(cRow);
                        }
                    }

                    m_bUpdateStrategyPrice = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,"UpdateStrategyPrice");
            }
        }

        /// <summary>
        /// Looks up display names for the two leg symbols on a new thread, so the quote callback
        /// does not wait on the lookups. Empty symbols are skipped, and lookup errors go to
        /// SystemLogger rather than WriteLog. A new thread is started on every option quote.
        /// </summary>
        private void UpdateSymbolName()
        {
            if (QuoteAPI != null)
            {
                new Thread(new ThreadStart(() => {
                    try
                    {
                        if (!string.IsNullOrEmpty(m_symbol1))
                        {
                            m_symbolName1 = Util.GetSymbolName(m_symbol1);
                        }
                        if (!string.IsNullOrEmpty(m_symbol2))
                        {
                            m_symbolName2 = Util.GetSymbolName(m_symbol2);
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })).Start();
            }
        }

        /// <summary>
        /// On Quote Data Synchronization
        /// </summary>
        /// <param name="SecurityType"> The secutiry type of the quote </param>
        /// <param name="DataType"> The data type of the quote</param>
        /// <param name="QuoteData"> Quote data </param>
        /// <param name="bstrModifiedFields"> Modified fields in QuoteData </param>
        private void QuoteAPI_OnQuoteDataSyn(int SecurityType, int DataType, object QuoteData, string bstrModifiedFields)
        {
            // Only DataType 1 (real time) is processed. SecurityType 2 is handled as a future and
            // 3 as an option; all others are ignored. It can run on a background thread via
            // QuoteAPI_OnQuoteData, which is why UI work below goes through the dispatcher.
            try
            {
                if (DataType == 1) // Real time
                {
                    switch (SecurityType)
                    {
                        case 2: // Future
                            // The cast assumes QuoteData really is a future quote whenever
                            // SecurityType is 2; a mismatch throws and is logged by the catch
                            // below.
                            GarviRex.QuoteDataFuture quote = (GarviRex.QuoteDataFuture)QuoteData;
                            // Seeds an entry so the symbol is known even if parsing below yields
                            // nothing; the value is overwritten a few lines later.
                            if (!m_dicUnderlyingTradingPrice.ContainsKey(quote.Symbol))
                            {
                                m_dicUnderlyingTradingPrice[quote.Symbol] = 0;
                            }
                            // The number of decimal places comes from the first ';'-separated part
                            // of the TickSize text. For "0.05" the dot is at index 1 and the
                            // length is 4, so DecLen = 4 − 1 − 1 = 2; a part with no dot, or a
                            // missing TickSize, gives 0.
                            string tickSize = QuoteAPI.GetInstrumentInfo("TickSize", quote.Symbol);
                            int DecLen = 0;
                            if (!string.IsNullOrEmpty(tickSize))
                            {
                                string[] ts = tickSize.Split(';');
                                if (ts[0].IndexOf('.') != -1)
                                {
                                    DecLen = ts[0].Length - ts[0].IndexOf('.') - 1 ;
                                }
                                else
                                {
                                    DecLen = 0;
                                }
                            }
                            else
                            {
                                DecLen = 0;
                            }
                           
                            // Only the integer part of the display string is kept. For example
                            // "17523.50" becomes 17523; if parsing fails, tradingPrice stays 0.
                            // The stored price is therefore a whole number.
                            string dispTradingPrice = Util.ConvertToDisplay2(quote.Symbol, quote.TradingPrice, true, DecLen);

                            long tradingPrice = 0;
                            long.TryParse(dispTradingPrice.Contains('.') ? dispTradingPrice.Split('.')[0] : dispTradingPrice, out tradingPrice);
                            m_dicUnderlyingTradingPrice[quote.Symbol] = tradingPrice;

                            // Invoke blocks this quote thread until the UI thread has applied the
                            // strike selection. The loop counts strikes whose numeric text is
                            // below the underlying price, and unparsable text counts as 0. Because
                            // UpdateComboBoxCbStrike sorts strikes ascending, the count is the
                            // index of the first strike at or above the price. Example: strikes
                            // 17400, 17500, 17600 and price 17523 give index 2, which selects
                            // 17600.
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                if (m_dicUnderlyingTradingPrice.ContainsKey(m_strUnderlying1) && cbStrike1.Items.Count > 0)
                                {
                                    int index = 0;
                                    foreach (ComboBoxItem cbi in cbStrike1.Items)
                                    {
                                        double k;
                                        if (m_dicUnderlyingTradingPrice[m_strUnderlying1] > (double.TryParse(cbi.Content.ToString(), out k) ? k : 0))
                                        {
                                            index++;
                                        }
                                    }
                                    // Both legs get the same index, so a strike change from a
                                    // future tick always realigns leg 2 with leg 1.
                                    cbStrike1.SelectedIndex = index;
                                    cbStrike2.SelectedIndex = index;
                                }
                            }));

                            // The quote and this control are handed to a FutureQuoteHandler, whose
                            // UnsubscribeQuote runs on its own thread, so this callback returns
                            // without waiting for it.
                            FutureQuoteHandler futureQuoteHandler = new FutureQuoteHandler();
                            futureQuoteHandler.Owner = this;
                            futureQuoteHandler.quote = quote;
                            new Thread(new ThreadStart(futureQuoteHandler.UnsubscribeQuote)).Start();

                            break;
                        case 3: // Option
                            // The same cast assumption applies here: SecurityType 3 must carry an
                            // option quote.
                            GarviRex.QuoteDataOption quoteOptn = (GarviRex.QuoteDataOption)QuoteData;

                            UpdateSymbolName();                            

                            // A priceData entry is created the first time a symbol is seen, then
                            // all three prices are overwritten on every tick.
                            if (!dictPrice.ContainsKey(quoteOptn.Symbol))
                            {
                                priceData pData = new priceData();
                                dictPrice[quoteOptn.Symbol] = pData;
                            }
                            dictPrice[quoteOptn.Symbol].LastPrice = quoteOptn.TradingPrice;
                            dictPrice[quoteOptn.Symbol].BidPrice = quoteOptn.Bid;
                            dictPrice[quoteOptn.Symbol].AskPrice = quoteOptn.Ask;

                            // Both checks run independently, so when both legs use the same
                            // symbol, both sets of leg fields are updated from one quote.
                            if (quoteOptn.Symbol == m_symbol1)
                            {
                                m_lLastPrice1 = quoteOptn.TradingPrice;
                                m_lBidPrice1 = quoteOptn.Bid;
                                m_lAskPrice1 = quoteOptn.Ask;
                            }
                            if (quoteOptn.Symbol == m_symbol2)
                            {
                                m_lLastPrice2 = quoteOptn.TradingPrice;
                                m_lBidPrice2 = quoteOptn.Bid;
                                m_lAskPrice2 = quoteOptn.Ask;
                            }

                            // isNightTime is set whenever TradeDate differs from the value the
                            // quote returns for index 137, and cleared when they match.
                            if (quoteOptn.TradeDate != quoteOptn.GetValueFromIndex(137))
                            {
                                isNightTime = true;
                            }
                            else
                            {
                                isNightTime = false;
                            }

                            // Instead of recalculating inline, the request is counted and queued.
                            // The Widget_UpdateStrategyPrice object is created and started on the
                            // first request, and only resumed after that. The same sequence is
                            // used by CbStrategy_SelectionChanged.
                            m_nUpdateStrategyPrice++;
                            WidgetUpdateStrategyPriceQueue.Enqueue("UpdateStrategyPrice");
                            if (widget_UpdateStrategyPrice == null)
                            {
                                widget_UpdateStrategyPrice = new Widget_UpdateStrategyPrice(this);
                                widget_UpdateStrategyPrice.Start();
                            }
                            else
                            {
                                widget_UpdateStrategyPrice.Resume();
                            }

                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,"QuoteAPI_OnQuoteDataSyn");
            }
        }

        /// <summary>
        /// On Quote Data 
        /// </summary>
        /// <param name="SecurityType"> The secutiry type of the quote </param>
        /// <param name="DataType"> The data type of the quote</param>
        /// <param name="QuoteData"> Quote data </param>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Every callback gets its own new thread, and the DataType filter is applied before
            // forwarding with an empty modified-fields string. The outer catch only covers
            // creating and starting the thread; errors inside the thread are logged by the inner
            // catch.
            try
            {
                new Thread(new ThreadStart(() => {
                    try
                    {
                        if (DataType == 1)
                        {
                            QuoteAPI_OnQuoteDataSyn(SecurityType, DataType, QuoteData, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), true,"QuoteAPI_OnQuoteData");
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,"QuoteAPI_OnQuoteData");
            }
        }

        /// <summary>
        /// Re-applies the leg rules whenever the strategy changes. It does nothing before
        /// initialisation or when nothing is selected. All leg controls are first enabled, then
        /// each strategy locks the leg-2 controls it derives from leg 1. isStrategyChange stays
        /// true while this runs.
        /// </summary>
        private void CbStrategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!m_isInit || cbStrategy.SelectedIndex < 0)
                {
                    return;
                }
                isStrategyChange = true;
                tBlockPrice.Text = "";
                tBlockPrice.Tag = "";
                cbMonth1.IsEnabled = true;
                cbCallPut1.IsEnabled = true;
                cbStrike1.IsEnabled = true;
                cbBuySell1.IsEnabled = true;
                cbMonth2.IsEnabled = true;
                cbCallPut2.IsEnabled = true;
                cbStrike2.IsEnabled = true;
                cbBuySell2.IsEnabled = true;

                switch (cbStrategy.SelectedIndex)
                {
                    // Both legs share month and call/put. The price type depends on strike order:
                    // for a call (index 0), a leg-2 strike listed below leg 1 gives type 1 (leg 2
                    // − leg 1) with condition 0, and otherwise type 0 with condition 1. A put
                    // reverses both outcomes.
                    case 0://價平跨月
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            if (cbStrike2.SelectedIndex < cbStrike1.SelectedIndex)
                            {
                                m_nStrategyPriceType = 1;
                                cbStrategyCondition.SelectedIndex = 0;
                            }
                            else
                            {
                                m_nStrategyPriceType = 0;
                                cbStrategyCondition.SelectedIndex = 1;
                            }
                        }
                        else if (cbCallPut1.SelectedIndex == 1)
                        {
                            if (cbStrike2.SelectedIndex < cbStrike1.SelectedIndex)
                            {
                                m_nStrategyPriceType = 0;
                                cbStrategyCondition.SelectedIndex = 1;
                            }
                            else
                            {
                                m_nStrategyPriceType = 1;
                                cbStrategyCondition.SelectedIndex = 0;
                            }
                        }
                        cbStrategyCondition.Visibility = Visibility.Visible;

                        cbMonth2.IsEnabled = false;
                        cbCallPut2.IsEnabled = false;
                        // Buy/sell is fixed to leg 1 at index 0 and leg 2 at index 1. Leg 1 then
                        // uses ask (2) and leg 2 uses bid (1), matching the buy/sell-to-price
                        // mapping in setCondition.
                        cbBuySell1.IsEnabled = false;
                        cbBuySell2.IsEnabled = false;
                        cbBuySell1.SelectedIndex = 0;
                        cbBuySell2.SelectedIndex = 1;
                        m_nPriceType1 = 2;
                        m_nPriceType2 = 1;
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        break;
                    // Both legs share call/put and strike; only the months differ. A leg-2 month
                    // listed before leg 1 gives type 0 with condition 1, and otherwise type 1 with
                    // condition 0.
                    case 1://一契約複式
                        if (cbMonth2.SelectedIndex < cbMonth1.SelectedIndex)
                        {
                            m_nStrategyPriceType = 0;
                            cbStrategyCondition.SelectedIndex = 1;
                        }
                        else
                        {
                            m_nStrategyPriceType = 1;
                            cbStrategyCondition.SelectedIndex = 0;
                        }

                        cbStrategyCondition.Visibility = Visibility.Visible;

                        cbCallPut2.IsEnabled = false;
                        cbStrike2.IsEnabled = false;
                        cbBuySell1.IsEnabled = false;
                        cbBuySell2.IsEnabled = false;
                        cbBuySell1.SelectedIndex = 0;
                        cbBuySell2.SelectedIndex = 1;
                        m_nPriceType1 = 2;
                        m_nPriceType2 = 1;
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        // With no leg-1 strike, the method returns here. That skips the strike
                        // rebuild, the price-update request, the reset of isStrategyChange and
                        // WriteUserSetting.
                        if (cbStrike1.SelectedItem == null)
                        {
                            return;
                        }
                        // The strike is matched by its text rather than its index, because the two
                        // strike lists may differ. If no text matches, leg 2 keeps its current
                        // strike.
                        string strikeVal = (cbStrike1.SelectedItem as ComboBoxItem).Content as string;
                        for (int i = 0; i < cbStrike2.Items.Count; i++)
                        {
                            string val = (cbStrike2.Items[i] as ComboBoxItem).Content as string;
                            if (strikeVal == val)
                            {
                                cbStrike2.SelectedIndex = i;
                                break;
                            }
                        }
                        break;
                    // Type 2 adds the two legs. The condition follows leg 1's side: buy (0) gives
                    // condition 1 and sell (1) gives condition 0. Leg 2 takes the same month and
                    // strike index with the opposite call/put.
                    case 2://合成賣權
                        m_nStrategyPriceType = 2;
                        if (cbBuySell1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        else if (cbBuySell1.SelectedIndex == 1)
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        cbMonth2.IsEnabled = false;
                        cbCallPut2.IsEnabled = false;
                        cbStrike2.IsEnabled = false;
                        cbBuySell2.IsEnabled = false;
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        cbStrike2.SelectedIndex = cbStrike1.SelectedIndex;
                        break;
                    // Same as the previous case, except the leg-2 strike stays editable and is not
                    // copied from leg 1.
                    case 3://合成期貨
                        m_nStrategyPriceType = 2;
                        if (cbBuySell1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        else if (cbBuySell1.SelectedIndex == 1)
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        cbMonth2.IsEnabled = false;
                        cbCallPut2.IsEnabled = false;
                        cbBuySell2.IsEnabled = false;
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                    // A call on leg 1 gives type 1 and a put gives type 0. Condition is 0 for
                    // buy-call and for sell-put, and 1 for buy-put and for sell-call. Leg 2 takes
                    // leg 1's month with the opposite call/put.
                    case 4://合成轉換
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            m_nStrategyPriceType = 1;
                        }
                        else if (cbCallPut1.SelectedIndex == 1)
                        {
                            m_nStrategyPriceType = 0;
                        }

                        if (cbBuySell1.SelectedIndex == 0 && cbCallPut1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        else if (cbBuySell1.SelectedIndex == 0 && cbCallPut1.SelectedIndex == 1)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        else if (cbBuySell1.SelectedIndex == 1 && cbCallPut1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        else if (cbBuySell1.SelectedIndex == 1 && cbCallPut1.SelectedIndex == 1)
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                            cbStrategyCondition.Visibility = Visibility.Visible;
                        }
                        cbMonth2.IsEnabled = false;
                        cbCallPut2.IsEnabled = false;
                        cbStrike2.IsEnabled = false;
                        cbBuySell2.IsEnabled = false;
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                }
                // Rebuilding the strikes also resets both strike selections to the at-the-money
                // index, so a strategy change does not keep an earlier strike choice.
                UpdateComboBoxCbStrike();
                
                m_nUpdateStrategyPrice++;
                WidgetUpdateStrategyPriceQueue.Enqueue("UpdateStrategyPrice");
                if (widget_UpdateStrategyPrice == null)
                {
                    widget_UpdateStrategyPrice = new Widget_UpdateStrategyPrice(this);
                    widget_UpdateStrategyPrice.Start();
                }
                else
                {
                    widget_UpdateStrategyPrice.Resume();
                }


                isStrategyChange = false;

                WriteUserSetting();


            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true,"CbStrategy_SelectionChanged");
            }
        }

        /// <summary>
        /// Recomputes m_nStrategyPriceType and the condition box from the current leg selections,
        /// using the same rules as the strategy handler but without enabling, locking or copying
        /// any controls. Callers run it after leg selections change; case 0 compares strike
        /// indexes, so strikes must already be rebuilt.
        /// </summary>
        private void setCondition()
        {
            try
            {
                switch (cbStrategy.SelectedIndex)
                {
                    case 0://價平跨月
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            if (cbStrike2.SelectedIndex < cbStrike1.SelectedIndex)
                            {
                                m_nStrategyPriceType = 1;
                                cbStrategyCondition.SelectedIndex = 0;
                            }
                            else
                            {
                                m_nStrategyPriceType = 0;
                                cbStrategyCondition.SelectedIndex = 1;
                            }
                        }
                        else if (cbCallPut1.SelectedIndex == 1)
                        {
                            if (cbStrike2.SelectedIndex < cbStrike1.SelectedIndex)
                            {
                                m_nStrategyPriceType = 0;
                                cbStrategyCondition.SelectedIndex = 1;
                            }
                            else
                            {
                                m_nStrategyPriceType = 1;
                                cbStrategyCondition.SelectedIndex = 0;
                            }
                        }
                        break;
                    case 1://一契約複式
                        if (cbMonth2.SelectedIndex < cbMonth1.SelectedIndex)
                        {
                            m_nStrategyPriceType = 0;
                            cbStrategyCondition.SelectedIndex = 1;
                        }
                        else
                        {
                            m_nStrategyPriceType = 1;
                            cbStrategyCondition.SelectedIndex = 0;
                        }
                        break;
                    case 2://合成賣權
                        m_nStrategyPriceType = 2;
                        // Unlike the strategy handler, any buy/sell index other than 0, including
                        // −1 for no selection, takes the sell branch here.
                        if (cbBuySell1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                        }
                        else
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                        }
                        break;
                    case 3://合成期貨
                        m_nStrategyPriceType = 2;
                        if (cbBuySell1.SelectedIndex == 0)
                            cbStrategyCondition.SelectedIndex = 1;
                        else
                            cbStrategyCondition.SelectedIndex = 0;
                        break;
                    case 4://合成互換
                        // Any call/put index other than 0 counts as a put here, and the final else
                        // covers every remaining buy/sell and call/put combination.
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            m_nStrategyPriceType = 1;
                        }
                        else
                        {
                            m_nStrategyPriceType = 0;
                        }

                        if (cbBuySell1.SelectedIndex == 0 && cbCallPut1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                        }
                        else if (cbBuySell1.SelectedIndex == 0 && cbCallPut1.SelectedIndex == 1)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                        }
                        else if (cbBuySell1.SelectedIndex == 1 && cbCallPut1.SelectedIndex == 0)
                        {
                            cbStrategyCondition.SelectedIndex = 1;
                        }
                        else
                        {
                            cbStrategyCondition.SelectedIndex = 0;
                        }
                        break;
                }
                // Buying a leg prices it at the ask and selling at the bid. Example: leg 1 buy and
                // leg 2 sell give m_nPriceType1 = 2 and m_nPriceType2 = 1. An unselected side (−1)
                // is treated as a sell.
                m_nPriceType1 = cbBuySell1.SelectedIndex == 0 ? 2 : 1;//1 - bid 2 - ask
                m_nPriceType2 = cbBuySell2.SelectedIndex == 0 ? 2 : 1;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "setCondition");
            }
        }

        private void btnLockAcc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DoLockAcc();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "btnLockAcc_MouseLeftButtonDown");
            }
        }

        /// <summary>
        /// Toggles whether the account selector can be changed, swaps the lock button image style
        /// to match the new state, and saves settings in both directions.
        /// </summary>
        public void DoLockAcc()
        {
            try
            {
                if (!AccountSelector.IsEnabled)
                {
                    btnLockAcc.Style = I4Framework.Func.GetResource("UnLockImageStyle") as Style;
                    AccountSelector.IsEnabled = true;

                    WriteUserSetting();
                }
                else
                {
                    btnLockAcc.Style = I4Framework.Func.GetResource("LockImageStyle") as Style;
                    AccountSelector.IsEnabled = false;

                    WriteUserSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DoLockAcc");
            }
        }

        /// <summary>
        /// A new product clears every leg list, reloads the months, and selects the first month in
        /// both legs. Strikes and call/put lists stay empty until the month selection refills them.
        /// </summary>
        private void CbSymbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!m_isInit)
                {
                    return;
                }
                cbStrike1.Items.Clear();
                cbStrike2.Items.Clear();
                cbCallPut1.Items.Clear();
                cbCallPut2.Items.Clear();
                cbMonth1.Items.Clear();
                cbMonth2.Items.Clear();

                UpdateComboBoxMonth();
                if (cbMonth1.Items.Count > 0)
                {
                    cbMonth1.SelectedIndex = 0;
                }
                if (cbMonth2.Items.Count > 0)
                {
                    cbMonth2.SelectedIndex = 0;
                }

                if (cbStrike1.SelectedItem != null)
                {
                    string mvmb = (cbStrike1.SelectedItem as ComboBoxItem).Tag.ToString();                
                }

                WriteUserSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CbSymbol_SelectionChanged");
            }
        }

        /// <summary>
        /// The selected symbol's Tag is a comma-separated classification path with at least three
        /// parts, and those parts are passed to GetSymbolClassifications. The result holds
        /// '|'-separated "code,display" entries; entries with fewer than two fields are skipped.
        /// </summary>
        private void UpdateComboBoxMonth()
        {
            try
            {
                cbMonth1.Items.Clear();
                cbMonth2.Items.Clear();
                if (cbSymbol.Items.Count > 0 && cbSymbol.SelectedItem != null && (cbSymbol.SelectedItem as ComboBoxItem).Tag != null)
                {
                    string symCls = (cbSymbol.SelectedItem as ComboBoxItem).Tag as string;
                    string[] symClss = symCls.Split(',');
                    if (symClss.Length > 2)
                    {
                        string[] symbols = (QuoteAPI.GetSymbolClassifications(symClss[0], symClss[1], symClss[2], "", "")).Split('|');
                        foreach (string symbol in symbols)
                        {
                            string[] combs = symbol.Split(',');
                            if (combs.Length > 1)
                            {
                                string code = combs[0];
                                string disp = combs[1];
                                // Each month item's Tag extends the parent path with its code, so
                                // the call/put level receives four parts. Example: Tag "A,B,C" and
                                // entry "X,Y" give Content "Y" and Tag "A,B,C,X". Separate item
                                // objects are needed because a WPF element can belong to only one
                                // ItemsControl.
                                ComboBoxItem newItem = new ComboBoxItem();
                                newItem.Content = disp;
                                newItem.Tag = symCls + "," + code;
                                cbMonth1.Items.Add(newItem);
                                ComboBoxItem newItem2 = new ComboBoxItem();
                                newItem2.Content = disp;
                                newItem2.Tag = symCls + "," + code;
                                cbMonth2.Items.Add(newItem2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "UpdateComboBoxMonth");
            }
        }

        /// <summary>
        /// Ignored before initialisation or when no month is selected. Leg-1 call/put choices are
        /// reloaded and the first one is selected, then leg 2 is synced per strategy. Strategy 1
        /// keeps its own leg-2 month, because only the months differ there. The strike lists are
        /// rebuilt last, while iscbMonthChange is set.
        /// </summary>
        public void CbMonth1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!m_isInit || cbMonth1.SelectedIndex < 0)
                {
                    return;
                }
                iscbMonthChange = true;

                UpdateComboBoxCallPut1();
                
                if (cbCallPut1.Items.Count > 0)
                {
                    cbCallPut1.SelectedIndex = 0;
                }

                switch (cbStrategy.SelectedIndex)
                {
                    case 0://價平跨月
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        break;
                    case 1://一契約複式
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        break;
                    case 2://合成賣權
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                    case 3://合成期貨
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                    case 4://合成互換
                        cbMonth2.SelectedIndex = cbMonth1.SelectedIndex;
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                }

                UpdateComboBoxCbStrike();

                iscbMonthChange = false;

                WriteUserSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CbMonth1_SelectionChanged");
            }
        }
        
        /// <summary>
        /// Refills both strike lists, keeps only strikes whose text appears in both, and re-adds
        /// them in ascending numeric order. New items copy Content and Tag. Text that does not
        /// parse becomes key 0, and equal keys overwrite earlier entries. If there is no common
        /// strike, the lists keep what the two refill calls produced.
        /// </summary>
        private void UpdateComboBoxCbStrike(int index = 0)
        {
            try
            {
                UpdateComboBoxStrike1();
                UpdateComboBoxStrike2();

                Dictionary<double, ComboBoxItem> dicCbStrike1 = new Dictionary<double, ComboBoxItem>();
                Dictionary<double, ComboBoxItem> dicCbStrike2 = new Dictionary<double, ComboBoxItem>();

                int defaultSelectedIndex = index;
                // With no known underlying price the value is 0, so no strike counts as below it
                // and the selection stays at the index argument.
                long tradingPrice = !string.IsNullOrEmpty(m_strUnderlying1) && m_dicUnderlyingTradingPrice.ContainsKey(m_strUnderlying1) ? m_dicUnderlyingTradingPrice[m_strUnderlying1] : 0;

                foreach (ComboBoxItem cbi1 in cbStrike1.Items)
                {
                    ComboBoxItem cbi2 = cbStrike2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == cbi1.Content.ToString());
                    if (cbi2 != null)
                    {
                        ComboBoxItem item1 = new ComboBoxItem();
                        item1.Content = cbi1.Content;
                        item1.Tag = cbi1.Tag;
                        double d;
                        // defaultSelectedIndex = index + number of common strikes below the
                        // underlying price, which points at the first strike at or above it in the
                        // sorted list. Example: index 0, common strikes 17400, 17500, 17600 and
                        // price 17523 give 2.
                        if (tradingPrice > (double.TryParse(item1.Content.ToString(), out d) ? d : 0))
                        {
                            defaultSelectedIndex++;
                        }
                        dicCbStrike1[double.TryParse(item1.Content.ToString(), out d) ? d : 0] = item1;

                        ComboBoxItem item2 = new ComboBoxItem();
                        item2.Content = cbi2.Content;
                        item2.Tag = cbi2.Tag;
                        dicCbStrike2[double.TryParse(item2.Content.ToString(), out d) ? d : 0] = item2;
                    }
                }

                if (dicCbStrike1.Count > 0)
                {
                    cbStrike1.Items.Clear();
                    cbStrike2.Items.Clear();
                    // Leg 2's keys come from the same matching text as leg 1's, so both sorted
                    // lists line up and one index selects the same strike in each.
                    var dicCbStrike1_2 = dicCbStrike1.OrderBy(key => key.Key);
                    var dicCbStrike2_2 = dicCbStrike2.OrderBy(key => key.Key);
                    foreach (var kvp in dicCbStrike1_2)
                    {
                        cbStrike1.Items.Add(kvp.Value);
                    }
                    foreach (var kvp in dicCbStrike2_2)
                    {
                        cbStrike2.Items.Add(kvp.Value);
                    }

                    cbStrike1.SelectedIndex = defaultSelectedIndex;
                    cbStrike2.SelectedIndex = defaultSelectedIndex;

                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "UpdateComboBoxCbStrike");
            }
        }

        /// <summary>
        /// Same lookup pattern as the months, one level deeper: the selected month's Tag must have
        /// at least four parts. Only leg 1's list is filled; leg 2's call/put is set by index
        /// elsewhere.
        /// </summary>
        private void UpdateComboBoxCallPut1()
        {
            try
            {
                cbCallPut1.Items.Clear();
                if (cbMonth1.Items.Count > 0 && cbMonth1.SelectedItem != null && (cbMonth1.SelectedItem as ComboBoxItem).Tag != null)
                {
                    string symCls = (cbMonth1.SelectedItem as ComboBoxItem).Tag as string;
                    string[] symClss = symCls.Split(',');
                    if (symClss.Length > 3)
                    {
                        string[] symbols = (QuoteAPI.GetSymbolClassifications(symClss[0], symClss[1], symClss[2], symClss[3], "")).Split('|');
                        foreach (string symbol in symbols)
                        {
                            string[] combs = symbol.Split(',');
                            if (combs.Length > 1)
                            {
                                string code = combs[0];
                                string disp = combs[1];
                                ComboBoxItem newItem = new ComboBoxItem();
                                newItem.Content = disp;
                                newItem.Tag = symCls + "," + code;
                                cbCallPut1.Items.Add(newItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "UpdateComboBoxCallPut1");
            }
        }

        /// <summary>
        /// Makes leg 2 follow leg 1. Strategies 0 and 1 copy the call/put index, and strategies 2–4
        /// take the opposite one. Strikes are rebuilt before setCondition, because strategy 0's
        /// condition compares strike indexes. Unlike the month handler, a −1 selection still runs.
        /// </summary>
        private void CbCallPut1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!m_isInit)
                {
                    return;
                }
                switch (cbStrategy.SelectedIndex)
                {
                    case 0://價平跨月
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        break;
                    case 1://一契約複式
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                        break;
                    case 2://合成賣權
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                    case 3://合成期貨
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                    case 4://合成互換
                        if (cbCallPut1.SelectedIndex == 0)
                        {
                            cbCallPut2.SelectedIndex = 1;
                        }
                        else
                        {
                            cbCallPut2.SelectedIndex = 0;
                        }
                        break;
                }
                UpdateComboBoxCbStrike();

                setCondition();
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CbCallPut1_SelectionChanged");
            }
        }
    }
}
