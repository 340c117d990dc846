/*
 * Keeps one process-wide host that owns the trade client and the account data the order boxes
 * read. The first read of Host creates it, registers it for the futures/options order message and
 * connects the client on a separate thread. The client's account callback rebuilds the account and
 * group maps, queries each account's positions and funds, stores the replies, and announces each
 * refresh except funds by message; trade-cost replies are forwarded the same way. ShowOrderBox
 * reuses or opens popup windows, tracked in static collections together with the boxes whose
 * symbol is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCTradeWrapperAPILib;
using static I4Framework.Define;
using OrderBoxWindow = BraroVan.OrderBoxWindow;
using ACCOUNT_DATA_TYPE = TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE;

namespace NewOrderBox
{
    /// <summary>The kind of box a caller asks for: a plain order, a close of a position, a covered order.</summary>
    public enum NewOrderType { Normal = 0, Close = 1, Exercise = 2 }

    /// <summary>One account's funds as the order box's sell check reads them.</summary>
    public class MarginData
    {
        public string Currency2System = "";
        /// <summary>Excess equity in money; long.MinValue when the core has none.</summary>
        public long ExcessEquityQuery = long.MinValue;
    }

    /// <summary>
    /// Host of the new-order boxes: one trade client shared by every OrderBox, the accounts, account
    /// groups, positions and funds it reports (passed on to the boxes as NewOrderBox_OnAccountUpdate),
    /// the trading-cost check (answered as NewOrderBox_CheckTradeCostResult), and the popup windows
    /// that show a box (ShowOrderBox).
    /// </summary>
    public class MutilControl
    {
        /// <summary>
        /// Created once under hostLock by the Host getter and never replaced there, so every box in
        /// the process shares the same host and trade client.
        /// </summary>
        private static MutilControl host;
        private static readonly object hostLock = new object();
        /// <summary>
        /// Popup windows opened by ShowOrderBox, in opening order; each window removes itself in
        /// its Closed handler.
        /// </summary>
        private static readonly List<OrderBoxWindow> windows = new List<OrderBoxWindow>();
        /// <summary>
        /// Boxes compared by reference; ChangeStateWin adds and removes them, and a window showing
        /// a box in this set is not reused.
        /// </summary>
        private static readonly HashSet<OrderBox> lockedBoxes = new HashSet<OrderBox>();

        /// <summary>
        /// Null until InitTradeAPI has run on its own thread; DoCheckTradeCost and
        /// OnFrameworkMessageEx test for null before using it.
        /// </summary>
        public CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Keyed "BrokerID-Account" and rebuilt in full on each account list; the lock taken on
        /// this dictionary also covers the group dictionaries below.
        /// </summary>
        public Dictionary<string, ADIAccount> accountMap = new Dictionary<string, ADIAccount>();
        public Dictionary<string, ADIAccount> accountGroupMap = new Dictionary<string, ADIAccount>();
        public Dictionary<string, ADIAccount> dic_BrokerIDAccount2ADIAccount = new Dictionary<string, ADIAccount>();
        public Dictionary<string, ADIAccount> dic_BrokerIDAccount2Group = new Dictionary<string, ADIAccount>();
        public Dictionary<string, List<string>> accountGroupDetail = new Dictionary<string, List<string>>();
        /// <summary>
        /// Keyed by the account mask a position update came with; each update replaces that mask's
        /// whole list.
        /// </summary>
        public Dictionary<string, List<PositionData>> dict_position = new Dictionary<string, List<PositionData>>();
        /// <summary>
        /// Keyed by account mask; written only when the funds record is read successfully.
        /// </summary>
        public Dictionary<string, MarginData> marginMap = new Dictionary<string, MarginData>();
        /// <summary>
        /// Only accounts reporting a BrokerGroup get an entry, and this map is not cleared when
        /// accountMap is rebuilt.
        /// </summary>
        public Dictionary<string, string> dict_brokerGroup = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, int>> dict_enable_cover_qty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, NOPFutOpt> dict_futopt = new Dictionary<string, NOPFutOpt>();
        public Dictionary<string, Timer> dict_timer = new Dictionary<string, Timer>();

        /// <summary>The shared host; the first use connects its trade client.</summary>
        public static MutilControl Host
        {
            get
            {
                lock (hostLock)
                {
                    if (host == null)
                    {
                        host = new MutilControl();
                        // Registration comes before the client exists, so an order message
                        // arriving before InitTradeAPI finishes is only logged, with ret -1.
                        Func.RegisterMessage(host, "NewOrderBox_NewFutOptOrder");
                        // Connecting runs on a new thread so Host returns at once; the host it
                        // returns may still have a null TradeAPI.
                        new Thread(host.InitTradeAPI).Start();
                    }
                    return host;
                }
            }
        }

        /// <summary>Creates the trade client, wires its handlers and only then connects, so the account list sent on connecting arrives.</summary>
        private void InitTradeAPI()
        {
            try
            {
                CTCTradeAPIEx api = new CTCTradeAPIEx();
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                api.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                // TradeAPI is assigned before Connect because the account handler calls
                // TradeAPI.GetAccountData, and the account list can arrive while connecting.
                TradeAPI = api;
                api.Connect(".", "", "", 0);
            }
            catch (Exception ex)
            {
                // Nothing starts another attempt: host is already set, so Host never runs
                // InitTradeAPI again.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The client reports which data kind changed, for which account mask, and how many records
        /// there are; each branch reads the records by index through GetAccountData and, except for
        /// funds, then messages the boxes.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                if (dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT)
                {
                    lock (accountMap)
                    {
                        // Clearing first means an account absent from the new list disappears; a
                        // record the client does not return with result 1 is skipped.
                        accountMap.Clear();
                        dic_BrokerIDAccount2ADIAccount.Clear();
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount account = new ADIAccount();
                            if (TradeAPI.GetAccountData(dataType, i, "", account) != 1) continue;
                            // Broker "B1" and account "123" give key "B1-123", the same form
                            // DoCheckTradeCost sends as the account mask.
                            string key = account.BrokerID + "-" + account.Account;
                            accountMap[key] = account;
                            dic_BrokerIDAccount2ADIAccount[key] = account;
                            string brokerGroup = account.GetStringItem("BrokerGroup");
                            // With BrokerGroup "G" the entry for "B1-123" becomes "G-123".
                            if (!string.IsNullOrEmpty(brokerGroup)) dict_brokerGroup[key] = brokerGroup + "-" + account.Account;
                        }
                    }
                    // Each account's positions and funds are asked for; they come back as updates below.
                    foreach (ADIAccount account in accountMap.Values.ToList())
                    {
                        // The queries run outside the lock over a ToList copy, so an account
                        // refresh arriving meanwhile cannot change the collection being
                        // enumerated.
                        TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION, account.BrokerID, account.Account);
                        TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, account.BrokerID, account.Account);
                    }
                    // The refresh kind goes as the number of the Message value in text; account,
                    // group and position refreshes all share the NewOrderBox_OnAccountUpdate
                    // group.
                    Func.SendMessage(this, MessageType.Data, ((int)Message.ACCOUNT_DATA_TYPE_ACCOUNT).ToString(), "NewOrderBox_OnAccountUpdate");
                }
                else if (dataType == (int)TCAcctQueryType.Query_AccountGroup)
                {
                    // Groups are rebuilt under the same lock as accounts, so the two rebuilds
                    // never interleave.
                    lock (accountMap)
                    {
                        accountGroupMap.Clear();
                        dic_BrokerIDAccount2Group.Clear();
                        accountGroupDetail.Clear();
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount group = new ADIAccount();
                            // Here any positive result counts as a record, not only 1.
                            if (TradeAPI.GetAccountData(dataType, i, "", group) <= 0) continue;
                            string key = group.BrokerID + "-" + group.Account;
                            accountGroupMap[key] = group;
                            dic_BrokerIDAccount2Group[key] = group;
                            List<string> members = new List<string>();
                            for (int j = 0; j < group.GetSubAccountCount(); j++) members.Add(group.GetSubAccountData(j));
                            accountGroupDetail[key] = members;
                        }
                    }
                    Func.SendMessage(this, MessageType.Data, ((int)Message.ACCOUNT_DATA_TYPE_GROUP).ToString(), "NewOrderBox_OnAccountUpdate");
                }
                else if (dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION || dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION
                    || dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYMBOL_POSITION)
                {
                    // The three position kinds share this path and one dictionary, so whichever
                    // arrives last for a mask replaces the list.
                    List<PositionData> list = new List<PositionData>();
                    for (int i = 0; i < itemCount; i++)
                    {
                        ADIPosition p = new ADIPosition();
                        if (TradeAPI.GetAccountData(dataType, i, accMask, p) != 1 || p.Symbol == "") continue;
                        // Quantities are net long minus short: 5 long and 2 short give Qty 3,
                        // while Available takes only LongAvailable.
                        list.Add(new PositionData
                        {
                            BrokerID = p.BrokerID, Account = p.Account, Symbol = p.Symbol,
                            Qty = p.SumLongQty - p.SumShortQty,
                            TQty = p.TodayLongQty - p.TodayShortQty,
                            YQty = p.YdLongQty - p.YdShortQty,
                            Available = p.LongAvailable
                        });
                    }
                    // The list is built outside the lock and swapped in by one assignment, so the
                    // lock is held only for the swap.
                    lock (dict_position) dict_position[accMask] = list;
                    Func.SendMessage(this, MessageType.Data, ((int)Message.ACCOUNT_POSITION_UPDATED).ToString(), "NewOrderBox_OnAccountUpdate");
                }
                else if (dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN)
                {
                    ADIMargin m = new ADIMargin();
                    // Only record 0 is read, and a failed read leaves the mask's earlier funds in
                    // place. Integer division drops fractions, so 2,500,999,999 becomes 2,500,
                    // while long.MinValue is kept as is so it still means none.
                    if (TradeAPI.GetAccountData(dataType, 0, accMask, m) == 1)
                    {
                        // The core gives money scaled by 10^6.
                        marginMap[accMask] = new MarginData
                        {
                            Currency2System = m.CurrencyToSystem,
                            ExcessEquityQuery = m.ExcessEquity == long.MinValue ? long.MinValue : m.ExcessEquity / 1000000
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so none propagates back into the client's
                // callback.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>A futures/options order a box sent while it saw no trade client goes out through this host's.</summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Anything other than an NOPFutOpt in the NewOrderBox_NewFutOptOrder group is ignored.
            NOPFutOpt order = MsgData as NOPFutOpt;
            if (Group.ToString() != "NewOrderBox_NewFutOptOrder" || order == null) return;
            // With no client yet, nothing is sent and -1 is logged as the result; otherwise
            // NewOrder2's return value is only logged.
            int ret = TradeAPI == null ? -1 : TradeAPI.NewOrder2(9, order);
            Func.SystemLogger(LogStatus.Info, this, "[NewOrderBox_NewFutOptOrder] ret=" + ret + " symbol=" + order.Symbol + " account=" + order.BrokerID + "-" + order.Account);
        }

        /// <summary>A trading-cost reply {"ID":..,"RESULT":..} goes to the boxes as "ID,RESULT".</summary>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // A null result becomes ""; that string, like any reply that is not valid JSON,
                // makes JObject.Parse throw, which is logged below.
                string result = varQueryResult == null ? "" : varQueryResult.ToString();
                Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnGeneralQueryReturn] " + lIndex + " " + strQueryName + " " + result);
                // The ERROR test is case-insensitive through ToUpper, so a reply starting "error"
                // is dropped as well.
                if (strQueryName == "CheckTradeCost" && !result.ToUpper().StartsWith("ERROR"))
                {
                    JObject json = JObject.Parse(result);
                    string id = json["ID"] == null ? "" : json["ID"].ToString();
                    string allow = json["RESULT"] == null ? "" : json["RESULT"].ToString();
                    // Both fields must be non-empty: {"ID":"abc","RESULT":"1"} is sent as "abc,1",
                    // and the caller matches "abc" against the id DoCheckTradeCost returned.
                    if (id != "" && allow != "")
                    {
                        Func.SendMessage(this, MessageType.Data, id + "," + allow, "NewOrderBox_CheckTradeCostResult");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the core whether a sale covers its trading costs. Answers the request id the reply
        /// will carry, or "" when the check is switched off or the order lacks what it needs.
        /// </summary>
        public string DoCheckTradeCost(string brokerID, string account, string symbol, int qty, string price, int orderType, int positionEffect, int timeInForce)
        {
            // The setting EnableCheckTradeCost must be exactly "1" (default "0"); on any of these
            // early returns no query is sent, so "" means no reply will follow.
            if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) != "1" || qty <= 0 || string.IsNullOrEmpty(symbol)
                || string.IsNullOrEmpty(brokerID) || string.IsNullOrEmpty(account) || TradeAPI == null)
            {
                return "";
            }
            decimal p;
            // A price that does not parse as a decimal is sent as "0"; one that parses is sent as
            // the original text.
            if (!decimal.TryParse(price, out p)) price = "0";
            // A new GUID per call is sent as the ID parameter and returned, so each request has
            // its own id to match against.
            string id = Guid.NewGuid().ToString();
            // For example
            // SYMBOL=A&VOLUME=100&ORDERTYPE=2&PRICE=10.5&POSITIONEFFECT=4&TIMEINFORCE=1&ID=<id>;
            // the values are joined as they are, without URL encoding.
            string param = "SYMBOL=" + symbol + "&VOLUME=" + qty + "&ORDERTYPE=" + orderType + "&PRICE=" + price + "&POSITIONEFFECT=" + positionEffect + "&TIMEINFORCE=" + timeInForce + "&ID=" + id;
            int ret = TradeAPI.GeneralQuery(1, "CheckTradeCost", param, 1, brokerID + "-" + account);
            Func.SystemLogger(LogStatus.Debug, this, "[DoCheckTradeCost] GeneralQuery ret=" + ret + " param=" + param + " accMask=" + brokerID + "-" + account);
            // The id is returned whatever GeneralQuery answered; ret is only logged.
            return id;
        }

        /// <summary>Records whether a box's symbol is locked; ShowOrderBox leaves a locked box's symbol alone.</summary>
        public static void ChangeStateWin(OrderBox box, bool locked)
        {
            if (locked) lockedBoxes.Add(box);
            else lockedBoxes.Remove(box);
        }

        /// <summary>
        /// Shows a box for the symbol: the first open box whose symbol is not locked takes the new
        /// data, else a new popup window is opened. accountList holds "BrokerID,Account" entries; the
        /// first is used when no account is given.
        /// </summary>
        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string price, List<string> accountList)
        {
            try
            {
                // Windows are tried in opening order, so the oldest open window whose box is not
                // locked takes the new data.
                OrderBoxWindow win = windows.FirstOrDefault(w => !lockedBoxes.Contains(w.Content as OrderBox));
                if (win == null)
                {
                    // A new box starts with orderTypeSelect 0 and tick "0", the same values passed
                    // to SetData for a reused box.
                    OrderBox box = new OrderBox(type, account, brokerid, symbol, qty, side, price, accountList, 0, "0");
                    win = new OrderBoxWindow();
                    win.Content = box;
                    OrderBoxWindow closing = win;
                    // Closing removes this window from windows and its box from lockedBoxes, so
                    // neither collection keeps a closed box.
                    win.Closed += (s, e) => { windows.Remove(closing); lockedBoxes.Remove(box); };
                    windows.Add(win);
                }
                else
                {
                    (win.Content as OrderBox).SetData(type, account, brokerid, symbol, qty, side, price, accountList, 0, "0");
                }
                // Activate after Show brings an already open window to the front as well.
                win.Show();
                win.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
