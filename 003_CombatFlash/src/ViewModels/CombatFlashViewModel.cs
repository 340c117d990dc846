/*
 * Drives a price-ladder order panel. Quotes for the selected symbol are written into per-price bid
 * and ask volume maps, which are then painted onto a fixed set of grid rows centred on a price.
 * Execution reports for the selected account are indexed by price, so each row can also show the
 * user's own working orders. The order callbacks only enqueue reports. DequeueReport drains that
 * queue, HandleReport updates reportMap, priceMap and stopPriceMap under lockObj, and
 * UpdateBidAskQty re-reads those maps row by row. Prices travel as longs scaled by 10^10 and are
 * divided back to decimals for map keys and tick stepping. NewOrder builds a parent order plus
 * optional SP, SL and TS child orders; under the "Om" strategy it holds them in list_oco_in and
 * list_oco_out until SendOCO groups and sends the whole set.
 */
using Newtonsoft.Json.Linq;
using Predefine.Utilities;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using Util = TCoreAPI.Util;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using CombatFlash.Views;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows.Controls;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Services.Order;
using CombatFlash.DataModels;
using System.IO;
using System.Collections.ObjectModel;

namespace CombatFlash.ViewModels
{
    /// <summary>
    /// View model bound to CombatFlashView. It also keeps a direct reference to the view and reads
    /// its row count, centre row, OCO price lists and dispatcher, so most methods need view
    /// assigned before they run.
    /// </summary>
    public class CombatFlashViewModel : BindableBase
    {
        /// <summary>
        /// Dereferenced without null checks by the Symbol and Qty setters, the quote handler,
        /// ResetData and the scrolling code. It must be set before a symbol is applied or quotes
        /// arrive.
        /// </summary>
        public CombatFlashView view;

        /// <summary>
        /// Prefix stamped on every UserKey1 this panel sends, giving tags such as
        /// "CombatFlash.L#7". UpdateBidAskQty uses the same prefix to tell this panel's orders
        /// apart from others in the account.
        /// </summary>
        private readonly string guid = "CombatFlash";
        /// <summary>
        /// The four services are read from static members of CombatFlashModule when the instance is
        /// constructed, so the module has to have populated them before any CombatFlashViewModel is
        /// created.
        /// </summary>
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService = CombatFlashModule.QuoteService;
        public readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService = CombatFlashModule.OrderService;
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs = CombatFlashModule.CommonLogs;
        private readonly Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService = CombatFlashModule.AccountService;

        /// <summary>
        /// Depth maps keyed by the scaled long price, with the volume at that price as the value.
        /// Every quote clears and refills both maps, and UpdateBidAskList_Color looks each row's
        /// PriceLong up in them.
        /// </summary>
        public ConcurrentDictionary<long, int> AskPriceVolume = new ConcurrentDictionary<long, int>();
        public ConcurrentDictionary<long, int> BidPriceVolume = new ConcurrentDictionary<long, int>();

        /// <summary>
        /// long.MinValue is the "not known yet" sentinel for these prices. ClearData puts them all
        /// back to it. The quote handler takes nCenterPrice from the first trading price only while
        /// nCenterPrice still holds the sentinel, which is what makes the first quote centre the
        /// ladder.
        /// </summary>
        public long nCenterPrice = long.MinValue;
        public long tradingPrice = long.MinValue;
        long highPrice = long.MinValue;
        long lowPrice = long.MinValue;
        long openingPrice = long.MinValue;
        long yClosedPrice = long.MinValue;

        /// <summary>
        /// Together these gate the first layout of the ladder after a reset. ClearDataGrid and
        /// ClearData set both to true, and UpdateListPriceUnit clears isFirstSetPrice as soon as it
        /// lays out prices around a real centre.
        /// </summary>
        bool isFirstQuote = true;
        bool isFirstSetPrice = true;
        /// <summary>
        /// One row per visible grid line. Index 0 holds the highest price, because
        /// UpdateListPriceUnit steps prices up toward index 0 and down toward the end of the list.
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource;

        /// <summary>
        /// Display strings taken from the last quote. UpdateBidAskList_Color compares each row's
        /// Price text with strHighPrice and strLowPrice to mark the high row and the low row.
        /// </summary>
        string strTradePrice = "";
        string strHighPrice = "";
        string strLowPrice = "";
        string strUpperLimitPrice = "";
        string strLowerLimitPrice = "";

        /// <summary>
        /// Largest single-level volume on each side of the last quote, counting merged derivative
        /// volume. A row's bar width is its volume divided by this value; zero leaves the bars
        /// unsized.
        /// </summary>
        int AskVolumeMax;
        int BidVolumeMax;

        /// <summary>
        /// Trade volume and quantity from the last quote. Only the quote handler writes them.
        /// </summary>
        int tradeVolume;
        long tradingQuantity;

        /// <summary>
        /// Order-type matrices built by GetOrderTypeMatrix, keyed by type name such as "MARKET",
        /// "LIMIT", "STOP" or "MIT". Each value lists the allowed time-in-force names in the order
        /// the account service returned them. The second dictionary holds the answer for synthetic
        /// flag 1. NewOrder either takes the first entry or scans a list for ROD, then IOC, then
        /// FOK.
        /// </summary>
        public Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();

        /// <summary>
        /// Working orders indexed by decimal price and then by ReportID. priceMap holds
        /// limit-priced orders; stopPriceMap holds orders placed at their stop or touch price. A
        /// row looks itself up in both maps to count orders, cancel them or list them.
        /// </summary>
        public ConcurrentDictionary<decimal, ConcurrentDictionary<string, ExecutionReport>> priceMap = new ConcurrentDictionary<decimal, ConcurrentDictionary<string, ExecutionReport>>();
        public ConcurrentDictionary<decimal, ConcurrentDictionary<string, ExecutionReport>> stopPriceMap = new ConcurrentDictionary<decimal, ConcurrentDictionary<string, ExecutionReport>>();
        /// <summary>
        /// Live reports keyed by ReportID. HandleReport writes it and UpdateBidAskTotalQty
        /// snapshots it, both while holding lockObj. The buy and sell totals are summed from this
        /// map.
        /// </summary>
        Dictionary<string, ExecutionReport> reportMap = new Dictionary<string, ExecutionReport>();

        /// <summary>
        /// digit_len is the number of decimal places in the tick size. It stays -1 until SubSymbol
        /// parses a tick, and it is passed to ConvertToDisplay2 for row text. ticksize is the
        /// smallest price step and also the lowest price the ladder displays.
        /// </summary>
        int digit_len;
        public decimal ticksize;

        private string _Symbol = "";
        /// <summary>
        /// Quantity used for every parent order NewOrder builds. Children copy it through
        /// CopyOrderData.
        /// </summary>
        private int _Qty = 1;

        private string _LockBrokerID = "";
        private string _LockAccountID = "";

        private string _InStrategy = "";

        /// <summary>
        /// "-" marks "no position". The PositionPnL setter maps it to the neutral brush.
        /// </summary>
        private string _PositionAvgPrice = "-";
        private string _PositionPnL = "-";
        private SolidColorBrush _PositionPnLColor = CombatFlashView.OM_FG_Par;

        /// <summary>
        /// Confirmation flags, stored and raised here for the view.
        /// </summary>
        private bool _EnableOrderConfirm = true;
        private bool _EnableClosePositionConfirm = true;

        private bool _EnableShowHighLow = true;
        private bool _EnableShowBidAskBar = true;

        /// <summary>
        /// Tick offsets used by NewOrder. StopLimitTick places a stop-limit's limit price that many
        /// ticks beyond its stop. TrailingTick and OCOTick do the same for LIT entries under "Tm"
        /// and "Om".
        /// </summary>
        private int _StopLimitTick = 1;
        private int _TrailingTick = 1;
        private int _OCOTick = 1;

        /// <summary>
        /// Distance in ticks from the fill at which the SP, SL and TS child orders trigger. Each
        /// one is written into a "FILLED±nT" style string.
        /// </summary>
        private int _SPTick = 10;
        private int _SLTick = 10;
        private int _TSTick = 10;

        /// <summary>
        /// Extra ticks for the limit-price variants of the children. SP subtracts its value from
        /// SPTick; SL and TS add theirs to SLTick and TSTick.
        /// </summary>
        private int _SPLimitTick = 1;
        private int _SLLimitTick = 1;
        private int _TSLimitTick = 1;

        /// <summary>
        /// Sent unchanged as TrailingAmount on the TS child order.
        /// </summary>
        private int _TSAmount = 1;

        /// <summary>
        /// Visibility of strategy and feature buttons. UpdateSkill sets these from the order-type
        /// matrix and the symbol prefix.
        /// </summary>
        private Visibility _VisibilitySm = Visibility.Collapsed;
        private Visibility _VisibilitySl = Visibility.Collapsed;
        private Visibility _VisibilityMWP = Visibility.Collapsed;
        private Visibility _VisibilityDayTrade = Visibility.Collapsed;

        /// <summary>
        /// Header text is taken from a localised resource, and the second argument is the fallback
        /// when no resource exists.
        /// </summary>
        private string _UpdateTime = I4Framework.Func.GetResource("CombatFlash.Price", "價格").ToString();

        /// <summary>
        /// Quick-quantity presets. They are only stored and raised here.
        /// </summary>
        private int _Qty1 = 1;
        private int _Qty2 = 5;
        private int _Qty3 = 10;
        private int _Qty4 = 50;
        private int _Qty5 = 100;

        /// <summary>
        /// When true, automatic re-centring on each quote pauses while the mouse is over the grid.
        /// </summary>
        private bool _EnableMouseMoveInLockPrice = true;

        /// <summary>
        /// Highest strategy number seen in this panel's UserKey1 tags (the n in "…#n").
        /// QueryExecutionReport resets it to 0, incoming reports raise it, and NewOrder and SendOCO
        /// increment it before use, so each new parent gets the next free number.
        /// </summary>
        int m_startegy_id = 0;

        /// <summary>
        /// Changing the account re-queries everything tied to it. GetOrderTypeMatrix must run
        /// before UpdateSkill, because UpdateSkill reads the matrix that was just refilled. Each
        /// query step returns early while the account or SymbolInfo is null.
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get
            {
                return _SelectTradingAccount;
            }
            set
            {
                SetProperty<TradingAccount>(ref _SelectTradingAccount, value, "SelectTradingAccount");

                QueryPosition();
                QueryExecutionReport();
                GetOrderTypeMatrix();

                UpdateSkill();
            }
        }

        /// <summary>
        /// The return value of SetProperty is ignored, so every assignment runs the full chain even
        /// when the value is unchanged: persist the symbol as LastSymbol, have the view restore its
        /// settings, re-query positions, reports and the matrix, then drop any pending OCO set.
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                SetProperty<string>(ref _Symbol, value, "Symbol");

                Util.WriteString("CombatFlash", "LastSymbol", _Symbol, CombatFlashView.user_setting_file, "utf-8");
                view.RestoreSetting(false);

                QueryPosition();
                QueryExecutionReport();
                GetOrderTypeMatrix();

                UpdateSkill();

                CancelOCO();

