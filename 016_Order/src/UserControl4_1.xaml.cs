/*
 * Shows the shared position list in a WPF DataGrid and keeps its price, Greeks, colour and
 * market-value columns current from the quote client; it also lets the user filter, group, analyse
 * and open order or exercise windows for rows. TCoreAPI quote callbacks reach
 * QuoteAPI_OnQuoteData, which sends plain quotes to OnQuote and Greeks to OnQuoteGreeks; both
 * write straight into matching PositionData rows of Common.positionDatas2, the grid's ItemsSource.
 * Which rows that collection holds is decided by SetFilter: it copies rows in from
 * Common.list_all_position2 and drops those outside the current group, product type and the
 * symbol, account and currency popup filters. Framework messages handled in OnFrameworkMessageEx,
 * the filter popup's OK button, row checkboxes and the Loaded handler all end by calling
 * SetFilter. Only the first instance built runs the constructor's setup; the quote client, the
 * order window and self are static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

using static I4Framework.Define;
using GarviRex;
using TCoreAPI;
using I4Framework;
using System.Threading;
using System.Windows.Threading;

using Newtonsoft.Json;
using NewOrderBox;
using OrderBoxWindow = BraroVan.OrderBoxWindow;
using System.Windows.Controls.Primitives;
using System.Collections.Concurrent;


namespace Order
{
    public partial class UserControl4_1 : UserControl
    {
       
        #region 預設屬性及自定義屬性
        /// <summary>
        /// Set by the constructor to the first instance only; the column-restore calls and
        /// RestoreColumnSetting reach the grid through it, so any later instance's own grid is
        /// never touched by them.
        /// </summary>
        public static UserControl4_1 self = null;
        /// <summary>
        /// Quote client shared by every instance. The constructor starts it on a background thread
        /// only while it is null, and the Open-chart menu item publishes through it.
        /// </summary>
        public static LormeLinAPIEx QuoteAPI = null;

        bool isConnected = false;

        // 登入前資料
        public static List<string> m_subSymbolList = new List<string>();

        /// <summary>
        /// Collection view whose GroupDescriptions SetGroup replaces; while it stays null SetGroup
        /// returns at once and no grouping is applied.
        /// </summary>
        ListCollectionView view = null;

        /// <summary>
        /// Lets UserControl_Loaded run its one-time setup only on the first Loaded event. WPF
        /// raises Loaded again each time the control is re-attached to a visual tree, and the tail
        /// of that handler still runs every time.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Display names of the current grouping levels, in the same order as the group
        /// descriptions. SetGroup rebuilds it on each call.
        /// </summary>
        public List<string> group_list = new List<string>();
        /// <summary>
        /// Data context of the control. The analysis message handlers and CheckBox_Click write its
        /// EnableAnalysisAll and IsAnalysisAll flags.
        /// </summary>
        SOData sodata = new SOData();

        /// <summary>
        /// First quote object seen for each symbol. OnQuote stores a packet only when the key is
        /// absent, so later quotes never replace the cached one.
        /// </summary>
        ConcurrentDictionary<string,object> dict_quoteData = new ConcurrentDictionary<string,object>();
        /// <summary>
        /// Same first-seen cache for Greeks packets, filled by OnQuoteGreeks.
        /// </summary>
        ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();


        /// <summary>
        /// One-shot 10-second timer armed by the Reload button. Whichever comes first, the
        /// OrderManager_PositionReloadOK message or the timeout callback, disposes it and sets it
        /// back to null so the next Reload can arm a new one.
        /// </summary>
        Timer reloadTimer = null;
        /// <summary>
        /// One-shot timer behind StartRefreshTimer; a non-null value means a refresh is already
        /// pending, and further requests are ignored until it fires.
        /// </summary>
        Timer refreshTimer = null;

        /// <summary>
        /// Single order window shared by all instances. ShowOrderBox builds it on first use and
        /// afterwards only refills its OrderBox content through SetData.
        /// </summary>
        public static OrderBoxWindow orderBoxWin = null;
        /// <summary>
        /// App property read once in the constructor; the value "1" leaves the Flash item out of
        /// the context menu, and any other value includes it.
        /// </summary>
        string OrderManager_Jalrelor = "0";

        Order.Converter.GroupPLConverter groupPLConverter = null;

        /// <summary>
        /// Row under the pointer at the last right-click, or null when that click did not land on a
        /// row cell; the Flash and Open-chart menu actions read it.
        /// </summary>
        PositionData temp_position_data = null;

        /// <summary>
        /// Display index of the column under the last right-click, whether on a header or a cell.
        /// </summary>
        int frozenColumnIndex = -1;


        #endregion

        #region 持倉表 Filter internal
        /// <summary>
        /// Applied symbol filter. When it is non-empty, SetFilter keeps only rows whose Symbol is
        /// in it; when empty, symbols are not filtered. The _temp list is the snapshot taken when
        /// the popup opens, restored by Cancel and cleared by OK.
        /// </summary>
        List<string> list_filter_symbol = new List<string>();
        List<string> list_filter_symbol_temp = new List<string>();

        /// <summary>
        /// Applied broker-account filter, holding keys of the form BrokerID-Account, with its
        /// Cancel snapshot; empty means every account of the group is shown.
        /// </summary>
        List<string> list_filter_brokerAcc = new List<string>();
        List<string> list_filter_brokerAcc_temp = new List<string>();

        /// <summary>
        /// Applied currency filter, compared with each row's CurrencyToClient, with its Cancel
        /// snapshot.
        /// </summary>
        List<string> list_filter_currency = new List<string>();
        List<string> list_filter_currency_temp = new List<string>();

        /// <summary>
        /// Which popup filter is open: "product", "account" or "currency". The checkbox, OK, Cancel
        /// and select-all handlers act only on the lists of this type.
        /// </summary>
        string filter_type = "";
        #endregion

        #region Inital
        /// <summary>
        /// The order of steps matters: saved column settings are restored first, and the
        /// placeholder-column pass near the end runs afterwards. As a result, headers that are
        /// empty or NULLCOL end up hidden whatever the saved settings said.
        /// </summary>
        public UserControl4_1()
        {
            InitializeComponent();

            // 在Constructor中判斷是否為第一次進來的User Control，確保Singleton
            if (self == null)
                self = this;
            else
                return;

            // Read once here; CreateContentMenu checks it each time it builds the menu.
            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();

            // Bindings in the XAML resolve against sodata. The analysis select-all stays disabled
            // until an OrderManager_EnableAnalysisAll message carries "1".
            this.DataContext = sodata;
            sodata.EnableAnalysisAll = false;

            // Applies the saved column order and visibility stored under this key to the grid,
            // passing the singleton as the owner.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", self);

            this.btn_allclose.Click += btn_allclose_Click;
            this.btn_reload.Click += btn_reload_Click;
            this.btn_clearFilter.Click += new RoutedEventHandler(btn_clearFilter_Click);
            this.btn_group.Click += new RoutedEventHandler(btn_group_Click);

            // A left-click toggles a row's IsFilter, a right-click records the row and column for
            // the context menu, and a column drag calls SaveColumnSetting.
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            
            // The grid shows the shared collection directly, so every Insert and Remove that
            // SetFilter performs on Common.positionDatas2 changes the visible rows.
            myDataGrid.ItemsSource = Common.positionDatas2;

            // Each group name registered here is one that OnFrameworkMessageEx branches on; a new
            // message needs both a registration and a branch there.
            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_ReCalcPL", false);
            Func.RegisterMessage(this, "OrderManager_AddAllPosition", false);
            Func.RegisterMessage(this, "OrderManager_PositionReloadOK", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);            
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);

            // QuoteAPI is static, so only the first construction that finds no client starts the
            // init thread; that thread runs bt once and ends.
            if ( QuoteAPI == null )
            {
                Thread startThread = new Thread(new ThreadStart(bt));
                startThread.Start();
            }
                

            // The popup centres on its placement target, which image_filter_MouseLeftButtonDown
            // sets to the clicked filter icon before opening it.
            floatingFilter.Placement = PlacementMode.Center;

            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            // Installs the group container style selector from resources. SetGroup adds a style
            // like this one again only when the collection has become empty.
            GroupStyle groupStyle = new GroupStyle();
            groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;            
            myDataGrid.GroupStyle.Add(groupStyle);

            groupPLConverter = this.FindResource("groupPLConverter") as Order.Converter.GroupPLConverter;            

            // Hides placeholder columns. A text column is hidden when its header is null, empty or
            // exactly NULLCOL; a template column is also hidden when its header is NULLCOL after
            // trimming spaces. RestoreColumnSetting repeats the same rule.
            foreach ( object col in self.myDataGrid.Columns )
            {
                DataGridTextColumn col1 = col as DataGridTextColumn;
                if (col1 != null)
                {
                   if ((col1.Header == null || col1.Header.ToString() == "") || col1.Header.ToString() == "NULLCOL")
                   {
                       col1.Visibility = Visibility.Collapsed;
                   }
                }

                DataGridTemplateColumn col2 = col as DataGridTemplateColumn;
                if ( col2 != null )
                {
                    if ((col2.Header == null || col2.Header.ToString() == "") || col2.Header.ToString().Trim(' ') == "NULLCOL")
                    {
                        col2.Visibility = Visibility.Collapsed;
                    }
                }
            }

            ResetFilterStyle();

            // The Dark theme recolours the filter popup's text and backgrounds, while the inner
            // border brush below is set for every theme.
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
            }
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
        }

        private void ResetFilterStyle()
        {
        }
        #endregion

        #region Mouse Left Button Up
        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header. A click on empty
        /// grid space or on a header clears the selection. A click on a cell flips IsFilter on the
        /// grid's SelectedItem, the row the click has already selected.
        /// </summary>
        void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);

                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;                    
                    return;
                }


                if (dep is DataGridCell)
                {
                    PositionData posData = myDataGrid.SelectedItem as PositionData;
                    if (posData != null)
                    {
                        // Each click toggles the flag, so a second click on the same row restores
                        // it.
                        posData.IsFilter = !posData.IsFilter;
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Clear Filter
        /// <summary>
        /// Empties all three applied filters and their snapshots, then reuses the OK handler. That
        /// handler closes the popup, restyles the header of whichever filter type was last opened,
        /// hides this button because every list is now empty, and reruns SetFilter.
        /// </summary>
        void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_symbol.Clear();
                list_filter_symbol_temp.Clear();

                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();

                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                
                ResetFilterStyle();
                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region QuoteAPI Event
        /// <summary>Creates the shared quote client, wires its events and connects it.</summary>
        private void bt()
        {
            // Runs on the thread started by the constructor. The client returned by Quote.Init is
            // stored in the static field, and the two handlers passed here receive its command
            // messages and quote data.
            QuoteAPI = TCoreAPI.Quote.Init(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Routes quote callbacks by DataType: Greeks go to OnQuoteGreeks and plain quotes to
        /// OnQuote, and any other data type is ignored. Exceptions from either path are logged
        /// here, so a bad packet never propagates back into the quote client.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // (1) Quote
                // (6) Quote Greeks
                
                if (DataType == (int)Define.QUOTE_DATA_TYPE.GREEKS_DATA)
                {
                    OnQuoteGreeks(QuoteData, SecurityType);                    
                    return;
                }



                if (DataType == (int)Define.QUOTE_DATA_TYPE.QUOTE_DATA)
                {
                    OnQuote(QuoteData, SecurityType);                   
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns one Greeks packet into display text and raw longs on every row of
        /// Common.positionDatas2 with the same symbol. Each raw long is divided by 10,000,000,000,
        /// with Delta divided by a further 100, and rounded to a digit count from Common.
        /// long.MinValue marks a missing field and gives "0", "-" or 0 depending on the field.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string HV20 = "";
                string IV = "";
                string BIV = "";
                string SIV = "";
                string PIV = "";
                string Rho = "";
                string TheoryPrice = "";
                string Margin = "";

                // A direct cast: a packet that is not OptionGreeks throws InvalidCastException,
                // which the outer catch logs, and no row is updated.
                OptionGreeks greekdata = (OptionGreeks)QuoteData;

                // Keeps only the first Greeks packet per symbol; a packet with an empty symbol is
                // never cached.
                if (greekdata.Symbol != "" && !dict_quoteDataGreeks.ContainsKey(greekdata.Symbol))
                    dict_quoteDataGreeks[greekdata.Symbol] = QuoteData;

                // Worked example: with frac_IV at 2 and a raw HV_W4 of 2534000000, the division
                // gives 0.2534, which rounds to 0.25 and prints as "0.25".
                HV20 = greekdata.HV_W4 == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekdata.HV_W4 / 10000000000M, Common.frac_IV));
                IV = greekdata.ImpVol == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekdata.ImpVol / 10000000000M, Common.frac_IV));
                BIV = greekdata.BIV == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekdata.BIV / 10000000000M, Common.frac_IV));
                SIV = greekdata.SIV == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekdata.SIV / 10000000000M, Common.frac_IV));
                PIV = greekdata.PreImpVol == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekdata.PreImpVol / 10000000000M, Common.frac_IV));
                // Rho, theoretical value and margin show "-" for a missing value, while the
                // volatility fields above show "0".
                Rho = greekdata.Rho == long.MinValue ? "-" : String.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)greekdata.Rho / 10000000000M, Common.frac_Rho));

                // No rounding here: TheoryPrice is cut to tick precision further down, while
                // Margin keeps the full quotient.
                TheoryPrice = greekdata.TheoVal == long.MinValue ? "-" : ((decimal)greekdata.TheoVal / 10000000000M).ToString();

                Margin = greekdata.Margin == long.MinValue ? "-" : ((decimal)greekdata.Margin / 10000000000M).ToString();

                // Delta gets the extra division by 100: a raw 5000000000 gives 5000000000 / 10^10
                // / 100 = 0.005 before rounding to frac_Delta digits. A missing Greek becomes 0
                // here rather than a dash.
                decimal Delta = greekdata.Delta == long.MinValue ? 0 : Math.Round((decimal)greekdata.Delta / 10000000000M / 100M, Common.frac_Delta);
                decimal Gamma = greekdata.Gamma == long.MinValue ? 0 : Math.Round((decimal)greekdata.Gamma / 10000000000M, Common.frac_Gamma);
                decimal Theta = greekdata.Theta == long.MinValue ? 0 : Math.Round((decimal)greekdata.Theta / 10000000000M, Common.frac_Theta);
                decimal Vega = greekdata.Vega == long.MinValue ? 0 : Math.Round((decimal)greekdata.Vega / 10000000000M, Common.frac_Vega);

                

                // 調整理論價的小數位數 (依TickSize)
                if (TheoryPrice != "" && TheoryPrice != "-")
                {
                        // The digit count comes from the printed tick size. "0.05" has its '.' at
                        // index 1 and length 4, so 4 - 1 - 1 = 2 digits; "1" has no '.' and gives
                        // 0. A tick size that does not parse also gives 0.
                        var insInfo = Util.GetInstrumentInfo(greekdata.Symbol);
                        double tick = 0;
                        int digit = -1;
                        if (Double.TryParse(insInfo.TickSize, out tick))
                        {
                            string d = tick.ToString();
                            if (d.IndexOf('.') > 0)
                                digit = d.Length - d.IndexOf('.') - 1;
                            else
                                digit = 0;
                        }
                        else
                        {
                            digit = 0;
                        }
                        decimal a;
                        // Rounds half away from zero, so 12.345 with 2 digits becomes 12.35. If
                        // TryParse fails, a stays 0 and the result is zero printed with that many
                        // digits.
                        decimal.TryParse(TheoryPrice, out a);
                        TheoryPrice = String.Format("{0:F" + digit + "}", Math.Round(a, digit, MidpointRounding.AwayFromZero));
                    
                }
               
                // Index loop over the live collection. Each row is updated inside its own try, so
                // one failing row is logged and the remaining rows still update.
                for (int i = 0; i < Common.positionDatas2.Count; i++)
                {
                    try
                    {
                        PositionData pdata = Common.positionDatas2[i];

                        if (pdata.Symbol == greekdata.Symbol)
                        {
                            // The row keeps the first Greeks packet it received; later packets
                            // only refresh its fields.
                            if (pdata.QuoteDataGreeks == null)
                                pdata.QuoteDataGreeks = QuoteData;

                            string delta_format = String.Format("{0:F" + Common.frac_Delta + "}", Delta);

                            // Symbols starting with "TC.F." always show a delta of 1, and
                            // DeltaLong is set to 10^10, which is 1 under the same scaling; other
                            // symbols keep the raw packet delta.
                            if (greekdata.Symbol.StartsWith("TC.F."))
                            {
                                delta_format = String.Format("{0:F" + Common.frac_Delta + "}", 1);
                                pdata.DeltaLong = 10000000000;
                            }
                            else
                                pdata.DeltaLong = greekdata.Delta;

                            string gamma_format = String.Format("{0:F" + Common.frac_Gamma + "}", Gamma);

                            string theta_format = String.Format("{0:F" + Common.frac_Theta + "}", Theta);

                            string vega_format = String.Format("{0:F" + Common.frac_Vega + "}", Vega);

                            int side = pdata.Qty;

                            if (pdata.SumShortQty > pdata.SumLongQty)
                            {
                                side = -side;
                            }                            

                            // Volatility strings and raw Gamma, Theta and Vega longs are stored
                            // alongside the formatted Greek strings, so both forms stay available
                            // on the row.
                            pdata.HV20 = HV20;
                            pdata.IV = IV;
                            pdata.BIV = BIV;
                            pdata.SIV = SIV;
                            pdata.PIV = PIV;

                            pdata.GammaLong = greekdata.Gamma;
                            pdata.ThetaLong = greekdata.Theta;
                            pdata.VegaLong = greekdata.Vega;

                            pdata.Delta = delta_format;
                            pdata.Gamma = gamma_format;
                            pdata.Theta = theta_format;
                            pdata.Vega = vega_format;
                            pdata.Rho = Rho;

                            pdata.Theory = TheoryPrice;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Normalises one quote packet and copies it onto matching rows. SecurityType 1, 2 and 3
        /// are cast to the stock, future and option quote classes, and any other type returns at
        /// once. A failed cast inside a case is logged and leaves symbol empty, so nothing after
        /// the switch runs. Rows with the same symbol get prices, colours and market value; rows
        /// whose Future equals the symbol get the underlying-future columns.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string exchange = "";
                string security = "";
                string securityName = "";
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
                string callPut = "";
                string endDate = "";
                int bidVolume = 0;
                int askVolume = 0;
                string strikePrice = "";
                string future = "";
                string optionStyle = "";
                string setPRIADJ = "";

                switch (SecurityType)
                {
                    case 1: // Stock
                        try
                        {
                            QuoteDataStock stkData = (QuoteDataStock)QuoteData;
                            exchange = stkData.Exchange;
                            security = stkData.Security;
                            securityName = stkData.SecurityName;
                            symbol = stkData.Symbol;
                            tradingPrice = stkData.TradingPrice;
                            // The trading price falls back to the reference price and then to the
                            // previous close whenever it is zero or negative. For example,
                            // TradingPrice 0, ReferencePrice 0 and YClosedPrice 1234 give 1234.
                            if (tradingPrice <= 0) tradingPrice = stkData.ReferencePrice;
                            if (tradingPrice <= 0) tradingPrice = stkData.YClosedPrice;
                            referencePrice = stkData.ReferencePrice;
                            upperLimitPrice = stkData.UpperLimitPrice;
                            lowerLimitPrice = stkData.LowerLimitPrice;
                            bid = stkData.Bid;
                            ask = stkData.Ask;
                            change = stkData.Change;
                            bidVolume = stkData.BidVolume;
                            askVolume = stkData.AskVolume;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case 2: // Future
                        try
                        {
                            QuoteDataFuture futData = (QuoteDataFuture)QuoteData;
                            exchange = futData.Exchange;
                            security = futData.Security;
                            securityName = futData.SecurityName;
                            month = futData.Month;
                            symbol = futData.Symbol;
                            tradingPrice = futData.TradingPrice;
                            if (tradingPrice <= 0) tradingPrice = futData.ReferencePrice;
                            if (tradingPrice <= 0) tradingPrice = futData.YClosedPrice;
                            referencePrice = futData.ReferencePrice;
                            upperLimitPrice = futData.UpperLimitPrice;
                            lowerLimitPrice = futData.LowerLimitPrice;
                            bid = futData.Bid;
                            ask = futData.Ask;
                            change = futData.Change;
                            bidVolume = futData.BidVolume;
                            askVolume = futData.AskVolume;
                            settlementPrice = futData.SettlementPrice;
                            // For futures and options the previous-settlement column is filled
                            // from the reference price; stocks leave both settlement values at 0.
                            prevSettlementPrice = futData.ReferencePrice;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case 3: // Option
                        try
                        {
                            QuoteDataOption optData = (QuoteDataOption)QuoteData;
                            exchange = optData.Exchange;
                            security = optData.Security;
                            securityName = optData.SecurityName;
                            month = optData.Month;
                            symbol = optData.Symbol;
                            tradingPrice = optData.TradingPrice;
                            if (tradingPrice <= 0) tradingPrice = optData.ReferencePrice;
                            if (tradingPrice <= 0) tradingPrice = optData.YClosedPrice;
                            referencePrice = optData.ReferencePrice;
                            upperLimitPrice = optData.UpperLimitPrice;
                            lowerLimitPrice = optData.LowerLimitPrice;
                            bid = optData.Bid;
                            ask = optData.Ask;
                            change = optData.Change;
                            bidVolume = optData.BidVolume;
                            askVolume = optData.AskVolume;
                            setPRIADJ = Util.GetInstrumentInfo(symbol).SetPRIADJ;

                            // Expiration text is re-cut by position: the first four characters,
                            // then two, then two, joined with '/'. An empty value leaves endDate
                            // empty, and a value shorter than eight characters throws inside this
                            // case's try.
                            if (Util.GetExpirationDate(optData.Symbol) == "")
                            {
                                endDate = "";
                            }
                            else
                            {
                                string date = Util.GetExpirationDate(optData.Symbol);
                                endDate = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                            }

                            callPut = optData.CallPut;
                            // A missing strike, marked by long.MinValue, leaves the strike text
                            // empty.
                            strikePrice = optData.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(optData.Symbol, optData.StrikePrice);
                            settlementPrice = optData.SettlementPrice;
                            prevSettlementPrice = optData.ReferencePrice;
                            future = optData.Future;
                            // optionStyle is set only from a non-empty packet value, and the row's
                            // OptionStyle is written only when it is non-empty, so an earlier
                            // style on the row survives empty packets.
                            if (optData.OptionStyle != "") optionStyle = optData.OptionStyle;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    default:
                        return;
                }

                // An empty symbol means the cast failed or the packet carried none, and such
                // packets are dropped without touching any row.
                if (symbol != "")
                {
                    if (!dict_quoteData.ContainsKey(symbol))
                        dict_quoteData[symbol] = QuoteData;

                    // With no positionData given, every displayed row is scanned for the symbol or
                    // for a matching underlying future.
                    if (positionData == null)
                    {
                        for (int i = 0; i < Common.positionDatas2.Count; i++)
                        {
                            try
                            {
                                PositionData pdata = Common.positionDatas2[i];

                                // Rows whose BrokerID-Account key is not in Common.accountMap are
                                // skipped. The key list is rebuilt from the map for every row.
                                if (!Common.accountMap.Keys.ToList<string>().Contains(pdata.BrokerID + "-" + pdata.Account)) continue;

                                if (pdata.Symbol == symbol)
                                {
                                    if (pdata.QuoteData == null)
                                        pdata.QuoteData = QuoteData;

                                    // Each raw price is turned into display text per symbol by
                                    // Util.ConvertToDisplay before it is stored on the row.
                                    pdata.TradingPrice = Util.ConvertToDisplay(pdata.Symbol, tradingPrice);
                                    pdata.UpperLimitPrice = Util.ConvertToDisplay(pdata.Symbol, upperLimitPrice);
                                    pdata.LowerLimitPrice = Util.ConvertToDisplay(pdata.Symbol, lowerLimitPrice);
                                    pdata.ReferencePrice = Util.ConvertToDisplay(pdata.Symbol, referencePrice);
                                    pdata.SettlementPrice = Util.ConvertToDisplay(pdata.Symbol, settlementPrice);
                                    pdata.PrevSettlementPrice = Util.ConvertToDisplay(pdata.Symbol, prevSettlementPrice);

                                    // 市值
                                    var insInfo = Util.GetInstrumentInfo(symbol);
                                    // Market value is price × point value × Qty, with the sign
                                    // flipped when Side is 2. Example: price "10.5", point value
                                    // "100" and Qty 3 give 3150, or -3150 for Side 2, printed with
                                    // "N" as 3,150.00 under an en-US culture. If the point value
                                    // does not parse, the column shows "-" and marketValue stays
                                    // 0.
                                    decimal pointValue = 0M;
                                    decimal marketValue = 0M;
                                    if (decimal.TryParse(insInfo.PointValue, out pointValue))
                                    {
                                        decimal price;
                                        decimal.TryParse(pdata.TradingPrice, out price);
                                        // The display price is parsed back to a number; a missing
                                        // or non-positive trading price falls back to the
                                        // reference price text.
                                        if (price <= 0M) decimal.TryParse(pdata.ReferencePrice, out price);

                                        marketValue = price * pointValue * pdata.Qty;
                                        if (pdata.Side == 2) marketValue = -marketValue;

                                        pdata.MarketValue = ((double)marketValue).ToString("N");
                                    }
                                    else
                                    {
                                        pdata.MarketValue = "-";
                                    }

                                    // Colour code for the market value: 1 when positive, 2 when
                                    // negative, and 0 when zero or when the point value did not
                                    // parse.
                                    int colorValue = 0;
                                    if (marketValue > 0M) colorValue = 1;
                                    else if (marketValue < 0M) colorValue = 2;
                                    pdata.ColorValue = colorValue;

                                    // After every matching quote the row is passed to CalculatePL,
                                    // and UserControl4, when its self is set, gets
                                    // SendTotalPLToMargin for the row's BrokerID-Account key.
                                    CalculatePL(pdata);
                                    UserControl4.self?.SendTotalPLToMargin(pdata.BrokerID + "-" + pdata.Account);

                                    string changeText = "";
                                    // Change text shows ▼ with the absolute value when negative, ▲
                                    // when positive, and an empty string for zero; long.MinValue
                                    // also leaves it empty.
                                    if (change != long.MinValue)
                                    {
                                        changeText = change < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change)))
                                            : change > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    pdata.Change = changeText;

                                    int colorBid = 0;
                                    // A missing bid keeps the row's previous Bid text but resets
                                    // its colour to 0; the ask below works the same way.
                                    if (bid != long.MinValue)
                                    {
                                        pdata.Bid = Util.ConvertToDisplay(pdata.Symbol, bid);
                                        // Common.getColorType picks the colour type from this
                                        // price against the reference and limit prices, with 1 as
                                        // the first argument for every cell here.
                                        colorBid = Common.getColorType(1, bid, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    pdata.ColorBid = colorBid;

                                    int colorAsk = 0;
                                    if (ask != long.MinValue)
                                    {
                                        pdata.Ask = Util.ConvertToDisplay(pdata.Symbol, ask);
                                        colorAsk = Common.getColorType(1, ask, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    pdata.ColorAsk = colorAsk;

                                    pdata.ColorTrade = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                    // 結算價
                                    int colorSettlement = 0;
                                    // Settlement columns update only when the converted settlement
                                    // text is non-empty and not "-". The change is settlement
                                    // minus reference: 0 shows "-", otherwise ▲ or ▼ with the
                                    // converted difference. The percent is diff / reference × 100
                                    // with two decimals, so raw 10500 against 10000 gives "5.00%",
                                    // and a zero reference gives "－".
                                    if (pdata.SettlementPrice != null && pdata.SettlementPrice != "-" && pdata.SettlementPrice != "")
                                    {
                                        colorSettlement = Common.getColorType(1, settlementPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                        string settlementChange = "";
                                        long diff = settlementPrice - referencePrice;
                                        if (diff == 0)
                                        {
                                            settlementChange = "-";
                                        }
                                        else if (diff != long.MinValue)
                                        {
                                            settlementChange = diff < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(diff)))
                                                : diff > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, diff)) : "";
                                        }
                                        pdata.SettlementPriceChange = settlementChange;

                                        string settlementPercent = "0.00%";
                                        if (referencePrice == 0)
                                            settlementPercent = "－";
                                        else
                                            settlementPercent = String.Format("{0:0.00}%", (double)diff / (double)referencePrice * 100d);
                                        pdata.SettlementPriceChangePercent = settlementPercent;
                                    }
                                    // When the settlement block is skipped, the settlement colour
                                    // is reset to 0.
                                    pdata.ColorSettlementPrice = colorSettlement;

                                    // The limit-up and limit-down cells always get colour codes 3
                                    // and 4, whatever the prices are.
                                    pdata.ColorUpper = 3;
                                    pdata.ColorLower = 4;

                                    long avgPrice = pdata.AvgPrice;
                                    pdata.ColorAvgPrice = Common.getColorType(1, avgPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                    pdata.CallPut = callPut;

                                    // The end date is written only while the row has none, and
                                    // only then is a refresh of UserControl5.view queued on the UI
                                    // thread at Background priority. BeginInvoke returns without
                                    // waiting, so this quote loop is not held up by the refresh.
                                    if (pdata.EndDate == null || pdata.EndDate == "")
                                    {
                                        pdata.EndDate = endDate;
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    if (UserControl5.view != null)
                                                        UserControl5.view.Refresh();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    Func.SystemLogger(LogStatus.ERROR, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
                                                }
                                            }));
                                    }

                                    pdata.BidVolume = bidVolume;
                                    pdata.AskVolume = askVolume;
                                    pdata.StrikePrice = strikePrice;
                                    pdata.Month = month;
                                    pdata.SecurityName = securityName;
                                    if (optionStyle != "") pdata.OptionStyle = optionStyle;
                                }
                                else if (pdata.Future != null && pdata.Future == symbol)
                                {
                                    // 選擇權的標的期貨
                                    pdata.FutureName = Util.GetProductShowName(symbol);
                                    // Quote for the underlying future of an option row: it fills
                                    // the future columns and leaves the row's own prices alone.
                                    // The change text follows the same ▲/▼ rules, and the percent
                                    // needs both change and reference present; change 25 against
                                    // reference 1000 gives "2.50%", and a zero reference gives
                                    // "－".
                                    pdata.FutureTradingPrice = Util.ConvertToDisplay(symbol, tradingPrice);

                                    string futureChange = "";
                                    if (change != long.MinValue)
                                    {
                                        futureChange = change < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change)))
                                            : change > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    pdata.FutureChange = futureChange;

                                    string futurePercent = "0.00%";
                                    if (change != long.MinValue && referencePrice != long.MinValue)
                                    {
                                        if (referencePrice == 0)
                                            futurePercent = "－";
                                        else
                                            futurePercent = String.Format("{0:0.00}%", (double)change / (double)referencePrice * 100d);
                                    }
                                    pdata.FutureChangePercent = futurePercent;

                                    pdata.ColorFuture = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "SecurityType=" + SecurityType + " " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CalculatePL(PositionData data)
        {
        }

        private decimal CountTotalPL(string broker_acc)
        {
            try
            {
                decimal total = 0M;
                return total;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0M;
            }
        }
        #endregion

        #region Reload
        /// <summary>
        /// Requests a reload with a ReloadPositionData message, greys out the button with a
        /// reloading caption and arms a 10-second one-shot timeout; a second click while the timer
        /// is armed starts no new one. OrderManager_PositionReloadOK cancels the timer and restores
        /// the button. Otherwise ReloadTimeOut shows the failure dialog.
        /// </summary>
        void btn_reload_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                Func.SendMessage(this, MessageType.NORMAL_MESSAGE, "", "ReloadPositionData");                
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();

                if (reloadTimer == null)
                reloadTimer = new Timer(new TimerCallback(ReloadTimeOut), null, 10000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It disposes and clears the timer so the next
        /// Reload can arm a new one, then shows message type 8 through the dispatcher.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }

                ShowQueryFaileMessageWindow(8);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marshals to the UI thread because callers include the timer thread. ShowDialog runs a
        /// nested message loop, so the Reload button, its caption and the loading overlay are
        /// restored only after the dialog is closed.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    try
                    {
                        DialogWindow msgWin = new DialogWindow(msg_type, true, "", "");
                        msgWin.Owner = Application.Current.MainWindow;
                        msgWin.ShowDialog();

                        btn_reload.IsEnabled = true;
                        btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();

                        border_loading.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })
            );
        }
        #endregion

        #region SetGroup

        /// <summary>
        /// Opens the grouping dialog modally. A new SetGroupWindow is built with argument 2 when
        /// none exists. Otherwise the existing SetGroupWindow.self is reused after its
        /// parent_report is cleared and parent_position2 is pointed at this control.
        /// </summary>
        void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ( SetGroupWindow.self == null)
                {
                    SetGroupWindow window = new SetGroupWindow(2);
                    window.Owner = Prop.MainWindow;
                    window.parent_position2 = this;
                    window.ShowDialog(); 
                }
                else
                {
                    SetGroupWindow.self.parent_report = null;
                    SetGroupWindow.self.parent_position2 = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch ( Exception ex )
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 全部平倉
        void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region ClosePosition
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
        }


        private void ClosePosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
        }

        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
        }
        

        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
        }


        #endregion

        #region 同步Quote顯示Position
        private void UseQuoteDataGreeks(PositionData pd)
        {
        }
        private void UseQuoteData(PositionData pd)
        {
        }
        #endregion


        #region 設定Filter
        /// <summary>
        /// Syncs the grid's collection with Common.list_all_position2 in two passes. First, each
        /// position not yet shown is inserted in order of the key Account + " " + Product. Second,
        /// a snapshot of the shown rows is walked, and a row stays only if it passes every check:
        /// still in the full list, in the current group, matching the non-empty symbol, account and
        /// currency filters, and allowed by IsShow and ToggleButtons.productType. Every other path
        /// falls through to the Remove at the bottom.
        /// </summary>
        private void SetFilter( List<string> list_symbol = null )
        {
            foreach (PositionData pdata in Common.list_all_position2)
            {
                if (!Common.positionDatas2.Contains(pdata))
                {
                    bool b_insert = false;
                    // Insertion example: with shown keys "A x" and "C y", a new "B z" is greater
                    // at k=0 and less than the next key "C y", so it goes in at index 1. A key
                    // equal to an existing one is appended at the end, and an empty collection
                    // never enters the loop, so the row is appended below.
                    for (int k = 0; k < Common.positionDatas2.Count; k++)
                    {
                        int ret_ = String.Compare(pdata.Account + " " + pdata.Product, Common.positionDatas2[k].Account + " " + Common.positionDatas2[k].Product);
                        if (ret_ < 0)
                        {
                            Common.positionDatas2.Insert(k, pdata);
                            b_insert = true;
                            break;
                        }
                        else if (ret_ == 0)
                        {
                            Common.positionDatas2.Add(pdata);
                            b_insert = true;
                            break;
                        }
                        else if (ret_ > 0)
                        {
                            // Only the gap right after k is checked. If the new key is also past
                            // k+1 the loop moves on, and at the last element it appends.
                            if (k < Common.positionDatas2.Count - 1)
                            {
                                int ret2_ = String.Compare(pdata.Account + " " + pdata.Product, Common.positionDatas2[k + 1].Account + " " + Common.positionDatas2[k + 1].Product);
                                if (ret2_ < 0)
                                {
                                    Common.positionDatas2.Insert(k + 1, pdata);
                                    b_insert = true;
                                    break;
                                }
                            }
                            else
                            {
                                Common.positionDatas2.Add(pdata);
                                b_insert = true;
                                break;
                            }
                        }
                    }
                    if (!b_insert)
                        Common.positionDatas2.Add(pdata);
                }
            }

            // ToList takes a copy, so rows can be removed from the collection while it is being
            // walked.
            foreach (PositionData pdata in Common.positionDatas2.ToList<PositionData>())
            {
                if (pdata != null)
                {
                    // Rows that are gone from the full list are dropped before any other check.
                    if (!Common.list_all_position2.Contains(pdata))
                    {
                        Common.positionDatas2.Remove(pdata);
                        continue;
                    }

                    // If the current group has no entry in dict_groupID_showAcc, or the row's
                    // account is not listed there, the row falls through to the Remove at the end.
                    if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                    {
                        if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pdata.BrokerID + "-" + pdata.Account))
                        {
                            // Each of the three popup filters applies only when its list is
                            // non-empty. A row must be in every non-empty list to stay.
                            if (list_filter_symbol.Count > 0)
                            {
                                if (!list_filter_symbol.Contains(pdata.Symbol))
                                {
                                    Common.positionDatas2.Remove(pdata);
                                    continue;
                                }
                            }

                            if (list_filter_brokerAcc.Count > 0)
                            {
                                if (!list_filter_brokerAcc.Contains(pdata.BrokerID + "-" + pdata.Account))
                                {
                                    Common.positionDatas2.Remove(pdata);
                                    continue;
                                }
                            }

                            if (list_filter_currency.Count > 0)
                            {
                                if (!list_filter_currency.Contains(pdata.CurrencyToClient))
                                {
                                    Common.positionDatas2.Remove(pdata);
                                    continue;
                                }
                            }

                            // Product type 0 keeps every shown row, type 1 keeps symbols
                            // containing "TC.S.", and type 2 keeps symbols containing "TC.F.".
                            // These tests come before list_symbol, so a symbol list has no effect
                            // for those types once the row is shown.
                            if (ToggleButtons.productType == 0 && pdata.IsShow)
                            {
                                continue;
                            }
                            else if (ToggleButtons.productType == 1 && pdata.Symbol.Contains("TC.S.") && pdata.IsShow)
                            {
                                continue;
                            }
                            else if (ToggleButtons.productType == 2 && pdata.Symbol.Contains("TC.F.") && pdata.IsShow)
                            {
                                continue;
                            }
                            else if (list_symbol == null || list_symbol.Count == 0)
                            {
                                // Without a symbol list, type 3 keeps shown "TC.O." and "TC.F."
                                // symbols, while type 4 and any other type keep nothing.
                                if (ToggleButtons.productType == 3 && (pdata.Symbol.Contains("TC.O.") || pdata.Symbol.Contains("TC.F.")) && pdata.IsShow)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // With a symbol list, the row's symbol is cut into its first four
                                // and first three dot-separated parts, so "TC.O.A.B.C" gives
                                // "TC.O.A.B" and "TC.O.A". Type 3 keeps any "TC.O." symbol or a
                                // prefix found in the list, and type 4 keeps only prefix matches.
                                // Symbols with fewer than four parts are removed.
                                string[] symList = pdata.Symbol.Split(new char[] { '.' });

                                if (symList.Length >= 4)
                                {
                                    string tempSymbol = string.Format("{0}.{1}.{2}.{3}", symList[0], symList[1], symList[2], symList[3]);
                                    string tempSymbol2 = string.Format("{0}.{1}.{2}", symList[0], symList[1], symList[2]);
                                    if (pdata.IsShow)
                                    {
                                        if (ToggleButtons.productType == 3)
                                        {
                                            if (pdata.Symbol.Contains("TC.O.") || list_symbol.Contains(tempSymbol) || list_symbol.Contains(tempSymbol2))
                                            {
                                                continue;
                                            }
                                        }
                                        else if (ToggleButtons.productType == 4)
                                        {
                                            if (list_symbol.Contains(tempSymbol) || list_symbol.Contains(tempSymbol2))
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                }
                            }

                           
                        }
                    }
                }

                // Every row that did not reach a continue above ends up here and is removed.
                Common.positionDatas2.Remove(pdata);
            }
        }

        #endregion

        /// <summary>
        /// Fires after the user drags a column. The restore paths detach this handler while they
        /// move columns, so restoring does not trigger a save for each column.
        /// </summary>
        void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }


        #region FrameworkMessageEx
        /// <summary>
        /// Handles the framework message groups registered in the constructor, branching on the
        /// group name. Parse failures, such as a non-numeric freeze count or product type, throw
        /// and are logged by the outer catch, leaving the state unchanged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // This check stands alone rather than in the else-if chain, so the chain below is
                // still evaluated for this group; none of the names there match it. MsgData that
                // is not an integer shows no dialog.
                if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    int msg_type = 0;
                    if ( Int32.TryParse(MsgData.ToString(), out msg_type))
                    ShowQueryFaileMessageWindow(msg_type);
                }
                if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {
                   
                    // Shows the loading overlay and points the GIF at loading.gif under the
                    // application's dictionary path, through a siteoforigin pack URI.
                    border_loading.Visibility = Visibility.Visible;
                    string appDiskPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + appDiskPath + "Images/loading.gif";
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate") // refresh product name
                {
                    // Fills in product names only for rows whose name is still empty, working on a
                    // copy of the full list.
                    foreach (PositionData pdata in Common.list_all_position2.ToList<PositionData>())
                    {
                        if (pdata.ProductName == "")
                        {
                            pdata.ProductName = Util.GetSymbolName(pdata.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // Cancels the pending reload timeout so ReloadTimeOut never shows its failure
                    // dialog, then restores the button and hides the overlay.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                   
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list, and an empty string means no list.
                    // Items are not trimmed, so "A, B" gives "A" and " B".
                    string symbols = MsgData.ToString();

                    if (symbols == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> list_symbol = symbols.Split(new char[] { ',' }).ToList<string>();                        
                        SetFilter(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string value = MsgData.ToString();
                    // Only the exact string "1" enables the select-all; anything else disables it.
                    sodata.EnableAnalysisAll = value == "1" ? true : false;
                }
                else if ( Group.ToString() == "OrderManager_RefreshPositionData" 
                    || Group.ToString() == "OrderManager_RefreshPositionData_Now"
                    || Group.ToString() == "OrderManager_RefreshData" ) // OrderManager內部用
                {
                    // When a specific group is selected, meaning groupID is non-empty, the message
                    // must carry that same group ID or it is ignored. With groupID empty, every
                    // such message is processed.
                    if (ToggleButtons.groupID != "") // 不是全部
                    {
                        if (MsgData == null || MsgData.ToString() == "") return;

                        string selected_groupID = MsgData.ToString();

                        if (selected_groupID != ToggleButtons.groupID) return;
                    }

                    // Recomputes the select-all state from the rows now in the grid: it is true
                    // only when at least one row has EnableAnalysis and every such row is in
                    // analysis. Rows (enabled, in analysis), (not enabled), (enabled, not in
                    // analysis) give false at the third row, and with no enabled rows it stays
                    // false.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool is_check_all = true;
                        int enableAnalysis_num = 0;
                        foreach (PositionData data in myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                enableAnalysis_num++;
                                if (!data.IsAnalysis)
                                {
                                    is_check_all = false;
                                    break;
                                }
                            }
                        }
                        if (enableAnalysis_num > 0)
                            sodata.IsAnalysisAll = is_check_all;
                    }

                    // Refiltering runs after the select-all state is computed, so that state
                    // reflects the rows shown before this refresh.
                    SetFilter(null);
                    
                }
                else if (Group.ToString() == "OrderManager_PositionFreezeColumn")
                {
                    // The frozen column count comes straight from MsgData; the last right-clicked
                    // column index is not used here.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType") // External Call
                {
                    int ptype = int.Parse(MsgData.ToString());
                    // Only stores the new product type; rows change on the next SetFilter call.
                    ToggleButtons.productType = ptype;                    
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex") // NowOrder的物件換過位置
                {
                    // Detaching the display-index handler during the restore keeps each column
                    // move from calling SaveColumnSetting; it is reattached straight after.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", self);                    
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    string broker_acc = MsgData.ToString();

                    // Runs CalculatePL for every position with the given BrokerID-Account key,
                    // using a copy of the full list, then asks UserControl4 to send that account's
                    // total.
                    foreach (PositionData pdata in Common.list_all_position2.ToList<PositionData>())
                    {
                        if (pdata.BrokerID + "-" + pdata.Account == broker_acc)
                        {
                            CalculatePL(pdata);
                        }
                    }

                    UserControl4.self?.SendTotalPLToMargin(broker_acc);
                    
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Puts every enabled row that is not yet in analysis into analysis and sends
                    // only those newly added rows as one JSON message. Rows already in analysis
                    // are not sent again, and an empty list is still sent.
                    List<PositionData> list = new List<PositionData>();
                    foreach (PositionData data in myDataGrid.Items)
                    {
                        if (data.EnableAnalysis && !data.IsAnalysis)
                        {
                            data.IsAnalysis = true;
                            list.Add(data);
                        }
                    }
                    Func.SendMessage(this, MessageType.JSON_MESSAGE, list, "OrderManager_PositionAddAnalysis");

                    sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // The enable and disable messages toggle only the close-all and reload
                    // buttons.
                    btn_allclose.IsEnabled = true;
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {

                    btn_allclose.IsEnabled = false;
                    btn_reload.IsEnabled = false;
                }
               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 延遲更新畫面
        /// <summary>
        /// Debounced refresh: while a timer is pending, further calls do nothing, so any number of
        /// calls within dueTime milliseconds (default 1000) produce a single SetFilter.
        /// </summary>
        private void StartRefreshTimer(int dueTime = 1000)
        {
            try
            {
                if (refreshTimer == null)
                    refreshTimer = new Timer(new TimerCallback(RefreshView), null, dueTime, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It clears the timer first so a new refresh can
        /// be scheduled, then queues SetFilter on the UI thread at Background priority.
        /// </summary>
        private void RefreshView(object state)
        {
            try
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new ThreadStart(() =>
                    {
                        SetFilter(null);
                    }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 設定物件及Event - 右鍵事件
        /// <summary>
        /// Builds the grid's context menu, where each item's Tag selects its action in
        /// subitem_Click: 2 column settings, 3 CSV export, 4 order box, 5 Flash, 6 open chart. The
        /// first item, Tag 0, is the parent of the chart, Flash and order-box items. The chart item
        /// appears only when TCSystemName starts with "MCTrader", and Flash only when
        /// OrderManager_Jalrelor is not "1". Any exception stops the build, and the menu built so
        /// far is returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                MenuItem miFilter = new MenuItem();
                miFilter.Header = (Func.GetResource("PositionReport.Menu.k00", "Open...")).ToString();
                miFilter.Tag = 0;
                miFilter.FontSize = 14;
                miFilter.Click += subitem_Click;
                cm.Items.Add(miFilter);

               
                String temp = Func.GetAppGlobalPermanentData("TCSystemName", "", false);               
                if (temp.StartsWith("MCTrader"))
                {
                    MenuItem miFilter_0 = new MenuItem();                    
                    miFilter_0.Header = (Func.GetResource("PositionReport.Menu.k02", "Open MC Chart")).ToString();
                    miFilter_0.Tag = 6;
                    miFilter_0.FontSize = 14;
                    // Icons are 16×16 PNGs loaded from the Images folder under the application's
                    // dictionary path.
                    var image8 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/MultiCharts.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                    miFilter_0.Icon = image8;
                    miFilter_0.Click += subitem_Click;
                    miFilter.Items.Add(miFilter_0);
                }
                
              

                if (OrderManager_Jalrelor != "1")
                {
                    MenuItem miFilter1_0 = new MenuItem();
                    miFilter1_0.Header = (Func.GetResource("PositionReport.Menu.k01", "Flash")).ToString();
                    miFilter1_0.Tag = 5;
                    miFilter1_0.FontSize = 14;
                    var image7 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                    miFilter1_0.Icon = image7;
                    miFilter1_0.Click += subitem_Click;
                    miFilter.Items.Add(miFilter1_0);
                }


                MenuItem miFilter_2 = new MenuItem();                
                miFilter_2.Header = (Func.GetResource("PositionReport.k88", "Order Box")).ToString();
                miFilter_2.Tag = 4;
                miFilter_2.FontSize = 14;
                miFilter_2.Click += subitem_Click;
                var image9 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                miFilter_2.Icon = image9;
                miFilter.Items.Add(miFilter_2);


                cm.Items.Add(new Separator());

                MenuItem miFilter_1 = new MenuItem();                
                miFilter_1.Header = (Func.GetResource("TradeReport.k60", "")).ToString();                
                miFilter_1.Tag = 1;
                miFilter_1.FontSize = 14;
                miFilter_1.Click += subitem_Click;
                var image6 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                miFilter_1.Icon = image6;
                cm.Items.Add(miFilter_1);


                MenuItem miFilter_3 = new MenuItem();                
                miFilter_3.Header = (Func.GetResource("TradeReport.k62", "Column Setting")).ToString();
                miFilter_3.Tag = 3;
                miFilter_3.FontSize = 14;
                miFilter_3.Click += subitem_Click;
                var image7_1 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                miFilter_3.Icon = image7_1;
                cm.Items.Add(miFilter_3);

                cm.Items.Add(new Separator());

                MenuItem miFilter_4 = new MenuItem();                
                miFilter_4.Header = (Func.GetResource("ColumnSettingWindow.k0100", "Column Setting")).ToString();
                miFilter_4.Tag = 2;
                miFilter_4.FontSize = 14;
                miFilter_4.Click += subitem_Click;
                var image8_2 = new Image { Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16, Width = 16 };
                miFilter_4.Icon = image8_2;
                cm.Items.Add(miFilter_4);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cm;
        }


        /// <summary>
        /// Records context for the menu. It clears temp_position_data, finds the header or cell
        /// under the pointer and stores its display index in frozenColumnIndex. For a cell it keeps
        /// climbing to the DataGridRow and stores that row's item. A right-click outside any cell
        /// leaves temp_position_data null, so Flash runs with an empty symbol and Open chart does
        /// nothing.
        /// </summary>
        void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_position_data = null;

                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);

                if (dep == null)
                    return;

                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader dgch = dep as DataGridColumnHeader;

                    frozenColumnIndex = dgch.DisplayIndex;                    
                    return;
                }

                if (dep is DataGridCell)
                {
                    DataGridCell dgch2 = dep as DataGridCell;

                    frozenColumnIndex = dgch2.Column.DisplayIndex;

                    // Continues up from the cell to its row container; the item is looked up by
                    // index rather than from the row's DataContext.
                    while ((dep != null) && !(dep is DataGridRow))
                        dep = VisualTreeHelper.GetParent(dep);


                    DataGridRow row = dep as DataGridRow;
                    if ( row != null )
                    {
                        int index = FindRowIndex(row);                        
                        PositionData data = myDataGrid.Items[index] as PositionData;                                                
                        if (data != null)
                            temp_position_data = data;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Index of the row's item in its owning grid. IndexFromContainer returns -1 when the row
        /// is not one of that grid's generated containers.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }

        /// <summary>
        /// Dispatches a context-menu click by the item's integer Tag; Tags with no case do nothing.
        /// </summary>
        void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                switch (int.Parse(mi.Tag.ToString()))
                {
                    case 2: // 欄位設定
                        {
                            // The mouse position relative to the menu item is converted to screen
                            // coordinates to place the settings window.
                            Point point = Mouse.GetPosition(mi);
                            Point parentPoint = mi.PointToScreen(point);
                            ShowSettingWindow(parentPoint);
                            break;
                        }
                    case 3: // 導出到Excel
                        {                            
                            Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k623", "Position").ToString(),2);
                            break;
                        }
                    case 4: // OrderBox
                        {
                            // The order box uses the selected row, not the right-clicked one, and
                            // opens with side 1 and type 1; with no selection nothing opens.
                            PositionData selectedData = myDataGrid.SelectedItem as PositionData;
                            if (selectedData != null)
                            {
                                ShowOrderBox(selectedData, 1, 1);
                            }
                            break;
                        }
                    case 5: // Flash
                        {
                            // Flash uses the right-clicked row. With a symbol it first adds the
                            // symbol through I4_AddSymbol; in either case it then asks the
                            // framework to run the app with the symbol appended after '?'.
                            string symbol = "";
                            if (temp_position_data != null) symbol = temp_position_data.Symbol;

                            if(symbol != "")
                            {
                                TCoreAPI.DataObject dao = new TCoreAPI.DataObject();
                                dao.Symbol = symbol;
                                Func.SendMessage(this, MessageType.JSON_MESSAGE, dao, "I4_AddSymbol");
                            }                            

                            Func.SendMessage(Application.Current, MessageType.JSON_MESSAGE, "A00026?" + symbol, "I4_ExecApp");
                        }
                        break;
                    case 6:// Open MCChart
                        {
                            // Open chart publishes the right-clicked row's symbol on the
                            // MCOPENCHART topic through the shared quote client and logs it; with
                            // no row there is no publish.
                            if (temp_position_data != null)
                            {
                                object retMsg = null;
                                QuoteAPI.TopicPublish("MCOPENCHART", 1, temp_position_data.Symbol, ref retMsg);
                                Func.SystemLogger(LogStatus.NOTE, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);
                            }
                            

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column settings window modally, placed 70 px left and 100 px up from the given
        /// screen point.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow colSetttingWin = new ColumnSettingWindow(this);

                colSetttingWin.Top = point.Y - 100;
                colSetttingWin.Left = point.X - 70;
                colSetttingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies visibility from ColumnSettingWindow.colDatas by matching each column header to
        /// an entry name, and the first match wins. A column with an empty header takes the entry
        /// whose name equals the K-Bar resource text. Columns with no matching entry keep their
        /// visibility. SaveColumnSetting runs afterwards.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (Object col in myDataGrid.Columns)
                {
                    DataGridTextColumn col1 = col as DataGridTextColumn;
                    if (col1 != null)
                    {
                        foreach (ColumnData cdata in ColumnSettingWindow.colDatas)
                        {
                            if (col1.Header.ToString() == cdata.Name)
                            {
                                col1.Visibility = (cdata.Check) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (col1.Header.ToString() == "" && cdata.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                col1.Visibility = (cdata.Check) ? Visibility.Visible : Visibility.Collapsed;                                
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col2 = col as DataGridTemplateColumn;
                        if (col2 != null)
                        {
                            foreach (ColumnData cdata in ColumnSettingWindow.colDatas)
                            {
                                if (col2.Header.ToString() == cdata.Name)
                                {
                                    col2.Visibility = (cdata.Check) ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (col2.Header.ToString() == "" && cdata.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    col2.Visibility = (cdata.Check) ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }

                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Walks text and template columns in declaration order, building a 1/0 visibility list and
        /// a display-index list side by side. Columns of other types are not included.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> list1 = new List<int>();
                List<int> list2 = new List<int>();
                foreach (Object obj in myDataGrid.Columns)
                {
                    DataGridTextColumn col1 = obj as DataGridTextColumn;
                    if (col1 != null)
                    {
                        list1.Add(col1.Visibility == Visibility.Visible ? 1 : 0);                        
                        list2.Add(col1.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn col2 = obj as DataGridTemplateColumn;
                        if (col2 != null)
                        {
                            list1.Add(col2.Visibility == Visibility.Visible ? 1 : 0);
                            list2.Add(col2.DisplayIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Hides placeholder columns by the same rule as the constructor; it never makes a column
        /// visible.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                
                foreach (object col in self.myDataGrid.Columns)
                {
                    DataGridTextColumn col1 = col as DataGridTextColumn;
                    if (col1 != null)
                    {
                        if ((col1.Header == null || col1.Header.ToString() == "") || col1.Header.ToString() == "NULLCOL")
                            col1.Visibility = Visibility.Collapsed;
                    }

                    DataGridTemplateColumn col2 = col as DataGridTemplateColumn;
                    if (col2 != null)
                    {
                        if ((col2.Header == null || col2.Header.ToString() == "") || col2.Header.ToString().Trim(' ') == "NULLCOL")
                            col2.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }
        #endregion

        #region 初始顯示欄位設定(Startup.jason)
        /// <summary>
        /// Runs on every Loaded event. The first time it applies the TargetSymbolList property,
        /// reads the layout from Tag, sets default grouping and hides placeholder columns. Every
        /// time, it ends with SetFilter(null).
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {

                    isFirstLoad = false;

                    // The comma-separated symbols in this app property become the initial list for
                    // SetFilter; an empty property means no list.
                    string symbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();

                    if (symbols == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> list_symbol = symbols.Split(new char[] { ',' }).ToList<string>();
                        SetFilter(list_symbol);
                    }


                    try
                    {
                        bool showGroup = true;
                        // Tag format is "B,G:c1,c2,..." or just "c1,c2,...". Before the colon, B
                        // "0" hides the button bar, and G "0", when present, turns off default
                        // grouping. After the colon, or in a tag with no colon, the numbers are
                        // the columns to show by position in Columns, and all others collapse.
                        // "0,1:0,2,5" hides the buttons, keeps grouping and shows columns 0, 2 and
                        // 5.
                        if (this.Tag != null)
                        {
                            string tag = this.Tag.ToString();
                            string[] temp = new string[0];

                            // A colon at index 0 counts as no colon, so the whole tag is read as
                            // column indexes.
                            if (tag.IndexOf(":") > 0)
                            {
                                string[] temp1 = tag.Split(new char[] { ':' });

                                if (temp1[0].Contains(','))
                                {
                                    string[] temp3 = temp1[0].Split(new char[] { ',' });

                                    if (temp3[0] == "0") this.grid_buttons.Visibility = Visibility.Collapsed;

                                    if (temp3[1] == "0") showGroup = false;
                                }
                                else
                                {
                                    if (temp1[0] == "0") this.grid_buttons.Visibility = Visibility.Collapsed;
                                }

                                // "1:" leaves column visibility unchanged, because nothing follows
                                // the colon and temp stays empty.
                                if (temp1[1].Trim() != "")
                                    temp = temp1[1].Split(new char[] { ',' });
                            }
                            else
                            {
                                temp = tag.Split(new char[] { ',' });
                            }

                            if (temp.Length > 0)
                            {
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {
                                    // Matching is by string, so "05" in the tag does not match
                                    // column 5.
                                    if (temp.Contains(i.ToString()))
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    else
                                        myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        // 預設的順序
                        if (showGroup)
                        {
                            // Default grouping is by the ShowAccount property, labelled with the
                            // PositionReport.k03 resource; SetGroup does nothing while view is
                            // null.
                            List<string> temp2 = new List<string>();
                            temp2.Add("ShowAccount");
                            List<string> temp3 = new List<string>();
                            temp3.Add(Func.GetResource("PositionReport.k03", null).ToString());

                            SetGroup(temp2, temp3);
                        }

                        // The display-index handler is detached while columns are hidden, so no
                        // save runs in the middle of the restore.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex2)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
                    }
                }

                // Runs on every load, so rows are resynced with the full list each time the
                // control is shown again.
                SetFilter(null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion

        #region CheckBox Click
        /// <summary>
        /// Per-row analysis checkbox. Its Tag carries the row object, sent as the JSON payload of
        /// an add or remove message depending on the new check state. The select-all flag is then
        /// recomputed with the same rule as for the refresh messages, and the grid is refiltered.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null && cb.Tag != null)
                {
                    object pos = cb.Tag;

                    if (cb.IsChecked == true)
                    {
                        Func.SendMessage(this, MessageType.JSON_MESSAGE, pos, "OrderManager_PositionAddAnalysis");                        
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.JSON_MESSAGE, pos, "OrderManager_PositionRemoveAnalysis");                        
                    }

                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool is_check_all = true;
                        int enableAnalysis_num = 0;
                        foreach (PositionData data in myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                enableAnalysis_num++;
                                if (!data.IsAnalysis)
                                {
                                    is_check_all = false;
                                    break;
                                }
                            }
                        }
                        if (enableAnalysis_num > 0)
                            sodata.IsAnalysisAll = is_check_all;
                    }

                    SetFilter(null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 下單

        /// <summary>
        /// Order shortcuts inside a row. The Grid's Tag picks (side, type) for ShowOrderBox: "0"
        /// gives (0,1), "1" gives (1,1), "2" gives (2,1) and "3" gives (1,2), always for the
        /// selected row.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null && grid.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;

                    if (grid.Tag.ToString() == "0")
                    {
                        ShowOrderBox(pdata, 0, 1);
                    }
                    else if (grid.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 1, 1);
                    }
                    else if (grid.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 2, 1);
                    }
                    else if (grid.Tag.ToString() == "3")
                    {
                        ShowOrderBox(pdata, 1, 2);
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Fills and shows the single modal order window. Type 0 uses a quantity of 1, or 100 for
        /// symbols starting "TC.S.". Type 1 uses available quantity: side 0 takes LongAvailable
        /// when Qty &gt; 0 and ShortAvailable otherwise, side 1 LongAvailable, other sides
        /// ShortAvailable. Type 2 uses Covered. The first call builds the window and its OrderBox;
        /// later calls reuse it through SetData with the same arguments.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                int qty = 1;                
                if (pdata.Symbol.StartsWith("TC.S.")) qty = 100;

                if (orderBoxWin == null)
                {
                    orderBoxWin = new OrderBoxWindow();

                    OrderBox ob;
                    if (type == 0)
                    {
                        if (side == 0)
                            ob = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");
                        else if (side == 1)
                            ob = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");
                        else
                            ob = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");

                        orderBoxWin.Content = ob;
                    }
                    else if (type == 1)
                    {
                        if (side == 0)
                        {
                            if (pdata.Qty > 0)
                                ob = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0");
                            else
                                ob = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0");
                        }
                        else if (side == 1)
                            ob = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0");
                        else
                            ob = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0");

                        orderBoxWin.Content = ob;
                    }
                    else if (type == 2) // Cover
                    {
                        if (side == 1)
                        ob = new OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0");
                        else
                        ob = new OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0");

                        orderBoxWin.Content = ob;
                    }
                    // Taskbar, start location and Owner are set only when the window is first
                    // built; the owner is the window hosting this control.
                    orderBoxWin.ShowInTaskbar = true;
                    orderBoxWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    Window window = Window.GetWindow(this);
                    orderBoxWin.Owner = window;
                }
                else
                {
                    // On reuse, nothing is refilled if the window's content is not an OrderBox.
                    OrderBox ob = orderBoxWin.Content as OrderBox;
                    if (ob != null)
                    {
                        if (type == 0)
                        {
                            if (side == 0)
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");
                            else if (side == 1)
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");
                            else
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", null, 0, "0");
                        }
                        else if (type == 1)
                        {
                            if (side == 0)
                            {
                                if (pdata.Qty > 0)
                                    ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0");
                                else
                                    ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0");
                            }
                            else if (side == 1)
                                ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0");
                            else
                                ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0");

                        }
                        else if (type == 2) // Cover
                        {
                            if (side == 1)
                                ob.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0");
                            else
                                ob.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0");
                        }
                    }
                }
                // Centres the window on the main window: Top = main Top + (main height − box
                // height) / 2, so a main window at 100 with height 800 and a box of height 400
                // gives 300. Left uses the widths the same way.
                orderBoxWin.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight - orderBoxWin.ActualHeight) / 2; //置中
                orderBoxWin.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth - orderBoxWin.ActualWidth) / 2; //置中

                orderBoxWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Tag "1" opens type 0 with side 2 and Tag "2" opens type 0 with side 1, for the selected
        /// row; other tags do nothing.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null && grid.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;

                    if (grid.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (grid.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 1, 0);
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Same Tag mapping as Grid_MouseLeftButtonUp_1, with a Button as the sender.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button != null && button.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;

                    if (button.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (button.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 1, 0);
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The image's Tag holds the row. When LongAvailable is above zero an exercise window opens
        /// modally; otherwise the shortfall is logged with symbol and quantity and dialog type 10
        /// is shown.
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image button = sender as Image;
                PositionData pdata = button.Tag as PositionData;
                if (pdata.LongAvailable > 0)
                {
                    ExerciseWindow exWin = new ExerciseWindow(pdata);
                    exWin.ShowDialog();
                }
                else
                {
                    Func.SystemLogger(LogStatus.NOTE, this, "可行权数量不足 Symbol=" + pdata.Symbol + " LongAvailable=" + pdata.LongAvailable);
                    DialogWindow msgWin = new DialogWindow(10, true, "", "");
                    msgWin.Owner = Application.Current.MainWindow;
                    msgWin.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Always shows dialog type 9 over the main window, whatever row the image belongs to.
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {

                DialogWindow msgWin = new DialogWindow(9, true, "", "");
                msgWin.Owner = Application.Current.MainWindow;
                msgWin.ShowDialog();
                

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion

        #region Filter
        /// <summary>
        /// Builds the popup checkbox list for the clicked icon's Tag: "product", "account" or
        /// "currency". Values already in the applied list come first, sorted and checked; then come
        /// values from shown positions in the current group that are not yet applied,
        /// de-duplicated, sorted and unchecked. The popup opens and the applied list is copied to
        /// its snapshot only when the popup was closed or another type was clicked, so a repeat
        /// click on the same icon rebuilds the list but keeps the first snapshot.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                floatingFilter.PlacementTarget = image;

                // The panel is cleared on every click, even when the icon has no Tag.
                stackPanel_product.Children.Clear();

                if (image.Tag != null)
                {
                    var prev_filter_type = filter_type;
                    filter_type = image.Tag.ToString();


                    if (filter_type == "product")
                    {
                        // 已顯示商品
                        list_filter_symbol.Sort();
                        // While building, a local list holds the unfiltered candidates; the _temp
                        // list keeps the snapshot for Cancel.
                        var list_choice = new List<string>();
                        foreach (string symbol in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = Util.GetProductShowName(symbol);
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }


                        // 未顯示商品
                        foreach (PositionData data in Common.list_all_position2.ToList<PositionData>())
                        {                           
                            // A candidate must be shown (IsShow), not already applied, and belong
                            // to an account listed for the current group; a group missing from
                            // dict_groupID_showAcc gives no candidates.
                            if (!data.IsShow) continue;
                            if (list_filter_symbol.Contains(data.Symbol)) continue;                            
                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID)) continue;
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account)) continue;
                            if ( !list_choice.Contains(data.Symbol)) list_choice.Add(data.Symbol);                            
                        }

                        list_choice.Sort();
                        foreach (string symbol in list_choice)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = Util.GetProductShowName(symbol);
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }





                        // Opens the popup and takes the Cancel snapshot; the "all" checkbox
                        // caption is set to this filter type's resource text.
                        if (floatingFilter.IsOpen == false || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();

                            list_filter_symbol_temp.Clear();
                            foreach (string temp in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(temp);
                            }
                        }
                    }
                    else if ( filter_type == "account" )
                    {
                        // 已顯示帳號

                        list_filter_brokerAcc.Sort();
                        var list_choice = new List<string>();
                        foreach (string brokeracc in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = brokeracc;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();

                            // Account labels replace the broker ID before the first '-' with its
                            // broker name and keep the rest, so "B1-123-4" shows as that name
                            // followed by "-123-4". A key without '-' is shown as is.
                            string[] accs = brokeracc.Split(new char[] { '-' });
                            if (accs.Length > 1)
                            {
                                string broker_id = accs[0];
                                string broker_name = Util.GetBrokerName(broker_id);
                                string name = broker_name;
                                for (int i = 1; i < accs.Length; i++) name += "-" + accs[i];
                                tb.Text = name;
                            }
                            else
                            {
                                tb.Text = brokeracc;
                            }

                            cb.Content = tb;
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }


                        // 未顯示帳號
                        foreach (PositionData data in Common.list_all_position2.ToList<PositionData>())
                        {
                            // Account candidates use the same BrokerID-Account key that SetFilter
                            // matches against list_filter_brokerAcc.
                            string acc = data.BrokerID + "-" + data.Account;

                            if (!data.IsShow) continue;
                            if (list_filter_brokerAcc.Contains(acc)) continue;
                            if ( !Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID)) continue;
                            if ( !Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(acc)) continue;
                            
                            if (!list_choice.Contains(acc)) list_choice.Add(acc);
                        }

                        list_choice.Sort();
                        foreach (string brokeracc in list_choice)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = brokeracc;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();
                            string[] accs = brokeracc.Split(new char[] { '-' });
                            if (accs.Length > 1)
                            {
                                string broker_id = accs[0];
                                string broker_name = Util.GetBrokerName(broker_id);
                                string name = broker_name;
                                for (int i = 1; i < accs.Length; i++) name += "-" + accs[i];
                                tb.Text = name;
                            }
                            else
                            {
                                tb.Text = brokeracc;
                            }                            
                            cb.Content = tb;
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }


                        // Same open-and-snapshot rule as for products, applied to the account
                        // lists.
                        if (floatingFilter.IsOpen == false || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();

                            list_filter_brokerAcc_temp.Clear();
                            foreach (string temp in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(temp);
                            }
                        }
                    }
                    else if ( filter_type == "currency" )
                    {
                        // 已顯示幣別

                        list_filter_currency.Sort();
                        var list_choice = new List<string>();
                        foreach (string currency in list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = currency;
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }


                        // 未顯示幣別
                       

                        foreach (PositionData data in Common.list_all_position2.ToList<PositionData>())
                        {
                            // Currency candidates use CurrencyToClient, the same field SetFilter
                            // compares.
                            string cur = data.CurrencyToClient;

                            if ( !data.IsShow) continue;
                            if (list_filter_currency.Contains(cur)) continue;
                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID)) continue;
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account)) continue;

                            if (!list_choice.Contains(cur)) list_choice.Add(cur);
                        }


                        list_choice.Sort();
                        foreach (string currency in list_choice)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = currency;
                            if (Common.AppExtendedResources == "Dark") cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }


                        // Same open-and-snapshot rule, applied to the currency lists.
                        if (floatingFilter.IsOpen == false || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();

                            list_filter_currency_temp.Clear();
                            foreach (string temp in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(temp);
                            }
                        }
                    }
                }
                // Marks the mouse-down as handled so it does not bubble further to parent
                // elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Filter CheckBox控制顯示商品訊息
        /// <summary>
        /// Applies a popup checkbox change to the applied list of the current filter type at once.
        /// OK later closes the popup, restyles the header and refilters, while Cancel restores the
        /// list from the snapshot. Afterwards the "all" checkbox is checked only if every checkbox
        /// in the panel is checked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;

                if (cb.Tag != null)
                {

                    if (filter_type == "product")
                    {
                        string symbol = cb.Tag.ToString();

                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(symbol)) list_filter_symbol.Add(symbol);
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(symbol)) list_filter_symbol.Remove(symbol);
                        }
                    }
                    else if (filter_type == "account")
                    {
                        string brokeracc = cb.Tag.ToString();

                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(brokeracc)) list_filter_brokerAcc.Add(brokeracc);
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(brokeracc)) list_filter_brokerAcc.Remove(brokeracc);
                        }
                    }
                    else if ( filter_type == "currency" )
                    {
                        string currency = cb.Tag.ToString();

                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(currency)) list_filter_currency.Add(currency);
                        }
                        else
                        {
                            if (list_filter_currency.Contains(currency)) list_filter_currency.Remove(currency);
                        }
                    }

                    bool is_all = true;
                    // Each panel row is a StackPanel whose first child is the checkbox, as built
                    // by image_filter_MouseLeftButtonDown.
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb2 = sp.Children[0] as CheckBox;
                        if ( cb2.IsChecked == false)
                        {
                            is_all = false;
                            break;
                        }
                    }

                    if (is_all)
                        checkBox_filterAll.IsChecked = true;
                    else
                        checkBox_filterAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Commits the popup. It closes it, clears the snapshot of the current type, and sets that
        /// column's header style to the variant ending in 2 while the filter is active and the
        /// plain one otherwise, with _white variants in the Dark theme. Product uses Columns[4] and
        /// account Columns[3] by position in the collection, not display order; the currency column
        /// is found by its header text. The clear button shows while any of the three lists is
        /// non-empty, and SetFilter then applies all filters.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;

                if ( filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        Style style1 = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ProductColumnHeaderStyle2_white"] as Style;

                        myDataGrid.Columns[4].HeaderStyle = style1;
                    }
                    else
                    {
                        Style style1 = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ProductColumnHeaderStyle_white"] as Style;

                        myDataGrid.Columns[4].HeaderStyle = style1;
                    }
                } 
                else if ( filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style style1 = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;

                        myDataGrid.Columns[3].HeaderStyle = style1;
                    }
                    else
                    {
                        Style style1 = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;

                        myDataGrid.Columns[3].HeaderStyle = style1;
                    }
                }
                else if ( filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach ( object col in myDataGrid.Columns)
                        {
                            DataGridTextColumn datagridcol = col as DataGridTextColumn;
                            if ( datagridcol != null && datagridcol.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style1 = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                    style1 = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;

                                datagridcol.HeaderStyle = style1;
                                break;
                            }
                        }                        
                    }
                    else
                    {
                        foreach (object col in myDataGrid.Columns)
                        {
                            DataGridTextColumn datagridcol = col as DataGridTextColumn;
                            if (datagridcol != null && datagridcol.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style1 = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                    style1 = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;

                                datagridcol.HeaderStyle = style1;
                                break;
                            }
                        }
                    }
                }

                // The clear button reflects all three filters, not only the one just committed.
                if ( list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0 )
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                else
                    btn_clearFilter.Visibility = Visibility.Visible;

                SetFilter(null);
            }
            catch ( Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ticking or unticking "all" changes the checkboxes and the applied list of the
        /// current filter type.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking adds every listed value to the applied list, keeping entries already
                // there. Unchecking clears the applied list for this type and unchecks every box
                // in the panel.
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;

                        if (cb != null)
                        {
                            cb.IsChecked = true;

                            string tag = cb.Tag.ToString();
                            if ( filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(tag)) list_filter_symbol.Add(tag);
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(tag)) list_filter_brokerAcc.Add(tag);
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(tag)) list_filter_currency.Add(tag);
                            }
                        }
                    }
                }
                else
                {
                    if ( filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if ( filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if ( filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }

                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;

                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the applied list of the current type from the snapshot taken when the popup
        /// opened, undoing checkbox changes made since then. It closes the popup without
        /// refiltering or restyling the header.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach(string temp in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(temp);
                    }
                }
                else if (filter_type == "account") {
                    list_filter_brokerAcc.Clear();
                    foreach ( string temp in  list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(temp);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string temp in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(temp);
                    }
                }

                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion




        #region checkBox Click
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 各商品顯示區域的Expander
        /// <summary>
        /// Records true in IsExpandConverter.dict under the expander's Tag; an expander without a
        /// Tag is not recorded.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if ( exp.Tag != null )
            {
                string key = exp.Tag.ToString();
                Order.Converter.IsExpandConverter.dict[key] = true;
            }
        }

        /// <summary>
        /// Records false under the same key when the expander collapses.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if ( exp.Tag != null)
            {
                string key = exp.Tag.ToString();
                Order.Converter.IsExpandConverter.dict[key] = false;
            }
        }
        #endregion

        #region Set Group
        /// <summary>
        /// Replaces the view's grouping with one PropertyGroupDescription per property name, in
        /// list order, and writes the display names to txt_group. Names "Account" and "Product"
        /// give "（Account &gt; Product）", and an empty display list shows the TradeReport.k43 text
        /// instead. Nothing happens while view is null.
        /// </summary>
        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                if (view == null) return;

                view.GroupDescriptions.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }

                // group_list is cleared and rebuilt from grouplist, so it always mirrors the label
                // text.
                group_list.Clear();

                if (grouplist.Count == 0)
                {
                    txt_group.Text = Func.GetResource("TradeReport.k43", null).ToString();
                }else
                {
                    // A group style is added only when none exists, so repeated calls do not stack
                    // styles.
                    if (myDataGrid.GroupStyle.Count == 0)
                    {
                        GroupStyle groupStyle = new GroupStyle();
                        groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;                        
                        myDataGrid.GroupStyle.Add(groupStyle);
                    }
                    txt_group.Text = "（";

                    for (int i = 0; i < grouplist.Count; i++)
                    {
                        if (i > 0) txt_group.Text += " > ";
                        txt_group.Text += grouplist[i];

                        group_list.Add(grouplist[i]);
                    }
                    txt_group.Text += "）";                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Detail Row
        /// <summary>
        /// While the grid is grouped and scrolls horizontally, every ToggleButton in its visual
        /// tree except CheckBoxes gets a left margin equal to the new horizontal offset.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            if (dataGrid.IsGrouping && e.HorizontalChange != 0.0)
            {
                TraverseVisualTree(dataGrid, e.HorizontalOffset);
            }
        }

        /// <summary>
        /// Depth-first walk of the visual tree. CheckBox derives from ToggleButton, so it is
        /// skipped explicitly, and a ToggleButton's own children are not visited. After scrolling
        /// 120 px, each matching toggle gets Margin (120,0,0,0), moving it right by the scrolled
        /// distance.
        /// </summary>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            int count = VisualTreeHelper.GetChildrenCount(reference);
            if (count == 0) return;

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, i);

                if (child is ToggleButton)
                {
                    if (child is CheckBox) continue;

                    ToggleButton currentItem = (ToggleButton)child;
                    currentItem.Margin = new Thickness(offset, 0, 0, 0);
                }
                else
                {
                    TraverseVisualTree(child, offset);
                }
            }
        }

        #endregion

    }

   
}
