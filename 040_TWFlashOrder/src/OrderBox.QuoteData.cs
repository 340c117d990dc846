/*
 * Turns each quote callback for the one symbol this order box follows into shared state: prices,
 * ask and bid ladders, display strings, center prices and session fields. The handler has one
 * branch each for stock, future and option data. Each branch fills the same fields, but they test
 * for missing values in different ways. The grid uses that state later. UpdateListPriceUnit reads
 * the chosen center price and fills the rows one tick at a time, using GetUpPrice and GetDownPrice
 * for the steps and TakeTickSize for the decimal places. getColorType works out a color class from
 * a price, a reference and limit values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using System.IO.Compression;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using TCoreAPI;
using System.Drawing.Text;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Security;
using GarviRex;
using System.Security.Cryptography;
using System.Linq.Expressions;
using TWFlashOrderStop;


namespace TWFlashOrder
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        #region 報價事件
        /// <summary>
        /// Quote feed handler. It drops every callback once end is set, every callback whose
        /// DataType is not Quote, and every callback for a symbol other than strSymbol. QuoteData
        /// is cast to the concrete quote class for the symbol type, so a mismatched pair throws and
        /// is logged by the catch below. Fields assigned before the throw keep their new values.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                // Stops all state changes once end is set, so late callbacks cannot write into a
                // control that is shutting down.
                if (end)
                {
                    return;
                }

                if (DataType == (int)Define.FIELD_TYPE.Quote)
                {
                    switch (SymbolType)
                    {
                        case (int)Define.SYMBOL_TYPE.STOCK:
                            // Stock branch. Here a price at or below zero counts as missing,
                            // unlike the futures branch, which tests for Int64.MinValue.
                            QuoteDataStock ST = (QuoteDataStock)QuoteData;
                            // Only the configured symbol may change state. Every other symbol
                            // returns before any field is touched.
                            if (ST.Symbol != strSymbol)
                            {
                                return;
                            }
                            //現貨
                            m_nSymbolType = SymbolType;
                            // Int64.MinValue marks a missing reference price. In that case the
                            // previous close is used, so later fallbacks and the center-price
                            // chain still have a value.
                            ReferencePrice = ST.ReferencePrice;
                            if (ReferencePrice == Int64.MinValue)
                            {
                                ReferencePrice = ST.YClosedPrice;
                            }
                            // A trading price of zero or less is replaced by the reference price.
                            // That value is also what lProfitPrice and the display string receive.
                            tradingPrice = ST.TradingPrice;
                            if (tradingPrice <= 0)
                            {
                                tradingPrice = ReferencePrice;
                            }
                            lProfitPrice = tradingPrice;
                            UpperLimitPrice = ST.UpperLimitPrice;
                            LowerLimitPrice = ST.LowerLimitPrice;
                            LastPrice = ST.TradingPrice;
                            // ------
                            strTradePrice = Util.ConvertToDisplay2(ST.Symbol, tradingPrice);
                            strHighPrice = Util.ConvertToDisplay2(ST.Symbol, highPrice);
                            strLowPrice = Util.ConvertToDisplay2(ST.Symbol, lowPrice);
                            strLowerLimitPrice = Util.ConvertToDisplay2(ST.Symbol, ST.LowerLimitPrice);
                            strUpperLimitPrice = Util.ConvertToDisplay2(ST.Symbol, ST.UpperLimitPrice);
                            tradingQuantity = ST.TradeQuantity;
                            // Snapshot of the ten levels per side, kept in feed order with missing
                            // levels included. The price-to-volume dictionaries below drop the
                            // missing levels.
                            AskPrice = new Int64[]{ST.Ask, ST.Ask1, ST.Ask2, ST.Ask3, ST.Ask4, ST.Ask5, ST.Ask6,  ST.Ask7, ST.Ask8, ST.Ask9};
                            BidPrice = new Int64[] { ST.Bid, ST.Bid1, ST.Bid2, ST.Bid3, ST.Bid4, ST.Bid5, ST.Bid6, ST.Bid7, ST.Bid8, ST.Bid9 };
                            
                            // Each book is emptied while a lock on the dictionary instance is
                            // held, and then filled again from this quote. Levels missing from the
                            // new quote do not survive from the old one.
                            lock(AskPriceVolume)
                            {
                                if (AskPriceVolume != null && AskPriceVolume.Count > 0)
                                {
                                    AskPriceVolume.Clear();
                                }
                            }
                            lock(BidPriceVolume)
                            {
                                if (BidPriceVolume != null && BidPriceVolume.Count > 0)
                                {
                                    BidPriceVolume.Clear();
                                }
                            }

                            // Only positive prices become keys. A level priced at 0 or below is
                            // skipped. If two levels have the same price, the later level's volume
                            // overwrites the earlier one.
                            if (ST.Ask > 0)
                            {
                                AskPriceVolume[ST.Ask] = ST.AskVolume;
                            }
                            if (ST.Ask1 > 0)
                            {
                                AskPriceVolume[ST.Ask1] = ST.AskVolume1;
                            }
                            if (ST.Ask2 > 0)
                            {
                                AskPriceVolume[ST.Ask2] = ST.AskVolume2;
                            }
                            if (ST.Ask3 > 0)
                            {
                                AskPriceVolume[ST.Ask3] = ST.AskVolume3;
                            }
                            if (ST.Ask4 > 0)
                            {
                                AskPriceVolume[ST.Ask4] = ST.AskVolume4;
                            }
                            if (ST.Ask5 > 0)
                            {
                                AskPriceVolume[ST.Ask5] = ST.AskVolume5;
                            }
                            if (ST.Ask6 > 0)
                            {
                                AskPriceVolume[ST.Ask6] = ST.AskVolume6;
                            }
                            if (ST.Ask7 > 0)
                            {
                                AskPriceVolume[ST.Ask7] = ST.AskVolume7;
                            }
                            if (ST.Ask8 > 0)
                            {
                                AskPriceVolume[ST.Ask8] = ST.AskVolume8;
                            }
                            if (ST.Ask9 > 0)
                            {
                                AskPriceVolume[ST.Ask9] = ST.AskVolume9;
                            }

                            if (ST.Bid > 0)
                            {
                                BidPriceVolume[ST.Bid] = ST.BidVolume;
                            }
                            if (ST.Bid1 > 0)
                            {
                                BidPriceVolume[ST.Bid1] = ST.BidVolume1;
                            }
                            if (ST.Bid2 > 0)
                            {
                                BidPriceVolume[ST.Bid2] = ST.BidVolume2;
                            }
                            if (ST.Bid3 > 0)
                            {
                                BidPriceVolume[ST.Bid3] = ST.BidVolume3;
                            }
                            if (ST.Bid4 > 0)
                            {
                                BidPriceVolume[ST.Bid4] = ST.BidVolume4;
                            }
                            if (ST.Bid5 > 0)
                            {
                                BidPriceVolume[ST.Bid5] = ST.BidVolume5;
                            }
                            if (ST.Bid6 > 0)
                            {
                                BidPriceVolume[ST.Bid6] = ST.BidVolume6;
                            }
                            if (ST.Bid7 > 0)
                            {
                                BidPriceVolume[ST.Bid7] = ST.BidVolume7;
                            }
                            if (ST.Bid8 > 0)
                            {
                                BidPriceVolume[ST.Bid8] = ST.BidVolume8;
                            }
                            if (ST.Bid9 > 0)
                            {
                                BidPriceVolume[ST.Bid9] = ST.BidVolume9;
                            }
                            // High, low, open and previous close are copied whenever they differ,
                            // with no validity test. A missing value therefore replaces a known
                            // one.
                            if (highPrice != ST.HighPrice)
                            {
                                highPrice = ST.HighPrice;
                            }
                            if (lowPrice != ST.LowPrice)
                            {
                                lowPrice = ST.LowPrice;
                            }
                            if (openingPrice != ST.OpeningPrice)
                            {
                                openingPrice = ST.OpeningPrice;
                            }
                            if (yClosedPrice != ST.YClosedPrice)
                            {
                                yClosedPrice = ST.YClosedPrice;
                            }
                            // Stocks take the top of book straight from level 0 of Ask and Bid.
                            // There is no separate best-price field and no fallback here.
                            bestAsk = ST.Ask;
                            bestBid = ST.Bid;
                            m_BidPrice = ST.Bid;
                            m_AskPrice = ST.Ask;

                            // Midpoint with integer division, so it truncates. For example, ask
                            // 101 and bid 100 give 201 / 2 = 100. If either side is a large
                            // negative sentinel, the result is a large negative value as well.
                            centerLinePrice = (bestAsk + bestBid) / 2;

                            // When the toggle lock is off, the grid is marked for a fresh center
                            // on every quote. The one exception is when the app property
                            // TWFlashOrderStop_MouseInLock is "1" and the mouse is over
                            // myDataGrid; then the current center is kept so the ladder does not
                            // move under the pointer.
                            if (istglLock == false)
                            {
                                if (!((I4Framework.Func.GetAppCommonProperty("TWFlashOrderStop_MouseInLock", "")).ToString() == "1" && myDataGrid.IsMouseOver))
                                {
                                    isFirstQuote = true;
                                    isFirstSetPrice = true;
                                    nCenterPrice = 0;
                                }
                            }



                            // A reset or unset center (0 or less) takes the trading price, which
                            // itself already falls back to the reference price.
                            if (nCenterPrice <= 0)
                            {
                                nCenterPrice = tradingPrice;
                            }
                            // For symbols that isTWFSymbol accepts, a center that is still not
                            // positive falls back to the reference price and then to the previous
                            // close. If neither is positive it becomes Int64.MinValue, and
                            // UpdateListPriceUnitStkOpt then returns without filling rows.
                            if (isTWFSymbol(strSymbol) && nCenterPrice <= 0)
                            {
                                nCenterPrice = ReferencePrice;
                                if (nCenterPrice <= 0)
                                {
                                    nCenterPrice = yClosedPrice;
                                }
                                if (nCenterPrice <= 0)
                                {
                                    nCenterPrice = Int64.MinValue;
                                }
                            }

                            // Records which symbol the state belongs to and counts accepted
                            // quotes, so other code can see that a new snapshot has arrived.
                            strQuoteSymbol = ST.Symbol;
                            iQuoteUpdateCount++;
                            break;
                        case (int)Define.SYMBOL_TYPE.FUTURE:
                            // Futures branch. Missing prices here are tested against
                            // Int64.MinValue, not against zero or below.
                            QuoteDataFuture FU = (QuoteDataFuture)QuoteData;

                            if (FU.Symbol != strSymbol)
                            {
                                return;
                            }
                            //期貨
                            m_nSymbolType = SymbolType;
                            ReferencePrice = FU.ReferencePrice;
                            if (ReferencePrice == Int64.MinValue)
                            {
                                ReferencePrice = FU.YClosedPrice;
                            }
                            // Only the Int64.MinValue sentinel is replaced. A trading price of
                            // zero or below is kept as it is, which differs from the stock and
                            // option branches.
                            tradingPrice = FU.TradingPrice;
                            if (tradingPrice == Int64.MinValue)
                            {
                                tradingPrice = ReferencePrice;
                            }
                            lProfitPrice = tradingPrice;
                            // For symbols containing ".TWF.", field 125 of the quote is read as a
                            // status. When the status is neither 10 nor 11 and a settlement price
                            // is present, lProfitPrice uses the settlement price instead of the
                            // trading price.
                            if (FU.Symbol.Contains(".TWF."))
                            {
                                Int64 TF_Status = FU.GetValueFromIndex(125);

                                if (TF_Status != 10 && TF_Status != 11 && FU.SettlementPrice != Int64.MinValue)
                                {
                                    lProfitPrice = FU.SettlementPrice;
                                
                                }
                            }
                            UpperLimitPrice = FU.UpperLimitPrice;
                            LowerLimitPrice = FU.LowerLimitPrice;
                            LastPrice = FU.TradingPrice;
                            // ------
                            strTradePrice = Util.ConvertToDisplay2(FU.Symbol, tradingPrice);
                            strHighPrice = Util.ConvertToDisplay2(FU.Symbol, highPrice);
                            strLowPrice = Util.ConvertToDisplay2(FU.Symbol, lowPrice);
                            strLowerLimitPrice = Util.ConvertToDisplay2(FU.Symbol, FU.LowerLimitPrice);
                            strUpperLimitPrice = Util.ConvertToDisplay2(FU.Symbol, FU.UpperLimitPrice);
                            tradingQuantity = FU.TradeQuantity;
                            AskPrice = new Int64[] { FU.Ask, FU.Ask1, FU.Ask2, FU.Ask3, FU.Ask4, FU.Ask5, FU.Ask6, FU.Ask7, FU.Ask8, FU.Ask9 };
                            BidPrice = new Int64[] { FU.Bid, FU.Bid1, FU.Bid2, FU.Bid3, FU.Bid4, FU.Bid5, FU.Bid6, FU.Bid7, FU.Bid8, FU.Bid9 };
                            lock (AskPriceVolume)
                            {
                                if (AskPriceVolume != null && AskPriceVolume.Count > 0)
                                {
                                    AskPriceVolume.Clear();
                                }
                            }
                            lock (BidPriceVolume)
                            {
                                if (BidPriceVolume != null && BidPriceVolume.Count > 0)
                                {
                                    BidPriceVolume.Clear();
                                }
                            }
                            // Unlike the stock and option branches, a zero or negative level price
                            // is stored here. Only the sentinel is skipped.
                            if (FU.Ask != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask] = FU.AskVolume;
                            }
                            if (FU.Ask1 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask1] = FU.AskVolume1;
                            }
                            if (FU.Ask2 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask2] = FU.AskVolume2;
                            }
                            if (FU.Ask3 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask3] = FU.AskVolume3;
                            }
                            if (FU.Ask4 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask4] = FU.AskVolume4;
                            }
                            if (FU.Ask5 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask5] = FU.AskVolume5;
                            }
                            if (FU.Ask6 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask6] = FU.AskVolume6;
                            }
                            if (FU.Ask7 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask7] = FU.AskVolume7;
                            }
                            if (FU.Ask8 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask8] = FU.AskVolume8;
                            }
                            if (FU.Ask9 != Int64.MinValue)
                            {
                                AskPriceVolume[FU.Ask9] = FU.AskVolume9;
                            }

                            if (FU.Bid != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid] = FU.BidVolume;
                            }
                            if (FU.Bid1 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid1] = FU.BidVolume1;
                            }
                            if (FU.Bid2 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid2] = FU.BidVolume2;
                            }
                            if (FU.Bid3 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid3] = FU.BidVolume3;
                            }
                            if (FU.Bid4 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid4] = FU.BidVolume4;
                            }
                            if (FU.Bid5 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid5] = FU.BidVolume5;
                            }
                            if (FU.Bid6 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid6] = FU.BidVolume6;
                            }
                            if (FU.Bid7 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid7] = FU.BidVolume7;
                            }
                            if (FU.Bid8 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid8] = FU.BidVolume8;
                            }
                            if (FU.Bid9 != Int64.MinValue)
                            {
                                BidPriceVolume[FU.Bid9] = FU.BidVolume9;
                            }

                            if (highPrice != FU.HighPrice)
                            {
                                highPrice = FU.HighPrice;
                            }
                            if (lowPrice != FU.LowPrice)
                            {
                                lowPrice = FU.LowPrice;
                            }
                            if (openingPrice != FU.OpeningPrice)
                            {
                                openingPrice = FU.OpeningPrice;
                            }
                            if (yClosedPrice != FU.YClosedPrice)
                            {
                                yClosedPrice = FU.YClosedPrice;
                            }

                            // The best bid and ask come from dedicated fields. m_BidPrice and
                            // m_AskPrice keep those raw values even when they are missing, while
                            // bestBid and bestAsk fall back to level 0 below.
                            bestBid = FU.BestBid;
                            bestAsk = FU.BestAsk;
                            m_BidPrice = FU.BestBid;
                            m_AskPrice = FU.BestAsk;

                            // For example, if BestBid is Int64.MinValue and Bid is 100, bestBid
                            // becomes 100, so the midpoint below uses a real price.
                            if (bestBid == Int64.MinValue)
                            {
                                bestBid = FU.Bid;
                            }

                            if (bestAsk == Int64.MinValue)
                            {
                                bestAsk = FU.Ask;
                            }

                            centerLinePrice = (bestAsk + bestBid) / 2;


                            // Only increases are taken, so m_tradeVolume keeps the highest volume
                            // seen. A lower figure, for example from a later reset, is ignored.
                            if (m_tradeVolume < FU.TradeVolume)
                            {
                                m_tradeVolume = FU.TradeVolume;
                            }

                            if (istglLock == false)
                            {
                                if (!((I4Framework.Func.GetAppCommonProperty("TWFlashOrderStop_MouseInLock", "")).ToString() == "1" && myDataGrid.IsMouseOver))
                                {
                                    isFirstQuote = true;
                                    isFirstSetPrice = true;
                                    // The futures branch resets the center to Int64.MinValue
                                    // rather than 0. The test below looks for that sentinel.
                                    nCenterPrice = Int64.MinValue;

                                }
                            }

                            // Only the sentinel triggers this. A center of 0 or below that came
                            // from some other source is left for the TWF fallback chain that
                            // follows.
                            if (nCenterPrice == Int64.MinValue)
                            {
                                nCenterPrice = tradingPrice;
                            }

                            if (isTWFSymbol(strSymbol) && nCenterPrice <= 0)
                            {
                                nCenterPrice = ReferencePrice;
                                if (nCenterPrice <= 0)
                                {
                                    nCenterPrice = yClosedPrice;
                                }
                                if (nCenterPrice <= 0)
                                {
                                    nCenterPrice = Int64.MinValue;
                                }
                            }

                            strQuoteSymbol = FU.Symbol;
                            iQuoteUpdateCount++;

                            // The trade date is stored only when it changes.
                            if (m_nTradeDate != FU.TradeDate)
                            {
                                m_nTradeDate = FU.TradeDate;

                                // Dates below the fixed cutoff are replaced by today's local date
                                // in the same year*10000 + month*100 + day form. For example,
                                // today's date 2024-03-05 would give 20240305.
                                if (m_nTradeDate < 20180830)
                                {
                                    m_nTradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                                }


                            }

                            // Each symbol's latest trade date and field-125 status are stored as
                            // "date;status", for example "20240305;3". A new quote for the same
                            // symbol overwrites the entry.
                            int FU_TradeDate = FU.TradeDate;
                            int FU_Status = (int)FU.GetValueFromIndex(125);
                            SymboltoQuoteStatus[FU.Symbol] = FU_TradeDate.ToString() + ";" + FU_Status;
                            
                            // Raw session fields are copied from the quote unchanged. Unlike
                            // ReferencePrice or tradingPrice, they get no fallback.
                            exchange = FU.Exchange;
                            iFilledTime = FU.FilledTime;
                            PreciseTime = FU.PreciseTime;
                            lYClosedPrice = FU.YClosedPrice;
                            iTradeQuantity = FU.TradeQuantity;
                            lTradeVolume = FU.TradeVolume;
                            // With type 2, the fifth argument, FlagOfBuySell, is read as a flag: 2
                            // maps to 1, 1 maps to 2, and anything else maps to 0. If the upper
                            // limit is Int64.MinValue, getColorType compares TradingPrice with
                            // ReferencePrice instead.
                            iSingleColorType = getColorType(2, FU.TradingPrice, FU.ReferencePrice, FU.UpperLimitPrice, FU.FlagOfBuySell);
                            break;
                        case (int)Define.SYMBOL_TYPE.OPTION:
                            // Option branch. It follows the stock rules for missing prices (0 or
                            // below), but adds the TWF settlement switch and the trade-date
                            // handling from the futures branch.
                            QuoteDataOption OP = (QuoteDataOption)QuoteData;

                            if (OP.Symbol != strSymbol)
                            {
                                return;
                            }
                            //選擇權
                            m_nSymbolType = SymbolType;
                            ReferencePrice = OP.ReferencePrice;
                            if (ReferencePrice == Int64.MinValue)
                            {
                                ReferencePrice = OP.YClosedPrice;
                            }
                            tradingPrice = OP.TradingPrice;
                            // As with stocks, any price of 0 or below counts as missing and is
                            // replaced by the reference price.
                            if (tradingPrice <= 0)
                            {
                                tradingPrice = ReferencePrice;
                            }
                            lProfitPrice = tradingPrice;
                           
                            // Same settlement switch as for futures: field 125 must be neither 10
                            // nor 11, and the settlement price must be present.
                            if (OP.Symbol.Contains(".TWF."))
                            {
                                Int64 TF_Status = OP.GetValueFromIndex(125);

                                if (TF_Status != 10 && TF_Status != 11 && OP.SettlementPrice != Int64.MinValue)
                                {
                                    lProfitPrice = OP.SettlementPrice;

                                }
                            }
                            UpperLimitPrice = OP.UpperLimitPrice;
                            LowerLimitPrice = OP.LowerLimitPrice;
                            LastPrice = OP.TradingPrice;
                            // ------
                            strTradePrice = Util.ConvertToDisplay2(OP.Symbol, tradingPrice);
                            strHighPrice = Util.ConvertToDisplay2(OP.Symbol, highPrice);
                            strLowPrice = Util.ConvertToDisplay2(OP.Symbol, lowPrice);
                            strLowerLimitPrice = Util.ConvertToDisplay2(OP.Symbol, OP.LowerLimitPrice);
                            strUpperLimitPrice = Util.ConvertToDisplay2(OP.Symbol, OP.UpperLimitPrice);
                            tradingQuantity = OP.TradeQuantity;
                            AskPrice = new Int64[] { OP.Ask, OP.Ask1, OP.Ask2, OP.Ask3, OP.Ask4, OP.Ask5, OP.Ask6, OP.Ask7, OP.Ask8, OP.Ask9 };
                            BidPrice = new Int64[] { OP.Bid, OP.Bid1, OP.Bid2, OP.Bid3, OP.Bid4, OP.Bid5, OP.Bid6, OP.Bid7, OP.Bid8, OP.Bid9 };
                            lock (AskPriceVolume)
                            {
                                if (AskPriceVolume != null && AskPriceVolume.Count > 0)
                                {
                                    AskPriceVolume.Clear();
                                }
                            }
                            lock (BidPriceVolume)
                            {
                                if (BidPriceVolume != null && BidPriceVolume.Count > 0)
                                {
                                    BidPriceVolume.Clear();
                                }
                            }
                            // Option levels must be positive to enter the book. This matches the
                            // stock branch, not the futures branch.
                            if (OP.Ask > 0)
                            {
                                AskPriceVolume[OP.Ask] = OP.AskVolume;
                            }
                            if (OP.Ask1 > 0)
                            {
                                AskPriceVolume[OP.Ask1] = OP.AskVolume1;
                            }
                            if (OP.Ask2 > 0)
                            {
                                AskPriceVolume[OP.Ask2] = OP.AskVolume2;
                            }
                            if (OP.Ask3 > 0)
                            {
                                AskPriceVolume[OP.Ask3] = OP.AskVolume3;
                            }
                            if (OP.Ask4 > 0)
                            {
                                AskPriceVolume[OP.Ask4] = OP.AskVolume4;
                            }
                            if (OP.Ask5 > 0)
                            {
                                AskPriceVolume[OP.Ask5] = OP.AskVolume5;
                            }
                            if (OP.Ask6 > 0)
                            {
                                AskPriceVolume[OP.Ask6] = OP.AskVolume6;
                            }
                            if (OP.Ask7 > 0)
                            {
                                AskPriceVolume[OP.Ask7] = OP.AskVolume7;
                            }
                            if (OP.Ask8 > 0)
                            {
                                AskPriceVolume[OP.Ask8] = OP.AskVolume8;
                            }
                            if (OP.Ask9 > 0)
                            {
                                AskPriceVolume[OP.Ask9] = OP.AskVolume9;
                            }

                            if (OP.Bid > 0)
                            {
                                BidPriceVolume[OP.Bid] = OP.BidVolume;
                            }
                            if (OP.Bid1 > 0)
                            {
                                BidPriceVolume[OP.Bid1] = OP.BidVolume1;
                            }
                            if (OP.Bid2 > 0)
                            {
                                BidPriceVolume[OP.Bid2] = OP.BidVolume2;
                            }
                            if (OP.Bid3 > 0)
                            {
                                BidPriceVolume[OP.Bid3] = OP.BidVolume3;
                            }
                            if (OP.Bid4 > 0)
                            {
                                BidPriceVolume[OP.Bid4] = OP.BidVolume4;
                            }
                            if (OP.Bid5 > 0)
                            {
                                BidPriceVolume[OP.Bid5] = OP.BidVolume5;
                            }
                            if (OP.Bid6 > 0)
                            {
                                BidPriceVolume[OP.Bid6] = OP.BidVolume6;
                            }
                            if (OP.Bid7 > 0)
                            {
                                BidPriceVolume[OP.Bid7] = OP.BidVolume7;
                            }
                            if (OP.Bid8 > 0)
                            {
                                BidPriceVolume[OP.Bid8] = OP.BidVolume8;
                            }
                            if (OP.Bid9 > 0)
                            {
                                BidPriceVolume[OP.Bid9] = OP.BidVolume9;
                            }
                            if (highPrice != OP.HighPrice)
                            {
                                highPrice = OP.HighPrice;
                            }
                            if (lowPrice != OP.LowPrice)
                            {
                                lowPrice = OP.LowPrice;
                            }
                            if (openingPrice != OP.OpeningPrice)
                            {
                                openingPrice = OP.OpeningPrice;
                            }
                            if (yClosedPrice != OP.YClosedPrice)
                            {
                                yClosedPrice = OP.YClosedPrice;
                            }
                            // As with futures, m_BidPrice and m_AskPrice keep the raw best prices.
                            // Only bestBid and bestAsk fall back to level 0, and here the fallback
                            // fires for values of 0 or below.
                            m_BidPrice = OP.BestBid;
                            m_AskPrice = OP.BestAsk;
                            bestBid = OP.BestBid;
                            bestAsk = OP.BestAsk;

                            if (bestBid <= 0)
                            {
                                bestBid = OP.Bid;
                            }

                            if (bestAsk <= 0)
                            {
                                bestAsk = OP.Ask;
                            }

                            centerLinePrice = (bestAsk + bestBid) / 2;

                            // Same recentering rule as the other branches: the mouse-in-lock
                            // property together with the pointer over the grid keeps the current
                            // center.
                            if (istglLock == false)
                            {
                                if (!((I4Framework.Func.GetAppCommonProperty("TWFlashOrderStop_MouseInLock", "")).ToString() == "1" && myDataGrid.IsMouseOver))
                                {
                                    isFirstQuote = true;
                                    isFirstSetPrice = true;
                                    nCenterPrice = 0;
                                }
                            }

                            // The option branch resets the center to 0, so this test of 0 or below
                            // picks up the reset.
                            if (nCenterPrice <= 0)
                            {
                                nCenterPrice = tradingPrice;
                            }
                            if (isTWFSymbol(strSymbol) && nCenterPrice <= 0)
                            {
                                nCenterPrice = ReferencePrice;
                                if (nCenterPrice <= 0) 
                                {
                                    nCenterPrice = yClosedPrice;
                                }
                                if (nCenterPrice <= 0)
                                {
                                    nCenterPrice = Int64.MinValue;
                                }
                            }
                            

                            // Marks the snapshot as coming from this option symbol and counts one
                            // more accepted quote.
                            strQuoteSymbol = OP.Symbol;
                            iQuoteUpdateCount++;

                            // Same date handling as futures: a date below the cutoff is replaced
                            // by today's local year*10000 + month*100 + day.
                            if (m_nTradeDate != OP.TradeDate)
                            {
                                m_nTradeDate = OP.TradeDate;

                                if (m_nTradeDate < 20180830)
                                {
                                    m_nTradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                                }


                            }

                            // Stores "date;status" for this option symbol in the shared map,
                            // overwriting any earlier entry for it.
                            int OP_TradeDate = OP.TradeDate;
                            int OP_Status = (int)OP.GetValueFromIndex(125);
                            SymboltoQuoteStatus[OP.Symbol] = OP_TradeDate.ToString() + ";" + OP_Status;

                            exchange = OP.Exchange;
                            iFilledTime = OP.FilledTime;
                            PreciseTime = OP.PreciseTime;
                            lYClosedPrice = OP.YClosedPrice;
                            iTradeQuantity = OP.TradeQuantity;
                            lTradeVolume = OP.TradeVolume;
                            // Options are always given color class 0, with no price comparison.
                            iSingleColorType = 0;
                            break;
                    }
                }

           }
            catch (Exception ex)
            {
                // Any exception, including a bad cast or a missing dictionary, is logged with its
                // stack trace and swallowed. The feed keeps calling, and fields assigned before
                // the failure keep their new values.
                I4Framework.Func.SystemLogger(Define.LogStatus.Err, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }
        #endregion

        #region 取得漲跌色彩類型(紅綠黑白)
        /// <summary>
        /// Returns a color class from 0 to 4. Type 0 compares value with reference. Type 1 also
        /// checks the upper and lower limits. Type 2 reads lower as a flag. Any other type returns
        /// 0.
        /// </summary>
        private int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            // A missing value always returns the neutral class 0, whatever the type.
            if (value == Int64.MinValue)
            {
                return 0;
            }

            // If either limit is missing, the function falls back to the plain reference
            // comparison. This applies even for type 2, whose lower argument is not a price.
            Boolean disablePriceStatus = false;
            if (upper == Int64.MinValue || lower == Int64.MinValue)
            {
                disablePriceStatus = true;
            }

            // For example, with reference 100: a value of 100 gives 0, 105 gives 1, and 95 gives
            // 2.
            if (type == 0 || disablePriceStatus)
            {
                if (value == Int64.MinValue || reference == Int64.MinValue)
                {
                    return 0;
                }
                else
                {
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value > reference)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
            else if (type == 1)
            {
                if (value == Int64.MinValue || reference == Int64.MinValue)
                {
                    return 0;
                }
                else
                {
                    // Being equal to the reference wins over the limit checks. The limits are
                    // tested before the plain up or down result, so with upper 110, a value of 110
                    // gives 3, not 1.
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value >= upper)
                    {
                        return 3;
                    }
                    else if (value <= lower)
                    {
                        // Any value at or below the lower limit gives 4. For example, with lower
                        // 90, a value of 90 gives 4 and 91 gives 2.
                        return 4;
                    }
                    else
                    {
                        if (value > reference)
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }
                    }
                }
            }
            else if (type == 2)
            {
                // Here lower is a code, not a price: 2 gives class 1, 1 gives class 2, and any
                // other value gives 0. The value and reference arguments are not used in this
                // branch.
                if (lower == 2)
                {
                    return 1;
                }
                else if (lower == 1)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Types outside 0 to 2 are always neutral.
                return 0;
            }
        }
        #endregion

        #region 商品小數位數
        /// <summary>
        /// 商品小數位數
        /// </summary>
        /// <param name="strsymbol"></param>
        /// <param name="lPrice"></param>
        /// <returns></returns>
        private Int32 TakeTickSize(string strsymbol, Int64 lPrice, Int64 lOffset = 0)
        {
            // Finds the tick band that lPrice falls into and returns the number of decimal places
            // in that band's tick, plus lOffset.
            Util.InstrumentInfo i = Util.GetInstrumentInfo(strsymbol);
            decimal tm_val = 0m;

            // Band prices are multiplied by 10^10 so they can be compared with the raw Int64
            // price. The band n1 is chosen when lPrice is at least its start and below the start
            // of the next band.
            for (int n1 = 0; n1 < i.TickSizeList.Count; n1++)
            {
                if ((n1 + 1) == i.TickSizeList.Count)
                {
                    // If no earlier band matches, the last band's tick is used. This covers prices
                    // above every band, and also prices below the first one. An empty list leaves
                    // the tick at 0, which gives 0 decimals.
                    tm_val = i.TickSizeList[n1].value;
                }
                else if (i.TickSizeList[n1].price * 10000000000m <= lPrice && i.TickSizeList[n1 + 1].price * 10000000000m > lPrice)
                {
                    tm_val = i.TickSizeList[n1].value;
                    break;
                }
            }


            // The decimal count is read from the text of the tick. For example, tick 0.05 prints
            // as "0.05": length 4 minus dot index 1 minus 1 gives 2. A tick of 1 has no dot and
            // gives 0.
            int nRet = -1;
            string strtm_val = tm_val.ToString();
            if (strtm_val.IndexOf('.') > 0)
            {
                nRet = strtm_val.Length - strtm_val.IndexOf('.') - 1;
            }
            else
            {
                nRet = 0;
            }

            // lOffset is added to the counted decimals, so a caller can ask for extra digits. With
            // the default of 0 the count is returned unchanged.
            return nRet + (int)lOffset;
        }
        #endregion

        #region 更新報價欄價格單位

        /// <summary>
        /// Fills the price column around centerPrice. Symbol type 2 goes to UpdateListPriceUnitFut.
        /// Every other type, including types not yet set, uses the stock and option layout below.
        /// </summary>
        private void UpdateListPriceUnit(Int64 centerPrice, string symbol)
        {
            if (m_nSymbolType == 2)
            {
                UpdateListPriceUnitFut(centerPrice, symbol);
            }
            else
            {
                UpdateListPriceUnitStkOpt(centerPrice, symbol);
            }
        }

        /// <summary>
        /// Rebuilds the ladder in place. The center row gets centerPrice, rows above it step up one
        /// tick each, and rows below step down one tick each. It also scrolls the grid so the
        /// center row stays in view.
        /// </summary>
        private void UpdateListPriceUnitStkOpt(Int64 centerPrice, string symbol)
        {
            try
            {
                // The Int64.MinValue sentinel from the center fallback chain means there is no
                // usable price, so the rows and isFirstSetPrice are left unchanged.
                if (centerPrice == Int64.MinValue)
                {
                    return;
                }
                // Cleared before any rows are filled, so it ends up false even when the grid is
                // too short to fill.
                isFirstSetPrice = false;
                Int64 basePrice = centerPrice;
                // Surplus rows are removed from the top until the count equals nGridDataCount. If
                // the list is already that size or shorter, removeCount is zero or negative and
                // nothing is removed.
                int removeCount = Listdata.Count - nGridDataCount;
                for (int i = 0; i < removeCount; i++)
                {
                    Listdata.RemoveAt(0);
                }
                int listCount = Listdata.Count;
                // The center row sits two rows above the middle. For example, 21 rows give
                // (21+1)/2 - 2 = 9, and 20 rows give 20/2 - 2 = 8. Four or fewer rows give an
                // index of 0 or below, and then nothing is filled.
                m_nCenterIndex = (listCount % 2 == 0) ? (listCount / 2) : ((listCount + 1) / 2);
                m_nCenterIndex -= 2;
                if (m_nCenterIndex > 0)
                {
                    Decorator decorator = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                    if (decorator != null)
                    {
                        ScrollViewer scrollViewer = decorator.Child as ScrollViewer;
                        if (scrollViewer != null)
                        {
                            // The first center index seen is stored as m_nMinCenterIndex, and the
                            // view scrolls to the top. Later calls with a larger center scroll
                            // down by the difference in rows multiplied by m_rowHeight.
                            if (m_nMinCenterIndex == 0)
                            {
                                m_nMinCenterIndex = m_nCenterIndex;
                                scrollViewer.ScrollToTop();
                            }
                            else if (m_nMinCenterIndex == m_nCenterIndex)
                            {
                                scrollViewer.ScrollToTop();
                            }
                            else
                            {
                                // For example, a minimum of 8, a new center of 10 and a row height
                                // of 20 give a vertical offset of 40.
                                scrollViewer.ScrollToVerticalOffset((double)((m_nCenterIndex - m_nMinCenterIndex) * m_rowHeight));
                            }
                        }
                    }
                    // Each row's text is formatted with the decimal count of the tick band for its
                    // own price. PriceLong keeps the raw value that order actions work with.
                    Listdata[m_nCenterIndex].Price = Util.ConvertToDisplay2(symbol, basePrice, true, TakeTickSize(symbol, basePrice));
                    Listdata[m_nCenterIndex].PriceLong = basePrice;

                    // 中間列以上依序填入較高價位
                    Int64 rowPrice = basePrice;
                    int step = 0;
                    // The upward loop fills from the center toward row 0, one GetUpPrice tick per
                    // row. It stops after 1000 steps, so an unusually tall grid leaves the top
                    // rows unchanged.
                    for (int row = m_nCenterIndex - 1; row >= 0; row--)
                    {
                        step++;
                        if (step > 1000)
                        {
                            break;
                        }
                        // Each row steps from the previous row's price, not from the base price. A
                        // band change part way up therefore takes effect at the row where it
                        // happens.
                        rowPrice = GetUpPrice(symbol, rowPrice, 1);
                        Listdata[row].Price = Util.ConvertToDisplay2(symbol, rowPrice, true, TakeTickSize(symbol, rowPrice));
                        Listdata[row].PriceLong = rowPrice;
                    }

                    // 中間列以下依序填入較低價位
                    rowPrice = basePrice;
                    step = 0;
                    // The downward loop fills from below the center to the last row, also capped
                    // at 1000 steps.
                    for (int row = m_nCenterIndex + 1; row <= Listdata.Count - 1; row++)
                    {
                        step++;
                        if (step > 1000)
                        {
                            break;
                        }
                        // Once a step down reaches 0 or below, that row and every row after it are
                        // blanked with PriceLong set to 0, so the ladder never shows non-positive
                        // prices.
                        if (rowPrice > 0)
                        {
                            rowPrice = GetDownPrice(symbol, rowPrice, 1);
                            if (rowPrice > 0)
                            {
                                Listdata[row].Price = Util.ConvertToDisplay2(symbol, rowPrice, true, TakeTickSize(symbol, rowPrice));
                                Listdata[row].PriceLong = rowPrice;
                            }
                            else
                            {
                                Listdata[row].Price = "";
                                Listdata[row].PriceLong = 0;
                            }
                        }
                        else
                        {
                            Listdata[row].Price = "";
                            Listdata[row].PriceLong = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
