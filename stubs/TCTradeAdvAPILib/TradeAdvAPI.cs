// Stand-in for the advanced trade COM client TradeAdvAPI (TCTradeAdvAPILib): the core's store of
// per-account trade settings, quote alerts (touched by the core's quote ticks), order-security
// rules, the monitor setting and the simulated positions, kept by the local core (TCoreSim) for
// every client alike.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using TCoreSim;

namespace TCTradeAdvAPILib
{
    public delegate void _ITradeAdvAPIEvents_OnSimPositionUpdateEventHandler(string strData);
    public delegate void _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler(string strData);

    public class OrderSecurityItem
    {
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string AlertID { get; set; } = "";
        public string UserKey { get; set; } = "";
        public int Action { get; set; }
        public int Status { get; set; }
        public int OpenLimit { get; set; }
        public int OcDelayTime { get; set; }
    }

    public class MCGORTMonitorSettingItem
    {
        public int Enable { get; set; }
        public int QuoteInfo { get; set; }
        public int TradeInfo { get; set; }
        public int ReportInfo { get; set; }
        public int FillInfo { get; set; }
        public int SignalInfo { get; set; }
        public string ExtSetting { get; set; } = "";
    }

    public class TradeAdvAPI
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> tradeCustom = new Dictionary<string, string>();
        private static readonly List<string> quoteAlerts = new List<string>();
        private static int alertSeq;
        private static readonly List<OrderSecurityItem> securities = new List<OrderSecurityItem>();
        private static readonly List<KeyValuePair<string, int>> simPositions = new List<KeyValuePair<string, int>>();
        private static MCGORTMonitorSettingItem monitor = new MCGORTMonitorSettingItem();

        private static readonly List<TradeAdvAPI> clients = new List<TradeAdvAPI>();
        private SynchronizationContext context;

        public event _ITradeAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITradeAdvAPIEvents_OnSimPositionUpdateEventHandler OnSimPositionUpdate;
        public event _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler OnQuoteAlertUpdate;

        static TradeAdvAPI() { Quotes.Ticked += Touch; }

        /// <summary>Connects to the core at the Host of TCoreSim.ini; -1 unless that is this machine.</summary>
        public int Connect(string host, string systemName)
        {
            if (!TradeCore.HostIsLocal()) return -1;
            context = SynchronizationContext.Current;
            lock (sync) if (!clients.Contains(this)) clients.Add(this);
            OnCommandMsg?.Invoke(2, 1, "");
            return 1;
        }

        public void Disconnect()
        {
            lock (sync) clients.Remove(this);
            OnCommandMsg?.Invoke(2, 0, "");
        }

        /// <summary>
        /// A tick of symbol: each of its alerts that is on (Status "1") and not yet touched whose
        /// field (1 last, 2 bid, 3 ask, 4 tick quantity, 5 volume; field % 10) meets its condition
        /// against its TouchValue is touched - its TouchTime becomes the UTC time (HHmmss) - and
        /// every connected client hears "OK" through OnQuoteAlertUpdate.
        /// </summary>
        private static void Touch(string symbol)
        {
            SimQuote q = Quotes.Get(symbol);
            bool touched = false;
            TradeAdvAPI[] targets;
            lock (sync)
            {
                for (int i = 0; i < quoteAlerts.Count; i++)
                {
                    JsonObject alert = JsonNode.Parse(quoteAlerts[i]).AsObject();
                    if ((string)alert["Symbol"] != symbol || (string)alert["Status"] != "1" || !string.IsNullOrEmpty((string)alert["TouchTime"])) continue;
                    int.TryParse((string)alert["TouchField"], out int field);
                    int.TryParse((string)alert["TouchCondition"], out int condition);
                    decimal? target = Quotes.TouchValue(field, (string)alert["TouchValue"]);
                    if (target == null || !Quotes.Meets(q.Field(field), condition, target.Value)) continue;
                    alert["TouchTime"] = System.DateTime.UtcNow.ToString("HHmmss");
                    quoteAlerts[i] = alert.ToJsonString();
                    touched = true;
                }
                targets = clients.ToArray();
            }
            if (!touched) return;
            foreach (TradeAdvAPI api in targets)
                Replies.Send(api.context, () => api.OnQuoteAlertUpdate?.Invoke("OK"));
        }

        public int SetTradeCustom(string brokerAccount, string symbol, string json)
        {
            lock (sync) tradeCustom[brokerAccount + "|" + symbol] = json;
            return 1;
        }

