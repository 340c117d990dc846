/*
 * Builds one bindable row of a deal report from an RPTExecutionReport, optionally paired with an
 * RptFilledOrder whose time, symbol, matched price, matched quantity, sides and IDs take
 * precedence over the report's. The constructor does all conversion once: it shifts the trade
 * timestamp from UTC to local time, formats prices through Util using the instrument's tick size,
 * resolves a stop price through a chain of fallbacks, and derives product names for single symbols
 * or two-legged '^' symbols. After that, each public property reads a private field. Setters raise
 * PropertyChanged only when the value really changes, and also notify derived "...String"
 * properties that read the same field. A string indexer reads and writes any property by name
 * through reflection, and loggedMember writes the current display values to the debug log.
 */
using System;
using System.Linq;
using System.ComponentModel;
using I4Framework;
using static I4Framework.Define;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using System.Windows;

using TCoreAPI;

using TCTradeWrapperAPILib;

namespace TWDealReport
{
    /// <summary>
    /// The only constructor takes a report, so every row starts from one execution report; later
    /// edits go through the property setters.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        /// <summary>
        /// Local date as yyyy/MM/dd after conversion, "-" when the report carries no date, or the
        /// unconverted date text when conversion fails.
        /// </summary>
        private string _Date;
        /// <summary>
        /// Local time as HH:mm:ss after conversion; empty when parsing fails.
        /// </summary>
        private string _Time;
        private string _BrokerID;
        private string _Account;
        private string _AccountName;
        private string _ReportID;
        /// <summary>
        /// These start as empty strings because the constructor's naming logic and LeavesQtyString
        /// compare them against "" rather than null.
        /// </summary>
        private string _Product = "";
        private string _ProductA = "";
        private string _ProductB = "";
        private string _ProductName = "";
        private string _ProductNameA = "";
        private string _ProductNameB = "";
        /// <summary>
        /// The raw side codes are kept as text ("1", "2" or anything else). The public getters
        /// translate them for display, while the constructor's color logic compares these raw
        /// fields.
        /// </summary>
        private string _BuySell;
        private string _BuySell1;
        private string _BuySell2;
        private int _Side;
        private int _Side1;
        private int _Side2;
        private int _PositionEffect;
        private string _Status;
        private int _OriginalQty;
        private int _OrderQty;
        private int _OrderQty_Change;
        private int _CumQty;
        private string _OrderPrice;
        private string _OrderPrice_Change;
        private string _AvgPrice;
        /// <summary>
        /// _C13 holds the ExecType number as text; _C14 is only ever set to "Y" and otherwise stays
        /// null.
        /// </summary>
        private string _C13;
        private string _C14;
        private string _StopPrice;
        private string _StopPrice_Change;
        private string _ExecTypeText;
        private int _ErrorCode;
        private string _Trader;
        private int _OrderType;
        private int _TimeInForce;
        private string _OrderID;
        /// <summary>
        /// Derived value: OrderID when it is non-empty, else ReportID. It is recomputed whenever
        /// either of those changes.
        /// </summary>
        private string _ShowID;
        private string _COND;
        private string _ItsOdSeq;
        private int _ExecType;
        private int _LeavesQty;
        private string _StrikePrice;
        private string _StrikePrice2;
        private string _CallPut;
        private string _CallPut2;
        private string _Symbol;
        /// <summary>
        /// Each is 1 when the matching side code is "1" and 2 for any other code.
        /// </summary>
        private int _ColorSide;
        private int _ColorSide1;
        private int _ColorSide2;

        private string _TouchCondition;
        private int _SlicedType;
        private string _SetPRIADJ;

        private string _Group;
        private string _GroupID;
        private string _StrategyNo;
        private string _Strategy;
        private int _GroupQty;
        private string _UID;
        private string _GroupPrice;
        private string _UserKey1;

        private string _Source;

        private string _DayTrade;

        private string _Exchange;

        private string _SymbolA;
        private string _SymbolB;
        /// <summary>
        /// Starts as "", but the constructor replaces an empty item-data value with "0".
        /// </summary>
        private string _SpreadType = "";

        /// <summary>
        /// Starts as an empty collection, so DetailData is non-null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<ReportData> _DetailData = new ObservableCollection<ReportData>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reads or writes a public property chosen by name through reflection, so a write goes
        /// through that property's setter and raises its notifications. The lookup is
        /// case-sensitive. A name with no matching public property makes GetProperty return null,
        /// so the access throws NullReferenceException, and a value of the wrong type makes
        /// SetValue throw.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return typeof(ReportData).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                typeof(ReportData).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for one property name. With no subscribers, as during
        /// construction, it does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Fills every field from the report. When fillReport is given, the trade time, the symbol
        /// used for tick size and average price, product, sides, position effect, quantity done,
        /// trader, IDs and ItsOdSeq come from the fill. Status, order quantity, prices, strike,
        /// symbols and stop price always come from report, as does the date itself.
        /// </summary>
        public ReportData(ref RPTExecutionReport report, RptFilledOrder fillReport = null)
        {
            string Date = "";
            string Time = "";
            // A zero TransactDate means no date: only the time is converted, and it uses
            // report.TransactTime even when a fill is given.
            if (report.TransactDate == 0)
            {
                try
                {
                    Date = "-";
                    // TransactTime packs hhmmss into one integer. For example, 93015 gives
                    // 93015/10000%100 = 9, 93015/100%100 = 30 and 93015%100 = 15, so the text is
                    // "09:30:15".
                    Time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);

                    // Parsing a time alone places it on the current date. The value is then marked
                    // as UTC and shifted to local time, and only the clock part is kept.
                    DateTime Utc = DateTime.SpecifyKind(DateTime.Parse(Time), DateTimeKind.Utc);
                    DateTime LocalTime = Utc.ToLocalTime();
                    Time = LocalTime.ToString("HH:mm:ss");
                }
                catch (Exception)
                {
                    // A time that DateTime.Parse rejects, such as an hour of 25, leaves Time empty
                    // while Date stays "-".
                    Time = "";
                }
            }
            else
            {
                try
                {
                    Date = report.TransactDate.ToString();
                    // An eight-digit yyyyMMdd value is reshaped to yyyy/MM/dd so that it can be
                    // parsed together with the time; shorter values go to the parse unchanged.
                    if (Date.Length >= 8)
                    {
                        Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                    }
                    // With a fill, the fill's own TransactTime is paired with the report's date.
                    if (fillReport == null)
                    {
                        Time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                    }
                    else
                    {
                        Time = string.Format("{0:00}:{1:00}:{2:00}", fillReport.TransactTime / 10000 % 100, fillReport.TransactTime / 100 % 100, fillReport.TransactTime % 100);

                    }

                    // Date and time are combined, treated as UTC and converted to local time, so
                    // the local date can differ from the report's date near midnight.
                    DateTime Utc = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                    DateTime LocalTime = Utc.ToLocalTime();
                    Date = LocalTime.ToString("yyyy/MM/dd");
                    Time = LocalTime.ToString("HH:mm:ss");
                }
                catch (Exception)
                {
                    // On a parse failure only Time is cleared. Date keeps whatever text it held
                    // when the exception occurred, either the reshaped or the raw date.
                    Time = "";
                }
            }

