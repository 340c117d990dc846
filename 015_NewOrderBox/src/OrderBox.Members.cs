/*
 * Holds an order box's state and the calls that load it. The constructor binds the data objects,
 * registers for four framework message groups and runs SetData before Connect; SetData rebuilds
 * symbol-dependent state only when the symbol changes, then reruns the position, account, lock,
 * cover, preference, iceberg, order-type and subscription steps in a fixed order. Quote callbacks
 * are posted to the UI thread, where quotes of the box's symbol refresh prices, colours and depth,
 * quotes of its underlying refresh only that price, and Greeks switch the deep-out-of-the-money
 * banner. Sliced settings come from INI files read through kernel32, taking the most specific key
 * found, and SymbolData raises change events only on real changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;

namespace NewOrderBox
{
    /// <summary>
    /// The box's fields, its constructor and SetData (how callers load it), its quote client and
    /// quote handler, and the helpers the other pieces call: sliced settings, market buttons, cover
    /// lock panel, lookup pages and the INI calls.
    /// </summary>
    public partial class OrderBox
    {
        /// <summary>Order-type codes, as the order-type items' tags carry them.</summary>
        public enum DerivOrderType
        {
            market = 1, limit = 2, stopMarket = 3, stopLimit = 4, trailingSmartStopMarket = 5, trailingSmartStopLimit = 6,
            trailingStopMarket = 7, trailingStopLimit = 8, bestAsk = 10, bestBid = 11, firmStopMarket = 12, firmStopLimit = 13,
            mid = 15, firmRemianLimitPlusN = 22, firmRemianLimit = 23, convertedMid = 24, firmMarket = 25,
            smartStopMarket = 300, smartStopLimit = 400, ticksByASK = 499, ticksByBID = 599, ticksByLAST = 699,
        }

        /// <summary>Time-in-force codes; the two retry kinds are NewOrder's codes for the RETRY_IOC / RETRY_FOK items.</summary>
        public enum TimeInForce
        {
            ROD = 1, IOC = 2, FOK = 3,
            /// <summary>
            /// These two take framework constants instead of literal numbers, so their values
            /// follow Define.TIME_IN_FORCE.
            /// </summary>
            FOK_IOC_FAK = Define.TIME_IN_FORCE.TIR_RETRY_IOC, RetryUntilTimeOut = Define.TIME_IN_FORCE.TIR_RETRY_FOK,
        }

        /// <summary>Open is the covered open (tag 10); Close is the follow-up orders' code, 4 as ContinueSendOrder sends them.</summary>
        public enum PositionEffect { Close = 4, Open = 10 }
        public enum Side { Buy = 1, Sell = 2 }
        public enum TouchField { TradePrice = 1 }
        public enum TouchCondition { GreaterAndEqualThan = 2, LessAndEqualThan = 4 }
        public enum BackOffice { NewFutOptMessage = 9 }

        /// <summary>
        /// The char-array overload can receive the NUL-separated name lists the call returns when
        /// section or key is null; the StringBuilder overload suits a single value.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, char[] retVal, int size, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Writes a whole section as NUL-separated key=value strings into memory the caller
        /// allocates, hence the IntPtr buffer.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileSection(string section, IntPtr retVal, int size, string filePath);

        /// <summary>Below this |Delta| an option counts as deep out of the money (the Greeks banner and the order confirmation).</summary>
        private const double deep_otm_delta = 0.1;

        /// <summary>
        /// Each box reads the shared host, so building the first box is what starts the trade
        /// client's connection.
        /// </summary>
        private readonly MutilControl MutilControl = NewOrderBox.MutilControl.Host;
        /// <summary>
        /// Each box has its own quote client, created by ConnectQuote; while it is null SetData
        /// takes symbol type 0.
        /// </summary>
        private GarviRex.LormeLinAPIEx QuoteAPI;
        private readonly string topic = "sliced_setting_change";
        private bool Bconn;
        private bool issub;

        /// <summary>
        /// A new instance replaces it, and becomes DataContext, on every symbol change, so a
        /// reference kept to the old one stops receiving updates.
        /// </summary>
        private OrderBoxData orderData;
        /// <summary>
        /// Kept for the box's lifetime with only its Symbol changed, so grid_quote's DataContext is
        /// set once in the constructor.
        /// </summary>
        private SymbolData symbolData = new SymbolData();
        private SymbolData fiveData = new SymbolData();
        private string NewOrderBox_Jalrelor = "0";
        private bool AutoHide = true;
        private bool auto_close_order_window = true;

        private int m_type;
        private string m_account = "";
        private string m_brokerid = "";
        private string m_symbol = "";
        private int m_side;
        private int _qty;
        /// <summary>
        /// Nonzero only for Exercise boxes, where it equals the quantity passed in.
        /// </summary>
        private int m_covered;
        private int m_orderType;
        private int m_OrderTypeSelect;
        private string price = "";
        private string textprice = "";
        /// <summary>
        /// Set by each SetData; the next quote of the symbol clears it and calls SetDefaultPrice,
        /// so the default price comes from a fresh quote once per load.
        /// </summary>
        private bool needSetPrice;
        private string OrderType = "";
        private string m_positionEffect = "";
        private int symbolType;
        private bool IsTAS;
        /// <summary>
        /// When set and a symbol is already loaded, SetData keeps m_symbol over the symbol passed
        /// in; acclock does the same for the account.
        /// </summary>
        private bool symbollock;
        private bool acclock;
        private string accountseleted = "";
        private bool isComboboxAccountDropDown;

        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        private List<string> m_list_subSymbol = new List<string>();
        private Dictionary<string, string> Dic_quotesymbol = new Dictionary<string, string>();

        private string symbol_underlying = "";
        private string price_underlying = "";
        /// <summary>
        /// Raw integer prices from the quote; a missing bid, ask or trade is stored as 0 here
        /// rather than long.MinValue.
        /// </summary>
        private long m_bid, m_ask, m_mid, m_tradingPrice, m_referenctPrice;
        /// <summary>
        /// long.MinValue means unknown; the two limits are reset on every symbol change and filled
        /// only for TAS symbols.
        /// </summary>
        private long BreakRefPrice = long.MinValue;
        private long PriceUpLimit = long.MinValue;
        private long PriceDnLimit = long.MinValue;
        private string m_delta = "";
        private string m_end_date = "";
        private int m_left_day = -1;
        private int min_left_day = 3;

        /// <summary>
        /// Replaced only by a parsable tick size above zero, so a symbol without one keeps the step
        /// of the symbol loaded before it.
        /// </summary>
        private decimal m_priceInterval = 0.0000000001m;
        /// <summary>
        /// Lot size set by GetTradePreferenceSetting: 100 for symbols starting "TC.S.", otherwise
        /// 1.
        /// </summary>
        private int qtymin = 1;
        private int sliceqtymin = 1;
        private int m_long_qty = 1;
        private int m_short_qty = 1;
        private int nowenable, nowtype, nowqty = 1;
        private int now_iceberg_enable, now_iceberg_type, now_iceberg_qty = 1, now_iceberg_ratio = 1;
        private int price_list_flag;

        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        private int listResultCount = 20;
        private int TotalCount;
        private int PageCount;
        /// <summary>
        /// Held as text and kept within 1..PageCount by CheckPageNum.
        /// </summary>
        private string PageSelectedValue = "1";
        private bool isDoSymbolLookup;

        /// <summary>
        /// type: NewOrderType (0 order, 1 close, 2 covered, qty then being the covered quantity);
        /// side 1 buy, 2 sell; price "" or "0" for the quote's price; accountList "BrokerID,Account"
        /// entries; orderTypeSelect the order type to preselect (0 limit, 1 own side, 2 other side,
        /// 3 last); tick the tick offset.
        /// </summary>
        public OrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string price, List<string> accountList, int orderTypeSelect, string tick)
        {
            // InitializeComponent must run first because the lines below use controls it creates.
            InitializeComponent();
            NewOrderBox_Jalrelor = Func.GetAppCommonProperty("NewOrderBox_Jalrelor", "0").ToString();
            // Starts with all strings empty, so the first SetData with a non-empty symbol sees a
            // change and builds a new one.
            orderData = new OrderBoxData("", "", "", "", 1, 1);
            DataContext = orderData;
            grid_quote.DataContext = symbolData;
            textBox_contract.ItemsSource = symbolList;
            Func.RegisterMessage(this, "NewOrderBox_ChangeSymbol");
            Func.RegisterMessage(this, "NewOrderBox_ChangeAccount");
            Func.RegisterMessage(this, "NewOrderBox_OnAccountUpdate");
            Func.RegisterMessage(this, "NewOrderBox_CheckTradeCostResult");
            UpdateaccountCombo();
            SetData(type, account, brokerid, symbol, qty, side, price, accountList, orderTypeSelect, tick);
            // Connect comes last, so SetData first runs without a quote client; ConnectQuote
            // rereads the symbol type and subscribes again once its client connects.
            Connect();
        }

        /// <summary>
        /// Loads the box for a symbol and account (the constructor's arguments). A locked symbol or
        /// account is kept unless checkLock is false (the box's own symbol lookup).
        /// </summary>
        public void SetData(int type, string account, string brokerid, string symbol, int qty, int side, string price,
            List<string> accountList = null, int orderTypeSelect = 0, string tick = "0", bool checkLock = true)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[SetData] type=" + type + " account=" + brokerid + "-" + account + " symbol=" + symbol + " qty=" + qty + " side=" + side);
                // Only a user's pick in the open account list reloads the box; the selections made
                // below do not.
                isComboboxAccountDropDown = false;
                // Example: with symbollock set and "A" loaded, a call for "B" loads "A" again, and
                // as the symbol is unchanged the symbol block below is skipped.
                if (checkLock && symbollock && m_symbol != "") symbol = m_symbol;
                if (checkLock && acclock && m_account != "") { account = m_account; brokerid = m_brokerid; }
                // An entry "B1,123" gives broker "B1" and account "123"; an entry without a comma
                // leaves the account empty.
                if (string.IsNullOrEmpty(account) && accountList != null && accountList.Count > 0)
                {
                    string[] first = accountList[0].Split(',');
                    if (first.Length > 1) { brokerid = first[0]; account = first[1]; }
                }
                symbol = symbol ?? "";
                // A close of a short position comes with its signed quantity.
                qty = Math.Abs(qty);
                // Symbol-dependent state is rebuilt only when the symbol changes; reloading the
                // same symbol keeps orderData, its bindings and the tick step.
                if (orderData.Symbol != symbol)
                {
                    // The old symbol's quotes are dropped here; the new one is subscribed by
                    // subsymbol at the end.
                    UnSubProduct();
                    orderData = new OrderBoxData(account ?? "", "", brokerid ?? "", symbol, side, qty);
                    DataContext = orderData;
                    // Read from the user settings file's NewOrderBox section on each symbol
                    // change, since the new orderData starts without it; only "1" turns it on.
                    orderData.CheckTradeCost = Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file) == "1";
                    m_symbol = symbol;
                    symbolData.Symbol = symbol;
                    // A symbol that is its own underlying stores "" here.
                    symbol_underlying = Util.GetUnderlying(symbol);
                    if (symbol_underlying == symbol) symbol_underlying = "";
                    decimal tickSize;
                    // For example "0.01" sets a step of 0.01, while "0", empty or unparsable text
                    // leaves the current step.
                    if (decimal.TryParse(Util.GetInstrumentInfo(symbol).TickSize, out tickSize) && tickSize > 0) m_priceInterval = tickSize;
                    symbolType = QuoteAPI != null ? QuoteAPI.GetSymbolType(symbol) : 0;
                    // TAS is decided only by this prefix; it turns on the price-limit lookup in
                    // UpdateQuote.
                    IsTAS = symbol.StartsWith("TC.F.INE.scTAS");
                    // Cleared so the previous symbol's limits never apply; a TAS symbol gets its
                    // own from the next quote.
                    PriceUpLimit = PriceDnLimit = long.MinValue;
                    textBox_contract.Text = symbol;
                }
                m_type = type;
                m_side = side;
                _qty = qty;
                m_covered = type == (int)NewOrderType.Exercise ? qty : 0;
                m_OrderTypeSelect = orderTypeSelect;
                this.price = price ?? "";
                m_account = account ?? "";
                m_brokerid = brokerid ?? "";
                orderData.Side = side;
                int tickValue;
                int.TryParse(tick, out tickValue);
                intUpDown_tick.Value = tickValue;
                // Set on every load, even of the same symbol, so the next quote resets the default
                // price.
                needSetPrice = true;

                // These steps run in this order on every call; positions are looked up under the
                // "BrokerID-Account" form the host uses for account masks.
                UpdatePositionQty(m_brokerid + "-" + m_account);
                UpdateComboboxAccount("SetData");
                ShowHideLock(m_brokerid, m_account, m_symbol);
                ChangeCoverSetting(m_symbol, m_side);
                TradePreference();
                ShowHideIceberg();
                GetOrderTypeMatrix();
                DoCoverQty_Underlying();
                // Subscription comes last, after the old symbol was dropped above; ConnectQuote
                // calls it again once a quote client connects.
                subsymbol();
            }
            catch (Exception ex)
            {
                // A failing step is logged, and the steps after it are skipped for this call.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Sets the quantity step for the symbol (100-share lots for stocks) and, with qty given, the quantity.</summary>
        private void GetTradePreferenceSetting(string symbol, int qty, bool applyQty, bool applyLot)
        {
            if (applyLot)
            {
                // Symbols starting "TC.S." trade in lots of 100, others in 1; the slice minimum
                // and both long and short quantities follow.
                qtymin = symbol.StartsWith("TC.S.") ? 100 : 1;
                sliceqtymin = m_long_qty = m_short_qty = qtymin;
                intUpDown_qty.Minimum = qtymin;
                intUpDown_qty.Increment = qtymin;
            }
            if (applyQty && qty > 0)
            {
                // For example qty 50 on a "TC.S." symbol becomes 100; a qty of 0 or less leaves
                // the quantity as it was.
                orderData.Qty = Math.Max(qty, qtymin);
                intUpDown_qty.Value = orderData.Qty;
            }
        }

        /// <summary>Reads the sliced-order setting ("enable:n,type:n,qty:n") from SlicedSetting.ini, else SlicedSetting_default.ini.</summary>
        private void SlicedSetting(string brokerid, string account, string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol)) return;
                // Symbols of type 34 are looked up in the form ConvertSymbol gives them.
                if (symbolType == 34) symbol = ConvertSymbol(symbol, symbolType);
                string path = Prop.AppManagerPath + "SlicedSetting.ini";
                string slicedstr = System.IO.File.Exists(path) ? FindSetting(new System.IO.FileInfo(path).FullName, brokerid + "-" + account, symbol) : "";
                // A missing file or no matching entry falls back to the default settings.
                if (slicedstr == "") slicedstr = GetDefauleSlicedSetting(brokerid, account, symbol);
                // Reset before parsing, so an empty setting means disabled, type 0 and slice
                // quantity 1.
                nowenable = 0; nowtype = 0; nowqty = 1;
                string[] parts = slicedstr.Split(',');
                if (slicedstr != "")
                {
                    // Each part is "name:value" and only the text after the first colon is used,
                    // so "enable:1,type:2,qty:50" gives 1, 2 and 50; a part without a colon or
                    // with a non-number throws, is logged below, and leaves the values parsed
                    // before it and the panel unchanged.
                    if (parts.Length >= 1) nowenable = Convert.ToInt32(parts[0].Split(':')[1]);
                    if (parts.Length >= 2) nowtype = Convert.ToInt32(parts[1].Split(':')[1]);
                    if (parts.Length >= 3) nowqty = Convert.ToInt32(parts[2].Split(':')[1]);
                }
                stackPanel_iceberg.Visibility = nowenable == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The settings files' lookup: the account's section (else "ALL"), then the symbol, its product, its kind.</summary>
        private string FindSetting(string path, string brokerid_and_account, string symbol)
        {
            string[] sections = ReadSections(path);
            // With no sections, or no keys below, the lookup answers "", which SlicedSetting takes
            // as no setting.
            if (sections == null) return "";
            // An empty account, passed as "-", always uses ALL; otherwise the account's section is
            // used when any section name contains its "BrokerID-Account" text.
            string section = brokerid_and_account != "-" && sections.Any(s => s.Contains(brokerid_and_account)) ? brokerid_and_account : "ALL";
            string[] keys = ReadKeys(section, path);
            if (keys == null) return "";
            string[] parts = symbol.Split('.');
            // For example "TC.F.A.B.C" gives product key "TC.F.A.B.*"; a symbol with fewer than
            // four dot parts is its own product key.
            string product = parts.Length < 4 ? symbol : string.Join(".", parts.Take(4)) + ".*";
            // TC.F gives FUTURE and TC.O gives OPTION; a TC.S. symbol is STOCK when GetBondsType
            // answers "", BOND when it answers "0", and has no kind key otherwise.
            string kind = symbol.StartsWith("TC.F") ? "FUTURE" : symbol.StartsWith("TC.O") ? "OPTION"
                : !symbol.StartsWith("TC.S.") ? "" : Util.GetBondsType(symbol) == "" ? "STOCK" : Util.GetBondsType(symbol) == "0" ? "BOND" : "";
            // Keys are tried from most to least specific and the first present wins; an empty kind
            // is skipped.
            foreach (string key in new[] { symbol, product, kind })
            {
                if (key != "" && keys.Any(k => k.Contains(key))) return ReadValue(section, key, path, "");
            }
            return "";
        }

        /// <summary>The market buttons follow the buy and sell buttons, and need MARKET in the broker's matrix.</summary>
        private void SetBuySellMarketButton()
        {
            // Must run after the buy and sell buttons' enabled states and the order-type matrix
            // are set, since it copies both.
            bool market = dict_orderTypeMatrix.ContainsKey("MARKET");
            btn_buyMarket.IsEnabled = btn_buy.IsEnabled && market;
            btn_sellMarket.IsEnabled = btn_sell.IsEnabled && market;
        }

        /// <summary>The cover lock panel is shown for SSE/SZSE stocks with an account, while coverage is enabled.</summary>
        private void ShowHideLock(string brokerid, string account, string symbol)
        {
            // EnableCoverage defaults to "1", so the panel shows unless the setting holds
            // something else.
            bool show = (symbol.StartsWith("TC.S.SSE.") || symbol.StartsWith("TC.S.SZSE.")) && brokerid != "" && account != ""
                && Func.GetAppGlobalPermanentData("EnableCoverage", "1", false) == "1";
            grid_lock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Keeps the lookup page within 1..PageCount.</summary>
        private void CheckPageNum()
        {
            int page;
            int.TryParse(PageSelectedValue, out page);
            // With PageCount 5, "9" becomes 5 and "0" or non-numeric text becomes 1; with
            // PageCount 0 the result is still 1.
            PageSelectedValue = Math.Max(1, Math.Min(page, PageCount)).ToString();
        }

        /// <summary>Creates this box's quote client, wires its handlers and logs it in.</summary>
        private void ConnectQuote()
        {
            try
            {
                GarviRex.LormeLinAPIEx api = new GarviRex.LormeLinAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnSetTopic += QuoteAPI_OnSetTopic;
                api.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                api.OnServerTimeDiff += OnServerTimeDiff;
                // Handlers are attached and QuoteAPI assigned before connecting, so callbacks
                // raised while connecting find them in place.
                QuoteAPI = api;
                // Only a return of 0 counts as connected; otherwise no topic is subscribed and
                // Bconn stays false.
                if (Quote.Connect(api) == 0)
                {
                    Bconn = true;
                    api.TopicSub(topic);
                    api.TopicSub("App_MarketConvertUpdate");
                    // The symbol type SetData read without a client (0) is refreshed here before
                    // subscribing.
                    symbolType = api.GetSymbolType(m_symbol);
                    subsymbol();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static string Display(string symbol, long value)
        {
            return value == long.MinValue ? "-" : Util.ConvertToDisplay(symbol, value);
        }

        /// <summary>Quotes of the box's symbol and of its underlying, and the symbol's Greeks.</summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // The work is posted to the box's Dispatcher so the data objects and controls are
            // changed on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // The as-casts tell quote fields from Greeks; any other data is ignored.
                    GarviRex.QuoteFields q = QuoteData as GarviRex.QuoteFields;
                    GarviRex.OptionGreeks g = QuoteData as GarviRex.OptionGreeks;
                    // A quote of another symbol matters only if it is the underlying, whose
                    // trading price is kept as display text, "" when missing.
                    if (q != null && q.Symbol != orderData.Symbol)
                    {
                        if (q.Symbol == symbol_underlying) price_underlying = q.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(q.Symbol, q.TradingPrice);
                    }
                    else if (q != null)
                    {
                        UpdateQuote(q);
                    }
                    else if (g != null && g.Symbol == orderData.Symbol)
                    {
                        UpdateGreeks(g);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void UpdateQuote(GarviRex.QuoteFields q)
        {
            string s = q.Symbol;
            // Without a ReferencePrice the reference falls back to YClosedPrice; with both missing
            // it stays long.MinValue.
            long reference = q.ReferencePrice != long.MinValue ? q.ReferencePrice : q.YClosedPrice;
            m_bid = q.Bid == long.MinValue ? 0 : q.Bid;
            m_ask = q.Ask == long.MinValue ? 0 : q.Ask;
            // Mid needs both sides: bid 100 and ask 103 give 203 / 2 = 101 by integer division; a
            // missing side gives 0.
            m_mid = m_bid > 0 && m_ask > 0 ? (m_bid + m_ask) / 2 : 0;
            m_tradingPrice = q.TradingPrice == long.MinValue ? 0 : q.TradingPrice;
            m_referenctPrice = reference == long.MinValue ? 0 : reference;
            // Keeps the raw ReferencePrice, long.MinValue included, without the YClosedPrice
            // fallback.
            BreakRefPrice = q.ReferencePrice;

            orderData.TradingPrice = Display(s, q.TradingPrice);
            orderData.Bid = Display(s, q.Bid);
            orderData.Ask = Display(s, q.Ask);
            orderData.ReferencePrice = Display(s, reference);
            orderData.UpperLimitPrice = Display(s, q.UpperLimitPrice);
            orderData.LowerLimitPrice = Display(s, q.LowerLimitPrice);
            orderData.OpeningPrice = Display(s, q.OpeningPrice);
            orderData.HighPrice = Display(s, q.HighPrice);
            orderData.LowPrice = Display(s, q.LowPrice);
            orderData.BidVolume = q.BidVolume;
            orderData.AskVolume = q.AskVolume;
            orderData.ColorTrade = getColorType(1, q.TradingPrice, reference, q.UpperLimitPrice, q.LowerLimitPrice);
            orderData.ColorBid = getColorType(1, q.Bid, reference, q.UpperLimitPrice, q.LowerLimitPrice);
            orderData.ColorAsk = getColorType(1, q.Ask, reference, q.UpperLimitPrice, q.LowerLimitPrice);
            orderData.ColorUpper = 3;
            orderData.ColorLower = 4;

            symbolData.Open = Display(s, q.OpeningPrice);
            symbolData.High = Display(s, q.HighPrice);
            symbolData.Low = Display(s, q.LowPrice);
            symbolData.Volume = q.TradeVolume.ToString();
            // Trading 1050 against reference 1000 gives change 50 and "5.00%" (50 * 100 / 1000); a
            // missing price or reference shows "-", and a zero reference gives "-" for the
            // percentage.
            long change = q.TradingPrice != long.MinValue && reference != long.MinValue ? q.TradingPrice - reference : long.MinValue;
            symbolData.Change = Display(s, change);
            symbolData.ChangePercent = change == long.MinValue || reference == 0 ? "-" : ((decimal)change * 100 / reference).ToString("0.00") + "%";
            symbolData.Bid = orderData.Bid;
            symbolData.Ask = orderData.Ask;
            symbolData.BidVolume = q.BidVolume.ToString();
            symbolData.AskVolume = q.AskVolume.ToString();
            symbolData.Mid = m_mid > 0 ? Util.ConvertToDisplay(s, m_mid) : "-";
            // The four levels after the best bid and ask.
            long[] bids = { q.Bid2, q.Bid3, q.Bid4, q.Bid5 }, asks = { q.Ask2, q.Ask3, q.Ask4, q.Ask5 };
            // Array index 0..3 becomes depth level 1..4; a missing price shows as "" while its
            // volume is copied as given.
            int[] bidVols = { q.BidVolume2, q.BidVolume3, q.BidVolume4, q.BidVolume5 }, askVols = { q.AskVolume2, q.AskVolume3, q.AskVolume4, q.AskVolume5 };
            for (int i = 0; i < 4; i++)
            {
                symbolData.SetLevel(i + 1, bids[i] == long.MinValue ? "" : Util.ConvertToDisplay(s, bids[i]), bidVols[i],
                    asks[i] == long.MinValue ? "" : Util.ConvertToDisplay(s, asks[i]), askVols[i]);
            }
            ShowHideBidAsk();

            List<decimal> limits;
            // TAS limits are looked up under the full symbol, then under its first four dot parts;
            // the last two values are upper then lower, so a list ending 520, 480 gives 520 and
            // 480, converted to trade units.
            if (IsTAS && (TASPriceLimit.TryGetValue(s, out limits) || TASPriceLimit.TryGetValue(string.Join(".", s.Split('.').Take(4)), out limits)) && limits.Count >= 2)
            {
                PriceUpLimit = Util.ConvertToTrade(s, limits[limits.Count - 2]);
                PriceDnLimit = Util.ConvertToTrade(s, limits[limits.Count - 1]);
            }
            // Cleared before SetDefaultPrice, so only the first quote after a load sets the price
            // and later quotes leave it alone.
            if (needSetPrice)
            {
                needSetPrice = false;
                SetDefaultPrice();
            }
        }

        private void UpdateGreeks(GarviRex.OptionGreeks g)
        {
            // Greeks are divided by 10^10, so ImpVol 250000000000 shows "25.00%"; Delta is divided
            // by 100 more, so 500000000000 gives 0.5000.
            orderData.IV = g.ImpVol == long.MinValue ? "" : ((decimal)g.ImpVol / 10000000000m).ToString("0.00") + "%";
            decimal delta = g.Delta == long.MinValue ? 0 : (decimal)g.Delta / 10000000000m / 100m;
            orderData.Delta = g.Delta == long.MinValue ? "" : delta.ToString("0.0000");
            orderData.Gamma = g.Gamma == long.MinValue ? "" : ((decimal)g.Gamma / 10000000000m).ToString("0.0000");
            m_delta = orderData.Delta;
            // The banner opens only for "TC.O." symbols with a known delta whose absolute value is
            // under 0.1, such as -0.05; a missing delta or another kind of symbol closes it.
            if (orderData.Symbol.StartsWith("TC.O.") && g.Delta != long.MinValue && Math.Abs((double)delta) < deep_otm_delta)
            {
                OpenL_Greek();
            }
            else
            {
                CloseL_Greek();
            }
        }
    }

    /// <summary>The quote panel's figures (grid_quote), and the depth levels 1 to 4 after the best bid and ask.</summary>
    public class SymbolData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A name absent from the dictionary reads as the getter's default.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private T Get<T>(string name, T def)
        {
            object v;
            // The cast expects the stored type to match the property; SetLevel stores strings for
            // prices and ints for volumes accordingly.
            return values.TryGetValue(name, out v) ? (T)v : def;
        }

        private void Set(string name, object value)
        {
            object old;
            // No event when the value is unchanged, but the first set raises one even if it equals
            // the default, such as Symbol set to "".
            if (values.TryGetValue(name, out old) && Equals(old, value)) return;
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Symbol { get { return Get("Symbol", ""); } set { Set("Symbol", value); } }
        public string Open { get { return Get("Open", ""); } set { Set("Open", value); } }
        public string High { get { return Get("High", ""); } set { Set("High", value); } }
        public string Low { get { return Get("Low", ""); } set { Set("Low", value); } }
        public string Volume { get { return Get("Volume", ""); } set { Set("Volume", value); } }
        public string Change { get { return Get("Change", ""); } set { Set("Change", value); } }
        public string ChangePercent { get { return Get("ChangePercent", ""); } set { Set("ChangePercent", value); } }
        public string Bid { get { return Get("Bid", ""); } set { Set("Bid", value); } }
        public string Ask { get { return Get("Ask", ""); } set { Set("Ask", value); } }
        public string BidVolume { get { return Get("BidVolume", ""); } set { Set("BidVolume", value); } }
        public string AskVolume { get { return Get("AskVolume", ""); } set { Set("AskVolume", value); } }
        public string Mid { get { return Get("Mid", ""); } set { Set("Mid", value); } }
        public int LeftDay { get { return Get("LeftDay", -1); } set { Set("LeftDay", value); } }
        public string Bid1 { get { return Get("Bid1", ""); } set { Set("Bid1", value); } }
        public string Bid2 { get { return Get("Bid2", ""); } set { Set("Bid2", value); } }
        public string Bid3 { get { return Get("Bid3", ""); } set { Set("Bid3", value); } }
        public string Bid4 { get { return Get("Bid4", ""); } set { Set("Bid4", value); } }
        public string Ask1 { get { return Get("Ask1", ""); } set { Set("Ask1", value); } }
        public string Ask2 { get { return Get("Ask2", ""); } set { Set("Ask2", value); } }
        public string Ask3 { get { return Get("Ask3", ""); } set { Set("Ask3", value); } }
        public string Ask4 { get { return Get("Ask4", ""); } set { Set("Ask4", value); } }
        public int BidVolume1 { get { return Get("BidVolume1", 0); } set { Set("BidVolume1", value); } }
        public int BidVolume2 { get { return Get("BidVolume2", 0); } set { Set("BidVolume2", value); } }
        public int BidVolume3 { get { return Get("BidVolume3", 0); } set { Set("BidVolume3", value); } }
        public int BidVolume4 { get { return Get("BidVolume4", 0); } set { Set("BidVolume4", value); } }
        public int AskVolume1 { get { return Get("AskVolume1", 0); } set { Set("AskVolume1", value); } }
        public int AskVolume2 { get { return Get("AskVolume2", 0); } set { Set("AskVolume2", value); } }
        public int AskVolume3 { get { return Get("AskVolume3", 0); } set { Set("AskVolume3", value); } }
        public int AskVolume4 { get { return Get("AskVolume4", 0); } set { Set("AskVolume4", value); } }

        /// <summary>Sets depth level n (1 to 4).</summary>
        public void SetLevel(int n, string bid, int bidVolume, string ask, int askVolume)
        {
            // Names are built as "Bid" + n and so on, so only n from 1 to 4 reaches a declared
            // property.
            Set("Bid" + n, bid);
            Set("BidVolume" + n, bidVolume);
            Set("Ask" + n, ask);
            Set("AskVolume" + n, askVolume);
        }
    }
}
