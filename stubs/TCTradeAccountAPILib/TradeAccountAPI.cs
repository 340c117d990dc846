// Stand-in for the trade-account COM client (TCTradeAccountAPILib): brokers, investors and
// trade accounts of the local core's book (TCoreSim), auto-login flags and trade alerts. The
// simulated broker has no account groups, grants no business-type permission and keeps no
// passwords.
using System.Collections.Generic;
using System.Linq;
using TCoreSim;

namespace TCTradeAccountAPILib
{
    public enum LoginStatus { LoginStatus_Minimum = 0, LoginStatus_TryLogin = 1, LoginStatus_Login = 2 }

    public delegate void _ITradeAccountAPIEvents_OnTradeStatusEventHandler(string BrokerID, string InventorID, string InventorName, int Status);
    public delegate void _ITradeAccountAPIEvents_OnAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);

    public class ItemBase
    {
        internal readonly Dictionary<string, string> Items = new Dictionary<string, string>();
        public string GetItemData(string key) => Items.TryGetValue(key, out string v) ? v : GetType().GetProperty(key)?.GetValue(this)?.ToString() ?? "";
    }

    public class BrokerItem : ItemBase
    {
        public string BrokerID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public int CanChangePassword { get; set; }
    }

    public class InvestorItem : ItemBase
    {
        public string BrokerID { get; set; } = "";
        public string InvestorID { get; set; } = "";
        public string Adapter { get; set; } = "";
    }

    public class AccountItem : ItemBase
    {
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string InvestorID { get; set; } = "";
        public string InvestorName { get; set; } = "";
        public string AccountType { get; set; } = "";
        public int BrokerType { get; set; }
        public string OrderExchange { get; set; } = "";
        public int Status { get; set; }
    }

    /// <summary>An account group; the simulated broker has none.</summary>
    public class GroupAccountItem : ItemBase
    {
        public int UserAdd { get; set; }
        public string GetGroupName() => "";
        public int GetSubAccountCount() => 0;
        public int GetGrpAcctOrdType() => 0;
        public int GetSubAccountItem(int index, AccountItem item) => 0;
    }

    public class TradeAlertItem
    {
        public string AlertID { get; set; } = "";
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolType { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Frequency { get; set; } = "";
        public string Extend { get; set; } = "";
        public string UserKey { get; set; } = "";
        public int Action { get; set; }
        public int Status { get; set; }
        public int Side { get; set; }
        public int ConditionType { get; set; }
        public int Interval { get; set; }
        public int Trades { get; set; }
    }

    public class TradeAccountAPI
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, int> autoLogin = new Dictionary<string, int>();
        private static readonly List<TradeAlertItem> alerts = new List<TradeAlertItem>();

        public event _ITradeAccountAPIEvents_OnTradeStatusEventHandler OnTradeStatus;
        public event _ITradeAccountAPIEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler OnGroupAccountUpdate;
        /// <summary>MsgType 2: connection (code 1 connected, 0 not); MsgType 3: brokers ready (code = broker count).</summary>
        public event _ITradeAccountAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        /// <summary>Connects to the core at the Host of TCoreSim.ini (-1 unless this machine), reports the brokers ready and each account logged in.</summary>
        public int Connect(string host, string systemName)
        {
            if (!TradeCore.HostIsLocal()) return -1;
            OnCommandMsg?.Invoke(2, 1, "");
            OnCommandMsg?.Invoke(3, Brokers().Count, "");
            var accounts = TradeCore.Accounts();
            OnAccountUpdate?.Invoke(accounts.Count);
            foreach (var a in accounts) OnTradeStatus?.Invoke(a.BrokerID, a.Account, a.AccountName, (int)LoginStatus.LoginStatus_Login);
            return 1;
        }

        public void Disconnect() { }

        private static List<string> Brokers() => TradeCore.Accounts().Select(a => a.BrokerID).Distinct().ToList();

        public int GetBroker(int index, BrokerItem item)
        {
            var brokers = Brokers();
            if (index < 0 || index >= brokers.Count) return 0;
            item.BrokerID = item.BrokerName = brokers[index];
            return 1;
        }

        public int GetInvestor(int index, InvestorItem item)
        {
            var accounts = TradeCore.Accounts();
            if (index < 0 || index >= accounts.Count) return 0;
            item.BrokerID = accounts[index].BrokerID; item.InvestorID = accounts[index].Account;
            return 1;
        }

        /// <summary>The simulated broker belongs to no broker group.</summary>
        public string GetBrokerGroup(string brokerID) => "";

        /// <summary>Index -1 (item null) counts the accounts of the investor; else fills item and returns 1.</summary>
        public int GetAccount(string brokerID, string investorID, int index, AccountItem item)
        {
            var list = TradeCore.Accounts().Where(a => a.BrokerID == brokerID && a.Account == investorID).ToList();
            if (index < 0) return list.Count;
            if (index >= list.Count || item == null) return 0;
            var a = list[index];
            item.BrokerID = a.BrokerID; item.Account = a.Account; item.AccountName = a.AccountName; item.AccountType = a.AccountType; item.Status = a.Status;
            return 1;
        }

        public int GetAccountStatus(string brokerID, string investorID) =>
            (int)(TradeCore.FindAccount(brokerID + "-" + investorID) != null ? LoginStatus.LoginStatus_Login : LoginStatus.LoginStatus_Minimum);

        public string GetAccountPassword(string brokerID, string investorID) => "";

        public int ResetAccountPassword(string brokerID, string investorID) => -5;

        public int GetAutoLogin(string brokerID, string investorID) { lock (sync) return autoLogin.TryGetValue(brokerID + "-" + investorID, out int v) ? v : 0; }

        public int SetAutoLogin(string brokerID, string investorID, int value) { lock (sync) autoLogin[brokerID + "-" + investorID] = value; return 1; }

        public int GetGroupAccount(int index, GroupAccountItem item) => 0;

        public int AddGroupAccount(string groupName, object info) => -5;

        public int RemoveGroupAccount(string groupName) => -5;

        /// <summary>The broker grants no business types here.</summary>
        public string GetPermission(string sessionKey, string name) => "";

        /// <summary>Adds or replaces (same AlertID) a trade alert.</summary>
        public int SetTradeAlert(TradeAlertItem item)
        {
            lock (sync)
            {
                alerts.RemoveAll(a => a.AlertID == item.AlertID && item.AlertID != "");
                alerts.Add(item);
            }
            return 1;
        }

        public int GetTradeAlertItemCount(string account, string symbol) { lock (sync) return alerts.Count(a => a.Account == account && a.Symbol == symbol); }

        public int GetTradeAlert(string account, string symbol, int index, TradeAlertItem item)
        {
            TradeAlertItem a;
            lock (sync) a = alerts.Where(x => x.Account == account && x.Symbol == symbol).ElementAtOrDefault(index);
            if (a == null) return 0;
            foreach (var p in typeof(TradeAlertItem).GetProperties()) p.SetValue(item, p.GetValue(a));
            return 1;
        }

        /// <summary>The symbols that have trade alerts, joined by ';'.</summary>
        public string GetTradeAlertSymbolList() { lock (sync) return string.Join(";", alerts.Select(a => a.Symbol).Distinct()); }
    }
}
