// Stand-in for the local trading core's trade side (the server behind the trade COM clients):
// trading accounts, the order book, fills at the order price, positions, closed positions and
// margin, kept in this process and shared by every trade client stand-in.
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
        public string ReportID, OrderID, BrokerID, Account, Symbol, ExecTypeText = "", UserKey1 = "", UserKey2 = "", UserKey3 = "", Strategy = "", Group = "", TouchCondition = "";
        /// <summary>A touch order's trigger: the symbol, field and price (trade form) it waits for, and its extra commands.</summary>
        public string ContingentSymbol = "", TouchPrice = "", ExtCommands = "";
        public int TouchField;
        public int Side, OrderType, TimeInForce, PositionEffect, DayTrade, OrderQty, OriginalQty, CumQty, LeavesQty, ExecType, ErrorCode, TransactDate, TransactTime;
        public decimal Price, StopPrice, AvgPrice;
        public readonly List<string> FillIDs = new List<string>();
        public string Mask => BrokerID + "-" + Account;
    }

    /// <summary>A fill; its id is the order's report id and the fill's index ("R00000001-0"). OpenClose is "CLOSE" when it closed a position, else "OPEN"; Profit is what the closing made.</summary>
    public class SimFill
    {
        public string ReportID, OrderReportID, OrderID, BrokerID, Account, Symbol, UserKey1, UserKey2, OpenClose;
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
    }

    public class SimClosed
    {
        public string BrokerID, Account, Symbol, OrderID, OpenOrderID;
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

    public enum TradeChange { Accounts, Order, Fill, Positions }

    /// <summary>
    /// The core's book. New orders are accepted (or rejected for an unknown account or a
    /// quantity below one) and work until filled, cancelled or replaced; Fill fills them at the
    /// order's own price. Settings: FillAtOnce=1 fills each accepted order in full at once,
    /// MarginRate is the margin taken on the notional of open positions, Account lines add
    /// accounts (BrokerID,Account,Name,Type,Cash[,OrderExchange]).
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
        private static int sequence;
        private static bool loaded;

        /// <summary>True when the settings' Host is this machine (the core runs in this process).</summary>
        public static bool HostIsLocal()
        {
            string host = Settings.Get("Host", "127.0.0.1");
            if (host == "." || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            return IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip);
        }

        public static SimAccount AddAccount(string brokerID, string account, string name, string type, decimal cash)
        {
            SimAccount acc;
            lock (Sync)
            {
                Load();
                acc = accounts.FirstOrDefault(a => a.BrokerID == brokerID && a.Account == account);
                if (acc == null) accounts.Add(acc = new SimAccount { BrokerID = brokerID, Account = account });
                acc.AccountName = name; acc.AccountType = type; acc.Cash = cash;
                acc.BrokerName = brokerID; acc.LoginID = account;
            }
            Changed?.Invoke(TradeChange.Accounts, "");
            return acc;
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
            decimal rate = decimal.Parse(Settings.Get("MarginRate", "0.1"), CultureInfo.InvariantCulture);
            lock (Sync)
            {
                var acc = FindAccount(mask);
                var m = new SimMargin { Beginning = acc?.Cash ?? 0 };
                foreach (var p in positions.Where(p => p.BrokerID + "-" + p.Account == mask))
                {
                    m.Realized += p.Realized;
                    m.Unrealized += (p.LastPrice - p.LongAvg) * p.LongQty + (p.ShortAvg - p.LastPrice) * p.ShortQty;
                    m.Margin += (p.LongQty + p.ShortQty) * p.LastPrice * rate;
                }
                return m;
            }
        }

        /// <summary>Books a new order; it comes back rejected (ExecType 8) when the account is unknown or the quantity is below one.</summary>
        public static SimOrder NewOrder(SimOrder order)
        {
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
                    order.ExecType = 8; order.ErrorCode = -1; order.LeavesQty = 0;
                    order.ExecTypeText = FindAccount(order.Mask) == null ? "account not found" : "quantity below one";
                }
                else
                {
                    order.ExecType = 0; order.LeavesQty = order.OrderQty;
                }
                orders.Add(order);
            }
            Changed?.Invoke(TradeChange.Order, order.ReportID);
            // A touch order waits for its trigger, which this core (it has no quotes) never sees: only Fill fills it.
            if (order.ExecType == 0 && order.ContingentSymbol == "" && Settings.Get("FillAtOnce", "0") == "1") Fill(order.ReportID, order.LeavesQty);
            return order;
        }

        /// <summary>Cancels what is left of a working order (ExecType 10); false when nothing is left.</summary>
        public static bool Cancel(string reportID)
        {
            lock (Sync)
            {
                var o = FindOrder(reportID);
                if (o == null || o.LeavesQty <= 0) return false;
                o.LeavesQty = 0; o.ExecType = 10; o.ExecTypeText = "canceled"; Stamp(o);
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            return true;
        }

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

        /// <summary>Fills qty of a working order at its own price; positions and margin follow.</summary>
        public static SimFill Fill(string reportID, int qty)
        {
            SimFill fill;
            lock (Sync)
            {
                var o = FindOrder(reportID);
                if (o == null || qty <= 0 || qty > o.LeavesQty) return null;
                fill = new SimFill
                {
                    ReportID = o.ReportID + "-" + o.FillIDs.Count, OrderReportID = o.ReportID, OrderID = o.OrderID, BrokerID = o.BrokerID,
                    Account = o.Account, Symbol = o.Symbol, Side = o.Side, PositionEffect = o.PositionEffect, Qty = qty, Price = o.Price,
                    UserKey1 = o.UserKey1, UserKey2 = o.UserKey2,
                };
                o.AvgPrice = (o.AvgPrice * o.CumQty + o.Price * qty) / (o.CumQty + qty);
                o.CumQty += qty; o.LeavesQty -= qty;
                o.ExecType = o.LeavesQty == 0 ? 5 : 4; o.ExecTypeText = "filled";
                Stamp(o);
                fill.TransactDate = o.TransactDate; fill.TransactTime = o.TransactTime;
                o.FillIDs.Add(fill.ReportID);
                fills[fill.ReportID] = fill;
                Book(fill);
            }
            Changed?.Invoke(TradeChange.Order, reportID);
            Changed?.Invoke(TradeChange.Fill, fill.ReportID);
            Changed?.Invoke(TradeChange.Positions, fill.BrokerID + "-" + fill.Account);
            return fill;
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
                var now = DateTime.UtcNow;
                int date = int.Parse(now.ToString("yyyyMMdd")), time = int.Parse(now.ToString("HHmmss"));
                closed.Add(new SimClosed
                {
                    BrokerID = p.BrokerID, Account = p.Account, Symbol = symbol, Side = 2, Qty = qty, OpenPrice = p.LongAvg, ClosePrice = p.ShortAvg,
                    Profit = profit, OpenDate = date, TransactDate = date, TransactTime = time,
                });
            }
            Changed?.Invoke(TradeChange.Positions, mask);
            return true;
        }

        // Side 1 buys, any other side sells; a fill first closes the opposite side, then opens.
        private static void Book(SimFill f)
        {
            var p = positions.FirstOrDefault(x => x.BrokerID == f.BrokerID && x.Account == f.Account && x.Symbol == f.Symbol);
            if (p == null) positions.Add(p = new SimPosition { BrokerID = f.BrokerID, Account = f.Account, Symbol = f.Symbol });
            p.UpdateID++;
            bool buy = f.Side == 1;
            int qty = f.Qty;
            if (buy) p.BuyQty += qty; else p.SellQty += qty;
            p.LastPrice = f.Price;
            int closing = Math.Min(qty, buy ? p.ShortQty : p.LongQty);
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

        // Accounts listed in the settings file join the book the first time it is used.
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
        }
    }
}
