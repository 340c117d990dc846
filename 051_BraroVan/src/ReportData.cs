/*
 * Holds one row of an order or trade report as a bindable object. The constructor takes the raw
 * column values, normalises some of them, and computes display-only values once: ShowID, the Note
 * text, the C7 label, BtnEnable, ColorSide and ColorExecType. After construction, only the
 * ExecType and ShowID setters recompute a derived value. Every other setter compares the new value
 * with the stored one and returns early when they are equal; otherwise it stores the value and
 * raises PropertyChanged through Notify, so a bound view refreshes only on a real change. BuySell,
 * DOrderPrice and ShowAccount format the stored strings each time they are read.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Linq;

namespace BraroVan
{
    public class ReportData:INotifyPropertyChanged
    {
        private string _BrokerID;
        private string _Date;
        private string _Time;
        private string _Account;
        private string _AccountName;
        public string _ReportID;
        private string _Product;
        public string _BuySell;
        private string _C7;
        private string _Status;
        private int _OrderQty;
        private int _CumQty;
        private string _OrderPrice;
        private string _AvgPrice;
        private string _C13;
        private string _C14;
        private string _StopPrice;
        private string _Note;
        private string _C17;
        private string _OrderType;
        private string _TimeInForce;
        private bool _BtnEnable;
        private string _OrderID;
        /// <summary>
        /// Shown in place of OrderID. It is filled from ReportID when OrderID is empty, both by the
        /// constructor and by the ShowID setter.
        /// </summary>
        private string _ShowID;
        private string _COND;
        private string _ItsOdSeq;
        private int _ExecType;
        private int _LeavesQty;
        private string _StrikePrice;
        private string _CallPut;
        private string _Symbol;
        /// <summary>
        /// Colour code for the side: 3 when _BuySell is "1", otherwise 4. It is set only in the
        /// constructor or through ColorSide.
        /// </summary>
        private int _ColorSide;
        /// <summary>
        /// Colour code, from 0 to 3, derived from _ExecType. The constructor and the ExecType
        /// setter use the same mapping, so the two must be kept in step.
        /// </summary>
        private int _ColorExecType;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached. Each setter
        /// passes its own property name, and that name must match the property exactly or bindings
        /// will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            { this.PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        /// <summary>
        /// Positional order matters: c8 is stored as Status, and stopprice comes before orderprice
        /// even though the fields are declared the other way round. accountname defaults to "",
        /// which makes ShowAccount show the bare account.
        /// </summary>
        public ReportData(string date
                         ,string time
                         ,string account
                         ,string brokerid
                         ,string reportID
                         ,string product
                         ,string buysell
                         ,string c7
                         ,string c8
                         ,int orderqty
                         ,int cumqty
                         ,string stopprice
                         ,string orderprice
                         ,string avgprice
                         ,string c13
                         ,string note
                         ,string c17
                         ,string ordertype
                         ,string timeinforce
                         ,string orderID
                         ,string cond
                         ,string itsodseq
                         ,int exectype
                         ,int leavesqty
                         ,string strikeprice
                         ,string callput
                         ,string symbol
                         ,string accountname = "")    
        {
            _Date = date;
            _Time = time;
            _Account = account;
            _ReportID = reportID;
            _Product = product;
            _BrokerID = brokerid;
            _BuySell = buysell;
            _C7 = c7;
            _Status = c8;
            _OrderQty = orderqty;
            _CumQty = cumqty;
            _OrderPrice = orderprice;
            _AvgPrice = avgprice;
            _C13 = c13;
            _StopPrice = stopprice;
            _Note = note;
            _C17 = c17;
            _OrderType = ordertype;
            _TimeInForce = timeinforce;
            _OrderID = orderID;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _Symbol = symbol;
            _AccountName = accountname;

            _COND = cond;
            _ItsOdSeq = itsodseq;
            _ExecType = exectype;
            _LeavesQty = leavesqty;

            // Any quantity at or below AccountManager.INT_NO_VALUE is shown as 0 instead of as the
            // raw value.
            if (_OrderQty <= AccountManager.INT_NO_VALUE)
            { _OrderQty = 0; }
         
            // Only the empty string falls back to ReportID. A null OrderID is not equal to "", so
            // ShowID becomes null in that case.
            if (_OrderID == "")
            { _ShowID = _ReportID; }
            else
            { _ShowID = _OrderID; }
            // Keeps only the text between the first '[' and the next '[' or the end, dropping one
            // trailing ']'. For example, "abc [xyz]" splits into "abc " and "xyz]", which trims
            // and strips to "xyz". A note without '[' becomes "". A null note throws here and
            // construction fails.
            if (_Note.Contains("["))
            {
                var n = _Note.Split('[');
                if (n.Length > 1)
                {
                    _Note = n[1].Trim();
                    if (_Note.EndsWith("]"))
                    { _Note = _Note.Substring(0, _Note.Length - 1); }
                }
            }
            else
            { _Note = ""; }
            // Symbols containing "TC.S." show a single space in C7 instead of a label. The test
            // runs on the symbol parameter, so a null symbol throws.
            if (symbol.IndexOf("TC.S.") >= 0)
            { _C7 = " "; }
            else
            {
                // Codes 0 to 4, 10 and 11 are replaced by the text Func.GetResource returns for
                // their keys, each call passing a fallback string. Any other code stays as the raw
                // string.
                if (_C7 == "0")
                { _C7 = Func.GetResource("Order.TradeReport.k44", "开仓").ToString(); }
                else if (_C7 == "1")
                { _C7 = Func.GetResource("Order.TradeReport.k45", "平仓").ToString(); }
                else if (_C7 == "2")
                { _C7 = Func.GetResource("Order.TradeReport.k46", "平今").ToString(); }
                else if (_C7 == "3")
                {
                    _C7 = Func.GetResource("Order.TradeReport.k47", "平昨").ToString();
                    // C14 is set only here, for code "3". For every other code it keeps its
                    // default null until the C14 setter assigns it.
                    _C14 = "Y";
                }
                else if (_C7 == "4")
                { _C7 = Func.GetResource("Order.TradeReport.k48", "自动").ToString(); }
                else if (_C7 == "10")
                { _C7 = Func.GetResource("Order.TradeReport.k63", "备兑开仓").ToString(); }
                else if (_C7 == "11")
                { _C7 = Func.GetResource("Order.TradeReport.k64", "备兑平仓").ToString(); }
            }

            // C13 must parse as an integer, or int.Parse throws and construction fails. The button
            // is disabled for codes 3, 5, 7, 8, 10 and 12: "8" gives false, while "2" gives true.
            if (new[] { 3, 5, 7, 8, 10, 12 }.Contains(int.Parse(_C13)))
            { _BtnEnable = false; }
            else
            { _BtnEnable = true; }

            if (_BuySell == "1")
            { _ColorSide = 3; }
            else
            { _ColorSide = 4; }

            // ExecType 2, 7, 10 or 12 maps to colour 0, 0 to 1, and 3 to 2; any other value, such
            // as 4, maps to 3.
            if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
            { _ColorExecType =0; }
            else if (_ExecType == 0)
            { _ColorExecType = 1; }
            else if (_ExecType == 3)
            { _ColorExecType = 2; }
            else
            { _ColorExecType = 3; }            
        }


        /// <summary>
        /// Always reads as "", and assigned values are discarded.
        /// </summary>
        public string RowTitle
        {
            get { return "";}
            set { }
        }

        public string Date
        {
            get { return _Date; }
            set
            {
                if (_Date == value) return;
                this._Date = value;
                this.Notify("Date");
            }
        }
        public string Time
        {
            get { return _Time; }
            set
            {
                if (_Time == value) return;
                this._Time = value;
                this.Notify("Time");
            }
        }
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                this._Account = value;
                this.Notify("Account");
            }
        }
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value) return;
                this._AccountName = value;
                this.Notify("AccountName");
            }
        }
        public string ShowAccount        
        {
            // Appends the account name in parentheses only when it is not exactly "". For example,
            // account "A1" with name "Main" reads "A1 (Main)". This property has no change
            // notification, so a change to Account or AccountName does not refresh it.
            get { return this._Account + (this._AccountName != "" ? (" (" + this._AccountName + ")") : ""); }
            set {  }
        }
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                this._Product = value;
                this.Notify("Product");
            }
        }
        /// <summary>
        /// The getter formats while the setter stores the raw code. "1" reads as the k30 resource
        /// followed by a full-width space, "2" reads as a full-width space followed by the k31
        /// resource, and any other code reads as "". ColorSide is not recomputed when this changes.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (_BuySell == "1")
                { return Func.GetResource("Order.TradeReport.k30").ToString() + "　"; }
                else if (_BuySell == "2")
                { return "　" + Func.GetResource("Order.TradeReport.k31").ToString(); }
                else
                { return ""; }
            }
            set
            {
                if (_BuySell == value) return;
                this._BuySell = value;
                this.Notify("BuySell");
            }
        }
        public string C7
        {
            get { return _C7; }
            set
            {
                if (_C7 == value) return;
                this._C7 = value;
                this.Notify("C7");
            }
        }
        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                this._Status = value;
                this.Notify("Status");
            }
        }
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (_OrderQty == value) return;
                this._OrderQty = value;
                this.Notify("OrderQty");
            }
        }
        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                if (_CumQty == value) return;
                this._CumQty = value;
                this.Notify("CumQty");
            }
        }
        public string OrderPrice
        {
            get { return _OrderPrice; }
            set
            {
                if (_OrderPrice == value) return;
                this._OrderPrice= value;
                this.Notify("OrderPrice");
            }
        }
        public double DOrderPrice
        {
            get { return _OrderPrice == "-" ? -10000000 : Convert.ToDouble(_OrderPrice); }
            set
            {
                if (_OrderPrice == value.ToString()) return;
                this._OrderPrice = value.ToString();
                this.Notify("DOrderPrice");
            }
        }
        public string AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                if (_AvgPrice == value) return;
                this._AvgPrice = value;
                this.Notify("AvgPrice");
            }
        }
        public string C13
        {
            get { return _C13; }
            set
            {
                if (_C13 == value) return;
                this._C13 = value;
                this.Notify("C13");
            }
        }
        public string C14
        {
            get { return _C14; }
            set
            {
                if (_C14 == value) return;
                this._C14 = value;
                this.Notify("C14");
            }
        }
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice == value) return;
                this._StopPrice = value;
                this.Notify("StopPrice");
            }
        }
        public string Note
        {
            get { return _Note; }
            set
            {
                if (_Note == value) return;
                this._Note = value;
                this.Notify("Note");
            }
        }
        public string C17
        {
            get { return _C17; }
            set
            {
                if (_C17 == value) return;
                this._C17 = value;
                this.Notify("C17");
            }
        }
        public string OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value) return;
                this._OrderType = value;
                this.Notify("OrderType");
            }
        }
        public string TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value) return;
                this._TimeInForce = value;
                this.Notify("TimeInForce");
            }
        }
        /// <summary>
        /// Starts from the C13 check in the constructor. Changing C13 later does not update it.
        /// </summary>
        public Boolean BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (_BtnEnable == value) return;
                this._BtnEnable = value;
                this.Notify("BtnEnable");
            }
        }
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }
        public string ReportID
        {
            get { return _ReportID; }
            set
            {

                if (_ReportID == value) return;
                this._ReportID = value;
                this.Notify("ReportID");
            }
        }
        public string OrderID
        {
            get { return _OrderID; }
            set
            {
                if (_OrderID == value) return;
                this._OrderID = value;
                this.Notify("OrderID");
            }
        }
        /// <summary>
        /// The assigned value is ignored. The setter recomputes from OrderID and ReportID and
        /// raises the notification on every assignment, so assigning anything refreshes the shown
        /// ID after OrderID changes.
        /// </summary>
        public string ShowID
        {
            get { return _ShowID; }
            set
            {
                _ShowID = _OrderID == "" ? _ReportID : _OrderID;
                this.Notify("ShowID");
            }
        }
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (_StrikePrice == value) return;
                this._StrikePrice = value;
                this.Notify("StrikePrice");
            }
        }
        public string CallPut
        {
            get { return _CallPut; }
            set
            {
                if (_CallPut == value) return;
                this._CallPut = value;
                this.Notify("CallPut");
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                this._Symbol = value;
                this.Notify("Symbol");
            }
        }
        public string COND
        {
            get { return _COND; }
            set
            {
                if (_COND == value) return;
                this._COND = value;
                this.Notify("COND");
            }
        }
        public string ItsOdSeq
        {
            get { return _ItsOdSeq; }
            set
            {
                if (_ItsOdSeq == value) return;
                this._ItsOdSeq = value;
                this.Notify("ItsOdSeq");
            }
        }
        /// <summary>
        /// Besides storing the value, the setter assigns ColorExecType through its property, so a
        /// changed colour raises its own notification as well. An unchanged ExecType returns before
        /// the colour is touched.
        /// </summary>
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                if (_ExecType== value) return;
                this._ExecType = value;
                this.Notify("ExecType");

                // Same mapping as in the constructor; for example, 7 gives 0, 3 gives 2 and 5
                // gives 3.
                if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                { ColorExecType = 0; }
                else if (_ExecType == 0)
                { ColorExecType = 1; }
                else if (_ExecType == 3)
                { ColorExecType = 2; }
                else
                { ColorExecType = 3; }
            }
        }
        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                if (_LeavesQty == value) return;
                this._LeavesQty = value;
                this.Notify("LeavesQty");
            }
        }
        public int ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (_ColorSide == value) return;
                this._ColorSide = value;
                this.Notify("ColorSide");
            }
        }
        public int ColorExecType
        {
            get { return _ColorExecType; }
            set
            {
                if (_ColorExecType == value) return;
                this._ColorExecType = value;
                this.Notify("ColorExecType");
            }
        }
    }

}
