// Stand-in for the data objects of the trading core's quote COM client library (GarviRex): the
// quotes, Greeks, bars, ticks and volume-by-price objects that LormeLinAPIEx hands to OnQuoteData.
// Prices are longs scaled by 10^10; long.MinValue means "no value", as the callers read them.
using System;
using System.Collections.Generic;

namespace GarviRex
{
    /// <summary>The fields the three quote objects share; filled by the stand-in core from its data files.</summary>
    public abstract class QuoteFields
    {
        public string Symbol { get; set; } = "";
        public string SecurityName { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Security { get; set; } = "";
        public string Month { get; set; } = "";
        public int SecurityType { get; set; }
        public int TradeDate { get; set; }
        public int FilledTime { get; set; }
        public int PreciseTime { get; set; }
        public int BeginDate { get; set; }
        public int EndDate { get; set; }
        public long TradingPrice { get; set; } = long.MinValue;
        public long Change { get; set; } = long.MinValue;
        public long OpeningPrice { get; set; } = long.MinValue;
        public long HighPrice { get; set; } = long.MinValue;
        public long LowPrice { get; set; } = long.MinValue;
        public long ReferencePrice { get; set; } = long.MinValue;
        public long YClosedPrice { get; set; } = long.MinValue;
        public long UpperLimitPrice { get; set; } = long.MinValue;
        public long LowerLimitPrice { get; set; } = long.MinValue;
        public long SettlementPrice { get; set; } = long.MinValue;
        public long Bid { get; set; } = long.MinValue;
        public long Ask { get; set; } = long.MinValue;
        public long BestBid { get; set; } = long.MinValue;
        public long BestAsk { get; set; } = long.MinValue;
        public int BidVolume { get; set; }
        public int AskVolume { get; set; }
        public int BestBidVolume { get; set; }
        public int BestAskVolume { get; set; }
        public long Bid1 { get; set; } = long.MinValue;
        public long Ask1 { get; set; } = long.MinValue;
        public int BidVolume1 { get; set; }
        public int AskVolume1 { get; set; }
        public long Bid2 { get; set; } = long.MinValue;
        public long Ask2 { get; set; } = long.MinValue;
        public int BidVolume2 { get; set; }
        public int AskVolume2 { get; set; }
        public long Bid3 { get; set; } = long.MinValue;
        public long Ask3 { get; set; } = long.MinValue;
        public int BidVolume3 { get; set; }
        public int AskVolume3 { get; set; }
        public long Bid4 { get; set; } = long.MinValue;
        public long Ask4 { get; set; } = long.MinValue;
        public int BidVolume4 { get; set; }
        public int AskVolume4 { get; set; }
        public long Bid5 { get; set; } = long.MinValue;
        public long Ask5 { get; set; } = long.MinValue;
        public int BidVolume5 { get; set; }
        public int AskVolume5 { get; set; }
        public long Bid6 { get; set; } = long.MinValue;
        public long Ask6 { get; set; } = long.MinValue;
        public int BidVolume6 { get; set; }
        public int AskVolume6 { get; set; }
        public long Bid7 { get; set; } = long.MinValue;
        public long Ask7 { get; set; } = long.MinValue;
        public int BidVolume7 { get; set; }
        public int AskVolume7 { get; set; }
        public long Bid8 { get; set; } = long.MinValue;
        public long Ask8 { get; set; } = long.MinValue;
        public int BidVolume8 { get; set; }
        public int AskVolume8 { get; set; }
        public long Bid9 { get; set; } = long.MinValue;
        public long Ask9 { get; set; } = long.MinValue;
        public int BidVolume9 { get; set; }
        public int AskVolume9 { get; set; }
        public int TradeQuantity { get; set; }
        public int TradeVolume { get; set; }
        public int YTradeVolume { get; set; }
        public int OpenInterest { get; set; }
        public int YOpenInterest { get; set; }
        public int TotalBidCount { get; set; }
        public int TotalAskCount { get; set; }
        public int TotalBidVolume { get; set; }
        public int TotalAskVolume { get; set; }
        /// <summary>1 when the last trade was at the ask, 2 at the bid, 0 otherwise.</summary>
        public int FlagOfBuySell { get; set; }

        /// <summary>Numbered fields; an index the stand-in does not carry answers long.MinValue.</summary>
        internal Dictionary<int, long> Values = new Dictionary<int, long>();
        internal readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public long GetValueFromIndex(int index)
        {
            long v;
            return Values.TryGetValue(index, out v) ? v : long.MinValue;
        }

        public string GetStringFromIndex(int index)
        {
            string s;
            return Strings.TryGetValue(index.ToString(), out s) ? s : "";
        }

        public string GetStringItem(string name)
        {
            string s;
            return Strings.TryGetValue(name, out s) ? s : "";
        }

        internal QuoteFields Copy()
        {
            var c = (QuoteFields)MemberwiseClone();
            c.Values = new Dictionary<int, long>(Values);
            return c;
        }
    }

