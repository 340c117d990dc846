/*
 * Turns the feed's stock, future and option quote objects into QuoteData, and its option Greeks
 * objects into GreeksData, storing each result before returning it. ToQuoteData copies the fields
 * the three quote kinds share through a dynamic parameter and builds the price texts and the
 * change against the reference price. The per-kind methods then convert stock volumes to lots or
 * add the option fields, and KeepQuote stores the finished object under its symbol. Greeks are
 * stored under symbol plus Greeks type, so one symbol can hold one entry per type. Each write to
 * either dictionary happens inside a lock on that dictionary.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService
    {
        // The quote and Greeks objects of the live feed (QuoteAPI_OnQuoteDataSyn) as the service's
        // QuoteData / GreeksData, published by DoQuoteUpdate. Each is kept in _dctQuoteData /
        // _dctGreeksData, which DequeueSubUnsub replays to a later subscriber of the same symbol.
        // The feed object carries the whole current state, so every field is refreshed from it;
        // the changed-field list only says that something changed.

        private QuoteData GetStockQuote(GarviRex.QuoteDataStock quote, int symbolType)
        {
            QuoteData data = ToQuoteData(quote, SymbolType.Stock);
            // Volumes of a stock are shown in lots (100 shares for an SSE stock).
            int lots = GetRoundLots(data.Exchange, SymbolType.Stock, data.Symbol);
            // Lot conversion happens after the shared copy. With a lot of 100, a traded volume of
            // 2,300 shares becomes 23. Volume, copied from the same feed field, is not divided.
            data.TradeQuantity /= lots;
            data.TradeVolume /= lots;
            // ToQuoteData already built this text from the share count; it is rebuilt here so that
            // it shows lots.
            data.TradeVolumeString = data.TradeVolume.ToString();
            // The lot-adjusted object is the one stored, so a replay to a later subscriber also
            // shows lots.
            return KeepQuote(data);
        }

        private QuoteData GetFuturesQuote(GarviRex.QuoteDataFuture quote, int symbolType)
        {
            // A future takes the shared fields as they are, with no per-kind adjustment.
            return KeepQuote(ToQuoteData(quote, SymbolType.Future));
        }

        private QuoteData GetOptionsQuote(GarviRex.QuoteDataOption quote, List<string> changedFields)
        {
            QuoteData data = ToQuoteData(quote, SymbolType.Option);
            data.CallPut = quote.CallPut;
            data.StrikePrice = quote.StrikePrice;
            // The strike is formatted with TCoreConvertToDisplayAllDigit, not with the
            // symbol-based formatting used for the other prices.
            data.StrikePriceString = TCoreConvertToDisplayAllDigit(quote.StrikePrice);
            data.Future = quote.Future;
            data.Underlying = quote.Underlying;
            data.OptionStyle = quote.OptionStyle;
            data.TradeSymbol = quote.TradeSymbol;
            data.SetPRIADJ = quote.SetPRIADJ;
            // The object is stored only after the option fields are set, so a replayed option
            // quote carries them too.
            return KeepQuote(data);
        }

        private QuoteData KeepQuote(QuoteData data)
        {
            // The lock on the dictionary serialises this write with any other code that locks the
            // same object. The indexer replaces any earlier entry for the symbol, so the newest
            // object wins and nothing is merged.
            lock (_dctQuoteData)
            {
                _dctQuoteData[data.Symbol] = data;
            }
            return data;
        }

        /// <summary>The fields the three quote objects share, with their display texts.</summary>
        private QuoteData ToQuoteData(dynamic q, SymbolType symbolType)
        {
            // Because q is dynamic, each member is resolved at run time: a member missing from a
            // feed type throws a RuntimeBinderException instead of failing to compile.
            string symbol = q.Symbol;
            var data = new QuoteData(symbol, symbolType)
            {
                SecurityName = q.SecurityName,
                Exchange = q.Exchange,
                Security = q.Security,
                Month = q.Month,
                SecurityType = q.SecurityType,
                TradeDate = q.TradeDate,
                FilledTime = q.FilledTime,
                PreciseTime = q.PreciseTime,
                BeginDate = q.BeginDate,
                EndDate = q.EndDate,
                TradingPrice = q.TradingPrice,
                Change = q.Change,
                OpeningPrice = q.OpeningPrice,
                HighPrice = q.HighPrice,
                LowPrice = q.LowPrice,
                ReferencePrice = q.ReferencePrice,
                YClosedPrice = q.YClosedPrice,
                UpperLimitPrice = q.UpperLimitPrice,
                LowerLimitPrice = q.LowerLimitPrice,
                SettlementPrice = q.SettlementPrice,
                BestBid = q.BestBid,
                BestAsk = q.BestAsk,
                BestBidVolume = q.BestBidVolume,
                BestAskVolume = q.BestAskVolume,
                TradeQuantity = q.TradeQuantity,
                TradeVolume = q.TradeVolume,
                Volume = q.TradeVolume,
                YTradeVolume = q.YTradeVolume,
                OpenInterest = q.OpenInterest,
                YOpenInterest = q.YOpenInterest,
                TotalBidCount = q.TotalBidCount,
                TotalAskCount = q.TotalAskCount,
                TotalBidVolume = q.TotalBidVolume,
                TotalAskVolume = q.TotalAskVolume,
                FlagOfBuySell = q.FlagOfBuySell,
                Bid = q.Bid, Bid1 = q.Bid1, Bid2 = q.Bid2, Bid3 = q.Bid3, Bid4 = q.Bid4, Bid5 = q.Bid5, Bid6 = q.Bid6, Bid7 = q.Bid7, Bid8 = q.Bid8, Bid9 = q.Bid9,
                Ask = q.Ask, Ask1 = q.Ask1, Ask2 = q.Ask2, Ask3 = q.Ask3, Ask4 = q.Ask4, Ask5 = q.Ask5, Ask6 = q.Ask6, Ask7 = q.Ask7, Ask8 = q.Ask8, Ask9 = q.Ask9,
                BidVolume = q.BidVolume, BidVolume1 = q.BidVolume1, BidVolume2 = q.BidVolume2, BidVolume3 = q.BidVolume3, BidVolume4 = q.BidVolume4,
                BidVolume5 = q.BidVolume5, BidVolume6 = q.BidVolume6, BidVolume7 = q.BidVolume7, BidVolume8 = q.BidVolume8, BidVolume9 = q.BidVolume9,
                AskVolume = q.AskVolume, AskVolume1 = q.AskVolume1, AskVolume2 = q.AskVolume2, AskVolume3 = q.AskVolume3, AskVolume4 = q.AskVolume4,
                AskVolume5 = q.AskVolume5, AskVolume6 = q.AskVolume6, AskVolume7 = q.AskVolume7, AskVolume8 = q.AskVolume8, AskVolume9 = q.AskVolume9,
            };

            // Only the top-level prices get texts here; the depth levels Bid1 to Bid9 and Ask1 to
            // Ask9 are copied as numbers only.
            data.TradingPriceString = TCoreConvertToDisplay(symbol, data.TradingPrice);
            data.OpeningPriceString = TCoreConvertToDisplay(symbol, data.OpeningPrice);
            data.HighPriceString = TCoreConvertToDisplay(symbol, data.HighPrice);
            data.LowPriceString = TCoreConvertToDisplay(symbol, data.LowPrice);
            data.ReferencePriceString = TCoreConvertToDisplay(symbol, data.ReferencePrice);
            data.YClosedPriceString = TCoreConvertToDisplay(symbol, data.YClosedPrice);
            data.UpperLimitPriceString = TCoreConvertToDisplay(symbol, data.UpperLimitPrice);
            data.LowerLimitPriceString = TCoreConvertToDisplay(symbol, data.LowerLimitPrice);
            data.SettlementPriceString = TCoreConvertToDisplay(symbol, data.SettlementPrice);
            data.BestBidString = TCoreConvertToDisplay(symbol, data.BestBid);
            data.BestAskString = TCoreConvertToDisplay(symbol, data.BestAsk);
            data.BidString = TCoreConvertToDisplay(symbol, data.Bid);
            data.AskString = TCoreConvertToDisplay(symbol, data.Ask);
            // The volume texts are plain integers, with no price scaling.
            data.TradeVolumeString = data.TradeVolume.ToString();
            data.YTradeVolumeString = data.YTradeVolume.ToString();

            // The change is against the reference price, at the symbol's tick digits.
            data.ChangeString = "-";
            data.ChangePercentString = "-";
            // Both prices must be present, or the "-" placeholders stay. For example,
            // 1,025,000,000,000 and 1,000,000,000,000 become 102.5 and 100 as decimals, then go to
            // CalculateChangedValue with the symbol's tick digits.
            if (data.TradingPrice != long.MinValue && data.ReferencePrice != long.MinValue)
            {
                CalculateChangedValue(data.TradingPrice / 10000000000M, data.ReferencePrice / 10000000000M,
                    out string changed, out string changedPercent, GetTickSizeDigit(symbol));
                data.ChangeString = changed;
                data.ChangePercentString = changedPercent;
            }
            return data;
        }

        private GreeksData GetGreeksQuote(GarviRex.OptionGreeks greeks, List<string> changedFields)
        {
            // Every figure is copied one to one from the feed object before any text is built from
            // it.
            var data = new GreeksData(greeks.Symbol)
            {
                GreeksType = greeks.GreeksType,
                TheoVal = greeks.TheoVal,
                IntVal = greeks.IntVal,
                ExtVal = greeks.ExtVal,
                ImpVol = greeks.ImpVol,
                PreImpVol = greeks.PreImpVol,
                BIV = greeks.BIV,
                SIV = greeks.SIV,
                HV_W4 = greeks.HV_W4,
                Delta = greeks.Delta,
                Gamma = greeks.Gamma,
                Vega = greeks.Vega,
                Theta = greeks.Theta,
                Rho = greeks.Rho,
                Margin = greeks.Margin,
            };

            // The same texts as a snapshot's Greeks (ParseSnapshotGreeksData).
            data.ImpVolString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV,
                _gobalSetting.IVDisplayType == 0 && data.ImpVol != long.MinValue ? data.ImpVol * 100 : data.ImpVol, frac_IV, 0);
            // Only ImpVol above is multiplied by 100 when IVDisplayType is 0, and only when it is
            // not long.MinValue, so the no-value marker reaches the formatter unchanged.
            // PreImpVol, BIV, SIV and HV_W4 are passed as they are.
            data.PreImpVolString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.PreImpVol, frac_IV, 0);
            data.BIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.BIV, frac_IV, 0);
            data.SIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.SIV, frac_IV, 0);
            data.HV_W4String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.HV_W4, frac_IV, 0);
            // Delta is the only figure here formatted with the Delta conversion type; Gamma, Vega,
            // Theta and Rho use the IV type with their own fraction settings.
            data.DeltaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Delta, data.Delta, frac_Delta, 0);
            data.GammaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.Gamma, frac_Gamma, 0);
            data.VegaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.Vega, frac_Vega, 0);
            data.ThetaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.Theta, frac_Theta, 0);
            data.RhoString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, data.Rho, frac_Rho, 0);
            // Theory value and margin go in the last argument, with 0 passed for the value and the
            // fraction.
            data.TheoryString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.TheoryVal, 0, 0, data.TheoVal);
            // Intrinsic and extrinsic values are formatted as prices of the option's own symbol.
            data.IntValString = TCoreConvertToDisplay(data.Symbol, data.IntVal);
            data.ExtValString = TCoreConvertToDisplay(data.Symbol, data.ExtVal);
            data.MarginString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Margin, 0, 0, data.Margin);

            lock (_dctGreeksData)
            {
                // The key joins symbol and type with a comma, so GreeksType 1 on symbol S is
                // stored as "S,1", and a symbol with two types keeps two entries.
                _dctGreeksData[data.Symbol + "," + data.GreeksType] = data;
            }
            return data;
        }
    }
}
