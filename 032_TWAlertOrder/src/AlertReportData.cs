using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using I4Framework;
using TCoreAPI;

namespace TWAlertOrder
{
    /// <summary>
    /// One row of the alert lists: a touch order's execution report (ExecType from the core), a quote
    /// alert (ExecType -1) or a touch order kept in AlertOrder_&lt;account&gt;.ini and not yet sent again
    /// (ExecType -2). The order's summary and its condition text travel in UserKey2 as
    /// "TWAlertOrder PlaceOrder &lt;order&gt;@&lt;touch symbol&gt;@&lt;condition&gt;".
    /// </summary>
    public class AlertReportData : INotifyPropertyChanged
    {
        private const string UserKey2Head = "TWAlertOrder PlaceOrder ";

        public event PropertyChangedEventHandler PropertyChanged;

        public AlertReportData(string date, string time, string brokerID, string account, string reportID, int buySell, int positionEffect,
            int orderQty, int cumQty, string stopPrice, string orderPrice, string execTypeText, string userKey1, int orderType, int timeInForce,
            string orderID, string orderSeq, int execType, int leavesQty, string symbol, string touchConditionText, int originalQty, int errorCode,
            string userKey2, string contingentSymbol, int dayTrade, int touchField, int touchCondition, string extCommands, string priceString)
        {
            _Date = date; _Time = time; BrokerID = brokerID; Account = account; ReportID = reportID; BuySell = buySell;
            PositionEffect = positionEffect; OrderQty = orderQty; CumQty = cumQty; _StopPrice = stopPrice; _OrderPrice = orderPrice;
            _ExecTypeText = execTypeText; UserKey1 = userKey1; OrderType = orderType; TimeInForce = timeInForce; OrderID = orderID;
            OrderSeq = orderSeq; ExecType = execType; LeavesQty = leavesQty; Symbol = symbol; OriginalQty = originalQty; ErrorCode = errorCode;
            UserKey2 = userKey2; ContingentSymbol = contingentSymbol; DayTrade = dayTrade; TouchField = touchField; TouchCondition = touchCondition;
            ExtCommands = extCommands; PriceString = priceString;
            string[] parts = (userKey2 ?? "").Split('@');
            _OrderData = parts[0].StartsWith(UserKey2Head) ? parts[0].Substring(UserKey2Head.Length) : "";
            _TouchConditionData = parts.Length > 2 ? parts[2] : touchConditionText;
            ProductName = Util.GetSymbolName(contingentSymbol);
            _ProductNameString = ProductName;
            // A report of the core is a working order until the user turns it off.
            _AlertActiveBtnChecked = execType >= 0;
        }

        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string ReportID { get; set; }
        public int BuySell { get; set; }
        public int PositionEffect { get; set; }
        public int OrderQty { get; set; }
        public int CumQty { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public string OrderID { get; set; }
        public string OrderSeq { get; set; }
        public int ExecType { get; set; }
        public int LeavesQty { get; set; }
        public string Symbol { get; set; }
        public int OriginalQty { get; set; }
        public int ErrorCode { get; set; }
        public string ContingentSymbol { get; set; }
        public int DayTrade { get; set; }
        public int TouchField { get; set; }
        public int TouchCondition { get; set; }
        public string ExtCommands { get; set; }
        public string PriceString { get; set; }
        public string ProductName { get; set; }
        /// <summary>1 once the touch condition was met.</summary>
        public int Triggered { get; set; }
        /// <summary>The INI section the row is kept under ("" when not kept).</summary>
        public string Section { get; set; } = "";
        public string TradeDate { get; set; } = "";
        public string PreTradeDate { get; set; } = "";
        public string NextTradeDate { get; set; } = "";
        public string OrderQtyString => OrderQty.ToString();
        public string OriginalQtyString => OriginalQty.ToString();

        private string _Date, _Time, _StopPrice, _OrderPrice, _ExecTypeText, _OrderData, _TouchConditionData, _ProductNameString, _ExecTypeTextString;
        private bool _AlertActiveBtnEnable, _AlertActiveBtnChecked, _AlertActiveCkbEnable, _ActiveBtnVisible, _CancelBtnVisible;

        public string Date { get => _Date; set => Set(ref _Date, value); }
        public string Time { get => _Time; set => Set(ref _Time, value); }
        public string StopPrice { get => _StopPrice; set => Set(ref _StopPrice, value); }
        public string OrderPrice { get => _OrderPrice; set => Set(ref _OrderPrice, value); }
        public string ExecTypeText { get => _ExecTypeText; set => Set(ref _ExecTypeText, value); }
        /// <summary>The order's summary: side, product, open/close, time in force, price, quantity and account.</summary>
        public string OrderData { get => _OrderData; set => Set(ref _OrderData, value); }
        /// <summary>The touch condition as shown: field, condition and value.</summary>
        public string TouchConditionData { get => _TouchConditionData; set => Set(ref _TouchConditionData, value); }
        public string ProductNameString { get => _ProductNameString; set => Set(ref _ProductNameString, value); }
        public string ExecTypeTextString { get => _ExecTypeTextString; set => Set(ref _ExecTypeTextString, value); }
        /// <summary>The row can still be modified, turned on or off and cancelled as a whole.</summary>
        public bool AlertActiveBtnEnable { get => _AlertActiveBtnEnable; set => Set(ref _AlertActiveBtnEnable, value); }
        /// <summary>The row's on/off box: on while the condition is watched.</summary>
        public bool AlertActiveBtnChecked { get => _AlertActiveBtnChecked; set => Set(ref _AlertActiveBtnChecked, value); }
        public bool AlertActiveCkbEnable { get => _AlertActiveCkbEnable; set => Set(ref _AlertActiveCkbEnable, value); }
        public bool ActiveBtnVisible { get => _ActiveBtnVisible; set => Set(ref _ActiveBtnVisible, value); }
        public bool CancelBtnVisible { get => _CancelBtnVisible; set => Set(ref _CancelBtnVisible, value); }

        /// <summary>
        /// For a report: a fill shows the condition was met; a working order that was not touched
        /// yet can be turned off, modified and cancelled; every report can be cancelled or hidden.
        /// </summary>
        public void SetBtnEnable()
        {
            Triggered = CumQty > 0 ? 1 : 0;
            AlertActiveBtnEnable = LeavesQty > 0 && Triggered == 0;
            AlertActiveCkbEnable = AlertActiveBtnEnable;
            if (!AlertActiveBtnEnable) AlertActiveBtnChecked = false;
            ActiveBtnVisible = true;
            CancelBtnVisible = true;
        }

        /// <summary>The product and status texts of the row, from its trigger state and the core's status text.</summary>
        public void SetReportExecTypeTextString()
        {
            ProductNameString = Triggered == 1 ? ProductName + " " + (string)Func.GetResource("TWAlertOrder.k03", "(已觸發)") : ProductName;
            ExecTypeTextString = ErrorCode != 0 ? ExecTypeText + " (" + ErrorCode + ")" : ExecTypeText;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