    public class QuoteDataStock : QuoteFields { }

    public class QuoteDataFuture : QuoteFields { }

    /// <summary>A user-defined symbol's figures, by field index (text at 1 and 2, values after).</summary>
    public class UsedefQuote : QuoteFields { }

    public class QuoteDataOption : QuoteFields
    {
        public string CallPut { get; set; } = "";
        public long StrikePrice { get; set; } = long.MinValue;
        public string Future { get; set; } = "";
        public string Underlying { get; set; } = "";
        public string OptionStyle { get; set; } = "";
        public string TradeSymbol { get; set; } = "";
        public string SetPRIADJ { get; set; } = "";
    }

    /// <summary>Option Greeks, scaled by 10^10 as the quote prices are.</summary>
    public class OptionGreeks
    {
        public string Symbol { get; set; } = "";
        public string GreeksType { get; set; } = "";
        public long TheoVal { get; set; } = long.MinValue;
        public long IntVal { get; set; } = long.MinValue;
        public long ExtVal { get; set; } = long.MinValue;
        public long ImpVol { get; set; } = long.MinValue;
        public long PreImpVol { get; set; } = long.MinValue;
        public long BIV { get; set; } = long.MinValue;
        public long SIV { get; set; } = long.MinValue;
        public long HV_W4 { get; set; } = long.MinValue;
        public long Delta { get; set; } = long.MinValue;
        public long Gamma { get; set; } = long.MinValue;
        public long Vega { get; set; } = long.MinValue;
        public long Theta { get; set; } = long.MinValue;
        public long Rho { get; set; } = long.MinValue;
        public long Margin { get; set; } = long.MinValue;
        /// <summary>The numbered fields of a position analysis (QuoteCore.Position); others answer long.MinValue.</summary>
        internal readonly Dictionary<int, long> Values = new Dictionary<int, long>();
        public long GetValueFromIndex(int index) { long v; return Values.TryGetValue(index, out v) ? v : long.MinValue; }
    }

    /// <summary>Greeks in the name-keyed form; names the stand-in does not compute answer long.MinValue.</summary>
    public class qdOptionGreeks
    {
        internal readonly Dictionary<string, long> Values = new Dictionary<string, long>();
        public string Symbol { get; set; } = "";
        public int TradingDay { get; set; }
        public int TradingHours { get; set; }
        public long ImpVol { get { return GetGreeksValue("ImpVol"); } }
        public long VIX { get { return GetGreeksValue("VIX"); } }
        public long Delta { get { return GetGreeksValue("Delta"); } }
        public long Gamma { get { return GetGreeksValue("Gamma"); } }
        public long Vega { get { return GetGreeksValue("Vega"); } }
        public long Theta { get { return GetGreeksValue("Theta"); } }
        public long Rho { get { return GetGreeksValue("Rho"); } }
        public long GetGreeksValue(string name)
        {
            long v;
            return Values.TryGetValue(name, out v) ? v : long.MinValue;
        }
    }

    /// <summary>What a subscription asks for: symbol, kind and time range (yyyymmddHH, 0 = the whole session).</summary>
    public class DataParameters
    {
        public string Symbol { get; set; } = "";
        public int SecurityType { get; set; }
        public string Exchange { get; set; } = "";
        public string Security { get; set; } = "";
        public string Month { get; set; } = "";
        public string CallPut { get; set; } = "";
        public long StrikePrice { get; set; }
        public string Month2 { get; set; } = "";
        public string CallPut2 { get; set; } = "";
        public long StrikePrice2 { get; set; }
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public string GreeksType { get; set; } = "";
        public int IntervalValue { get; set; }
        public int IsUnderlying { get; set; }
        public int OnlyCache { get; set; }
        public string ExtParam { get; set; } = "";
    }

    /// <summary>One bar; GetOptValue answers the named extra values the bar carries (none are computed here).</summary>
    public class TechanicalAnalysisItem
    {
        public int ItemIndex { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }
        public long Open { get; set; } = long.MinValue;
        public long High { get; set; } = long.MinValue;
        public long Low { get; set; } = long.MinValue;
        public long Close { get; set; } = long.MinValue;
        public long Volume { get; set; }
        public long UpTick { get; set; }
        public long DownTick { get; set; }
        public long UpVolume { get; set; }
        public long DownVolume { get; set; }
        public long UnchVolume { get; set; }
        public long GetOptValue(string name) => long.MinValue;

        internal void CopyTo(TechanicalAnalysisItem o)
        {
            o.ItemIndex = ItemIndex; o.Date = Date; o.Time = Time; o.Open = Open; o.High = High; o.Low = Low; o.Close = Close;
            o.Volume = Volume; o.UpTick = UpTick; o.DownTick = DownTick; o.UpVolume = UpVolume; o.DownVolume = DownVolume; o.UnchVolume = UnchVolume;
        }
    }

