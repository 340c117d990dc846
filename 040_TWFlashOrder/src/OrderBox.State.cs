/*
 * Keeps the flash order ladder's state: market prices (long.MinValue meaning none yet), the ladder
 * rows bound to the grid, accounts, positions and working-order books. The constructor registers
 * framework messages, replays the saved quantity and hot-key settings and sets up three dispatcher
 * timers. Connect creates the quote and trade clients on their own threads. SetData resets prices
 * and blank rows for a new symbol, and ChangeSize fits the row count to the grid. ToLastPrice,
 * ChangeSize and the quote timer redraw in the same four steps: price units, quantities, bid/ask
 * volumes, colours.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GarviRex;
using I4Framework;
using TCTradeWrapperAPILib;
using TWFlashOrderStop;
using TWTradeController;

namespace TWFlashOrder
{
    /// <summary>
    /// The flash ladder without stop orders: the state it shares with 041's panel (041's fields, of
    /// 041's classes), its start (messages, timers, the bound rows) and the members of 041's panel
    /// it calls, in the form this panel (no stop modes, no quote area figures) takes.
    /// </summary>
    public partial class OrderBox
    {
        #region State (as 041's panel holds it)
        /// <summary>
        /// Every price starts at long.MinValue, the marker for no value yet; SetData resets them to
        /// it for each new symbol, and ChangeSize redraws only once nCenterPrice differs from it.
        /// </summary>
        private long ReferencePrice = long.MinValue, UpperLimitPrice = long.MinValue, LowerLimitPrice = long.MinValue, LastPrice = long.MinValue;
        private long tradingPrice = long.MinValue, highPrice = long.MinValue, lowPrice = long.MinValue, openingPrice = long.MinValue;
        private long yClosedPrice = long.MinValue, lYClosedPrice = long.MinValue, centerLinePrice = long.MinValue, nCenterPrice = long.MinValue;
        private long lProfitPrice = long.MinValue, m_BidPrice = long.MinValue, m_AskPrice = long.MinValue;
        public long bestBid = long.MinValue, bestAsk = long.MinValue;
        private long PreciseTime, m_tradeVolume, lTradeVolume, tradingQuantity;
        private string strTradePrice = "", strHighPrice = "", strLowPrice = "", strUpperLimitPrice = "", strLowerLimitPrice = "", strRpWinPrice = "";
        private string strSymbol = "", strQuoteSymbol, strGuid, symbolName = "", exchange = "", MarketHighlightType = "0", TempAccount = "";
        private string m_sMyLayoutName = "", m_account = "", m_brokerid = "", m_account_brokerid = "";
        private string userSettingFilePath = Prop.AppGlobalRootPath + "UserSetting.ini";
        /// <summary>
        /// nGridDataCount is the ladder's row count, recomputed by ChangeSize from the grid height
        /// and m_rowHeight.
        /// </summary>
        private int Qty = 1, m_nSymbolType = -1, nGridDataCount = 50, m_rowHeight = 17, m_fontSize = 14, nRpSide;
        private int m_nCenterIndex, m_nMinCenterIndex, m_nDockLayoutChanging, m_nTradeDate, iFilledTime, iSingleColorType, iTradeQuantity, iQuoteUpdateCount;
        /// <summary>
        /// isFirstQuote makes the next quote tick re-centre the ladder once; SetData raises it
        /// again for every new symbol.
        /// </summary>
        private bool isFirstQuote = true, isFirstSetPrice = true, bFirst_ComboboxSelectedChanged = true, bKeyUp = true, bQutoeApiConnect = true, m_bVisibleStatus = true;
        private bool istglLock, isloaded, disposed, end, btimerUpdate, bQuoteApi, bTradeApi;
        private long[] AskPrice = new long[] { }, BidPrice = new long[] { };
        /// <summary>
        /// Price-to-volume maps handed to UpdateBidAskList on every redraw; SetData clears both.
        /// </summary>
        private Dictionary<long, int> AskPriceVolume = new Dictionary<long, int>(), BidPriceVolume = new Dictionary<long, int>();
        private ObservableCollection<QuoteData> Listdata = new ObservableCollection<QuoteData>();
        private AccountData SelectedAccount = new AccountData();
        private OrderData orderData = new OrderData();
        private ConcurrentDictionary<string, AccountData> accountMap = new ConcurrentDictionary<string, AccountData>();
        /// <summary>
        /// Keyed by "broker-account", then by symbol, as AccountChangeNSetData reads it.
        /// </summary>
        private Dictionary<string, Dictionary<string, PositionShow>> positionbyAccount = new Dictionary<string, Dictionary<string, PositionShow>>();
        private Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        private Dictionary<string, Dictionary<string, RPTExecutionReport>> reportMapbySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
        /// <summary>
        /// The outer key is "account,broker,symbol", a different order and separator from the
        /// position map; CancelOrder flattens the two inner levels into one list of reports.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>> reportMapbyPrice = new Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>>();
        private Dictionary<string, Dictionary<string, int>> mapBuyQty = new Dictionary<string, Dictionary<string, int>>(), mapSellQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mapBuyQty_L = new Dictionary<string, Dictionary<string, int>>(), mapSellQty_L = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mapProcessingBuyQty_L = new Dictionary<string, Dictionary<string, int>>(), mapProcessingSellQty_L = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mapBuyMatchQty = new Dictionary<string, Dictionary<string, int>>(), mapSellMatchQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        private Dictionary<string, string> HotKeyMap = new Dictionary<string, string>(), SymboltoTradeTime = new Dictionary<string, string>(), SymboltoQuoteStatus = new Dictionary<string, string>();
        private ConcurrentDictionary<string, string> dictVisibleLayout = new ConcurrentDictionary<string, string>();
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        private List<CheckOrderData> listCheckOrderData = new List<CheckOrderData>();
        private int[] execType_processing = new int[] { 11, 14 };
        private Stack<string> m_stackChangeSymbol = new Stack<string>();
        /// <summary>
        /// The constructor gives them 500, 100 and 200 ms intervals.
        /// </summary>
        private DispatcherTimer m_timerCheckOrder = new DispatcherTimer(), m_timerChangeSymbol = new DispatcherTimer(), m_timerQuoteData = new DispatcherTimer();
        private System.Threading.Timer reloadTimer;
        private LormeLinAPIEx QuoteAPI;
        private CTCTradeAPIEx TradeAPI;
        private Image m_imgLockBtn;

        /// <summary>
        /// Win32 INI reader: copies up to size characters of the section's key from filePath into
        /// retVal, or def when the key is absent.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion

        public OrderBox()
        {
            InitializeComponent();
            // Subscribes the panel to each framework message it reacts to: the settings dialogs'
            // change notices, account and symbol changes, layout naming, visibility and layout
            // events.
            foreach (string message in new[] { "TWFlashOrderStop.QtySettingWindow.Changed", "TWFlashOrderStop.HotKey.Changed", "DockTrader_LastSymbol",
                "DockTrader_SelectedAccount", "DockTrader_ChangeAccount", "I4_ChangeSymbol", "ChangeSymbol_Flash", "DockTrader_SetLayoutName",
                "DockTrader_Visible", "DockTrader_Invisible", "DockTrader_PopupLayoutBegin", "DockTrader_PopupLayoutEnd", "DockTrader_LayoutChanging",
                "DockTrader_OpenFindSymbolResult" })
            {
                Func.RegisterMessage(this, message);
            }
            // The saved presets and hot keys, as the settings dialogs send them when they save.
            string savedQty = Func.GetAppCommonProperty("TWFlashOrderStop_QtySetting", "");
            // An empty saved quantity setting is not replayed, so the defaults stand; the hot-key
            // setting is replayed even when empty.
            if (savedQty != "")
                OnFrameworkMessageEx(this, Define.MessageType.DATA, savedQty, "TWFlashOrderStop.QtySettingWindow.Changed");
            OnFrameworkMessageEx(this, Define.MessageType.Space, Func.GetAppCommonProperty("TWFlashOrderStop_HotKeySetting", ""), "TWFlashOrderStop.HotKey.Changed");
            // Grid colours come from the stop-order panel's shared static setup.
            TWFlashOrderStop.OrderBox.SetGridColors();
            orderData.L_bid = Func.GetResource("TWFlashOrder.k016", "").ToString();
            orderData.L_ask = Func.GetResource("TWFlashOrder.k017", "").ToString();
            // The grid's DataContext supplies the bid and ask header texts, and its rows are
            // Listdata.
            myDataGrid.DataContext = orderData;
            myDataGrid.ItemsSource = Listdata;
            myDataGrid.RowHeight = m_rowHeight;
            // The intervals are set and the handlers attached here.
            m_timerCheckOrder.Interval = TimeSpan.FromMilliseconds(500);
            m_timerCheckOrder.Tick += timerCheckOrder_tick;
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(100);
            m_timerChangeSymbol.Tick += timerChangeSymbol_tick;
            m_timerQuoteData.Interval = TimeSpan.FromMilliseconds(200);
            m_timerQuoteData.Tick += timerQuoteData_tick;
        }

        /// <summary>The quote timer: after new quotes the ladder is redrawn, re-centred on the centre price the quote handler chose unless the ladder is locked.</summary>
        private void timerQuoteData_tick(object sender, EventArgs e)
        {
            // btimerUpdate stops a tick from starting while a redraw is still running, and a count
            // of zero or less means no new quote since the last redraw.
            if (btimerUpdate || iQuoteUpdateCount <= 0)
            {
                return;
            }
            btimerUpdate = true;
            try
            {
                // The count is cleared before the redraw, so the next tick redraws only if it
                // rises again.
                iQuoteUpdateCount = 0;
                // Only the first quote after SetData re-centres the rows; later ticks keep the
                // rows' prices and refresh quantities, volumes and colours.
                if (isFirstQuote)
                {
                    isFirstQuote = false;
                    UpdateListPriceUnit(nCenterPrice, strSymbol);
                }
                UpdateListQty();
                UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                UpdateListColor(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached after a logged exception as well, so one failing redraw leaves later ticks
            // free to run.
            btimerUpdate = false;
        }

        /// <summary>The panel's own quote and trade clients, each created once on its own thread; later calls subscribe the symbol shown.</summary>
        public void Connect()
        {
            // bQuoteApi is set before the client thread starts, so a second Connect only
            // resubscribes instead of creating another client.
            if (bQuoteApi)
            {
                DoSubSymbol(strSymbol);
            }
            else
            {
                bQuoteApi = true;
                new Thread(() =>
                {
                    QuoteAPI = new LormeLinAPIEx();
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    // Subscribes only when the connect call returns 0; any other result leaves the
                    // client unsubscribed.
                    if (TCoreAPI.Quote.Connect(QuoteAPI) == 0)
                    {
                        DoSubSymbol(strSymbol);
                    }
                }).Start();
            }
            if (!bTradeApi)
            {
                bTradeApi = true;
                new Thread(() =>
                {
                    // The core sends a report reset once connected: the report book is read then.
                    TradeAPI = TradeLib.ConnectEx(out bool connected, null, TradeAPI_OnAccountUpdate, TradeAPI_OnExecutionReport, null, TradeAPI_OnReportReset, null, null, null, null);
                }).Start();
            }
        }

        /// <summary>Taiwan futures and options: with no trade yet, the ladder centres on the reference price or the last close.</summary>
        private bool isTWFSymbol(string symbol)
        {
            // IndexOf(...) == 0 makes each a prefix test; a symbol that holds one of these strings
            // only further in does not match.
            return symbol.IndexOf("TC.F.TWF.") == 0 || symbol.IndexOf("TC.O.TWF.") == 0 || symbol.IndexOf("TC.F2.TWF.") == 0;
        }

        /// <summary>Re-centres the ladder on the last price (a TAIFEX symbol with no trade: the reference price, else the last close).</summary>
        public void ToLastPrice()
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    return;
                }
                // Example: a TAIFEX symbol with no trade (tradingPrice still long.MinValue),
                // reference price 0 and last close 17000 centres on 17000; with neither positive
                // the centre stays long.MinValue. Other symbols take tradingPrice as it is.
                nCenterPrice = tradingPrice;
                if (isTWFSymbol(strSymbol) && nCenterPrice <= 0)
                {
                    nCenterPrice = ReferencePrice > 0 ? ReferencePrice : yClosedPrice > 0 ? yClosedPrice : long.MinValue;
                }
                UpdateListPriceUnit(nCenterPrice, strSymbol);
                UpdateListQty();
                UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                UpdateListColor(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Locks or unlocks the symbol: a locked panel ignores symbol changes and keeps its symbol in the layout.</summary>
        public void DoLock()
        {
            // While locked, the symbol box is disabled, so no other symbol can be typed in.
            isLocked = !isLocked;
            Text_Contract.IsEnabled = !isLocked;
        }

        /// <summary>
        /// Shows a symbol (futures and options only): its position-effect choices, no prices until
        /// its first quote, the account's figures for it, blank ladder rows, and the setting saved.
        /// </summary>
        public void SetData(string account = "", string brokerid = "", string symbol = "")
        {
            try
            {
                // An empty symbol, one containing "^", or the symbol, account and broker already
                // shown returns at once, so a repeated message doesn't reset the ladder.
                if (string.IsNullOrEmpty(symbol) || symbol.Contains("^") || (symbol == strSymbol && account == m_account && brokerid == m_brokerid))
                {
                    return;
                }
                // Only symbols containing "TC.F." or "TC.O." go on, and the day-trade toggle shows
                // only for the former.
                if (!symbol.Contains("TC.F.") && !symbol.Contains("TC.O."))
                {
                    return;
                }
                tglbtn_daytrade.Visibility = symbol.Contains("TC.F.") ? Visibility.Visible : Visibility.Collapsed;
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                // PositionEffect is a ";"-separated list; each of A, O and C found adds an item in
                // that order, tagged "4", "0" or "1". None found leaves the combo empty with no
                // selection.
                string[] effects = (info.PositionEffect ?? "").Split(';');
                PositionEffectCom.Items.Clear();
                foreach (var effect in new[] { Tuple.Create("A", "TWFlashOrder.k030", "4"), Tuple.Create("O", "TWFlashOrder.k028", "0"), Tuple.Create("C", "TWFlashOrder.k029", "1") })
                {
                    if (effects.Contains(effect.Item1))
                    {
                        PositionEffectCom.Items.Add(new ComboBoxItem { Content = Func.GetResource(effect.Item2, null), Tag = effect.Item3 });
                    }
                }
                PositionEffectCom.SelectedIndex = PositionEffectCom.Items.Count > 0 ? 0 : -1;

                // Prices and volumes are cleared before the symbol changes, so nothing of the
                // previous symbol shows until the new one's first quote.
                isFirstQuote = isFirstSetPrice = true;
                ReferencePrice = UpperLimitPrice = LowerLimitPrice = LastPrice = tradingPrice = highPrice = lowPrice = openingPrice = long.MinValue;
                yClosedPrice = centerLinePrice = nCenterPrice = lProfitPrice = bestBid = bestAsk = m_BidPrice = m_AskPrice = long.MinValue;
                tradingQuantity = m_tradeVolume = 0;
                AskPriceVolume.Clear();
                BidPriceVolume.Clear();
                tbk_limitprice.Text = "";

                // A ".HOT" symbol is replaced by the hot-month symbol when the instrument info
                // names one, so the state and saved setting use that contract.
                if (symbol.Contains(".HOT") && !string.IsNullOrEmpty(info.HotMonth))
                {
                    symbol = info.HotMonth;
                }
                if (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."))
                {
                    // The sessions "HH:MM~HH:MM;..." eight hours on, as 041 keeps them for the order
                    // confirmation's session row.
                    SymboltoTradeTime[symbol] = string.Join(";", info.TradableTime.Split(';').Select(session => string.Join("~", session.Split('~').Select(time =>
                    {
                        // Each "HH:MM" becomes HHMM plus 800 (eight hours, the minutes unchanged),
                        // wrapped past midnight: 08:45 gives 1645, 17:30 gives 2530 > 2400 and so
                        // 0130, 16:00 gives exactly 2400 and stays "2400". A time that won't parse
                        // counts as 0 and gives 0800.
                        int hhmm;
                        int.TryParse(time.Replace(":", ""), out hhmm);
                        return (hhmm + 800 > 2400 ? hhmm - 1600 : hhmm + 800).ToString("0000");
                    }))));
                }
                m_account = account;
                m_brokerid = brokerid;
                // The combined key changes only when both parts are non-empty; otherwise it keeps
                // the previous account's value.
                if (account != "" && brokerid != "")
                {
                    m_account_brokerid = brokerid + "-" + account;
                }
                strSymbol = symbol;
                m_nSymbolType = -1;
                symbolName = TCoreAPI.Util.GetSymbolName(symbol);
                // Falls back to the symbol code when no name is known.
                if (symbolName == "")
                {
                    symbolName = symbol;
                }
                Text_Contract.SelectedItem = new TCoreAPI.SymbolLookupData(symbol, symbolName);
                Text_Contract.Text = symbolName;
                // Called after strSymbol is set, because it looks up the account's position on the
                // new symbol.
                AccountChangeNSetData();
                // The loop stops above nGridDataCount + 1, so with 50 rows wanted the list grows
                // to 52; ChangeSize later fits it to the grid.
                while (Listdata.Count <= nGridDataCount + 1)
                {
                    Listdata.Add(new QuoteData());
                }
                // Every row, old or new, is reset to the new symbol with its default font and
                // colours.
                foreach (QuoteData data in Listdata)
                {
                    data.Symbol = strSymbol;
                    data.Font_Size = m_fontSize;
                    data.Color_Bid = 3;
                    data.Color_Ask = 1;
                    data.Color_TBid = 19;
                    data.Color_TAsk = 18;
                    data.ini();
                }
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Fits the number of ladder rows to the grid's height (one row per m_rowHeight) and redraws them.</summary>
        private void ChangeSize()
        {
            try
            {
                m_nCenterIndex = 0;
                m_nMinCenterIndex = 0;
                myDataGrid.RowHeight = m_rowHeight;
                // Example with m_rowHeight 17: a height of 500 gives Round(490 / 17) = 29, plus 1
                // because 500 % 17 = 7, so 30 rows; a height of 510 gives 29, with nothing added
                // because 510 is an exact multiple.
                nGridDataCount = (int)Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) + (myDataGrid.ActualHeight % m_rowHeight < float.Epsilon ? 0 : 1);
                // Rows are added and removed at the front of the list, so the rows at its end keep
                // their place.
                while (Listdata.Count < nGridDataCount)
                {
                    QuoteData data = new QuoteData { Symbol = strSymbol, Font_Size = m_fontSize, Color_Bid = 3, Color_Ask = 1, Color_TBid = 19, Color_TAsk = 18 };
                    data.ini();
                    Listdata.Insert(0, data);
                }
                while (Listdata.Count > nGridDataCount && Listdata.Count > 0)
                {
                    Listdata.RemoveAt(0);
                }
                // Until a centre price and a symbol exist, only the row count changes and the
                // setting is saved.
                if (nCenterPrice != long.MinValue && !string.IsNullOrWhiteSpace(strSymbol))
                {
                    UpdateListPriceUnit(nCenterPrice, strSymbol);
                    UpdateListQty();
                    UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                }
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The account chosen in the combo becomes the selected one, with its position on the shown
        /// symbol (long, short, average prices, floating profit); no choice or an unknown one
        /// clears it. The ladder's own orders are redrawn for it.
        /// </summary>
        private void AccountChangeNSetData()
        {
            try
            {
                ComboBoxItem item = TestAccCom.SelectedItem as ComboBoxItem;
                AccountData account;
                // An item whose Tag is not in accountMap clears the selection, just as no item
                // does.
                if (item == null || !accountMap.TryGetValue(item.Tag.ToString(), out account))
                {
                    SelectedAccount.AccountDataClear();
                }
                else
                {
                    SelectedAccount.Account = account.Account;
                    SelectedAccount.BrokerID = account.BrokerID;
                    SelectedAccount.BrokerName = account.BrokerName;
                    SelectedAccount.AccountDisplay = account.AccountDisplay;
                    SelectedAccount.OrderExchange = account.OrderExchange;
                    SelectedAccount.ServerKeyForIceCream = account.ServerKeyForIceCream;
                    SelectedAccount.Symbol = strSymbol;
                    Dictionary<string, PositionShow> positions;
                    PositionShow position = null;
                    // Positions are looked up by "broker-account" and then by the shown symbol.
                    if (positionbyAccount.TryGetValue(account.BrokerID + "-" + account.Account, out positions))
                    {
                        positions.TryGetValue(strSymbol, out position);
                    }
                    // With no position, quantities and profit are 0 and the average prices
                    // long.MinValue.
                    SelectedAccount.LongQty = position == null ? 0 : position.LongQty;
                    SelectedAccount.ShortQty = position == null ? 0 : position.ShortQty;
                    SelectedAccount.LongAvgPrice = position == null ? long.MinValue : position.LongAvgPrice;
                    SelectedAccount.ShortAvgPrice = position == null ? long.MinValue : position.ShortAvgPrice;
                    SelectedAccount.FloatProfitByTrade = position == null ? 0 : position.FloatProfitByTrade;
                    // The summary takes the long side whenever LongQty is non-zero, else the short
                    // side: long 3 and short 2 give SumQty 3 at the long average price.
                    SelectedAccount.SumQty = SelectedAccount.LongQty != 0 ? SelectedAccount.LongQty : SelectedAccount.ShortQty;
                    SelectedAccount.SumAvgPrice = SelectedAccount.LongQty != 0 ? SelectedAccount.LongAvgPrice : SelectedAccount.ShortAvgPrice;
                }
                // ReportUpdate is queued at Background priority, so it runs after the account
                // fields above are set.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => ReportUpdate(null)));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancels the selected account's working orders on the shown symbol: side 0 all of them,
        /// else those of that side; sliced (follow-on) orders first.
        /// </summary>
        public void CancelOrder(int side)
        {
            try
            {
                List<string> cancels = new List<string>();
                Dictionary<string, Dictionary<string, RPTExecutionReport>> byPrice;
                if (reportMapbyPrice.TryGetValue(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol, out byPrice))
                {
                    // The reports are first copied into a list, so the loop works on a fixed set.
                    foreach (RPTExecutionReport report in byPrice.Values.SelectMany(reports => reports.Values).ToList())
                    {
                        // A report ID already queued is skipped, and a non-zero side keeps only
                        // reports with that Side.
                        if (cancels.Contains(report.ReportID) || (side != 0 && report.Side != side))
                        {
                            continue;
                        }
                        int sliced;
                        int.TryParse(report.GetItemData("SlicedType"), out sliced);
                        // Sliced reports go to the front, the others to the end: A plain, B
                        // sliced, C plain gives B, A, C. A SlicedType that won't parse counts as
                        // 0.
                        cancels.Insert(sliced > 0 ? 0 : cancels.Count, report.ReportID);
                    }
                }
                // The cancels are sent one by one in the order built above.
                foreach (string reportID in cancels)
                {
                    CancelReport(reportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
