/*
 * ReportHistoryData holds one order-report row as strings and exposes them to data binding through
 * INotifyPropertyChanged. Each setter ignores a value equal to the stored one and otherwise raises
 * a change notification. The strExecType setter also derives the three colour codes from the exec
 * type, strOrderQty, strSymbol2 and the side fields, so those fields must be set before
 * strExecType. The strShow* getters turn the stored integer price text into display text through
 * TCoreAPI.Util.ConvertToDisplay. Their setters do nothing, so the UI only refreshes them when
 * DoNotify is called.
 */
using I4Framework;
using System;
using System.Linq;

namespace TWOrderReportHistory
{
    public class ReportHistoryData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raw report fields kept as text. Numeric ones such as prices and quantities are parsed
        /// only when the exec-type colours or the display prices are computed.
        /// </summary>
        private string _strBrokerID;
        private string _strBranchID;
        private string _strAccount;
        private string _strOrgTransDate;
        private string _strOrgTransTime;
        private string _strTransactDate;
        private string _strTransactTime;
        private string _strCustID;
        private string _strOrgSeq;
        private string _strExecStatus;
        private string _strExchange;
        private string _strSecurity;
        private string _strI4Symbol;
        private string _strSide;
        private string _strOrderID;
        private string _strSeq;
        private string _strOrderType;
        private string _strTif;
        private string _strOrderPrice;
        private string _strCumPrice;
        private string _strStopPrice;
        private string _strOrgQty;
        private string _strLeavesQty;
        private string _strOrderQty;
        private string _strCumQty;
        private string _strLastQty;
        private string _strDayTrade;
        private string _strConditionType;
        private string _strRejectReason;
        private string _strMessage;
        private string _strReportType;
        private string _strSource;
        private string _strPositionEffect;
        private string _strReservedOrder;
        private string _strUserData;

        /// <summary>
        /// Second set of side and symbol fields. When strSymbol2 is not blank, strExecType colours
        /// legs 1 and 2 separately using strSide1 and strSide2. strSymbol1 is also the symbol used
        /// for price conversion on TC.O2 instruments.
        /// </summary>
        private string _strSide1;
        private string _strSide2;
        private string _strExecType;
        private string _strFutID;
        private string _strSymbolType;
        private string _strSymbol1;
        private string _strSymbol2;
        private string _strSymbolName;
        private string _strSymbolName1;
        private string _strSymbolName2;

        /// <summary>
        /// Display texts supplied from outside. Nothing in this class derives them; they are stored
        /// and notified like the raw fields.
        /// </summary>
        private string _strExecTypeText;
        private string _strSideText;
        private string _strSideText1;
        private string _strSideText2;
        private string _strPositionEffectText;
        private string _strOrderTypeText;


        /// <summary>
        /// Colour codes 1 to 4 written by the strExecType setter. 2 is used for codes 10, 12 and
        /// 18, 3 and 4 depend on the side, and 1 is used for zero quantity or unlisted codes.
        /// </summary>
        private int _ColorSide;
        private int _ColorSide1;
        private int _ColorSide2;

        /// <summary>
        /// Plain public field with no change notification; the constructor sets it to false.
        /// </summary>
        public bool bIsOPT2;
        /// <summary>
        /// Backing flag for bIsNewData. When true, strShowOrderPrice returns the stored price text
        /// without converting it.
        /// </summary>
        private bool _bIsNewData;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Both flags start false, so strShowOrderPrice converts prices unless a caller later sets
        /// bIsNewData.
        /// </summary>
        public ReportHistoryData()
        {
            bIsOPT2 = false;
            bIsNewData = false;
        }

        /// <summary>
        /// The three display-price properties are computed and their setters are empty, so they are
        /// never notified on their own. Call this after changing strOrderPrice, strCumPrice,
        /// strStopPrice, strOrderType, the symbols or bIsNewData so that bound views read them
        /// again.
        /// </summary>
        public void DoNotify()
        {
            Notify("strShowOrderPrice");
            Notify("strShowCumPrice");
            Notify("strShowStopPrice");
        }
        /// <summary>
        /// Auto-property with no change notification; nothing in this class reads it.
        /// </summary>
        public DateTime dtSort { get; set; }

