// Stand-in for the local trading core's quote side, which the quote COM client (GarviRex) talks to:
// the symbol master, the classification tree and the quotes come from the data files in
// GarviRexData/ beside the assembly (Instruments.csv, Classifications.txt, Ticks.csv); the ticks
// are played back in a loop, one per symbol each second, to the LormeLinAPIEx instances that
// subscribed, and to the trade side (TCoreSim.Quotes) for its touch orders and quote alerts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace GarviRex
{
    /// <summary>
    /// Reads the master, tree and tick files once on first use, under one lock. Builds a quote per
    /// instrument, with prices as longs scaled by 10^10 and long.MinValue meaning none, maps
    /// hot-month aliases to contracts and seeds TCoreSim.Quotes. Attach starts a one-second timer.
    /// Its Step advances each symbol's tick cursor, wrapping at the end, applies and records the
    /// tick, and calls Publish on attached clients for that symbol and for options whose underlying
    /// ticked. Bars, trades and volume by price are rebuilt from played ticks. Greeks use
    /// Black-Scholes at rate zero with bisected volatility, or a Position grid from a custom
    /// setting.
    /// </summary>
    internal static class QuoteCore
    {
        internal const decimal Scale = 10000000000m;

        internal class Tick { public int Time; public long Price, Bid, Ask; public int Qty, BidVolume, AskVolume; }

        internal class Node
        {
            public string Code, Name;
            public readonly List<Node> Children = new List<Node>();
            public Node Child(string code) { return Children.FirstOrDefault(c => c.Code == code); }
        }

        static readonly object sync = new object();
        static bool loaded;
        static Timer timer;
        static List<string> columns = new List<string>();
        internal static readonly Dictionary<string, Dictionary<string, string>> Instruments = new Dictionary<string, Dictionary<string, string>>();
        internal static readonly Node Root = new Node();
        static readonly Dictionary<string, List<Tick>> ticks = new Dictionary<string, List<Tick>>();
        static readonly Dictionary<string, int> tickPos = new Dictionary<string, int>();
        static readonly Dictionary<string, QuoteFields> quotes = new Dictionary<string, QuoteFields>();
        static readonly Dictionary<string, List<Tick>> played = new Dictionary<string, List<Tick>>();
        static readonly List<LormeLinAPIEx> clients = new List<LormeLinAPIEx>();
        // hot-month aliases ("TC.F.TWF.TXF.HOT") -> the first contract of the master that names it
        static readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        /// <summary>The folder of the data files: GARVIREX_DATA if set, else GarviRexData beside the assembly.</summary>
        internal static string DataDir
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("GARVIREX_DATA");
                return string.IsNullOrEmpty(d) ? Path.Combine(AppContext.BaseDirectory, "GarviRexData") : d;
            }
        }

        internal static void Load()
        {
            lock (sync)
            {
                if (loaded) return;
                loaded = true;
                string dir = DataDir;
                string[] lines = ReadLines(Path.Combine(dir, "Instruments.csv"));
                if (lines.Length > 0)
                {
                    columns = lines[0].Split(',').ToList();
                    foreach (string line in lines.Skip(1))
                    {
                        string[] cells = line.Split(',');
                        var row = new Dictionary<string, string>();
                        for (int i = 0; i < columns.Count; i++) row[columns[i]] = i < cells.Length ? cells[i] : "";
                        Instruments[row["Symbol"]] = row;
                    }
                }
                foreach (string line in ReadLines(Path.Combine(dir, "Classifications.txt")))
                {
                    Node node = Root;
                    foreach (string level in line.Split('|'))
                    {
                        string[] cn = level.Split(new[] { ',' }, 2);
                        Node next = node.Child(cn[0]);
                        if (next == null) { next = new Node { Code = cn[0], Name = cn.Length > 1 ? cn[1] : cn[0] }; node.Children.Add(next); }
                        node = next;
                    }
                }
                foreach (string line in ReadLines(Path.Combine(dir, "Ticks.csv")).Skip(1))
                {
                    string[] c = line.Split(',');
                    List<Tick> list;
                    if (!ticks.TryGetValue(c[0], out list)) ticks[c[0]] = list = new List<Tick>();
                    list.Add(new Tick
                    {
                        Time = int.Parse(c[1]), Price = ToLong(c[2]), Qty = int.Parse(c[3]),
                        Bid = ToLong(c[4]), BidVolume = int.Parse(c[5]), Ask = ToLong(c[6]), AskVolume = int.Parse(c[7])
                    });
                }
                foreach (var kv in Instruments)
                {
                    quotes[kv.Key] = NewQuote(kv.Key, kv.Value);
                    string hot = kv.Value["HotMonth"];
                    if (hot != "" && !Instruments.ContainsKey(hot) && !aliases.ContainsKey(hot)) aliases[hot] = kv.Key;
                }
                // The trade side prices orders from the quotes and tick ladders too, and takes the symbols' currencies and order types from the master (TCoreSim.Quotes).
                foreach (string symbol in Instruments.Keys.Concat(aliases.Keys))
                {
                    long reference = quotes[Resolve(symbol)].ReferencePrice;
                    TCoreSim.Quotes.Seed(symbol, reference == long.MinValue ? (decimal?)null : reference / Scale, Field("TickSize", symbol), Instruments[Resolve(symbol)]);
                }
            }
        }

        internal static string[] CurrencyLines() { return ReadLines(Path.Combine(DataDir, "Currencies.csv")); }

        static string[] ReadLines(string path)
        {
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToArray() : new string[0];
        }

        internal static long ToLong(string s)
        {
            decimal d;
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? (long)(d * Scale) : long.MinValue;
        }

        static int Today { get { return int.Parse(DateTime.UtcNow.ToString("yyyyMMdd")); } }

        static QuoteFields NewQuote(string symbol, Dictionary<string, string> row)
        {
            int type;
            int.TryParse(row["SecurityType"], out type);
            QuoteFields q;
            if (type == (int)ESecurityType.emTOption)
            {
                var o = new QuoteDataOption { CallPut = row["CallPut"], StrikePrice = ToLong(row["StrikePrice"]), Underlying = row["Underlying"], Future = row["Underlying"], TradeSymbol = symbol };
                q = o;
            }
            else if (type == (int)ESecurityType.emTStock) q = new QuoteDataStock();
            else q = new QuoteDataFuture();
            q.Symbol = symbol;
            q.SecurityType = type;
            q.SecurityName = row["Name"];
            q.Exchange = row["Exchange"];
            q.Security = row["Security"];
            q.Month = row["Month"];
            q.TradeDate = Today;
            q.ReferencePrice = q.YClosedPrice = ToLong(row["ReferencePrice"]);
            q.UpperLimitPrice = ToLong(row["UpperLimitPrice"]);
            q.LowerLimitPrice = ToLong(row["LowerLimitPrice"]);
            int yv;
            int.TryParse(row["YTradeVolume"], out yv);
            q.YTradeVolume = yv;
            q.Strings["1"] = q.SecurityName;
            return q;
        }

        /// <summary>The contract a symbol stands for: itself, or the contract of a hot-month alias; null when unknown.</summary>
        internal static string Resolve(string symbol)
        {
            Load();
            string contract;
            if (symbol == null) return null;
            return Instruments.ContainsKey(symbol) ? symbol : aliases.TryGetValue(symbol, out contract) ? contract : null;
        }

        /// <summary>A field of the symbol master: by column name, or by column number ("2" is TickSize).</summary>
        internal static string Field(string key, string symbol)
        {
            Dictionary<string, string> row;
            symbol = Resolve(symbol);
            if (symbol == null || !Instruments.TryGetValue(symbol, out row)) return "";
            int index;
            if (int.TryParse(key, out index)) key = index >= 0 && index < columns.Count ? columns[index] : "";
            string v;
            return row.TryGetValue(key, out v) ? v : "";
        }

        /// <summary>A copy of the symbol's quote, carrying the symbol as asked (a hot-month alias stays the alias).</summary>
        internal static QuoteFields Snapshot(string symbol)
        {
            string contract = Resolve(symbol);
            lock (sync)
            {
                QuoteFields q;
                if (contract == null || !quotes.TryGetValue(contract, out q)) return null;
                q = q.Copy();
                q.Symbol = symbol;
                return q;
            }
        }

        internal static List<Tick> Played(string symbol)
        {
            lock (sync)
            {
                List<Tick> l;
                return played.TryGetValue(symbol, out l) ? l.ToList() : new List<Tick>();
            }
        }

        internal static void Attach(LormeLinAPIEx api)
        {
            Load();
            lock (sync)
            {
                if (!clients.Contains(api)) clients.Add(api);
                if (timer == null) timer = new Timer(_ => Step(), null, 1000, 1000);
            }
        }

        internal static void Detach(LormeLinAPIEx api)
        {
            lock (sync) clients.Remove(api);
        }

        /// <summary>Plays the next tick of each symbol into its quote and sends it to the subscribers.</summary>
        static void Step()
        {
            var changed = new List<string>();
            List<string> ticked;
            LormeLinAPIEx[] targets;
            lock (sync)
            {
                foreach (var kv in ticks)
                {
                    QuoteFields q;
                    if (!quotes.TryGetValue(kv.Key, out q)) continue;
                    int pos;
                    tickPos.TryGetValue(kv.Key, out pos);
                    if (pos >= kv.Value.Count) pos = 0; // the day's ticks are played again from the start
                    tickPos[kv.Key] = pos + 1;
                    Tick t = kv.Value[pos];
                    List<Tick> p;
                    if (!played.TryGetValue(kv.Key, out p)) played[kv.Key] = p = new List<Tick>();
                    p.Add(t);
                    Apply(q, t);
                    changed.Add(kv.Key);
                }
                targets = clients.ToArray();
                ticked = changed.ToList();
                // an option's Greeks follow its underlying too
                changed.AddRange(Instruments.Values.Where(r => changed.Contains(r["Underlying"]) && !changed.Contains(r["Symbol"])).Select(r => r["Symbol"]).ToList());
            }
            foreach (string symbol in changed)
                foreach (LormeLinAPIEx api in targets)
                    api.Publish(symbol);
            // Each tick also reaches the trade side, under the contract and its hot-month aliases,
            // for the triggers of touch orders and quote alerts.
            foreach (string contract in ticked)
            {
                QuoteFields q;
                lock (sync) q = quotes[contract].Copy();
                foreach (string symbol in new[] { contract }.Concat(aliases.Where(a => a.Value == contract).Select(a => a.Key)))
                    TCoreSim.Quotes.Tick(symbol, q.TradingPrice / Scale, q.Bid == long.MinValue ? 0 : q.Bid / Scale, q.Ask == long.MinValue ? 0 : q.Ask / Scale, q.TradeQuantity, q.TradeVolume);
            }
        }

        static void Apply(QuoteFields q, Tick t)
        {
            q.FlagOfBuySell = t.Price >= t.Ask ? 1 : t.Price <= t.Bid ? 2 : 0;
            q.TradingPrice = t.Price;
            if (q.OpeningPrice == long.MinValue) q.OpeningPrice = t.Price;
            q.HighPrice = q.HighPrice == long.MinValue ? t.Price : Math.Max(q.HighPrice, t.Price);
            q.LowPrice = q.LowPrice == long.MinValue ? t.Price : Math.Min(q.LowPrice, t.Price);
            q.Change = q.ReferencePrice == long.MinValue ? long.MinValue : t.Price - q.ReferencePrice;
            q.TradeQuantity = t.Qty;
            q.TradeVolume += t.Qty;
            q.FilledTime = q.PreciseTime = t.Time;
            q.Bid = q.Bid1 = q.BestBid = t.Bid;
            q.Ask = q.Ask1 = q.BestAsk = t.Ask;
            q.BidVolume = q.BidVolume1 = q.BestBidVolume = t.BidVolume;
            q.AskVolume = q.AskVolume1 = q.BestAskVolume = t.AskVolume;
            q.Values[70] = t.Bid; q.Values[71] = t.BidVolume; q.Values[72] = t.Ask; q.Values[73] = t.AskVolume;
        }

        /// <summary>Minute bars (data type 4) or the day's bar (5) of the ticks played so far.</summary>
        internal static TechanicalAnalysis Bars(string symbol, int dataType, long start, long end)
        {
            string contract = Resolve(symbol) ?? symbol;
            var ta = new TechanicalAnalysis { Symbol = symbol, DataType = dataType, StartTime = (int)start, EndTime = (int)end };
            TechanicalAnalysisItem bar = null;
            long last = long.MinValue;
            foreach (Tick t in Played(contract))
            {
                int minute = dataType == (int)EQuoteType.emDayTechanicalAnalysis ? 0 : t.Time / 100 * 100;
                if (bar == null || bar.Time != minute)
                {
                    bar = new TechanicalAnalysisItem { ItemIndex = ta.Items.Count, Date = Today, Time = minute, Open = t.Price, High = t.Price, Low = t.Price };
                    ta.Items.Add(bar);
                }
                bar.High = Math.Max(bar.High, t.Price);
                bar.Low = Math.Min(bar.Low, t.Price);
                bar.Close = t.Price;
                bar.Volume += t.Qty;
                if (last != long.MinValue && t.Price > last) { bar.UpTick++; bar.UpVolume += t.Qty; }
                else if (last != long.MinValue && t.Price < last) { bar.DownTick++; bar.DownVolume += t.Qty; }
                else bar.UnchVolume += t.Qty;
                last = t.Price;
            }
            return ta;
        }

        static double Last(QuoteFields q)
        {
            long p = q.TradingPrice != long.MinValue ? q.TradingPrice : q.ReferencePrice;
            return p == long.MinValue ? double.NaN : (double)(p / Scale);
        }

        static double Cdf(double x) { return 0.5 * (1 + Erf(x / Math.Sqrt(2))); }

        static double Erf(double x)
        {
            // Abramowitz-Stegun 7.1.26
            double t = 1 / (1 + 0.3275911 * Math.Abs(x));
            double y = 1 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
            return x >= 0 ? y : -y;
        }

        static double BlackScholes(bool call, double s, double k, double t, double v, out double d1)
        {
            d1 = (Math.Log(s / k) + v * v / 2 * t) / (v * Math.Sqrt(t));
            double d2 = d1 - v * Math.Sqrt(t);
            return call ? s * Cdf(d1) - k * Cdf(d2) : k * Cdf(-d2) - s * Cdf(-d1);
        }

        /// <summary>
        /// Black-Scholes Greeks of an option (rate 0) from its last price and its underlying's, the
        /// volatility implied by the option's price; null when a price is missing. Scaled by 10^10,
        /// volatility and delta in percent.
        /// </summary>
        internal static OptionGreeks Greeks(string symbol)
        {
            Dictionary<string, string> row;
            QuoteFields q, u;
            string contract = Resolve(symbol);
            lock (sync)
            {
                if (contract == null || !Instruments.TryGetValue(contract, out row) || !quotes.TryGetValue(contract, out q) || !quotes.TryGetValue(row["Underlying"], out u)) return null;
            }
            double price = Last(q), s = Last(u), k = (double)(ToLong(row["StrikePrice"]) / Scale);
            DateTime expiry;
            if (double.IsNaN(price) || double.IsNaN(s) || !DateTime.TryParseExact(row["ExpirationDate"], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry)) return null;
            double t = Math.Max(1, (expiry - DateTime.UtcNow.Date).TotalDays) / 365.0, d1;
            bool call = row["CallPut"] == "C";
            double lo = 0.001, hi = 5;
            for (int i = 0; i < 100; i++)
            {
                double mid = (lo + hi) / 2;
                if (BlackScholes(call, s, k, t, mid, out d1) > price) hi = mid; else lo = mid;
            }
            double v = (lo + hi) / 2, theo = BlackScholes(call, s, k, t, v, out d1);
            double pdf = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI), d2 = d1 - v * Math.Sqrt(t);
            double intrinsic = Math.Max(0, call ? s - k : k - s);
            Func<double, long> scaled = x => (long)((decimal)x * Scale);
            return new OptionGreeks
            {
                Symbol = symbol, TheoVal = scaled(theo), IntVal = scaled(intrinsic), ExtVal = scaled(price - intrinsic), ImpVol = scaled(v * 100),
                Delta = scaled((call ? Cdf(d1) : Cdf(d1) - 1) * 100), Gamma = scaled(pdf / (s * v * Math.Sqrt(t))), Vega = scaled(s * pdf * Math.Sqrt(t) / 100),
                Theta = scaled(-s * pdf * v / (2 * Math.Sqrt(t)) / 365), Rho = scaled((call ? k * t * Cdf(d2) : -k * t * Cdf(-d2)) / 100)
            };
        }

        static readonly Dictionary<string, JsonElement> customGreeks = new Dictionary<string, JsonElement>();

        /// <summary>A custom Greeks request (QuoteAdvAPI.SetCustomGreeksSetting), kept by its GreeksType.</summary>
        internal static void SetCustomGreeks(string setting)
        {
            try
            {
                JsonElement e = JsonDocument.Parse(setting).RootElement;
                lock (sync) customGreeks[e.GetProperty("GreeksType").GetString() ?? ""] = e;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The Greeks a subscription of the Greeks type gets: a position analysis where the type asks for one.</summary>
        internal static OptionGreeks Greeks(string symbol, string greeksType)
        {
            JsonElement setting;
            lock (sync)
                if (!customGreeks.TryGetValue(greeksType ?? "", out setting)) return Greeks(symbol);
            JsonElement func;
            return setting.TryGetProperty("RequestFunc", out func) && func.GetString() == "Position" ? Position(symbol, setting) : Greeks(symbol);
        }

        static double Num(JsonElement e, string name)
        {
            JsonElement v;
            double d;
            if (!e.TryGetProperty(name, out v)) return 0;
            return v.ValueKind == JsonValueKind.Number ? v.GetDouble() : double.TryParse(v.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        static DateTime Day(JsonElement e, string name, DateTime otherwise)
        {
            JsonElement v;
            DateTime d;
            return e.TryGetProperty(name, out v) && DateTime.TryParseExact(v.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : otherwise;
        }

        /// <summary>
        /// A position analysis (RequestFunc "Position"): the underlying at TargetPrice moved by the
        /// gaps 0, +Interval, -Interval, +2 Interval ... to Count each side (percent), volatility IV
        /// plus ChgIV (percent; IV 0: the option's own), valued at CurrentDate and EndDate. Block b
        /// holds at 10b+1..5 delta (x100), gamma, vega, theta and rho, 10b+6 the PnL now against the
        /// last price, 10b+8 the underlying, 10b+9 the PnL at EndDate, and at 3000+10b+1..5 charm,
        /// vanna, vomma, speed and zomma; 10b+8 is 0 after the last block. Scaled by 10^10.
        /// </summary>
        static OptionGreeks Position(string symbol, JsonElement setting)
        {
            Dictionary<string, string> row;
            QuoteFields q;
            string contract = Resolve(symbol);
            lock (sync)
            {
                if (contract == null || !Instruments.TryGetValue(contract, out row) || !quotes.TryGetValue(contract, out q)) return null;
            }
            double price = Last(q), target = Num(setting, "TargetPrice"), interval = Num(setting, "Interval"), v = (Num(setting, "IV") + Num(setting, "ChgIV")) / 100;
            int count = (int)Num(setting, "Count");
            bool option = row["SecurityType"] == "3", call = row["CallPut"] == "C";
            if (option && Num(setting, "IV") <= 0)
            {
                OptionGreeks own = Greeks(symbol);
                if (own == null) return null;
                v = (double)(own.ImpVol / Scale) / 100 + Num(setting, "ChgIV") / 100;
            }
            double k = option ? (double)(ToLong(row["StrikePrice"]) / Scale) : 0;
            DateTime expiry;
            if (!DateTime.TryParseExact(row["ExpirationDate"], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry)) expiry = DateTime.UtcNow.Date;
            double tNow = Math.Max(1, (expiry - Day(setting, "CurrentDate", DateTime.UtcNow.Date)).TotalDays) / 365.0;
            double tEnd = Math.Max(1, (expiry - Day(setting, "EndDate", DateTime.UtcNow.Date)).TotalDays) / 365.0;
            Func<double, long> scaled = x => (long)((decimal)x * Scale);
            var g = new OptionGreeks { Symbol = symbol };
            for (int b = 0; b <= 2 * count; b++)
            {
                double gap = (b + 1) / 2 * interval * (b % 2 == 1 ? 1 : -1), s = target * (1 + gap / 100), d1 = 0, d1End;
                double now = option ? BlackScholes(call, s, k, tNow, v, out d1) : s, later = option ? BlackScholes(call, s, k, tEnd, v, out d1End) : s;
                int at = 10 * b;
                g.Values[at + 1] = scaled(option ? (call ? Cdf(d1) : Cdf(d1) - 1) * 100 : 100);
                if (option)
                {
                    double sq = Math.Sqrt(tNow), d2 = d1 - v * sq, pdf = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI), gamma = pdf / (s * v * sq);
                    g.Values[at + 2] = scaled(gamma);
                    g.Values[at + 3] = scaled(s * pdf * sq / 100);
                    g.Values[at + 4] = scaled(-s * pdf * v / (2 * sq) / 365);
                    g.Values[at + 5] = scaled((call ? k * tNow * Cdf(d2) : -k * tNow * Cdf(-d2)) / 100);
                    g.Values[3000 + at + 1] = scaled(pdf * d2 / (2 * tNow));
                    g.Values[3000 + at + 2] = scaled(-pdf * d2 / v);
                    g.Values[3000 + at + 3] = scaled(s * pdf * sq * d1 * d2 / v);
                    g.Values[3000 + at + 4] = scaled(-gamma / s * (d1 / (v * sq) + 1));
                    g.Values[3000 + at + 5] = scaled(gamma * (d1 * d2 - 1) / v);
                }
                g.Values[at + 6] = scaled(now - price);
                g.Values[at + 8] = scaled(s);
                g.Values[at + 9] = scaled(later - price);
            }
            g.Values[10 * (2 * count + 1) + 8] = 0;
            return g;
        }

        internal static TimeAndSales Trades(string symbol, long start, long end)
        {
            var ts = new TimeAndSales { Symbol = symbol, StartTime = (int)start, EndTime = (int)end };
            long volume = 0;
            foreach (Tick t in Played(Resolve(symbol) ?? symbol))
            {
                volume += t.Qty;
                ts.Items.Add(new TimeAndSalesItem { ItemIndex = ts.Items.Count, Date = Today, FilledTime = t.Time, TradingPrice = t.Price, Bid = t.Bid, Ask = t.Ask, TradeQuantity = t.Qty, TradeVolume = volume });
            }
            return ts;
        }

        internal static PriceByVolume Volumes(string symbol, long start, long end)
        {
            var pv = new PriceByVolume { Symbol = symbol, StartTime = (int)start, EndTime = (int)end };
            foreach (var g in Played(Resolve(symbol) ?? symbol).GroupBy(t => t.Price).OrderByDescending(g => g.Key))
                pv.Today.Rows.Add(new[] { g.Key, g.Sum(t => (long)t.Qty), g.Where(t => t.Price >= t.Ask).Sum(t => (long)t.Qty), g.Where(t => t.Price <= t.Bid).Sum(t => (long)t.Qty) });
            return pv;
        }
    }
}
