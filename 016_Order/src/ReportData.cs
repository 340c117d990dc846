/*
 * Holds one order-report row for a WPF grid, keeping raw report values and deriving the display
 * text, colour codes and button states the grid binds to. The constructor copies the raw values
 * into fields without raising change events. It then builds the product label and name (with extra
 * parsing for spread orders), ShowID, the C14 flag, colour codes and the button flags. Each
 * property setter ignores equal values, stores the new one and raises PropertyChanged for itself
 * and for any derived display property. The ExecType and LeavesQty setters also recompute colours
 * or button states. Lookups go through static dictionaries on Common and ToggleButtons,
 * I4Framework resources and an app-wide property.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// Bindings refresh through PropertyChanged. Properties ending in String, plus RowTitle,
    /// AccountName and ShowAccount, are computed in their getters and have setters that do nothing.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        string _Date; // 日期
        string _Time; // 時間
        string _BrokerID; // 期貨商
        string _Account; // 帳號
        string _ReportID; // 委託書號
        /// <summary>
        /// Starts empty but the constructor always overwrites it with the product argument.
        /// LeavesQtyString tests it for empty.
        /// </summary>
        string _Product = ""; // 下單商品
        /// <summary>
        /// Stays empty unless the constructor finds a name; it then falls back to _Product.
        /// </summary>
        string _ProductName = ""; // 下單商品名稱
        string _BuySell; // 買賣別
        int _PositionEffect; // 新平倉碼
        string _Status; // 委託狀態
        int _OriginalQty; // 原始委託量
        int _OrderQty; // 委託數量
        /// <summary>
        /// Edit buffer for a quantity change; the constructor seeds it from leavesqty rather than
        /// orderqty.
        /// </summary>
        int _OrderQty_Change;
        int _CumQty; // 成交數量
        string _OrderPrice; // 委託價
        /// <summary>
        /// Edit buffer for a price change; the constructor seeds it with the current order price.
        /// </summary>
        string _OrderPrice_Change;
        string _AvgPrice; // 成交均價
        string _C13; // 當沖碼
        string _C14; // 禁當沖碼
        string _StopPrice; // 停損價
        /// <summary>
        /// Edit buffer for a stop-price change; the constructor seeds it with the current stop
        /// price.
        /// </summary>
        string _StopPrice_Change;
        string _ExecTypeText;
        int _ErrorCode;
        string _Trader; // 交易人
        int _OrderType; // 委託類別
        int _TimeInForce; // 委託屬性
        /// <summary>
        /// Enables the cancel button. Only SetBtnEnable sets it after construction starts.
        /// </summary>
        bool _BtnEnable = false;
        /// <summary>
        /// Enables the price/quantity change button, decided in SetBtnEnable together with an app
        /// property.
        /// </summary>
        bool _ChangeBtnEnable = false;

        string _OrderID; // 初底序號
        /// <summary>
        /// Derived value: OrderID when it is non-empty, otherwise ReportID. It is recomputed by the
        /// ReportID, OrderID and ShowID setters.
        /// </summary>
        string _ShowID;
        string _COND; // 觸發條件
        string _ItsOdSeq; // 期交所委託書號
        int _ExecType;
        int _LeavesQty;
        string _StrikePrice; // 選擇權履約價
        string _CallPut; // 選擇權:C/P
        string _Symbol;
        /// <summary>
        /// Side colour code: 3 when _BuySell is "1", 4 for any other value.
        /// </summary>
        int _ColorSide = 0;
        /// <summary>
        /// Execution-state colour code in the range 0 to 3, set from _ExecType in the constructor
        /// and in the ExecType setter.
        /// </summary>
        int _ColorExecType = 0;
        string _TouchCondition;
        int _SlicedType;

        string _SetPRIADJ;
        string _Group;
        string _GroupID;
        string _StrategyNo;
        string _Strategy;
        int _GroupQty;
        string _UID;
        string _GroupPrice;
        string _UserKey1;
        string _SymbolA;
        string _SymbolB;
        string _SpreadType = "";
        /// <summary>
        /// Starts Collapsed at the end of the constructor; nothing else in this class changes it.
        /// </summary>
        Visibility _ChangePriceQtyVisibility;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. During construction none is
        /// attached yet, so the setters called from SetBtnEnable notify no one.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
              this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Parameters are positional, and c8 becomes Status. Note that stopprice comes before
        /// orderprice. Fields are assigned directly instead of through properties, so no setter
        /// side effects run here. The derived values (product text, ShowID, C14, colours, buttons)
        /// are therefore computed explicitly further down.
        /// </summary>
        public ReportData(string date, string time, string brokerID, string account, string reportID, string product, 
            string buysell, int positioneffect, string c8, int orderqty, int cumqty, 
            string stopprice, string orderprice, string avgprice, string c13, string exectypetext, string trader, 
            int ordertype, int timeinforce, string orderID, string cond, string itsodseq, int exectype, int leavesqty,
            string strikeprice, string callput, string symbol, string symbola,string symbolb,string group, string touchcondition,
            int originalqty,int errorcode,int slicedtype, string strategy, string userkey1, string spreadtype,string setPRIADJ)
        {
            _Date = date;
            _Time = time;
            _BrokerID = brokerID;
            _Account = account;
            _ReportID = reportID;
            _Product = product;
            _BuySell = buysell;
            _PositionEffect = positioneffect;
            _Status = c8;
            _OrderQty = orderqty;
            _CumQty = cumqty;
            _OrderPrice = orderprice;
            _AvgPrice = avgprice;
            _C13 = c13;
            _StopPrice = stopprice;
            _ExecTypeText = exectypetext;
            _Trader = trader;
            _OrderType = ordertype;
            _TimeInForce = timeinforce;
            _OrderID = orderID;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;
            _Group = group;
            _TouchCondition = touchcondition;
            _OriginalQty = originalqty;
            _ErrorCode = errorcode;
            _SlicedType = slicedtype;
            _SetPRIADJ = setPRIADJ;
            // The change buffers start equal to the live values, so an edit dialog opens showing
            // the current price, stop price and remaining quantity.
            _OrderPrice_Change = orderprice;
            _StopPrice_Change = stopprice;
            _OrderQty_Change = leavesqty;

            // These group fields are not constructor arguments and always start empty or zero;
            // callers fill them through their setters.
            _UID = "";
            _StrategyNo = "";
            _GroupQty = 0;
            _GroupPrice = "";

            _Strategy = strategy;
            _UserKey1 = userkey1;
            _SpreadType = spreadtype;
            
            // Spread handling runs only for a non-null, non-empty SpreadType other than "0". Every
            // other order takes the else branch at the bottom and only looks up a name.
            if (_SpreadType != null && _SpreadType != "" && _SpreadType != "0")
            {
                // 當列名稱
                string strSymbol2 = ""; 
                // The third dot-separated segment of the symbol refines the resource key. For
                // example, SpreadType "1" with symbol "a.b.c" first tries
                // "TCoreAPI.SpreadType.k1.c".
                string[] aSpreadTypes = _Symbol.Split('.');
                // Symbols with fewer than three segments skip the refined key and leave strSymbol2
                // empty.
                if (aSpreadTypes.Length >= 3)
                {
                    string strSpreadTypeSymbol = aSpreadTypes[2];
                    strSymbol2 = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + strSpreadTypeSymbol,"").ToString();                    
                }
                // Falls back to the key without a segment, e.g. "TCoreAPI.SpreadType.k1". The
                // empty default means a missing resource yields "".
                if (strSymbol2 == "") strSymbol2 = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType,"").ToString();

                // When neither resource exists, _Product keeps the passed-in value and
                // _ProductName stays empty until the fallback below copies _Product.
                if (strSymbol2 != "")
                {
                    _Product = strSymbol2;
                    _ProductName = strSymbol2;
                    // Both legs must resolve to non-empty show names for the "label legA & legB"
                    // form. Otherwise the code parses the symbol itself.
                    string strP1 = Util.GetProductShowName(_SymbolA);
                    string strP2 = Util.GetProductShowName(_SymbolB);
                    if (strP1 != "" && strP2 != "")
                        _Product = _Product + " " + strP1 + " & " + strP2;
                    else
                    {
                        // A '^' separates two legs inside one symbol. Only the first two pieces
                        // are used.
                        string[] str = _Symbol.Split('^');
                        if (str.Length > 1)
                        {
                            strP1 = str[0];
                            string[] str1 = strP1.Split('.');
                            // Drops the first three dot segments of the first leg. For example,
                            // "a.b.c.d.e^f" gives strP1 "d.e" and strP2 "f", so the label becomes
                            // "label d.e & f".
                            if (str1.Length > 3)
                            {
                                strP1 = "";
                                for (int i = 3; i < str1.Length; i++)
                                {
                                    if (strP1.Length > 0) strP1 = strP1 + ".";
                                    strP1 = strP1 + str1[i];
                                }
                            }
                            // If the first leg has three or fewer segments, or the join came out
                            // empty, the whole first piece is used unchanged.
                            if (strP1 == "") strP1 = str[0];
                            strP2 = str[1];
                            _Product = _Product + " " + strP1 + " & " + strP2;
                        }
                        else
                        {
                            // 調撥委託書交易別名稱(有商品天期)
                            string strTemp = Util.GetProductShowName(_Symbol);
                            if (strTemp != "")
                            {
                                _Product = strTemp;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // Repeats the same leg logic for _ProductName, but uses Util.GetSymbolName
                    // instead of GetProductShowName. The two texts can therefore differ for the
                    // same symbol.
                    strP1 = Util.GetSymbolName(_SymbolA);
                    strP2 = Util.GetSymbolName(_SymbolB);
                    if (strP1 != "" && strP2 != "")
                        _ProductName = _ProductName + " " + strP1 + " & " + strP2;
                    else
                    {
                        string[] str = _Symbol.Split('^');
                        if (str.Length > 1)
                        {
                            strP1 = str[0];
                            string[] str1 = strP1.Split('.');
                            if (str1.Length > 3)
                            {
                                strP1 = "";
                                for (int i = 3; i < str1.Length; i++)
                                {
                                    if (strP1.Length > 0) strP1 = strP1 + ".";
                                    strP1 = strP1 + str1[i];
                                }
                            }
                            if (strP1 == "") strP1 = str[0];
                            strP2 = str[1];
                            _ProductName = _ProductName + " " + strP1 + " & " + strP2;
                        }
                        else
                        {
                            // 調撥委託書交易別名稱(有商品天期)
                            string strTemp = Util.GetSymbolName(_Symbol);
                            if (strTemp != "")
                            {
                                _ProductName = strTemp;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }
            }
            else
                _ProductName = Util.GetSymbolName(_Symbol);
            // Guarantees a visible name: when every lookup returned "", the name column shows the
            // product text.
            if (_ProductName == "") _ProductName = _Product;

            _COND = cond;
            _ItsOdSeq = itsodseq;
            _ExecType = exectype;
            _LeavesQty = leavesqty;
            // Same rule as the ReportID and OrderID setters; keep the three in step.
            if (_OrderID == "") _ShowID = _ReportID;
            else _ShowID = _OrderID;
            // Symbols starting with "TC.S." never set C14 here, so it stays null for them.
            if (_Symbol.StartsWith("TC.S.")) // 策略強制為現股
            {
            }
            else
            {
                // C14 is only ever set to "Y" here and in the PositionEffect setter. Other codes
                // leave it unset.
                if (_PositionEffect == 3) // 禁當沖碼
                    _C14 = "Y";
            }


            // Any value other than "1", including "2" or null, takes the second colour code.
            if (_BuySell == "1") // Buy
                _ColorSide = 3;
            else
                _ColorSide = 4;

            // Mirrors the mapping in the ExecType setter. Because fields are set directly, the
            // constructor must compute it itself; a change to one copy needs the same change in
            // the other.
            if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                // Fill, 改價成功, 刪除成功, 改量成功, 停損轉委託完全成交
                _ColorExecType = 0;
            else if (_ExecType == 0) // New
                _ColorExecType = 1;
            else if (_ExecType == 3) // PendingCancel
                _ColorExecType = 2;
            else // “改價失敗”, “刪除失敗”, “改量失敗”,  “出錯”,  “逾時須回報確認”, “停損轉委託拆單成功，尚有未成功的委託” 
                _ColorExecType = 3;

            // Must run last: it reads ExecType, Group, OrderQty, OrderType and LeavesQty, which
            // are all assigned above.
            SetBtnEnable();
            _ChangePriceQtyVisibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Decides the cancel and change button states. The later checks override the earlier ones:
        /// ExecType membership, then the app property and order conditions, and finally LeavesQty
        /// &lt;= 0 disables both regardless of everything else. The ExecType and LeavesQty setters
        /// re-run this method.
        /// </summary>
        void SetBtnEnable()
        {
            // 刪單,改價量按鈕狀態
            int[] iTemp = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
            // An ExecType in this list disables the cancel button. The same list also disables the
            // change button below.
            if (iTemp.Contains(ExecType))
                BtnEnable = false;
            else
                BtnEnable = true;
            // For grouped orders (group text containing OTO or OCO) this only writes a trace line.
            // The change button is blocked by the condition further down.
            if (Group.Contains("OTO") || Group.Contains("OCO") || Group.Contains("OTOCO"))
            {
                // 商品為group 或group&strategy (注意：不可用同一個委託不同二個相反方向商品去調整價或量)
                Trace.WriteLine(Group + " " + ReportID);  
            }

            // App-wide switch read on every call, defaulting to "1". Any other value always
            // disables the change button.
            string strValue1 = I4Framework.Func.GetAppCommonProperty("OrderManager_ShowChangePriceQtyButton", "1").ToString(); 
            if (strValue1 == "1")
            {
                // No open order quantity means there is nothing to change.
                if (OrderQty <= 0) // Fill, 改價成功, 刪除成功, 改量成功，停損轉委託完全成交 (已完成) => 不提供改狀態時間
                    ChangeBtnEnable = false;
                else
                {
                    // The change button stays off for listed ExecTypes, for OrderType 5 or 6, and
                    // for OTO/OCO groups.
                    if (iTemp.Contains(ExecType) || OrderType == 5 || OrderType == 6 || Group.Contains("OTO") || Group.Contains("OCO") || Group.Contains("OTOCO"))
                        ChangeBtnEnable = false;
                    else
                        ChangeBtnEnable = true;
                }
            }
            else
            {
                ChangeBtnEnable = false;
            }

            // Final override: with no remaining quantity both buttons are off, even if the checks
            // above enabled them.
            if (LeavesQty <= 0)
            {
                BtnEnable = false;
                ChangeBtnEnable = false;
            }
        }

        #region Properties

        /// <summary>
        /// Always empty; the setter discards assignments.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }
        public string Date
        {
            get { return _Date; }
            set
            {
                // Every setter follows this pattern. An equal value returns early, so no event
                // fires and derived values are not recomputed.
                if (_Date == value) return;
                _Date = value; 
                Notify("Date");
            }
        }
        public string Time
        {
            get { return _Time; }
            set
            {
                if (_Time == value) return;
                _Time = value;
                Notify("Time");
            }
        }
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
                // ShowAccount is derived from Account, so it is refreshed as well.
                Notify("ShowAccount");
            }
        }
        public string AccountName
        {
            // Looks up "BrokerID-Account" in the shared Common.dict_accountName table and returns
            // "" when the key is absent.
            get { return (Common.dict_accountName.ContainsKey(BrokerID + "-" + Account)) ? Common.dict_accountName[BrokerID + "-" + Account] : ""; }
            set { }
        }
        public string ShowAccount
        {
            get
            {
                // A configured display name for "BrokerID-Account" wins over any parsing of the
                // account text.
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account))
                {
                    return ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                }
                else
                {
                    // Accounts with either of these prefixes are shown whole, without splitting on
                    // '-'.
                    if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                    {
                        return Account;
                    }
                    else
                    {
                        // Shows only the second '-' piece. For example, "X-Y-Z" shows "Y", and
                        // text without '-' is shown unchanged.
                        string[] p = Account.Split('-');
                        if (p.Length > 1)
                            return p[1];
                        else
                            return Account;
                    }
                }
            }
            set { }
        }
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
        }
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value) return;
                _ProductName = value;
                Notify("ProductName");
            }
        }
        public string BuySell
        {
            get
            {
                // Code "1" gives the resource text followed by an ideographic space, and "2" gives
                // the space before the text. This places the two sides at opposite ends of the
                // cell; any other code shows "".
                if (_BuySell == "1")
                {
                    return I4Framework.Func.GetResource("TradeReport.k30", null).ToString() + "　";
                }
                else if (_BuySell == "2")
                {
                    return "　" + I4Framework.Func.GetResource("TradeReport.k31", null).ToString();
                }
                return "";
            }
            set
            {
                // Compares against the raw side code, not the localized text the getter returns.
                if (_BuySell == value) return;
                _BuySell = value;
                Notify("BuySell");
            }
        }
        public int PositionEffect
        {
            get { return _PositionEffect; }
            set
            {
                if (_PositionEffect == value) return;
                _PositionEffect = value;
                // Recomputes C14 the same way as the constructor, but only ever sets it to "Y";
                // other values leave a previous "Y" in place.
                if (!_Symbol.StartsWith("TC.S.")) // 策略強制為現股
                {
                    if (_PositionEffect == 3) // 禁當沖碼
                    {
                        _C14 = "Y";
                        Notify("C14");
                    }
                }
                Notify("PositionEffect");
                // The text form is derived, so bindings to it must be refreshed as well.
                Notify("PositionEffectString");
            }
        }
        public string PositionEffectString
        {
            get
            {
                // "TC.S." symbols show no position-effect text at all.
                if (_Symbol.StartsWith("TC.S.")) // 策略強制為現股
                {
                    return "";
                }
                else
                {
                    string strPosEff = "-";
                    // A negative code shows "-". Otherwise the resource key is "PositionEffect.k"
                    // plus the code, e.g. "PositionEffect.k2", falling back to the number itself
                    // when no resource exists.
                    if (PositionEffect >= 0)
                        strPosEff = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect, PositionEffect).ToString();
                    return strPosEff;
                }
            }
            set
            {
            }
        }
        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                _Status = value;
                Notify("Status");
            }
        }
        public int OriginalQty
        {
            get { return _OriginalQty; }
            set
            {
                if (_OriginalQty == value) return;
                _OriginalQty = value;
                Notify("OriginalQty");
                Notify("OriginalQtyString");
            }
        }
        public string OriginalQtyString
        {
            // Zero is shown as blank rather than "0".
            get { return (_OriginalQty == 0) ? "" : _OriginalQty.ToString(); }
            set
            {
            }
        }
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (_OrderQty == value) return;
                _OrderQty = value;
                Notify("OrderQty");
                Notify("OrderQtyString");
            }
        }
        public string OrderQtyString
        {
            // Zero is shown as blank rather than "0".
            get { return (_OrderQty == 0) ? "" : _OrderQty.ToString(); }
            set
            {
            }
        }
        /// <summary>
        /// The edit buffer does not feed back into OrderQty or LeavesQty in this class.
        /// </summary>
        public int OrderQty_Change
        {
            get { return _OrderQty_Change; }
            set
            {
                if (_OrderQty_Change == value) return;
                _OrderQty_Change = value;
                Notify("OrderQty_Change");
            }
        }
        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                if (_CumQty == value) return;
                _CumQty = value;
                Notify("CumQty");
            }
        }
        public string OrderPrice
        {
            get { return _OrderPrice; }
            set
            {
                if (_OrderPrice == value) return;
                _OrderPrice = value;
                Notify("OrderPrice");
            }
        }
        public string OrderPrice_Change
        {
            get { return _OrderPrice_Change; }
            set
            {
                if (_OrderPrice_Change == value) return;
                _OrderPrice_Change = value;
                Notify("OrderPrice_Change");
            }
        }
        public string AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                if (_AvgPrice == value) return;
                _AvgPrice = value;
                Notify("AvgPrice");
            }
        }
        public string C13
        {
            get { return _C13; }
            set
            {
                if (_C13 == value) return;
                _C13 = value;
                Notify("C13");
            }
        }
        public string C14
        {
            get { return _C14; }
            set
            {
                if (_C14 == value) return;
                _C14 = value;
                Notify("C14");
            }
        }
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice == value) return;
                _StopPrice = value;
                Notify("StopPrice");
            }
        }
        public string StopPrice_Change
        {
            get { return _StopPrice_Change; }
            set
            {
                if (_StopPrice_Change == value) return;
                _StopPrice_Change = value;
                Notify("StopPrice_Change");
            }
        }

        public string ExecTypeText
        {
            get { return _ExecTypeText; }
            set
            {
                if (_ExecTypeText == value) return;
                _ExecTypeText = value;
                Notify("ExecTypeText");
                Notify("ExecTypeTextString");
            }
        }
        public string ExecTypeTextString
        {
            get
            {
                string s = "";
                string ss = "";
                // Negative error codes are translated, except -777, which falls through to the
                // bracket parsing below.
                if (_ErrorCode < 0 && _ErrorCode != -777)
                    ss = Util.GetErrorCodeString(_ErrorCode.ToString());
                // A translated error wins and is shown as "text(code)".
                if (ss != "")
                {
                    ss = ss + "(" + _ErrorCode + ")";
                    s = ss;
                }
                else
                {
                    // Otherwise the text after the first '[' is shown, with one trailing ']'
                    // removed. For example, "abc [xyz]" gives "xyz"; text without '[' gives "".
                    if (_ExecTypeText.Contains("["))
                    {
                        string[] ss1 = _ExecTypeText.Split('[');
                        if (ss1.Length > 1) // 有 "["
                        {
                            // Only the piece between the first and second '[' is kept, so "a[b[c]"
                            // yields "b".
                            s = ss1[1].Trim();
                            if (s.EndsWith("]"))
                            {
                                s = s.Substring(0, s.Length - 1);
                            }
                        }
                    }
                }
                return s;
            }
            set
            {
            }
        }
        public int ErrorCode
        {
            get { return _ErrorCode; }
            set
            {
                if (_ErrorCode == value) return;
                _ErrorCode = value;
                Notify("ErrorCode");
                // ExecTypeTextString depends on the error code, so it is refreshed here.
                Notify("ExecTypeTextString");
            }
        }
        public string Trader
        {
            get { return _Trader; }
            set
            {
                if (_Trader == value) return;
                _Trader = value;
                Notify("Trader");
            }
        }
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
                Notify("OrderTypeString");
            }
        }
        public string OrderTypeString
        {
            get 
            {
                string s = "-";
                // Zero shows "-" without consulting Util.
                if (OrderType != 0)
                    s = Util.GetOrderTypeText(OrderType);
                return s;
            }
            set
            {
            }
        }
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
                Notify("TimeInForceString");
            }
        }
        public string TimeInForceString
        {
            get 
            {
                // Unlike OrderTypeString, there is no special case; every value, including 0, goes
                // to Util.
                string s = Util.GetTimeInForceText(TimeInForce);
                return s;
            }
            set
            {
            }
        }


        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (_BtnEnable == value) return;
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }
        public bool ChangeBtnEnable
        {
            get { return _ChangeBtnEnable; }
            set
            {
                if (_ChangeBtnEnable == value) return;
                _ChangeBtnEnable = value;
                Notify("ChangeBtnEnable");
            }
        }

        public string ReportID
        {
            get { return _ReportID; }
            set
            {
                if (_ReportID == value) return;
                _ReportID = value;
                Notify("ReportID");

                // Changing ReportID can change ShowID when OrderID is empty, so ShowID is
                // recomputed and announced.
                if (_OrderID == "") _ShowID = _ReportID;
                else _ShowID = _OrderID;
                Notify("ShowID");
            }
        }
        public string OrderID
        {
            get { return _OrderID; }
            set
            {
                if (_OrderID == value) return;
                _OrderID = value;
                Notify("OrderID");

                // A non-empty OrderID takes over ShowID; clearing it to "" reverts ShowID to
                // ReportID.
                if (_OrderID == "") _ShowID = _ReportID;
                else _ShowID = _OrderID;
                Notify("ShowID");
            }
        }
        public string ShowID
        {
            get { return _ShowID; }
            set
            {
                // The assigned value is not stored: ShowID is recomputed from OrderID and
                // ReportID, and the event is raised even when nothing changed.
                if (_OrderID == "") _ShowID = _ReportID;
                else _ShowID = _OrderID;
                Notify("ShowID");
            }
        }
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }
        public string CallPut
        {
            get { return _CallPut; }
            set
            {
                if (_CallPut == value) return;
                _CallPut = value;
                Notify("CallPut");
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        // 2015-12-23 日期群組模式所使用的欄位
        public string Group
        {
            get { return _Group; }
            set
            {
                if (_Group == value) return;
                _Group = value;
                Notify("Group");
            }
        }
        public string GroupID
        {
            get { return _GroupID; }
            set
            {
                if (_GroupID == value) return;
                _GroupID = value;
                Notify("GroupID");
            }
        }
        public string StrategyNo
        {
            get { return _StrategyNo; }
            set
            {
                if (_StrategyNo == value) return;
                _StrategyNo = value;
                Notify("StrategyNo");
            }
        }
        public string Strategy
        {
            get { return _Strategy; }
            set
            {
                if (_Strategy == value) return;
                _Strategy = value;
                Notify("Strategy");
            }
        }
        public int GroupQty
        {
            get { return _GroupQty; }
            set
            {
                if (_GroupQty == value) return;
                _GroupQty = value;
                Notify("GroupQty");
            }
        }
        public string UID
        {
            get { return _UID; }
            set
            {
                if (_UID == value) return;
                _UID = value;
                Notify("UID");
            }
        }
        /// <summary>
        /// 一般:價1 & 價2;成交價;停損價;觸發價
        /// </summary>
        public string GroupPrice
        {
            get { return _GroupPrice; }
            set
            {
                if (_GroupPrice == value) return;
                _GroupPrice = value;
                Notify("GroupPrice");
            }
        }
        // 2015-12-29 觸價委託書連動觸發委託書號
        public string COND
        {
            get { return _COND; }
            set
            {
                if (_COND == value) return;
                _COND = value;
                Notify("COND");
            }
        }
        // 2015-10-09 Add 期交所成交後委託書序號
        public string ItsOdSeq
        {
            get { return _ItsOdSeq; }
            set
            {
                if (_ItsOdSeq == value) return;
                _ItsOdSeq = value;
                Notify("ItsOdSeq");
            }
        }
        // 下單失敗是-1; 委託回報有0-g
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                if (_ExecType == value) return;
                _ExecType = value;
                Notify("ExecType");

                // Same mapping as in the constructor; the property setter is used here so
                // ColorExecType raises its own change event.
                if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                    // Fill, 改價成功, 刪除成功, 改量成功, 停損轉委託完全成交 (已完成)
                    ColorExecType = 0;
                else if (_ExecType == 0) // New
                    ColorExecType = 1; 
                else if (_ExecType == 3) // PendingCancel
                    ColorExecType = 2;
                else // “改價失敗”, “刪除失敗”, “改量失敗”,  “出錯”,  “逾時須回報確認”, “停損轉委託拆單成功，尚有未成功的委託” 
                    ColorExecType = 3;
                // The button state depends on ExecType, so it is re-evaluated after each change.
                SetBtnEnable();
            }
        }
        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                if (_LeavesQty == value) return;
                _LeavesQty = value;
                Notify("LeavesQty");
                Notify("LeavesQtyString");
                // A drop to zero or below disables both buttons through the final check in
                // SetBtnEnable.
                SetBtnEnable();
            }
        }
        public string LeavesQtyString
        {
            // Blank only when both the product text is empty and nothing remains; a real product
            // with zero remaining shows "0".
            get { return (_Product == "" && _LeavesQty == 0) ? "" : _LeavesQty.ToString(); }
            set
            {
            }
        }
        public int ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (_ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }
        public int ColorExecType
        {
            get { return _ColorExecType; }
            set
            {
                if (_ColorExecType == value) return;
                _ColorExecType = value;
                Notify("ColorExecType");
            }
        }
        public Visibility ChangePriceQtyVisibility
        {
            get { return _ChangePriceQtyVisibility; }
            set
            {
                if (_ChangePriceQtyVisibility == value) return;
                _ChangePriceQtyVisibility = value;
                Notify("ChangePriceQtyVisibility");
            }
        }

        // 2015-10-12 觸價條件單
        public string TouchCondition
        {
            get { return _TouchCondition; }
            set
            {
                if (_TouchCondition == value) return;
                _TouchCondition = value;
                Notify("TouchCondition");
            }
        }
        public int SlicedType
        {
            get { return _SlicedType; }
            set
            {
                if (_SlicedType == value) return;
                _SlicedType = value;
                Notify("SlicedType");
            }
        }
        // 價量調整
        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set
            {
                if (_SetPRIADJ == value) return;
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }
        public string UserKey1
        {
            get { return _UserKey1; }
            set
            {
                if (_UserKey1 == value) return;
                _UserKey1 = value;
                Notify("UserKey1");
            }
        }
 
        public string SymbolA
        {
            get { return _SymbolA; }
            set
            {
                if (_SymbolA == value) return;
                _SymbolA = value;
                Notify("SymbolA");
            }
        }
        public string SymbolB
        {
            get { return _SymbolB; }
            set
            {
                if (_SymbolB == value) return;
                _SymbolB = value;
                Notify("SymbolB");
            }
        }
        public string SpreadType
        {
            get { return _SpreadType; }
            set
            {
                if (_SpreadType == value) return;
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        /// <summary>
        /// Starts as an empty, non-null collection of nested rows of the same type, so bindings can
        /// enumerate it before anything is added.
        /// </summary>
        ObservableCollection<ReportData> _DetailData = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> DetailData
        {
            get { return _DetailData; }
            set
            {
                if (_DetailData == value) return;
                _DetailData = value;
                Notify("DetailData");
            }
        }
        #endregion Properties
    }
}
