/*
 * Connects the quote and trade APIs for this WPF order-box control, subscribes the current symbol,
 * and resets the control's order-book state. Connect starts a background thread for each API field
 * that is null; if QuoteAPI already exists, it resubscribes strSymbol on a worker thread instead.
 * QuoteAPI_OnCommandMsg records the quote connection state from type-2 messages and, on code 1,
 * queues a resubscription on the UI dispatcher. ClearDataGrid blanks every Listdata row in place
 * and resets the price, volume and dictionary fields, mostly to Int64.MinValue or zero. Each
 * method logs exceptions at DEBUG level instead of rethrowing them.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FastOrderBox.ExtendMethod;
using I4Framework;
using I4Framework.Define;
using TCoreAPI;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Cursors = System.Windows.Input.Cursors;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// Connect QuoteAPI and SubSymbol, Connect TradeAPI
        /// </summary>
        public void Connect()
        {
            // This try only covers creating and starting the threads; exceptions thrown later
            // inside the started threads are not caught here.
            try
            {
                if ((this.QuoteAPI) == null)
                {
                    new Thread(q).Start();
                }
                else
                {
                    // An empty symbol skips the resubscription, so an existing quote connection
                    // stays idle until a symbol is set.
                    if (this.strSymbol != "")
                    {
                        // The subscription runs on its own thread, so Connect returns without
                        // waiting for the quote API call.
                        new Thread(() =>
                        {
                            DoSubSymbol(strSymbol);
                        }).Start();
                    }
                }

                // The trade check does not depend on the quote branch, so one call can start both
                // threads.
                if (TradeAPI == null)
                {
                    new Thread(t).Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clear DataGrid that head of bid/ask was ready.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                // Cached quote data is dropped first, so no data from the previous symbol survives
                // the reset.
                saveQuoteData.Clear();

                if (Listdata != null)
                {
                    // Rows are reused and blanked field by field rather than replaced, so the list
                    // keeps its count and its row objects.
                    for (int i = 0; i < Listdata.Count; i++)
                    {
                        Listdata[i].PriceF = ""; //價格字串
                        Listdata[i].Price = ""; //價格
                        Listdata[i].PriceB = ""; //中間字串
                        Listdata[i].PriceLong = Int64.MinValue;
                        Listdata[i].BidProfileRatio = 0d;
                        Listdata[i].AskProfileRatio = 0d;
                        Listdata[i].BidCurrentTradesRatio = 0d;
                        Listdata[i].AskCurrentTradesRatio = 0d;
                        Listdata[i].BidSnapShot = "";
                        Listdata[i].AskSnapShot = "";
                        Listdata[i].PricebyVol = "";
                        Listdata[i].PriceVolBid = "";
                        Listdata[i].PriceVolAsk = "";
                        Listdata[i].CurrentTradesBid = "";
                        Listdata[i].CurrentTradesAsk = "";
                        Listdata[i].Bid = "";
                        Listdata[i].Ask = "";
                        Listdata[i].CurrentTradesMax = 0;
                        Listdata[i].PricebyVolMax = 0;
                        Listdata[i].PriceVolMax = 0;
                        Listdata[i].Color_CenterLine = 0;
                        Listdata[i].BuyWork = "";
                        Listdata[i].BuyWork2 = "";
                        Listdata[i].BuyMatch = "";
                        Listdata[i].BuyMatch2 = "";
                        Listdata[i].Alert = "";
                        Listdata[i].BidMarketRatio = 0d;
                        Listdata[i].AskMarketRatio = 0d;
                        Listdata[i].BidMarketRatio2 = 0d;
                        Listdata[i].AskMarketRatio2 = 0d;
                        Listdata[i].MarketMax = 0;
                        Listdata[i].TradeQuantity = 0;
                        Listdata[i].FlagOfBuySell = 0; //最新是Bid Ask
                        // The three order background colours reset to 42, while the two OCO
                        // colours reset to 0.
                        Listdata[i].Color_OrderBack = 42;
                        Listdata[i].Color_OrderBackBid = 42;
                        Listdata[i].Color_OrderBackAsk = 42;
                        Listdata[i].Color_OrderBackOCOBid = 0;
                        Listdata[i].Color_OrderBackOCOAsk = 0;
                        Listdata[i].TradeVolume = "";
                    }
                }

                // The three first-time flags are set back to true, so the next quote, day-K and
                // price-setting data are each handled as the first again.
                isFirstQuote = true;
                isFirst1DK = true; //日KFirst
                isFirstSetPrice = true;

                strJumpPriceUpBuy = ""; //價格字串
                strJumpPriceDownBuy = ""; //價格字串
                strJumpPriceUpSell = ""; //價格字串
                strJumpPriceDownSell = ""; //價格字串

                //dict_price_time_bid ==> key, price; value, time
                dict_price_time_ask.Clear();
                dict_price_time_bid.Clear();

                //dictBidCurrentTrades ==> key, price; value, qty
                dictAskCurrentTrades.Clear();
                dictBidCurrentTrades.Clear();

                dictAskCurrentTrades_old.Clear();
                dictBidCurrentTrades_old.Clear();

                // The ask and bid total indexes reset to -1, and the best, trading, high, low and
                // center prices reset to Int64.MinValue rather than zero.
                index_ask_total = -1;
                index_bid_total = -1;
                bestAsk = Int64.MinValue;
                bestBid = Int64.MinValue;
                tradingPrice = Int64.MinValue;
                simPrice = Int64.MinValue;
                highPrice = Int64.MinValue;
                lowPrice = Int64.MinValue;
                yHighPrice = Int64.MinValue;
                yLowPrice = Int64.MinValue;
                centerLinePrice = Int64.MinValue;
                last_centerLinePrice = Int64.MinValue;
                tradeVolume = 0;
                m_PriceVolMax = 0;
                m_PricebyVolMax = 0;
                m_MarketMax = 0;
                m_tradeVolume = 0;
                // yesterdayDate is reset to a fixed early DateTime instead of being left at the
                // previous symbol's value.
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = Int64.MinValue;
                m_currentTradesMax = 0;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;
                tradingQuantity = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribe Quote
        /// </summary>
        private void SubSymbol()
        {
            try
            {

                if (this.strSymbol != "")
                {
                    // Combobox visibility must be changed on the UI thread because this method can
                    // be called from a worker thread. ContextIdle priority lets pending
                    // higher-priority UI work run first.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Symbols starting with "TC.S" hide both position-effect comboboxes; every
                        // other symbol shows them.
                        if (this.strSymbol.StartsWith("TC.S"))
                        {
                            combobox_PositionEffectBuy.Visibility = Visibility.Collapsed;
                            combobox_PositionEffectSell.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            combobox_PositionEffectBuy.Visibility = Visibility.Visible;
                            combobox_PositionEffectSell.Visibility = Visibility.Visible;
                        }
                    }));

                    Func.SystemLogger(LogStatus.INFO, this, "SubSymbol:" + this.strSymbol);
                    // The subscribe call runs on the calling thread and is not queued, so it can
                    // finish before the queued visibility change runs.
                    this.QuoteAPI.SubSymbol(1, this.strSymbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only MsgType 2 changes state; every other message type returns here without any
                // effect.
                if (MsgType != 2)
                {
                    return;
                }

                // Code 0 clears the connection flag and code 1 sets it; any other code leaves the
                // flag as it was.
                if (MsgCode == 0)
                {
                    bQutoeApiConnect = false;
                }

                if (MsgCode == 1)
                {
                    bQutoeApiConnect = true;
                    Func.SystemLogger(LogStatus.INFO, this, "QuoteAPI_OnCommandMsg and sub");
                    // The resubscription is queued on the dispatcher, so this handler returns at
                    // once, whatever thread raised the event.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        // The inner try is needed because the queued delegate runs later, after
                        // the outer try has already exited.
                        try
                        {
                            DoSubSymbol(strSymbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
