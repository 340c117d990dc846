// Stand-in for the trading core's own quote feed: the quote side (the GarviRex core, which replays
// its ticks) hands each new tick here, the trade side watches it for the triggers of touch orders
// and quote alerts, and fills market orders at it.
using System;
using System.Collections.Generic;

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

        /// <summary>Raised after each tick (symbol), once the core has acted on its own triggers.</summary>
        public static event Action<string> Ticked;

        /// <summary>The symbol's last tick; null before its first.</summary>
        public static SimQuote Get(string symbol)
        {
            lock (last) return last.TryGetValue(symbol ?? "", out var q) ? q : null;
        }

        /// <summary>The symbol's price before its first tick (its reference price), without acting on it.</summary>
        public static void Seed(string symbol, decimal reference)
        {
            lock (last) if (!last.ContainsKey(symbol)) last[symbol] = new SimQuote { Last = reference };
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
