// Stand-in for the trading core's general query service (GeneralQuery of the trade and quote
// clients). Queries are answered from the core's own book: option netting, option exercise, fill
// history, the night-session and fund margin, the trade-cost check and the account data password. The broker
// data this core does not hold (bank accounts, fund records, share lending, exercise and risk
// notices) is an empty result; broker services it lacks (fund transfers, share locks, self-close)
// and unknown queries are refused as not served ("ERROR:-300"). Listing replies are a result
// file whose path is the reply; the caller reads and deletes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TCoreSim
{
    public static class Queries
    {
        public const string NotServed = "ERROR:-300";
        private const decimal PriceUnit = 10000000000m, MoneyUnit = 1000000m;

        /// <summary>The reply to a query; param is "NAME=value&amp;...", accMask the account the caller names.</summary>
        public static string Answer(string name, string param, string accMask)
        {
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (param ?? "").Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) p[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            string Get(string key) => p.TryGetValue(key, out string v) ? v : "";
            string mask = Get("ACCOUNT_MASK") != "" ? Get("ACCOUNT_MASK") : accMask ?? "";
            switch (name)
            {
                case "OptionNettingQuery": return NettingQuery(mask);
                case "OptionNettingApply":
                    return int.TryParse(Get("VOLUME"), out int volume) && TradeCore.Net(mask, Get("SYMBOL"), volume)
                        ? "OK" : "ERROR:" + Get("SYMBOL") + " holds fewer than " + Get("VOLUME") + " on both sides";
                case "EXERCISE":
                    int.TryParse(Get("VOLUME"), out int qty);
                    string refused = TradeCore.Exercise(mask, Get("SYMBOL"), qty);
                    return refused == "" ? "OK" : "ERROR:" + refused;
                case "QueryHistoryFilled": return FillHistory(mask, Get("START_DATE"), Get("END_DATE"));
                case "QueryMarginNight": return NightMargin(mask);
                case "QryFundMargin": return FundMargin(mask);
                case "CheckTradeCost": return TradeCost(mask, Get("SYMBOL"), Get("PRICE"), Get("ID"));
                case "QueryAccountDataPwd": return AccountDataPassword(Get("BrokerID"), Get("Account"), Get("ROC_ID"), accMask);
                // The core keeps every order it was sent: nothing is missing to ask the broker for.
                case "ReQueryOrder": return "OK";
                case "COVER_QTY": return JsonSerializer.Serialize(new Dictionary<string, object> { ["ACCOUNT"] = mask, ["Data"] = new object[0] });
                case "ReQueryLock":
                case "QryFundAccountAll":
                case "QryFundAccountTransfer":
                case "QryFundQuery":
                case "QueryExecEtfOptExercise":
                case "QueryHoldPrompt":
                case "QueryCoverShortage":
                case "QueryRiskToday":
                case "QueryDerivativesMsg":
                    return "";
                default: return NotServed;
            }
        }

        /// <summary>One "BrokerID,Account,Symbol,Qty" line per option the account holds both long and short (Qty the nettable part).</summary>
        private static string NettingQuery(string mask)
        {
            return string.Join("\r\n", TradeCore.Positions(mask)
                .Where(x => Part(x.Symbol, 1) == "O" && Math.Min(x.LongQty, x.ShortQty) > 0)
                .Select(x => x.BrokerID + "," + x.Account + "," + x.Symbol + "," + Math.Min(x.LongQty, x.ShortQty)));
        }

        /// <summary>
        /// The account's fills dealt from start to end (yyyyMMdd, local dates), one line each: order
        /// id, local date and time, B/S, product, call/put, month, strike and price (× 1e10),
        /// quantity, realized profit, exchange, fee, tax, OPEN/CLOSE, and an empty second leg.
        /// </summary>
        private static string FillHistory(string mask, string start, string end)
        {
            var lines = new List<string>();
            foreach (SimFill f in TradeCore.Fills(mask))
            {
                DateTime local = DateTime.SpecifyKind(DateTime.ParseExact(f.TransactDate.ToString("00000000") + f.TransactTime.ToString("000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();
                string day = local.ToString("yyyyMMdd");
                if (string.CompareOrdinal(day, start) < 0 || (end != "" && string.CompareOrdinal(day, end) > 0)) continue;
                decimal.TryParse(Part(f.Symbol, 6), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal strike);
                lines.Add(string.Join(",", f.OrderID, local.ToString("yyyy/MM/dd"), local.ToString("HH:mm:ss"), f.Side == 1 ? "B" : "S",
                    Part(f.Symbol, 3), Part(f.Symbol, 5), Part(f.Symbol, 4), Long(strike, PriceUnit), f.Qty, Long(f.Price, PriceUnit),
                    f.Profit.ToString(CultureInfo.InvariantCulture), Part(f.Symbol, 2), 0, 0, f.OpenClose, "", "", "", "", ""));
            }
            return ResultFile(lines);
        }

        /// <summary>
        /// The account's margin as the night session sees it (the core has one book for both
        /// sessions): one line, a JSON array with the account's currency row and its figures as
        /// display text (money ÷ 1e6, "N").
        /// </summary>
        private static string NightMargin(string mask)
        {
            SimAccount acc = TradeCore.FindAccount(mask);
            if (acc == null) return "ERROR:0";
            SimMargin m = TradeCore.Margin(acc.Mask);
            string currency = Settings.Get("Currency", "");
            var row = new Dictionary<string, string>
            {
                ["BrokerID"] = acc.BrokerID, ["Account"] = acc.Account, ["CurrencyToClient"] = currency, ["CurrencyToSystem"] = currency, ["OB"] = "",
            };
            foreach (string zero in new[] { "CashActivity", "Commission", "ExerciseIncome", "ExchangeClearinigFee", "OptionPremium", "FrozenMargin" })
                row[zero] = Money(0);
            row["BeginningBalance"] = Money(m.Beginning); row["GrossPL"] = Money(m.Realized); row["EndingBalance"] = Money(m.Ending);
            row["ExcessEquity"] = Money(m.Excess); row["CurrMargin"] = row["MaintenanceMarginRequirement"] = Money(m.Margin);
            return ResultFile(new[] { JsonSerializer.Serialize(new[] { row }) });
        }

        /// <summary>The account's withdrawable balance: one "CURRENCY=...&amp;OB=&amp;EXCESSEQUITY=..." record (money × 1e6).</summary>
        private static string FundMargin(string mask)
        {
            SimAccount acc = TradeCore.FindAccount(mask);
            if (acc == null) return "ERROR:0";
            return ResultFile(new[] { "CURRENCY=" + Settings.Get("Currency", "") + "&OB=&EXCESSEQUITY=" + Long(TradeCore.Margin(acc.Mask).Excess, MoneyUnit) });
        }

        /// <summary>{"ID","RESULT"}: RESULT "2" when selling the account's long holding of the symbol at price would not cover what it cost (its average price; the core charges no fees), else "1".</summary>
        private static string TradeCost(string mask, string symbol, string price, string id)
        {
            decimal.TryParse(price, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal sale);
            SimPosition held = TradeCore.Positions(mask).FirstOrDefault(x => x.Symbol == symbol && x.LongQty > 0);
            string result = held != null && sale < held.LongAvg ? "2" : "1";
            return JsonSerializer.Serialize(new Dictionary<string, string> { ["ID"] = id, ["RESULT"] = result });
        }

        /// <summary>
        /// The account's data password (the one the core keeps, TradeCore.Password), given only to
        /// the account's own login id (ROC_ID); refused ("ERROR:0") for an unknown account, another
        /// login id, or an account with no password set.
        /// </summary>
        private static string AccountDataPassword(string brokerID, string account, string loginID, string accMask)
        {
            SimAccount acc = TradeCore.FindAccount(brokerID + "-" + account);
            string password = TradeCore.Password(brokerID + "-" + account);
            if (acc == null || acc.LoginID != loginID || string.IsNullOrEmpty(password)) return "ERROR:0";
            return "ACCOUNT_MASK=" + accMask + "&Pwd=" + Uri.EscapeDataString(password) + "&MeEncode=" + password;
        }

        private static string ResultFile(IEnumerable<string> lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>Part n of a core symbol "TC.O.TWF.TXO.202703.C.20000" (1 the kind, 2 the exchange, 3 the product, 4 the month, 5 call/put, 6 the strike); "" when absent.</summary>
        public static string Part(string symbol, int n)
        {
            string[] parts = (symbol ?? "").Split('.');
            return parts.Length > n ? parts[n] : "";
        }

        private static long Long(decimal value, decimal unit) => (long)(value * unit);

        // As the margin record carries it (× 1e6, truncated) and as the callers show it.
        private static string Money(decimal value) => (Long(value, MoneyUnit) / MoneyUnit).ToString("N");
    }
}