                // OCO marks and the view's OCO price lists hold prices of the previous symbol, so
                // they are cleared together with the pending lists.
                foreach (QuoteDataViewModel myData in QuoteDataGridItemsSource)
                {
                    myData.VisibilityOCOMarkBid = Visibility.Collapsed;
                    myData.VisibilityOCOMarkAsk = Visibility.Collapsed;
                }
                view.list_oco_price_buy.Clear();
                view.list_oco_price_sell.Clear();
            }
        }

        /// <summary>
        /// The usual entry point for a symbol change. Setting it forwards the symbol code, or ""
        /// for null, to Symbol, and that setter then runs all the re-queries.
        /// </summary>
        public SymbolInfoBase SymbolInfo
        {
            get
            {
                return _SymbolInfo;
            }
            set
            {
                SetProperty<SymbolInfoBase>(ref _SymbolInfo, value, "SymbolInfo");

                if (_SymbolInfo == null)
                {
                    Symbol = "";
                }
                else
                {
                    Symbol = _SymbolInfo.Symbol;
                }
            }
        }
        /// <summary>
        /// A null account or a null SymbolInfo makes the report, position and matrix handlers
        /// return early.
        /// </summary>
        private TradingAccount _SelectTradingAccount;
        private SymbolInfoBase _SymbolInfo;

        /// <summary>
        /// Reports waiting for DequeueReport. The service callbacks only enqueue, so the callback
        /// thread does no grid work.
        /// </summary>
        private ConcurrentQueue<ExecutionReport> executionReportQueue = new ConcurrentQueue<ExecutionReport>();
        /// <summary>
        /// Guards reportMap and the price-map updates in HandleReport.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Created on the first matching report and resumed on later ones. It is constructed with
        /// this view model.
        /// </summary>
        private Worker_OnExecutionReport worker_report;

        /// <summary>
        /// False while ResetData rebuilds the rows. The last dispatcher step that ResetData queues
        /// sets it back to true.
        /// </summary>
        public bool itemSourceReady;

        /// <summary>
        /// When true, the quote handler does not re-centre the ladder on the trading price.
        /// </summary>
        private bool _LockPrice;

        private bool _LockAccount;

        private bool _EnableDayTrade;

        private bool _EnableSL;

        private bool _EnableSP;
        private bool _EnableTS;

        private int _PositionQty;

        private bool _EndableSendOCO;

        private int _LeavesQtyBuy;

        private int _LeavesQtySell;

        private int _StopType;

        private int _TrailingType;

        private int _OCOType;

        private int _SPType;

        private int _SLType;

        private int _TSType;

        private int _TSPriceType;

        private Visibility _VisibilityTS = Visibility.Collapsed;

        public bool LockPrice
        {
            get
            {
                return _LockPrice;
            }
            set
            {
                SetProperty<bool>(ref _LockPrice, value, "LockPrice");
            }
        }

        public bool LockAccount
        {
            get
            {
                return _LockAccount;
            }
            set
            {
                SetProperty<bool>(ref _LockAccount, value, "LockAccount");
            }
        }

        public bool EnableDayTrade
        {
            get
            {
                return _EnableDayTrade;
            }
            set
            {
                SetProperty<bool>(ref _EnableDayTrade, value, "EnableDayTrade");
                CommonLogs.Debug(this, "set EnableDayTrade=" + EnableDayTrade.ToString());
            }
        }

        /// <summary>
        /// Each change also asks the view to recompute which spinner directions are valid for the
        /// new quantity.
        /// </summary>
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                SetProperty<int>(ref _Qty, value, "Qty");
                CommonLogs.Debug(this, "set Qty=" + Qty.ToString());
                view.SetButtonSpinnerVaildSpinDirection();
            }
        }

        public string LockBrokerID
        {
            get
            {
                return _LockBrokerID;
            }
            set
            {
                SetProperty<string>(ref _LockBrokerID, value, "LockBrokerID");
            }
        }

        public string LockAccountID
        {
            get
            {
                return _LockAccountID;
            }
            set
            {
                SetProperty<string>(ref _LockAccountID, value, "LockAccountID");
            }
        }

        public string InStrategy
        {
            get
            {
                return _InStrategy;
            }
            set
            {
                SetProperty<string>(ref _InStrategy, value, "InStrategy");
            }
        }

        public bool EnableSL
        {
            get
            {
                return _EnableSL;
            }
            set
            {
                SetProperty<bool>(ref _EnableSL, value, "EnableSL");
            }
        }

        public bool EnableSP
        {
            get
            {
                return _EnableSP;
            }
            set
            {
                SetProperty<bool>(ref _EnableSP, value, "EnableSP");
            }
        }

        public bool EnableTS
        {
            get
            {
                return _EnableTS;
            }
            set
            {
                SetProperty<bool>(ref _EnableTS, value, "EnableTS");
            }
        }

        public int PositionQty
        {
            get
            {
                return _PositionQty;
            }
            set
            {
                SetProperty<int>(ref _PositionQty, value, "PositionQty");
            }
        }

        public string PositionAvgPrice
        {
            get
            {
                return _PositionAvgPrice;
            }
            set
            {
                SetProperty<string>(ref _PositionAvgPrice, value, "PositionAvgPrice");
            }
        }

        /// <summary>
        /// The text colour follows the sign of the parsed value. For example "12.5" gives OM_FG_Up,
        /// "-3" gives OM_FG_Down, and "0", "-", "" or unparsable text gives OM_FG_Par.
        /// </summary>
        public string PositionPnL
        {
            get
            {
                return _PositionPnL;
            }
            set
            {
                SetProperty<string>(ref _PositionPnL, value, "PositionPnL");
                if (_PositionPnL == "-" || string.IsNullOrEmpty(_PositionPnL))
                {
                    PositionPnLColor = CombatFlashView.OM_FG_Par;
                    return;
                }
                decimal result;
                if (decimal.TryParse(_PositionPnL, out result))
                {
                    if (result > 0m)
                    {
                        PositionPnLColor = CombatFlashView.OM_FG_Up;
                        return;
                    }
                    if (result < 0m)
                    {
                        PositionPnLColor = CombatFlashView.OM_FG_Down;
                        return;
                    }
                    PositionPnLColor = CombatFlashView.OM_FG_Par;
                    return;
                }
                PositionPnLColor = CombatFlashView.OM_FG_Par;
            }
        }

        /// <summary>
        /// Becomes true once list_oco_in holds two entries. SendOCO, ResetOCO and CancelOCO set it
        /// back to false.
        /// </summary>
        public bool EndableSendOCO
        {
            get
            {
                return _EndableSendOCO;
            }
            set
            {
                SetProperty<bool>(ref _EndableSendOCO, value, "EndableSendOCO");
            }
        }

        public SolidColorBrush PositionPnLColor
        {
            get
            {
                return _PositionPnLColor;
            }
            set
            {
                SetProperty<SolidColorBrush>(ref _PositionPnLColor, value, "PositionPnLColor");
            }
        }

        /// <summary>
        /// Totals of LeavesQty over reportMap, written by UpdateBidAskTotalQty.
        /// </summary>
        public int LeavesQtyBuy
        {
            get
            {
                return _LeavesQtyBuy;
            }
            set
            {
                SetProperty<int>(ref _LeavesQtyBuy, value, "LeavesQtyBuy");
            }
        }

        public int LeavesQtySell
        {
            get
            {
                return _LeavesQtySell;
            }
            set
            {
                SetProperty<int>(ref _LeavesQtySell, value, "LeavesQtySell");
            }
        }

        public bool EnableOrderConfirm
        {
            get
            {
                return _EnableOrderConfirm;
            }
            set
            {
                SetProperty<bool>(ref _EnableOrderConfirm, value, "EnableOrderConfirm");
            }
        }

        public bool EnableClosePositionConfirm
        {
            get
            {
                return _EnableClosePositionConfirm;
            }
            set
            {
                SetProperty<bool>(ref _EnableClosePositionConfirm, value, "EnableClosePositionConfirm");
            }
        }

        public bool EnableShowHighLow
        {
            get
            {
                return _EnableShowHighLow;
            }
            set
            {
                SetProperty<bool>(ref _EnableShowHighLow, value, "EnableShowHighLow");
            }
        }

        public bool EnableShowBidAskBar
        {
            get
            {
                return _EnableShowBidAskBar;
            }
            set
            {
                SetProperty<bool>(ref _EnableShowBidAskBar, value, "EnableShowBidAskBar");
            }
        }

        /// <summary>
        /// A value of 1 adds ExtCommands "SyntheticOrderType=25" to stop orders. TrailingType and
        /// OCOType do the same for MIT entries under "Tm" and "Om".
        /// </summary>
        public int StopType
        {
            get
            {
                return _StopType;
            }
            set
            {
                SetProperty<int>(ref _StopType, value, "StopType");
            }
        }

        public int TrailingType
        {
            get
            {
                return _TrailingType;
            }
            set
            {
                SetProperty<int>(ref _TrailingType, value, "TrailingType");
            }
        }

        public int OCOType
        {
            get
            {
                return _OCOType;
            }
            set
            {
                SetProperty<int>(ref _OCOType, value, "OCOType");
            }
        }

        public int StopLimitTick
        {
            get
            {
                return _StopLimitTick;
            }
            set
            {
                SetProperty<int>(ref _StopLimitTick, value, "StopLimitTick");
            }
        }

        public int TrailingTick
        {
            get
            {
                return _TrailingTick;
            }
            set
            {
                SetProperty<int>(ref _TrailingTick, value, "TrailingTick");
            }
        }

        public int OCOTick
        {
            get
            {
                return _OCOTick;
            }
            set
            {
                SetProperty<int>(ref _OCOTick, value, "OCOTick");
            }
        }

        /// <summary>
        /// These select the kind of child order in NewOrder. 0 gives the plain order, 1 gives the
        /// same order with the "SyntheticOrderType=25" command, and 2 gives the limit variant: LIT
        /// for SP, StopLimit for SL and TrailingStopLimit for TS.
        /// </summary>
        public int SPType
        {
            get
            {
                return _SPType;
            }
            set
            {
                SetProperty<int>(ref _SPType, value, "SPType");
            }
        }

        public int SLType
        {
            get
            {
                return _SLType;
            }
            set
            {
                SetProperty<int>(ref _SLType, value, "SLType");
            }
        }

        public int TSType
        {
            get
            {
                return _TSType;
            }
            set
            {
                SetProperty<int>(ref _TSType, value, "TSType");
            }
        }

        public int SPTick
        {
            get
            {
                return _SPTick;
            }
            set
            {
                SetProperty<int>(ref _SPTick, value, "SPTick");
            }
        }

        public int SLTick
        {
            get
            {
                return _SLTick;
            }
            set
            {
                SetProperty<int>(ref _SLTick, value, "SLTick");
            }
        }

        public int TSTick
        {
            get
            {
                return _TSTick;
            }
            set
            {
                SetProperty<int>(ref _TSTick, value, "TSTick");
            }
        }

        public int SPLimitTick
        {
            get
            {
                return _SPLimitTick;
            }
            set
            {
                SetProperty<int>(ref _SPLimitTick, value, "SPLimitTick");
            }
        }

        public int SLLimitTick
        {
            get
            {
                return _SLLimitTick;
            }
            set
            {
                SetProperty<int>(ref _SLLimitTick, value, "SLLimitTick");
            }
        }

        public int TSLimitTick
        {
            get
            {
                return _TSLimitTick;
            }
            set
            {
                SetProperty<int>(ref _TSLimitTick, value, "TSLimitTick");
            }
        }

        /// <summary>
        /// 0 makes the TS trigger relative to FILLED. Any other value uses ASK for a buy parent and
        /// BID for a sell parent.
        /// </summary>
        public int TSPriceType
        {
            get
            {
                return _TSPriceType;
            }
            set
            {
                SetProperty<int>(ref _TSPriceType, value, "TSPriceType");
            }
        }


        public int TSAmount
        {
            get
            {
                return _TSAmount;
            }
            set
            {
                SetProperty<int>(ref _TSAmount, value, "TSAmount");
            }
        }

        public Visibility VisibilitySm
        {
            get
            {
                return _VisibilitySm;
            }
            set
            {
                SetProperty<Visibility>(ref _VisibilitySm, value, "VisibilitySm");
            }
        }

        public Visibility VisibilitySl
        {
            get
            {
                return _VisibilitySl;
            }
            set
            {
                SetProperty<Visibility>(ref _VisibilitySl, value, "VisibilitySl");
            }
        }

        public Visibility VisibilityTS
        {
            get
            {
                return _VisibilityTS;
            }
            set
            {
                SetProperty<Visibility>(ref _VisibilityTS, value, "VisibilityTS");
            }
        }

        public Visibility VisibilityMWP
        {
            get
            {
                return _VisibilityMWP;
            }
            set
            {
                SetProperty<Visibility>(ref _VisibilityMWP, value, "VisibilityMWP");
            }
        }

        public Visibility VisibilityDayTrade
        {
            get
            {
                return _VisibilityDayTrade;
            }
            set
            {
                SetProperty<Visibility>(ref _VisibilityDayTrade, value, "VisibilityDayTrade");
            }
        }

        public string UpdateTime
        {
            get
            {
                return _UpdateTime;
            }
            set
            {
                SetProperty<string>(ref _UpdateTime, value, "UpdateTime");
            }
        }

        public int Qty1
        {
            get
            {
                return _Qty1;
            }
            set
            {
                SetProperty<int>(ref _Qty1, value, "Qty1");
            }
        }

        public int Qty2
        {
            get
            {
                return _Qty2;
            }
            set
            {
                SetProperty<int>(ref _Qty2, value, "Qty2");
            }
        }

        public int Qty3
        {
            get
            {
                return _Qty3;
            }
            set
            {
                SetProperty<int>(ref _Qty3, value, "Qty3");
            }
        }

        public int Qty4
        {
            get
            {
                return _Qty4;
            }
            set
            {
                SetProperty<int>(ref _Qty4, value, "Qty4");
            }
        }

        public int Qty5
        {
            get
            {
                return _Qty5;
            }
            set
            {
                SetProperty<int>(ref _Qty5, value, "Qty5");
            }
        }

        private bool _EnableCloseAllPosition;

        private bool _EnableDoubleClickToOrder;

        public bool EnableCloseAllPosition
        {
            get
            {
                return _EnableCloseAllPosition;
            }
            set
            {
                SetProperty<bool>(ref _EnableCloseAllPosition, value, "EnableCloseAllPosition");
            }
        }

        public bool EnableDoubleClickToOrder
        {
            get
            {
                return _EnableDoubleClickToOrder;
            }
            set
            {
                SetProperty<bool>(ref _EnableDoubleClickToOrder, value, "EnableDoubleClickToOrder");
            }
        }

        /// <summary>
        /// When true, automatic re-centring on each quote pauses while the mouse is over the grid.
        /// </summary>
        public bool EnableMouseMoveInLockPrice
        {
            get
            {
                return _EnableMouseMoveInLockPrice;
            }
            set
            {
                SetProperty<bool>(ref _EnableMouseMoveInLockPrice, value, "EnableMouseMoveInLockPrice");
            }
        }

        /// <summary>
        /// Applied only to symbols starting "TC.F" or "TC.O": 4 means Automatic, 0 Open and 1 Close
        /// on the parent. A value of 1 also suppresses every SP, SL and TS child.
        /// </summary>
        private int _InPositionEffect = 4;

        /// <summary>
        /// Applied to children in CopyOrderData: 4 means Automatic and 1 Close. Any other value
        /// leaves OpenClose at the OrderData default.
        /// </summary>
        private int _OutPositionEffect = 4;

        /// <summary>
        /// When 1, conditional orders get Synthetic 101; otherwise they get Synthetic 1.
        /// </summary>
        private int _OCOCancelOrderOption = 1;

        public int InPositionEffect
        {
            get
            {
                return _InPositionEffect;
            }
            set
            {
                SetProperty(ref _InPositionEffect, value, "InPositionEffect");
            }
        }

        public int OutPositionEffect
        {
            get
            {
                return _OutPositionEffect;
            }
            set
            {
                SetProperty(ref _OutPositionEffect, value, "OutPositionEffect");
            }
        }

        public int OCOCancelOrderOption
        {
            get
            {
                return _OCOCancelOrderOption;
            }
            set
            {
                SetProperty(ref _OCOCancelOrderOption, value, "OCOCancelOrderOption");
            }
        }

        /// <summary>
        /// Subscribes the topics and wires all handlers. APP_SELECT_SYMBOL is subscribed only when
        /// the "AutoLoadWiget" app property is non-empty. Each call adds another delegate to every
        /// event, so call it once per instance and pair it with UnSetService.
        /// </summary>
        public void SetService()
        {
            QuoteService.TopicSub("CombatFlash");
            QuoteService.TopicSub("APPLAYOUTSAVE");
            if (!string.IsNullOrEmpty(I4Framework.Func.GetAppCommonProperty("AutoLoadWiget", "").ToString()))
            {
                QuoteService.TopicSub("APP_SELECT_SYMBOL");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub APP_SELECT_SYMBOL");
            }
            QuoteService.OnQuoteData += new Action<string, QuoteData>(QuoteService_OnQuoteData);
            QuoteService.OnSetTopic += new Action<string, int, string, object>(QuoteService_OnSetTopic);
            QuoteService.OnInitialized += new Action(QuoteService_OnInitialized);

            OrderService.OnPosition += new Action<Position, string, bool>(OrderService_OnPosition);
            OrderService.OnPositionRemove += new Action<string, string, string, List<string>>(OrderService_OnPositionRemove);
            OrderService.OnExecutionReport += new Action<ExecutionReport, string, bool>(OrderService_OnExecutionReport);
            OrderService.OnQueryExecutionReport += new Action<ExecutionReport, string, bool>(OrderService_OnQueryExecutionReport);
            OrderService.OnReportReset += new Action(OrderService_OnReportReset);
        }

        /// <summary>
        /// Repeats the topic subscriptions from SetService each time the quote service reports it
        /// has initialised. Handlers are not re-added here.
        /// </summary>
        private void QuoteService_OnInitialized()
        {
            QuoteService.TopicSub("CombatFlash");
            QuoteService.TopicSub("APPLAYOUTSAVE");
            if (!string.IsNullOrEmpty(I4Framework.Func.GetAppCommonProperty("AutoLoadWiget", "").ToString()))
            {
                QuoteService.TopicSub("APP_SELECT_SYMBOL");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub APP_SELECT_SYMBOL");
            }
        }

        /// <summary>
        /// Removing with newly created delegates works because delegates compare equal by target
        /// and method.
        /// </summary>
        public void UnSetService()
        {
            QuoteService.TopicUnsub("CombatFlash");
            QuoteService.OnQuoteData -= new Action<string, QuoteData>(QuoteService_OnQuoteData);
            QuoteService.OnSetTopic -= new Action<string, int, string, object>(QuoteService_OnSetTopic);
            QuoteService.OnInitialized -= new Action(QuoteService_OnInitialized);

            OrderService.OnPosition -= new Action<Position, string, bool>(OrderService_OnPosition);
            OrderService.OnPositionRemove -= new Action<string, string, string, List<string>>(OrderService_OnPositionRemove);
            OrderService.OnExecutionReport -= new Action<ExecutionReport, string, bool>(OrderService_OnExecutionReport);
            OrderService.OnQueryExecutionReport -= new Action<ExecutionReport, string, bool>(OrderService_OnQueryExecutionReport);
            OrderService.OnReportReset -= new Action(OrderService_OnReportReset);
        }

        /// <summary>
        /// Only reports for the selected account and symbol pass. The symbol is compared both as
        /// set and after HOT conversion, so a report carrying either form is accepted.
        /// </summary>
        private void OrderService_OnExecutionReport(ExecutionReport report, string strReportID, bool isLast)
        {
            if (SelectTradingAccount == null)
            {
                return;
            }
            if (SymbolInfo == null)
            {
                return;
            }

            if (report.BrokerID == SelectTradingAccount.BrokerId && report.Account == SelectTradingAccount.AccountId)
            {
                string converted_symbol = ConvertFromHOT(Symbol);
                if (report.Symbol == converted_symbol || report.Symbol == Symbol)
                {
                    // The report is queued first and the worker is started or resumed afterwards,
                    // so the worker finds the report when it runs.
                    executionReportQueue.Enqueue(report);
                    if (worker_report == null)
                    {
                        worker_report = new Worker_OnExecutionReport(this);
                        worker_report.Start();
                    }
                    else
                    {
                        worker_report.Resume();
                    }
                }
            }

        }

        /// <summary>
        /// Handles the answer to QueryExecutionReport. Besides queuing each report, it raises
        /// m_startegy_id to the highest strategy number found. New orders then continue the
        /// numbering of orders placed earlier.
        /// </summary>
        private void OrderService_OnQueryExecutionReport(ExecutionReport report, string txid, bool islast)
        {
            try
            {
                if (SelectTradingAccount == null)
                {
                    return;
                }
                if (SymbolInfo == null)
                {
                    return;
                }

                if (report.BrokerID == SelectTradingAccount.BrokerId && report.Account == SelectTradingAccount.AccountId)
                {
                    string converted_symbol = ConvertFromHOT(Symbol);
                    if (report.Symbol == converted_symbol || report.Symbol == Symbol)
                    {
                        int sid = 0;
                        // UserKey1 looks like "CombatFlash.sm#7": the text after the first '#' is
                        // the strategy number, here 7. A key with no '#' or a non-numeric part
                        // leaves sid at 0, which is ignored.
                        if (report.UserKey1 != null && report.UserKey1.Split('#').Length > 1)
                        {
                            int.TryParse(report.UserKey1.Split('#')[1], out sid);
                        }
                        if (sid > 0)
                        {
                            m_startegy_id = Math.Max(sid, m_startegy_id);
                        }

                        executionReportQueue.Enqueue(report);
                        if (worker_report == null)
                        {
                            worker_report = new Worker_OnExecutionReport(this);
                            worker_report.Start();
                        }
                        else
                        {
                            worker_report.Resume();
                        }
                    }
                }
            }catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// The order service signals that its reports were reset, so the local indexes are rebuilt.
        /// </summary>
        private void OrderService_OnReportReset()
        {
            ReLoadReport();
        }

        /// <summary>
        /// "broker,account,symbol" of the last reload. ReLoadReport queries again only when this
        /// string changes.
        /// </summary>
        string m_query_param;

        /// <summary>
        /// Clears local report state and repaints, then re-queries only for a new broker, account
        /// and symbol combination. For example, a second reset for "B1,A1,X" finds the same string
        /// and sends no query.
        /// </summary>
        private void ReLoadReport()
        {
            ClearReport();
            UpdateBidAskQty();
            UpdateBidAskTotalQty();

            if (SelectTradingAccount != null && SymbolInfo != null)
            {
                string param = string.Format("{0},{1},{2}", SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol);
                if (m_query_param != param)
                {
                    m_query_param = param;
                    QueryExecutionReport();
                }
            }
        }


        /// <summary>
        /// Resets m_startegy_id and the report indexes before asking for all reports of the
        /// account. The answers come back through OrderService_OnQueryExecutionReport.
        /// </summary>
        private void QueryExecutionReport()
        {
            try
            {
                m_startegy_id = 0;
                ClearReport();

                if (SelectTradingAccount == null)
                {
                    return;
                }
                if (SymbolInfo == null)
                {
                    return;
                }
                // The third dot-separated segment of the symbol is the product type, so "W.X.Y.Z"
                // gives "Y". A symbol with fewer than three segments throws here, and the
                // exception is logged.
                string product_type = Symbol.Split('.')[2];
                OrderService.QueryExecutionReport(product_type, SymbolInfo.SymbolType, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, string.Empty);
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Drains the queue completely. A failure on one report is logged and the loop goes on to
        /// the next, and the row and total quantities are recomputed after each report.
        /// </summary>
        public void DequeueReport()
        {
            while (executionReportQueue.TryDequeue(out ExecutionReport report))
            {
                try
                {
                    HandleReport(report);
                    UpdateBidAskQty();
                    UpdateBidAskTotalQty();
                }
                catch (Exception e)
                {
                    CommonLogs.Error(this, e);
                }
            }
        }

        /// <summary>
        /// Applies one report to the indexes. A live report is upserted into reportMap and moved to
        /// the price bucket matching its current prices. Any other report is removed from reportMap
        /// and from the buckets of its own prices. Rows are repainted afterwards.
        /// </summary>
        private void HandleReport(ExecutionReport report)
        {
            try
            {
                string converted_symbol = ConvertFromHOT(Symbol);
                if (report.Symbol == Symbol || report.Symbol == converted_symbol)
                {
                    // The strategy-number update and all index changes happen under lockObj, so
                    // UpdateBidAskTotalQty never snapshots reportMap halfway through a change.
                    lock (lockObj)
                    {
                        int sid = 0;
                        if (report.UserKey1 != null && report.UserKey1.Split('#').Length > 1)
                        {
                            int.TryParse(report.UserKey1.Split('#')[1], out sid);
                        }
                        if (sid > 0)
                        {
                            m_startegy_id = Math.Max(sid, m_startegy_id);
                        }

                        if (IsValid(report))
                        {
                            reportMap[report.ReportID] = report;

                            // The prices this ReportID was last indexed under. TryGetValue leaves
                            // 0 when the ID is new, and 0 skips the removal steps below.
                            decimal oldPriceLimit = 0;
                            decimal oldPriceStop = 0;
                            dict_reportID_stopPrice.TryGetValue(report.ReportID, out oldPriceStop);
                            dict_reportID_limitPrice.TryGetValue(report.ReportID, out oldPriceLimit);

                            // Prices containing "/" go through Util.ConvertToTrade, which returns
                            // a scaled long, and are then divided by 10^10 to match the decimal
                            // map keys.
                            decimal newPriceStop = report.StopPriceString.ToDecimal();
                            if (report.StopPriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.StopPriceString);
                                newPriceStop = (decimal)p / 10000000000M;
                            }

                            decimal news2 = report.TouchPriceString.ToDecimal();
                            if (report.TouchPriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.TouchPriceString);
                                news2 = (decimal)p / 10000000000M;
                            }

                            decimal newPriceLimit = report.PriceString.ToDecimal();
                            if (report.PriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.PriceString);
                                newPriceLimit = (decimal)p / 10000000000M;
                            }

                            ExecutionReport outv;
                            // Removes the order from its previous stop bucket when its stop price
                            // or touch price moved, or when it is now a limit order. A limit order
                            // re-priced from 100 to 101 leaves priceMap[100] through the limit
                            // step below.
                            if (oldPriceStop != 0 && newPriceStop != oldPriceStop)
                            {
                                if (stopPriceMap.ContainsKey(oldPriceStop))
                                {
                                    stopPriceMap[oldPriceStop].TryRemove(report.ReportID, out outv);
                                }
                            }
                            if (oldPriceStop != 0 && news2 != oldPriceStop)
                            {
                                if (stopPriceMap.ContainsKey(oldPriceStop))
                                {
                                    stopPriceMap[oldPriceStop].TryRemove(report.ReportID, out outv);
                                }
                            }
                            if (oldPriceStop != 0 && report.OrderType == OrderType.Limit && stopPriceMap.ContainsKey(oldPriceStop))
                            {
                                stopPriceMap[oldPriceStop].TryRemove(report.ReportID, out outv);
                            }

                            if (report.OrderType == OrderType.Limit && priceMap.ContainsKey(oldPriceLimit))
                            {
                                priceMap[oldPriceLimit].TryRemove(report.ReportID, out outv);
                            }


                            // Non-limit orders go into stopPriceMap at the stop price, or at the
                            // touch price when there is no stop price. Anything else with a limit
                            // price goes into priceMap, and any stale stop mapping is dropped. The
                            // dictionaries remember the key used, for the next update.
                            if (newPriceStop != 0 && report.OrderType != OrderType.Limit)
                            {
                                dict_reportID_stopPrice[report.ReportID] = newPriceStop;
                                if (!stopPriceMap.ContainsKey(newPriceStop))
                                {
                                    stopPriceMap[newPriceStop] = new ConcurrentDictionary<string, ExecutionReport>();
                                }
                                stopPriceMap[newPriceStop][report.ReportID] = report;
                            }
                            else if (news2 != 0 && report.OrderType != OrderType.Limit)
                            {
                                dict_reportID_stopPrice[report.ReportID] = news2;
                                if (!stopPriceMap.ContainsKey(news2))
                                {
                                    stopPriceMap[news2] = new ConcurrentDictionary<string, ExecutionReport>();
                                }
                                stopPriceMap[news2][report.ReportID] = report;
                            }
                            else if (newPriceLimit != 0)
                            {
                                decimal removedStopPrice;
                                dict_reportID_stopPrice.TryRemove(report.ReportID, out removedStopPrice);
                                dict_reportID_limitPrice[report.ReportID] = newPriceLimit;
                                if (!priceMap.ContainsKey(newPriceLimit))
                                {
                                    priceMap[newPriceLimit] = new ConcurrentDictionary<string, ExecutionReport>();
                                }
                                priceMap[newPriceLimit][report.ReportID] = report;
                            }
                        }
                        else
                        {
                            decimal oldStopPrice = report.StopPriceString.ToDecimal();
                            if (report.StopPriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.StopPriceString);
                                oldStopPrice = (decimal)p / 10000000000M;
                            }

                            decimal oldTouchPrice = report.TouchPriceString.ToDecimal();
                            if (report.TouchPriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.TouchPriceString);
                                oldTouchPrice = (decimal)p / 10000000000M;
                            }

                            decimal oldPrice = report.PriceString.ToDecimal();
                            if (report.PriceString.Contains("/"))
                            {
                                double p = Util.ConvertToTrade(Symbol, report.PriceString);
                                oldPrice = (decimal)p / 10000000000M;
                            }

                            reportMap.Remove(report.ReportID);

                            ExecutionReport outv;

                            if (oldStopPrice != 0 && stopPriceMap.ContainsKey(oldStopPrice))
                            {
                                stopPriceMap[oldStopPrice].TryRemove(report.ReportID, out outv);
                            }

                            if (oldTouchPrice != 0 && stopPriceMap.ContainsKey(oldTouchPrice))
                            {
                                stopPriceMap[oldTouchPrice].TryRemove(report.ReportID, out outv);
                            }

                            if (oldPrice != 0 && priceMap.ContainsKey(oldPrice))
                            {
                                priceMap[oldPrice].TryRemove(report.ReportID, out outv);
                            }
                        }
                    }

                    UpdateBidAskQty();
                    UpdateBidAskTotalQty();
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }

        }

        /// <summary>
        /// A report counts as live when it still has quantity left and is PendingNew or New, or
        /// carries ExecType 13, 11 or 23.
        /// </summary>
        private bool IsValid(ExecutionReport report)
        {
            return report.LeavesQty > 0
                && (report.OrderState == OrderState.PendingNew
                || report.OrderState == OrderState.New
                || report.ExecType == 13
                || report.ExecType == 11
                || report.ExecType == 23
                );
        }

        /// <summary>
        /// Static caches shared by every instance. The up and down caches are keyed by
        /// "symbol,price,jump", and the tick-size cache by symbol.
        /// </summary>
        static Dictionary<string, long> dict_upPrice = new Dictionary<string, long>();
        static Dictionary<string, long> dict_downPrice = new Dictionary<string, long>();
        static Dictionary<string, decimal> dict_symbol_ticksize = new Dictionary<string, decimal>();

        /// <summary>
        /// Takes a copy of the reports under the lock, then sums LeavesQty outside it. Side 1
        /// counts as buy and any other side as sell.
        /// </summary>
        public void UpdateBidAskTotalQty()
        {
            int qtyBuy = 0;
            int qtySell = 0;
            List<ExecutionReport> reports;
            lock (lockObj)
            {
                reports = reportMap.Values.ToList();
            }
            foreach (ExecutionReport report in reports)
            {
                if (report.Side == 1)
                {
                    qtyBuy += report.LeavesQty;
                }
                else
                {
                    qtySell += report.LeavesQty;
                }
            }


            LeavesQtyBuy = qtyBuy;
            LeavesQtySell = qtySell;
        }

        /// <summary>
        /// Repaints the Buy and Sell order columns of every row from the price maps. Nothing
        /// happens until the rows exist and a symbol is set.
        /// </summary>
        public void UpdateBidAskQty()
        {
            if (QuoteDataGridItemsSource != null && SymbolInfo != null)
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    // Returns the buy IDs, buy quantity, sell IDs and sell quantity at the row's
                    // price, in that order.
                    Tuple<List<string>, int, List<string>, int> countAndQty = GetReportCountAndQty(QuoteDataGridItemsSource[i].Price);

                    if (countAndQty.Item2 > 0)
                    {
                        QuoteDataGridItemsSource[i].Buy = countAndQty.Item2.ToString();

                        // More than one buy order at the price shows a stack marker and colour 109
                        // instead of a type label.
                        if (countAndQty.Item1.Count > 1)
                        {
                            QuoteDataGridItemsSource[i].VisibilityBuyStack = Visibility.Visible;
                            QuoteDataGridItemsSource[i].BuyType = "";
                            QuoteDataGridItemsSource[i].BuyID = "";
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 109;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].VisibilityBuyStack = Visibility.Collapsed;

                            foreach (string key in countAndQty.Item1)
                            {
                                ExecutionReport report;
                                if (reportMap.TryGetValue(key, out report))
                                {
                                    // Only reports whose UserKey1 starts with "CombatFlash." get a
                                    // type label, an id and a colour here. Reports from other
                                    // sources show only their quantity.
                                    if (report.UserKey1 != null)
                                    {
                                        if (report.UserKey1.StartsWith(guid + "."))
                                        {
                                            // The type label is the text between the prefix and
                                            // '#'. For example "CombatFlash.SL#3" gives "SL", and
                                            // the id shown becomes "#3".
                                            string status = report.UserKey1.Split('#')[0].Replace(guid + ".", "");
                                            QuoteDataGridItemsSource[i].BuyType = status;

                                            int sid = 0;
                                            if (report.UserKey1.Split('#').Length > 1)
                                            {
                                                int.TryParse(report.UserKey1.Split('#')[1], out sid);
                                            }
                                            if (sid > 0)
                                            {
                                                m_startegy_id = Math.Max(sid, m_startegy_id);
                                                QuoteDataGridItemsSource[i].BuyID = "#" + sid.ToString();
                                            }

                                            // Limit orders are labelled "L": colour 110 when
                                            // ExecType is 11, otherwise 103. A non-limit order
                                            // with ExecType 11 also gets 110. Any remaining order
                                            // is coloured by its status, and an unknown status
                                            // falls back to "L" with 103.
                                            if (report.OrderType == OrderType.Limit)
                                            {
                                                QuoteDataGridItemsSource[i].BuyType = "L";
                                                if (report.ExecType == 11)
                                                {
                                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = 110;
                                                }
                                                else
                                                {
                                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = 103;
                                                }
                                            }
                                            else if (report.ExecType == 11)
                                            {
                                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 110;
                                            }
                                            else
                                            {
                                                switch (status)
                                                {
                                                    case "SL":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 104;
                                                            break;
                                                        }
                                                    case "SP":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 105;
                                                            break;
                                                        }
                                                    case "TS":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 106;
                                                            break;
                                                        }
                                                    case "T":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 101;
                                                            break;
                                                        }
                                                    case "O":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 102;
                                                            break;
                                                        }
                                                    case "sm":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 107;
                                                            break;
                                                        }
                                                    case "sl":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 108;
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            QuoteDataGridItemsSource[i].BuyType = "L";
                                                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 103;
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // With no buy quantity at this price, every buy-side cell is blanked so
                        // the row keeps nothing from earlier orders.
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].BuyType = "";
                        QuoteDataGridItemsSource[i].BuyID = "";
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = 0;
                        QuoteDataGridItemsSource[i].VisibilityBuyStack = Visibility.Collapsed;
                    }

                    // The sell side mirrors the buy logic, using the sell IDs and quantity and
                    // Color_OrderBackAsk.
                    if (countAndQty.Item4 > 0)
                    {
                        QuoteDataGridItemsSource[i].Sell = countAndQty.Item4.ToString();

                        if (countAndQty.Item3.Count > 1)
                        {
                            QuoteDataGridItemsSource[i].VisibilitySellStack = Visibility.Visible;
                            QuoteDataGridItemsSource[i].SellType = "";
                            QuoteDataGridItemsSource[i].SellID = "";
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 109;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].VisibilitySellStack = Visibility.Collapsed;

                            foreach (string key in countAndQty.Item3)
                            {
                                ExecutionReport report;
                                if (reportMap.TryGetValue(key, out report))
                                {
                                    if (report.UserKey1 != null)
                                    {
                                        if (report.UserKey1.StartsWith(guid + "."))
                                        {
                                            string status = report.UserKey1.Split('#')[0].Replace(guid + ".", "");
                                            QuoteDataGridItemsSource[i].SellType = status;

                                            int sid = 0;
                                            if (report.UserKey1.Split('#').Length > 1)
                                            {
                                                int.TryParse(report.UserKey1.Split('#')[1], out sid);
                                            }
                                            if (sid > 0)
                                            {
                                                m_startegy_id = Math.Max(sid, m_startegy_id);
                                                QuoteDataGridItemsSource[i].SellID = "#" + sid.ToString();
                                            }

                                            if (report.OrderType == OrderType.Limit)
                                            {
                                                QuoteDataGridItemsSource[i].SellType = "L";
                                                if (report.ExecType == 11)
                                                {
                                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = 110;
                                                }
                                                else
                                                {
                                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = 103;
                                                }
                                            }
                                            else if (report.ExecType == 11)
                                            {
                                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 110;
                                            }
                                            else
                                            {
                                                switch (status)
                                                {
                                                    case "SL":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 104;
                                                            break;
                                                        }
                                                    case "SP":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 105;
                                                            break;
                                                        }
                                                    case "TS":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 106;
                                                            break;
                                                        }
                                                    case "T":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 101;
                                                            break;
                                                        }
                                                    case "O":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 102;
                                                            break;
                                                        }
                                                    case "sm":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 107;
                                                            break;
                                                        }
                                                    case "sl":
                                                        {
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 108;
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            QuoteDataGridItemsSource[i].SellType = "L";
                                                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 103;
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].SellType = "";
                        QuoteDataGridItemsSource[i].SellID = "";
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = 0;
                        QuoteDataGridItemsSource[i].VisibilitySellStack = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Looks one row price up in both maps. Example: at "100.5", a buy limit for 2 and a buy
        /// stop for 1 give two buy IDs and a buy quantity of 3, which the caller shows as a stack.
        /// </summary>
        private Tuple<List<string>, int, List<string>, int> GetReportCountAndQty(string price)
        {
            // The price text is turned into the same decimal key HandleReport uses. Prices with
            // "/" take the ConvertToTrade route and are divided by 10^10.
            decimal priceInUnit = price.ToDecimal();
            if (price.Contains("/"))
            {
                double p = Util.ConvertToTrade(Symbol, price);
                priceInUnit = (decimal)p / 10000000000M;
            }

            List<string> keys1 = new List<string>();

            List<string> keys2 = new List<string>();
            int qtyBuy = 0;
            int qtySell = 0;


            try
            {
                if (priceMap.ContainsKey(priceInUnit))
                {
                    // Values are copied with ToList before the loop so concurrent updates from
                    // HandleReport do not disturb it.
                    foreach (ExecutionReport report in priceMap[priceInUnit].Values.ToList())
                    {
                        if (report.Side == 1)
                        {
                            keys1.Add(report.ReportID);
                            qtyBuy += report.LeavesQty;
                        }
                        else
                        {
                            keys2.Add(report.ReportID);
                            qtySell += report.LeavesQty;
                        }
                    }
                }
                if (stopPriceMap.ContainsKey(priceInUnit))
                {
                    foreach (ExecutionReport report in stopPriceMap[priceInUnit].Values.ToList())
                    {
                        if (report.Side == 1)
                        {
                            keys1.Add(report.ReportID);
                            qtyBuy += report.LeavesQty;
                        }
                        else
                        {
                            keys2.Add(report.ReportID);
                            qtySell += report.LeavesQty;
                        }
                    }
                }
            }
            catch (Exception)
            {


            }
            return Tuple.Create(keys1, qtyBuy, keys2, qtySell);
        }

        /// <summary>
        /// A null or empty symbol list clears the displayed position for the account. Otherwise the
        /// position is cleared only when the list contains the current symbol in either its set
        /// form or its HOT-converted form.
        /// </summary>
        private void OrderService_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            if (SelectTradingAccount == null)
            {
                return;
            }
            if (AccountID != SelectTradingAccount.AccountId || BrokerID != SelectTradingAccount.BrokerId)
            {
                return;
            }
            if (Symbols == null || Symbols.Count == 0)
            {
                PositionQty = 0;
                PositionAvgPrice = "-";
                PositionPnL = "-";
                PositionPnLColor = CombatFlashView.OM_FG_Par;
                return;
            }
            foreach (string s in Symbols)
            {
                string converted_symbol = ConvertFromHOT(Symbol);
                if (Symbol == s || converted_symbol == s)
                {
                    PositionQty = 0;
                    PositionAvgPrice = "-";
                    PositionPnL = "-";
                    PositionPnLColor = CombatFlashView.OM_FG_Par;
                    return;
                }
            }
        }

        /// <summary>
        /// Net position is long minus short, so 3 long and 5 short show as -2. Setting PositionPnL
        /// also recolours it.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            try
            {
                if (SelectTradingAccount == null)
                {
                    return;
                }
                if (SymbolInfo == null)
                {
                    return;
                }
                if (position.BrokerID == SelectTradingAccount.BrokerId && position.AccountID == SelectTradingAccount.AccountId)
                {
                    string converted_symbol = ConvertFromHOT(Symbol);
                    if (position.Symbol == Symbol || position.Symbol == converted_symbol)
                    {
                        PositionQty = position.SumLongQty - position.SumShortQty;
                        PositionAvgPrice = position.AveragePriceString;
                        PositionPnL = position.FloatProfitByTradeString;
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Ignores quotes for other symbols. Stock, StockFuture and StockOption quotes run the same
        /// steps: refresh depth, prices and display strings, build the ladder the first time, and
        /// repaint the rows. Afterwards the ladder re-centres unless price or mouse locking stops
        /// it.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol != Symbol)
            {
                return;
            }

            switch (quote.SymbolType)
            {
                case SymbolType.Stock:
                    {
                        // With no trade yet (long.MinValue or 0), the reference price stands in.
                        // Centring and the trade-row highlight therefore still have a price.
                        tradingPrice = quote.TradingPrice;
                        if (tradingPrice == long.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.ReferencePrice;
                        }

                        tradeVolume = (int)quote.TradeVolume;
                        tradingQuantity = quote.TradeQuantity;

                        // Depth is rebuilt from scratch, so levels that vanished from the book
                        // also vanish from the rows.
                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();
                        AskVolumeMax = 0;
                        BidVolumeMax = 0;

                        // Levels marked long.MinValue are absent and are skipped. Two levels with
                        // the same price keep the later volume.
                        if (quote.Ask != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask] = quote.AskVolume;
                        }
                        if (quote.Ask1 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        }
                        if (quote.Ask2 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        }
                        if (quote.Ask3 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        }
                        if (quote.Ask4 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        }
                        if (quote.Ask5 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        }
                        if (quote.Ask6 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        }
                        if (quote.Ask7 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        }
                        if (quote.Ask8 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        }
                        if (quote.Ask9 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                        }

                        if (quote.Bid != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid] = quote.BidVolume;
                        }
                        if (quote.Bid1 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        }
                        if (quote.Bid2 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        }
                        if (quote.Bid3 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        }
                        if (quote.Bid4 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        }
                        if (quote.Bid5 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        }
                        if (quote.Bid6 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        }
                        if (quote.Bid7 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        }
                        if (quote.Bid8 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        }
                        if (quote.Bid9 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                        }

                        // The maxima come from the raw volume fields of all ten levels, including
                        // levels whose price was absent.
                        AskVolumeMax = Math.Max(quote.AskVolume, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume1, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume2, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume3, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume4, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume5, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume6, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume7, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume8, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume9, AskVolumeMax);

                        BidVolumeMax = Math.Max(quote.BidVolume, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume1, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume2, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume3, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume4, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume5, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume6, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume7, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume8, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume9, BidVolumeMax);

                        // A derivative level adds to an existing level at the same price and
                        // widens the maximum. Example: ask 100 with 5 plus derivative ask 100 with
                        // 3 gives 8, and AskVolumeMax becomes at least 8.
                        if (quote.DerivativeAsk != long.MinValue && quote.DerivativeAskVolume > 0)
                        {
                            if (AskPriceVolume.ContainsKey(quote.DerivativeAsk))
                            {
                                AskPriceVolume[quote.DerivativeAsk] += quote.DerivativeAskVolume;
                            }
                            else
                            {
                                AskPriceVolume[quote.DerivativeAsk] = quote.DerivativeAskVolume;
                            }
                            AskVolumeMax = Math.Max(AskPriceVolume[quote.DerivativeAsk], AskVolumeMax);
                        }
                        if (quote.DerivativeBid != long.MinValue && quote.DerivativeBidVolume > 0)
                        {
                            if (BidPriceVolume.ContainsKey(quote.DerivativeBid))
                            {
                                BidPriceVolume[quote.DerivativeBid] += quote.DerivativeBidVolume;
                            }
                            else
                            {
                                BidPriceVolume[quote.DerivativeBid] = quote.DerivativeBidVolume;
                            }
                            BidVolumeMax = Math.Max(BidPriceVolume[quote.DerivativeBid], BidVolumeMax);
                        }

                        if (highPrice != quote.HighPrice)
                        {
                            highPrice = quote.HighPrice;
                        }

                        if (lowPrice != quote.LowPrice)
                        {
                            lowPrice = quote.LowPrice;
                        }

                        if (openingPrice != quote.OpeningPrice)
                        {
                            openingPrice = quote.OpeningPrice;
                        }

                        if (yClosedPrice != quote.YClosedPrice)
                        {
                            yClosedPrice = quote.YClosedPrice;
                        }


                        // Display strings from the quote service. Rows are matched against
                        // strHighPrice and strLowPrice later.
                        strTradePrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, lowPrice);

                        // When the quote carries no limit price, the limit is estimated from the
                        // low price moved down by a number of ticks equal to a tenth of that
                        // price. Example: low 100 and tick 0.5 give 100/10/0.5 = 20 ticks. An
                        // unknown tick size (0) leaves the previous string unchanged.
                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / tickSize)));
                            }
                        }

                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / tickSize)));
                            }
                        }

                        // The first usable trading price becomes the ladder centre. Scrolling and
                        // re-centring move it afterwards.
                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }

                        // In the Stock branch isFirstQuote is not cleared, so this block depends
                        // on isFirstSetPrice alone. UpdateListPriceUnit clears that flag once it
                        // lays out a real centre.
                        if (isFirstQuote && isFirstSetPrice)
                        {
                            UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                            UpdateBidAskQty();
                            UpdateBidAskTotalQty();
                        }

                        // The AskPriceVolume and BidPriceVolume fields are passed in; the repaint
                        // itself also reads those same fields.
                        UpdateBidAskList_Color(quote.Symbol, AskPriceVolume, BidPriceVolume);


                        break;
                    }
                case SymbolType.StockFuture:
                    {
                        tradingPrice = quote.TradingPrice;
                        if (tradingPrice == long.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.ReferencePrice;
                        }

                        tradeVolume = (int)quote.TradeVolume;
                        tradingQuantity = quote.TradeQuantity;


                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();
                        AskVolumeMax = 0;
                        BidVolumeMax = 0;

                        if (quote.Ask != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask] = quote.AskVolume;
                        }
                        if (quote.Ask1 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        }
                        if (quote.Ask2 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        }
                        if (quote.Ask3 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        }
                        if (quote.Ask4 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        }
                        if (quote.Ask5 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        }
                        if (quote.Ask6 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        }
                        if (quote.Ask7 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        }
                        if (quote.Ask8 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        }
                        if (quote.Ask9 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                        }

                        if (quote.Bid != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid] = quote.BidVolume;
                        }
                        if (quote.Bid1 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        }
                        if (quote.Bid2 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        }
                        if (quote.Bid3 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        }
                        if (quote.Bid4 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        }
                        if (quote.Bid5 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        }
                        if (quote.Bid6 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        }
                        if (quote.Bid7 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        }
                        if (quote.Bid8 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        }
                        if (quote.Bid9 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                        }

                        AskVolumeMax = Math.Max(quote.AskVolume, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume1, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume2, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume3, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume4, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume5, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume6, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume7, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume8, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume9, AskVolumeMax);

                        BidVolumeMax = Math.Max(quote.BidVolume, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume1, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume2, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume3, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume4, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume5, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume6, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume7, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume8, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume9, BidVolumeMax);

                        if (quote.DerivativeAsk != long.MinValue && quote.DerivativeAskVolume > 0)
                        {
                            if (AskPriceVolume.ContainsKey(quote.DerivativeAsk))
                            {
                                AskPriceVolume[quote.DerivativeAsk] += quote.DerivativeAskVolume;
                            }
                            else
                            {
                                AskPriceVolume[quote.DerivativeAsk] = quote.DerivativeAskVolume;
                            }
                            AskVolumeMax = Math.Max(AskPriceVolume[quote.DerivativeAsk], AskVolumeMax);
                        }
                        if (quote.DerivativeBid != long.MinValue && quote.DerivativeBidVolume > 0)
                        {
                            if (BidPriceVolume.ContainsKey(quote.DerivativeBid))
                            {
                                BidPriceVolume[quote.DerivativeBid] += quote.DerivativeBidVolume;
                            }
                            else
                            {
                                BidPriceVolume[quote.DerivativeBid] = quote.DerivativeBidVolume;
                            }
                            BidVolumeMax = Math.Max(BidPriceVolume[quote.DerivativeBid], BidVolumeMax);
                        }

                        if (highPrice != quote.HighPrice)
                        {
                            highPrice = quote.HighPrice;
                        }

                        if (lowPrice != quote.LowPrice)
                        {
                            lowPrice = quote.LowPrice;
                        }

                        if (openingPrice != quote.OpeningPrice)
                        {
                            openingPrice = quote.OpeningPrice;
                        }

                        if (yClosedPrice != quote.YClosedPrice)
                        {
                            yClosedPrice = quote.YClosedPrice;
                        }

                        strTradePrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, lowPrice);

                        Util.GetInstrumentInfo(this.Symbol);

                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / tickSize)));
                            }
                        }

                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / tickSize)));
                            }
                        }

                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }


                        // From here the StockFuture branch clears isFirstQuote before the first
                        // layout, so only the first quote after a reset can lay out the ladder
                        // from this branch.
                        if (isFirstQuote)
                        {
                            isFirstQuote = false;
                            if (isFirstSetPrice)
                            {
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                UpdateBidAskQty();
                                UpdateBidAskTotalQty();
                            }
                        }

                        UpdateBidAskList_Color(quote.Symbol, AskPriceVolume, BidPriceVolume);
                        break;
                    }
                case SymbolType.StockOption:
                    {
                        tradingPrice = quote.TradingPrice;
                        if (tradingPrice == long.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.ReferencePrice;
                        }

                        tradeVolume = (int)quote.TradeVolume;
                        tradingQuantity = quote.TradeQuantity;

                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();
                        AskVolumeMax = 0;
                        BidVolumeMax = 0;

                        if (quote.Ask != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask] = quote.AskVolume;
                        }
                        if (quote.Ask1 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        }
                        if (quote.Ask2 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        }
                        if (quote.Ask3 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        }
                        if (quote.Ask4 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        }
                        if (quote.Ask5 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        }
                        if (quote.Ask6 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        }
                        if (quote.Ask7 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        }
                        if (quote.Ask8 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        }
                        if (quote.Ask9 != long.MinValue)
                        {
                            AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                        }

                        if (quote.Bid != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid] = quote.BidVolume;
                        }
                        if (quote.Bid1 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        }
                        if (quote.Bid2 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        }
                        if (quote.Bid3 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        }
                        if (quote.Bid4 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        }
                        if (quote.Bid5 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        }
                        if (quote.Bid6 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        }
                        if (quote.Bid7 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        }
                        if (quote.Bid8 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        }
                        if (quote.Bid9 != long.MinValue)
                        {
                            BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                        }

                        AskVolumeMax = Math.Max(quote.AskVolume, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume1, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume2, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume3, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume4, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume5, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume6, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume7, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume8, AskVolumeMax);
                        AskVolumeMax = Math.Max(quote.AskVolume9, AskVolumeMax);

                        BidVolumeMax = Math.Max(quote.BidVolume, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume1, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume2, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume3, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume4, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume5, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume6, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume7, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume8, BidVolumeMax);
                        BidVolumeMax = Math.Max(quote.BidVolume9, BidVolumeMax);


                        if (quote.DerivativeAsk != long.MinValue && quote.DerivativeAskVolume > 0)
                        {
                            if (AskPriceVolume.ContainsKey(quote.DerivativeAsk))
                            {
                                AskPriceVolume[quote.DerivativeAsk] += quote.DerivativeAskVolume;
                            }
                            else
                            {
                                AskPriceVolume[quote.DerivativeAsk] = quote.DerivativeAskVolume;
                            }
                            AskVolumeMax = Math.Max(AskPriceVolume[quote.DerivativeAsk], AskVolumeMax);
                        }
                        if (quote.DerivativeBid != long.MinValue && quote.DerivativeBidVolume > 0)
                        {
                            if (BidPriceVolume.ContainsKey(quote.DerivativeBid))
                            {
                                BidPriceVolume[quote.DerivativeBid] += quote.DerivativeBidVolume;
                            }
                            else
                            {
                                BidPriceVolume[quote.DerivativeBid] = quote.DerivativeBidVolume;
                            }
                            BidVolumeMax = Math.Max(BidPriceVolume[quote.DerivativeBid], BidVolumeMax);
                        }

                        if (highPrice != quote.HighPrice)
                        {
                            highPrice = quote.HighPrice;
                        }

                        if (lowPrice != quote.LowPrice)
                        {
                            lowPrice = quote.LowPrice;
                        }

                        if (openingPrice != quote.OpeningPrice)
                        {
                            openingPrice = quote.OpeningPrice;
                        }

                        if (yClosedPrice != quote.YClosedPrice)
                        {
                            yClosedPrice = quote.YClosedPrice;
                        }

                        strTradePrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, lowPrice);

                        string bidp = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.Bid);
                        string askp = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.Ask);
                        string tradep = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);

                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strLowerLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / tickSize)));
                            }
                        }

                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            long tickSize = (long)(GetTickSize(Symbol) * 10000000000M);
                            if (tickSize > 0)
                            {
                                strUpperLimitPrice = QuoteService.TCoreConvertToDisplay(quote.Symbol, this.GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / tickSize)));
                            }
                        }

                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }


                        if (isFirstQuote)
                        {
                            isFirstQuote = false;
                            if (isFirstSetPrice)
                            {
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                UpdateBidAskQty();
                                UpdateBidAskTotalQty();
                            }
                        }

                        UpdateBidAskList_Color(quote.Symbol, AskPriceVolume, BidPriceVolume);

                        break;
                    }
            }

            // Automatic re-centring. jump is the middle row, and view.m_nCenter has moved away
            // from it by any scrolling. The centre is shifted by that difference, so the trading
            // price stays on the row the user scrolled it to.
            if (LockPrice == false)
            {
                if (!EnableMouseMoveInLockPrice || !view.isMouseEnter)
                {
                    long orgPrice = tradingPrice;

                    int jump = 0;
                    if (view.nGridDataCount % 2 == 0)
                    {
                        jump = view.nGridDataCount / 2 ;
                    }
                    else
                    {
                        jump = (view.nGridDataCount + 1) / 2 ;
                    }

                    // Example with 24 rows: jump is 12. If scrolling left m_nCenter at 9, delta is
                    // 3 and the centre moves 3 ticks below the trade price. With delta 0,
                    // GetUpPrice makes no steps and returns the price unchanged.
                    int delta = jump - view.m_nCenter;
                    if (delta > 0)
                    {
                        orgPrice = GetDownPrice(Symbol, orgPrice, delta);
                    }
                    else
                    {
                        orgPrice = GetUpPrice(Symbol, orgPrice, -delta);
                    }

                    // GetUpPrice and GetDownPrice return 0 for a missing price. The positive check
                    // keeps such a result from becoming the centre.
                    if (orgPrice > 0)
                    {
                        ToLastPrice(orgPrice);
                    }

                }
            }
        }

        /// <summary>
        /// Writes prices into the existing rows: the centre row gets centerPrice, rows above it
        /// step up one tick each and rows below step down. It does nothing while the centre is
        /// unknown. It needs at least three rows and enough items for the centre index; a shorter
        /// list throws and is logged.
        /// </summary>
        public void UpdateListPriceUnit(long centerPrice, string symbol)
        {
            try
            {
                int max_item_size = QuoteDataGridItemsSource.Count();

                if (centerPrice == long.MinValue)
                {
                    return;
                }

                // Cleared only after a real centre is seen. The quote handlers' first-layout check
                // stays open until this point is reached.
                isFirstSetPrice = false;
                long startPrice = centerPrice;

                // Lower bound for a displayed price. With ticksize 0.01, a row stepped down from
                // 0.01 to 0 is blanked; with ticksize 0, only negative prices are blanked.
                decimal newMin = ticksize;
                decimal newMax = decimal.MaxValue;

                string str_new_price = "";
                int jump = 0;
                string trade_price = QuoteService.TCoreConvertToDisplay(Symbol, startPrice);

                if (view.nGridDataCount % 2 == 0)
                {
                    jump = view.nGridDataCount / 2;
                }
                else
                {
                    jump = (view.nGridDataCount + 1) / 2 ;
                }
                // Zero-based centre row. 24 rows give 12 - 1 = 11; 21 rows give (21 + 1) / 2 - 1 =
                // 10, the exact middle of rows 0 to 20.
                jump--;


                decimal confirm_price = startPrice / 10000000000M;
                if (jump > 0)
                {
                    int delta = 0;

                    QuoteDataGridItemsSource[jump].Price = Util.ConvertToDisplay2(symbol, startPrice, true, digit_len);
                    QuoteDataGridItemsSource[jump].PriceLong = startPrice;

                    long newPrice = startPrice;
                    // Each step goes through the cached GetUpPrice, one tick at a time, starting
                    // from the centre.
                    for (int i = jump - 1; i >= 0; i--)
                    {
                        delta++;
                        newPrice = GetUpPrice(symbol, newPrice);
                        str_new_price = Util.ConvertToDisplay2(symbol, newPrice, true, digit_len);

                        decimal real_price = newPrice / 10000000000M;

                        // Out-of-range rows get an empty Price and a PriceLong of long.MinValue.
                        // The repaint then finds no volume for them and the title checks skip
                        // them.
                        if (real_price == (decimal)long.MinValue || (newMax != (decimal)long.MinValue && real_price > newMax) || (newMin != (decimal)long.MinValue && real_price < newMin))
                        {
                            QuoteDataGridItemsSource[i].Price = "";
                            QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Price = str_new_price;
                            QuoteDataGridItemsSource[i].PriceLong = newPrice;
                        }

                    }

                    newPrice = startPrice;
                    // Below the centre, each row steps one tick down from the row above it.
                    for (int i = jump + 1; i <= max_item_size - 1; i++)
                    {
                        delta++;
                        newPrice = GetDownPrice(symbol, newPrice);
                        str_new_price = Util.ConvertToDisplay2(symbol, newPrice, true, digit_len);

                        decimal real_price = newPrice / 10000000000M;

                        if (real_price == (decimal)long.MinValue || (newMax != (decimal)long.MinValue && real_price > newMax) || (newMin != (decimal)long.MinValue && real_price < newMin))
                        {
                            QuoteDataGridItemsSource[i].Price = "";
                            QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Price = str_new_price;
                            QuoteDataGridItemsSource[i].PriceLong = newPrice;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Repaints volume, bar widths, colours, strategy titles and OCO marks on every row. The
        /// parameters are only checked for null; the volume lookups use the AskPriceVolume and
        /// BidPriceVolume fields.
        /// </summary>
        public void UpdateBidAskList_Color(string symbol, ConcurrentDictionary<long, int> askPriceVolume, ConcurrentDictionary<long, int> bidPriceVolume)
        {
            try
            {
                if (askPriceVolume == null || bidPriceVolume == null)
                {
                    for (int rowCountIndex = 0; rowCountIndex < QuoteDataGridItemsSource.Count() - 1; rowCountIndex++)
                    {
                        QuoteDataGridItemsSource[rowCountIndex].Bid = "";
                        QuoteDataGridItemsSource[rowCountIndex].Ask = "";
                        QuoteDataGridItemsSource[rowCountIndex].WidthBid1 = new GridLength(0, GridUnitType.Star);
                        QuoteDataGridItemsSource[rowCountIndex].WidthBid2 = new GridLength(1, GridUnitType.Star);
                        QuoteDataGridItemsSource[rowCountIndex].WidthAsk1 = new GridLength(0, GridUnitType.Star);
                        QuoteDataGridItemsSource[rowCountIndex].WidthAsk2 = new GridLength(1, GridUnitType.Star);

                        QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkBid = Visibility.Collapsed;
                        QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkAsk = Visibility.Collapsed;
                    }
                    return;
                }
                long newPriceLong = 0L;

                // Each row is handled inside its own try, so one failing row is logged and the
                // remaining rows still repaint.
                for (int rowCountIndex = 0; rowCountIndex <= QuoteDataGridItemsSource.Count() - 1; rowCountIndex++)
                {
                    try
                    {
                        QuoteDataGridItemsSource[rowCountIndex].Bid = "";
                        QuoteDataGridItemsSource[rowCountIndex].Ask = "";

                        QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkBid = Visibility.Collapsed;
                        QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkAsk = Visibility.Collapsed;

                        newPriceLong = QuoteDataGridItemsSource[rowCountIndex].PriceLong;

                        if (rowCountIndex > 0)
                        {
                            GetUpPrice(Symbol, newPriceLong);
                        }
                        if (rowCountIndex < QuoteDataGridItemsSource.Count() - 1)
                        {
                            GetDownPrice(Symbol, newPriceLong);
                        }

                        // A row with no volume at its price gets an empty bar: 0* filled against
                        // 1* empty.
                        if (!BidPriceVolume.ContainsKey(newPriceLong))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].WidthBid1 = new GridLength(0, GridUnitType.Star);
                            QuoteDataGridItemsSource[rowCountIndex].WidthBid2 = new GridLength(1, GridUnitType.Star);
                        }

                        if (!AskPriceVolume.ContainsKey(newPriceLong))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].WidthAsk1 = new GridLength(0, GridUnitType.Star);
                            QuoteDataGridItemsSource[rowCountIndex].WidthAsk2 = new GridLength(1, GridUnitType.Star);
                        }

                        string strQuotePriceText = QuoteDataGridItemsSource[rowCountIndex].Price;

                        int iQty;
                        double percent;
                        // Bar width is the row's share of the side maximum, capped at 1. Example:
                        // 50 against a BidVolumeMax of 200 gives 0.25* filled and 0.75* empty.
                        if (BidPriceVolume.TryGetValue(newPriceLong, out iQty))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].Bid = iQty.ToString();
                            if (BidVolumeMax > 0)
                            {
                                percent = (double)iQty / (double)BidVolumeMax;
                                if (percent > 1)
                                {
                                    percent = 1;
                                }

                                QuoteDataGridItemsSource[rowCountIndex].WidthBid1 = new GridLength(percent, GridUnitType.Star);
                                QuoteDataGridItemsSource[rowCountIndex].WidthBid2 = new GridLength(1 - percent, GridUnitType.Star);
                            }
                        }


                        if (AskPriceVolume.TryGetValue(newPriceLong, out iQty))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].Ask = iQty.ToString();
                            if (AskVolumeMax > 0)
                            {
                                percent = (double)iQty / (double)AskVolumeMax;
                                if (percent > 1)
                                {
                                    percent = 1;
                                }
                                QuoteDataGridItemsSource[rowCountIndex].WidthAsk1 = new GridLength(percent, GridUnitType.Star);
                                QuoteDataGridItemsSource[rowCountIndex].WidthAsk2 = new GridLength(1 - percent, GridUnitType.Star);
                            }
                        }

                        // Background 43 marks the trade-price row and 42 the other rows. Rows
                        // holding own orders keep the background set elsewhere.
                        if (QuoteDataGridItemsSource[rowCountIndex].PriceLong == tradingPrice)
                        {
                            if (string.IsNullOrEmpty(QuoteDataGridItemsSource[rowCountIndex].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[rowCountIndex].Sell))
                            {
                                QuoteDataGridItemsSource[rowCountIndex].Color_OrderBack = 43;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(QuoteDataGridItemsSource[rowCountIndex].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[rowCountIndex].Sell))
                            {
                                QuoteDataGridItemsSource[rowCountIndex].Color_OrderBack = 42;
                            }

                        }

                        // Fixed column colour codes are reset on every pass. The highlight steps
                        // below then override the price colour or add the high and low markers.
                        QuoteDataGridItemsSource[rowCountIndex].Color_Bid = 3;
                        QuoteDataGridItemsSource[rowCountIndex].Color_Ask = 1;
                        QuoteDataGridItemsSource[rowCountIndex].Color_TAsk = 18;
                        QuoteDataGridItemsSource[rowCountIndex].Color_TBid = 19;
                        QuoteDataGridItemsSource[rowCountIndex].Color_Price = 16;

                        QuoteDataGridItemsSource[rowCountIndex].Color_Up2 = 0;
                        QuoteDataGridItemsSource[rowCountIndex].Color_Down2 = 0;
                        // The trade row takes precedence. A row matching the high or low display
                        // string is marked only if it is not the trade row and EnableShowHighLow
                        // is on.
                        if (QuoteDataGridItemsSource[rowCountIndex].PriceLong == tradingPrice && QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue)
                        {
                            QuoteDataGridItemsSource[rowCountIndex].Color_Price = 2;
                        }
                        else if (QuoteDataGridItemsSource[rowCountIndex].Price == strHighPrice && QuoteDataGridItemsSource[rowCountIndex].Price != "")
                        {
                            if (EnableShowHighLow == true)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].Color_Up2 = 91;
                            }
                        }
                        else if (QuoteDataGridItemsSource[rowCountIndex].Price == strLowPrice && QuoteDataGridItemsSource[rowCountIndex].Price != "")
                        {
                            if (EnableShowHighLow == true)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].Color_Down2 = 92;
                            }
                        }

                        // Under "Sm" and "Sl", rows above the trading price show the buy title and
                        // rows below show the sell title. Rows without a price and the trade row
                        // itself show neither.
                        if (InStrategy == "Sm")
                        {
                            if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong > tradingPrice)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Visible;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Collapsed;
                            }

                            if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong < tradingPrice)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Visible;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Collapsed;
                            QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Collapsed;
                        }

                        if (InStrategy == "Sl")
                        {
                            if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong > tradingPrice)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Visible;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Collapsed;
                            }

                            if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong < tradingPrice)
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Visible;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Collapsed;
                            QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Collapsed;
                        }

                        // OCO marks are matched on the row's display text against the view's
                        // lists, so list entries must use the same formatting as the row prices.
                        if (view.list_oco_price_buy.Contains(QuoteDataGridItemsSource[rowCountIndex].Price))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkBid = Visibility.Visible;
                        }

                        if (view.list_oco_price_sell.Contains(QuoteDataGridItemsSource[rowCountIndex].Price))
                        {
                            QuoteDataGridItemsSource[rowCountIndex].VisibilityOCOMarkAsk = Visibility.Visible;
                        }
                    }
                    catch (Exception e)
                    {
                        CommonLogs.Error(this, e);
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Repeats only the "Sm" and "Sl" title logic of the repaint. Titles can then follow a
        /// change of InStrategy without waiting for a quote.
        /// </summary>
        public void ShowSmSlTitle()
        {
            for (int rowCountIndex = 0; rowCountIndex <= QuoteDataGridItemsSource.Count() - 1; rowCountIndex++)
            {
                if (InStrategy == "Sm")
                {
                    if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong > tradingPrice)
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Visible;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Collapsed;
                    }

                    if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong < tradingPrice)
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Visible;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Collapsed;
                    }
                }
                else
                {
                    QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleBuy = Visibility.Collapsed;
                    QuoteDataGridItemsSource[rowCountIndex].VisibilitySmTitleSell = Visibility.Collapsed;
                }

                if (InStrategy == "Sl")
                {
                    if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong > tradingPrice)
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Visible;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Collapsed;
                    }

                    if (QuoteDataGridItemsSource[rowCountIndex].PriceLong != long.MinValue && QuoteDataGridItemsSource[rowCountIndex].PriceLong < tradingPrice)
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Visible;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Collapsed;
                    }
                }
                else
                {
                    QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleBuy = Visibility.Collapsed;
                    QuoteDataGridItemsSource[rowCountIndex].VisibilitySlTitleSell = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Subscribes quotes for the current symbol and reports the symbol as a statistics action.
        /// It then derives the tick size and its number of decimals.
        /// </summary>
        public void SubSymbol()
        {
            if (SymbolInfo != null)
            {
                QuoteService.SubSymbol(SymbolInfo.Symbol);
                SendStatisticsData(SymbolInfo.Symbol);
            }

            string strTickSize = SymbolInfo != null ? Util.GetSingleInstrumentInfo("2", SymbolInfo.Symbol) : "";
            digit_len = -1;
            ticksize = 0;
            // digit_len counts the digits after the point of the parsed tick. "0.05" gives 4 - 1 -
            // 1 = 2 and "1" gives 0. A tick that does not parse leaves digit_len at -1 and
            // ticksize at 0.
            if (decimal.TryParse(strTickSize, out ticksize))
            {
                string strTick = ticksize.ToString();
                if (strTick.IndexOf('.') > 0)
                {
                    digit_len = strTick.Length - strTick.IndexOf('.') - 1;
                }
                else
                {
                    digit_len = 0;
                }
            }
        }

        public void UnSubSymbol()
        {
            if (SymbolInfo != null)
            {
                QuoteService.UnSubSymbol(SymbolInfo.Symbol);
            }
        }

        /// <summary>
        /// Moves a scaled price up by jump ticks and caches the result in the static dictionary. A
        /// missing price (long.MinValue) gives 0. A failure is logged and returns the input
        /// unchanged, so callers cannot distinguish that case from a jump of 0.
        /// </summary>
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return 0L;
                }

                // Example key: "X,1005000000000,2" for price 100.5 moved 2 ticks on symbol X.
                // Repeated layouts of the same rows then avoid calls into Util.
                string key = symbol + "," + price.ToString() + "," + jump.ToString();
                long cachedPrice;
                if (dict_upPrice.TryGetValue(key, out cachedPrice))
                {
                    return cachedPrice;
                }

                // The price is unscaled, stepped one tick per loop pass through
                // Util.GetPriceByTick, and scaled back. A jump of 0 returns the same price.
                decimal realPrice = price / 10000000000M;
                for (int i = 1; i <= jump; i++)
                {
                    realPrice = Util.GetPriceByTick(symbol, realPrice, 1);
                }
                long newPrice = (long)(realPrice * 10000000000M);
                dict_upPrice[key] = newPrice;
                return newPrice;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
            return price;
        }

        /// <summary>
        /// Mirror of GetUpPrice using direction -1 and its own cache. It has the same 0 result for
        /// a missing price and the same fallback to the input price on failure.
        /// </summary>
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return 0L;
                }

                string key = symbol + "," + price.ToString() + "," + jump.ToString();
                long cachedPrice;
                if (dict_downPrice.TryGetValue(key, out cachedPrice))
                {
                    return cachedPrice;
                }

                decimal realPrice = price / 10000000000M;
                for (int i = 1; i <= jump; i++)
                {
                    realPrice = Util.GetPriceByTick(symbol, realPrice, -1);
                }
                long newPrice = (long)(realPrice * 10000000000M);
                dict_downPrice[key] = newPrice;
                return newPrice;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
            return price;
        }

        /// <summary>
        /// Only a positive parsed tick size is cached. A missing or zero tick returns 0 and is
        /// looked up again on the next call, and callers test for a value above 0 before using it.
        /// </summary>
        public static decimal GetTickSize(string symbol)
        {
            decimal tickSize = 0;
            decimal cachedTickSize;
            if (dict_symbol_ticksize.TryGetValue(symbol, out cachedTickSize))
            {
                return cachedTickSize;
            }

            Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(symbol);
            decimal parsedTickSize = 0;
            if (decimal.TryParse(instrumentInfo.TickSize, out parsedTickSize) && parsedTickSize > 0)
            {
                tickSize = parsedTickSize;
                dict_symbol_ticksize[symbol] = tickSize;
            }
            return tickSize;
        }

        public void GetBidAskMaxMinPrice()
        {
        }

        /// <summary>
        /// Reacts to three topics. APPLAYOUTSAVE stores the current symbol under "Symbol_" plus the
        /// view's start id. "CombatFlash" toggles a feature flag, where lParam 1 means on.
        /// APP_SELECT_SYMBOL applies a symbol picked elsewhere when the view follows the shared
        /// selection.
        /// </summary>
        private void QuoteService_OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "APPLAYOUTSAVE")
            {
                if (!string.IsNullOrEmpty(CombatFlashView.start_id))
                {
                    Util.WriteString("CombatFlash", "Symbol_" + CombatFlashView.start_id, Symbol, CombatFlashView.user_setting_file, "utf-8");
                }
            }
            else if (strTopic == "CombatFlash")
            {
                switch (strParam)
                {
                    case "EnableCloseAllPosition":
                        EnableCloseAllPosition = (lParam == 1);
                        break;
                    case "EnableDoubleClickToOrder":
                        EnableDoubleClickToOrder = (lParam == 1);
                        break;
                    case "EnableMouseMoveInLockPrice":
                        EnableMouseMoveInLockPrice = (lParam == 1);
                        break;
                }
            }
            else if (strTopic == "APP_SELECT_SYMBOL" && view.SyncSymbol)
            {
                string dropSymbol = strParam;
                if (!string.IsNullOrEmpty(dropSymbol))
                {
                    SymbolInfoBase symbolInfo = CombatFlashModule.SymbolInfoService.GetSymbolInfo(dropSymbol);
                    if (symbolInfo != null)
                    {
                        // IsResetData is cleared before the symbol is applied. ResetData returns
                        // early while that flag is true, so clearing it lets the new symbol
                        // rebuild the rows.
                        view.IsResetData = false;
                        view.DoApplySymbol(symbolInfo);
                    }
                    else
                    {
                        CommonLogs.Debug(this, "[QuoteService_OnSetTopic] symbolInfo is null");
                    }
                }
            }
        }

        /// <summary>
        /// Cell styles belong to UI objects, so the swap is queued on the view's dispatcher.
        /// </summary>
        public void UpdateShowBidAskBar()
        {
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (EnableShowBidAskBar)
                {
                    view.column1.CellStyle = view.Resources["CellStyleBid"] as Style;
                    view.column3.CellStyle = view.Resources["CellStyleAsk"] as Style;
                }
                else
                {
                    view.column1.CellStyle = view.Resources["CellStyleBid_NoBar"] as Style;
                    view.column3.CellStyle = view.Resources["CellStyleAsk_NoBar"] as Style;
                }
            }));
        }

        /// <summary>
        /// Moves the centre by view.WheelScrollLine ticks: down for a negative nCount, up for a
        /// positive one, and only a rebuild at the same centre for zero. It returns false only when
        /// there is no symbol or centre yet.
        /// </summary>
        public bool ScrollDataGrid(int nCount = 0)
        {
            try
            {
                if (Symbol == "" || OrderService == null || nCenterPrice == long.MinValue) return false;

                decimal newMin = ticksize;
                decimal newMax = decimal.MaxValue;

                int jump = 0;
                long tickSize = (long)(ticksize * 10000000000M);
                long max_price = long.MaxValue;

                if (view.nGridDataCount % 2 == 0)
                {
                    jump = view.nGridDataCount / 2;
                }
                else
                {
                    jump = (view.nGridDataCount + 1) / 2;
                }
                jump--;

                decimal promiseMin = nCenterPrice / 10000000000M;
                if (nCount < 0)
                {
                    // Scrolling down is allowed only while the centre is above one tick. Example:
                    // tick 0.5 with centre 1.0 scrolled 3 ticks down would give -0.5, and the
                    // clamp below puts the centre at 0.5 instead.
                    if (promiseMin > newMin || newMin == (decimal)long.MinValue)
                    {
                        view.m_nCenter -= view.WheelScrollLine;

                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, view.WheelScrollLine);
                        if (tickSize >= 0L && nCenterPrice < tickSize)
                        {
                            nCenterPrice = tickSize;
                        }

                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                    }
                }
                else if (nCount > 0)
                {
                    if (promiseMin < newMax || newMax == (decimal)long.MinValue)
                    {
                        // m_nCenter moves by the same number of lines as the price. The quote
                        // handler later uses that offset to keep the trading price on the scrolled
                        // row.
                        view.m_nCenter += view.WheelScrollLine;

                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, view.WheelScrollLine);
                        if (max_price >= 0L && nCenterPrice > max_price)
                        {
                            nCenterPrice = max_price;
                        }

                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                    }
                }
                else
                {
                    UpdateListPriceUnit(nCenterPrice, this.Symbol);
                }

                // The rows now hold new prices, so depth, own orders and totals are repainted to
                // match.
                UpdateBidAskList_Color(this.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                UpdateBidAskQty();
                UpdateBidAskTotalQty();

                return true;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
            // A failure is logged and still reports true to the caller.
            return true;
        }

        /// <summary>
        /// Re-sizes the row list to fit the grid and seeds the row prices around view.m_price. It
        /// runs at most once until view.IsResetData is cleared again; the APP_SELECT_SYMBOL handler
        /// clears it before applying a symbol.
        /// </summary>
        public void ResetData()
        {
            if (view.IsResetData)
            {
                return;
            }
            view.IsResetData = true;

            ClearDataGrid();

            // Row count from the grid height after one row and 2 pixels are taken off. Height 500
            // with 20-pixel rows gives 478 / 20 = 23.9, so 23 + 1 = 24 rows; an exact fit such as
            // 480 gives 24 rows with no extra.
            if (((view.myDataGrid.ActualHeight - view.m_rowHeight - 2) % view.m_rowHeight) == (0.0))
            {
                view.nGridDataCount = (int)((view.myDataGrid.ActualHeight - view.m_rowHeight - 2.0) / (view.m_rowHeight));
            }
            else
            {
                view.nGridDataCount = (int)((view.myDataGrid.ActualHeight - view.m_rowHeight - 2.0) / (view.m_rowHeight)) + 1;
            }
            // The centre row is the half count, rounded up: 24 rows give 12 and 21 rows give 11.
            if (view.nGridDataCount % 2 == 0)
            {
                view.m_nCenter = view.nGridDataCount / 2;
            }
            else
            {
                view.m_nCenter = (view.nGridDataCount + 1) / 2;
            }

            view.nGridDataCount_old = view.nGridDataCount;

            itemSourceReady = false;
            // The grid is detached first so it does not track the collection while rows are added
            // and removed. A later dispatcher call reattaches it.
            view.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    view.myDataGrid.ItemsSource = null;
                }));

            // The rows are rebuilt on a background thread. Additions run on the dispatcher when
            // this thread does not own it, queued at ContextIdle ahead of the reattach queued
            // later at the same priority.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Seed centre index. Row i is placed position - i ticks from m_price, so the
                    // upper rows get higher prices; with 24 rows, row 9 is 3 ticks above.
                    int position = view.nGridDataCount / 2;

                    long nCenterPriceTemp = (long)(view.m_price * 10000000000M);

                    int rows = QuoteDataGridItemsSource.Count;

                    if (SymbolInfo != null && SymbolInfo.Symbol.Contains("2.8"))
                    {
                        CommonLogs.Debug(this, "[ResetData] 2.8 start");
                    }

                    for (int i = 0; i < view.nGridDataCount; i++)
                    {
                        // Missing rows are created with the font size and an optional seed price.
                        // Existing rows only get their Price text rewritten.
                        if (i > (rows - 1))
                        {
                            QuoteDataViewModel myData = new QuoteDataViewModel();
                            myData.Symbol = Symbol;
                            myData.Price = "";
                            myData.PriceLong = 0;
                            myData.Font_Size = CombatFlashView.m_fontSize;

                            // Seed prices need a positive m_price. A stepped price that is not
                            // above 0 leaves the row blank.
                            if (view.m_price > 0)
                            {
                                int interval = position - i;
                                if (interval == 0)
                                {
                                    myData.Price = view.m_price.ToString();
                                }
                                else
                                {
                                    decimal priceInit = Util.GetPriceByTick(this.Symbol, view.m_price, interval);
                                    if (priceInit > 0)
                                    {
                                        myData.Price = priceInit.ToString();
                                    }
                                }
                            }

                            if (view.Dispatcher.CheckAccess())
                            {
                                QuoteDataGridItemsSource.Add(myData);
                            }
                            else
                            {
                                view.Dispatcher.BeginInvoke(
                                    DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        QuoteDataGridItemsSource.Add(myData);
                                    }));
                            }
                        }
                        else
                        {
                            if (view.m_price > 0)
                            {
                                int interval = position - i;
                                if (interval == 0)
                                {
                                    QuoteDataGridItemsSource[i].Price = view.m_price.ToString();
                                }
                                else
                                {
                                    decimal priceInit = Util.GetPriceByTick(this.Symbol, view.m_price, interval);
                                    if (priceInit > 0)
                                    {
                                        QuoteDataGridItemsSource[i].Price = priceInit.ToString();
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // Surplus rows are trimmed from the end when the grid has shrunk.
                        while (QuoteDataGridItemsSource.Count > view.nGridDataCount)
                        {
                            QuoteDataGridItemsSource.Remove(QuoteDataGridItemsSource.Last());
                        }
                    }
                    catch (Exception e)
                    {
                        CommonLogs.Error(this, e);
                    }

                    // The reattach and the itemSourceReady step run at ContextIdle, in queue
                    // order. The cell styles run at ApplicationIdle, a lower priority.
                    view.Dispatcher.BeginInvoke(
                        DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                view.myDataGrid.ItemsSource = QuoteDataGridItemsSource;
                                view.AlreadyResetData = true;
                            }
                            catch (Exception e)
                            {
                                CommonLogs.Error(this, e);
                            }
                        }));

                    view.Dispatcher.BeginInvoke(
                        DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                view.column0.CellStyle = view.Resources["CellStyleReportBuy"] as Style;
                                if (EnableShowBidAskBar)
                                {
                                    view.column1.CellStyle = view.Resources["CellStyleBid"] as Style;
                                    view.column3.CellStyle = view.Resources["CellStyleAsk"] as Style;
                                }
                                else
                                {
                                    view.column1.CellStyle = view.Resources["CellStyleBid_NoBar"] as Style;
                                    view.column3.CellStyle = view.Resources["CellStyleAsk_NoBar"] as Style;
                                }
                                view.column2.CellStyle = view.Resources["CellStylePrice"] as Style;
                                view.column4.CellStyle = view.Resources["CellStyleReportSell"] as Style;
                            }
                            catch (Exception e)
                            {
                                CommonLogs.Error(this, e);
                            }
                        }));

                    view.Dispatcher.BeginInvoke(
                        DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            itemSourceReady = true;
                        }));
                }
                catch(Exception e)
                {
                    CommonLogs.Error(this, e);
                }
            })).Start();
        }

        /// <summary>
        /// Blanks the rows and reopens the first-layout gate, so the next quote lays the ladder out
        /// again. Report maps and prices are not touched here.
        /// </summary>
        public void ClearDataGrid()
        {
            try
            {

                if (QuoteDataGridItemsSource != null)
                {
                    if (SymbolInfo != null && SymbolInfo.Symbol.Contains("2.8"))
                    {
                        CommonLogs.Debug(this, "[ClearDataGrid] 2.8 start");
                    }

                    for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                    {
                        QuoteDataGridItemsSource[i].Symbol = "";
                        QuoteDataGridItemsSource[i].Price = "";
                        QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                        QuoteDataGridItemsSource[i].BuyReport = "";
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].SellReport = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = 0;
                    }
                }
                isFirstQuote = true;
                isFirstSetPrice = true;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Which HOT form the last ConvertFromHOT call saw: 0 none, 1 HOT, 2 HOT2. ConvertToHOT
        /// relies on this value.
        /// </summary>
        private int IsHOT;
        /// <summary>
        /// When the fifth dot-separated segment is "HOT" or "HOT2", the symbol is replaced by the
        /// instrument's HotMonth or HotMonth2. Any other symbol comes back unchanged. Failures are
        /// logged and return the input.
        /// </summary>
        public string ConvertFromHOT(string strSymbol)
        {
            string hotSymbol = strSymbol;
            try
            {
                IsHOT = 0;
                string[] symbolList = strSymbol.Split('.');
                if (symbolList.Length > 4)
                {
                    if (symbolList[4] == "HOT")
                    {
                        IsHOT = 1;
                        hotSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth;
                    }
                    else if (symbolList[4] == "HOT2")
                    {
                        IsHOT = 2;
                        hotSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                    }
                }

            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
            return hotSymbol;
        }

        /// <summary>
        /// Reverses the last ConvertFromHOT by replacing the fifth segment with ".HOT" or ".HOT2".
        /// It depends on IsHOT, so it must follow a ConvertFromHOT call on the matching symbol.
        /// </summary>
        public string ConvertToHOT(string strSymbol)
        {
            string hotSymbol = strSymbol;
            if (IsHOT > 0)
            {
                string[] symbolList = hotSymbol.Split('.');

                if (symbolList.Length > 4)
                {

                    string pattern = symbolList[4];

                    if (IsHOT == 1)
                    {
                        hotSymbol = hotSymbol.Replace("." + pattern, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        hotSymbol = hotSymbol.Replace("." + pattern, ".HOT2");
                    }
                }
            }
            return hotSymbol;
        }

        public void ChangeTradingPrice()
        {
            int item = view.nGridDataCount / 2;
        }

        /// <summary>
        /// With an explicit price, the ladder is rebuilt around it only if it differs from the
        /// current centre. Without one, m_nCenter returns to the middle row and the ladder is
        /// rebuilt around the trading price if that moved.
        /// </summary>
        public void ToLastPrice(long centerPrice = long.MinValue)
        {
            try
            {
                if (centerPrice != long.MinValue)
                {
                    if (nCenterPrice != centerPrice)
                    {
                        nCenterPrice = centerPrice;
                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                        UpdateBidAskList_Color(this.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                        UpdateBidAskQty();
                        UpdateBidAskTotalQty();
                    }
                }
                else
                {
                    if (view.nGridDataCount % 2 == 0)
                    {
                        view.m_nCenter = view.nGridDataCount / 2;
                    }
                    else
                    {
                        view.m_nCenter = (view.nGridDataCount + 1) / 2;
                    }
                    if (nCenterPrice != tradingPrice)
                    {
                        nCenterPrice = tradingPrice;
                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                        UpdateBidAskList_Color(this.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                        UpdateBidAskQty();
                        UpdateBidAskTotalQty();
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Rebuilds both order-type matrices. Entries look like "LIMIT:ROD,IOC;MARKET:IOC;", which
        /// gives LIMIT → [ROD, IOC] and MARKET → [IOC], and empty entries between semicolons are
        /// skipped. Each non-empty entry must contain a colon.
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            dict_orderTypeMatrix.Clear();
            dict_orderTypeMatrix_synthetic.Clear();

            if (SelectTradingAccount == null)
            {
                return;
            }
            if (SymbolInfo == null)
            {
                return;
            }

            string matrix = AccountService.GetTimeInForce(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, this.Symbol, 0);
            this.CommonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid=" + this.SelectTradingAccount.BrokerId + " account=" + this.SelectTradingAccount.AccountId + " symbol=" + this.Symbol + " result=" + matrix);
            string[] entries = matrix.Split(
            new char[]
            {
                ';'
            });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (entry != string.Empty)
                {
                    string[] typeAndTifs = entry.Split(
                    new char[]
                    {
                        ':'
                    });
                    List<string> timesInForce = typeAndTifs[1].Split(
                    new char[]
                    {
                        ','
                    }).ToList<string>();
                    dict_orderTypeMatrix[typeAndTifs[0]] = timesInForce;
                }
            }
            // Same parse for the synthetic matrix, requested with a last argument of 1 instead of
            // 0.
            string syntheticMatrix = this.AccountService.GetTimeInForce(this.SelectTradingAccount.BrokerId, this.SelectTradingAccount.AccountId, this.Symbol, 1);
            this.CommonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix synthetic=1 brokerid=" + this.SelectTradingAccount.BrokerId + " account=" + this.SelectTradingAccount.AccountId + " symbol=" + this.Symbol + " result=" + syntheticMatrix);
            entries = syntheticMatrix.Split(
            new char[]
            {
                ';'
            });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (entry != string.Empty)
                {
                    string[] typeAndTifs = entry.Split(
                    new char[]
                    {
                        ':'
                    });
                    List<string> timesInForce = typeAndTifs[1].Split(
                    new char[]
                    {
                        ','
                    }).ToList<string>();
                    dict_orderTypeMatrix_synthetic[typeAndTifs[0]] = timesInForce;
                }
            }
        }


        /// <summary>
        /// Builds and sends one order from a ladder click. OrderType selects the kind: 1 market, 2
        /// limit, 3 stop, 4 stop-limit, 7 MIT, 8 LIT and 25 for the cast enum value. Depending on
        /// EnableSP, EnableSL and EnableTS it also builds opposite-side children. Under "Om", MIT
        /// and LIT entries are held for SendOCO instead of being sent.
        /// </summary>
        public void NewOrder(int OrderType, int side, string price = "0", bool isMarketBuySell = false)
        {
        try
        {
            CommonLogs.Debug(this, "[NewOrder] OrderType=" + OrderType.ToString() + " side=" + side.ToString() + " price=" + price 
                + " isMarketBuySell=" + isMarketBuySell
                + " VisibilityDayTrade=" + VisibilityDayTrade + " EnableDayTrade=" + EnableDayTrade);
            if (SelectTradingAccount == null)
            {
                return;
            }
            // An empty price aborts before any order is built. The default "0" passes this check.
            if (string.IsNullOrEmpty(price))
            {
                return;
            }
            OrderData od = new OrderData();
            od.BrokerId = SelectTradingAccount.BrokerId;
            od.AccountId = SelectTradingAccount.AccountId;
            // Orders go out with the HOT-converted symbol. The symbol type comes from the "TC.S",
            // "TC.F" or "TC.O" prefix; any other prefix leaves the OrderData default.
            od.Symbol = ConvertFromHOT(this.Symbol);
            if (od.Symbol.StartsWith("TC.S"))
            {
                od.SymbolType = SymbolType.Stock;
            }
            else if (od.Symbol.StartsWith("TC.F"))
            {
                od.SymbolType = SymbolType.StockFuture;
            }
            else if (od.Symbol.StartsWith("TC.O"))
            {
                od.SymbolType = SymbolType.StockOption;
            }
            od.OrderQty = Qty;
            od.BSType = ((side == 1) ? BSType.Buy : BSType.Sell);
            // Day trade is flagged only when its option is visible, as UpdateSkill sets for
            // non-option symbols, and the user enabled it.
            if (VisibilityDayTrade == Visibility.Visible && EnableDayTrade)
            {
                od.DayTrade = 1;
            }
            else
            {
                od.DayTrade = 0;
            }
            // list and timeinforce are shared by every step below. When a matrix key is missing,
            // list keeps what an earlier step assigned.
            List<string> list = new List<string>();
            string timeinforce = "";
            switch (OrderType)
            {
                //市價委託
                case 1:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Market;
                        od.Price = 0L;
                        // The first listed time-in-force for MARKET is used, with IOC when the
                        // account returned no MARKET entry.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            timeinforce = dict_orderTypeMatrix["MARKET"][0];
                        }
                        else
                        {
                            timeinforce = "IOC";
                        }
                        break;
                    }
                //限價委託
                case 2:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        od.DisplayPrice = price;
                        // A limit order sends the clicked price as DisplayPrice and uses the first
                        // LIMIT time-in-force, or ROD when none is listed.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            timeinforce = dict_orderTypeMatrix["LIMIT"][0];
                        }
                        else
                        {
                            timeinforce = "ROD";
                        }
                        break;
                    }
                //停損市價
                case 3:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Stop;
                        od.StopPrice = price;
                        if (StopType == 1)
                        {
                            od.ExtCommands = "SyntheticOrderType=25";
                        }

                        if (dict_orderTypeMatrix.ContainsKey("STOP"))
                        {
                            list = dict_orderTypeMatrix["STOP"];
                        }
                        // The first of ROD, IOC, FOK that the STOP list allows is chosen. If none
                        // is allowed, no order and no children are sent.
                        if (list.Contains("ROD"))
                        {
                            timeinforce = "ROD";
                        }
                        else if (list.Contains("IOC"))
                        {
                            timeinforce = "IOC";
                        }
                        else if (list.Contains("FOK"))
                        {
                            timeinforce = "FOK";
                        }
                        else
                        {
                            return;
                        }
                        break;
                    }
                //停損限價
                case 4:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.StopLimit;
                        od.StopPrice = price;
                        // The limit is StopLimitTick ticks beyond the stop: up for a buy and down
                        // for a sell. Example: buy stop 100.0 with tick 0.5 and StopLimitTick 2
                        // gives a limit of 101.0.
                        int tick = this.StopLimitTick;
                        long ltemp = Util.ConvertToTrade(this.Symbol, price);
                        if (od.BSType == BSType.Buy)
                        {
                            ltemp = this.GetUpPrice(this.Symbol, ltemp, tick);
                        }
                        else if (od.BSType == BSType.Sell)
                        {
                            ltemp = this.GetDownPrice(this.Symbol, ltemp, tick);
                        }
                        String sLPrice = QuoteService.TCoreConvertToDisplay(this.Symbol, ltemp);
                        od.DisplayPrice = sLPrice;
                        if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                        {
                            list = dict_orderTypeMatrix["STPLMT"];
                        }
                        if (list.Contains("ROD"))
                        {
                            timeinforce = "ROD";
                        }
                        else if (list.Contains("IOC"))
                        {
                            timeinforce = "IOC";
                        }
                        else if (list.Contains("FOK"))
                        {
                            timeinforce = "FOK";
                        }
                        else
                        {
                            return;
                        }
                        break;
                    }
                case 7:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;

                        // OCOCancelOrderOption 1 selects Synthetic 101 and any other value selects
                        // 1. The same rule is repeated for every conditional child below.
                        if (OCOCancelOrderOption == 1)
                        {
                            od.Synthetic = 101;
                        }
                        else
                        {
                            od.Synthetic = 1;
                        }

                        od.TouchPrice = price;

                        // The MIT trigger is the clicked price, with TouchField 1 and
                        // TouchCondition 0.
                        od.TouchField = 1;
                        od.TouchCondition = 0;

                        if (InStrategy == "Tm")
                        {
                            if (TrailingType == 1)
                            {
                                od.ExtCommands = "SyntheticOrderType=25";
                            }
                        }
                        else if (InStrategy == "Om")
                        {
                            if (OCOType == 1)
                            {
                                od.ExtCommands = "SyntheticOrderType=25";
                            }
                        }

                        if (dict_orderTypeMatrix_synthetic.ContainsKey("MIT"))
                        {
                            timeinforce = dict_orderTypeMatrix_synthetic["MIT"][0];
                        }
                        else
                        {
                            timeinforce = "IOC";
                        }
                        break;
                    }
                case 8:
                    {
                        od.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIT;

                        if (OCOCancelOrderOption == 1)
                        {
                            od.Synthetic = 101;
                        }
                        else
                        {
                            od.Synthetic = 1;
                        }

                        od.TouchPrice = price;

                        od.TouchField = 1;
                        od.TouchCondition = 0;

                        // The LIT limit sits tick1 ticks beyond the touch price. The offset is
                        // TrailingTick under "Tm", OCOTick under "Om" and 1 otherwise.
                        int tick1 = 1;
                        if (InStrategy == "Tm")
                        {
                            tick1 = this.TrailingTick;
                        }
                        else if (InStrategy == "Om")
                        {
                            tick1 = this.OCOTick;
                        }

                        long ltemp = Util.ConvertToTrade(this.Symbol, price);
                        if (od.BSType == BSType.Buy)
                        {
                            ltemp = this.GetUpPrice(this.Symbol, ltemp, tick1);
                        }
                        else if (od.BSType == BSType.Sell)
                        {
                            ltemp = this.GetDownPrice(this.Symbol, ltemp, tick1);
                        }
                        String sLPrice = QuoteService.TCoreConvertToDisplay(this.Symbol, ltemp);
                        od.DisplayPrice = sLPrice;

                        if (dict_orderTypeMatrix_synthetic.ContainsKey("LIT"))
                        {
                            timeinforce = dict_orderTypeMatrix_synthetic["LIT"][0];
                        }
                        else
                        {
                            timeinforce = "ROD";
                        }
                        break;
                    }
                // Sent as market-like: Price 0 and the MARKET time-in-force.
                case 25:
                    {
                        od.OrderType = (Puzzle.Predefine.Enum.Services.Order.OrderType)25;
                        od.Price = 0L;
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            timeinforce = dict_orderTypeMatrix["MARKET"][0];
                        }
                        else
                        {
                            timeinforce = "IOC";
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Tags the parent by kind. Limit orders get ".L"; otherwise "Tm", "Om" (outside market
            // buy and sell), "Sm" and "Sl" give ".T", ".O", ".sm" and ".sl". With none of these,
            // UserKey1 stays at the OrderData default.
            if (od.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Limit)
            {
                od.UserKey1 = guid + ".L";
            }
            else if (InStrategy == "Tm")
            {
                od.UserKey1 = guid + ".T";
            }
            else if (InStrategy == "Om" && isMarketBuySell == false)
            {
                od.UserKey1 = guid + ".O";
            }
            else if (InStrategy == "Sm")
            {
                od.UserKey1 = guid + ".sm";
            }
            else if (InStrategy == "Sl")
            {
                od.UserKey1 = guid + ".sl";
            }
            // A name outside ROD, IOC and FOK leaves TimeInForce at the OrderData default.
            switch (timeinforce)
            {
                case "ROD":
                    {
                        od.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                        break;
                    }
                case "IOC":
                    {
                        od.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                        break;
                    }
                case "FOK":
                    {
                        od.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                        break;
                    }
            }
            // Open or close intent applies only to symbols starting "TC.F" or "TC.O".
            // InPositionEffect values other than 4, 0 and 1 leave it unset.
            if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
            {
                if (InPositionEffect == 4)
                {
                    od.OpenClose = OpenCloseType.Automatic;
                }
                else if (InPositionEffect == 0)
                {
                    od.OpenClose = OpenCloseType.Open;
                }
                else if (InPositionEffect == 1)
                {
                    od.OpenClose = OpenCloseType.Close;
                }
            }

            // Under "Om", MIT and LIT parents are parked in list_oco_in, which holds at most two.
            // A third click returns before any child is built. Reaching two entries enables the
            // send button.
            bool isOCOEntry = false;
            if (InStrategy == "Om")
            {
                if (OrderType == 7 || OrderType == 8)
                {
                    if (list_oco_in.Count < 2)
                    {
                        list_oco_in.Add(od);
                    }
                    else
                    {
                        return;
                    }
                    if (list_oco_in.Count >= 2)
                    {
                        EndableSendOCO = true;
                    }
                    isOCOEntry = true;
                }
            }

            // Outside OCO, the parent is sent now with a fresh group id. GroupType is 3 with one
            // child kind enabled and 4 with two or three; with none, GroupType is not set.
            if (!isOCOEntry)
            {
                string groupid = "";
                int countSLSPTS = 0;
                if (this.EnableSP)
                {
                    countSLSPTS++;
                }
                if (this.EnableSL)
                {
                    countSLSPTS++;
                }
                if (this.EnableTS)
                {
                    countSLSPTS++;
                }

                groupid = Guid.NewGuid().ToString("N");
                od.GroupID = groupid;
                if (countSLSPTS > 0)
                {
                    if (countSLSPTS == 1)
                    {
                        od.GroupType = 3;
                    }
                    else
                    {
                        od.GroupType = 4;
                    }
                }
                // The parent takes the next strategy number. Example: m_startegy_id 6 becomes 7
                // and the tag becomes "CombatFlash.L#7". The children below reuse 7.
                m_startegy_id++;
                od.UserKey1 = od.UserKey1 + "#" + m_startegy_id.ToString();

                OrderService.SendOrder(od);
            }

            // Children are built only when the parent does not close a position (InPositionEffect
            // is not 1). They copy the parent through CopyOrderData, including its GroupID.
            if (InPositionEffect != 1)
            {
                //減2 Sp 停利
                if (this.EnableSP)
                {
                    OrderData od2 = CopyOrderData(od);
                    od2.DisplayPrice = "0";
                    od2.Price = 0L;
                    od2.UserKey1 = guid + ".SP";
                    // The SP child takes the opposite side, with its trigger SPTick ticks past the
                    // fill in the favourable direction. SPTick 10 on a buy parent gives a sell
                    // child at "FILLED+10T".
                    if (side == 1)
                    {
                        od2.BSType = BSType.Sell;
                        od2.TouchPrice = "FILLED+" + this.SPTick.ToString() + "T";
                    }
                    else
                    {
                        od2.BSType = BSType.Buy;
                        od2.TouchPrice = "FILLED-" + this.SPTick.ToString() + "T";
                    }

                    switch (SPType)
                    {
                        case 0:
                            {
                                od2.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od2.Synthetic = 101;
                                }
                                else
                                {
                                    od2.Synthetic = 1;
                                }
                                od2.TouchField = 1;
                                // TouchCondition is 4 for stocks and for buy children, and 2 for
                                // sell children on other instruments.
                                if (od2.SymbolType == SymbolType.Stock)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else if (od2.BSType == BSType.Buy)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else
                                {
                                    od2.TouchCondition = 2;
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("MIT"))
                                {
                                    timeinforce = dict_orderTypeMatrix_synthetic["MIT"][0];
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 1:
                            {
                                od2.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od2.Synthetic = 101;
                                }
                                else
                                {
                                    od2.Synthetic = 1;
                                }
                                od2.TouchField = 1;
                                if (od2.SymbolType == SymbolType.Stock)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else if (od2.BSType == BSType.Buy)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else
                                {
                                    od2.TouchCondition = 2;
                                }
                                od2.ExtCommands = "SyntheticOrderType=25";

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("MIT"))
                                {
                                    timeinforce = dict_orderTypeMatrix_synthetic["MIT"][0];
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 2:
                            {
                                od2.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIT;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od2.Synthetic = 101;
                                }
                                else
                                {
                                    od2.Synthetic = 1;
                                }
                                od2.TouchField = 1;
                                if (od2.SymbolType == SymbolType.Stock)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else if (od2.BSType == BSType.Buy)
                                {
                                    od2.TouchCondition = 4;
                                }
                                else
                                {
                                    od2.TouchCondition = 2;
                                }

                                // The LIT limit is SPLimitTick ticks short of the trigger. SPTick
                                // 10 with SPLimitTick 1 on a buy parent gives "FILLED+9T".
                                if (side == 1)
                                {
                                    od2.DisplayPrice = "FILLED+" + (this.SPTick - this.SPLimitTick).ToString() + "T";
                                }
                                else
                                {
                                    od2.DisplayPrice = "FILLED-" + (this.SPTick - this.SPLimitTick).ToString() + "T";
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("LIT"))
                                {
                                    timeinforce = dict_orderTypeMatrix_synthetic["LIT"][0];
                                }
                                else
                                {
                                    timeinforce = "ROD";
                                }
                                break;
                            }
                    }

                    // An SPType outside 0 to 2 leaves timeinforce as the parent chose it.
                    switch (timeinforce)
                    {
                        case "ROD":
                            {
                                od2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                break;
                            }
                        case "IOC":
                            {
                                od2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                break;
                            }
                        case "FOK":
                            {
                                od2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                break;
                            }
                    }

                    // Under "Om", outside market buy and sell, children are held for SendOCO,
                    // which adds their strategy number. Otherwise they are tagged with the
                    // parent's number and sent now.
                    if (InStrategy == "Om" && isMarketBuySell == false)
                    {
                        list_oco_out.Add(od2);
                    }
                    else
                    {
                        od2.UserKey1 = od2.UserKey1 + "#" + m_startegy_id.ToString();
                        OrderService.SendOrder(od2);
                    }
                }

                //減3 SL 停損
                if (this.EnableSL)
                {
                    OrderData od3 = CopyOrderData(od);
                    od3.DisplayPrice = "0";
                    od3.Price = 0L;
                    od3.UserKey1 = guid + ".SL";
                    // The SL child triggers SLTick ticks against the position. SLTick 10 on a buy
                    // parent gives a sell stop at "FILLED-10T".
                    if (side == 1)
                    {
                        od3.BSType = BSType.Sell;
                        od3.StopPrice = "FILLED-" + this.SLTick.ToString() + "T";
                    }
                    else
                    {
                        od3.BSType = BSType.Buy;
                        od3.StopPrice = "FILLED+" + this.SLTick.ToString() + "T";
                    }



                    switch (SLType)
                    {
                        case 0:
                            {
                                od3.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Stop;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od3.Synthetic = 101;
                                }
                                else
                                {
                                    od3.Synthetic = 1;
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["STOP"];
                                }
                                // With no allowed name in the list, the SL stop falls back to IOC
                                // rather than skipping the child.
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 1:
                            {
                                od3.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Stop;
                                od3.ExtCommands = "SyntheticOrderType=25";
                                if (OCOCancelOrderOption == 1)
                                {
                                    od3.Synthetic = 101;
                                }
                                else
                                {
                                    od3.Synthetic = 1;
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["STOP"];
                                }
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 2:
                            {
                                od3.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.StopLimit;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od3.Synthetic = 101;
                                }
                                else
                                {
                                    od3.Synthetic = 1;
                                }

                                // The SL limit sits SLLimitTick beyond the stop. SLTick 10 with
                                // SLLimitTick 1 on a buy parent gives "FILLED-11T", and with no
                                // allowed time-in-force this variant falls back to ROD.
                                if (side == 1)
                                {
                                    od3.DisplayPrice = "FILLED-" + (this.SLTick + this.SLLimitTick).ToString() + "T";
                                }
                                else
                                {
                                    od3.DisplayPrice = "FILLED+" + (this.SLTick + this.SLLimitTick).ToString() + "T";
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["STPLMT"];
                                }
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "ROD";
                                }
                                break;
                            }
                    }

                    switch (timeinforce)
                    {
                        case "ROD":
                            {
                                od3.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                break;
                            }
                        case "IOC":
                            {
                                od3.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                break;
                            }
                        case "FOK":
                            {
                                od3.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                break;
                            }
                    }

                    if (InStrategy == "Om" && isMarketBuySell == false)
                    {
                        list_oco_out.Add(od3);
                    }
                    else
                    {
                        od3.UserKey1 = od3.UserKey1 + "#" + m_startegy_id.ToString();
                        OrderService.SendOrder(od3);
                    }
                }

                //減4 TS 追價
                if (this.EnableTS)
                {
                    OrderData od4 = CopyOrderData(od);
                    od4.DisplayPrice = "0";
                    od4.Price = 0L;
                    od4.UserKey1 = guid + ".TS";
                    string buy_sell = "";
                    // The TS trigger is measured from FILLED, or from ASK for a buy parent and BID
                    // for a sell parent, then moved TSTick ticks against the position.
                    if (TSPriceType == 0)
                    {
                        buy_sell = "FILLED";
                    }
                    else
                    {
                        if (side == 1)
                        {
                            buy_sell = "ASK";
                        }
                        else
                        {
                            buy_sell = "BID";
                        }

                    }
                    if (side == 1)
                    {
                        od4.BSType = BSType.Sell;
                        od4.StopPrice = buy_sell + "-" + this.TSTick.ToString() + "T";
                    }
                    else
                    {
                        od4.BSType = BSType.Buy;
                        od4.StopPrice = buy_sell + "+" + this.TSTick.ToString() + "T";
                    }

                    // Trailing parameters are fixed at field 1 and type 3, with TSAmount as the
                    // amount.
                    od4.TrailingField = 1;
                    od4.TrailingType = 3;
                    od4.TrailingAmount = (long)this.TSAmount;

                    switch (TSType)
                    {
                        case 0:
                            {
                                od4.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TrailingStop;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od4.Synthetic = 101;
                                }
                                else
                                {
                                    od4.Synthetic = 1;
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["TSTOP"];
                                }
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 1:
                            {
                                od4.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TrailingStop;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od4.Synthetic = 101;
                                }
                                else
                                {
                                    od4.Synthetic = 1;
                                }
                                od4.ExtCommands = "SyntheticOrderType=25";

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["TSTOP"];
                                }
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "IOC";
                                }
                                break;
                            }
                        case 2:
                            {
                                od4.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TrailingStopLimit;
                                if (OCOCancelOrderOption == 1)
                                {
                                    od4.Synthetic = 101;
                                }
                                else
                                {
                                    od4.Synthetic = 1;
                                }

                                // The trailing-limit price is always FILLED-based, TSTick +
                                // TSLimitTick ticks away, even when the trigger uses ASK or BID.
                                if (side == 1)
                                {
                                    od4.DisplayPrice = "FILLED-" + (this.TSTick + this.TSLimitTick).ToString() + "T";
                                }
                                else
                                {
                                    od4.DisplayPrice = "FILLED+" + (this.TSTick + this.TSLimitTick).ToString() + "T";
                                }

                                if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                                {
                                    list = dict_orderTypeMatrix_synthetic["TSTPLMT"];
                                }
                                if (list.Contains("ROD"))
                                {
                                    timeinforce = "ROD";
                                }
                                else if (list.Contains("IOC"))
                                {
                                    timeinforce = "IOC";
                                }
                                else if (list.Contains("FOK"))
                                {
                                    timeinforce = "FOK";
                                }
                                else
                                {
                                    timeinforce = "ROD";
                                }
                                break;
                            }
                    }

                    switch (timeinforce)
                    {
                        case "ROD":
                            {
                                od4.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                break;
                            }
                        case "IOC":
                            {
                                od4.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                break;
                            }
                        case "FOK":
                            {
                                od4.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                break;
                            }
                    }

                    if (InStrategy == "Om" && isMarketBuySell == false)
                    {
                        list_oco_out.Add(od4);
                    }
                    else
                    {
                        od4.UserKey1 = od4.UserKey1 + "#" + m_startegy_id.ToString();
                        OrderService.SendOrder(od4);
                    }
                }
            }
        }
        catch (Exception e)
        {
            CommonLogs.Error(this, e);
        }

    }

        /// <summary>
        /// Copies the routing, grouping, side, quantity and type fields of a parent into a new
        /// child. Prices, touch fields, TimeInForce, Synthetic and UserKey1 are not copied; each
        /// child sets its own. OpenClose comes from OutPositionEffect rather than from the parent.
        /// </summary>
        private OrderData CopyOrderData(OrderData od)
		{
			OrderData od2 = new OrderData();
			od2.AccountId = od.AccountId;
			od2.AutoAdditional = od.AutoAdditional;
			od2.Breakeven = od.Breakeven;
			od2.BreakevenOffset = od.BreakevenOffset;
			od2.BrokerId = od.BrokerId;
			od2.BSType = od.BSType;
			od2.ByTickSize = od.ByTickSize;
			od2.Exchange = od.Exchange;
			od2.ExtCommands = od.ExtCommands;
			od2.GroupID = od.GroupID;
			od2.GroupType = od.GroupType;
            if (OutPositionEffect == 4)
            {
                od2.OpenClose = OpenCloseType.Automatic;
            }
            else if (OutPositionEffect == 1)
            {
                od2.OpenClose = OpenCloseType.Close;
            }
            od2.OrderAction = od.OrderAction;
			od2.OrderQty = od.OrderQty;
			od2.OrderType = od.OrderType;
			od2.Strategy = od.Strategy;
			od2.Symbol = od.Symbol;
			od2.SymbolType = od.SymbolType;
			od2.Variance = od.Variance;
			od2.DayTrade = od.DayTrade;
			return od2;
        }

        /// <summary>
        /// Resets the displayed position first, so a null account or symbol leaves "-" on screen.
        /// It then asks for the HOT-converted symbol's position, and the answer arrives through
        /// OrderService_OnPosition.
        /// </summary>
        public void QueryPosition()
        {
            try
            {
                CommonLogs.Debug(this, "[QueryPosition] QueryPosition start");
                PositionQty = 0;
                PositionAvgPrice = "-";
                PositionPnL = "-";
                PositionPnLColor = CombatFlashView.OM_FG_Par;

                if (SelectTradingAccount == null)
                {
                    return;
                }
                if (SymbolInfo == null)
                {
                    return;
                }

                string product_type = Symbol.Split('.')[2];
                string converted_symbol = ConvertFromHOT(Symbol);

                OrderService.QueryPosition(product_type, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, new HashSet<string> { converted_symbol }, string.Empty);
                CommonLogs.Debug(this, "[QueryPosition] QueryPosition "+ product_type + "," +SelectTradingAccount.BrokerId +","+ SelectTradingAccount.AccountId+"," + converted_symbol);
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Full reset for a symbol change. Rows, position, depth and report indexes are cleared,
        /// and every price returns to long.MinValue, so the next quote re-centres and lays the
        /// ladder out again.
        /// </summary>
        public void ClearData()
        {
            if (QuoteDataGridItemsSource != null && SymbolInfo != null)
            {
                if (SymbolInfo != null && SymbolInfo.Symbol.Contains("2.8"))
                {
                    CommonLogs.Debug(this, "[ClearData] 2.8 start");
                }

                for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Symbol = "";
                    QuoteDataGridItemsSource[i].Price = "";
                    QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                    QuoteDataGridItemsSource[i].BuyReport = "";
                    QuoteDataGridItemsSource[i].Buy = "";
                    QuoteDataGridItemsSource[i].SellReport = "";
                    QuoteDataGridItemsSource[i].Sell = "";
                    QuoteDataGridItemsSource[i].Buy = "";
                    QuoteDataGridItemsSource[i].Sell = "";

                    QuoteDataGridItemsSource[i].Color_OrderBack = 42;

                    QuoteDataGridItemsSource[i].Color_OrderBackBid = 0;
                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = 0;
                }
            }

            PositionQty = 0;
            PositionAvgPrice = "-";
            PositionPnL = "-";
            PositionPnLColor = CombatFlashView.OM_FG_Par;

            AskPriceVolume.Clear();
            BidPriceVolume.Clear();
            AskVolumeMax = 0;
            BidVolumeMax = 0;

            nCenterPrice = long.MinValue;
            tradingPrice = long.MinValue;
            highPrice = long.MinValue;
            lowPrice = long.MinValue;
            openingPrice = long.MinValue;
            yClosedPrice = long.MinValue;

            reportMap.Clear();
            priceMap.Clear();
            stopPriceMap.Clear();

            isFirstQuote = true;
            isFirstSetPrice = true;
        }

        /// <summary>
        /// Clears the order columns and the three report indexes while the price layout stays.
        /// ReLoadReport and QueryExecutionReport call it before new reports arrive.
        /// </summary>
        private void ClearReport()
        {
            if (QuoteDataGridItemsSource != null && SymbolInfo != null)
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                {
                    QuoteDataGridItemsSource[i].BuyReport = "";
                    QuoteDataGridItemsSource[i].Buy = "";
                    QuoteDataGridItemsSource[i].SellReport = "";
                    QuoteDataGridItemsSource[i].Sell = "";

                    QuoteDataGridItemsSource[i].Color_OrderBackBid = 0;
                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = 0;
                }
            }

            reportMap.Clear();
            priceMap.Clear();
            stopPriceMap.Clear();
        }

        /// <summary>
        /// Last price each ReportID was indexed under. HandleReport uses them to take an order out
        /// of its old bucket when the order is re-priced.
        /// </summary>
        private ConcurrentDictionary<string, decimal> dict_reportID_limitPrice = new ConcurrentDictionary<string, decimal>();
        private ConcurrentDictionary<string, decimal> dict_reportID_stopPrice = new ConcurrentDictionary<string, decimal>();
        /// <summary>
        /// Pending OCO set: up to two entry orders and their children in creation order, meaning
        /// the first entry's SP, SL and TS followed by the second entry's.
        /// </summary>
        public List<OrderData> list_oco_in = new List<OrderData>();
        public List<OrderData> list_oco_out = new List<OrderData>();
        /// <summary>
        /// Sends the pending OCO set under one new group. Example with two entries and four
        /// children: the entries get "OCO=g-&gt;c1" and "OCO=g-&gt;c2", children 0 and 1 get
        /// "no-&gt;c1", and children 2 and 3 get "no-&gt;c2". The lists are then emptied.
        /// </summary>
        public void SendOCO()
        {
            {
                string groupid = "OCO=" + Guid.NewGuid().ToString("N");
                string child_groupid1 = "";
                string child_groupid2 = "";
                if (list_oco_out.Count > 0)
                {
                    child_groupid1 = Guid.NewGuid().ToString("N");
                    child_groupid2 = Guid.NewGuid().ToString("N");
                }
                // The whole set shares one new strategy number, which is taken only when at least
                // one entry is pending.
                if (list_oco_in.Count > 0)
                {
                    m_startegy_id++;
                }

                for (int i = 0; i < list_oco_in.Count; i++)
                {
                    OrderData od = list_oco_in[i];
                    // Entries without children use GroupType 2 and the shared group id. With
                    // children they use 12, and each entry's id is linked to its own child group.
                    if (list_oco_out.Count == 0)
                    {
                        od.GroupType = 2;
                        od.GroupID = groupid;
                    }
                    else
                    {
                        od.GroupType = 12;
                        if (i == 0)
                        {
                            od.GroupID = groupid + "->" + child_groupid1;
                        }
                        else
                        {
                            od.GroupID = groupid + "->" + child_groupid2;
                        }
                    }

                    od.UserKey1 = od.UserKey1 + "#" + m_startegy_id.ToString();
                    // A Synthetic 1 entry is raised to 101 if the cancel option is 1 at send time.
                    if (od.Synthetic == 1 && OCOCancelOrderOption == 1)
                    {
                        od.Synthetic = 101;
                    }
                    OrderService.SendOrder(od);
                }
                for (int i = 0; i < list_oco_out.Count; i++)
                {
                    OrderData od = list_oco_out[i];
                    od.GroupType = 12;
                    // The children are split in half between the two entries, matching their
                    // creation order. Counts other than 2, 4 and 6 leave GroupID as CopyOrderData
                    // copied it.
                    if (list_oco_out.Count == 2)
                    {
                        switch (i)
                        {
                            case 0:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 1:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                        }
                    }
                    else if (list_oco_out.Count == 4)
                    {
                        switch (i)
                        {
                            case 0:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 1:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 2:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                            case 3:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                        }
                    }
                    else if (list_oco_out.Count == 6)
                    {
                        switch (i)
                        {
                            case 0:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 1:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 2:
                                od.GroupID = "no->" + child_groupid1;
                                break;
                            case 3:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                            case 4:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                            case 5:
                                od.GroupID = "no->" + child_groupid2;
                                break;
                        }
                    }

                    od.UserKey1 = od.UserKey1 + "#" + m_startegy_id.ToString();
                    OrderService.SendOrder(od);
                }

                list_oco_in.Clear();
                list_oco_out.Clear();
                EndableSendOCO = false;
            }
        }

        /// <summary>
        /// Drops the pending OCO set without sending anything.
        /// </summary>
        public void ResetOCO()
        {
            list_oco_in.Clear();
            list_oco_out.Clear();
            EndableSendOCO = false;
        }

        /// <summary>
        /// Same effect as ResetOCO. The Symbol setter calls it so a set built for the previous
        /// symbol is never sent.
        /// </summary>
        public void CancelOCO()
        {
            list_oco_in.Clear();
            list_oco_out.Clear();
            EndableSendOCO = false;
        }

        /// <summary>
        /// Cancels every order with quantity left. side 0 means both sides; any other value cancels
        /// only orders with that Side. A copied array is iterated so map changes during the loop do
        /// no harm.
        /// </summary>
        public void CancelReport(int side)
        {
            CommonLogs.Debug(this, "[CancelReport] side=" + side.ToString());
            if (side == 0)
            {
                foreach (ExecutionReport report in reportMap.Values.ToList().ToArray())
                {
                    if (report.LeavesQty > 0)
                    {
                        CommonLogs.Debug(this, "[CancelReport] ReportID=" + report.ReportID + " LeavesQty=" + report.LeavesQty);
                        OrderService.CancelOrder(report.ReportID, "");
                    }
                }
            }
            else
            {
                foreach (ExecutionReport report in reportMap.Values.ToList().ToArray())
                {
                    if (report.LeavesQty > 0 && report.Side == side)
                    {
                        CommonLogs.Debug(this, "[CancelReport] ReportID=" + report.ReportID + " LeavesQty=" + report.LeavesQty + " Side" + report.Side);
                        OrderService.CancelOrder(report.ReportID, "");
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the single order at this price and side. It returns false when there are no
        /// orders or more than one there, so nothing is cancelled. It returns true for a price that
        /// does not parse to a positive value and after a logged failure.
        /// </summary>
        public bool CancelReport(string price, int side)
        {
            try
            {
                CommonLogs.Debug(this, "[CancelReport] CancelReport price=" + price + " side=" + side.ToString());
                decimal priceInUnit = 0;
                decimal.TryParse(price, out priceInUnit);

                if (price.Contains("/"))
                {
                    double p = Util.ConvertToTrade(Symbol, price);
                    priceInUnit = (decimal)p / 10000000000M;
                }


                if (priceInUnit > 0)
                {
                    List<string> keylist = new List<string>();
                    if (priceMap.ContainsKey(priceInUnit))
                    {
                        foreach (string key in priceMap[priceInUnit].Keys)
                        {
                            if (priceMap[priceInUnit][key].Side == side)
                            {
                                keylist.Add(key);
                            }
                        }
                    }

                    if (stopPriceMap.ContainsKey(priceInUnit))
                    {
                        foreach (string key in stopPriceMap[priceInUnit].Keys)
                        {
                            if (stopPriceMap[priceInUnit][key].Side == side)
                            {
                                keylist.Add(key);
                            }
                        }
                    }

                    if (keylist.Count == 1)
                    {
                        CommonLogs.Debug(this, "[CancelReport] CancelOrder reportID=" + keylist[0]);
                        OrderService.CancelOrder(keylist[0], "");
                        return true;
                    }

                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
                return true;
            }
        }

        /// <summary>
        /// Closes the position in the current symbol. Symbols containing ".TWF." use order type 25
        /// with IOC; the others send a market order with the first MARKET time-in-force, or IOC. It
        /// returns the service's result, or 0 without an account or symbol or after a failure.
        /// </summary>
        public int CloseAllPosition()
        {
            CommonLogs.Debug(this, "[CloseAllPosition]");
            int ret = 0;

            try
            {
                if (SelectTradingAccount == null)
                {
                    return ret;
                }
                if (SymbolInfo == null)
                {
                    return ret;
                }

                JObject jo = new JObject();
                jo["UserKey3"] = "CombatFlashView";

                OrderType orderType = default(OrderType);
                TimeInForce timeInForce = default(TimeInForce);

                if (Symbol.Contains(".TWF."))
                {
                    orderType = (OrderType)25;
                    timeInForce = TimeInForce.IOC;
                }
                else
                {
                    orderType = OrderType.Market;

                    string timeinforce = "";
                    if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        timeinforce = dict_orderTypeMatrix["MARKET"][0];
                    }
                    else
                    {
                        timeinforce = "IOC";
                    }
                    switch (timeinforce)
                    {
                        case "ROD":
                            {
                                timeInForce = TimeInForce.ROD;
                                break;
                            }
                        case "IOC":
                            {
                                timeInForce = TimeInForce.IOC;
                                break;
                            }
                        case "FOK":
                            {
                                timeInForce = TimeInForce.FOK;
                                break;
                            }
                    }
                }



                // The close goes out under the HOT-converted symbol, the same form NewOrder sends.
                string real_symbol = ConvertFromHOT(Symbol);
                ret = OrderService.CloseAllPosition(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, real_symbol, orderType, timeInForce, null, null, true);

                TCoreAPI.Logger.Debug(this, "[CloseAllPosition] CloseAllPosition BrokerId=" + SelectTradingAccount.BrokerId + " AccountId=" + SelectTradingAccount.AccountId + " real_symbol=" + real_symbol + " orderType=" + orderType.ToString() + " tif=" + timeInForce.ToString() + " return=" + ret);
            }
            catch (Exception)
            {

            }


            return ret;
        }

        /// <summary>
        /// Lists every working order at this price and side from both maps, using the same price
        /// parsing as CancelReport. A non-positive price gives an empty list.
        /// </summary>
        public List<ExecutionReport> GetExecutionReportList(string price, int side)
        {
            List<ExecutionReport> list = new List<ExecutionReport>();
            decimal priceInUnit = 0;
            decimal.TryParse(price, out priceInUnit);

            if (price.Contains("/"))
            {
                double p = Util.ConvertToTrade(Symbol, price);
                priceInUnit = (decimal)p / 10000000000M;
            }



            if (priceInUnit > 0)
            {
                if (priceMap.ContainsKey(priceInUnit))
                {
                    foreach (ExecutionReport report in priceMap[priceInUnit].Values.ToList().ToArray())
                    {
                        if (report.Side == side)
                        {
                            list.Add(report);
                        }
                    }
                }
                if (stopPriceMap.ContainsKey(priceInUnit))
                {
                    foreach (ExecutionReport report in stopPriceMap[priceInUnit].Values.ToList().ToArray())
                    {
                        if (report.Side == side)
                        {
                            list.Add(report);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Derives visible features from the symbol and the matrix. Day trade is hidden for symbols
        /// starting "TC.O". "Sm" needs a STOP entry and "Sl" a STPLMT entry. MWP shows with an MWP
        /// entry or a TWF future or option prefix.
        /// </summary>
        public void UpdateSkill()
        {
            try
            {
                CommonLogs.Debug(this, "[UpdateSkill] Symbol=" + Symbol + " orderTypeMatrix key:" + string.Join(",", dict_orderTypeMatrix.Keys.ToList()));

                if (Symbol.StartsWith("TC.O"))
                {
                    VisibilityDayTrade = Visibility.Collapsed;
                }
                else
                {
                    VisibilityDayTrade = Visibility.Visible;
                }

                if (dict_orderTypeMatrix.ContainsKey("STOP"))
                {
                    VisibilitySm = Visibility.Visible;
                }
                else
                {
                    VisibilitySm = Visibility.Collapsed;
                    // If the active strategy lost its order type, its selected styling is cleared
                    // on the UI thread. The strategy and all three child flags are reset, so no
                    // child order is built for a type the account cannot take.
                    if (InStrategy == "Sm")
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            foreach (UIElement ui in view.stackPanel_in.Children)
                            {
                                if (ui is Border)
                                {
                                    Border border = (Border)ui;
                                    border.BorderThickness = new Thickness(0);
                                    if (border.Child is TextBlock)
                                    {
                                        TextBlock tb_in = (TextBlock)border.Child;
                                        tb_in.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                    }
                                }
                            }
                        }));
                        InStrategy = "";
                        EnableSL = false;
                        EnableSP = false;
                        EnableTS = false;
                    }
                }

                if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                {
                    VisibilitySl = Visibility.Visible;
                }
                else
                {
                    VisibilitySl = Visibility.Collapsed;
                    if (InStrategy == "Sl")
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            foreach (UIElement ui in view.stackPanel_in.Children)
                            {
                                if (ui is Border)
                                {
                                    Border border = (Border)ui;
                                    border.BorderThickness = new Thickness(0);
                                    if (border.Child is TextBlock)
                                    {
                                        TextBlock tb_in = (TextBlock)border.Child;
                                        tb_in.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                    }
                                }
                            }
                        }));
                        InStrategy = "";
                        EnableSL = false;
                        EnableSP = false;
                        EnableTS = false;
                    }
                }

                if (dict_orderTypeMatrix.ContainsKey("MWP") || Symbol.StartsWith("TC.F.TWF") || Symbol.StartsWith("TC.O.TWF"))
                {
                    VisibilityMWP = Visibility.Visible;
                }
                else
                {
                    VisibilityMWP = Visibility.Collapsed;
                }

            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Publishes the view's hash code with the action text through the view's statistics
        /// channel.
        /// </summary>
        public void SendStatisticsData(string action)
        {
            Tuple<int, string> tuple = Tuple.Create(view.GetHashCode(), action);
            view.SendStatisticsDataPlatform.Publish(tuple);
        }
    }
}