    /// <summary>Bars of one symbol, built by the stand-in core from its ticks.</summary>
    public class TechanicalAnalysis
    {
        internal readonly List<TechanicalAnalysisItem> Items = new List<TechanicalAnalysisItem>();
        public string Symbol { get; set; } = "";
        public int DataType { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public int ItemCount { get { return Items.Count; } }
        public void GetItem(int index, TechanicalAnalysisItem item) { Items[index].CopyTo(item); }

        /// <summary>
        /// Bars first..last as "\r\n"-separated rows "Date|Time|Volume|Open|High|Low|Close|UnchVolume|"
        /// followed by the option fields 8 to 28 (volatilities, Greeks, open interest and volume;
        /// long.MinValue: not computed); first -1 asks for the reply's header fields, which the
        /// stand-in leaves empty.
        /// </summary>
        public string GetItemData(int first, int last)
        {
            if (first < 0) return "";
            var rows = new List<string>();
            for (int i = first; i <= last && i < Items.Count; i++)
            {
                var b = Items[i];
                var f = new List<object> { b.Date, b.Time, b.Volume, b.Open, b.High, b.Low, b.Close, b.UnchVolume };
                for (int g = 8; g <= 28; g++) f.Add(long.MinValue);
                rows.Add(string.Join("|", f));
            }
            return string.Join("\r\n", rows);
        }
    }

    /// <summary>One trade of the tick list.</summary>
    public class TimeAndSalesItem
    {
        public int ItemIndex { get; set; }
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public long TradingPrice { get; set; } = long.MinValue;
        public long Bid { get; set; } = long.MinValue;
        public long Ask { get; set; } = long.MinValue;
        public long TradeQuantity { get; set; }
        public long TradeVolume { get; set; }
        public long GetItemValue(string name)
        {
            switch (name)
            {
                case "Date": return Date;
                case "FilledTime": return FilledTime;
                case "TradingPrice": return TradingPrice;
                case "Bid": return Bid;
                case "Ask": return Ask;
                case "TradeQuantity": return TradeQuantity;
                case "TradeVolume": return TradeVolume;
                default: return long.MinValue;
            }
        }
    }

    /// <summary>The trades of one symbol, from the stand-in core's ticks.</summary>
    public class TimeAndSales
    {
        internal readonly List<TimeAndSalesItem> Items = new List<TimeAndSalesItem>();
        public string Symbol { get; set; } = "";
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public int ItemCount { get { return Items.Count; } }
        public void GetItem(int index, TimeAndSalesItem item)
        {
            var s = Items[index];
            item.ItemIndex = s.ItemIndex; item.Date = s.Date; item.FilledTime = s.FilledTime; item.TradingPrice = s.TradingPrice;
            item.Bid = s.Bid; item.Ask = s.Ask; item.TradeQuantity = s.TradeQuantity; item.TradeVolume = s.TradeVolume;
        }
        /// <summary>Trades first..last as "\r\n"-separated rows "Date|FilledTime|TradingPrice|TradeQuantity|TradeVolume|Bid|Ask"; first -1 asks for the header fields, left empty.</summary>
        public string GetItemData(int first, int last)
        {
            if (first < 0) return "";
            var rows = new List<string>();
            for (int i = first; i <= last && i < Items.Count; i++)
            {
                var t = Items[i];
                rows.Add(string.Join("|", t.Date, t.FilledTime, t.TradingPrice, t.TradeQuantity, t.TradeVolume, t.Bid, t.Ask));
            }
            return string.Join("\r\n", rows);
        }
    }

    /// <summary>Volume traded at each price, from the stand-in core's ticks.</summary>
    public class PriceByVolumeItem
    {
        internal readonly List<long[]> Rows = new List<long[]>(); // price, quantity, up, down
        public int ItemCount { get { return Rows.Count; } }
        public long GetPrice(int index) { return Rows[index][0]; }
        public int GetQuantity(int index) { return (int)Rows[index][1]; }
        public int GetUpQuantity(int index) { return (int)Rows[index][2]; }
        public int GetDnQuantity(int index) { return (int)Rows[index][3]; }
    }

    public class PriceByVolumeItemClass : PriceByVolumeItem { }

    public class PriceByVolume
    {
        internal PriceByVolumeItem Today = new PriceByVolumeItem();
        public string Symbol { get; set; } = "";
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        /// <summary>The rows of a day; the stand-in keeps one trading day, item 0.</summary>
        public void GetItem(int index, PriceByVolumeItem item) { item.Rows.Clear(); item.Rows.AddRange(Today.Rows); }
        /// <summary>The stand-in keeps one trading day: the last day is today's.</summary>
        public void GetLastDayItem(PriceByVolumeItem item, ref bool lastDayFlag) { GetItem(0, item); lastDayFlag = true; }
    }

    /// <summary>A general reply: rows of string cells.</summary>
    public class GeneralData
    {
        internal readonly List<string[]> Rows = new List<string[]>();
        public string GetItemString(int row, int col) { return row < Rows.Count && col < Rows[row].Length ? Rows[row][col] : ""; }
    }
}