        /// <summary>
        /// The setter stores the flag without notifying, even though strShowOrderPrice depends on
        /// it; DoNotify refreshes that dependent property.
        /// </summary>
        public bool bIsNewData
        {
            get
            {
                return _bIsNewData;
            }
            set
            {
                if (_bIsNewData == value) return;
                _bIsNewData = value;
            }
        }

        /// <summary>
        /// Each setter uses string == for the comparison, so assigning an equal string, or null
        /// over null, returns early and raises no event.
        /// </summary>
        public string strBrokerID
        {
            get
            {
                return _strBrokerID;
            }
            set
            {
                if (_strBrokerID == value) return;
                _strBrokerID = value;
                Notify("BrokerID");
            }
        }
        public string strBranchID
        {
            get
            {
                return _strBranchID;
            }
            set
            {
                if (_strBranchID == value) return;
                _strBranchID = value;
                Notify("BranchID");

            }
        }
        public string strAccount
        {
            get
            {
                return _strAccount;
            }
            set
            {
                if (_strAccount == value) return;
                _strAccount = value;
                Notify("Account");

            }
        }
        public string strOrgTransDate
        {
            get
            {
                return _strOrgTransDate;
            }
            set
            {
                if (_strOrgTransDate == value) return;
                _strOrgTransDate = value;
                Notify("OrgTransDate");

            }
        }
        public string strOrgTransTime
        {
            get
            {
                return _strOrgTransTime;
            }
            set
            {
                if (_strOrgTransTime == value) return;
                _strOrgTransTime = value;
                Notify("OrgTransTime");

            }
        }
        public string strTransactDate
        {
            get
            {
                return _strTransactDate;
            }
            set
            {
                if (_strTransactDate == value) return;
                _strTransactDate = value;
                Notify("TransactDate");

            }
        }
        public string strTransactTime
        {
            get
            {
                return _strTransactTime;
            }
            set
            {
                if (_strTransactTime == value) return;
                _strTransactTime = value;
                Notify("TransactTime");

            }
        }
        public string strCustID
        {
            get
            {
                return _strCustID;
            }
            set
            {
                if (_strCustID == value) return;
                _strCustID = value;
                Notify("CustID");

            }
        }
        public string strOrgSeq
        {
            get
            {
                return _strOrgSeq;
            }
            set
            {
                if (_strOrgSeq == value) return;
                _strOrgSeq = value;
                Notify("OrgSeq");

            }
        }
        public string strExecStatus
        {
            get
            {
                return _strExecStatus;
            }
            set
            {
                if (_strExecStatus == value) return;
                _strExecStatus = value;
                Notify("ExecStatus");

            }
        }
        public string strExchange
        {
            get
            {
                return _strExchange;
            }
            set
            {
                if (_strExchange == value) return;
                _strExchange = value;
                Notify("Exchange");

            }
        }
        public string strSecurity
        {
            get
            {
                return _strSecurity;
            }
            set
            {
                if (_strSecurity == value) return;
                _strSecurity = value;
                Notify("Security");

            }
        }
        public string strI4Symbol
        {
            get
            {
                return _strI4Symbol;
            }
            set
            {
                if (_strI4Symbol == value) return;
                _strI4Symbol = value;
                Notify("I4Symbol");

            }
        }
        public string strOrderID
        {
            get
            {
                return _strOrderID;
            }
            set
            {
                if (_strOrderID == value) return;
                _strOrderID = value;
                Notify("OrderID");

            }
        }
        public string strSeq
        {
            get
            {
                return _strSeq;
            }
            set
            {
                if (_strSeq == value) return;
                _strSeq = value;
                Notify("Seq");

            }
        }
        public string strOrderType
        {
            get
            {
                return _strOrderType;
            }
            set
            {
                if (_strOrderType == value) return;
                _strOrderType = value;
                Notify("OrderType");

            }
        }
        public string strTif
        {
            get
            {
                return _strTif;
            }
            set
            {
                if (_strTif == value) return;
                _strTif = value;
                Notify("Tif");

            }
        }
        /// <summary>
        /// Expected to hold integer text for strShowOrderPrice, except that "0" or an order type of
        /// "Market" shows the market label. Changing it does not refresh strShowOrderPrice by
        /// itself.
        /// </summary>
        public string strOrderPrice
        {
            get
            {
                return _strOrderPrice;
            }
            set
            {
                if (_strOrderPrice == value) return;
                _strOrderPrice = value;
                Notify("OrderPrice");

            }
        }
        /// <summary>
        /// Integer price text read by strShowCumPrice. A blank value shows as an empty string
        /// there.
        /// </summary>
        public string strCumPrice
        {
            get
            {
                return _strCumPrice;
            }
            set
            {
                if (_strCumPrice == value) return;
                _strCumPrice = value;
                Notify("CumPrice");

            }
        }
        /// <summary>
        /// Integer price text read by strShowStopPrice. A blank value shows as an empty string
        /// there.
        /// </summary>
        public string strStopPrice
        {
            get
            {
                return _strStopPrice;
            }
            set
            {
                if (_strStopPrice == value) return;
                _strStopPrice = value;
                Notify("StopPrice");

            }
        }
        public string strOrgQty
        {
            get
            {
                return _strOrgQty;
            }
            set
            {
                if (_strOrgQty == value) return;
                _strOrgQty = value;
                Notify("OrgQty");

            }
        }
        public string strLeavesQty
        {
            get
            {
                return _strLeavesQty;
            }
            set
            {
                if (_strLeavesQty == value) return;
                _strLeavesQty = value;
                Notify("LeavesQty");

            }
        }
        /// <summary>
        /// The strExecType setter reads this field through int.Parse for the listed exec codes, so
        /// it must already hold integer text at that point. Null or non-numeric text throws, and a
        /// value of 0 or below gives colour 1 for all three codes.
        /// </summary>
        public string strOrderQty
        {
            get
            {
                return _strOrderQty;
            }
            set
            {
                if (_strOrderQty == value) return;
                _strOrderQty = value;
                Notify("OrderQty");

            }
        }
        public string strCumQty
        {
            get
            {
                return _strCumQty;
            }
            set
            {
                if (_strCumQty == value) return;
                _strCumQty = value;
                Notify("CumQty");

            }
        }
        public string strLastQty
        {
            get
            {
                return _strLastQty;
            }
            set
            {
                if (_strLastQty == value) return;
                _strLastQty = value;
                Notify("LastQty");

            }
        }
        public string strDayTrade
        {
            get
            {
                return _strDayTrade;
            }
            set
            {
                if (_strDayTrade == value) return;
                _strDayTrade = value;
                Notify("DayTrade");

            }
        }
        public string strConditionType
        {
            get
            {
                return _strConditionType;
            }
            set
            {
                if (_strConditionType == value) return;
                _strConditionType = value;
                Notify("ConditionType");

            }
        }
        public string strRejectReason
        {
            get
            {
                return _strRejectReason;
            }
            set
            {
                if (_strRejectReason == value) return;
                _strRejectReason = value;
                Notify("RejectReason");

            }
        }
        public string strMessage
        {
            get
            {
                return _strMessage;
            }
            set
            {
                if (_strMessage == value) return;
                _strMessage = value;
                Notify("Message");

            }
        }
        public string strReportType
        {
            get
            {
                return _strReportType;
            }
            set
            {
                if (_strReportType == value) return;
                _strReportType = value;
                Notify("ReportType");

            }
        }
        public string strSource
        {
            get
            {
                return _strSource;
            }
            set
            {
                if (_strSource == value) return;
                _strSource = value;
                Notify("Source");

            }
        }
        public string strPositionEffect
        {
            get
            {
                return _strPositionEffect;
            }
            set
            {
                if (_strPositionEffect == value) return;
                _strPositionEffect = value;
                Notify("PositionEffect");

            }
        }
        public string strReservedOrder
        {
            get
            {
                return _strReservedOrder;
            }
            set
            {
                if (_strReservedOrder == value) return;
                _strReservedOrder = value;
                Notify("ReservedOrder");

            }
        }
        public string strUserData
        {
            get
            {
                return _strUserData;
            }
            set
            {
                if (_strUserData == value) return;
                _strUserData = value;
                Notify("UserData");

            }
        }
        /// <summary>
        /// Compared with the first key of UserControl1.dict_BSText when strExecType is set.
        /// Changing the side later does not recompute the colours unless strExecType changes as
        /// well.
        /// </summary>
        public string strSide
        {
            get
            {
                return _strSide;
            }
            set
            {
                if (_strSide == value) return;
                _strSide = value;
                Notify("Side");

            }
        }
        public string strSide1
        {
            get
            {
                return _strSide1;
            }
            set
            {
                if (_strSide1 == value) return;
                _strSide1 = value;
                Notify("Side1");

            }
        }
        public string strSide2
        {
            get
            {
                return _strSide2;
            }
            set
            {
                if (_strSide2 == value) return;
                _strSide2 = value;
                Notify("Side2");

            }
        }
        /// <summary>
        /// The new value is stored before it is parsed, so non-numeric or null text throws from
        /// int.Parse after the field has already changed and before any notification. Colours are
        /// recomputed only when the exec type text actually changes.
        /// </summary>
        public string strExecType
        {
            get
            {
                return _strExecType;
            }
            set
            {
                if (_strExecType == value) return;
                _strExecType = value;
                // Parsing as an integer lets text such as "00" and "0" reach the same case.
                switch (int.Parse(_strExecType))
                {
                    // Codes 10, 12 and 18 give colour 2 to all three codes, whatever the side or
                    // quantity.
                    case 10:
                    case 12:  //Expired
                    case 18:  //Trade Cancel
                        ColorSide = 2;
                        ColorSide1 = 2;
                        ColorSide2 = 2;
                        break;
                    // These codes colour by side, but only when the order quantity is positive.
                    // For example, code 102 with strOrderQty "5" and a blank strSymbol2 sets only
                    // ColorSide, to 3 or 4.
                    case 00:  //New
                    case 1:   //OrderAmend
                    case 3:   //Done for day
                    case 4:   //Cancel
                    case 5:   //Replace
                    case 6:   //Pending Cancel
                    case 7:   //Stopped
                    case 11:  //Received Replace
                    case 13:  //Restated
                    case 14:  //Trade
                    case 15:  //Trade Correct
                    case 16:  //Rejected
                    case 23:  //P&L Transfer
                    case 101: //Partial Matched
                    case 102: //Matched
                    case 104: //Amend pending（已改量無回報唇）
                    case 105: //Cancel pending（已刪無回報唇）
                    case 106: //已改價格(無回報唇）
                    case 107: //已刪除(無回報唇）
                    case 108: //PendingCancel/Replace(送出修改刪除後，交易中)
                    case 115: //SubFilled(成交)
                    case 124: //OrderStatus(查詢委託)
                        // A quantity of 0 or below falls to the else branch and sets all three
                        // codes to 1.
                        if (int.Parse(this.strOrderQty) > 0)
                        {
                            // With a blank second symbol the row is treated as one leg, so only
                            // ColorSide is set and ColorSide1 and ColorSide2 keep whatever values
                            // they had.
                            if (string.IsNullOrWhiteSpace(this.strSymbol2))
                            {
                                // The side matching the first key returned by the dictionary's
                                // enumeration gives 3. Any other side, including null, gives 4. An
                                // empty dictionary makes First throw InvalidOperationException.
                                if (_strSide == UserControl1.dict_BSText.Keys.First().ToString())
                                {
                                    ColorSide = 3;
                                }
                                else
                                {
                                    ColorSide = 4;
                                }
                            }
                            else
                            {
                                // Two-leg case: each leg is coloured from its own side field with
                                // the same first-key test, and then the overall side is coloured
                                // too.
                                if (_strSide1 == UserControl1.dict_BSText.Keys.First().ToString())
                                {
                                    ColorSide1 = 3;
                                }
                                else
                                {
                                    ColorSide1 = 4;
                                }
                                if (_strSide2 == UserControl1.dict_BSText.Keys.First().ToString())
                                {
                                    ColorSide2 = 3;
                                }
                                else
                                {
                                    ColorSide2 = 4;
                                }
                                if (_strSide == UserControl1.dict_BSText.Keys.First().ToString())
                                {
                                    ColorSide = 3;
                                }
                                else
                                {
                                    ColorSide = 4;
                                }
                            }
                        }
                        else
                        {
                            // Zero or negative quantity resets all three codes to 1.
                            ColorSide = 1;
                            ColorSide1 = 1;
                            ColorSide2 = 1;
                        }
                        break;
                    // Any code not listed above, such as 2 or 9, resets all three codes to 1.
                    default:
                        ColorSide = 1;
                        ColorSide1 = 1;
                        ColorSide2 = 1;
                        break;
                }
                // Raised after the colour setters, so ColorSide notifications reach listeners
                // before ExecType's.
                Notify("ExecType");

            }
        }
        public string strFutID
        {
            get
            {
                return _strFutID;
            }
            set
            {
                if (_strFutID == value) return;
                _strFutID = value;
                Notify("FutID");

            }
        }
        public string strSymbolType
        {
            get
            {
                return _strSymbolType;
            }
            set
            {
                if (_strSymbolType == value) return;
                _strSymbolType = value;
                Notify("SymbolType");

            }
        }
        public string strSymbol1
        {
            get
            {
                return _strSymbol1;
            }
            set
            {
                if (_strSymbol1 == value) return;
                _strSymbol1 = value;
                Notify("strSymbol1");

            }
        }
        /// <summary>
        /// Whether this is blank decides between one-leg and two-leg colouring in the strExecType
        /// setter. Set it before strExecType.
        /// </summary>
        public string strSymbol2
        {
            get
            {
                return _strSymbol2;
            }
            set
            {
                if (_strSymbol2 == value) return;
                _strSymbol2 = value;
                Notify("strSymbol2");

            }
        }
        public string strSymbolName
        {
            get
            {
                return _strSymbolName;
            }
            set
            {
                if (_strSymbolName == value) return;
                _strSymbolName = value;
                Notify("strSymbolName");

            }
        }
        public string strSymbolName1
        {
            get
            {
                return _strSymbolName1;
            }
            set
            {
                if (_strSymbolName1 == value) return;
                _strSymbolName1 = value;
                Notify("strSymbolName1");

            }
        }
        public string strSymbolName2
        {
            get
            {
                return _strSymbolName2;
            }
            set
            {
                if (_strSymbolName2 == value) return;
                _strSymbolName2 = value;
                Notify("strSymbolName2");

            }
        }
        public string strExecTypeText
        {
            get
            {
                return _strExecTypeText;
            }
            set
            {
                if (_strExecTypeText == value) return;
                _strExecTypeText = value;
                Notify("strExecTypeText");

            }
        }
        public string strSideText
        {
            get
            {
                return _strSideText;
            }
            set
            {
                if (_strSideText == value) return;
                _strSideText = value;
                Notify("strSideText");

            }
        }
        public string strSideText1
        {
            get
            {
                return _strSideText1;
            }
            set
            {
                if (_strSideText1 == value) return;
                _strSideText1 = value;
                Notify("strSideText1");

            }
        }
        public string strSideText2
        {
            get
            {
                return _strSideText2;
            }
            set
            {
                if (_strSideText2 == value) return;
                _strSideText2 = value;
                Notify("strSideText2");

            }
        }
        public string strPositionEffectText
        {
            get
            {
                return _strPositionEffectText;
            }
            set
            {
                if (_strPositionEffectText == value) return;
                _strPositionEffectText = value;
                Notify("strPositionEffectText");

            }
        }
        public string strOrderTypeText
        {
            get
            {
                return _strOrderTypeText;
            }
            set
            {
                if (_strOrderTypeText == value) return;
                _strOrderTypeText = value;
                Notify("strOrderTypeText");

            }
        }
        /// <summary>
        /// Holds 1 to 4 as assigned in the strExecType setter. Because of the equality check,
        /// recomputing the same colour raises no event.
        /// </summary>
        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");

            }
        }
        public int ColorSide1
        {
            get
            {
                return _ColorSide1;
            }
            set
            {
                if (_ColorSide1 == value) return;
                _ColorSide1 = value;
                Notify("ColorSide1");

            }
        }
        public int ColorSide2
        {
            get
            {
                return _ColorSide2;
            }
            set
            {
                if (_ColorSide2 == value) return;
                _ColorSide2 = value;
                Notify("ColorSide2");

            }
        }
        /// <summary>
        /// The market label takes precedence over every other rule. Next, the bIsNewData flag
        /// returns the stored text unchanged. Otherwise the text is parsed and converted for the
        /// chosen symbol. Blank price text with a non-market type yields an empty string.
        /// </summary>
        public string strShowOrderPrice
        {
            get
            {
                string ret = "";
                // This is an exact text match: "0" shows the market label, but "00" is parsed and
                // sent to the converter.
                if (this.strOrderType == "Market" || this.strOrderPrice == "0")
                {
                    // The label comes from the resource entry "TWOrderReportHistory.c03" through
                    // Func.GetResource.
                    ret = Func.GetResource("TWOrderReportHistory.c03", "Market").ToString();
                }
                else if (!string.IsNullOrWhiteSpace(this.strOrderPrice))
                {
                    // New-data rows skip parsing, so their price text need not be an integer.
                    if (bIsNewData)
                        return strOrderPrice;

                    // long.Parse throws for non-integer text such as "12.5". The Contains call
                    // below throws if strI4Symbol is null.
                    long tmp = long.Parse(this.strOrderPrice);
                    // The check is case-sensitive and ordinal. When the instrument symbol contains
                    // "TC.O2", strSymbol1 is passed to the converter instead of strI4Symbol.
                    if (strI4Symbol.Contains("TC.O2"))
                    {
                        // long.MinValue is treated as no price and shown as an empty string.
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strSymbol1, tmp);
                    }
                    else
                    {
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strI4Symbol, tmp);
                    }
                }
                return ret;
            }
            // Assigned values are discarded; the getter always recomputes from the stored fields.
            set
            { }
        }
        /// <summary>
        /// Same parse-and-convert path as strShowOrderPrice, with no market label and no bIsNewData
        /// shortcut. Blank or whitespace price text yields an empty string, and long.MinValue also
        /// yields an empty string.
        /// </summary>
        public string strShowCumPrice
        {
            get
            {
                string ret = "";
                if (!string.IsNullOrWhiteSpace(this.strCumPrice))
                {
                    long tmp = long.Parse(this.strCumPrice);
                    if (strI4Symbol.Contains("TC.O2"))
                    {
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strSymbol1, tmp);
                    }
                    else
                    {
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strI4Symbol, tmp);
                    }
                }
                return ret;
            }
            set { }
        }
        /// <summary>
        /// Converts the stop price the same way as strShowCumPrice: blank text or long.MinValue
        /// shows empty, and TC.O2 instruments convert with strSymbol1.
        /// </summary>
        public string strShowStopPrice
        {
            get
            {
                string ret = "";
                if (!string.IsNullOrWhiteSpace(this.strStopPrice))
                {
                    long tmp = long.Parse(this.strStopPrice);
                    if (strI4Symbol.Contains("TC.O2"))
                    {
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strSymbol1, tmp);
                    }
                    else
                    {
                        ret = (tmp == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(this.strI4Symbol, tmp);
                    }
                }
                return ret;
            }
            // Empty setter, so the value is only ever computed by the getter.
            set { }
        }
    }
}