        public string GetTradeCustom(string brokerAccount, string symbol, string key)
        {
            lock (sync) return tradeCustom.TryGetValue(brokerAccount + "|" + symbol, out string json) ? json : "";
        }

        /// <summary>
        /// A quote-alert request, a JSON object: Command "Add" books the alert under a new AlertID,
        /// "Update" sets an AlertID's Status and TouchTime, "Del" sets its Status to "-1". The core
        /// answers "OK" through OnQuoteAlertUpdate; 0 when the AlertID is unknown, -1 when no request.
        /// </summary>
        public int SetQuoteAlert(string json)
        {
            JsonObject request;
            try { request = JsonNode.Parse(json) as JsonObject; } catch (JsonException) { request = null; }
            if (request == null) return -1;
            string command = (string)request["Command"] ?? "";
            lock (sync)
            {
                if (command == "Add")
                {
                    request.Remove("Command");
                    request["AlertID"] = (++alertSeq).ToString();
                    quoteAlerts.Add(request.ToJsonString());
                }
                else
                {
                    int index = quoteAlerts.FindIndex(a => (string)JsonNode.Parse(a)["AlertID"] == (string)request["AlertID"]);
                    if (index < 0) return 0;
                    JsonObject alert = JsonNode.Parse(quoteAlerts[index]).AsObject();
                    alert["Status"] = command == "Del" ? "-1" : (string)request["Status"];
                    if (command == "Update") alert["TouchTime"] = (string)request["TouchTime"] ?? "";
                    quoteAlerts[index] = alert.ToJsonString();
                }
            }
            OnQuoteAlertUpdate?.Invoke("OK");
            return 1;
        }

        public int GetQuoteAlertCount() { lock (sync) return quoteAlerts.Count; }

        public string GetQuoteAlert(int index) { lock (sync) return index >= 0 && index < quoteAlerts.Count ? quoteAlerts[index] : ""; }

        /// <summary>Adds or replaces (same AlertID) an order-security rule.</summary>
        public int SetOrderSecurity(OrderSecurityItem item)
        {
            lock (sync)
            {
                securities.RemoveAll(s => s.AlertID == item.AlertID && item.AlertID != "");
                securities.Add(item);
            }
            return 1;
        }

        public int GetSecurityItemCount(string account, string symbol) { lock (sync) return securities.Count(s => s.Account == account && s.Symbol == symbol); }

        public int GetOrderSecurity(string account, string symbol, int index, OrderSecurityItem item)
        {
            OrderSecurityItem s;
            lock (sync) s = securities.Where(x => x.Account == account && x.Symbol == symbol).ElementAtOrDefault(index);
            if (s == null) return 0;
            item.Account = s.Account; item.Symbol = s.Symbol; item.AlertID = s.AlertID; item.UserKey = s.UserKey;
            item.Action = s.Action; item.Status = s.Status; item.OpenLimit = s.OpenLimit; item.OcDelayTime = s.OcDelayTime;
            return 1;
        }

        public int SetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            lock (sync) monitor = new MCGORTMonitorSettingItem
            {
                Enable = item.Enable, QuoteInfo = item.QuoteInfo, TradeInfo = item.TradeInfo, ReportInfo = item.ReportInfo,
                FillInfo = item.FillInfo, SignalInfo = item.SignalInfo, ExtSetting = item.ExtSetting,
            };
            return 1;
        }

        public int GetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            lock (sync)
            {
                item.Enable = monitor.Enable; item.QuoteInfo = monitor.QuoteInfo; item.TradeInfo = monitor.TradeInfo;
                item.ReportInfo = monitor.ReportInfo; item.FillInfo = monitor.FillInfo; item.SignalInfo = monitor.SignalInfo; item.ExtSetting = monitor.ExtSetting;
            }
            return 1;
        }

        /// <summary>Sets a simulated position's quantity (0 removes it) and tells every client.</summary>
        public int SetSimPosition(string symbol, int qty, object param)
        {
            lock (sync)
            {
                simPositions.RemoveAll(p => p.Key == symbol);
                if (qty != 0) simPositions.Add(new KeyValuePair<string, int>(symbol, qty));
            }
            OnSimPositionUpdate?.Invoke(symbol);
            return 1;
        }

        public int GetSimPositionCount() { lock (sync) return simPositions.Count; }

        public int GetSimPosition(int index, ref string symbol)
        {
            lock (sync)
            {
                if (index < 0 || index >= simPositions.Count) return 0;
                symbol = simPositions[index].Key;
                return simPositions[index].Value;
            }
        }
    }
}
