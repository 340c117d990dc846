/*
 * Shows position rows from Common.positionDatas2 through one static ListCollectionView that every
 * instance of the control shares. The view is sorted, can be grouped, and is filtered by the
 * selected account group and by which detail groups are expanded. On first load the control
 * applies the filter and creates the quote client on a worker thread. The filter subscribes to
 * quotes for each symbol the first time one of its rows becomes visible. Quote and Greeks
 * callbacks then write display strings and color codes into every row with that symbol. Framework
 * messages re-apply the filter or refresh the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Threading;
namespace Order
{
    public partial class UserControl5 : UserControl
    {
        // Instance
        public static GarviRex.LormeLinAPIEx QuoteAPI = null;
        /// <summary>
        /// Static, so every instance of this control works on the same view and the same filter,
        /// sorting and grouping.
        /// </summary>
        public static ListCollectionView view = new ListCollectionView(Common.positionDatas2);
        private bool isFirstLoad = true;
        /// <summary>
        /// Symbols that already have a quote subscription; the filter checks this list before it
        /// subscribes to a symbol.
        /// </summary>
        public static List<string> m_subSymbolList = new List<string>();
        /// <summary>
        /// UIDs of groups whose detail rows the user has expanded; the filter hides a detail row
        /// unless its UID is here.
        /// </summary>
        private List<string> list_expand_group = new List<string>();

        public UserControl5()
        {
            InitializeComponent();

            // Rows sort by Account ascending, then StrategyNo and UID descending, then Symbol and
            // LongShort ascending; each key only orders rows that tie on the keys before it.
            view.SortDescriptions.Add(new SortDescription("Account", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("StrategyNo", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("UID", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("LongShort", ListSortDirection.Ascending));

            this.Loaded += UserControl5_Loaded;

            // Subscribes to these two message groups; they arrive in OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, "OrderManager_SetFilter");
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshPositionData");
        }

        private void UserControl5_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag makes the filter install once, on the first Loaded event, even if the
                // control is loaded again.
                if (this.isFirstLoad)
                {
                    this.isFirstLoad = false;
                    string symbol = I4Framework.Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    SetFilter(symbol);
                }

                // The quote client is static, so it is created at most once while it stays
                // non-null; the connection runs on a separate thread so Loaded returns at once.
                if (QuoteAPI == null)
                {
                    System.Threading.Thread th = new System.Threading.Thread(bw);
                    th.Start();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Creates the quote client, wires its events and connects it.</summary>
        private void bw()
        {
            // Passes the current client (null here) along with both callbacks, and stores the
            // returned client in the shared static field.
            QuoteAPI = TCoreAPI.Quote.Init(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // DataType 6 is handled as option Greeks data, and DataType 1 as a price quote;
                // other data types are ignored.
                if (DataType == 6)
                {
                    switch (SecurityType)
                    {
                        case 3:
                            GarviRex.OptionGreeks OptionGreeksData = (GarviRex.OptionGreeks)QuoteData;
                            // long.MinValue marks a missing value and gives an empty string.
                            // Otherwise the raw value is divided by the fixed divisor and turned
                            // into a decimal string.
                            string theory = OptionGreeksData.TheoVal == long.MinValue ? "" : ((decimal)OptionGreeksData.TheoVal / 10000000000).ToString();
                            if (theory != "")
                            {
                                TCoreAPI.Util.InstrumentInfo iif = TCoreAPI.Util.GetInstrumentInfo(OptionGreeksData.Symbol);
                                double tickSize = 0;
                                int pn = -1;
                                // Works out how many decimals the theoretical value gets from the
                                // instrument's tick size. If the tick size cannot be parsed, zero
                                // decimals are used.
                                if (double.TryParse(iif.TickSize, out tickSize))
                                {
                                    string priceString = tickSize.ToString();
                                    // Example: a tick of 0.05 gives "0.05", where '.' is at index
                                    // 1, so pn = 4 - 1 - 1 = 2. A tick of 1 gives "1", which has
                                    // no '.', so pn = 0.
                                    if (priceString.IndexOf('.') > 0)
                                        pn = priceString.Length - priceString.IndexOf('.') - 1;
                                    else
                                        pn = 0;
                                }
                                else
                                {
                                    pn = 0;
                                }
                                // Rounds half away from zero to pn places and pads to exactly pn
                                // places. For example, with pn = 2, 12.345 becomes "12.35" and 3
                                // becomes "3.00".
                                theory = string.Format("{0:F" + pn + "}", Math.Round(Decimal.Parse(theory), pn, MidpointRounding.AwayFromZero));
                                // Every position row with the same symbol gets the same
                                // theoretical value.
                                foreach (Order.PositionData pd in Common.positionDatas2)
                                {
                                    if (pd.Symbol == OptionGreeksData.Symbol)
                                    {
                                        pd.Theory = theory;
                                    }
                                }
                            }
                            break;

                    }
                }
                else if (DataType == 1)
                {
                    string exchange = "";
                    string security = "";
                    string month = "";
                    string symbol = "";
                    long tradingPrice = 0;
                    long referencePrice = 0;
                    long upperLimitPrice = 0;
                    long lowerLimitPrice = 0;
                    long settlementPrice = 0;
                    long prevSettlementPrice = 0;
                    long bid = 0;
                    long ask = 0;
                    long change = 0;
                    string endDate = "";
                    string callPut = "";
                    int bidVol = 0;
                    int askVol = 0;
                    string strikePrice = "";
                    string future = "";
                    // SecurityType 1, 2 and 3 are read as stock, future and option quotes. Each
                    // case has its own try block. If a cast or read fails, the error is logged and
                    // the fields read so far are kept. If symbol is still empty, the row update
                    // below is skipped.
                    switch (SecurityType)
                    {
                        case 1:
                            try
                            {
                                GarviRex.QuoteDataStock quoteDate = (GarviRex.QuoteDataStock)QuoteData;
                                exchange = quoteDate.Exchange;
                                security = quoteDate.Security;
                                symbol = quoteDate.Symbol;
                                tradingPrice = quoteDate.TradingPrice;
                                referencePrice = quoteDate.ReferencePrice;
                                upperLimitPrice = quoteDate.UpperLimitPrice;
                                lowerLimitPrice = quoteDate.LowerLimitPrice;
                                bid = quoteDate.Bid;
                                ask = quoteDate.Ask;
                                change = quoteDate.Change;
                                bidVol = quoteDate.BidVolume;
                                askVol = quoteDate.AskVolume;
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        case 2:
                            try
                            {
                                GarviRex.QuoteDataFuture quoteDate = (GarviRex.QuoteDataFuture)QuoteData;
                                exchange = quoteDate.Exchange;
                                security = quoteDate.Security;
                                month = quoteDate.Month;
                                symbol = quoteDate.Symbol;
                                tradingPrice = quoteDate.TradingPrice;
                                referencePrice = quoteDate.ReferencePrice;
                                upperLimitPrice = quoteDate.UpperLimitPrice;
                                lowerLimitPrice = quoteDate.LowerLimitPrice;
                                bid = quoteDate.Bid;
                                ask = quoteDate.Ask;
                                change = quoteDate.Change;
                                bidVol = quoteDate.BidVolume;
                                askVol = quoteDate.AskVolume;

                                // An empty expiration date is logged and left empty.
                                if (TCoreAPI.Util.GetExpirationDate(quoteDate.Symbol) == "")
                                {
                                    endDate = "";
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "EndDate is empty " + quoteDate.Symbol);
                                }
                                else
                                {
                                    string tEnd = TCoreAPI.Util.GetExpirationDate(quoteDate.Symbol);//2016/10/18 parse symbol for end date
                                    // Turns an eight-character yyyyMMdd expiration string into
                                    // yyyy/MM/dd. A shorter string throws and is caught by the
                                    // surrounding try.
                                    endDate = tEnd.Substring(0, 4) + "/" + tEnd.Substring(4, 2) + "/" + tEnd.Substring(6, 2);
                                }


                                month = quoteDate.Month;
                                settlementPrice = quoteDate.SettlementPrice;
                                // The previous settlement price is taken from the quote's
                                // ReferencePrice.
                                prevSettlementPrice = quoteDate.ReferencePrice;
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        case 3:
                            try
                            {
                                GarviRex.QuoteDataOption quoteDate = (GarviRex.QuoteDataOption)QuoteData;
                                exchange = quoteDate.Exchange;
                                security = quoteDate.Security;
                                month = quoteDate.Month;
                                symbol = quoteDate.Symbol;
                                tradingPrice = quoteDate.TradingPrice;
                                referencePrice = quoteDate.ReferencePrice;
                                upperLimitPrice = quoteDate.UpperLimitPrice;
                                lowerLimitPrice = quoteDate.LowerLimitPrice;
                                bid = quoteDate.Bid;
                                ask = quoteDate.Ask;
                                change = quoteDate.Change;
                                bidVol = quoteDate.BidVolume;
                                askVol = quoteDate.AskVolume;
                                if (TCoreAPI.Util.GetExpirationDate(quoteDate.Symbol) == "")
                                {
                                    endDate = "";
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "EndDate is empty " + quoteDate.Symbol);
                                }
                                else
                                {
                                    string tEnd = TCoreAPI.Util.GetExpirationDate(quoteDate.Symbol);//2016/10/18 parse symbol for end date
                                    endDate = tEnd.Substring(0, 4) + "/" + tEnd.Substring(4, 2) + "/" + tEnd.Substring(6, 2);
                                }
                                // Only options fill callPut, strikePrice and future; stock and
                                // future quotes leave them empty, and that empty value is written
                                // to the rows.
                                callPut = quoteDate.CallPut;

                                //2016/10/04 處理執行價
                                strikePrice = quoteDate.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteDate.Symbol, quoteDate.StrikePrice);
                                month = quoteDate.Month;
                                settlementPrice = quoteDate.SettlementPrice;
                                prevSettlementPrice = quoteDate.ReferencePrice;
                                future = quoteDate.Future;
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        // Other security types stop the method here, so no row is updated.
                        default:
                            System.Diagnostics.Debug.WriteLine("OnCommandMsg: SecurityType:" + SecurityType + ", DataType:" + DataType + ", QuoteData:" + QuoteData.ToString());
                            return;
                    }
                    // Scans every position row for the quoted symbol. Each row has its own try
                    // block, so a failure on one row does not stop the others.
                    if (symbol != "")
                    {
                        for (int ii = 0; ii < Common.positionDatas2.Count; ii++)
                        {
                            try
                            {
                                PositionData po = Common.positionDatas2[ii];
                                if (po.Symbol == symbol)
                                {
                                    po.TradingPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, tradingPrice);
                                    // long.MinValue means there is no trade price. The row then
                                    // shows the reference price, and the local tradingPrice is
                                    // replaced too, so the trade color below and any later rows in
                                    // this loop use the reference price as well.
                                    if (tradingPrice == long.MinValue)
                                    {
                                        tradingPrice = referencePrice;
                                        po.TradingPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, referencePrice);
                                    }
                                    po.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, upperLimitPrice);
                                    po.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, lowerLimitPrice);
                                    po.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, referencePrice);
                                    po.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, settlementPrice);
                                    po.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(po.Symbol, prevSettlementPrice);

                                    TCoreAPI.Util.InstrumentInfo iif = TCoreAPI.Util.GetInstrumentInfo(symbol);

                                    decimal ts = 0;
                                    decimal mv = 0;
                                    // Market value needs a point value that parses. Without one
                                    // the row shows "-" and mv stays 0.
                                    if (decimal.TryParse(iif.PointValue, out ts))
                                    {
                                        decimal price = 0;
                                        decimal.TryParse(po.TradingPrice, out price);
                                        // If the trade price is missing or not positive, the
                                        // reference price is used. Example: price 100.5, point
                                        // value 50, Qty 2 gives mv = 10050; Side 2 turns this into
                                        // -10050.
                                        if (price <= 0) decimal.TryParse(po.ReferencePrice, out price);

                                        mv = price * ts * po.Qty;
                                        if (po.Side == 2) mv = -mv;

                                        // The "N" format uses group separators and two decimals in
                                        // the current culture, for example "-10,050.00".
                                        po.MarketValue = ((double)mv).ToString("N");
                                    }
                                    else
                                    {
                                        po.MarketValue = "-";
                                    }

                                    // The row color follows the sign of the market value: 1 for
                                    // positive, 2 for negative, 0 for zero, which includes the
                                    // case where the point value could not be parsed.
                                    int colorValue = 0;
                                    if (mv > 0)
                                        colorValue = 1;//上漲
                                    else if (mv < 0)
                                        colorValue = 2;//下跌
                                    else
                                        colorValue = 0;//平盤

                                    po.ColorValue = colorValue;

                                    string change1 = "";
                                    // A negative change shows ▼ with the absolute value, a
                                    // positive change shows ▲, and zero or a missing value
                                    // (long.MinValue) shows an empty string.
                                    if (change != long.MinValue)
                                        change1 = change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(change)))
                                        : change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, change)) : "";
                                    po.Change = change1;

                                    int color = 0;
                                    // A missing bid leaves the previous Bid text in place but
                                    // resets its color to 0. The ask below is handled the same
                                    // way.
                                    if (bid != long.MinValue)
                                    {
                                        po.Bid = TCoreAPI.Util.ConvertToDisplay(po.Symbol, bid);
                                        // The color code comes from Common.getColorType, which
                                        // compares the price with the reference and limit prices.
                                        color = Common.getColorType(1, bid, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    po.ColorBid = color;

                                    color = 0;
                                    if (ask != long.MinValue)
                                    {
                                        po.Ask = TCoreAPI.Util.ConvertToDisplay(po.Symbol, ask);
                                        color = Common.getColorType(1, ask, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    po.ColorAsk = color;

                                    int colorTrade = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    po.ColorTrade = colorTrade;

                                    // The limit-price columns always get fixed color codes 3 and
                                    // 4.
                                    po.ColorUpper = 3;
                                    po.ColorLower = 4;

                                    // The position's average price is colored against the same
                                    // reference and limit prices as the live prices.
                                    long avgPrice = po.AvgPrice;
                                    int colorAvgPrice = Common.getColorType(1, avgPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    po.ColorAvgPrice = colorAvgPrice;

                                    po.CallPut = callPut;
                                    // EndDate is written only while it is still empty, so the
                                    // first quote that carries a date sets it.
                                    if (po.EndDate == null || po.EndDate == "")
                                    {
                                        po.EndDate = endDate;
                                        // EndDate is one of the grouping keys in SetGroup, so the
                                        // view is refreshed to regroup. The refresh is posted
                                        // through the control's Dispatcher at Background priority,
                                        // so it runs on the UI thread after the current work.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)delegate
                                        {
                                            try
                                            {
                                                if (view != null) view.Refresh();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        });
                                    }
                                    po.BidVolume = bidVol;
                                    po.AskVolume = askVol;
                                    po.StrikePrice = strikePrice;
                                    po.Month = month;
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clearing first keeps grouping to a single level. Tag "1" groups by Underlying, "2" by
        /// EndDate, "3" by Strategy, and any other tag leaves the view ungrouped.
        /// </summary>
        private void SetGroup(string type)
        {
            view.GroupDescriptions.Clear();
            switch (type)
            {
                case "1":
                    view.GroupDescriptions.Add(new PropertyGroupDescription("Underlying"));
                    break;
                case "2":
                    view.GroupDescriptions.Add(new PropertyGroupDescription("EndDate"));
                    break;
                case "3":
                    view.GroupDescriptions.Add(new PropertyGroupDescription("Strategy"));
                    break;
                default:
                    break;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = sender as ComboBox;

            if (combobox != null)
            {
                var item = combobox.SelectedItem as ComboBoxItem;

                if (item != null)
                {
                    // The selected ComboBoxItem's Tag must be set, because it is turned into the
                    // grouping key with ToString.
                    SetGroup(item.Tag.ToString());
                }
            }
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Selection events can arrive before the grid exists; nothing is done until myDataGrid
            // is set.
            if (myDataGrid == null) return;

            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                ComboBoxItem comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
                if (comboBoxItem != null)
                {
                    // Tags "1" to "4" show one of grid columns 5 to 8 at star width, which takes
                    // the remaining space, and set the other three to zero width. The grid needs
                    // at least nine columns.
                    switch (comboBoxItem.Tag.ToString())
                    {
                        case "1":
                            myDataGrid.Columns[5].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                            myDataGrid.Columns[6].Width = new DataGridLength(0);
                            myDataGrid.Columns[7].Width = new DataGridLength(0);
                            myDataGrid.Columns[8].Width = new DataGridLength(0);
                            break;
                        case "2":
                            myDataGrid.Columns[6].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                            myDataGrid.Columns[5].Width = new DataGridLength(0);
                            myDataGrid.Columns[7].Width = new DataGridLength(0);
                            myDataGrid.Columns[8].Width = new DataGridLength(0);
                            break;
                        case "3":
                            myDataGrid.Columns[7].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                            myDataGrid.Columns[5].Width = new DataGridLength(0);
                            myDataGrid.Columns[6].Width = new DataGridLength(0);
                            myDataGrid.Columns[8].Width = new DataGridLength(0);
                            break;
                        case "4":
                            myDataGrid.Columns[8].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                            myDataGrid.Columns[5].Width = new DataGridLength(0);
                            myDataGrid.Columns[6].Width = new DataGridLength(0);
                            myDataGrid.Columns[7].Width = new DataGridLength(0);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the displayed quote fields and their colors from another row with the same symbol
        /// that already has a trade price. This lets a newly shown row show prices before the next
        /// tick. If several rows match, the last one in the collection wins.
        /// </summary>
        private void SetQuoteData(PositionData pd)
        {
            foreach (PositionData pd1 in Common.positionDatas2)
            {
                if (pd1 != pd)
                {
                   if (pd1.Symbol == pd.Symbol&& (pd1.TradingPrice != null && pd1.TradingPrice != ""))
                    {
                        pd.Bid = pd1.Bid;
                        pd.Ask = pd1.Ask;
                        pd.TradingPrice = pd1.TradingPrice;
                        pd.Mid = pd1.Mid;
                        pd.Liquidation = pd1.Liquidation;
                        pd.Theory = pd1.Theory;
                        pd.EndDate = pd1.EndDate;
                        pd.ColorBid = pd1.ColorBid;
                        pd.ColorAsk = pd1.ColorAsk;
                        pd.ColorTrade = pd1.ColorTrade;
                        pd.ColorMid = pd1.ColorMid;
                        pd.ColorLiquidation = pd1.ColorLiquidation;
                        pd.ColorTheory = pd1.ColorTheory;
                    }
                }
            }
        }

        private void SetFilter(string symbol = "")
        {
            // The filter runs for each item on every view refresh, so its side effects
            // (subscribing and copying quote data) happen during filtering.
            if (view != null)
            {
                view.Filter = item =>
                {
                    PositionData pd = item as PositionData;
                    if (pd != null)
                    {
                        // A row is shown only if the current ToggleButtons.groupID has an entry
                        // and that entry lists the row's "BrokerID-Account" key. In all other
                        // cases the row is hidden.
                        if(Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                        {
                            if(Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-"+pd.Account))
                            {
                                // Detail rows with a UID stay hidden until their group's UID has
                                // been added to list_expand_group by Button_Click.
                                if (pd.IsDetail && pd.UID != "")
                                {
                                    if (!list_expand_group.Contains(pd.UID))
                                    {
                                        return false;
                                    }
                                }
                                // The first time a symbol passes the filter, its quote and Greeks
                                // subscriptions are sent on a new thread so filtering does not
                                // wait for them.
                                if (!m_subSymbolList.Contains(pd.Symbol))
                                {
                                    new System.Threading.Thread(() =>
                                    {
                                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pd.Symbol);
                                        TCoreAPI.Quote.SubGreeks(QuoteAPI, pd.Symbol, "");
                                    }).Start();
                                    // The symbol is recorded at once, before the subscription
                                    // thread finishes, so later filter passes do not subscribe it
                                    // again.
                                    m_subSymbolList.Add(pd.Symbol);
                                }
                                else
                                {
                                    // For a symbol that is already subscribed, the row gets quote
                                    // data copied from a row that has already received it.
                                    SetQuoteData(pd);
                                }
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                    else
                    {
                        if(m_subSymbolList.Contains(pd.Symbol))
                        {
                            bool ShowUnsubSymbol = true;
                            foreach (var i in myDataGrid.Items)
                            {
                                if (((PositionData)i).Symbol == pd.Symbol && ((PositionData)i).IsShow == true)
                                {
                                    ShowUnsubSymbol = false;
                                    break;
                                }
                            }
                            if (ShowUnsubSymbol)
                            {
                                new System.Threading.Thread(() =>
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, pd.Symbol);
                                }).Start();
                                m_subSymbolList.Remove(pd.Symbol);
                                if (pd.Future != null && pd.Future != "")
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, pd.Future);
                                    m_subSymbolList.Remove(pd.Future);
                                }
                            }
                        }
                    }
                    return false;
                };
                // Refresh applies the new predicate to every item at once.
                view.Refresh();
            }
        }
        /// <summary>
        /// Toggles a group row's expansion. The button's Tag must hold the row's PositionData. Its
        /// UID is added to or removed from list_expand_group, which the filter reads on the next
        /// view refresh.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
                               {
            Button b = sender as Button;
            PositionData pDetail = b.Tag as PositionData;
            if (pDetail != null)
            {
                if (!pDetail.IsExpand)
                {
                    list_expand_group.Add(pDetail.UID);
                    pDetail.IsExpand = true;
                }
                else
                {
                    // The Contains check means a UID that is not in the list is simply skipped
                    // when collapsing.
                    if (list_expand_group.Contains(pDetail.UID)) list_expand_group.Remove(pDetail.UID);
                    pDetail.IsExpand = false;
                }
            }
        }
        /// <summary>
        /// Dispatches on the message group name. "OrderManager_SetFilter" installs the filter again
        /// and refreshes, and "OrderManager_RefreshPositionData" re-runs the existing filter,
        /// sorting and grouping. Any exception, including one from a null Group, is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if(Group.ToString()== "OrderManager_SetFilter")
                {
                    SetFilter();
                }
                else if(Group.ToString()== "OrderManager_RefreshPositionData")
                {
                    if (view != null) view.Refresh();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
