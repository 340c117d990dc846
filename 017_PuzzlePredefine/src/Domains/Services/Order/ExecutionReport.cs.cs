/*
 * Defines two WPF-bindable report rows for an order screen: ExecutionReport, one order with its
 * quantities, prices, status code and display text, and FilledReport, one fill with its match
 * price, amount and quantity. Almost every property stores a value through Prism's SetProperty, so
 * bound views are told about real changes only. ExecutionReport works out which action buttons are
 * enabled from its quantities and its ExecType code. It also forms a tree of reports through
 * Parent and Children, where expanding, collapsing and visibility changes spread down the tree.
 * Both classes build lookup keys from exchange, broker, account and symbol fields, using format
 * strings held in PuzzleConstant.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// An order row that can also act as a node in a tree of execution reports. Nearly all of its
    /// state is set from outside. The members that derive a value are the button-enable flags,
    /// BuySell, PositionEffectString, the quantity strings and the tree navigation members.
    /// </summary>
    public class ExecutionReport : BindableBase, IReportTemplate, IHierarchyData<ExecutionReport>
    {
        /// <summary>
        /// The plain properties below share one pattern: the getter returns the backing field, and
        /// the setter calls SetProperty, which assigns the value and raises PropertyChanged only
        /// when the new value differs from the stored one.
        /// </summary>
        string _ChasePrice;
        public string ChasePrice
        {
            get
            {
                return _ChasePrice;
            }
            set
            {
                SetProperty(ref _ChasePrice, value);
            }
        }

        string _GroupBrokerId;
        public string GroupBrokerId
        {
            get
            {
                return _GroupBrokerId;
            }
            set
            {
                SetProperty(ref _GroupBrokerId, value);
            }
        }



        string _GroupAccount;
        public string GroupAccount
        {
            get
            {
                return _GroupAccount;
            }
            set
            {
                SetProperty(ref _GroupAccount, value);
            }
        }
        /// <summary>
        /// The backing field _IsLast is declared further down and starts as true, so a new report
        /// reads as last until a caller says otherwise.
        /// </summary>
        public bool IsLast
        {
            get
            {
                return _IsLast;
            }
            set
            {
                SetProperty(ref _IsLast, value);
            }
        }

        string _TransactDate;
        public string TransactDate
        {
            get
            {
                return _TransactDate;
            }
            set
            {
                SetProperty(ref _TransactDate, value);
            }
        }

        string _TransactTime;
        public string TransactTime
        {
            get
            {
                return _TransactTime;
            }
            set
            {
                SetProperty(ref _TransactTime, value);
            }
        }

        /// <summary>
        /// TransactDateTime is stored on its own beside the TransactDate and TransactTime strings.
        /// Nothing in this class derives one from the others, so a caller that sets one must keep
        /// the others in step.
        /// </summary>
        DateTime _TransactDateTime;
        public DateTime TransactDateTime
        {
            get
            {
                return _TransactDateTime;
            }
            set
            {
                SetProperty(ref _TransactDateTime, value);
            }
        }
        string _Group;
        public string Group
        {
            get
            {
                return _Group;
            }
            set
            {
                SetProperty(ref _Group, value);
            }
        }

        string _SlicedType;
        public string SlicedType
        {
            get
            {
                return _SlicedType;
            }
            set
            {
                SetProperty(ref _SlicedType, value);
            }
        }
        string _DiscloseQty;
        public string DiscloseQty
        {
            get
            {
                return _DiscloseQty;
            }
            set
            {
                SetProperty(ref _DiscloseQty, value);
            }
        }
        /// <summary>
        /// Each numeric price here has a matching ...String property, and the two are set
        /// independently. Changing TouchPrice does not refresh TouchPriceString.
        /// </summary>
        long _TouchPrice;
        public long TouchPrice
        {
            get
            {
                return _TouchPrice;
            }
            set
            {
                SetProperty(ref _TouchPrice, value);
            }
        }
        string _TouchPriceString;
        public string TouchPriceString
        {
            get
            {
                return _TouchPriceString;
            }
            set
            {
                SetProperty(ref _TouchPriceString, value);
            }
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no PropertyChanged and bound views will not
        /// refresh from it.
        /// </summary>
        public bool IsRecoveredReport { get; set; }
        /// <summary>
        /// ExecType codes for which ChangeBtnEnable, CancelBtnEnable and MarketBtnEnable all return
        /// false, whatever the quantities are. Contains is a linear scan over these eleven values.
        /// </summary>
        readonly int[] _cantModifystatus = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

        string _OrderID;
        public string OrderID
        {
            get
            {
                return _OrderID;
            }
            set
            {
                SetProperty(ref _OrderID, value);
            }
        }


        string _key;
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                SetProperty(ref _key, value);
            }
        }



        /// <summary>
        /// A fresh Guid is made for each instance when it is constructed, so two reports with equal
        /// Key or OrderID still have distinct values here.
        /// </summary>
        public Guid tempguid = Guid.NewGuid();

        string _BrokerID;
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                SetProperty(ref _BrokerID, value);
            }
        }

        string _Account;
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                SetProperty(ref _Account, value);
            }
        }
        string _AccountName;
        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                SetProperty(ref _AccountName, value);
            }
        }

        string _ShowAccount;
        public string ShowAccount
        {
            get
            {
                return _ShowAccount;
            }
            set
            {
                SetProperty(ref _ShowAccount, value);
            }
        }
        string _ReportID;
        public string ReportID
        {
            get
            {
                return _ReportID;
            }
            set
            {
                SetProperty(ref _ReportID, value);
            }
        }

        string _Symbol;
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                SetProperty(ref _Symbol, value);
            }
        }

        string _TradeSymbol;
        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                SetProperty(ref _TradeSymbol, value);
            }
        }


        SymbolType _SymbolType;
        public SymbolType SymbolType
        {
            get
            {
                return _SymbolType;
            }
            set
            {
                SetProperty(ref _SymbolType, value);
            }
        }
        int _PositionEffect;
        public int PositionEffect
        {
            get
            {
                return _PositionEffect;
            }
            set
            {
                SetProperty(ref _PositionEffect, value);
            }
        }

        int _TimeInForce;
        public int TimeInForce
        {
            get
            {
                return _TimeInForce;
            }
            set
            {
                SetProperty(ref _TimeInForce, value);
            }
        }

        string _Synthetic;
        public string Synthetic
        {
            get
            {
                return _Synthetic;
            }
            set
            {
                SetProperty(ref _Synthetic, value);
            }
        }


        string _Exchange;
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                SetProperty(ref _Exchange, value);
            }
        }

        /// <summary>
        /// Price is stored as a long, and PriceString is a separately supplied display form. No
        /// conversion between them happens in this class.
        /// </summary>
        long _Price;
        public long Price
        {
            get
            {
                return _Price;
            }
            set
            {
                SetProperty(ref _Price, value);
            }
        }
        string _PriceString;

        public string PriceString
        {
            get
            {
                return _PriceString;
            }
            set
            {
                SetProperty(ref _PriceString, value);
            }
        }
        long _StrikePrice;
        public long StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                SetProperty(ref _StrikePrice, value);
            }
        }
        string _StrikePriceString;
        public string StrikePriceString
        {
            get
            {
                return _StrikePriceString;
            }
            set
            {
                SetProperty(ref _StrikePriceString, value);
            }
        }
        bool _IsBondType;
        public bool IsBondType
        {
            get
            {
                return _IsBondType;
            }
            set
            {
                SetProperty(ref _IsBondType, value);
            }
        }

        /// <summary>
        /// Enabled only when OrderQty is positive and ExecType is not in _cantModifystatus. For
        /// example, OrderQty 10 with ExecType 4 gives true, while OrderQty 10 with ExecType 5 gives
        /// false. This value is computed on each read, and setting OrderQty does not raise a change
        /// for it.
        /// </summary>
        public bool ChangeBtnEnable
        {
            get
            {
                if (this.OrderQty <= 0 || _cantModifystatus.Contains(this.ExecType))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Uses the same rule as ChangeBtnEnable but tests LeavesQty instead of OrderQty, so an
        /// order whose full quantity has been filled (LeavesQty 0) cannot be cancelled even if its
        /// status allows it. IsActive simply returns this value.
        /// </summary>
        public bool CancelBtnEnable
        {
            get
            {
                if (this.LeavesQty <= 0 || _cantModifystatus.Contains(this.ExecType))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gives exactly the same result as CancelBtnEnable: positive LeavesQty and an ExecType
        /// code that is not blocked.
        /// </summary>
        public bool MarketBtnEnable
        {
            get
            {
                if (this.LeavesQty <= 0 || _cantModifystatus.Contains(this.ExecType))
                {
                    return false;
                }

                return true;
            }
        }

        OrderType _OrderType;
        public OrderType OrderType
        {
            get
            {
                return _OrderType;
            }
            set
            {
                SetProperty(ref _OrderType, value);
            }
        }
        BSType _BSType;

        public BSType BSType
        {
            get
            {
                return _BSType;
            }
            set
            {
                SetProperty(ref _BSType, value);
                // BuySell is derived from BSType, so its change is announced here. This runs even
                // when SetProperty found the value unchanged.
                RaisePropertyChanged("BuySell");
            }
        }

        /// <summary>
        /// Looks up localized labels in the application resources. A buy label is followed by an
        /// ideographic space, and a sell label is preceded by one, which places the two texts apart
        /// when shown in the same column. Any other BSType gives an empty string. FindResource
        /// throws if the key is not defined.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (this.BSType == BSType.Buy)
                    return (Application.Current.FindResource("TradeReport.k30").ToString()) + "　";
                else if (this.BSType == BSType.Sell)
                    return "　" + (Application.Current.FindResource("TradeReport.k31").ToString());
                return "";
            }
        }

        /// <summary>
        /// Computed on every read and never announced through PropertyChanged, so views see a new
        /// value only when they read this property again.
        /// </summary>
        public string PositionEffectString
        {
            get
            {
                // Reads the backing field directly, so Symbol must already be set. Symbols
                // starting with "TC.S." show no position effect at all.
                if (_Symbol.StartsWith("TC.S."))
                    return "";
                string positionEffectString = "-";
                // A negative OpenClose value leaves the placeholder "-". Zero or above selects a
                // localized label.
                if (OpenClose >= 0)
                {
                    // Builds the resource key from the numeric PositionEffect. For example,
                    // PositionEffect 2 looks up "PositionEffect.k2", and a value with no matching
                    // resource makes FindResource throw.
                    positionEffectString = (Application.Current.FindResource("PositionEffect.k" + (PositionEffect).ToString())).ToString();
                }
                return positionEffectString;
            }
        }

        string _OrderTypeString;

        public string OrderTypeString
        {
            get
            {
                return _OrderTypeString;
            }
            set
            {
                SetProperty(ref _OrderTypeString, value);
            }
        }

        int _OrderQty;
        public int OrderQty
        {
            get
            {
                return _OrderQty;
            }
            set
            {
                SetProperty(ref _OrderQty, value);
            }
        }
        int _SendQty;
        public int SendQty
        {
            get
            {
                return _SendQty;
            }
            set
            {
                SetProperty(ref _SendQty, value);
            }
        }
        int _CumQty;
        public int CumQty
        {
            get
            {
                return _CumQty;
            }
            set
            {
                SetProperty(ref _CumQty, value);
            }
        }

        /// <summary>
        /// Computed from OrderQty on each read, as SendQtyString is from SendQty. Neither raises
        /// its own change notification.
        /// </summary>
        public string OrderQtyString
        {
            get
            {
                return this.OrderQty.ToString();
            }
        }

        public string SendQtyString
        {
            get
            {
                return this.SendQty.ToString();
            }
        }

        int _LeavesQty;
        public int LeavesQty
        {
            get
            {
                return _LeavesQty;
            }
            set
            {
                SetProperty(ref _LeavesQty, value);
            }
        }

        int _OriginalQty;
        public int OriginalQty
        {
            get
            {
                return _OriginalQty;
            }
            set
            {
                SetProperty(ref _OriginalQty, value);
            }
        }

        long _AvgPrice;
        public long AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                SetProperty(ref _AvgPrice, value);
            }
        }
        string _AvgPriceString;
        public string AvgPriceString
        {
            get
            {
                return _AvgPriceString;
            }
            set
            {
                SetProperty(ref _AvgPriceString, value);
            }
        }

        OpenCloseType _OpenClose;
        public OpenCloseType OpenClose
        {
            get
            {
                return _OpenClose;
            }
            set
            {
                SetProperty(ref _OpenClose, value);
            }
        }

        int _ExecType;
        public int ExecType
        {
            get
            {
                return _ExecType;
            }
            set
            {
                SetProperty(ref _ExecType, value);
                // IsActive depends on ExecType through CancelBtnEnable, so its change is announced
                // here. CancelBtnEnable itself is not announced, and neither are changes that come
                // from LeavesQty.
                RaisePropertyChanged("IsActive");
            }
        }

        OrderState _OrderState;
        public OrderState OrderState
        {
            get
            {
                return _OrderState;
            }
            set
            {
                SetProperty(ref _OrderState, value);
            }
        }


        string _Message;
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                SetProperty(ref _Message, value);
            }
        }
        bool _IsMultiLegs;
        public bool IsMultiLegs
        {
            get
            {
                return _IsMultiLegs;
            }
            set
            {
                SetProperty(ref _IsMultiLegs, value);
            }
        }

        int _ErrorCode;
        public int ErrorCode
        {
            get
            {
                return _ErrorCode;
            }
            set
            {
                SetProperty(ref _ErrorCode, value);
            }
        }

        string _ExecTypeText;


        public string ExecTypeText
        {
            get
            {
                return _ExecTypeText;
            }
            set
            {
                SetProperty(ref _ExecTypeText, value);
            }
        }
        string _ExecTypeTextString;
        public string ExecTypeTextString
        {
            get
            {
                return _ExecTypeTextString;
            }
            set
            {
                SetProperty(ref _ExecTypeTextString, value);
            }
        }

        string _ProductName;

        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                SetProperty(ref _ProductName, value);
            }
        }

        string _GrpAccOrdType;

        public string GrpAccOrdType
        {
            get
            {
                return _GrpAccOrdType;
            }
            set
            {
                SetProperty(ref _GrpAccOrdType, value);
            }
        }

        string _GrpAccOrdTypeString;
        public string GrpAccOrdTypeString
        {
            get
            {
                return _GrpAccOrdTypeString;
            }
            set
            {
                SetProperty(ref _GrpAccOrdTypeString, value);
            }
        }

        string _GrpOrdType;
        public string GrpOrdType
        {
            get
            {
                return _GrpOrdType;
            }
            set
            {
                SetProperty(ref _GrpOrdType, value);
            }
        }

        string _GrpOrdTypeString;
        public string GrpOrdTypeString
        {
            get
            {
                return _GrpOrdTypeString;
            }
            set
            {
                SetProperty(ref _GrpOrdTypeString, value);
            }
        }

        string _TouchCondition;
        public string TouchCondition
        {
            get
            {
                return _TouchCondition;
            }
            set
            {
                SetProperty(ref _TouchCondition, value);
            }
        }
        string _Strategy;
        public string Strategy
        {
            get
            {
                return _Strategy;
            }
            set
            {
                SetProperty(ref _Strategy, value);
            }
        }
        string _UserKey1;
        public string UserKey1
        {
            get
            {
                return _UserKey1;
            }
            set
            {
                SetProperty(ref _UserKey1, value);
            }
        }

        string _Status;
        public string Status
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

        long _StopPrice;
        public long StopPrice
        {
            get
            {
                return _StopPrice;
            }
            set
            {
                SetProperty(ref _StopPrice, value);
            }
        }

        string _StopPriceString;
        public string StopPriceString
        {
            get
            {
                return _StopPriceString;
            }
            set
            {
                SetProperty(ref _StopPriceString, value);
            }
        }

        int _Side;
        public int Side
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

        /// <summary>
        /// Starts as GroupOrderType.Normal rather than the enum's default value.
        /// </summary>
        GroupOrderType _GroupOrderType = GroupOrderType.Normal;
        public GroupOrderType GroupOrderType
        {
            get
            {
                return _GroupOrderType;
            }
            set
            {
                SetProperty(ref _GroupOrderType, value);
            }
        }

        bool _IsHidden;
        public bool IsHidden
        {
            get
            {
                return _IsHidden;
            }
            set
            {
                SetProperty(ref _IsHidden, value);
            }
        }


        /// <summary>
        /// True exactly when CancelBtnEnable is true, meaning the order still has a remaining
        /// quantity and a status that can be changed.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (CancelBtnEnable)
                    return true;
                return false;
            }
        }

        bool _IsSelected;

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                SetProperty(ref _IsSelected, value);
            }
        }

        int _DisplayDigit;
        public int DisplayDigit
        {
            get
            {
                return _DisplayDigit;
            }
            set
            {
                SetProperty(ref _DisplayDigit, value);
            }
        }

        /// <summary>
        /// RowTitle, WorkingQty and ExecutedQty always return an empty string, and their setters
        /// discard whatever is assigned.
        /// </summary>
        public string RowTitle
        {
            get { return string.Empty; }
            set { }
        }
        public string WorkingQty
        {
            get { return string.Empty; }
            set { }
        }
        public string ExecutedQty
        {
            get { return string.Empty; }
            set { }
        }
        string _TimeInForceString;
        public string TimeInForceString
        {
            get
            {
                return _TimeInForceString;
            }
            set
            {
                SetProperty(ref _TimeInForceString, value);
            }
        }

        /// <summary>
        /// Starts as an empty list, never null. Adding items changes the list in place and raises
        /// no notification. Only assigning a new list goes through SetProperty.
        /// </summary>
        List<string> _SubIds = new List<string>();
        public List<string> SubIds
        {
            get
            {
                return _SubIds;
            }
            set
            {
                SetProperty(ref _SubIds, value);
            }
        }


        ObservableCollection<FilledReport> _DetailData = new ObservableCollection<FilledReport>();

        /// <summary>
        /// Backing field for IsLast, declared near the top of the class.
        /// </summary>
        bool _IsLast = true;

        /// <summary>
        /// The node above this one in the report tree, or null for a root. Setting it does not add
        /// this report to the parent's Children list, so callers must link both sides themselves.
        /// </summary>
        ExecutionReport _parent;
        public ExecutionReport Parent
        {
            get { return _parent; }
            set
            {
                SetProperty(ref _parent, value);
            }
        }

        /// <summary>
        /// Returns true only when this report is the first entry in its parent's Children, compared
        /// by reference. A report with no parent always gives false. For example, with Children [A,
        /// B], A gives true and B gives false.
        /// </summary>
        public bool bIsLastChild
        {
            get
            {
                if (Parent != null)
                {
                    if (Parent.Children.FirstOrDefault() != this)
                        return false;
                    return true;
                }
                return false;
            }
        }

        bool _isExpanded;
        /// <summary>
        /// Expanding shows the direct children, and each of them then shows its own children only
        /// if it is itself expanded. Collapsing hides every descendant but leaves each child's own
        /// expanded flag alone, so expanding again restores the earlier layout.
        /// </summary>
        public bool bIsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);

                // The matching Expand or Collapse runs on every assignment, even when SetProperty
                // saw no change. Setting true twice therefore walks the children twice, which
                // gives the same result.
                if (_isExpanded)
                    Expand();
                else
                    Collapse();
            }
        }

        bool _isVisible = true;
        /// <summary>
        /// A node's visibility is changed by its parent's Expand and Collapse. Each change then
        /// spreads to its children through ShowChildren or HideChildren.
        /// </summary>
        public bool bIsVisible
        {
            get { return _isVisible; }
            set
            {
                // As with bIsExpanded, this runs after every assignment, whether or not the value
                // changed.
                SetProperty(ref _isVisible, value);

                if (_isVisible)
                    ShowChildren();
                else
                    HideChildren();
            }
        }

        /// <summary>
        /// The depth in the tree. It is set from outside, and nothing here keeps it in step with
        /// Parent.
        /// </summary>
        int _level;
        public int iLevel
        {
            get { return _level; }
            set
            {
                SetProperty(ref _level, value);
            }
        }

        /// <summary>
        /// Read from Children.Count each time. Adding to or removing from the list raises no change
        /// notification for this property.
        /// </summary>
        public bool bHasChildren
        {
            get { return Children.Count > 0; }
        }

        /// <summary>
        /// A plain List, so changing its contents raises no notification. Views learn of a new set
        /// of children only when a new list is assigned.
        /// </summary>
        List<ExecutionReport> _children = new List<ExecutionReport>();
        public List<ExecutionReport> Children
        {
            get { return _children; }
            set
            {
                SetProperty(ref _children, value);
            }
        }

        /// <summary>
        /// A depth-first, pre-order walk that is evaluated lazily: each visible child is listed and
        /// then its own visible descendants. An invisible child hides its whole subtree. For
        /// example, with children A (visible, child A1 visible) and B (invisible, child B1
        /// visible), the result is A, A1.
        /// </summary>
        public IEnumerable<ExecutionReport> VisibleDescendants
        {
            get
            {
                return Children.Where(x => x.bIsVisible).SelectMany(x => new[] { x }.Concat(x.VisibleDescendants));
            }
        }

        /// <summary>
        /// Marks each child invisible and then recurses, so every descendant ends up hidden, not
        /// just the direct children. Setting a child invisible also runs that child's HideChildren,
        /// which does nothing when the child is expanded. The recursive call covers that case.
        /// </summary>
        void Collapse()
        {
            foreach (var e in this.Children)
            {
                e.bIsVisible = false;
                e.Collapse();
            }
        }
        /// <summary>
        /// Only touches the direct children. Setting each one visible runs its ShowChildren, which
        /// shows deeper levels only where the nodes are themselves expanded.
        /// </summary>
        void Expand()
        {
            foreach (var e in this.Children)
            {
                e.bIsVisible = true;
            }
        }
        /// <summary>
        /// Acts only when this node is collapsed. It clears its subtree from the bottom up, first
        /// the child's descendants and then the child itself, which in turn calls the child's
        /// HideChildren again.
        /// </summary>
        void HideChildren()
        {
            if (!this.bIsExpanded)
            {
                foreach (var e in this.Children)
                {
                    e.HideChildren();
                    e.bIsVisible = false;
                }
            }
        }
        /// <summary>
        /// Acts only when this node is expanded, so a collapsed child that becomes visible keeps
        /// its own children hidden. Each child that is set visible repeats this check for its own
        /// children.
        /// </summary>
        void ShowChildren()
        {
            if (this.bIsExpanded)
            {
                foreach (var e in this.Children)
                {
                    e.bIsVisible = true;
                }
            }
        }

        #region IReportTemplate Members

        /// <summary>
        /// The report key is just Key, as given by the caller.
        /// </summary>
        public string ToReportKey()
        {
            return this.Key;
        }

        /// <summary>
        /// Fills PuzzleConstant.AccountKeyFormat with exchange, broker and account in that order.
        /// FilledReport builds the same key, so an order and its fills on the same account give
        /// equal account keys.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            // Grouped orders use their own key built from symbol and group. For example, Symbol
            // "X" with group "G1" gives "X-G1". An empty or null group falls back to the standard
            // channel format.
            if (!string.IsNullOrEmpty(_Group))
            {
                return string.Format("{0}-{1}", Symbol, _Group);
            }
            else
            {
                return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, Account);
            }
        }

        #endregion
    }

    /// <summary>
    /// One fill for an order. Its Key can be traced back to the parent order with
    /// ToExecutionReportKey, and it provides position keys that combine side and open/close.
    /// </summary>
    public class FilledReport : BindableBase, IReportTemplate
    {
        /// <summary>
        /// A shallow MemberwiseClone. Every field declared in this class is either a value type or
        /// an immutable string, so later changes made through the clone's setters do not affect the
        /// original.
        /// </summary>
        public FilledReport GetClone()
        {
            return (FilledReport)MemberwiseClone();
        }

        public bool IsRecoveredReport { get; set; }

        bool _IsLast = true;

        public bool IsLast
        {
            get
            {
                return _IsLast;
            }
            set
            {
                SetProperty(ref _IsLast, value);
            }
        }
        string _OrderID;

        public string OrderID
        {
            get
            {
                return _OrderID;
            }
            set
            {
                SetProperty(ref _OrderID, value);
            }
        }

        string _Key;
        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                SetProperty(ref _Key, value);
            }
        }


        string _UserKey1;
        public string UserKey1
        {
            get
            {
                return _UserKey1;
            }
            set
            {
                SetProperty(ref _UserKey1, value);
            }
        }
        string _BrokerID;
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                SetProperty(ref _BrokerID, value);
            }
        }

        string _Account;
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                SetProperty(ref _Account, value);
            }
        }

        string _Showaccount;
        public string ShowAccount
        {
            get
            {
                return _Showaccount;
            }
            set
            {
                SetProperty(ref _Showaccount, value);
            }
        }

        string _ReportID;
        public string ReportID
        {
            get
            {
                return _ReportID;
            }
            set
            {
                SetProperty(ref _ReportID, value);
            }
        }

        string _Security;
        public string Security
        {
            get
            {
                return _Security;
            }
            set
            {
                SetProperty(ref _Security, value);
            }
        }

        string _Symbol;
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                SetProperty(ref _Symbol, value);
            }
        }

        /// <summary>
        /// A plain auto-property that starts empty and raises no change notification, unlike the
        /// fixed empty RowTitle on ExecutionReport.
        /// </summary>
        public string RowTitle { get; set; } = string.Empty;

        string _TradeSymbol;
        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                SetProperty(ref _TradeSymbol, value);
            }
        }

        string _ProductName;
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                SetProperty(ref _ProductName, value);
            }
        }


        SymbolType _SymbolType;
        public SymbolType SymbolType
        {
            get
            {
                return _SymbolType;
            }
            set
            {
                SetProperty(ref _SymbolType, value);
            }
        }
        string _Exchange;
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                SetProperty(ref _Exchange, value);
            }
        }

        /// <summary>
        /// MatchPrice and MatchPriceString, like MatchAmount, are each set by the caller. Nothing
        /// here computes the amount from price times quantity.
        /// </summary>
        long _MatchPrice;
        public long MatchPrice
        {
            get
            {
                return _MatchPrice;
            }
            set
            {
                SetProperty(ref _MatchPrice, value);
            }
        }
        string _MatchPriceString;
        public string MatchPriceString
        {
            get
            {
                return _MatchPriceString;
            }
            set
            {
                SetProperty(ref _MatchPriceString, value);
            }
        }
        long _MatchAmount;
        public long MatchAmount
        {
            get
            {
                return _MatchAmount;
            }
            set
            {
                SetProperty(ref _MatchAmount, value);
            }
        }

        int _MatchQty;
        public int MatchQty
        {
            get
            {
                return _MatchQty;
            }
            set
            {
                SetProperty(ref _MatchQty, value);
            }
        }

        BSType _BSType;
        public BSType BSType
        {
            get
            {
                return _BSType;
            }
            set
            {
                SetProperty(ref _BSType, value);
                // Announces the change to BuySell, the same way as on ExecutionReport.
                RaisePropertyChanged("BuySell");
            }
        }

        /// <summary>
        /// Uses the same resource keys and ideographic-space padding as ExecutionReport.BuySell, so
        /// order rows and fill rows line up the same way.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (this.BSType == BSType.Buy)
                    return (Application.Current.FindResource("TradeReport.k30").ToString()) + "　";
                else if (this.BSType == BSType.Sell)
                    return "　" + (Application.Current.FindResource("TradeReport.k31").ToString());
                return "";
            }
        }

        int _Side;
        public int Side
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

        OpenCloseType _OpenClose;

        public OpenCloseType OpenClose
        {
            get
            {
                return _OpenClose;
            }
            set
            {
                SetProperty(ref _OpenClose, value);
            }
        }


        int _PositionEffect;
        public int PositionEffect
        {
            get
            {
                return _PositionEffect;
            }
            set
            {
                SetProperty(ref _PositionEffect, value);
            }
        }

        /// <summary>
        /// Here the position effect text is supplied by the caller and stored, not looked up from
        /// resources as it is on ExecutionReport.
        /// </summary>
        string _PositionEffectString;
        public string PositionEffectString
        {
            get
            {
                return _PositionEffectString;
            }
            set
            {
                SetProperty(ref _PositionEffectString, value);
            }
        }


        string _TransactDate;
        public string TransactDate
        {
            get
            {
                return _TransactDate;
            }
            set
            {
                SetProperty(ref _TransactDate, value);
            }
        }

        string _TransactTime;
        public string TransactTime
        {
            get
            {
                return _TransactTime;
            }
            set
            {
                SetProperty(ref _TransactTime, value);
            }
        }

        DateTime _TransactDateTime;
        public DateTime TransactDateTime
        {
            get
            {
                return _TransactDateTime;
            }
            set
            {
                SetProperty(ref _TransactDateTime, value);
            }
        }

        bool _IsMultiLegs;

        public bool IsMultiLegs
        {
            get
            {
                return _IsMultiLegs;
            }
            set
            {
                SetProperty(ref _IsMultiLegs, value);
            }
        }

        int _DisplayDigit;
        public int DisplayDigit
        {
            get
            {
                return _DisplayDigit;
            }
            set
            {
                SetProperty(ref _DisplayDigit, value);
            }
        }

        public string ToReportKey()
        {
            return Key;
        }

        /// <summary>
        /// Maps this fill to its order's key by cutting Key at the first '-'. For example, "A123-2"
        /// becomes "A123".
        /// </summary>
        public string ToExecutionReportKey()
        {
            return FilledReport.ToExecutionReportID(Key);
        }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, Account);
        }

        /// <summary>
        /// The position key for this fill's own side and open/close.
        /// </summary>
        public string ToPositionKey()
        {
            return ToPositionKey(this.BSType, OpenClose);
        }

        /// <summary>
        /// Lets a caller build the position key for any side and open/close on the same exchange,
        /// symbol, broker and account, for example to find the opposite position. The enum values
        /// are formatted into the string through string.Format.
        /// </summary>
        public string ToPositionKey(BSType bsType, OpenCloseType openClose)
        {
            return string.Format(PuzzleConstant.PositionKeyFormat, Exchange, Symbol, BrokerID, Account, bsType, openClose);
        }

        protected static string ToExecutionReportID(string id)
        {
            // Key must be non-null, because IndexOf is called on it directly.
            int pos = id.IndexOf('-');
            // When there is no '-' (pos is -1) or the string starts with '-' (pos is 0), the id is
            // returned unchanged. For example, "-X" stays "-X".
            if (pos <= 0)
                return id;
            // Keeps only the part before the first '-', so any later '-' characters are dropped as
            // well. For example, "A-B-C" gives "A".
            return id.Substring(0, pos);
        }
    }
}
