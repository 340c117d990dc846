using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TCoreAPI
{
    /// <summary>
    /// The program's helpers between the parts and the trading core: price conversion by the
    /// instrument's tick and denominator, the symbol master, and INI files (Util.Ini.cs).
    /// Prices in trade form are longs scaled by 10^10.
    /// </summary>
    public static partial class Util
    {
        public const decimal PriceScale = 10000000000m;

        /// <summary>One tier of a tick table: below <see cref="price"/> the tick is <see cref="value"/>.</summary>
        public class TickSize
        {
            public decimal price;
            public decimal value;
        }

        /// <summary>The symbol master's fields of one instrument, as text.</summary>
        public class InstrumentInfo
        {
            public string TickSize = "";
            public string TradableTime = "";
            public string Numerator = "";
            public string Denominator = "";
            public string PointValue = "";
            public string Currency = "";
            public string Underlying = "";
            public string HotMonth = "";
            public string HotMonth2 = "";
            public string SpreadType = "";
            public string PositionEffect = "";
            public string SetPRIADJ = "";
            /// <summary>Sessions by weekday and the closes of particular days, where the master gives them.</summary>
            public string NewFormatOCT = "";
            public string SettlementTime = "";
            public string TradableTimeInForce = "";
            public string TradableOrderType = "";
            public string Underlying_F = "";
            public string SpecificOCT = "";
            public List<TickSize> TickSizeList = new List<TickSize>();

            /// <summary>The denominator of a fractional instrument; 1 for a decimal one.</summary>
            public int DenominatorValue
            {
                get
                {
                    int d;
                    return int.TryParse(Denominator, out d) && d > 1 ? d : 1;
                }
            }
        }

        static readonly Dictionary<string, InstrumentInfo> infoCache = new Dictionary<string, InstrumentInfo>();
        static readonly Dictionary<string, string> nameCache = new Dictionary<string, string>();

        /// <summary>
        /// Parses a tick table "upper:tick;upper:tick;...;tick" (or a single tick) into tiers,
        /// the last one without an upper bound.
        /// </summary>
        public static List<TickSize> ParseTickSize(string text)
        {
            var list = new List<TickSize>();
            foreach (string part in (text ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pv = part.Split(':');
                decimal price = decimal.MaxValue, value;
                if (pv.Length == 2 && !decimal.TryParse(pv[0], NumberStyles.Any, CultureInfo.InvariantCulture, out price)) continue;
                if (!decimal.TryParse(pv[pv.Length - 1], NumberStyles.Any, CultureInfo.InvariantCulture, out value)) continue;
                list.Add(new TickSize { price = price, value = value });
            }
            return list;
        }

        public static InstrumentInfo GetInstrumentInfo(string symbol)
        {
            symbol = symbol ?? "";
            lock (infoCache)
            {
                InstrumentInfo info;
                if (infoCache.TryGetValue(symbol, out info)) return info;
            }
            var api = Quote.Core;
            var i = new InstrumentInfo
            {
                TickSize = api.GetInstrumentInfo("TickSize", symbol),
                TradableTime = api.GetInstrumentInfo("TradableTime", symbol),
                Numerator = api.GetInstrumentInfo("Numerator", symbol),
                Denominator = api.GetInstrumentInfo("Denominator", symbol),
                PointValue = api.GetInstrumentInfo("PointValue", symbol),
                Currency = api.GetInstrumentInfo("Currency", symbol),
                Underlying = api.GetInstrumentInfo("Underlying", symbol),
                HotMonth = api.GetInstrumentInfo("HotMonth", symbol),
                HotMonth2 = api.GetInstrumentInfo("HotMonth2", symbol),
                SpreadType = api.GetInstrumentInfo("SpreadType", symbol),
                PositionEffect = api.GetInstrumentInfo("PositionEffect", symbol),
                SetPRIADJ = api.GetInstrumentInfo("SetPRIADJ", symbol),
                NewFormatOCT = api.GetInstrumentInfo("NewFormatOCT", symbol),
                SpecificOCT = api.GetInstrumentInfo("SpecificOCT", symbol),
                SettlementTime = api.GetInstrumentInfo("SettlementTime", symbol),
                TradableTimeInForce = api.GetInstrumentInfo("TradableTimeInForce", symbol),
                TradableOrderType = api.GetInstrumentInfo("TradableOrderType", symbol),
            };
            i.TickSizeList = ParseTickSize(i.TickSize);
            i.Underlying_F = GetUnderlying_F(symbol);
            if (i.TickSizeList.Count > 0)
                lock (infoCache) infoCache[symbol] = i;
            return i;
        }

        /// <summary>One field of the symbol master, by name or by number ("2" tick size, "3" tradable time, "5" denominator, "6" point value).</summary>
        public static string GetSingleInstrumentInfo(string key, string symbol)
        {
            return Quote.Core.GetInstrumentInfo(key, symbol);
        }

        /// <summary>The tick that applies at the price; 0 when the instrument has no tick table.</summary>
        public static decimal GetPriceTickSize(string symbol, decimal price)
        {
            var tiers = GetInstrumentInfo(symbol).TickSizeList;
            foreach (TickSize t in tiers)
                if (price < t.price) return t.value;
            return tiers.Count > 0 ? tiers[tiers.Count - 1].value : 0m;
        }

        /// <summary>The price moved by a number of ticks (negative: down), tier by tier.</summary>
        public static decimal GetPriceByTick(string symbol, decimal price, int ticks)
        {
            for (int n = 0; n < Math.Abs(ticks); n++)
            {
                if (ticks > 0) price += GetPriceTickSize(symbol, price);
                else
                {
                    decimal below = GetPriceTickSize(symbol, price);
                    decimal lower = GetPriceTickSize(symbol, price - below);
                    price -= Math.Min(below, lower);
                }
            }
            return price;
        }

        static int Decimals(decimal d)
        {
            d = d / 1.000000000000000000000000000000000m;
            string s = d.ToString(CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            return dot < 0 ? 0 : s.Length - dot - 1;
        }

        /// <summary>A price in trade form shown as the instrument shows it: "int num/den" for a fractional instrument, else with the decimals of its tick (its own, for a symbol without a tick table).</summary>
        public static string ConvertToDisplay(string symbol, long price)
        {
            if (price == long.MinValue) return "";
            decimal d = price / PriceScale;
            InstrumentInfo info = GetInstrumentInfo(symbol);
            if (info.DenominatorValue > 1) return ToFraction(d, info.DenominatorValue);
            decimal tick = GetPriceTickSize(symbol, Math.Abs(d));
            return d.ToString("F" + Decimals(tick > 0 ? tick : d), CultureInfo.InvariantCulture);
        }

        /// <summary>As <see cref="ConvertToDisplay(string,long)"/>; with useDigit, a decimal instrument shows the given number of decimals (0, Define.PRICE_TYPE.DISPLAY, as many as its tick has: the callers pass 0 where the tick size is not known).</summary>
        public static string ConvertToDisplay2(this string symbol, long price, bool useDigit = false, int digit = 0)
        {
            if (!useDigit || digit <= 0 || price == long.MinValue || GetInstrumentInfo(symbol).DenominatorValue > 1) return ConvertToDisplay(symbol, price);
            return (price / PriceScale).ToString("F" + Math.Max(0, digit), CultureInfo.InvariantCulture);
        }

        static string ToFraction(decimal d, int den)
        {
            string sign = d < 0 ? "-" : "";
            d = Math.Abs(d);
            decimal whole = Math.Floor(d);
            int num = (int)Math.Round((d - whole) * den);
            if (num == den) { whole++; num = 0; }
            return num == 0 ? sign + whole.ToString(CultureInfo.InvariantCulture) : sign + whole.ToString(CultureInfo.InvariantCulture) + " " + num + "/" + den;
        }

        /// <summary>A shown price ("117 16/32", "117.5", "1,050") in trade form; long.MinValue when it can't be read.</summary>
        public static long ConvertToTrade(string symbol, string text)
        {
            decimal d;
            return TryParsePrice(text, out d) ? (long)(d * PriceScale) : long.MinValue;
        }

        public static long ConvertToTrade(string symbol, decimal price)
        {
            return (long)(price * PriceScale);
        }

        static bool TryParsePrice(string text, out decimal value)
        {
            value = 0m;
            text = (text ?? "").Trim().Replace(",", "");
            if (text.Length == 0) return false;
            bool neg = text.StartsWith("-");
            if (neg) text = text.Substring(1).Trim();
            string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal whole = 0m, frac = 0m;
            string fraction = parts.Length == 2 ? parts[1] : parts[0].Contains("/") ? parts[0] : null;
            if (parts.Length == 2 || fraction == null)
                if (!decimal.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out whole)) return false;
            if (fraction != null)
            {
                string[] nd = fraction.Split('/');
                decimal n, dd;
                if (nd.Length != 2 || !decimal.TryParse(nd[0], NumberStyles.Number, CultureInfo.InvariantCulture, out n)
                    || !decimal.TryParse(nd[1], NumberStyles.Number, CultureInfo.InvariantCulture, out dd) || dd == 0) return false;
                frac = n / dd;
            }
            value = (whole + frac) * (neg ? -1 : 1);
            return true;
        }

        public static string GetSymbolName(string symbol)
        {
            symbol = symbol ?? "";
            lock (nameCache)
            {
                string n;
                if (nameCache.TryGetValue(symbol, out n)) return n;
            }
            string name = Quote.Core.GetSymbolName(symbol);
            if (name != "") lock (nameCache) nameCache[symbol] = name;
            return name;
        }

        public static void ClearAllCacheSymbolName()
        {
            lock (nameCache) nameCache.Clear();
            lock (infoCache) infoCache.Clear();
        }

        /// <summary>The name to show for a symbol: its name from the master, else the symbol itself.</summary>
        public static string GetProductShowName(string symbol)
        {
            string name = GetSymbolName(symbol);
            return name == "" ? symbol ?? "" : name;
        }

        /// <summary>The product code of a symbol ("TC.F.TWF.TXF.202601" gives "TXF").</summary>
        public static string GetProductShowName2(string symbol)
        {
            string[] p = (symbol ?? "").Split('.');
            return p.Length > 3 ? p[3] : symbol ?? "";
        }

        /// <summary>A short name: the product code with the month ("TXF 202601"), or the product alone.</summary>
        public static string GetProductShowName3(string symbol)
        {
            string[] p = (symbol ?? "").Split('.');
            if (p.Length > 4) return p[3] + " " + string.Join(" ", p.Skip(4));
            return GetProductShowName2(symbol);
        }

        /// <summary>The product key ("TC.F.TWF.TXF") and its name for a symbol or for a spread's first leg.</summary>
        public static void GetProductAndProductName(string symbol, string symbolA, string symbolB, string spreadType, string spreadTypeString, ref string productKey, ref string productName)
        {
            string s = string.IsNullOrEmpty(symbolA) ? symbol : symbolA;
            string[] p = (s ?? "").Split('.');
            productKey = p.Length > 4 ? string.Join(".", p.Take(4)) : s ?? "";
            productName = GetProductShowName2(s) + (string.IsNullOrEmpty(spreadTypeString) ? "" : " " + spreadTypeString);
        }

        public static string GetExpirationDate(string symbol) { return Quote.Core.GetExpirationDate(symbol); }

        public static string GetUnderlying(string symbol) { return Quote.Core.GetInstrumentInfo("Underlying", symbol); }

        /// <summary>The underlying future of a symbol: its underlying when that is a future, else the contract the symbol stands for (a hot-month alias gives its contract).</summary>
        public static string GetUnderlying_F(string symbol)
        {
            string u = GetUnderlying(symbol);
            if (u.StartsWith("TC.F.")) return u;
            string contract = Quote.Core.GetInstrumentInfo("Symbol", symbol);
            return contract == "" ? symbol ?? "" : contract;
        }

        public static string GetCurrencyExchangeRate(string pair) { return Quote.Core.GetCurrencyExchangeRate(pair); }

        /// <summary>The bond type the master gives the symbol; "" for a symbol that is not a bond.</summary>
        public static string GetBondsType(string symbol) { return Quote.Core.GetInstrumentInfo("BondsType", symbol); }

        /// <summary>Symbols found by code or name, each "symbol,name".</summary>
        public static List<string> SymbolLookup(int type, string text) { return Quote.SymbolLookup(Quote.Core, type, text); }

        /// <summary>Shows the first and last characters of an ID and masks the middle third.</summary>
        public static string MaskID(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length < 3) return id ?? "";
            int n = Math.Max(1, id.Length / 3);
            int start = (id.Length - n) / 2;
            return id.Substring(0, start) + new string('*', n) + id.Substring(start + n);
        }

        public static bool IsTextAllowed_PosInt(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }
    }
}
