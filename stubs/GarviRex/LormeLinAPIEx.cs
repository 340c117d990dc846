// Stand-in for the trading core's quote COM client class GarviRex.LormeLinAPIEx: connects to the
// in-process stand-in core (QuoteCore), answers the symbol master, classification and lookup calls
// from its data files, and sends quotes, bars, trades and volume-by-price of subscribed symbols
// through OnQuoteData, and Black-Scholes Greeks of subscribed options (a position analysis for the
// Greeks type of a custom "Position" request, see QuoteAdvAPI). Subscriptions are kept per
// instance. Back-office queries go to the core's query service (TCoreSim.Queries).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarviRex
{
    public class LormeLinAPIEx
    {
        public event _ILormeLinAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ILormeLinAPIExEvents_OnQuoteDataEventHandler OnQuoteData;
        public event _ILormeLinAPIExEvents_OnQuoteDataSynEventHandler OnQuoteDataSyn;
        public event _ILormeLinAPIExEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;
        public event _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;
        public event _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;
        public event _ILormeLinAPIExEvents_OnSetTopicEventHandler OnSetTopic;
        public event _ILormeLinAPIExEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;
        public event _ILormeLinAPIExEvents_OnUserConfigUpdateEventHandler OnUserConfigUpdate;
        public event _ILormeLinAPIExEvents_OnGeneralQueryReturnEventHandler OnGeneralQueryReturn;

        readonly object sync = new object();
        // data type -> subscribed symbols (with the parameters of the last request)
        readonly Dictionary<int, Dictionary<string, DataParameters>> subs = new Dictionary<int, Dictionary<string, DataParameters>>();
        readonly HashSet<string> topics = new HashSet<string>();
        readonly HashSet<string> configs = new HashSet<string>();
        readonly TCoreSim.TopicReceiver configReceiver;
        static readonly Dictionary<string, string> userConfig = new Dictionary<string, string>();
        bool connected, ready;

        /// <summary>True once the core has handed this client its symbol master (classifications, lookup tables, hot months).</summary>
        public bool IsQuoteReady { get { return ready; } }


        public LormeLinAPIEx()
        {
            configReceiver = (string topic, int lParam, string strParam, ref object pvParam) => OnUserConfigUpdate?.Invoke(topic.Substring(ConfigTopic.Length), strParam);
        }

        /// <summary>
        /// Connects to the core, which holds its symbol master from its start; after this call
        /// returns the connection status follows as events, then IsQuoteReady turns true and the
        /// classifications and lookup tables are announced (once while connected).
        /// </summary>
        public int Login()
        {
            connected = true;
            QuoteCore.Attach(this);
            Task.Run(() =>
            {
                OnServerTimeDiff?.Invoke(0);
                OnCommandMsg?.Invoke((int)COMMAND_MSG_TYPE.COMMAND_MSG_TYPE_QUOTE_CONNECT_STATUS, (int)LormeLinConnectionStatus.CONNECT_STATUS_CONNECTED, "");
                OnGeneralServiceUpdate?.Invoke();
                OnUserConfigUpdate?.Invoke("DCORE.LOGIN.STATUS", "OK");
                lock (sync)
                {
                    if (!connected || ready) return;
                    ready = true;
                }
                OnSymbolClassificationsUpdate?.Invoke();
                OnSymbolLookupUpdate?.Invoke();
            });
            return 0;
        }

        public int LoginFinish() { return Login(); }

        /// <summary>The connection to the core ends (as LoginOut).</summary>
        public void Disconnect() { LoginOut(); }

        public int LoginOut()
        {
            QuoteCore.Detach(this);
            lock (sync)
            {
                subs.Clear();
                foreach (string t in topics) TCoreSim.Topics.Unsubscribe(t, Deliver);
                foreach (string c in configs) TCoreSim.Topics.Unsubscribe(ConfigTopic + c, configReceiver);
                topics.Clear();
                configs.Clear();
            }
            connected = ready = false;
            OnCommandMsg?.Invoke((int)COMMAND_MSG_TYPE.COMMAND_MSG_TYPE_QUOTE_CONNECT_STATUS, (int)LormeLinConnectionStatus.CONNECT_STATUS_DISCONNECTED, "");
            return 0;
        }

        /// <summary>
        /// Hands a back-office query for an account to the core (TCoreSim.Queries); its answer comes
        /// as OnGeneralQueryReturn with the caller's index and query name, after this call returns.
        /// 1 when sent, -1 when not logged in.
        /// </summary>
        public int GeneralQuery(int index, string queryName, string param, int encodeType, string accMask)
        {
            if (!connected) return -1;
            TCoreSim.Replies.Send(SynchronizationContext.Current, () =>
            {
                object result = TCoreSim.Queries.Answer(queryName, param, accMask);
                OnGeneralQueryReturn?.Invoke(index, queryName, ref result);
            });
            return 1;
        }

        public void SetSubscriptionLevel(int level) { }

        static DataParameters Params(object param)
        {
            var p = param as DataParameters;
            return p ?? new DataParameters { Symbol = Convert.ToString(param) };
        }

        /// <summary>Subscribes data of a kind (1 quote, 2 trades, 3 volume by price, 4 minute bars, 5 daily bars, 6 Greeks) for a symbol; answers the symbol, or "-1" for a symbol the core does not know.</summary>
        public string SubQuote(int dataType, object param)
        {
            DataParameters p = Params(param);
            if (QuoteCore.Resolve(p.Symbol) == null) return "-1";
            lock (sync)
            {
                Dictionary<string, DataParameters> set;
                if (!subs.TryGetValue(dataType, out set)) subs[dataType] = set = new Dictionary<string, DataParameters>();
                set[p.Symbol] = new DataParameters { Symbol = p.Symbol, SecurityType = p.SecurityType, StartTime = p.StartTime, EndTime = p.EndTime, GreeksType = p.GreeksType };
            }
            // The caller may reuse its parameter object for the next request at once.
            string symbol = p.Symbol;
            if (connected) Task.Run(() => Send(dataType, symbol));
            return symbol;
        }

        public string UnsubQuote(int dataType, object param)
        {
            DataParameters p = Params(param);
            lock (sync)
            {
                Dictionary<string, DataParameters> set;
                if (subs.TryGetValue(dataType, out set) && set.Remove(p.Symbol)) return p.Symbol;
            }
            return "-1";
        }

        /// <summary>Unsubscribes a symbol from every kind.</summary>
        public string UnsubQuoteEx(string symbol, int type)
        {
            lock (sync) foreach (var set in subs.Values) set.Remove(symbol);
            return symbol;
        }

        public string SubGreeks(object param) { return SubQuote((int)EQuoteType.emGreeks, param); }

        /// <summary>Called by the core when a contract has a new tick: sends it to the subscriptions of the contract and of its hot-month alias.</summary>
        internal void Publish(string contract)
        {
            var due = new List<Tuple<int, string>>();
            lock (sync)
                foreach (var kv in subs)
                    foreach (string symbol in kv.Value.Keys)
                        if (QuoteCore.Resolve(symbol) == contract) due.Add(Tuple.Create(kv.Key, symbol));
            foreach (var d in due) Send(d.Item1, d.Item2);
        }

        void Send(int dataType, string symbol)
        {
            DataParameters p;
            lock (sync)
            {
                Dictionary<string, DataParameters> set;
                if (!subs.TryGetValue(dataType, out set) || !set.TryGetValue(symbol, out p)) return;
            }
            QuoteFields q = QuoteCore.Snapshot(symbol);
            if (q == null) return;
            switch (dataType)
            {
                case (int)EQuoteType.emQuote:
                    OnQuoteData?.Invoke(q.SecurityType, dataType, q);
                    OnQuoteDataSyn?.Invoke(q.SecurityType, dataType, q, "");
                    break;
                case (int)EQuoteType.emTechanicalAnalysis:
                case (int)EQuoteType.emDayTechanicalAnalysis:
                    OnQuoteData?.Invoke(q.SecurityType, dataType, QuoteCore.Bars(symbol, dataType, p.StartTime, p.EndTime));
                    break;
                case (int)EQuoteType.emTimeAndSales:
                    OnQuoteData?.Invoke(q.SecurityType, dataType, QuoteCore.Trades(symbol, p.StartTime, p.EndTime));
                    break;
                case (int)EQuoteType.emGreeks:
                    OptionGreeks g = QuoteCore.Greeks(symbol, p.GreeksType);
                    if (g != null)
                    {
                        g.GreeksType = p.GreeksType;
                        OnQuoteData?.Invoke(q.SecurityType, dataType, g);
                        OnQuoteDataSyn?.Invoke(q.SecurityType, dataType, g, "");
                    }
                    break;
                case (int)EQuoteType.emPriceByVolume:
                    OnQuoteData?.Invoke(q.SecurityType, dataType, QuoteCore.Volumes(symbol, p.StartTime, p.EndTime));
                    break;
            }
        }

        /// <summary>
        /// The classification tree: the five arguments are the path (the fifth may hold two
        /// levels joined by '.'); answers the children below it as "code,name|code,name".
        /// </summary>
        public string GetSymbolClassifications(string level1, string level2, string level3, string level4, string level5)
        {
            QuoteCore.Load();
            QuoteCore.Node node = QuoteCore.Root;
            var path = new List<string> { level1, level2, level3, level4 };
            foreach (string code in path)
            {
                if (string.IsNullOrEmpty(code)) return Children(node);
                node = node.Child(code);
                if (node == null) return "";
            }
            if (string.IsNullOrEmpty(level5)) return Children(node);
            QuoteCore.Node last = node.Child(level5);
            if (last == null && level5.Contains("."))
            {
                string[] two = level5.Split(new[] { '.' }, 2);
                last = node.Child(two[0]);
                last = last == null ? null : last.Child(two[1]);
            }
            return last == null ? "" : Children(last);
        }

        static string Children(QuoteCore.Node node)
        {
            return string.Join("|", node.Children.Select(c => c.Code + "," + c.Name));
        }

        /// <summary>
        /// Finds symbols whose code or name contains the text (type 0), answered as
        /// "symbol,name|symbol,name", or "(null)" when none; a hot-month alias named in full
        /// answers itself with its contract's name, a symbol code ("TC.…") the core does not list
        /// (delisted) answers "". Type -3 answers the full symbol of a code. The text may be
        /// "page||count||text", which answers that page after the total.
        /// </summary>
        public string SymbolLookup(int type, string text)
        {
            QuoteCore.Load();
            text = text ?? "";
            if (type == (int)SymType.STP_Snapshot)
            {
                string full = QuoteCore.Instruments.Keys.FirstOrDefault(s => s == text || s.EndsWith("." + text));
                return full ?? "";
            }
            int page = -1, count = 0;
            string[] parts = text.Split(new[] { "||" }, StringSplitOptions.None);
            if (parts.Length == 3 && int.TryParse(parts[0], out page) && int.TryParse(parts[1], out count)) text = parts[2];
            else page = -1;
            var found = QuoteCore.Instruments.Values
                .Where(r => r["Symbol"].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || r["Name"].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(r => r["Symbol"] + "," + r["Name"]).ToList();
            if (page >= 0) return string.Join("|", new[] { found.Count.ToString() }.Concat(found.Skip(page * count).Take(count)));
            string contract = QuoteCore.Resolve(text);
            if (found.Count == 0 && contract != null) return text + "," + QuoteCore.Instruments[contract]["Name"];
            return found.Count > 0 ? string.Join("|", found) : text.StartsWith("TC.") ? "" : "(null)";
        }

        public string GetSymbolName(string symbol) { return QuoteCore.Field("Name", symbol); }

        public string GetInstrumentInfo(string key, string symbol) { return QuoteCore.Field(key, symbol); }

        public string GetExpirationDate(string symbol) { return QuoteCore.Field("ExpirationDate", symbol); }

        public string GetProductCurrency(string symbol) { return QuoteCore.Field("Currency", symbol); }

        /// <summary>1 stock, 2 future, 3 option; 0 for an unknown symbol.</summary>
        public int GetSymbolType(string symbol)
        {
            int t;
            return int.TryParse(QuoteCore.Field("SecurityType", symbol), out t) ? t : 0;
        }

        /// <summary>1 when some option of the master has the symbol as its underlying.</summary>
        public int isUnderlying(string symbol)
        {
            QuoteCore.Load();
            return QuoteCore.Instruments.Values.Any(r => r["Underlying"] == symbol) ? 1 : 0;
        }

        /// <summary>1 for a symbol the core trades (one of its master).</summary>
        public int isTSymbol(string symbol)
        {
            QuoteCore.Load();
            return QuoteCore.Instruments.ContainsKey(symbol ?? "") ? 1 : 0;
        }

        /// <summary>1 on Saturdays and Sundays (date yyyyMMdd or yyyy/MM/dd); the stand-in keeps no exchange calendar.</summary>
        public int isHoliday(string date, string symbol)
        {
            DateTime d;
            string s = (date ?? "").Replace("/", "").Replace("-", "");
            if (!DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return 0;
            return d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday ? 1 : 0;
        }

        /// <summary>Working days from today (or from "symbol|#|yyyyMMdd") up to the end date yyyyMMdd.</summary>
        public int GetTradeingDays(string symbol, int endDate)
        {
            DateTime from = DateTime.Today, to;
            string[] p = (symbol ?? "").Split(new[] { "|#|" }, StringSplitOptions.None);
            if (p.Length > 1) DateTime.TryParseExact(p[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out from);
            if (!DateTime.TryParseExact(endDate.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out to)) return int.MinValue;
            int days = 0;
            for (DateTime d = from; d <= to; d = d.AddDays(1))
                if (isHoliday(d.ToString("yyyyMMdd"), p[0]) == 0) days++;
            return days;
        }

        /// <summary>The rate of "FROM/TO" from Currencies.csv; "" for a pair the file lacks.</summary>
        public string GetCurrencyExchangeRate(string pair)
        {
            QuoteCore.Load();
            string[] ft = (pair ?? "").Split('/');
            if (ft.Length == 2 && ft[0] == ft[1]) return "1";
            foreach (string line in QuoteCore.CurrencyLines())
            {
                string[] c = line.Split(',');
                if (c.Length > 1 && c[0] == pair) return c[1];
            }
            return "";
        }

        /// <summary>Option valuations are not computed by the stand-in.</summary>
        public string GetOpionCalcValue(string symbol, string greeksType) { return ""; }

        /// <summary>0 when the master holds option contracts on the symbol, -1 when it holds none.</summary>
        public int GetOpionContract(string symbol, string request, string greeksType)
        {
            return isUnderlying(symbol) == 1 ? 0 : -1;
        }

        /// <summary>Values the core holds for this session; the stand-in has a general login type of 0.</summary>
        public string GetGeneralService(string key)
        {
            return key == "PERMISSIONS.General.LoginType" ? "0" : "";
        }

        /// <summary>
        /// Function 2 asks the core to prepare a data set (param2 names it) and reports it done
        /// through OnCommandMsg(4, 0, name); function 3 reads an item of a prepared set into
        /// param3, "" as the stand-in's sets hold none. Other functions do nothing here.
        /// </summary>
        public int DoSomething(int funcType, int param1, string param2, ref object param3)
        {
            if (funcType == 2)
            {
                string name = param2 ?? "";
                Task.Run(() => OnCommandMsg?.Invoke(4, 0, name));
            }
            else if (funcType == 3) param3 = "";
            return 0;
        }

        /// <summary>Topics go through the core's topic service, shared with the trade-side clients; a publish reaches subscribers through OnSetTopic.</summary>
        public void TopicSub(string topic)
        {
            lock (sync) topics.Add(topic);
            TCoreSim.Topics.Subscribe(topic, Deliver);
        }

        public void TopicUnsub(string topic)
        {
            lock (sync) topics.Remove(topic);
            TCoreSim.Topics.Unsubscribe(topic, Deliver);
        }

        public int TopicPublish(string topic, int lParam, string strParam, ref object pvParam)
        {
            return TCoreSim.Topics.Publish(topic, lParam, strParam, ref pvParam);
        }

        void Deliver(string topic, int lParam, string strParam, ref object pvParam)
        {
            OnSetTopic?.Invoke(topic, lParam, strParam, ref pvParam);
        }

        const string ConfigTopic = "USERCONFIG.";

        /// <summary>
        /// User settings the core keeps by name and function code, for every client of the
        /// process; a set reaches the clients that subscribed the name, a query this client,
        /// through OnUserConfigUpdate(name, "code|data").
        /// </summary>
        public void SetUserConfig(string name, int funcCode, string data)
        {
            if (funcCode == 6) Helpdesk.Post(name, data);
            lock (userConfig) userConfig[name + "|" + funcCode] = data;
            object none = null;
            TCoreSim.Topics.Publish(ConfigTopic + name, funcCode, funcCode + "|" + data, ref none);
        }

        public void SubUserConfig(string name, int funcCode)
        {
            lock (sync) configs.Add(name);
            TCoreSim.Topics.Subscribe(ConfigTopic + name, configReceiver);
        }

        static int cloudQuerySeq;

        /// <summary>A query to the cloud service (only its helpdesk is kept here); the answer comes through OnUserConfigUpdate under the returned query id, after this call returns.</summary>
        public string QueryCloud(string query)
        {
            string id = "cloud" + Interlocked.Increment(ref cloudQuerySeq);
            string answer = Helpdesk.Answer(query);
            if (answer != null)
                Task.Delay(50).ContinueWith(_ => OnUserConfigUpdate?.Invoke(id, answer));
            return id;
        }

        public void QueryUserConfig(string name, int funcCode)
        {
            string data;
            lock (userConfig) userConfig.TryGetValue(name + "|" + funcCode, out data);
            OnUserConfigUpdate?.Invoke(name, funcCode + "|" + (data ?? ""));
        }
    }
}
