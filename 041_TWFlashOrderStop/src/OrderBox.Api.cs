using System;
using System.Windows.Media;
using System.Windows.Threading;
using GarviRex;
using I4Framework;
using TCTradeWrapperAPILib;
using TWTradeController;

namespace TWFlashOrderStop
{
    public partial class OrderBox
    {
        /// <summary>
        /// Connect's quote thread: the panel's own quote client with its handlers, logged in; the
        /// connection message then subscribes the symbol shown (QuoteAPI_OnCommandMsg).
        /// </summary>
        private void InitialQuoteAPI()
        {
            try
            {
                QuoteAPI = new LormeLinAPIEx();
                TCoreAPI.Quote.Init(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Connect's trade thread: the panel's own trade client with its handlers, connected (the
        /// account list follows as OnAccountUpdate), then the working orders it already holds.
        /// </summary>
        private void InitialTradeAPI()
        {
            try
            {
                // The core sends a report reset once connected: the report book is read then.
                TradeAPI = TradeLib.ConnectEx(out bool connected, null, TradeAPI_OnAccountUpdate, TradeAPI_OnExecutionReport, null, TradeAPI_OnReportReset, null, null, null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The unload thread of a panel taken off its layout: both clients disconnected.</summary>
        private void DisconnectAPIs()
        {
            try
            {
                bool login, connected;
                TradeLib.Disconnect(out login, out connected, TradeAPI, QuoteAPI);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Taiwan futures and options: with no trade yet, the ladder centres on the reference price or the last close.</summary>
        private bool isTWFSymbol(string symbol)
        {
            return symbol.IndexOf("TC.F.TWF.") == 0 || symbol.IndexOf("TC.O.TWF.") == 0 || symbol.IndexOf("TC.F2.TWF.") == 0;
        }

        /// <summary>
        /// A quote (data kind 1) of the symbol shown: its prices and ten levels of depth are kept,
        /// then the ladder is redrawn on the UI thread, re-centred on the last price unless the
        /// pointer locks it (the lock image, or TWFlashOrderStop_MouseInLock with the pointer over
        /// the ladder), and the quote area and the floating profit follow.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                QuoteFields q = QuoteData as QuoteFields;
                if (end || DataType != (int)Define.FIELD_TYPE.Quote || q == null || q.Symbol != strSymbol)
                {
                    return;
                }
                // Futures prices may be zero or negative: only a missing price counts as no trade.
                bool isFuture = SymbolType == (int)Define.SYMBOL_TYPE.FUTURE;
                m_nSymbolType = SymbolType;
                ReferencePrice = q.ReferencePrice != long.MinValue ? q.ReferencePrice : q.YClosedPrice;
                tradingPrice = q.TradingPrice != long.MinValue && (isFuture || q.TradingPrice > 0) ? q.TradingPrice : ReferencePrice;
                lProfitPrice = tradingPrice;
                long status = q.GetValueFromIndex(125);
                if (q.Symbol.Contains(".TWF.") && SymbolType != (int)Define.SYMBOL_TYPE.STOCK && status != 10 && status != 11 && q.SettlementPrice != long.MinValue)
                {
                    lProfitPrice = q.SettlementPrice;
                }
                UpperLimitPrice = q.UpperLimitPrice;
                LowerLimitPrice = q.LowerLimitPrice;
                LastPrice = q.TradingPrice;
                highPrice = q.HighPrice;
                lowPrice = q.LowPrice;
                openingPrice = q.OpeningPrice;
                yClosedPrice = lYClosedPrice = q.YClosedPrice;
                tradingQuantity = q.TradeQuantity;
                AskPrice = new long[] { q.Ask, q.Ask1, q.Ask2, q.Ask3, q.Ask4, q.Ask5, q.Ask6, q.Ask7, q.Ask8, q.Ask9 };
                BidPrice = new long[] { q.Bid, q.Bid1, q.Bid2, q.Bid3, q.Bid4, q.Bid5, q.Bid6, q.Bid7, q.Bid8, q.Bid9 };
                int[] askVolume = { q.AskVolume, q.AskVolume1, q.AskVolume2, q.AskVolume3, q.AskVolume4, q.AskVolume5, q.AskVolume6, q.AskVolume7, q.AskVolume8, q.AskVolume9 };
                int[] bidVolume = { q.BidVolume, q.BidVolume1, q.BidVolume2, q.BidVolume3, q.BidVolume4, q.BidVolume5, q.BidVolume6, q.BidVolume7, q.BidVolume8, q.BidVolume9 };
                AskPriceVolume.Clear();
                BidPriceVolume.Clear();
                for (int i = 0; i < AskPrice.Length; i++)
                {
                    if (AskPrice[i] != long.MinValue && (isFuture || AskPrice[i] > 0)) AskPriceVolume[AskPrice[i]] = askVolume[i];
                    if (BidPrice[i] != long.MinValue && (isFuture || BidPrice[i] > 0)) BidPriceVolume[BidPrice[i]] = bidVolume[i];
                }
                bestAsk = m_AskPrice = q.Ask;
                bestBid = m_BidPrice = q.Bid;
                m_tradeVolume = q.TradeVolume;
                exchange = q.Exchange;
                SymboltoQuoteStatus[q.Symbol] = q.TradeDate + ";" + status;

                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        if (q.Symbol != strSymbol) return;
                        bool mouseLock = istglLock || (Func.GetAppCommonProperty("TWFlashOrderStop_MouseInLock", "").ToString() == "1" && myDataGrid.IsMouseOver);
                        if (!mouseLock || nCenterPrice == long.MinValue)
                        {
                            ToLastPrice();
                        }
                        else
                        {
                            UpdateListQty();
                            UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                            UpdateListColor(false);
                        }
                        long change = tradingPrice != long.MinValue && ReferencePrice != long.MinValue ? tradingPrice - ReferencePrice : long.MinValue;
                        string par = change == long.MinValue || change == 0 ? "Par" : change > 0 ? "Up" : "Down";
                        quoteData2.Price = TCoreAPI.Util.ConvertToDisplay(strSymbol, tradingPrice);
                        quoteData2.UpDn = TCoreAPI.Util.ConvertToDisplay(strSymbol, change);
                        quoteData2.TradeQuantity = q.TradeQuantity;
                        quoteData2.TradeVolume = q.TradeVolume;
                        quoteData2.UpdateTime = q.FilledTime.ToString("00:00:00");
                        quoteData2.PriceFG = quoteData2.UpDnFG = quoteData2.SingleFG = Func.GetResource("DockQuote_FG_" + par, null) as SolidColorBrush;
                        CalProfit();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
