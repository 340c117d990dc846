/*
 * Converts one snapshot quote, received as a JSON object with short keys, into a fully populated
 * QuoteData that carries both raw scaled numbers and ready-to-show strings. Every field is first
 * pulled out through the GetString/GetLong/GetDecimalFromJObject helpers, and then copied into the
 * model. Prices are stored as longs scaled by 10^10 and rendered through TCoreConvertToDisplay,
 * and volumes are narrowed to int. The trade date and time are merged, treated as UTC and shown in
 * local time. Any exception anywhere in the conversion makes the method return null instead of a
 * partial quote.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using GarviRex;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        #region functions Quote

        #region Snapshot

        /// <summary>
        /// 用SnapshotResponse回填Model
        /// </summary>
        /// <param name="jobj3"></param>
        private QuoteData ParseSnapshotQuoteData(JObject jobj3)
        {
            // The whole conversion sits in one try, so a missing "s" key, an odd symbol shape or a
            // price that cannot fit a long all end in the null return at the bottom rather than an
            // exception, and callers must handle null.
            try
            {
                // The raw "s" value is resolved through the quote API before anything else, and
                // the resolved string drives the symbol type, the exchange and every display
                // conversion below. jobj3["s"] being absent throws here and ends in the null
                // return.
                var symbol = _quoteApi.SymbolLookup(-3, jobj3["s"].ToString());

                // Every field is read up front into a local; the numeric helpers are compared
                // against long.MinValue further down, so that value is treated as "no value in the
                // snapshot" for both the long and the decimal reads.
                var symbolName = (GetStringFromJObject(jobj3, "sn"));
                var tradingPeriod = (GetStringFromJObject(jobj3, "ts"));
                var underlying = (GetStringFromJObject(jobj3, "u"));
                var compare = (GetStringFromJObject(jobj3, "cr"));
                var tradeDate = GetLongFromJObject(jobj3, "d");
                var filledTime = GetLongFromJObject(jobj3, "t");
                var tradingPrice = GetDecimalFromJObject(jobj3, "p");
                var tradeQuantity = GetLongFromJObject(jobj3, "q");
                var tradeVolume = GetLongFromJObject(jobj3, "v");
                var amount = GetLongFromJObject(jobj3, "a");
                var referencePrice = GetDecimalFromJObject(jobj3, "r");
                var settlementPrice = GetDecimalFromJObject(jobj3, "st");
                var openingPrice = GetDecimalFromJObject(jobj3, "o");
                var highPrice = GetDecimalFromJObject(jobj3, "h");
                var lowPrice = GetDecimalFromJObject(jobj3, "l");
                var closingPrice = GetDecimalFromJObject(jobj3, "c");
                var upperLimitPrice = GetDecimalFromJObject(jobj3, "hl");
                var lowerLimitPrice = GetDecimalFromJObject(jobj3, "ll");
                var yClosedPrice = GetDecimalFromJObject(jobj3, "pc");
                var yTradeVolume = GetLongFromJObject(jobj3, "pv");
                var priority_amount = GetLongFromJObject(jobj3, "pa");
                var outsideTradeVolume = GetLongFromJObject(jobj3, "z");
                // The ten bid levels are read from keys bp1 to bp10, which land in Bid to Bid9.
                // The level number is shifted down by one, so bp1 is the best bid, and volumes
                // (bv) and order counts (bc) follow the same numbering.
                var bestbid = GetDecimalFromJObject(jobj3, "bp1");
                var bestbid1 = GetDecimalFromJObject(jobj3, "bp2");
                var bestbid2 = GetDecimalFromJObject(jobj3, "bp3");
                var bestbid3 = GetDecimalFromJObject(jobj3, "bp4");
                var bestbid4 = GetDecimalFromJObject(jobj3, "bp5");
                var bestbid5 = GetDecimalFromJObject(jobj3, "bp6");
                var bestbid6 = GetDecimalFromJObject(jobj3, "bp7");
                var bestbid7 = GetDecimalFromJObject(jobj3, "bp8");
                var bestbid8 = GetDecimalFromJObject(jobj3, "bp9");
                var bestbid9 = GetDecimalFromJObject(jobj3, "bp10");
                var bestbidvolume = GetLongFromJObject(jobj3, "bv1");
                var bestbidvolume1 = GetLongFromJObject(jobj3, "bv2");
                var bestbidvolume2 = GetLongFromJObject(jobj3, "bv3");
                var bestbidvolume3 = GetLongFromJObject(jobj3, "bv4");
                var bestbidvolume4 = GetLongFromJObject(jobj3, "bv5");
                var bestbidvolume5 = GetLongFromJObject(jobj3, "bv6");
                var bestbidvolume6 = GetLongFromJObject(jobj3, "bv7");
                var bestbidvolume7 = GetLongFromJObject(jobj3, "bv8");
                var bestbidvolume8 = GetLongFromJObject(jobj3, "bv9");
                var bestbidvolume9 = GetLongFromJObject(jobj3, "bv10");
                var bestbidcount = GetLongFromJObject(jobj3, "bc1");
                var bestbidcount1 = GetLongFromJObject(jobj3, "bc2");
                var bestbidcount2 = GetLongFromJObject(jobj3, "bc3");
                var bestbidcount3 = GetLongFromJObject(jobj3, "bc4");
                var bestbidcount4 = GetLongFromJObject(jobj3, "bc5");
                var bestbidcount5 = GetLongFromJObject(jobj3, "bc6");
                var bestbidcount6 = GetLongFromJObject(jobj3, "bc7");
                var bestbidcount7 = GetLongFromJObject(jobj3, "bc8");
                var bestbidcount8 = GetLongFromJObject(jobj3, "bc9");
                var bestbidcount9 = GetLongFromJObject(jobj3, "bc10");
                // Ask levels mirror the bid layout: sp1..sp10 are prices, sv1..sv10 volumes and
                // sc1..sc10 counts, again mapped to Ask..Ask9 with bp/sp level n stored in slot
                // n-1.
                var bestask = GetDecimalFromJObject(jobj3, "sp1");
                var bestask1 = GetDecimalFromJObject(jobj3, "sp2");
                var bestask2 = GetDecimalFromJObject(jobj3, "sp3");
                var bestask3 = GetDecimalFromJObject(jobj3, "sp4");
                var bestask4 = GetDecimalFromJObject(jobj3, "sp5");
                var bestask5 = GetDecimalFromJObject(jobj3, "sp6");
                var bestask6 = GetDecimalFromJObject(jobj3, "sp7");
                var bestask7 = GetDecimalFromJObject(jobj3, "sp8");
                var bestask8 = GetDecimalFromJObject(jobj3, "sp9");
                var bestask9 = GetDecimalFromJObject(jobj3, "sp10");
                var bestaskvolume = GetLongFromJObject(jobj3, "sv1");
                var bestaskvolume1 = GetLongFromJObject(jobj3, "sv2");
                var bestaskvolume2 = GetLongFromJObject(jobj3, "sv3");
                var bestaskvolume3 = GetLongFromJObject(jobj3, "sv4");
                var bestaskvolume4 = GetLongFromJObject(jobj3, "sv5");
                var bestaskvolume5 = GetLongFromJObject(jobj3, "sv6");
                var bestaskvolume6 = GetLongFromJObject(jobj3, "sv7");
                var bestaskvolume7 = GetLongFromJObject(jobj3, "sv8");
                var bestaskvolume8 = GetLongFromJObject(jobj3, "sv9");
                var bestaskvolume9 = GetLongFromJObject(jobj3, "sv10");
                var bestaskcount = GetLongFromJObject(jobj3, "sc1");
                var bestaskcount1 = GetLongFromJObject(jobj3, "sc2");
                var bestaskcount2 = GetLongFromJObject(jobj3, "sc3");
                var bestaskcount3 = GetLongFromJObject(jobj3, "sc4");
                var bestaskcount4 = GetLongFromJObject(jobj3, "sc5");
                var bestaskcount5 = GetLongFromJObject(jobj3, "sc6");
                var bestaskcount6 = GetLongFromJObject(jobj3, "sc7");
                var bestaskcount7 = GetLongFromJObject(jobj3, "sc8");
                var bestaskcount8 = GetLongFromJObject(jobj3, "sc9");
                var bestaskcount9 = GetLongFromJObject(jobj3, "sc10");
                var tickbidcount = GetLongFromJObject(jobj3, "tmc");
                var totalbidcount = GetLongFromJObject(jobj3, "tbc");
                var totalbidvolume = GetLongFromJObject(jobj3, "tbv");
                var totalaskcount = GetLongFromJObject(jobj3, "tsc");
                var totalaskvolume = GetLongFromJObject(jobj3, "tsv");
                var settlementPrice2 = GetDecimalFromJObject(jobj3, "ep");
                var month = GetLongFromJObject(jobj3, "m");
                var openinterest = GetLongFromJObject(jobj3, "oi");
                var yopeninterest = GetLongFromJObject(jobj3, "yoi");
                var days = GetLongFromJObject(jobj3, "den");
                var matureTime = GetLongFromJObject(jobj3, "mt");
                var mdDate = GetLongFromJObject(jobj3, "md");
                var odDate = GetLongFromJObject(jobj3, "od");
                var TDate = GetLongFromJObject(jobj3, "td");
                var BDate = GetLongFromJObject(jobj3, "bd");
                var EDate = GetLongFromJObject(jobj3, "ed");
                var tickSizeValue = GetDecimalFromJObject(jobj3, "tsi");
                var weight = GetDecimalFromJObject(jobj3, "w");
                var tradeUnit = GetLongFromJObject(jobj3, "tu");
                var simPrice = GetDecimalFromJObject(jobj3, "simp");
                var simVolume = GetLongFromJObject(jobj3, "simv");
                var backAdjustFactor = GetDecimalFromJObject(jobj3, "cs");
                var tradeStatus = GetLongFromJObject(jobj3, "sta");
                var bsFlag = GetLongFromJObject(jobj3, "bsf");
                var buyersNums = GetLongFromJObject(jobj3, "bm");
                var sellersNums = GetLongFromJObject(jobj3, "sm");
                var tickbuyersNums = GetLongFromJObject(jobj3, "tbmc");
                var ticksellersNums = GetLongFromJObject(jobj3, "tsmc");
                var snapshotdate = GetLongFromJObject(jobj3, "kud");
                var upCount = GetLongFromJObject(jobj3, "kuc");
                var upVolume = GetLongFromJObject(jobj3, "kuv");
                var downCount = GetLongFromJObject(jobj3, "kdc");
                var downVolume = GetLongFromJObject(jobj3, "kdv");
                var midPrice2 = GetDecimalFromJObject(jobj3, "mp");
                var deposit = GetDecimalFromJObject(jobj3, "dep");
                var upCloudCount = GetLongFromJObject(jobj3, "uct");
                var upCloudVolume = GetLongFromJObject(jobj3, "ucv");
                var callPut = GetStringFromJObject(jobj3, "cp");
                var tmp = GetDecimalFromJObject(jobj3, "tmp");
                var us = GetStringFromJObject(jobj3, "us");
                var uf = GetStringFromJObject(jobj3, "uf");
                var usf = GetStringFromJObject(jobj3, "usf");
                var us_p = GetDecimalFromJObject(jobj3, "us_p");
                var uf_p = GetDecimalFromJObject(jobj3, "uf_p");
                var usf_p = GetDecimalFromJObject(jobj3, "usf_p");
                var us_bp1 = GetDecimalFromJObject(jobj3, "us_bp1");
                var uf_bp1 = GetDecimalFromJObject(jobj3, "uf_bp1");
                var us_sp1 = GetDecimalFromJObject(jobj3, "us_sp1");
                var uf_sp1 = GetDecimalFromJObject(jobj3, "uf_sp1");

                // Classification uses only the symbol prefix; anything not starting with "TC.S",
                // "TC.F" or "TC.O" keeps the TC default, and the three prefixes cannot overlap, so
                // the order of the checks does not change the result.
                SymbolType symbolType = SymbolType.TC;
                if (symbol.StartsWith("TC.S")) symbolType = SymbolType.S;
                else if (symbol.StartsWith("TC.F")) symbolType = SymbolType.F;
                else if (symbol.StartsWith("TC.O")) symbolType = SymbolType.O;

                // Symbol is assigned again right after construction with the same value, so later
                // code that reads quote.Symbol sees the resolved symbol whatever the constructor
                // does with it.
                var quote = new QuoteData(symbol, symbolType);

                quote.Symbol = symbol;
                // Prices are kept as fixed-point longs with ten decimal places: a decimal price of
                // 123.45 becomes 1234500000000. The cast truncates toward zero, and a decimal
                // above about 922337203.685 overflows the long conversion, which throws and makes
                // the whole method return null. A sentinel price stays long.MinValue so display
                // code can recognise it.
                quote.Ask = bestask == long.MinValue ? long.MinValue : (long)(bestask * 10000000000L);
                quote.Ask1 = bestask1 == long.MinValue ? long.MinValue : (long)(bestask1 * 10000000000L);
                quote.Ask2 = bestask2 == long.MinValue ? long.MinValue : (long)(bestask2 * 10000000000L);
                quote.Ask3 = bestask3 == long.MinValue ? long.MinValue : (long)(bestask3 * 10000000000L);
                quote.Ask4 = bestask4 == long.MinValue ? long.MinValue : (long)(bestask4 * 10000000000L);
                quote.Ask5 = bestask5 == long.MinValue ? long.MinValue : (long)(bestask5 * 10000000000L);
                quote.Ask6 = bestask6 == long.MinValue ? long.MinValue : (long)(bestask6 * 10000000000L);
                quote.Ask7 = bestask7 == long.MinValue ? long.MinValue : (long)(bestask7 * 10000000000L);
                quote.Ask8 = bestask8 == long.MinValue ? long.MinValue : (long)(bestask8 * 10000000000L);
                quote.Ask9 = bestask9 == long.MinValue ? long.MinValue : (long)(bestask9 * 10000000000L);
                // Volumes use a different missing-value rule from prices: a sentinel becomes 0
                // rather than staying long.MinValue. Other values are narrowed to int with a plain
                // cast, so amounts beyond int range do not survive unchanged.
                quote.AskVolume = bestaskvolume == long.MinValue ? 0 : (int)bestaskvolume;
                quote.AskVolume1 = bestaskvolume1 == long.MinValue ? 0 : (int)bestaskvolume1;
                quote.AskVolume2 = bestaskvolume2 == long.MinValue ? 0 : (int)bestaskvolume2;
                quote.AskVolume3 = bestaskvolume3 == long.MinValue ? 0 : (int)bestaskvolume3;
                quote.AskVolume4 = bestaskvolume4 == long.MinValue ? 0 : (int)bestaskvolume4;
                quote.AskVolume5 = bestaskvolume5 == long.MinValue ? 0 : (int)bestaskvolume5;
                quote.AskVolume6 = bestaskvolume6 == long.MinValue ? 0 : (int)bestaskvolume6;
                quote.AskVolume7 = bestaskvolume7 == long.MinValue ? 0 : (int)bestaskvolume7;
                quote.AskVolume8 = bestaskvolume8 == long.MinValue ? 0 : (int)bestaskvolume8;
                quote.AskVolume9 = bestaskvolume9 == long.MinValue ? 0 : (int)bestaskvolume9;
                quote.Bid = bestbid == long.MinValue ? long.MinValue : (long)(bestbid * 10000000000L);
                quote.Bid1 = bestbid1 == long.MinValue ? long.MinValue : (long)(bestbid1 * 10000000000L);
                quote.Bid2 = bestbid2 == long.MinValue ? long.MinValue : (long)(bestbid2 * 10000000000L);
                quote.Bid3 = bestbid3 == long.MinValue ? long.MinValue : (long)(bestbid3 * 10000000000L);
                quote.Bid4 = bestbid4 == long.MinValue ? long.MinValue : (long)(bestbid4 * 10000000000L);
                quote.Bid5 = bestbid5 == long.MinValue ? long.MinValue : (long)(bestbid5 * 10000000000L);
                quote.Bid6 = bestbid6 == long.MinValue ? long.MinValue : (long)(bestbid6 * 10000000000L);
                quote.Bid7 = bestbid7 == long.MinValue ? long.MinValue : (long)(bestbid7 * 10000000000L);
                quote.Bid8 = bestbid8 == long.MinValue ? long.MinValue : (long)(bestbid8 * 10000000000L);
                quote.Bid9 = bestbid9 == long.MinValue ? long.MinValue : (long)(bestbid9 * 10000000000L);
                quote.BidVolume = bestbidvolume == long.MinValue ? 0 : (int)bestbidvolume;
                quote.BidVolume1 = bestbidvolume1 == long.MinValue ? 0 : (int)bestbidvolume1;
                quote.BidVolume2 = bestbidvolume2 == long.MinValue ? 0 : (int)bestbidvolume2;
                quote.BidVolume3 = bestbidvolume3 == long.MinValue ? 0 : (int)bestbidvolume3;
                quote.BidVolume4 = bestbidvolume4 == long.MinValue ? 0 : (int)bestbidvolume4;
                quote.BidVolume5 = bestbidvolume5 == long.MinValue ? 0 : (int)bestbidvolume5;
                quote.BidVolume6 = bestbidvolume6 == long.MinValue ? 0 : (int)bestbidvolume6;
                quote.BidVolume7 = bestbidvolume7 == long.MinValue ? 0 : (int)bestbidvolume7;
                quote.BidVolume8 = bestbidvolume8 == long.MinValue ? 0 : (int)bestbidvolume8;
                quote.BidVolume9 = bestbidvolume9 == long.MinValue ? 0 : (int)bestbidvolume9;
                quote.ClosingPrice = closingPrice == long.MinValue ? long.MinValue : (long)(closingPrice * 10000000000L);
                // The exchange is the third dot-separated segment of the resolved symbol, so for a
                // symbol shaped "A.B.C.D" it is "C". A symbol with fewer than three segments
                // throws here and the method returns null.
                quote.Exchange = (symbol.Split('.')[2]);
                // The long is cast to int before the division by 1000. For a raw value of 93015123
                // this gives 93015, which the formatting below reads as 09:30:15. A long.MinValue
                // sentinel truncates to 0 under the unchecked cast, which matters for the
                // empty-date branch further down.
                quote.FilledTime = (int)filledTime / 1000;
                quote.FlagOfBuySell = (int)bsFlag;
                quote.HighPrice = highPrice == long.MinValue ? long.MinValue : (long)(highPrice * 10000000000L);
                quote.LowerLimitPrice = lowerLimitPrice == long.MinValue ? long.MinValue : (long)(lowerLimitPrice * 10000000000L);
                quote.LowPrice = lowPrice == long.MinValue ? long.MinValue : (long)(lowPrice * 10000000000L);
                quote.OpeningPrice = openingPrice == long.MinValue ? long.MinValue : (long)(openingPrice * 10000000000L);
                quote.ReferencePrice = referencePrice == long.MinValue ? long.MinValue : (long)(referencePrice * 10000000000L);
                // Totals, dates and open interest are narrowed with plain int casts and no
                // sentinel check, unlike the prices and ladder volumes above. A long.MinValue read
                // therefore lands as 0 here, because its low 32 bits are all zero.
                quote.TotalAskCount = (int)totalaskcount;
                quote.TotalAskVolume = (int)totalaskvolume;
                quote.TotalBidCount = (int)totalbidcount;
                quote.TotalBidVolume = (int)totalbidvolume;
                quote.TradeDate = (int)tradeDate;
                quote.TradingDate = (int)TDate;
                quote.TradeQuantity = (int)tradeQuantity;
                quote.TradeVolume = tradeVolume;
                quote.TradingPrice = tradingPrice == long.MinValue ? long.MinValue : (long)(tradingPrice * 10000000000L);
                quote.UpperLimitPrice = upperLimitPrice == long.MinValue ? long.MinValue : (long)(upperLimitPrice * 10000000000L);
                quote.YClosedPrice = yClosedPrice == long.MinValue ? long.MinValue : (long)(yClosedPrice * 10000000000L);
                quote.YTradeVolume = yTradeVolume;
                // The volume strings are empty for the sentinel; otherwise they hold the plain
                // number with no grouping or scaling.
                quote.TradeVolumeString = quote.TradeVolume == long.MinValue ? "" : quote.TradeVolume.ToString();
                quote.YTradeVolumeString = quote.YTradeVolume == long.MinValue ? "" : quote.YTradeVolume.ToString();
                quote.BeginDate = (int)BDate;
                // Deposit uses a scale of 10^6, not the 10^10 used for prices, so it must not be
                // passed to the price display conversion without rescaling.
                quote.Deposit = deposit == long.MinValue ? long.MinValue : (long)(deposit * 1000000);
                quote.EndDate = (int)EDate;
                quote.Month = month.ToString();
                quote.OpenInterest = (int)openinterest;
                // SettlementPrice is filled from the "ep" key; the "st" value read earlier is not
                // stored anywhere in the model by this method.
                quote.SettlementPrice = settlementPrice2 == long.MinValue ? long.MinValue : (long)(settlementPrice2 * 10000000000L);
                quote.YOpenInterest = (int)yopeninterest;
                // Each display string is derived from the already scaled long on the model, so
                // these lines must run after the matching price assignments above, or they would
                // format the value left by the constructor.
                quote.AskString = TCoreConvertToDisplay(quote.Symbol, quote.Ask);
                quote.Ask1String = TCoreConvertToDisplay(quote.Symbol, quote.Ask1);
                quote.Ask2String = TCoreConvertToDisplay(quote.Symbol, quote.Ask2);
                quote.Ask3String = TCoreConvertToDisplay(quote.Symbol, quote.Ask3);
                quote.Ask4String = TCoreConvertToDisplay(quote.Symbol, quote.Ask4);
                quote.Ask5String = TCoreConvertToDisplay(quote.Symbol, quote.Ask5);
                quote.Ask6String = TCoreConvertToDisplay(quote.Symbol, quote.Ask6);
                quote.Ask7String = TCoreConvertToDisplay(quote.Symbol, quote.Ask7);
                quote.Ask8String = TCoreConvertToDisplay(quote.Symbol, quote.Ask8);
                quote.Ask9String = TCoreConvertToDisplay(quote.Symbol, quote.Ask9);
                quote.BidString = TCoreConvertToDisplay(quote.Symbol, quote.Bid);
                quote.Bid1String = TCoreConvertToDisplay(quote.Symbol, quote.Bid1);
                quote.Bid2String = TCoreConvertToDisplay(quote.Symbol, quote.Bid2);
                quote.Bid3String = TCoreConvertToDisplay(quote.Symbol, quote.Bid3);
                quote.Bid4String = TCoreConvertToDisplay(quote.Symbol, quote.Bid4);
                quote.Bid5String = TCoreConvertToDisplay(quote.Symbol, quote.Bid5);
                quote.Bid6String = TCoreConvertToDisplay(quote.Symbol, quote.Bid6);
                quote.Bid7String = TCoreConvertToDisplay(quote.Symbol, quote.Bid7);
                quote.Bid8String = TCoreConvertToDisplay(quote.Symbol, quote.Bid8);
                quote.Bid9String = TCoreConvertToDisplay(quote.Symbol, quote.Bid9);
                // Change, BestAsk, BestBid and TickSize are never assigned in this method, so
                // their strings reflect whatever QuoteData holds after construction or through its
                // own property logic.
                quote.ChangeString = TCoreConvertToDisplay(quote.Symbol, quote.Change);
                quote.ClosingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.ClosingPrice);
                quote.HighPriceString = TCoreConvertToDisplay(quote.Symbol, quote.HighPrice);
                quote.LowerLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                quote.LowPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowPrice);
                quote.OpeningPriceString = TCoreConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                quote.ReferencePriceString = TCoreConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                quote.TradingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);
                quote.UpperLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                quote.YClosedPriceString = TCoreConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                quote.BestAskString = TCoreConvertToDisplay(quote.Symbol, quote.BestAsk);
                quote.BestBidString = TCoreConvertToDisplay(quote.Symbol, quote.BestBid);
                quote.TickSizeString = TCoreConvertToDisplay(quote.Symbol, quote.TickSize);
                quote.SettlementPriceString = TCoreConvertToDisplay(quote.Symbol, quote.SettlementPrice);
                // MidPrice follows the same 10^10 scaling and sentinel rule as the other prices,
                // and its string is built only after it is set.
                quote.MidPrice = midPrice2 == long.MinValue ? long.MinValue : (long)(midPrice2 * 10000000000L);
                quote.MidPriceString = TCoreConvertToDisplay(quote.Symbol, quote.MidPrice);
                quote.Amount = amount;
                // A sentinel amount becomes an empty string; any other amount is formatted by
                // ConvertAmountString and is stored unscaled in Amount.
                quote.AmountString = quote.Amount == long.MinValue ? "" : ConvertAmountString(quote.Amount);

                string tradeDateString = quote.TradeDate.ToString();
                string filledTimeString = quote.FilledTime.ToString();
                // When both values are 0, which is also what sentinel reads become after the int
                // casts, both strings are left empty. If only one of them is zero, the code still
                // takes the parsing branch.
                if (quote.TradeDate == 0 && quote.FilledTime == 0)
                {
                    tradeDateString = "";
                    filledTimeString = "";
                }
                else
                {
                    // The inner try keeps a bad date or time from discarding the whole quote. On
                    // failure only the time string is cleared, and the date string keeps whatever
                    // form it had reached when the exception occurred.
                    try
                    {
                        // An eight-digit yyyyMMdd value is reshaped to yyyy/MM/dd. Shorter values
                        // are passed on as they are, which usually makes the Parse call below fail
                        // into the catch.
                        if (tradeDateString.Length >= 8)
                            tradeDateString = tradeDateString.Substring(0, 4) + "/" + tradeDateString.Substring(4, 2) + "/" + tradeDateString.Substring(6, 2);
                        // FilledTime is read as HHmmss digits: for 93015, the hours are
                        // 93015/10000 % 100 = 9, the minutes are 93015/100 % 100 = 30 and the
                        // seconds are 93015 % 100 = 15, giving "09:30:15".
                        filledTimeString = String.Format("{0:00}:{1:00}:{2:00}", ((quote.FilledTime / 10000) % 100), ((quote.FilledTime / 100) % 100), (quote.FilledTime % 100));

                        // The combined text is parsed with the current culture and then labelled
                        // UTC without shifting it, so the feed's date and time are taken as UTC
                        // before being moved to the machine's local time zone.
                        System.DateTime dt = System.DateTime.SpecifyKind(System.DateTime.Parse(tradeDateString + " " + filledTimeString), System.DateTimeKind.Utc);
                        System.DateTime dnew = dt.ToLocalTime();

                        // Both strings are replaced from the local time, so a time near midnight
                        // can also move the displayed date by a day. The date uses the current
                        // culture's short date format, and the time uses TimeSpan formatting such
                        // as "17:30:15".
                        tradeDateString = dnew.ToShortDateString();
                        filledTimeString = dnew.TimeOfDay.ToString();
                    }
                    catch (Exception ex)
                    {
                        filledTimeString = "";
                        // The log entry carries the exception plus the raw TradeDate and
                        // FilledTime numbers, so a bad snapshot can be recognised from the log
                        // alone.
                        this._logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "TradeDate=" + quote.TradeDate.ToString() + " FilledTime=" + quote.FilledTime.ToString());
                    }
                }
                quote.TradeDateString = tradeDateString;
                quote.FilledTimeString = filledTimeString;
                // Volume and TradeVolume receive the same long value, including the long.MinValue
                // sentinel, which is not converted here.
                quote.Volume = tradeVolume;

                // Simulated price follows the common price rule: sentinel kept, otherwise scaled
                // by 10^10, with its string formatted from the scaled value.
                quote.SimPrice = simPrice == long.MinValue ? long.MinValue : (long)(simPrice * 10000000000L);
                quote.SimPriceString = TCoreConvertToDisplay(quote.Symbol, quote.SimPrice);
                quote.SimVolume = simVolume;
                // BreakRefPrice and BackAdjustFactor are not assigned in this method; the "cs"
                // value read earlier is not copied into BackAdjustFactor, so these strings show
                // the model's existing values.
                quote.BreakRefPriceString = TCoreConvertToDisplay(quote.Symbol, quote.BreakRefPrice);
                quote.BackAdjustFactorString = TCoreConvertToDisplay(quote.Symbol, quote.BackAdjustFactor);
                quote.TradeStatus = tradeStatus;
                // Status text has three cases: the sentinel shows "-", zero or any negative value
                // uses the "TradeStatus.0" resource, and a positive value looks up
                // "TradeStatus.<n>", falling back to the number itself when no resource exists.
                if (quote.TradeStatus == long.MinValue)
                {
                    quote.TradeStatusString = "-";
                }
                else if (quote.TradeStatus <= 0)
                {
                    // The second argument to GetResource is the fallback text used when the
                    // resource key is absent.
                    quote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus.0", "连续交易").ToString();
                }
                else
                {
                    quote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus." + quote.TradeStatus.ToString(), quote.TradeStatus.ToString()).ToString();
                }
                // Underlying is stored as the raw string from "u", without a symbol lookup, unlike
                // the main symbol at the top.
                quote.Underlying = underlying;
                return quote;
            }
            catch (Exception)
            {
            }
            // Reached only when the outer catch swallowed an exception; no partial QuoteData
            // escapes, and nothing is logged for these failures, unlike the date-parsing errors.
            return null;
        }

        #endregion

        #endregion

    }
}