            Util.InstrumentInfo InsInfo;
            // Instrument info comes from the fill's symbol when there is one, which is the same
            // symbol whose price is formatted below.
            if (fillReport == null)
            {
                InsInfo = Util.GetInstrumentInfo(report.Symbol);
            }
            else
            {
                InsInfo = Util.GetInstrumentInfo(fillReport.Symbol);
            }
            // TickStep counts the decimal places of the tick size as parsed. For "0.05", sTick is
            // "0.05" with the dot at index 1, so 4 - 1 - 1 = 2 and ConvertToDisplay2 receives 3. A
            // whole tick such as "1" gives TickStep 0 and passes 1. TickStep stays -1 only when
            // the tick size does not parse, and then ConvertToDisplay is used instead.
            int TickStep = -1;
            decimal decTickSize;
            string AvgPrice = "";
            if (Decimal.TryParse(InsInfo.TickSize, out decTickSize) == true)
            {
                string sTick = decTickSize.ToString();
                // IndexOf returns -1 when there is no dot, so the > 0 test sends whole-number tick
                // sizes to TickStep 0.
                if (sTick.IndexOf('.') > 0)
                {
                    TickStep = sTick.Length - sTick.IndexOf('.') - 1;
                }
                else
                {
                    TickStep = 0;
                }

                if (fillReport == null)
                {
                    // long.MinValue marks an absent price and becomes an empty string rather than
                    // a formatted number.
                    AvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, (TickStep + 1));
                }
                else
                {
                    // For a fill row, the matched price goes into the AvgPrice column in place of
                    // the order's average price.
                    AvgPrice = fillReport.MatchedPrice == long.MinValue ? "" : Util.ConvertToDisplay2(fillReport.Symbol, fillReport.MatchedPrice, true, (TickStep + 1));
                }
            }
            else
            {
                // Without a parsable tick size, prices go through ConvertToDisplay, which takes no
                // precision argument.
                if (fillReport == null)
                {
                    AvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                }
                else
                {
                    AvgPrice = fillReport.MatchedPrice == long.MinValue ? "" : Util.ConvertToDisplay(fillReport.Symbol, fillReport.MatchedPrice);
                }
            }
            Util.InstrumentInfo Info = Util.GetInstrumentInfo(report.Symbol);
            
            this._Date = Date;
            this._Time = Time;
            this._BrokerID = report.BrokerID;
            this._Account = report.Account;

            // Identity, sides and quantities come from one source or the other. For a fill, CumQty
            // takes MatchedQty, and negative quantities are clamped to 0 in both cases.
            if (fillReport == null)
            {
                this._ReportID = report.ReportID;
                this._Product = Util.GetProductShowName(report.Symbol);
                this._Side = report.Side;
                this._Side1 = report.Side1;
                this._Side2 = report.Side2;
                this._BuySell = report.Side.ToString();
                this._BuySell1 = report.Side1.ToString();
                this._BuySell2 = report.Side2.ToString();
                this._PositionEffect = report.PositionEffect;
                this._CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                this._Trader = report.UserKey1;
                this._OrderID = report.OrderID;
                // ItsOdSeq is read from the report's item data by key, not from a typed field.
                this._ItsOdSeq = report.GetItemData("ItsOdSeq");
            }
            else
            {
                this._ReportID = fillReport.ReportID;
                this._Product = Util.GetProductShowName(fillReport.Symbol);
                this._Side = fillReport.Side;
                this._Side1 = fillReport.Side1;
                this._Side2 = fillReport.Side2;
                this._BuySell = fillReport.Side.ToString();
                this._BuySell1 = fillReport.Side1.ToString();
                this._BuySell2 = fillReport.Side2.ToString();
                this._PositionEffect = fillReport.PositionEffect;
                this._CumQty = fillReport.MatchedQty < 0 ? 0 : fillReport.MatchedQty;
                this._Trader = fillReport.UserKey1;
                this._OrderID = fillReport.OrderID;
                this._ItsOdSeq = fillReport.GetItemData("ItsOdSeq");
            }
            // Status joins the numeric ExecType with its text from Trade.GetExecTypeText,
            // separated by ": ".
            this._Status = report.ExecType.ToString() + ": " + Trade.GetExecTypeText(report.ExecType);
            // Negative order quantities are shown as 0.
            this._OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
            this._OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);
            this._AvgPrice = AvgPrice;
            this._C13 = report.ExecType.ToString();

            // The stop price is resolved by fallback. First the typed StopPrice if positive, else
            // the "TouchPrice" item parsed as a long; a failed parse sets ldPrice to 0. Else the
            // last space-separated token of TouchCondition, converted through Util.ConvertToTrade.
            long ldPrice = report.StopPrice;
            if (ldPrice <= 0)
            {
                long.TryParse(report.GetItemData("TouchPrice"), out ldPrice);
            }
            if (ldPrice <= 0)
            {
                string[] cond = report.TouchCondition.Split(' ');
                if (cond.Length > 0)
                {
                    ldPrice = Util.ConvertToTrade(report.Symbol, cond[cond.Length - 1]);
                }
            }
            // Only a negative result is blanked; zero is still formatted. The same resolved value
            // seeds StopPrice_Change below.
            this._StopPrice = ldPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, ldPrice);
            this._ExecTypeText = report.ExecTypeText;
            this._OrderType = report.OrderType;
            this._TimeInForce = report.TimeInForce;

            this._Symbol = report.Symbol;
            this._SymbolA = report.SymbolA;
            this._SymbolB = report.SymbolB;

            // Single-symbol defaults: the strike is formatted against Symbol, and CallPut is kept
            // only for symbols starting with "TC.O.".
            this._StrikePrice = report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice);
            this._CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";

            // When both leg symbols are present, each leg's strike and CallPut value is taken only
            // if that leg starts with "TC.O." and is otherwise empty. These replace the
            // single-symbol values set just above.
            if (report.SymbolA != "" && report.SymbolB != "")
            {
                this._StrikePrice = report.SymbolA.StartsWith("TC.O.") ?
                                (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.SymbolA, report.StrikePrice)) : "";
                this._StrikePrice2 = report.SymbolB.StartsWith("TC.O.") ?
                                (report.StrikePrice2 < 0 ? "" : Util.ConvertToDisplay(report.SymbolB, report.StrikePrice2)) : "";
                this._CallPut = report.SymbolA.StartsWith("TC.O.") ? report.CallPut : "";
                this._CallPut2 = report.SymbolB.StartsWith("TC.O.") ? report.CallPut2 : "";

            }

            this._Group = report.Group;

            // A TouchCondition with at least two space-separated tokens and a real StopPrice is
            // rebuilt as two spaces, the second token, a space, and the stop price formatted by
            // ConvertToDisplay2 with precision 0. Otherwise the raw text is kept. This uses
            // report.StopPrice directly, not the fallback ldPrice.
            string[] strReportTouchCondition = report.TouchCondition.Split(' ');
            if (strReportTouchCondition.Length > 1 && report.StopPrice != long.MinValue)
                this._TouchCondition = "  " + strReportTouchCondition[1] + " " + Util.ConvertToDisplay2(report.Symbol, report.StopPrice, true, 0).ToString();
            else
                this._TouchCondition = report.TouchCondition;

            // Negative original quantities are shown as 0, the same as order quantity.
            this._OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
            this._ErrorCode = report.ErrorCode;

            // SlicedType arrives as item-data text; missing or unparsable text leaves 0.
            int nTemp = 0;
            int.TryParse(report.GetItemData("SlicedType"), out nTemp);
            this._SlicedType = nTemp;

            // Source is taken from the "OrgSource" item, not from a typed field.
            this._Source = report.GetItemData("OrgSource");

            this._Exchange = report.Exchange;

            // The _Change fields start as copies of the current order price, the resolved stop
            // price and the remaining quantity.
            this._OrderPrice_Change = Util.ConvertToDisplay(report.Symbol, report.Price);
            this._StopPrice_Change = ldPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, ldPrice);
            this._OrderQty_Change = report.LeavesQty;

            // These group fields start empty or zero; the constructor does not fill UID,
            // StrategyNo, GroupQty or GroupPrice from the report.
            this._UID = "";
            this._StrategyNo = "";
            this._GroupQty = 0;
            this._GroupPrice = "";
            this._Strategy = report.Strategy;
            this._UserKey1 = report.UserKey1;

            // Set Mix Strategies
            _SpreadType = report.GetItemData("SpreadType");
            // An empty SpreadType is normalised to "0". Null or "0" selects the single-symbol
            // naming path; any other value selects the two-leg path.
            if (_SpreadType == "")
                _SpreadType = "0";
            if (_SpreadType == null || _SpreadType == "" || _SpreadType == "0")
            {
                // Names longer than six characters, for symbols containing "TC.F.", get a space
                // before their last six characters. For example, an eight-character name ABCDEFGH
                // becomes AB CDEFGH.
                _ProductName = Util.GetSymbolName(_Symbol);
                if (_Symbol.Contains("TC.F.") && _ProductName.Length > 6)
                    _ProductName = _ProductName.Insert(_ProductName.Length - 6, " ");
            }
            else
            {
                // Two-leg path: if both legs have a show name, Product is the first leg's name
                // alone.
                _ProductA = Util.GetProductShowName(_SymbolA);
                _ProductB = Util.GetProductShowName(_SymbolB);
                if (_ProductA != "" && _ProductB != "")
                {
                    _Product = _ProductA;
                }
                else
                {
                    // Otherwise the combined Symbol is split on '^'. If the first part has more
                    // than three dot-separated segments, ProductA keeps the segments from the
                    // fourth on. For example, "A.B.C.D.E^F" gives ProductA "D.E", ProductB "F" and
                    // Product "D.E ^ F".
                    string[] nameList = _Symbol.Split('^');
                    if (nameList.Length > 1)
                    {
                        _ProductA = nameList[0];
                        string[] strings = _ProductA.Split('.');
                        if (strings.Length > 3)
                        {
                            _ProductA = "";
                            for (int i = 3; i < strings.Length; i++)
                            {
                                if (_ProductA.Length > 0)
                                    _ProductA += ".";
                                _ProductA += strings[i];
                            }
                        }
                        // When the kept segments join to nothing, as for "A.B.C.^F", the whole
                        // first part is used instead.
                        if (_ProductA == "")
                            _ProductA = nameList[0];
                        _ProductB = nameList[1];
                        _Product = _ProductA + " ^ " + _ProductB;
                    }
                    else
                    {
                        // A Symbol without '^' falls back to its show name, or to the raw symbol
                        // when that is empty.
                        string Product = Util.GetProductShowName(_Symbol);
                        if (Product != "")
                        {
                            _Product = Product;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                }

                // Leg names get the same six-character spacing rule as single names.
                _ProductNameA = Util.GetSymbolName(_SymbolA);
                if (_SymbolA.Contains("TC.F.") && _ProductNameA.Length > 6)
                    _ProductNameA = _ProductNameA.Insert(_ProductNameA.Length - 6, " ");

                _ProductNameB = Util.GetSymbolName(_SymbolB);
                if (_SymbolB.Contains("TC.F.") && _ProductNameB.Length > 6)
                    _ProductNameB = _ProductNameB.Insert(_ProductNameB.Length - 6, " ");

                // Naming mirrors the product logic above, except that after a '^' split
                // ProductName is only the first leg, not both legs joined.
                if (_ProductNameA != "" && _ProductNameB != "")
                {
                    _ProductName = _ProductNameA;
                }
                else
                {
                    string[] nameList = _Symbol.Split('^');
                    if (nameList.Length > 1)
                    {
                        _ProductNameA = nameList[0];
                        string[] strings = _ProductNameA.Split('.');
                        if (strings.Length > 3)
                        {
                            _ProductNameA = "";
                            for (int i = 3; i < strings.Length; i++)
                            {
                                if (_ProductNameA.Length > 0)
                                    _ProductNameA += ".";
                                _ProductNameA += strings[i];
                            }
                        }
                        if (_ProductNameA == "")
                            _ProductNameA = nameList[0];
                        _ProductNameB = nameList[1];
                        _ProductName = _ProductNameA;
                    }
                    else
                    {
                        // Names from this fallback also get the spacing rule; the raw symbol used
                        // when no name exists does not.
                        string strPN = Util.GetSymbolName(_Symbol);
                        if (strPN != "")
                        {
                            _ProductName = strPN;
                            if (_Symbol.Contains("TC.F.") && _ProductName.Length > 6)
                                _ProductName = _ProductName.Insert(_ProductName.Length - 6, " ");
                        }
                        else
                        {
                            _ProductName = _Symbol;
                        }
                    }
                }
            }
            // Any path that leaves ProductName empty falls back to Product.
            if (_ProductName == "")
                _ProductName = _Product;


            // COND is filled only for OrderType 5 or 6, with the TrailingAmount value as text.
            // Every other order type gets an empty string.
            string NewCond = "";
            if (report.OrderType == 5 || report.OrderType == 6)
            {
                if (NewCond != "")
                {
                    NewCond += ",";
                }
                NewCond += report.TrailingAmount.ToString();
            }
            this._COND = NewCond;

            this._ExecType = report.ExecType;
            this._LeavesQty = report.LeavesQty;
            // ShowID prefers OrderID and uses ReportID while OrderID is empty; the ReportID and
            // OrderID setters keep this rule afterwards.
            if (this._OrderID == "")
                this._ShowID = this._ReportID;
            else
                this._ShowID = this._OrderID;

            // C14 becomes "Y" only for position effect 3 on symbols not starting with "TC.S.";
            // otherwise it stays null.
            if (!this._Symbol.StartsWith("TC.S.") && this._PositionEffect == 3)
                this._C14 = "Y";

            // These assignments go through the properties and raise PropertyChanged, which has no
            // subscribers yet. Any code other than "1", including an empty one, yields color 2.
            if (this._BuySell == "1")
                this.ColorSide = 1;      // Side 買進,以前表格會顯示顏色
            else
                this.ColorSide = 2;      // Side 賣出,以前表格會顯示顏色

            if (this._BuySell1 == "1")
                this.ColorSide1 = 1;      // Side1 買進,以前表格會顯示顏色
            else
                this.ColorSide1 = 2;      // Side1 賣出,以前表格會顯示顏色

            if (this._BuySell2 == "1")
                this.ColorSide2 = 1;      // Side2 買進,以前表格會顯示顏色
            else
                this.ColorSide2 = 2;      // Side2 賣出,以前表格會顯示顏色
        }

        /// <summary>
        /// Writes one debug log entry listing the current values through the public getters.
        /// BuySell values therefore appear as translated, padded text, while Side and ExecType
        /// appear as numbers. It changes no state.
        /// </summary>
        public void loggedMember()
        {
            string Source = "●Account = " + Account +
                                " ●AccountName = " + AccountName + 
                                " ●AvgPrice = " + AvgPrice +
                                " ●BrokerID = " + BrokerID +
                                " ●BuySell = " + BuySell +
                                " ●BuySell1 = " + BuySell1 +
                                " ●BuySell2 = " + BuySell2 +
                                " ●C13 = " + C13 +
                                " ●C14 = " + C14 +
                                " ●CallPut = " + CallPut +
                                " ●CallPut2 = " + CallPut2 +
                                " ●COND = " + COND +
                                " ●CumQty = " + CumQty.ToString() +
                                " ●Date = " + Date +
                                " ●ErrorCode = " + ErrorCode.ToString() +
                                " ●ExecType = " + ExecType.ToString() +
                                " ●ItsOdSeq = " + ItsOdSeq +
                                " ●LeavesQty = " + LeavesQty.ToString() +
                                " ●OrderID = " + OrderID +
                                " ●OrderPrice = " + OrderPrice +
                                " ●OrderQty = " + OrderQty.ToString() +
                                " ●OrderType = " + OrderType.ToString() +
                                " ●OriginalQty = " + OriginalQty.ToString() +
                                " ●PositionEffect = " + PositionEffect.ToString() +
                                " ●Product = " + Product +
                                " ●ProductA = " + ProductA +
                                " ●ProductB = " + ProductB +
                                " ●ReportID = " + ReportID +
                                " ●Side = " + Side.ToString() +
                                " ●Side1 = " + Side1.ToString() +
                                " ●Side2 = " + Side2.ToString() +
                                " ●Source = " + this.Source +
                                " ●SpreadType = " + SpreadType +
                                " ●Status = " + Status +
                                " ●StrikePrice = " + StrikePrice +
                                " ●StrikePrice2 = " + StrikePrice2 +
                                " ●Symbol = " + Symbol +
                                " ●SymbolA = " + SymbolA +
                                " ●SymbolB = " + SymbolB +
                                " ●Time = " + Time +
                                " ●TimeInForce = " + TimeInForce.ToString() +
                                " ●UserKey1 = " + UserKey1;

            Func.SystemLogger(LogStatus.LOG_DEBUG, this, new string[] { Source });
        }

        /// <summary>
        /// Always reads as an empty string; assignments are ignored.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        /// <summary>
        /// Like every plain setter here, it returns early on an equal value, so listeners are not
        /// refreshed when nothing changed.
        /// </summary>
        public string Source
        {
            get { return this._Source; }
            set
            {
                if (this._Source == value)
                    return;
                this._Source = value;
                Notify("Source");
            }
        }

        public string Date
        {
            get { return this._Date; }
            set
            {
                if (this._Date == value)
                    return;
                this._Date = value;
                Notify("Date");
            }
        }

        public string Time
        {
            get { return this._Time; }
            set
            {
                if (this._Time == value)
                    return;
                this._Time = value;
                Notify("Time");
            }
        }

        public string BrokerID
        {
            get { return this._BrokerID; }
            set
            {
                if (this._BrokerID == value)
                    return;
                this._BrokerID = value;
                Notify("BrokerID");
            }
        }

        /// <summary>
        /// Also notifies ShowAccount, because ShowAccount only mirrors Account.
        /// </summary>
        public string Account
        {
            get { return this._Account; }
            set
            {
                if (this._Account == value)
                    return;
                this._Account = value;
                Notify("Account");
                Notify("ShowAccount");
            }
        }
        public string AccountName
        {
            get { return this._AccountName; }
            set
            {
                if (this._AccountName == value)
                    return;
                this._AccountName = value;
                Notify("AccountName");
            }
        }

        /// <summary>
        /// Follows Account; assignments are ignored.
        /// </summary>
        public string ShowAccount
        {
            get { return Account; }
            set { }
        }

        public string Product
        {
            get { return this._Product; }
            set
            {
                if (this._Product == value)
                    return;
                this._Product = value;
                Notify("Product");
            }
        }

        public string ProductA
        {
            get { return this._ProductA; }
            set
            {
                if (this._ProductA == value)
                    return;
                this._ProductA = value;
                Notify("ProductA");
            }
        }

        public string ProductB
        {
            get { return this._ProductB; }
            set
            {
                if (this._ProductB == value)
                    return;
                this._ProductB = value;
                Notify("ProductB");
            }
        }

        public string ProductName
        {
            get { return this._ProductName; }
            set
            {
                if (this._ProductName == value)
                    return;
                this._ProductName = value;
                Notify("ProductName");
            }
        }

        public string ProductNameA
        {
            get { return this._ProductNameA; }
            set
            {
                if (this._ProductNameA == value)
                    return;
                this._ProductNameA = value;
                Notify("ProductNameA");
            }
        }

        public string ProductNameB
        {
            get { return this._ProductNameB; }
            set
            {
                if (this._ProductNameB == value)
                    return;
                this._ProductNameB = value;
                Notify("ProductNameB");
            }
        }

        /// <summary>
        /// Returns resource text for codes "1" and "2". The "1" text is padded with a full-width
        /// space after it, and the "2" text with one before it. Other codes are returned raw. The
        /// setter stores the value as given and compares it against the raw field, not against the
        /// translated text.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (this._BuySell == "1")
                {
                    return Func.GetResource("TWOrderReport.k04", null).ToString() + "　";
                }
                else if (this._BuySell == "2")
                {
                    return "　" + Func.GetResource("TWOrderReport.k05", null).ToString();
                }
                else
                {
                    return this._BuySell;
                }
            }
            set
            {
                if (this._BuySell == value)
                    return;
                this._BuySell = value;
                Notify("BuySell");
            }
         }

        /// <summary>
        /// Same translation as BuySell, but without padding; BuySell2 below follows the same rule.
        /// </summary>
        public string BuySell1
        {
            get
            {
                if (this._BuySell1 == "1")
                {
                    return Func.GetResource("TWOrderReport.k04", null).ToString();
                }
                else if (this._BuySell1 == "2")
                {
                    return Func.GetResource("TWOrderReport.k05", null).ToString();
                }
                else
                {
                    return this._BuySell1;
                }
            }
            set
            {
                if (this._BuySell1 == value)
                    return;
                this._BuySell1 = value;
                Notify("BuySell1");
            }
        }

        public string BuySell2
        {
            get
            {
                if (this._BuySell2 == "1")
                {
                    return Func.GetResource("TWOrderReport.k04", null).ToString();
                }
                else if (this._BuySell2 == "2")
                {
                    return Func.GetResource("TWOrderReport.k05", null).ToString();
                }
                else
                {
                    return this._BuySell2;
                }
            }
            set
            {
                if (this._BuySell2 == value)
                    return;
                this._BuySell2 = value;
                Notify("BuySell2");
            }
        }

        public int Side
        {
            get { return this._Side; }
            set
            {
                if (this._Side == value)
                    return;
                this._Side = value;
                Notify("Side");
            }
        }

        public int Side1
        {
            get { return this._Side1; }
            set
            {
                if (this._Side1 == value)
                    return;
                this._Side1 = value;
                Notify("Side1");
            }
        }

        public int Side2
        {
            get { return this._Side2; }
            set
            {
                if (this._Side2 == value)
                    return;
                this._Side2 = value;
                Notify("Side2");
            }
        }

        /// <summary>
        /// Setting 3 on a symbol not starting with "TC.S." also sets C14 to "Y", and moving away
        /// from 3 leaves C14 as it was. PositionEffectString is notified because it is derived from
        /// this value.
        /// </summary>
        public int PositionEffect
        {
            get { return this._PositionEffect; }
            set
            {
                if (this._PositionEffect == value) return;
                this._PositionEffect = value;
                if (!this._Symbol.StartsWith("TC.S.") && this._PositionEffect == 3)
                {
                    this._C14 = "Y";
                    Notify("C14");
                }

                Notify("PositionEffect");
                Notify("PositionEffectString");
            }
        }

        public string DayTrade
        {
            get { return this._DayTrade; }
            set
            {
                if (this._DayTrade == value) return;
                this._DayTrade = value;
                Notify("DayTrade");
            }
        }

        /// <summary>
        /// Empty for "TC.S." symbols and "-" for negative values. Otherwise it returns the resource
        /// keyed "TWDealReport.PositionEffect" plus the number, such as
        /// "TWDealReport.PositionEffect3", with the number passed as the second argument to
        /// GetResource.
        /// </summary>
        public string PositionEffectString
        {
            get {
                
                if (_Symbol.StartsWith("TC.S."))
                     return "";

                string strRef = "-";
                if (PositionEffect >= 0)
                {
                    strRef = Func.GetResource("TWDealReport.PositionEffect" + PositionEffect.ToString(), PositionEffect).ToString();
                }
                return strRef;
            }
            set { }
        }

        public string Status
        {
            get { return this._Status; }
            set
            {
                if (this._Status == value)
                    return;
                this._Status = value;
                Notify("Status");
            }
        }

        public int OriginalQty
        {
            get { return this._OriginalQty; }
            set
            {
                if (this._OriginalQty == value)
                    return;
                this._OriginalQty = value;
                Notify("OriginalQty");
                Notify("OriginalQtyString");
            }
        }

        /// <summary>
        /// Shows an empty cell for 0 and the number otherwise; OriginalQty's setter notifies it.
        /// </summary>
        public string OriginalQtyString
        {
            get
            {
                if (this._OriginalQty != 0)
                    return this._OriginalQty.ToString();
                else
                    return "";
            }
            set { }
        }

        public int OrderQty
        {
            get { return this._OrderQty; }
            set
            {
                if (this._OrderQty == value)
                    return;
                this._OrderQty = value;
                Notify("OrderQty");
                Notify("OrderQtyString");
            }
        }

        /// <summary>
        /// Same blank-for-zero rule, driven by OrderQty.
        /// </summary>
        public string OrderQtyString
        {
            get
            {
                if (this._OrderQty != 0)
                    return this._OrderQty.ToString();
                else
                    return "";
            }
            set { }
        }

        public int OrderQty_Change
        {
            get { return this._OrderQty_Change; }
            set
            {
                if (this._OrderQty_Change == value)
                    return;
                this._OrderQty_Change = value;
                Notify("OrderQty_Change");
            }
        }

        /// <summary>
        /// For a fill row this holds the fill's matched quantity rather than the report's
        /// cumulative quantity.
        /// </summary>
        public int CumQty
        {
            get { return this._CumQty; }
            set
            {
                if (this._CumQty == value)
                    return;
                this._CumQty = value;
                Notify("CumQty");
            }
        }

        public string OrderPrice
        {
            get { return this._OrderPrice; }
            set
            {
                if (this._OrderPrice == value)
                    return;
                this._OrderPrice = value;
                Notify("OrderPrice");
            }
        }

        public string OrderPrice_Change
        {
            get { return this._OrderPrice_Change; }
            set
            {
                if (this._OrderPrice_Change == value)
                    return;
                this._OrderPrice_Change = value;
                Notify("OrderPrice_Change");
            }
        }

        /// <summary>
        /// For a fill row this holds the matched price text.
        /// </summary>
        public string AvgPrice
        {
            get { return this._AvgPrice; }
            set
            {
                if (this._AvgPrice == value)
                    return;
                this._AvgPrice = value;
                Notify("AvgPrice");
            }
        }

        public string C13
        {
            get { return this._C13; }
            set
            {
                if (this._C13 == value)
                    return;
                this._C13 = value;
                Notify("C13");
            }
        }

        public string C14
        {
            get { return this._C14; }
            set
            {
                if (this._C14 == value)
                    return;
                this._C14 = value;
                Notify("C14");
            }
        }

        /// <summary>
        /// Holds the display text resolved once in the constructor; later changes to TouchCondition
        /// do not update it.
        /// </summary>
        public string StopPrice
        {
            get { return this._StopPrice; }
            set
            {
                if (this._StopPrice == value)
                    return;
                this._StopPrice = value;
                Notify("StopPrice");
            }
        }

        public string StopPrice_Change
        {
            get { return this._StopPrice_Change; }
            set
            {
                if (this._StopPrice_Change == value)
                    return;
                this._StopPrice_Change = value;
                Notify("StopPrice_Change");
            }
        }

        /// <summary>
        /// Also notifies ExecTypeTextString, which parses this text.
        /// </summary>
        public string ExecTypeText
        {
            get { return this._ExecTypeText; }
            set
            {
                if (this._ExecTypeText == value)
                    return;
                this._ExecTypeText = value;
                Notify("ExecTypeText");
                Notify("ExecTypeTextString");
            }
        }

        /// <summary>
        /// Builds a reason text. A negative ErrorCode other than -777 is looked up through
        /// Util.GetErrorCodeString and, if found, shown followed by the code in parentheses.
        /// Otherwise, the text after the first '[' in ExecTypeText is taken, so "Rejected [bad
        /// price]" gives "bad price". Anything else yields an empty string.
        /// </summary>
        public string ExecTypeTextString
        {
            get
            {
                // set rejected error reason
                string ErrorReson = "";
                string strErrorMessage = "";
                if (_ErrorCode < 0 && _ErrorCode != -777)
                {
                    strErrorMessage = Util.GetErrorCodeString(_ErrorCode.ToString());
                }
                if (strErrorMessage != "")
                {
                    strErrorMessage = strErrorMessage + "(" + _ErrorCode.ToString() + ")";
                    ErrorReson = strErrorMessage;
                }
                else if (_ExecTypeText.Contains("["))
                {
                        // Splitting on '[' keeps only what lies between the first and second '[';
                        // text after a second '[' is dropped, and a trailing ']' is removed after
                        // trimming.
                        string[] strArray = _ExecTypeText.Split(new char[] { '[' });
                        if (strArray.Length > 1)
                        {
                            ErrorReson = strArray[1].Trim();
                            if (ErrorReson.EndsWith("]"))
                                ErrorReson = ErrorReson.Substring(0, ErrorReson.Length - 1);
                        }
                }
                return ErrorReson;
            }
            set
            {
            }
        }

        /// <summary>
        /// Also notifies ExecTypeTextString, whose text depends on the code.
        /// </summary>
        public int ErrorCode
        {
            get { return this._ErrorCode; }
            set
            {
                if (this._ErrorCode == value)
                    return;
                this._ErrorCode = value;
                Notify("ErrorCode");
                Notify("ExecTypeTextString");
            }
        }

        /// <summary>
        /// Starts from UserKey1 of the fill when there is one, else of the report, so it can differ
        /// from the UserKey1 property, which always comes from the report.
        /// </summary>
        public string Trader
        {
            get { return this._Trader; }
            set
            {
                if (this._Trader == value)
                    return;
                this._Trader = value;
                Notify("Trader");
            }
        }

        public int OrderType
        {
            get { return this._OrderType; }
            set
            {
                if (this._OrderType == value)
                    return;
                this._OrderType = value;
                Notify("OrderType");
                Notify("OrderTypeString");
            }
        }

        /// <summary>
        /// Uses the same resource lookup as PositionEffectString with the "TWDealReport.OrderType"
        /// prefix, but without the symbol check.
        /// </summary>
        public string OrderTypeString
        {
            get
            {
                string strRef = "-";
                if (OrderType >= 0)
                {
                    strRef = Func.GetResource("TWDealReport.OrderType" + OrderType.ToString(), OrderType).ToString();
                }
                return strRef;
            }
            set { }
        }

        public int TimeInForce
        {
            get { return this._TimeInForce; }
            set
            {
                if (this._TimeInForce == value)
                    return;
                this._TimeInForce = value;
                Notify("TimeInForce");
                Notify("TimeInForceString");
            }
        }

        /// <summary>
        /// Text comes from Util.GetTimeInForceText each time it is read; TimeInForce's setter
        /// notifies it.
        /// </summary>
        public string TimeInForceString
        {
            get
            {
                return Util.GetTimeInForceText(TimeInForce);
            }
            set { }
        }

        /// <summary>
        /// Recomputes ShowID after the change, since ShowID falls back to ReportID while OrderID is
        /// empty.
        /// </summary>
        public string ReportID
        {
            get { return this._ReportID; }
            set
            {
                if (this._ReportID == value)
                    return;
                this._ReportID = value;
                Notify("ReportID");

                _ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;
                Notify("ShowID");
            }
        }

        /// <summary>
        /// Recomputes ShowID too; a non-empty OrderID takes over from ReportID.
        /// </summary>
        public string OrderID
        {
            get { return this._OrderID; }
            set
            {
                if (this._OrderID == value)
                    return;
                this._OrderID = value;
                Notify("OrderID");

                _ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;
                Notify("ShowID");
            }
        }

        /// <summary>
        /// The setter ignores the assigned value, recomputes ShowID from OrderID and ReportID, and
        /// then notifies.
        /// </summary>
        public string ShowID
        {
            get { return this._ShowID; }
            set
            {
                _ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;
                Notify("ShowID");
            }
        }

        public string StrikePrice
        {
            get { return this._StrikePrice; }
            set
            {
                if (this._StrikePrice == value)
                    return;
                this._StrikePrice = value;
                Notify("StrikePrice");
            }
        }

        public string StrikePrice2
        {
            get { return this._StrikePrice2; }
            set
            {
                if (this._StrikePrice2 == value)
                    return;
                this._StrikePrice2 = value;
                Notify("StrikePrice2");
            }
        }

        public string CallPut
        {
            get { return this._CallPut; }
            set
            {
                if (this._CallPut == value)
                    return;
                this._CallPut = value;
                Notify("CallPut");
            }
        }

        public string CallPut2
        {
            get { return this._CallPut2; }
            set
            {
                if (this._CallPut2 == value)
                    return;
                this._CallPut2 = value;
                Notify("CallPut2");
            }
        }

        /// <summary>
        /// Changing Symbol after construction does not rebuild Product, the names, the strike or
        /// CallPut; those were derived once in the constructor.
        /// </summary>
        public string Symbol
        {
            get { return this._Symbol; }
            set
            {
                if (this._Symbol == value)
                    return;
                this._Symbol = value;
                Notify("Symbol");
            }
        }
        
        public string Group
        {
            get { return this._Group; }
            set
            {
                if (this._Group == value)
                    return;
                this._Group = value;
                Notify("Group");
            }
        }

        public string GroupID
        {
            get { return this._GroupID; }
            set
            {
                if (this._GroupID == value)
                    return;
                this._GroupID = value;
                Notify("GroupID");
            }
        }

        public string StrategyNo
        {
            get { return this._StrategyNo; }
            set
            {
                if (this._StrategyNo == value)
                    return;
                this._StrategyNo = value;
                Notify("StrategyNo");
            }
        }

        public string Strategy
        {
            get { return this._Strategy; }
            set
            {
                if (this._Strategy == value)
                    return;
                this._Strategy = value;
                Notify("Strategy");
            }
        }


        public int GroupQty
        {
            get { return this._GroupQty; }
            set
            {
                if (this._GroupQty == value)
                    return;
                this._GroupQty = value;
                Notify("GroupQty");
            }
        }


        public string UID
        {
            get { return this._UID; }
            set
            {
                if (this._UID == value)
                    return;
                this._UID = value;
                Notify("UID");
            }
        }

        public string GroupPrice
        {
            get { return this._GroupPrice; }
            set
            {
                if (this._GroupPrice == value)
                    return;
                this._GroupPrice = value;
                Notify("GroupPrice");
            }
        }

        public string COND
        {
            get { return this._COND; }
            set
            {
                if (this._COND == value)
                    return;
                this._COND = value;
                Notify("COND");
            }
        }

        public string ItsOdSeq
        {
            get { return this._ItsOdSeq; }
            set
            {
                if (this._ItsOdSeq == value)
                    return;
                this._ItsOdSeq = value;
                Notify("ItsOdSeq");
            }
        }

        public int ExecType
        {
            get { return this._ExecType; }
            set
            {
                if (this._ExecType == value)
                    return;
                this._ExecType = value;
                Notify("ExecType");
            }
        }

        /// <summary>
        /// Also notifies LeavesQtyString. OrderQty_Change started from this same value but is not
        /// updated here.
        /// </summary>
        public int LeavesQty
        {
            get { return this._LeavesQty; }
            set
            {
                if (this._LeavesQty == value)
                    return;
                this._LeavesQty = value;
                Notify("LeavesQty");
                Notify("LeavesQtyString");
            }
        }

        /// <summary>
        /// Blank only when Product is empty and LeavesQty is 0; any row with a product shows the
        /// number, even 0.
        /// </summary>
        public string LeavesQtyString
        {
            get
            {
                if (this._Product != "" || this._LeavesQty != 0)
                    return this._LeavesQty.ToString();
                else
                    return "";
            }
            set { }
        }

        /// <summary>
        /// Only the constructor sets the color fields from the side codes; later BuySell changes do
        /// not update them.
        /// </summary>
        public int ColorSide
        {
            get { return this._ColorSide; }
            set
            {
                if (this._ColorSide == value)
                    return;
                this._ColorSide = value;
                Notify("ColorSide");
            }
        }

        public int ColorSide1
        {
            get { return this._ColorSide1; }
            set
            {
                if (this._ColorSide1 == value)
                    return;
                this._ColorSide1 = value;
                Notify("ColorSide1");
            }
        }

        public int ColorSide2
        {
            get { return this._ColorSide2; }
            set
            {
                if (this._ColorSide2 == value)
                    return;
                this._ColorSide2 = value;
                Notify("ColorSide2");
            }
        }


        public string TouchCondition
        {
            get { return this._TouchCondition; }
            set
            {
                if (this._TouchCondition == value)
                    return;
                this._TouchCondition = value;
                Notify("TouchCondition");
            }
        }


        public int SlicedType
        {
            get { return this._SlicedType; }
            set
            {
                if (this._SlicedType == value)
                    return;
                this._SlicedType = value;
                Notify("SlicedType");
            }
        }

        public string SetPRIADJ
        {
            get { return this._SetPRIADJ; }
            set
            {
                if (this._SetPRIADJ == value)
                    return;
                this._SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }

        public string UserKey1
        {
            get { return this._UserKey1; }
            set
            {
                if (this._UserKey1 == value)
                    return;
                this._UserKey1 = value;
                Notify("UserKey1");
            }
        }

        public string SymbolA
        {
            get { return this._SymbolA; }
            set
            {
                if (this._SymbolA == value)
                    return;
                this._SymbolA = value;
                Notify("SymbolA");
            }
        }

        public string SymbolB
        {
            get { return this._SymbolB; }
            set
            {
                if (this._SymbolB == value)
                    return;
                this._SymbolB = value;
                Notify("SymbolB");
            }
        }

        /// <summary>
        /// Holds the item-data value, or "0" when it was empty. Setting it later does not rerun the
        /// naming logic.
        /// </summary>
        public string SpreadType
        {
            get { return this._SpreadType; }
            set
            {
                if (this._SpreadType == value)
                    return;
                this._SpreadType = value;
                Notify("SpreadType");
            }
        }


        /// <summary>
        /// Compared by reference. Assigning a different collection, even one with the same items,
        /// notifies, and null is accepted.
        /// </summary>
        public ObservableCollection<ReportData> DetailData
        {
            get { return this._DetailData; }
            set
            {
                if (this._DetailData == value)
                    return;
                this._DetailData = value;
                Notify("DetailData");
            }
        }
    }
}
