// Stand-in for the local trading core's trade side (the server behind the trade COM clients):
// trading accounts, the order book (touch, stop and two-leg orders triggered by the quote ticks, the
// follow-up orders of an order group armed by its first order's fill), fills at the order price,
// positions, closed positions, option exercises, margin and the accounts' passwords, kept in this
// process and shared by every trade client stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace TCoreSim
{
    public class SimAccount
    {
        public string BrokerID, Account, AccountName, AccountType, BrokerName, LoginID;
        /// <summary>The exchanges the account may trade on, ':'-joined ("TWF:CBOT").</summary>
        public string OrderExchange = "";
        public decimal Cash;
        public int Status = 2;
        public string Mask => BrokerID + "-" + Account;
    }

    public class SimOrder
    {
        public string ReportID, OrderID, BrokerID, Account, Symbol, ExecTypeText = "", UserKey1 = "", UserKey2 = "", UserKey3 = "", Strategy = "", TouchCondition = "";
        /// <summary>A touch order's trigger: the symbol, field and price (trade form) it waits for, and its extra commands.</summary>
        public string ContingentSymbol = "", TouchPrice = "", ExtCommands = "";
        public int TouchField;
        /// <summary>A two-leg order's legs and their sides; Symbol is then the two-leg symbol ("TC.O2.TWF.TXO.202703.C.23000^TXO.202703.C.23100").</summary>
        public string SymbolA = "", SymbolB = "";
        public int Side1, Side2, NumberOfRetries;
        /// <summary>The price and stop price as sent, when not a number a price expression (Quotes.Price: "LAST+n", "ASK+2T", "FILLED-5T").</summary>
        public string PriceText = "", StopText = "";
        /// <summary>An order group ("OTOCOID=...", see Settle): its first order's fill arms the others, priced from that fill; in an OTOCO group the fill of one of the others cancels the rest.</summary>
        public string GroupID = "";
        public int GroupType;
        /// <summary>Waiting: a touch, stop or two-leg order whose trigger has not fired; AfterFill: a group's order that waits for the first order's fill; Off: its trigger is not watched (ChangeOrderAction).</summary>
        public bool Waiting, AfterFill, Off;
        /// <summary>The price the trigger met; the prices the market gave (an order without a price, or the legs of a two-leg order).</summary>
        public decimal TriggeredPrice, PriceA, PriceB;
        public int Side, OrderType, TimeInForce, PositionEffect, DayTrade, OrderQty, OriginalQty, CumQty, LeavesQty, ExecType, ErrorCode, TransactDate, TransactTime;
        public decimal Price, StopPrice, AvgPrice;
        public readonly List<string> FillIDs = new List<string>();
        public string Mask => BrokerID + "-" + Account;
    }

    /// <summary>A fill; its id is the order's report id and the fill's index ("R00000001-0"). OpenClose is "CLOSE" when it closed a position, else "OPEN"; Profit is what the closing made.</summary>
    public class SimFill
    {
        public string ReportID, OrderID, BrokerID, Account, Symbol, UserKey1, UserKey2, OpenClose;
        public int Side, PositionEffect, Qty, TransactDate, TransactTime;
        public decimal Price, Profit;
    }

    public class SimPosition
    {
        public string BrokerID, Account, Symbol;
        public int LongQty, ShortQty, BuyQty, SellQty;
        public decimal LongAvg, ShortAvg, LastPrice, Realized;
        /// <summary>Raised on every fill of the position; the clients give it as its update ids (RtUptID, GreeksUptID).</summary>
        public int UpdateID;
        /// <summary>What the open holdings make at the last price.</summary>
        public decimal Unrealized => (LastPrice - LongAvg) * LongQty + (ShortAvg - LastPrice) * ShortQty;
        /// <summary>The margin taken on the holdings' notional (MarginRate of TCoreSim.ini).</summary>
        public decimal Margin => (LongQty + ShortQty) * LastPrice * decimal.Parse(Settings.Get("MarginRate", "0.1"), CultureInfo.InvariantCulture);
    }

    public class SimClosed
    {
        public string BrokerID, Account, Symbol, OrderID;
        public int Side, Qty, OpenDate, TransactDate, TransactTime;
        public decimal OpenPrice, ClosePrice, Profit;
    }

    public class SimMargin
    {
        public decimal Beginning, Realized, Unrealized, Margin;
        public decimal Ending => Beginning + Realized;
        public decimal Equity => Ending + Unrealized;
        public decimal Excess => Equity - Margin;
    }

    /// <summary>An exercise of a long option holding; Value is what one unit was settled at (its intrinsic value).</summary>
    public class SimExercise
    {
        public string RequestID, BrokerID, Account, Symbol;
        public int Volume, InsertDate, InsertTime;
        public decimal Value;
    }

    public enum TradeChange { Order, Fill, Positions, Exercise }

    /// <summary>
    /// The core's book. New orders are accepted (or rejected for an unknown account or a
    /// quantity below one) and work until filled, cancelled or replaced; Fill fills them at the
    /// order's own price (the market's when it has none, from the quotes the quote side feeds in,
    /// TCoreSim.Quotes); touch and two-leg orders first wait for their trigger (Touch). Settings:
    /// FillAtOnce=1 fills each accepted order in full at once, MarginRate is the margin taken on
    /// the notional of open positions, Account lines add accounts
    /// (BrokerID,Account,Name,Type,Cash[,OrderExchange]).
    /// </summary>
    public static class TradeCore
    {
        public static readonly object Sync = new object();
        public static event Action<TradeChange, string> Changed;

        private static readonly List<SimAccount> accounts = new List<SimAccount>();
        private static readonly List<SimOrder> orders = new List<SimOrder>();
        private static readonly Dictionary<string, SimFill> fills = new Dictionary<string, SimFill>();
        private static readonly List<SimPosition> positions = new List<SimPosition>();
        private static readonly List<SimClosed> closed = new List<SimClosed>();
        private static readonly List<SimExercise> exercises = new List<SimExercise>();
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private static int sequence;
        private static bool loaded;

        /// <summary>True when the settings' Host is this machine (the core runs in this process).</summary>
        public static bool HostIsLocal()
        {
            string host = Settings.Get("Host", "127.0.0.1");
            if (host == "." || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            return IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip);
        }

        public static List<SimAccount> Accounts() { lock (Sync) { Load(); return accounts.ToList(); } }

        public static SimAccount FindAccount(string mask)
        {
            lock (Sync) { Load(); return accounts.FirstOrDefault(a => a.Mask == mask || a.Account == mask); }
        }

        public static SimOrder FindOrder(string reportID) { lock (Sync) return orders.FirstOrDefault(o => o.ReportID == reportID); }

        public static SimFill FindFill(string reportID) { lock (Sync) return fills.TryGetValue(reportID ?? "", out var f) ? f : null; }

        /// <summary>The fills of an account ("BrokerID-Account"), oldest first.</summary>
        public static List<SimFill> Fills(string mask) { lock (Sync) return orders.Where(o => o.Mask == mask).SelectMany(o => o.FillIDs).Select(id => fills[id]).OrderBy(f => f.TransactDate).ThenBy(f => f.TransactTime).ToList(); }

        public static List<SimOrder> Orders() { lock (Sync) return orders.ToList(); }

        public static List<SimPosition> Positions(string mask)
        {
            lock (Sync) return positions.Where(p => p.BrokerID + "-" + p.Account == mask && (p.LongQty != 0 || p.ShortQty != 0)).ToList();
        }

        public static List<SimClosed> ClosedPositions(string mask)
        {
            lock (Sync) return closed.Where(c => c.BrokerID + "-" + c.Account == mask).ToList();
        }

        public static SimMargin Margin(string mask)
        {
            lock (Sync)
            {
                var acc = FindAccount(mask);
                var m = new SimMargin { Beginning = acc?.Cash ?? 0 };
                foreach (var p in positions.Where(p => p.BrokerID + "-" + p.Account == mask))
                {
                    m.Realized += p.Realized;
                    m.Unrealized += p.Unrealized;
                    m.Margin += p.Margin;
                }
                return m;
            }
        }

        /// <summary>
        /// Books a new order; it comes back rejected (ExecType 8) when the account is unknown or the
        /// quantity is below one. An order priced from its group's fill ("FILLED-5T") waits for the
        /// group's first order to be filled; then (or at once) it is armed (Arm): a touch, stop or
        /// two-leg order waits for its trigger (Touch), the others go to the market; an order without
        /// a price takes the market's.
        /// </summary>
        public static SimOrder NewOrder(SimOrder order)
        {
            SimOrder first = null;
            lock (Sync)
            {
                Load();
                sequence++;
                order.ReportID = "R" + sequence.ToString("D8");
                order.OrderID = "O" + sequence.ToString("D8");
                order.OriginalQty = order.OrderQty;
                Stamp(order);
                if (FindAccount(order.Mask) == null || order.OrderQty < 1)
                {
                    // The error codes are the simulated broker's (ErrCode_SIM.ini): -1 unknown account, -2 quantity below one.
                    order.ExecType = 8; order.ErrorCode = FindAccount(order.Mask) == null ? -1 : -2; order.LeavesQty = 0;
                    order.ExecTypeText = FindAccount(order.Mask) == null ? "account not found" : "quantity below one";
                }
                else
                {
                    order.ExecType = 0; order.LeavesQty = order.OrderQty;
                    first = order.GroupID == "" ? null : orders.FirstOrDefault(o => Key(o.GroupID) == Key(order.GroupID));
                    order.AfterFill = FromFill(order);
                    if (order.AfterFill) { order.Waiting = true; order.ExecTypeText = "waiting for fill"; }
                }
                orders.Add(order);
            }
            if (order.AfterFill && first != null && first.CumQty > 0 && first.LeavesQty == 0) Arm(order, first.AvgPrice);
            else if (order.ExecType == 0 && !order.AfterFill) Arm(order, null);
            Changed?.Invoke(TradeChange.Order, order.ReportID);
            if (order.ExecType == 0 && !order.Waiting) ToMarket(order);
            return order;
        }

        private static bool FromFill(SimOrder o) => new[] { o.PriceText, o.StopText, o.TouchPrice }.Any(t => t.TrimStart().StartsWith("FILLED", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Sets an order's trigger: its price expressions on the fill given (FILLED), a stop price
        /// sent as an expression on the quotes; it then waits when it is a touch order (a touch
        /// condition or value, on its contingent symbol, its legs or its own symbol), a stop order (a
        /// stop price) or a two-leg order with a condition.
        /// </summary>
        private static void Arm(SimOrder o, decimal? filled)
        {
            lock (Sync)
            {
                if (filled != null && FromFill(o))
                {
                    o.Price = o.PriceText.ToUpperInvariant().Contains("FILLED") ? Quotes.Price(o.Symbol, o.PriceText, o.Side, filled) ?? 0 : o.Price;
                    if (o.TouchPrice.ToUpperInvariant().Contains("FILLED"))
                        o.TouchPrice = ((long)((Quotes.Price(o.Symbol, o.TouchPrice, o.Side, filled) ?? 0) * 10000000000m)).ToString(CultureInfo.InvariantCulture);
                }
                if (o.StopPrice == 0 && o.StopText != "") o.StopPrice = Quotes.Price(o.Symbol, o.StopText, o.Side, filled) ?? 0;
                // A touch value sent without a condition fires when the price comes to it: from above at or below it, from below at or above it.
                decimal? touch = Quotes.TouchValue(o.TouchField, o.TouchPrice);
                SimQuote q = Quotes.Get(o.ContingentSymbol != "" ? o.ContingentSymbol : o.Symbol);
                if (Condition(o) == 0 && o.StopPrice == 0 && o.SymbolB == "" && touch > 0 && q != null) o.TouchCondition = q.Field(o.TouchField) > touch ? "4" : "2";
                o.AfterFill = false;
                o.Waiting = (Condition(o) != 0 && (o.ContingentSymbol != "" || o.SymbolB != "" || o.TouchPrice != "")) || (Condition(o) == 0 && o.StopPrice != 0);
                o.ExecTypeText = o.Waiting ? "waiting for trigger" : "";
                if (filled != null) Stamp(o);
            }
        }

        /// <summary>Turns the trigger of a waiting order on (action 1) or off (2); false for an order that waits for none.</summary>
        public static bool SetAction(string reportID, int action)
        {
            lock (Sync)
            {
                var o = FindOrder(reportID);
                if (o == null || !o.Waiting || o.LeavesQty <= 0 || (action != 1 && action != 2)) return false;
                o.Off = action == 2;
                o.ExecTypeText = o.Off ? "trigger off" : "waiting for trigger";
                Stamp(o);
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            return true;
        }

        /// <summary>
        /// A new tick of symbol (Quotes.Tick): positions in it are valued at its last price, and
        /// waiting orders whose trigger it meets go to the market - a touch order when its field
        /// (1 last, 2 bid, 3 ask, 4 tick quantity, 5 volume) meets its condition against its touch
        /// value, a two-leg order when its legs' price (Combo) does, a stop order when the last
        /// price reaches its stop price (a buy at or above it, a sell at or below it).
        /// </summary>
        public static void Touch(string symbol)
        {
            var due = new List<SimOrder>();
            lock (Sync)
            {
                SimQuote q = Quotes.Get(symbol);
                foreach (var p in positions.Where(x => x.Symbol == symbol)) p.LastPrice = q.Last;
                foreach (var o in orders.Where(x => x.Waiting && !x.AfterFill && !x.Off && x.LeavesQty > 0 && (x.ContingentSymbol == symbol || x.SymbolA == symbol || x.SymbolB == symbol || (x.ContingentSymbol == "" && x.Symbol == symbol))))
                {
                    decimal? target = Condition(o) == 0 ? o.StopPrice : Quotes.TouchValue(o.TouchField, o.TouchPrice);
                    decimal? value = Condition(o) == 0 ? q.Last : o.SymbolB != "" ? Combo(o) : q.Field(o.TouchField);
                    int condition = Condition(o) != 0 ? Condition(o) : o.Side == 1 ? 2 : 4;
                    if (target == null || value == null || !Quotes.Meets(value.Value, condition, target.Value)) continue;
                    o.Waiting = false; o.TriggeredPrice = value.Value; o.ExecTypeText = "triggered"; Stamp(o);
                    due.Add(o);
                }
            }
            foreach (var o in due)
            {
                Changed?.Invoke(TradeChange.Order, o.ReportID);
                ToMarket(o);
            }
        }

        /// <summary>
        /// A two-leg order's price from its legs' quotes, a buy leg at its ask and a sell leg at its
        /// bid: their sum when both legs take one side, else the spread between them (leg prices
        /// kept as PriceA/PriceB); null before both legs have quotes.
        /// </summary>
        private static decimal? Combo(SimOrder o)
        {
            SimQuote a = Quotes.Get(o.SymbolA), b = Quotes.Get(o.SymbolB);
            if (a == null || b == null) return null;
            o.PriceA = a.SidePrice(o.Side1); o.PriceB = b.SidePrice(o.Side2);
            return o.Side1 == o.Side2 ? o.PriceA + o.PriceB : Math.Abs(o.PriceA - o.PriceB);
        }

        private static int Condition(SimOrder o) => int.TryParse(o.TouchCondition, out int c) ? c : 0;

        /// <summary>
        /// An order goes to the market: one without a price (or sent as a price expression, "LAST+n",
        /// "ASK+2T") is priced from the symbol's last tick (its side of the book; a two-leg order's legs from theirs), and
        /// with FillAtOnce=1 it is filled in full. An order the market has no price for yet works on.
        /// </summary>
        private static void ToMarket(SimOrder o)
        {
            lock (Sync)
            {
                if (o.SymbolB != "")
                {
                    if (Combo(o) == null) return;
                }
                else if (o.Price == 0)
                {
                    decimal? at = Quotes.Price(o.Symbol, o.PriceText, o.Side, null) ?? Quotes.Price(o.Symbol, "MKT", o.Side, null);
                    if (at == null) return;
                    o.PriceA = at.Value;
                }
            }
            if (Settings.Get("FillAtOnce", "0") == "1") Fill(o.ReportID, o.LeavesQty);
        }

        /// <summary>Cancels what is left of a working order (ExecType 10); false when nothing is left.</summary>
        public static bool Cancel(string reportID)
        {
            SimOrder o;
            lock (Sync)
            {
                o = FindOrder(reportID);
                if (o == null || o.LeavesQty <= 0) return false;
                o.LeavesQty = 0; o.ExecType = 10; o.ExecTypeText = "canceled"; Stamp(o);
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            Settle(o);
            return true;
        }

        /// <summary>
        /// An order of a group is done (nothing left): when it is the group's first, the orders
        /// waiting for its fill are armed on its average price, or cancelled when it was not filled;
        /// when it is another order of an OTOCO group (type 4, or 12: an OCO entry's follow-ups) and
        /// was filled, the rest of the group that still works is cancelled; when it is an entry of an
        /// OCO pair and was filled, the other entry is cancelled (and with it its follow-ups).
        /// </summary>
        private static void Settle(SimOrder done)
        {
            List<SimOrder> group, pair;
            lock (Sync)
            {
                group = done.GroupID == "" ? new List<SimOrder>() : orders.Where(x => Key(x.GroupID) == Key(done.GroupID)).ToList();
                pair = Pair(done.GroupID) == "" || done.CumQty == 0 ? new List<SimOrder>() : orders.Where(x => x != done && x.LeavesQty > 0 && Pair(x.GroupID) == Pair(done.GroupID)).ToList();
            }
            foreach (var o in group.Skip(1).Where(x => x != done && x.LeavesQty > 0))
            {
                if (done == group[0] && o.AfterFill && done.CumQty > 0)
                {
                    Arm(o, done.AvgPrice);
                    Changed?.Invoke(TradeChange.Order, o.ReportID);
                    if (!o.Waiting) ToMarket(o);
                }
                else if (done == group[0] ? o.AfterFill : (group[0].GroupType == 4 || group[0].GroupType == 12) && done.CumQty > 0) Cancel(o.ReportID);
            }
            foreach (var o in pair) Cancel(o.ReportID);
        }

        // A group: an OCO pair's entry "OCO=<g>-><c>" and its follow-ups "no-><c>" are group c, other
        // orders share their GroupID ("OTOCOID=<g>"); the entries of an OCO pair share "OCO=<g>".
        private static string Key(string groupID) => groupID.Contains("->") ? groupID.Substring(groupID.LastIndexOf("->") + 2) : groupID;

        private static string Pair(string groupID) => groupID.StartsWith("OCO=") ? groupID.Split(new[] { "->" }, StringSplitOptions.None)[0] : "";

        /// <summary>Changes a working order's price, stop price, time in force and/or takes reduceQty off what is left (ExecType 6, or 10 when nothing is left); null leaves a value as it is.</summary>
        public static bool Replace(string reportID, decimal? price, decimal? stopPrice, int? reduceQty, int? timeInForce)
        {
            lock (Sync)
            {
                var o = FindOrder(reportID);
                if (o == null || o.LeavesQty <= 0 || (reduceQty.HasValue && (reduceQty.Value < 1 || reduceQty.Value > o.LeavesQty))) return false;
                if (price.HasValue) o.Price = price.Value;
                if (stopPrice.HasValue) o.StopPrice = stopPrice.Value;
                if (timeInForce.HasValue) o.TimeInForce = timeInForce.Value;
                if (reduceQty.HasValue)
                {
                    o.LeavesQty -= reduceQty.Value;
                    o.OrderQty -= reduceQty.Value;
                }
                o.ExecType = o.LeavesQty == 0 ? 10 : 6; o.ExecTypeText = "replaced"; Stamp(o);
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            return true;
        }

        /// <summary>
        /// Fills qty of a working order at its own price (a two-leg order: each leg at its own
        /// price, one fill a leg); positions and margin follow. Answers the (first) fill.
        /// </summary>
        public static SimFill Fill(string reportID, int qty)
        {
            var made = new List<SimFill>();
            SimOrder o;
            lock (Sync)
            {
                o = FindOrder(reportID);
                if (o == null || qty <= 0 || qty > o.LeavesQty) return null;
                if (o.SymbolB != "" && o.PriceA == 0 && o.PriceB == 0) Combo(o);
                decimal at = o.SymbolB == "" ? (o.Price != 0 ? o.Price : o.PriceA) : o.Side1 == o.Side2 ? o.PriceA + o.PriceB : Math.Abs(o.PriceA - o.PriceB);
                o.AvgPrice = (o.AvgPrice * o.CumQty + at * qty) / (o.CumQty + qty);
                o.CumQty += qty; o.LeavesQty -= qty;
                o.ExecType = o.LeavesQty == 0 ? 5 : 4; o.ExecTypeText = "filled";
                Stamp(o);
                var legs = o.SymbolB == "" ? new[] { (o.Symbol, o.Side, at) } : new[] { (o.SymbolA, o.Side1, o.PriceA), (o.SymbolB, o.Side2, o.PriceB) };
                foreach (var (symbol, side, price) in legs)
                {
                    var fill = new SimFill
                    {
                        ReportID = o.ReportID + "-" + o.FillIDs.Count, OrderID = o.OrderID, BrokerID = o.BrokerID,
                        Account = o.Account, Symbol = symbol, Side = side, PositionEffect = o.PositionEffect, Qty = qty, Price = price,
                        UserKey1 = o.UserKey1, UserKey2 = o.UserKey2, TransactDate = o.TransactDate, TransactTime = o.TransactTime,
                    };
                    o.FillIDs.Add(fill.ReportID);
                    fills[fill.ReportID] = fill;
                    Book(fill);
                    made.Add(fill);
                }
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            foreach (var fill in made) Changed?.Invoke(TradeChange.Fill, fill.ReportID);
            Changed?.Invoke(TradeChange.Positions, made[0].BrokerID + "-" + made[0].Account);
            if (o.LeavesQty == 0) Settle(o);
            return made[0];
        }

        /// <summary>
        /// Nets qty of an account's long and short holdings of a symbol against each other (both
        /// sides shrink, the difference of their average prices is realized); false when the
        /// account holds less than qty on either side.
        /// </summary>
        public static bool Net(string mask, string symbol, int qty)
        {
            lock (Sync)
            {
                var p = positions.FirstOrDefault(x => x.BrokerID + "-" + x.Account == mask && x.Symbol == symbol);
                if (p == null || qty < 1 || qty > Math.Min(p.LongQty, p.ShortQty)) return false;
                decimal profit = (p.ShortAvg - p.LongAvg) * qty;
                p.LongQty -= qty; p.ShortQty -= qty; p.Realized += profit; p.UpdateID++;
                CloseLong(p, qty, p.ShortAvg, profit);
            }
            Changed?.Invoke(TradeChange.Positions, mask);
            return true;
        }

        /// <summary>The exercises of an account ("BrokerID-Account"), oldest first.</summary>
        public static List<SimExercise> Exercises(string mask) { lock (Sync) return exercises.Where(e => e.BrokerID + "-" + e.Account == mask).ToList(); }

        /// <summary>
        /// Exercises qty of an account's long holding of an option ("TC.O.TWF.TXO.202703.C.23000"):
        /// settled in cash at its intrinsic value against the last price of its underlying (the
        /// symbol master's Underlying), the difference to its average price realized as a closing;
        /// answers "" when done, else why it was refused.
        /// </summary>
        public static string Exercise(string mask, string symbol, int qty)
        {
            lock (Sync)
            {
                var p = positions.FirstOrDefault(x => x.BrokerID + "-" + x.Account == mask && x.Symbol == symbol);
                if (Queries.Part(symbol, 1) != "O" || p == null || qty < 1 || qty > p.LongQty) return symbol + " holds fewer than " + qty + " long";
                SimQuote under = Quotes.Get(Quotes.Info(symbol, "Underlying"));
                if (under == null) return "no price for the underlying of " + symbol;
                decimal.TryParse(Queries.Part(symbol, 6), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal strike);
                decimal value = Math.Max(0, Queries.Part(symbol, 5) == "C" ? under.Last - strike : strike - under.Last);
                decimal profit = (value - p.LongAvg) * qty;
                p.LongQty -= qty; p.Realized += profit; p.UpdateID++;
                SimClosed c = CloseLong(p, qty, value, profit);
                sequence++;
                exercises.Add(new SimExercise { RequestID = "E" + sequence.ToString("D8"), BrokerID = p.BrokerID, Account = p.Account, Symbol = symbol, Volume = qty, InsertDate = c.TransactDate, InsertTime = c.TransactTime, Value = value });
            }
            Changed?.Invoke(TradeChange.Positions, mask);
            Changed?.Invoke(TradeChange.Exercise, mask);
            return "";
        }

        // A long holding closed now (netted or exercised) at closePrice: its closed position, opened at the long average.
        private static SimClosed CloseLong(SimPosition p, int qty, decimal closePrice, decimal profit)
        {
            var now = DateTime.UtcNow;
            int date = int.Parse(now.ToString("yyyyMMdd")), time = int.Parse(now.ToString("HHmmss"));
            var c = new SimClosed
            {
                BrokerID = p.BrokerID, Account = p.Account, Symbol = p.Symbol, Side = 2, Qty = qty, OpenPrice = p.LongAvg, ClosePrice = closePrice,
                Profit = profit, OpenDate = date, TransactDate = date, TransactTime = time,
            };
            closed.Add(c);
            return c;
        }

        /// <summary>
        /// The order types (and their times in force, "TYPE:TIF,TIF;...") the core takes from an
        /// account in a symbol: those of OrderTypeMatrix (TCoreSim.ini) that the symbol master lists
        /// for the symbol (TradableOrderType); "" for an unknown account, an exchange the account does
        /// not trade on (its OrderExchange) or a symbol the master lacks.
        /// </summary>
        public static string OrderTypes(string mask, string symbol)
        {
            SimAccount acc = FindAccount(mask);
            string tradable = Quotes.Info(symbol, "TradableOrderType");
            if (acc == null || tradable == null || (acc.OrderExchange != "" && !acc.OrderExchange.Split(':').Contains(Queries.Part(symbol, 2)))) return "";
            return string.Concat(Settings.Get("OrderTypeMatrix", "").Split(';').Where(e => tradable.Split(';').Contains(e.Split(':')[0])).Select(e => e + ";"));
        }

        /// <summary>The password the core keeps for an account (AccountPassword lines of TCoreSim.ini, then the changes made); null when it keeps none.</summary>
        public static string Password(string mask) { lock (Sync) { Load(); return passwords.TryGetValue(mask ?? "", out string p) ? p : null; } }

        /// <summary>
        /// The topic TRADE.CHANGE_PASSWORD, "BrokerID-Account[,]old[,]new[,]flag" (the passwords
        /// one two-hex-digit code a character, '|'-joined, as the member client encodes them): the
        /// account's password becomes new when old is the one the core keeps. The answer, in the
        /// publish's answer slot, is "BrokerID-Account,,,code,message" (code 0 changed, -1 refused;
        /// flag 1 asks for a fund password, which the core does not keep). A request without a new
        /// password (a change given up) is not answered.
        /// </summary>
        public static void ChangePassword(string topic, int lParam, string strParam, ref object pvParam)
        {
            string[] f = (strParam ?? "").Split(new[] { "[,]" }, StringSplitOptions.None);
            if (f.Length < 4 || f[2] == "") return;
            string error = null;
            lock (Sync)
            {
                Load();
                if (FindAccount(f[0]) == null) error = "account not found";
                else if (f[3] == "1") error = "the core keeps no fund password";
                else if (!passwords.TryGetValue(f[0], out string kept) || kept != Decode(f[1])) error = "old password does not match";
                else passwords[f[0]] = Decode(f[2]);
            }
            pvParam = f[0] + ",,," + (error == null ? "0,password changed" : "-1," + error);
        }

        private static string Decode(string codes) =>
            string.Concat(codes.Split('|').Select(c => byte.TryParse(c, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b) ? ((char)b).ToString() : "\0"));

        // Side 1 buys, any other side sells; a fill first closes the opposite side, then opens. A
        // futures or options fill of an order sent to open (position effect 0) only opens: both
        // sides are then held, as the exchange keeps them until they are netted (Net).
        private static void Book(SimFill f)
        {
            var p = positions.FirstOrDefault(x => x.BrokerID == f.BrokerID && x.Account == f.Account && x.Symbol == f.Symbol);
            if (p == null) positions.Add(p = new SimPosition { BrokerID = f.BrokerID, Account = f.Account, Symbol = f.Symbol });
            p.UpdateID++;
            bool buy = f.Side == 1;
            int qty = f.Qty;
            if (buy) p.BuyQty += qty; else p.SellQty += qty;
            p.LastPrice = f.Price;
            string kind = Queries.Part(f.Symbol, 1);
            int closing = f.PositionEffect == 0 && (kind == "F" || kind == "O") ? 0 : Math.Min(qty, buy ? p.ShortQty : p.LongQty);
            if (closing > 0)
            {
                decimal openPrice = buy ? p.ShortAvg : p.LongAvg;
                decimal profit = (buy ? openPrice - f.Price : f.Price - openPrice) * closing;
                p.Realized += profit;
                f.Profit = profit;
                if (buy) p.ShortQty -= closing; else p.LongQty -= closing;
                closed.Add(new SimClosed
                {
                    BrokerID = f.BrokerID, Account = f.Account, Symbol = f.Symbol, OrderID = f.OrderID, Side = f.Side, Qty = closing,
                    OpenPrice = openPrice, ClosePrice = f.Price, Profit = profit, OpenDate = f.TransactDate, TransactDate = f.TransactDate, TransactTime = f.TransactTime,
                });
            }
            f.OpenClose = closing > 0 ? "CLOSE" : "OPEN";
            int opening = qty - closing;
            if (opening > 0)
            {
                if (buy) { p.LongAvg = (p.LongAvg * p.LongQty + f.Price * opening) / (p.LongQty + opening); p.LongQty += opening; }
                else { p.ShortAvg = (p.ShortAvg * p.ShortQty + f.Price * opening) / (p.ShortQty + opening); p.ShortQty += opening; }
            }
        }

        // Reports carry the UTC date (yyyyMMdd) and time (HHmmss) of their last change.
        private static void Stamp(SimOrder o)
        {
            var now = DateTime.UtcNow;
            o.TransactDate = int.Parse(now.ToString("yyyyMMdd"));
            o.TransactTime = int.Parse(now.ToString("HHmmss"));
        }

        // Accounts listed in the settings file, and their passwords, join the book the first time it is used.
        private static void Load()
        {
            if (loaded) return;
            loaded = true;
            foreach (string line in Settings.GetAll("Account"))
            {
                var f = line.Split(',');
                if (f.Length < 5) continue;
                accounts.Add(new SimAccount
                {
                    BrokerID = f[0].Trim(), Account = f[1].Trim(), AccountName = f[2].Trim(), AccountType = f[3].Trim(),
                    Cash = decimal.Parse(f[4].Trim(), CultureInfo.InvariantCulture), BrokerName = f[0].Trim(), LoginID = f[1].Trim(),
                    OrderExchange = f.Length > 5 ? f[5].Trim() : "",
                });
            }
            foreach (string line in Settings.GetAll("AccountPassword"))
            {
                var f = line.Split(new[] { ',' }, 3);
                if (f.Length == 3 && f[2] != "") passwords[f[0].Trim() + "-" + f[1].Trim()] = f[2];
            }
        }
    }
}
