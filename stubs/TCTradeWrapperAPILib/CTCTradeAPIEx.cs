// Stand-in for the trade COM client CTCTradeAPIEx (TCTradeWrapperAPILib): connects to the local
// core (TCoreSim, host and port from TCoreSim.ini), sends orders, cancels and replaces into its
// book, and hands back accounts, reports, fills, positions and margin with the same events. What
// the core sends on connecting and its general query answers arrive after the call returns
// (TCoreSim.Replies).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using TCoreSim;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx
    {
        private const decimal PriceUnit = 10000000000m, MoneyUnit = 1000000m;
        private bool connected;
        private SynchronizationContext context;
        private int contextThread;
        private readonly TopicReceiver topicReceiver;

        public event _ICTCTradeAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ICTCTradeAPIExEvents_OnExecutionReportEventHandler OnExecutionReport;
        public event _ICTCTradeAPIExEvents_OnFilledReportEventHandler OnFilledReport;
        public event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;
        public event _ICTCTradeAPIExEvents_OnPositionTrackerEventHandler OnPositionTracker;
        public event _ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler OnGeneralQueryReturn;
        public event _ICTCTradeAPIExEvents_OnSetTopicEventHandler OnSetTopic;
        // Spread orders, extended (hedge pool) reports and user app configs are services the
        // simulated core does not have: these events are never raised.
        public event _ICTCTradeAPIExEvents_OnSpreadReportEventHandler OnSpreadReport;
        public event _ICTCTradeAPIExEvents_OnExtendReportEventHandler OnExtendReport;
        public event _ICTCTradeAPIExEvents_OnUserAppConfigEventHandler OnUserAppConfig;

        public CTCTradeAPIEx()
        {
            topicReceiver = (string topic, int lParam, string strParam, ref object pvParam) => OnSetTopic?.Invoke(topic, lParam, strParam, ref pvParam);
        }

        /// <summary>The core keeps every order it was sent, so its order back-fill is complete.</summary>
        public int BackOrderStatus => 1;

        /// <summary>
        /// Connects to the core at the Host/TradePort of TCoreSim.ini (the host the caller names is
        /// not used); fails with -1 unless that host is this machine. Returns a key above zero.
        /// Once the call has returned, the core sends the connection state, the account list, each
        /// account's margin and positions and a report reset (read the report book anew), on the
        /// calling thread's SynchronizationContext when it has one; its later answers to this client
        /// come the same way.
        /// </summary>
        public int Connect(string host, string systemName, string password, int port)
        {
            context = SynchronizationContext.Current;
            contextThread = Thread.CurrentThread.ManagedThreadId;
            if (!TradeCore.HostIsLocal())
            {
                Replies.Send(context, () => OnCommandMsg?.Invoke((int)enumCommandMsg.COMMAND_MSG_TYPE.Error, -1, "TCore host " + Settings.Get("Host", "") + " is not this machine"));
                return -1;
            }
            if (!connected)
            {
                connected = true;
                TradeCore.Changed += Core_Changed;
            }
            Replies.Send(context, () =>
            {
                if (!connected) return;
                OnCommandMsg?.Invoke((int)enumCommandMsg.COMMAND_MSG_TYPE.UpdateConnect, (int)enumCommandMsg.COMMAND_MSG_CONNECTION.CONNECT,
                    Settings.Get("Host", "127.0.0.1") + ":" + Settings.Get("TradePort", "0"));
                RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT, "");
                foreach (var a in TradeCore.Accounts()) RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, a.Mask);
                foreach (var a in TradeCore.Accounts()) RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION, a.Mask);
                OnReportReset?.Invoke();
            });
            return GetHashCode() & 0x7fffffff | 1;
        }

        public void Disconnect()
        {
            if (!connected) return;
            connected = false;
            TradeCore.Changed -= Core_Changed;
            OnCommandMsg?.Invoke((int)enumCommandMsg.COMMAND_MSG_TYPE.UpdateConnect, (int)enumCommandMsg.COMMAND_MSG_CONNECTION.DISCONNECT, "");
        }

        public void Logout() => Disconnect();

        // A change the core makes on another thread (a touch order's trigger on a quote tick) reaches
        // the client on the thread it connected from, as its other events do.
        private void Core_Changed(TradeChange change, string key)
        {
            if (context != null && Thread.CurrentThread.ManagedThreadId != contextThread)
            {
                Replies.Send(context, () => Core_Changed(change, key));
                return;
            }
            switch (change)
            {
                case TradeChange.Order: OnExecutionReport?.Invoke(key); break;
                case TradeChange.Fill: OnFilledReport?.Invoke(key); break;
                case TradeChange.Positions:
                    RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION, key);
                    RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, key);
                    OnPositionTracker?.Invoke();
                    break;
                case TradeChange.Exercise: RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_EXERCISE_STATUS, key); break;
            }
        }

        private void RaiseAccountUpdate(int dataType, string accMask) => OnAccountUpdate?.Invoke(dataType, accMask, Count(dataType, accMask));

        private static int Count(int dataType, string accMask)
        {
            switch (dataType)
            {
                case 1: return TradeCore.Accounts().Count;
                case 5: return TradeCore.FindAccount(accMask) == null ? 0 : 1;
                case 6: case 7: case 10: return TradeCore.Positions(accMask).Count;
                case 12: return TradeCore.ClosedPositions(accMask).Count;
                case 21: return TradeCore.Exercises(accMask).Count;
                default: return 0;
            }
        }

        /// <summary>Asks the core for one kind of account data; the answer comes as OnAccountUpdate.</summary>
        public int QueryAccountData(int dataType, string brokerID, string account)
        {
            if (!connected) return -1;
            RaiseAccountUpdate(dataType, brokerID + "-" + account);
            return 1;
        }

        /// <summary>Re-sends the account list (1) or the account groups (31, none here).</summary>
        public int UpdateAccount1(int dataType, int param, string text)
        {
            if (!connected) return -1;
            RaiseAccountUpdate(dataType, "");
            return 1;
        }

        /// <summary>Re-sends every booked order as an execution report.</summary>
        public int UpdateOrder1(int kind, int param, string text)
        {
            if (!connected) return -1;
            foreach (var o in TradeCore.Orders()) OnExecutionReport?.Invoke(o.ReportID);
            return 1;
        }

        /// <summary>Re-sends the positions of every account.</summary>
        public int UpdatePosition1(int kind, int param, string text)
        {
            if (!connected) return -1;
            foreach (var a in TradeCore.Accounts()) RaiseAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION, a.Mask);
            return 1;
        }

        /// <summary>Fills data with item index of a data kind; 1 when found, else 0.</summary>
        public int GetAccountData(int dataType, int index, string accMask, object data)
        {
            switch (dataType)
            {
                case 1:
                    var accounts = TradeCore.Accounts();
                    if (index < 0 || index >= accounts.Count || !(data is adiAccountItem item)) return 0;
                    Fill(item, accounts[index]);
                    return 1;
                case 5:
                    var acc = TradeCore.FindAccount(accMask);
                    if (acc == null || index > 0 || !(data is ADIMargin margin)) return 0;
                    Fill(margin, acc);
                    return 1;
                case 6: case 7: case 10:
                    var positions = TradeCore.Positions(accMask);
                    if (index < 0 || index >= positions.Count || !(data is ADIPosition position)) return 0;
                    Fill(position, positions[index]);
                    return 1;
                case 12:
                    var closed = TradeCore.ClosedPositions(accMask);
                    if (index < 0 || index >= closed.Count || !(data is ADIFutureClosedPosition cp)) return 0;
                    Fill(cp, closed[index]);
                    return 1;
                case 21:
                    var exercises = TradeCore.Exercises(accMask);
                    if (index < 0 || index >= exercises.Count || !(data is ADIExerciseStatus es)) return 0;
                    Fill(es, exercises[index]);
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 0: one order report (RPTExecutionReport) or fill (RptFilledOrder, id "ReportID-index") by id; 3: every report
        /// id; 4 / 5: the last / all working orders of "BrokerID@Account@Symbol". 1 when found.
        /// </summary>
        public int GetReportData(int reportType, string key, object data)
        {
            if (reportType == 0)
            {
                if (data is RPTExecutionReport report && TradeCore.FindOrder(key) is SimOrder order) { Fill(report, order); return 1; }
                if (data is RptFilledOrder filled && TradeCore.FindFill(key) is SimFill fill) { Fill(filled, fill); return 1; }
                return 0;
            }
            if (!(data is RPTReports reports)) return 0;
            reports.IDs.Clear();
            var orders = TradeCore.Orders();
            if (reportType == 3)
                reports.IDs.AddRange(orders.Select(o => o.ReportID));
            else if (reportType == 4 || reportType == 5)
            {
                var working = orders.Where(o => o.LeavesQty > 0 && o.BrokerID + "@" + o.Account + "@" + o.Symbol == key).Select(o => o.ReportID).ToList();
                reports.IDs.AddRange(reportType == 4 ? working.Skip(Math.Max(0, working.Count - 1)) : working);
            }
            else return 0;
            return 1;
        }

        /// <summary>
        /// Sends a new order (NOPStock or NOPFutOpt; a NOPFutOpt with SymbolA and SymbolB and no
        /// Symbol is a two-leg order, booked under the two-leg symbol; prices may be price
        /// expressions, "FILLED-5T" in an order group); the answer comes as OnExecutionReport.
        /// Below zero when not sent.
        /// </summary>
        public int NewOrder2(int orderKind, object order)
        {
            if (!connected) return -1;
            var o = new SimOrder();
            if (order is NOPFutOpt f)
            {
                o.BrokerID = f.BrokerID; o.Account = f.Account; o.Symbol = f.Symbol; o.Side = f.Side; o.OrderType = f.OrderType;
                if (string.IsNullOrEmpty(f.Symbol) && !string.IsNullOrEmpty(f.SymbolA) && !string.IsNullOrEmpty(f.SymbolB))
                {
                    o.SymbolA = f.SymbolA; o.SymbolB = f.SymbolB; o.Side1 = f.Side1; o.Side2 = f.Side2; o.NumberOfRetries = f.NumberOfRetries;
                    o.Symbol = TwoLegSymbol(f.SymbolA, f.SymbolB);
                }
                o.TimeInForce = f.TimeInForce; o.PositionEffect = f.PositionEffect; o.OrderQty = f.OrderQty; o.DayTrade = f.DayTrade;
                o.Price = ParsePrice(f.Price); o.PriceText = f.Price ?? ""; o.StopPrice = ParsePrice(f.StopPrice); o.StopText = f.StopPrice ?? ""; o.Strategy = f.Strategy;
                o.GroupID = f.GroupID ?? ""; o.GroupType = f.GroupType;
                o.UserKey1 = f.UserKey1; o.UserKey2 = f.UserKey2; o.UserKey3 = f.UserKey3; o.TouchCondition = f.TouchCondition.ToString();
                o.ContingentSymbol = f.ContingentSymbol ?? ""; o.TouchPrice = f.TouchPrice ?? ""; o.TouchField = f.TouchField; o.ExtCommands = f.ExtCommands ?? "";
            }
            else if (order is NOPStock s)
            {
                o.BrokerID = s.BrokerID; o.Account = s.Account; o.Symbol = s.Symbol; o.Side = s.Side; o.OrderType = s.OrderType;
                o.TimeInForce = s.TimeInForce; o.OrderQty = s.OrderQty; o.Price = ParsePrice(s.Price); o.PriceText = s.Price ?? ""; o.StopPrice = ParsePrice(s.StopPrice); o.StopText = s.StopPrice ?? "";
                o.Strategy = s.Strategy; o.UserKey1 = s.UserKey1; o.UserKey2 = s.UserKey2; o.UserKey3 = s.UserKey3; o.TouchCondition = s.TouchCondition.ToString();
                o.TouchPrice = s.TouchPrice ?? ""; o.TouchField = s.TouchField; o.ExtCommands = s.ExtCommands ?? ""; o.GroupID = s.GroupID ?? ""; o.GroupType = s.GroupType;
            }
            else return -2;
            if (string.IsNullOrEmpty(o.Symbol)) return -3;
            TradeCore.NewOrder(o);
            return int.Parse(o.ReportID.Substring(1), CultureInfo.InvariantCulture);
        }

        /// <summary>The core's two-leg symbol: "TC.O2.TWF.TXO.202703.C.23000^TXO.202703.C.23100" (kind F2/O2, FO when the legs' kinds differ).</summary>
        private static string TwoLegSymbol(string a, string b)
        {
            string[] l1 = a.Split('.'), l2 = b.Split('.');
            if (l1.Length < 4 || l2.Length < 4) return a + "^" + b;
            string kind = l1[1] == l2[1] ? l1[1] + "2" : "FO";
            return "TC." + kind + "." + string.Join(".", l1, 2, l1.Length - 2) + "^" + string.Join(".", l2, 3, l2.Length - 3);
        }

        public int CancelOrder(string reportID, string param)
        {
            if (!connected) return -1;
            return TradeCore.Cancel(reportID) ? 1 : -4;
        }

        /// <summary>ReplaceExecType 0 changes the price, 1 takes OrderQty off the order, 2 does both; other kinds are not served (-5).</summary>
        public int ReplaceOrder(NOPReplaceOrder replace)
        {
            if (!connected) return -1;
            int kind = replace.ReplaceExecType;
            if (kind < 0 || kind > 2) return -5;
            decimal? price = kind != 1 && replace.Price != 0 && replace.Price != long.MinValue ? replace.Price / PriceUnit : (decimal?)null;
            decimal? stop = replace.StopPrice != 0 && replace.StopPrice != long.MinValue ? replace.StopPrice / PriceUnit : (decimal?)null;
            int? reduce = kind != 0 ? replace.OrderQty : (int?)null;
            int? tif = replace.TimeInForce >= 1 ? replace.TimeInForce : (int?)null;
            return TradeCore.Replace(replace.ReportID, price, stop, reduce, tif) ? 1 : -4;
        }

        /// <summary>The order types the core takes from the account in the symbol, "TYPE:TIF,TIF;..." (TradeCore.OrderTypes).</summary>
        public string GetOrderTypeMatrix(string brokerID, string account, string symbol, int synthetic) => TradeCore.OrderTypes(brokerID + "-" + account, symbol);

        /// <summary>The symbol's currency in the core's symbol master; "" for a symbol it lacks.</summary>
        public string GetProductCurrency(string symbol) => Quotes.Info(symbol, "Currency") ?? "";

        /// <summary>The core puts no market limits on accounts: no message.</summary>
        public string GetNoMarketTrans(string accMask, string symbol) => "";

        /// <summary>The core has no trading calendar: the trade date is the date given.</summary>
        public int GetTradeDate(string symbol, int date, int time, int n) => date;

        public int GetPositionTracker(adiPositionTracker tracker) => 1;

        /// <summary>
        /// Hands a back-office query to the core (TCoreSim.Queries); its answer comes as
        /// OnGeneralQueryReturn with the caller's index and query name. 1 when sent, -1 when not connected.
        /// </summary>
        public int GeneralQuery(int index, string queryName, string param, int encodeType, string accMask)
        {
            if (!connected) return -1;
            Replies.Send(context, () =>
            {
                object result = Queries.Answer(queryName, param, accMask);
                OnGeneralQueryReturn?.Invoke(index, queryName, ref result);
            });
            return 1;
        }

        /// <summary>
        /// Turns a waiting touch or two-leg order's trigger on (action 1) or off (2); the change
        /// comes as OnExecutionReport. -4 for an order that waits for no trigger.
        /// </summary>
        public int ChangeOrderAction(string reportID, int action)
        {
            if (!connected) return -1;
            return TradeCore.SetAction(reportID, action) ? 1 : -4;
        }

        // Strategy, spread and extended orders and general services are services of a broker that
        // the simulated core does not have: each one answers "not served".
        public string GetGeneralService(string id) => "";
        public int ExtendOrder(int kind, int action, string data) => -5;
        public string NewSpreadOrder(string content) => "";
        public int CancelSpreadOrder(string reportID) => -5;
        public int NewStrategyOrder(string json) => -5;
        public void DoSomething(int funcType, int param1, string param2, ref object obj) { }

        public int TopicSub(string topic) { Topics.Subscribe(topic, topicReceiver); return 1; }

        public int TopicPublish(string topic, int lParam, string strParam, ref object pvParam) => Topics.Publish(topic, lParam, strParam, ref pvParam);

        /// <summary>An order's price text in the core's trade form (the price × 1e10, as TCoreAPI.Util.ConvertToTrade gives it); 0 when not a number.</summary>
        private static decimal ParsePrice(string text) => decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v) && v != long.MinValue ? v / PriceUnit : 0;

        private static long P(decimal v) => (long)(v * PriceUnit);

        private static long M(decimal v) => (long)(v * MoneyUnit);

        private static void Fill(adiAccountItem a, SimAccount s)
        {
            a.BrokerID = s.BrokerID; a.Account = s.Account; a.AccountName = s.AccountName; a.AccountType = s.AccountType;
            a.BrokerName = s.BrokerName; a.LoginID = s.LoginID; a.UserName = s.AccountName; a.Status = s.Status; a.OrderExchange = s.OrderExchange;
            a.Items["ServerKeyForIceCream"] = s.Mask;
        }

        private static void Fill(ADIMargin m, SimAccount a)
        {
            var s = TradeCore.Margin(a.Mask);
            m.BrokerID = a.BrokerID; m.Account = a.Account; m.AccountName = a.AccountName; m.BrokerName = a.BrokerName;
            m.LoginID = a.LoginID; m.UserName = a.AccountName; m.CurrencyToClient = m.CurrencyToSystem = Settings.Get("Currency", "");
            m.BeginningBalance = M(s.Beginning); m.GrossPL = m.NetPL = M(s.Realized); m.OpenTradeEquity = M(s.Unrealized);
            m.EndingBalance = M(s.Ending); m.TotalEquity = m.AccountValueAtMarket = m.ConvertedAccountValueAtMkt = M(s.Equity);
            m.CurrMargin = m.InitialMarginRequirement = m.MaintenanceMarginRequirement = M(s.Margin);
            m.ExcessEquity = M(s.Excess); m.CurrencyConversionRate = M(1);
            m.Items["TryExcessEquity"] = M(s.Excess).ToString(CultureInfo.InvariantCulture);
            var now = DateTime.UtcNow;
            m.TransactDate = int.Parse(now.ToString("yyyyMMdd")); m.TransactTime = int.Parse(now.ToString("HHmmss"));
        }

        private static void Fill(ADIPosition p, SimPosition s)
        {
            var acc = TradeCore.FindAccount(s.BrokerID + "-" + s.Account);
            p.BrokerID = s.BrokerID; p.Account = s.Account; p.AccountName = acc?.AccountName ?? ""; p.BrokerName = acc?.BrokerName ?? "";
            p.Symbol = s.Symbol; p.Exchange = Queries.Part(s.Symbol, 2); p.SecurityType = Queries.Part(s.Symbol, 1); p.SumLongQty = p.TodayLongQty = p.LongAvailable = s.LongQty; p.SumShortQty = p.TodayShortQty = p.ShortAvailable = s.ShortQty;
            p.Quantity = s.LongQty - s.ShortQty; p.Side = p.Quantity >= 0 ? 1 : 2;
            p.TdBuyQty = s.BuyQty; p.TdSellQty = s.SellQty; p.TdTotalQty = s.BuyQty + s.SellQty;
            p.LongAvgPrice = P(s.LongAvg); p.ShortAvgPrice = P(s.ShortAvg);
            p.AvgPrice = p.OpenPrice = p.Quantity >= 0 ? p.LongAvgPrice : p.ShortAvgPrice;
            p.UnrealizedPL = P(s.Unrealized); p.CloseProfitByDate = p.CloseProfitByTrade = P(s.Realized);
            p.UsedMargin = P(s.Margin);
            p.Items["FloatProfitByDate"] = p.Items["FloatProfitByTrade"] = P(s.Unrealized).ToString(CultureInfo.InvariantCulture);
            p.Items["TodayProfit"] = P(s.Unrealized + s.Realized).ToString(CultureInfo.InvariantCulture);
            p.Items["RtUptID"] = p.Items["GreeksUptID"] = s.UpdateID.ToString(CultureInfo.InvariantCulture);
        }

        private static void Fill(ADIFutureClosedPosition c, SimClosed s)
        {
            var acc = TradeCore.FindAccount(s.BrokerID + "-" + s.Account);
            c.BrokerID = s.BrokerID; c.Account = s.Account; c.AccountName = acc?.AccountName ?? ""; c.BrokerName = acc?.BrokerName ?? "";
            c.Symbol = s.Symbol; c.Exchange = Queries.Part(s.Symbol, 2); c.OrderID = s.OrderID; c.Side = s.Side; c.CloseQuantity = s.Qty;
            c.OpenPrice = P(s.OpenPrice); c.ClosePrice = P(s.ClosePrice); c.CloseProfitByDate = c.CloseProfitByTrade = P(s.Profit);
            c.OpenDate = s.OpenDate; c.TradingDay = c.TransactDate = s.TransactDate; c.TransactTime = s.TransactTime;
        }

        private static void Fill(RPTExecutionReport r, SimOrder o)
        {
            r.ReportID = o.ReportID; r.OrderID = o.OrderID; r.BrokerID = o.BrokerID; r.Account = o.Account; r.Symbol = o.Symbol;
            r.Exchange = Queries.Part(o.Symbol, 2); r.SecurityType = Queries.Part(o.Symbol, 1);
            r.Side = o.Side; r.OrderType = o.OrderType; r.TimeInForce = o.TimeInForce; r.PositionEffect = o.PositionEffect; r.DayTrade = o.DayTrade;
            r.Price = o.Price == 0 && o.OrderType == 1 ? long.MinValue : P(o.Price); r.StopPrice = o.StopPrice == 0 ? long.MinValue : P(o.StopPrice);
            r.AvgPrice = o.CumQty > 0 ? P(o.AvgPrice) : long.MinValue;
            r.OrderQty = o.OrderQty; r.OriginalQty = o.OriginalQty; r.CumQty = o.CumQty; r.LeavesQty = o.LeavesQty;
            r.ExecType = o.ExecType; r.ExecTypeText = o.ExecTypeText; r.ErrorCode = o.ErrorCode;
            r.TransactDate = o.TransactDate; r.TransactTime = o.TransactTime; r.Strategy = o.Strategy;
            r.UserKey1 = o.UserKey1; r.UserKey2 = o.UserKey2; r.UserKey3 = o.UserKey3; r.TouchCondition = o.TouchCondition;
            r.Items["ContingentSymbol"] = o.ContingentSymbol; r.Items["TouchPrice"] = o.TouchPrice; r.Items["ExtCommands"] = o.ExtCommands;
            r.Items["TouchField"] = o.TouchField.ToString(CultureInfo.InvariantCulture);
            r.SymbolA = o.SymbolA; r.SymbolB = o.SymbolB; r.Side1 = o.Side1; r.Side2 = o.Side2;
            r.Items["NumberOfRetries"] = o.NumberOfRetries.ToString(CultureInfo.InvariantCulture);
            r.TriggeredPrice = o.TriggeredPrice != 0 && o.TouchField % 10 <= 3 ? P(o.TriggeredPrice) : long.MinValue;
            if (o.ContingentSymbol != "" || o.SymbolB != "" || o.TouchPrice != "")
            {
                // The condition as the core words it, "Last >= 23000" (the touch value last); the code stays an item.
                r.Items["TouchCondition"] = o.TouchCondition;
                int c = int.TryParse(o.TouchCondition, out c) ? c : 0;
                string[] fields = { "Price", "Last", "Bid", "Ask", "Qty", "Volume" }, ops = { "", ">", ">=", "=", "<=", "<" };
                decimal? value = Quotes.TouchValue(o.TouchField, o.TouchPrice);
                if (value != null && c > 0 && c < ops.Length)
                    r.TouchCondition = fields[o.TouchField % 10 % fields.Length] + " " + ops[c] + " " + value.Value.ToString("0.##########", CultureInfo.InvariantCulture);
            }
            r.FillIDs.Clear(); r.FillIDs.AddRange(o.FillIDs); r.FilledOrdersCount = o.FillIDs.Count;
        }

        private static void Fill(ADIExerciseStatus e, SimExercise s)
        {
            var acc = TradeCore.FindAccount(s.BrokerID + "-" + s.Account);
            foreach (var (key, value) in new[] {
                ("LoginID", acc?.LoginID), ("UserName", acc?.AccountName), ("BrokerID", s.BrokerID), ("BrokerName", acc?.BrokerName), ("Account", s.Account),
                ("AccountName", acc?.AccountName), ("Symbol", s.Symbol), ("Volume", s.Volume.ToString(CultureInfo.InvariantCulture)), ("RequestID", s.RequestID),
                ("ExecOrderSysID", s.RequestID), ("ExchangeID", Queries.Part(s.Symbol, 2)), ("ExchangeInstID", Queries.Part(s.Symbol, 3)),
                ("TradingDay", s.InsertDate.ToString(CultureInfo.InvariantCulture)), ("InsertDate", s.InsertDate.ToString(CultureInfo.InvariantCulture)),
                ("InsertTime", s.InsertTime.ToString("000000", CultureInfo.InvariantCulture)), ("UpdateTime", s.InsertTime.ToString("000000", CultureInfo.InvariantCulture)),
                ("StatusMsg", "exercised at " + s.Value.ToString(CultureInfo.InvariantCulture)) })
                e.Items[key] = value ?? "";
        }

        private static void Fill(RptFilledOrder r, SimFill f)
        {
            r.ReportID = f.ReportID; r.OrderID = f.OrderID; r.BrokerID = f.BrokerID; r.Account = f.Account; r.Symbol = f.Symbol;
            r.Exchange = Queries.Part(f.Symbol, 2); r.SecurityType = Queries.Part(f.Symbol, 1);
            r.Side = f.Side; r.PositionEffect = f.PositionEffect; r.MatchedQty = f.Qty; r.MatchedPrice = P(f.Price);
            r.TransactDate = f.TransactDate; r.TransactTime = f.TransactTime; r.UserKey1 = f.UserKey1; r.UserKey2 = f.UserKey2;
        }
    }
}
