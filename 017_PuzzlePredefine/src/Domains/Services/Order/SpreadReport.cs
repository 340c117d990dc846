/*
 * Holds one spread order report as a WPF-bindable object. Every settable property stores into its
 * own backing field through Prism's SetProperty, which raises PropertyChanged only when the new
 * value differs from the old one. Most values are stored exactly as given and are not derived from
 * one another, so the caller must set paired members such as Price and PriceString, or
 * TransactTime and TransactDateTime, separately. The computed members are BuySell, which reads
 * localized text from application resources, and OrderQtyString. The three To...Key methods join
 * stored identifiers into hyphen-separated strings.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A new instance starts with IsLast true, ExecType at Int32.MinValue, an empty AllSpdReportID
    /// list and a fresh tempguid. Every other field holds its type's default: null for strings and
    /// zero for numbers and dates.
    /// </summary>
    public class SpreadReport:BindableBase , IReportTemplate
    {
        /// <summary>
        /// Gets a new Guid when the object is created. Because it is a plain public field, it can
        /// be overwritten without raising PropertyChanged.
        /// </summary>
        public Guid tempguid = Guid.NewGuid();
        #region 属性定义
        public String Key { get => _key; set => SetProperty(ref _key, value); }
        public Boolean IsLast { get => _IsLast; set => SetProperty(ref _IsLast, value); }
        /// <summary>
        /// Reads true until a caller sets it to false.
        /// </summary>
        Boolean _IsLast = true;

        String _key;
        public String BrokerID { get => _BrokerID; set => SetProperty(ref _BrokerID, value); }
        String _BrokerID;
        public String Account { get => _Account; set => SetProperty(ref _Account, value); }
        String _Account;
        public String AccountName { get => _AccountName; set => SetProperty(ref _AccountName, value); }
        String _AccountName;
        public String ShowAccount { get => _ShowAccount; set => SetProperty(ref _ShowAccount, value); }
        String _ShowAccount;
        public String ReportID { get => _ReportID; set => SetProperty(ref _ReportID, value); }
        String _ReportID;
        public string Symbol { get => _Symbol; set => SetProperty(ref _Symbol, value); }
        String _Symbol;
        public Int64 Price { get => _Price; set => SetProperty(ref _Price, value); }
        Int64 _Price;
        public String PriceString { get => _PriceString; set => SetProperty(ref _PriceString, value); }
        String _PriceString;
        public BSType BSType
        {
            get => _BSType;
            set
            {
                SetProperty(ref _BSType, value);
                // BuySell has no backing field and is computed from BSType, so bindings to it
                // refresh only because of this extra notification. It is raised even when
                // SetProperty found the value unchanged.
                RaisePropertyChanged("BuySell");
            }
        }

        /// <summary>
        /// Looks up the label under TradeReport.k30 or TradeReport.k31 in the running application's
        /// resources on each read. Application.Current must exist, and FindResource throws if the
        /// key is missing.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (BSType == BSType.Buy)
                {
                    // The ideographic space comes after the buy label here and before the sell
                    // label below, so the two texts are padded on opposite sides.
                    return Application.Current.FindResource("TradeReport.k30").ToString() + "　";
                }
                else if (BSType == BSType.Sell)
                {
                    return "　" + Application.Current.FindResource("TradeReport.k31").ToString();
                }
                else
                {
                    // Any BSType other than Buy or Sell gives an empty label.
                    return "";
                }
            }
        }
        Puzzle.Predefine.Domains.Services.Order.BSType _BSType;

        public Int32 OrderQty { get => _OrderQty; set => SetProperty(ref _OrderQty, value); }
        Int32 _OrderQty;
        public Int32 MarketQty { get => _MarketQty; set => SetProperty(ref _MarketQty, value); }
        Int32 _MarketQty;
        public Int32 TCoreQty { get => _TCoreQty; set => SetProperty(ref _TCoreQty, value); }
        Int32 _TCoreQty;
        public Int32 LeavesQty { get => _LeavesQty; set => SetProperty(ref _LeavesQty, value); }
        Int32 _LeavesQty;
        public Int32 CumQty { get => _CumQty; set => SetProperty(ref _CumQty, value); }
        Int32 _CumQty;

        /// <summary>
        /// Computed on each read from OrderQty; for example, 12 gives "12". The OrderQty setter
        /// raises PropertyChanged only for OrderQty itself.
        /// </summary>
        public String OrderQtyString { get => OrderQty.ToString(); }

        public String Strategy { get => _Strategy; set => SetProperty(ref _Strategy, value); }
        String _Strategy;
        public String UserKey1 { get => _UserKey1; set => SetProperty(ref _UserKey1, value); }
        String _UserKey1;
        public String UserKey2 { get => _UserKey2; set => SetProperty(ref _UserKey2, value); }
        String _UserKey2;
        public String UserKey3 { get => _UserKey3; set => SetProperty(ref _UserKey3, value); }
        String _UserKey3;
        /// <summary>
        /// Stored independently of BSType, so changing Side does not change BuySell.
        /// </summary>
        public Int32 Side
        {
            get
            {
                return _Side;
            }
            set
            {
                SetProperty(ref _Side, value);
            }
        }
        Int32 _Side;



        public String Status
        {
            get
            {
                return _Status;


            }
            set
            {
                SetProperty(ref _Status, value);
            }
        }
        String _Status;
        readonly Int32[] _cantModifystatus = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

        public Int32 ExecType { get => _ExecType; set => SetProperty(ref _ExecType, value); }
        /// <summary>
        /// Defaults to Int32.MinValue rather than 0, so an ExecType that was never set can be told
        /// apart from a real value of 0.
        /// </summary>
        Int32 _ExecType = Int32.MinValue;

        public String ExecTypeText
        {
            get => _ExecTypeText;
            set
            {
                SetProperty(ref _ExecTypeText, value);
            }
        }


        String _ExecTypeText;
        public String ExecTypeTextString { get => _ExecTypeTextString; set => SetProperty(ref _ExecTypeTextString, value); }
        String _ExecTypeTextString;
        public String TransactDate { get => _TransactDate; set => SetProperty(ref _TransactDate, value); }
        String _TransactDate;
        public String TransactTime
        {
            get => _TransactTime;
            set
            {
                SetProperty(ref _TransactTime, value);
            }
        }
        String _TransactTime;
        /// <summary>
        /// Kept separately from the TransactDate and TransactTime strings. Setting one form leaves
        /// the others unchanged.
        /// </summary>
        public DateTime TransactDateTime { get => _TransactDateTime; set => SetProperty(ref _TransactDateTime, value); }
        DateTime _TransactDateTime;

        public String StartTime
        {
            get => _StartTime;
            set
            {
                SetProperty(ref _StartTime, value);
            }
        }
        String _StartTime;
        /// <summary>
        /// Independent of the StartTime string in the same way.
        /// </summary>
        public DateTime StartDateTime { get => _StartDateTime; set => SetProperty(ref _StartDateTime, value); }
        DateTime _StartDateTime;

        public String Active { get => _Active; set => SetProperty(ref _Active, value); }
        String _Active;
        public String TouchCondition { get => _TouchCondition; set => SetProperty(ref _TouchCondition, value); }
        String _TouchCondition;
        public Int32 Over { get => _Over; set => SetProperty(ref _Over, value); }
        /// <summary>
        /// _Over is public, so writing to the field directly changes Over without raising
        /// PropertyChanged.
        /// </summary>
        public Int32 _Over;
        /// <summary>
        /// Each of these numeric values has a matching string property. The string is not derived
        /// from the number here, so it must be set alongside it.
        /// </summary>
        public Int64 AvgPrice { get => _AvgPrice; set => SetProperty(ref _AvgPrice, value); }
        Int64 _AvgPrice;
        public String AvgPriceString { get => _AvgPriceString; set => SetProperty(ref _AvgPriceString, value); }
        String _AvgPriceString;
        public Int64 Slippage { get => _Slippage; set => SetProperty(ref _Slippage, value); }
        Int64 _Slippage;
        public String SlippageString { get => _SlippageString; set => SetProperty(ref _SlippageString, value); }
        String _SlippageString;
        public String Warning { get => _Warning; set => SetProperty(ref _Warning, value); }
        String _Warning;
        public Int32 Chase { get => _Chase; set => SetProperty(ref _Chase, value); }
        Int32 _Chase;
        public String Contracts { get => _Contracts; set => SetProperty(ref _Contracts, value); }
        String _Contracts;
        public String Accounts { get => _Accounts; set => SetProperty(ref _Accounts, value); }
        String _Accounts;
        public String BrokerAccounts { get => _BrokerAccounts; set => SetProperty(ref _BrokerAccounts, value); }
        String _BrokerAccounts;
        /// <summary>
        /// The A to E groups of broker IDs, accounts, leg quantities and cumulative quantities are
        /// five parallel slots. Nothing here ties them to the single BrokerID, Account or CumQty,
        /// or to the combined Accounts and BrokerAccounts strings.
        /// </summary>
        public String BrokerIDA { get => _BrokerIDA; set => SetProperty(ref _BrokerIDA, value); }
        String _BrokerIDA;
        public String BrokerIDB { get => _BrokerIDB; set => SetProperty(ref _BrokerIDB, value); }
        String _BrokerIDB;
        public String BrokerIDC { get => _BrokerIDC; set => SetProperty(ref _BrokerIDC, value); }
        String _BrokerIDC;
        public String BrokerIDD { get => _BrokerIDD; set => SetProperty(ref _BrokerIDD, value); }
        String _BrokerIDD;
        public String BrokerIDE { get => _BrokerIDE; set => SetProperty(ref _BrokerIDE, value); }
        String _BrokerIDE;
        public String AccountA { get => _AccountA; set => SetProperty(ref _AccountA, value); }
        String _AccountA;
        public String AccountB { get => _AccountB; set => SetProperty(ref _AccountB, value); }
        String _AccountB;
        public String AccountC { get => _AccountC; set => SetProperty(ref _AccountC, value); }
        String _AccountC;
        public String AccountD { get => _AccountD; set => SetProperty(ref _AccountD, value); }
        String _AccountD;
        public String AccountE { get => _AccountE; set => SetProperty(ref _AccountE, value); }
        String _AccountE;
        public String LegsSide { get => _LegsSide; set => SetProperty(ref _LegsSide, value); }
        String _LegsSide;
        public String ActTime { get => _ActTime; set => SetProperty(ref _ActTime, value); }
        String _ActTime;
        public String TimeInForce { get => _TimeInForce; set => SetProperty(ref _TimeInForce, value); }
        String _TimeInForce;
        public Int32 MaxOrdQty { get => _MaxOrdQty; set => SetProperty(ref _MaxOrdQty, value); }
        int _MaxOrdQty;
        public Int32 OrderInterval { get => _OrderInterval; set => SetProperty(ref _OrderInterval, value); }
        int _OrderInterval;
        public Int32 TakeProfit { get => _TakeProfit; set => SetProperty(ref _TakeProfit, value); }
        int _TakeProfit;
        public Int32 StopLoss { get => _StopLoss; set => SetProperty(ref _StopLoss, value); }
        int _StopLoss;
        public Decimal TransferBasis { get => _TransferBasis; set => SetProperty(ref _TransferBasis, value); }
        Decimal _TransferBasis;
        public Int32 TransferPosType { get => _TransferPosType; set => SetProperty(ref _TransferPosType, value); }
        int _TransferPosType;
        public Int32 LegQtyA { get => _LegQtyA; set => SetProperty(ref _LegQtyA, value); }
        int _LegQtyA;
        public Int32 LegQtyB { get => _LegQtyB; set => SetProperty(ref _LegQtyB, value); }
        int _LegQtyB;

        public Int32 LegQtyC { get => _LegQtyC; set => SetProperty(ref _LegQtyC, value); }
        int _LegQtyC;
        public Int32 LegQtyD { get => _LegQtyD; set => SetProperty(ref _LegQtyD, value); }
        int _LegQtyD;
        public Int32 LegQtyE { get => _LegQtyE; set => SetProperty(ref _LegQtyE, value); }
        int _LegQtyE;
        public Int32 CumQtyA { get => _CumQtyA; set => SetProperty(ref _CumQtyA, value); }
        int _CumQtyA;
        public Int32 CumQtyB { get => _CumQtyB; set => SetProperty(ref _CumQtyB, value); }

        int _CumQtyB;
        public Int32 CumQtyC { get => _CumQtyC; set => SetProperty(ref _CumQtyC, value); }
        int _CumQtyC;
        public Int32 CumQtyD { get => _CumQtyD; set => SetProperty(ref _CumQtyD, value); }
        int _CumQtyD;
        public Int32 CumQtyE { get => _CumQtyE; set => SetProperty(ref _CumQtyE, value); }
        int _CumQtyE;

        /// <summary>
        /// The copy counters are independent integers. No relation among them, such as ExecedCopies
        /// plus WaitCopies equalling OrderCopies, is enforced here.
        /// </summary>
        public Int32 OrderCopies { get => _OrderCopies; set => SetProperty(ref _OrderCopies, value); }
        int _OrderCopies;
        public Int32 ExecCopies { get => _ExecCopies; set => SetProperty(ref _ExecCopies, value); }
        int _ExecCopies;
        public Int32 ExecedCopies { get => _ExecedCopies; set => SetProperty(ref _ExecedCopies, value); }
        int _ExecedCopies;
        public Int32 WaitCopies { get => _WaitCopies; set => SetProperty(ref _WaitCopies, value); }
        int _WaitCopies;
        public Int32 CumCopies { get => _CumCopies; set => SetProperty(ref _CumCopies, value); }
        int _CumCopies;

        /// <summary>
        /// SetProperty compares list references. Adding or removing items therefore raises no
        /// change notification; only assigning a different list does.
        /// </summary>
        public List<String> AllSpdReportID { get => _AllSpdReportID; set => SetProperty(ref _AllSpdReportID, value); }
        List<String> _AllSpdReportID = new List<String>();

        public Int32 RongDuan { get => _RongDuan; set => SetProperty(ref _RongDuan, value); }
        int _RongDuan;
        #endregion

        #region 函数定义

        /// <summary>
        /// Returns Key unchanged, which is null until Key has been set.
        /// </summary>
        public String ToReportKey()
        {
            return Key;
        }
        public String ToAccountKey()
        {
            // For BrokerID "B1" and Account "A9" this gives "B1-A9". String.Format writes a null
            // argument as empty text, so a null BrokerID gives "-A9".
            return String.Format("{0}-{1}", BrokerID, Account);
        }
        public String ToChannelKey()
        {
            // Symbol comes first; for example, Symbol "X", BrokerID "B1" and Account "A9" give
            // "X-B1-A9".
            return String.Format("{0}-{1}-{2}", Symbol, BrokerID, Account);
        }
        #endregion

    }

}
