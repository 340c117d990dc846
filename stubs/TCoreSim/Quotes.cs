// Stand-in for the trading core's own quote feed: the quote side (the GarviRex core, which replays
// its ticks) hands each new tick and each symbol's tick ladder here, the trade side watches the
// ticks for the triggers of touch and stop orders and quote alerts, and prices market orders and
// price expressions ("ASK+2T", "FILLED-5T") from them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCoreSim
{
    /// <summary>The last tick of a symbol; prices in display units.</summary>
    public class SimQuote
    {
        public decimal Last, Bid, Ask;
        public int Qty;
        public long Volume;

        /// <summary>A touch field's value: 1 last, 2 bid, 3 ask, 4 the tick's quantity, 5 the day's volume (a field above 10 is the same field, field % 10).</summary>
        public decimal Field(int field)
        {
            switch (field % 10)
            {
                case 2: return Bid;
                case 3: return Ask;
                case 4: return Qty;
                case 5: return Volume;
                default: return Last;
            }
        }

        /// <summary>The price a buy (side 1) or a sell takes: the ask or the bid, the last price when that side is empty.</summary>
        public decimal SidePrice(int side) => side == 1 ? (Ask != 0 ? Ask : Last) : (Bid != 0 ? Bid : Last);
    }

    public static class Quotes
    {
        private static readonly Dictionary<string, SimQuote> last = new Dictionary<string, SimQuote>();
        private static readonly Dictionary<string, string> ladders = new Dictionary<string, string>();
        private static readonly Dictionary<string, IReadOnlyDictionary<string, string>> master = new Dictionary<string, IReadOnlyDictionary<string, string>>();

        /// <summary>Raised after each tick (symbol), once the core has acted on its own triggers.</summary>
        public static event Action<string> Ticked;

        /// <summary>The symbol's last tick; null before its first.</summary>
        public static SimQuote Get(string symbol)
        {
            lock (last) return last.TryGetValue(symbol ?? "", out var q) ? q : null;
        }

        /// <summary>The symbol's tick ladder (the symbol master's TickSize), its price before its first tick (its reference price; null when it has none) and its row of the symbol master (Currency, Underlying, TradableOrderType ...), without acting on them.</summary>
        public static void Seed(string symbol, decimal? reference, string tickSize, IReadOnlyDictionary<string, string> row)
        {
            lock (last)
            {
                ladders[symbol] = tickSize ?? "";
                master[symbol] = row;
                if (reference != null && !last.ContainsKey(symbol)) last[symbol] = new SimQuote { Last = reference.Value };
            }
        }

        /// <summary>A field of the symbol's row of the symbol master; null for a symbol the master lacks.</summary>
        public static string Info(string symbol, string field)
        {
            lock (last) return master.TryGetValue(symbol ?? "", out var row) ? (row.TryGetValue(field, out string v) ? v : "") : null;
        }

        /// <summary>
        /// price moved n ticks (up when n &gt; 0) along the symbol's tick ladder "upper:tick;...;tick"
        /// (each tick holds below its upper bound, the last one above them all); a tick of 1 when the
        /// symbol has no ladder.
        /// </summary>
        public static decimal Offset(string symbol, decimal price, int n)
        {
            string ladder;
            lock (last) ladder = ladders.TryGetValue(symbol ?? "", out var l) ? l : "";
            for (int i = 0; i < Math.Abs(n); i++)
                foreach (string band in ladder.Split(';'))
                {
                    string[] b = band.Split(':');
                    decimal.TryParse(b[b.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal tick);
                    if (b.Length > 1 && decimal.TryParse(b[0], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal upper) && (n > 0 ? price >= upper : price > upper)) continue;
                    price += Math.Sign(n) * (tick > 0 ? tick : 1);
                    break;
                }
            return price;
        }

        /// <summary>
        /// A price sent as an expression in place of a number: an anchor - LAST, BID, ASK, MID, MKT
        /// (the price side 1 buys or another side sells at) or FILLED (the fill price given) - and an
        /// offset, "+nT"/"-nT" in ticks of the symbol or "+n"/"-n" in trade form (× 1e10), e.g.
        /// "FILLED-5T", "ASK+2T", "LAST+20000000000"; null when the text is no such expression or its
        /// anchor has no price yet.
        /// </summary>
        public static decimal? Price(string symbol, string text, int side, decimal? filled)
        {
            text = (text ?? "").Trim().ToUpperInvariant();
            int at = text.IndexOfAny(new[] { '+', '-' });
            string anchor = at < 0 ? text : text.Substring(0, at), offset = at < 0 ? "" : text.Substring(at + 1).TrimEnd('T');
            SimQuote q = Get(symbol);
            decimal? price = anchor == "FILLED" ? filled : q == null ? null : anchor == "LAST" ? q.Last : anchor == "BID" ? q.SidePrice(2)
                : anchor == "ASK" ? q.SidePrice(1) : anchor == "MID" ? (q.SidePrice(1) + q.SidePrice(2)) / 2 : anchor == "MKT" ? q.SidePrice(side) : (decimal?)null;
            if (price == null || offset == "") return price;
            if (!decimal.TryParse(offset, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal n)) return null;
            if (text[at] == '-') n = -n;
            return text.EndsWith("T") ? Offset(symbol, price.Value, (int)n) : price + n / 10000000000m;
        }

        /// <summary>A new tick of a symbol (or of a hot-month alias standing for it).</summary>
        public static void Tick(string symbol, decimal lastPrice, decimal bid, decimal ask, int qty, long volume)
        {
            lock (last) last[symbol] = new SimQuote { Last = lastPrice, Bid = bid, Ask = ask, Qty = qty, Volume = volume };
            // A client handler that throws does not stop the core's feed.
            try { TradeCore.Touch(symbol); Ticked?.Invoke(symbol); } catch (Exception) { }
        }

        /// <summary>Whether value meets a touch condition against target: 1 &gt;, 2 &gt;=, 3 =, 4 &lt;=, 5 &lt;.</summary>
        public static bool Meets(decimal value, int condition, decimal target)
        {
            switch (condition)
            {
                case 1: return value > target;
                case 2: return value >= target;
                case 3: return value == target;
                case 4: return value <= target;
                case 5: return value < target;
                default: return false;
            }
        }

        /// <summary>A touch value as the clients send it: × 1e10 for the price fields (0 to 3), as is for the quantity fields; null when not a number.</summary>
        public static decimal? TouchValue(int field, string text)
        {
            if (!decimal.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal v)) return null;
            return field % 10 > 3 ? v : v / 10000000000m;
        }
    }
}
