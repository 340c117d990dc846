/*
 * Shows the order manager's position grid. The first UserControl4 binds myDataGrid to
 * Common.positionDatas, subscribes quotes for the rows it keeps, and turns quote and Greeks
 * callbacks into display text, market value and profit/loss on each matching PositionData.
 * Framework messages registered in the constructor reach OnFrameworkMessageEx, which drives
 * refreshes, filtering, column layout and button state. SetFilter rebuilds positionDatas from
 * Common.list_all_position, applies the group, symbol, account, currency and product-type filters,
 * and keeps quote subscriptions in m_subSymbolList. Close actions build stock or futures/options
 * orders for ToggleButtons.TradeAPI, and per-account P/L totals go out as messages whenever they
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using I4Framework;
using static I4Framework.Define;

using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Order.Converter;
using System.Runtime.CompilerServices;
using NewOrderBox;
using CommonControl;

using System.IO.MemoryMappedFiles;

namespace Order
{
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Holds the first instance created. Any later constructor returns right after
        /// InitializeComponent, so such an instance gets no data context, no handlers and no
        /// message registration. RestoreColumnSetting and the constructor's NULLCOL loop reach the
        /// grid through this field rather than through this.
        /// </summary>
        public static UserControl4 self = null;
        /// <summary>
        /// Shared by all instances. It is created once on a background thread in the constructor,
        /// and its quote and Greeks callbacks feed OnQuote and OnQuoteGreeks. It stays null until
        /// that thread assigns it, so the subscription calls in SetFilter and the reload handler
        /// depend on the thread having run.
        /// </summary>
        public static GarviRex.LormeLinAPIEx QuoteAPI = null;

        bool isConnected = false;

        /// <summary>
        /// Grouping target for SetGroup and btn_group_clear_Click. Both do nothing while it is
        /// null, so grouping has no effect until something assigns a view.
        /// </summary>
        System.Windows.Data.ListCollectionView view = null;

        /// <summary>
        /// Lists every symbol, including underlying futures, currently subscribed on QuoteAPI. It
        /// is also the lock object for edits in OnQuote, SetFilter and the reload handler. Checking
        /// it before each SubSymbol stops the same symbol from being subscribed twice, and
        /// SetFilter removes entries when it unsubscribes.
        /// </summary>
        public static List<string> m_subSymbolList = new List<string>();

        /// <summary>
        /// Makes the filter and column setup in UserControl_Loaded run only on the first Loaded
        /// event. WPF raises Loaded again each time the control re-enters the visual tree.
        /// </summary>
        bool isFirstLoad = true;


        // 設定群組
        public List<string> group_list = new List<string>();
      
        // 整個Row都會連到SOData
        SOData sodata = new SOData();

        /// <summary>
        /// Keeps the first quote object received per symbol; later quotes do not replace the entry
        /// because of the ContainsKey check. UseQuoteData replays it through OnQuote for a row that
        /// has no QuoteData yet, for example a row SetFilter adds after its symbol was already
        /// subscribed.
        /// </summary>
        ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Greeks counterpart of dict_quoteData. It holds the first OptionGreeks object per
        /// non-empty symbol and is replayed by UseQuoteDataGreeks.
        /// </summary>
        ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();



        /// <summary>
        /// Symbols whose first quote has already been written to the debug log. Reload clears it
        /// and SetFilter prunes it on unsubscribe, so the next quote for such a symbol is logged
        /// again.
        /// </summary>
        List<string> list_log_quote_symbol = new List<string>();

        
        /// <summary>
        /// One-shot guard timer started by a reload, due after 10000 ms. Either ReloadTimeOut or
        /// the OrderManager_PositionReloadOK message disposes it and sets it back to null. The null
        /// check in btn_reload_Click means a second click cannot start a second timer.
        /// </summary>
        Timer reloadTimer =null;

        /// <summary>
        /// One-shot timer from StartRefreshTimer. Null means no refresh is pending, so repeated
        /// requests within the delay collapse into one SetFilter call.
        /// </summary>
        Timer refreshTimer = null;

        /// <summary>
        /// Read once from the app property of the same name. The value "1" hides btn_selfclose,
        /// leaves the Flash item out of the context menu and makes CalculatePL also fill
        /// ProfitLoss.
        /// </summary>
        string OrderManager_Jalrelor = "0";

        /// <summary>
        /// Taken from the control's resources in the constructor. The FindResource call throws if
        /// the key is missing.
        /// </summary>
        Order.Converter.GroupPLConverter groupPLConverter = null;

        /// <summary>
        /// The row under the last right-click. It is reset to null at the start of each
        /// right-click, so the Flash and chart menu items act only on a row that was actually hit.
        /// </summary>
        PositionData temp_position_data = null;

        /// <summary>
        /// Display index of the column hit by the last right-click. The freeze menu item sets
        /// FrozenColumnCount to this plus one; it is forced to -1 first when columns are already
        /// frozen, so that click unfreezes them.
        /// </summary>
        int frozenColumnIndex = -1;

        // 篩選 商品
        List<string> list_filter_symbol = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_symbol taken when the product popup opens.
        /// btn_filter_cancel_Click copies it back and btn_filter_ok_Click clears it.
        /// </summary>
        List<string> list_filter_symbol_temp = new List<string>();
        // 篩選 交易帳號
        List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_brokerAcc used by Cancel in the same way as the symbol snapshot.
        /// </summary>
        List<string> list_filter_brokerAcc_temp = new List<string>();
        // 篩選 幣別
        List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_currency used by Cancel in the same way as the symbol snapshot.
        /// </summary>
        List<string> list_filter_currency_temp = new List<string>();

        /// <summary>
        /// Set from the clicked filter image's Tag to "product", "account" or "currency". It
        /// decides which filter list the popup's check boxes, the select-all box, OK and Cancel
        /// work on. Any other value makes those handlers touch no list.
        /// </summary>
        string filter_type = "";

        #region 建構函式

        /// <summary>
        /// Wiring runs in a fixed order. InitializeComponent must come first because every later
        /// step uses XAML-named elements, and the self check must come next so that only the first
        /// instance registers handlers and messages.
        /// </summary>
        public UserControl4()
        {
            InitializeComponent();

            // A second instance returns here with its XAML built but nothing bound, because self
            // already points to the first one.
            if (self == null)
                self = this;
            else
                return;

            // 設定資料來源
            this.DataContext = sodata;

            // 初始化
            sodata.EnableAnalysisAll = false;

            // 還原欄位順序與顯示
            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);

            // 平倉全部
            btn_allclose.Click += btn_allclose_Click;
            btn_selfclose.Click += Btn_selfclose_Click;

            // 重新讀取持倉
            btn_reload.Click += btn_reload_Click;

            // 清除篩選
            btn_clearFilter.Click += btn_clearFilter_Click;

            // 滑鼠點擊
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            // 欄位拖拉完成
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

            // Grouping
            myDataGrid.SelectionChanged += MyDataGrid_SelectionChanged;

            // The stored value must be an integer string, or int.Parse throws and the constructor
            // has no try around it. A stored "0" becomes four frozen columns, any positive number
            // is used as is, and a negative value leaves the XAML default. For example, "2"
            // freezes two columns.
            string FrozenColumn = I4Framework.Func.GetAppCommonProperty("OrderManager_PositionFrozenColumn", "0").ToString();
            int iFrozenColumn = int.Parse(FrozenColumn);
            if (iFrozenColumn >= 0)
            {
                if(iFrozenColumn == 0)
                    myDataGrid.FrozenColumnCount = 4;
                else
                    myDataGrid.FrozenColumnCount = iFrozenColumn;
            }

            // Binds to the shared collection that SetFilter inserts into and removes from. The
            // grid shows exactly what SetFilter leaves there, not list_all_position.
            myDataGrid.ItemsSource = Common.positionDatas;

            // Each RegisterMessage group is later matched by string in OnFrameworkMessageEx. A
            // group registered here but not handled there is silently ignored.
            I4Framework.Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll");

            // 註冊訊息群組
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshPositionData");
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now");
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshData");

            // 設定過濾條件
            I4Framework.Func.RegisterMessage(this, "OrderManager_SetFilter");

            // 設定固定欄位
            I4Framework.Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
            I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeProductType");

            // 訊息回報欄位順序
            I4Framework.Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");

            I4Framework.Func.RegisterMessage(this, "OrderManager_ReCalcPL");

            I4Framework.Func.RegisterMessage(this, "OrderManager_AddAllPosition");

            I4Framework.Func.RegisterMessage(this, "OrderManager_PositionReloadOK");

            I4Framework.Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");

            I4Framework.Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition");

            I4Framework.Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");

            // 交易按鈕 20181206
            I4Framework.Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            I4Framework.Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");


            // The check and the thread start happen before QuoteAPI is assigned. The handlers are
            // attached before Connect so no callback arrives without them, and the constructor
            // returns without waiting for the connection.
            if (QuoteAPI == null)
            {
                // 取得 QuoteAPI
                Thread thread = new Thread(() => {
                    // 取得行情中介物件
                    QuoteAPI = new GarviRex.LormeLinAPIEx();
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    TCoreAPI.Quote.Connect(QuoteAPI);
                });
                thread.Start();
            }

            // 損益平衡試算 預設為置中
            floatingFilter.Placement = PlacementMode.Center;

            // 讀取畫面資料
            if (Common.AppExtendedResources == "Dark")
            {
                // Only the dark theme changes the loading overlay's background; other themes keep
                // the XAML brush.
                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }
            
            // Group的 Style
            GroupStyle gstyle = new GroupStyle();
            // Container style template for the item container

            gstyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
            // A GroupStyle is added here, so SetGroup's own add only runs if GroupStyle has been
            // emptied since. The selector resource must exist, or FindResource throws.
            myDataGrid.GroupStyle.Add(gstyle);

            groupPLConverter = this.FindResource("groupPLConverter") as GroupPLConverter;


            //依權反開關 先隱藏
            foreach (var column in self.myDataGrid.Columns)
            {
                // 隱藏 NULLCOL
                DataGridTextColumn col = column as DataGridTextColumn;
                if (col != null)
                {
                    // Hides columns whose header is null, empty or "NULLCOL" (spaces trimmed).
                    // RestoreColumnSetting repeats this check so a restored visibility list cannot
                    // show them again.
                    if (col.Header == null || col.Header.ToString() == "" || col.Header.ToString().Trim(' ') == "NULLCOL")
                        col.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Template columns get the same NULLCOL treatment as text columns.
                DataGridTemplateColumn col2 = column as DataGridTemplateColumn;
                if (col2 != null)
                {
                    // 隱藏 NULLCOL
                    if (col2.Header == null || col2.Header.ToString() == "" || col2.Header.ToString().Trim(' ') == "NULLCOL")
                        col2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            OrderManager_Jalrelor = I4Framework.Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
            // Only the exact string "1" hides the self-close button; any other stored value keeps
            // it.
            if (OrderManager_Jalrelor == "1")
            {
                btn_selfclose.Visibility = Visibility.Collapsed;
            }

            // Runs after the theme is known because ResetFilterStyle picks the _white styles for
            // the dark theme. It addresses the product and account headers by fixed column
            // positions 4 and 3.
            ResetFilterStyle();

            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1") as SolidColorBrush;

            }

            // The filter popup's border brush is set for every theme, unlike the backgrounds
            // above, which only the dark theme changes.
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder") as SolidColorBrush;

            // Both captions take the localized "Group" text with an "A" or "B" suffix to match
            // btn_group1_Click and btn_group2_Click.
            btn_group1.Content = Func.GetResource("TradeReport.k25", "Group").ToString() + "A";
            btn_group2.Content = Func.GetResource("TradeReport.k25", "Group").ToString() + "B";
        }

        #endregion

        /// <summary>
        /// Keeps btn_selfclose enabled only while the selected row's symbol starts with
        /// "TC.O.SHFE". A cleared selection disables it; a selected item that is not a PositionData
        /// leaves the button as it was.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    object p = myDataGrid.SelectedItem;
                    PositionData pdata = p as PositionData;

                    if (pdata != null)
                    {
                        if(pdata.Symbol.StartsWith("TC.O.SHFE"))// 2020/04/08 選擇商品限定
                        {
                            btn_selfclose.IsEnabled = true;
                        }
                        else
                        {
                            btn_selfclose.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    btn_selfclose.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens SelfCloseWindow modally in mode 0 for the selected row. Without a PositionData
        /// selection nothing happens.
        /// </summary>
        private void Btn_selfclose_Click(object sender, RoutedEventArgs e)
        {
            // 處理選擇的商品
            try
            {
                object o = myDataGrid.SelectedItem;
                PositionData pdata = o as PositionData;

                if(pdata != null)
                {
                    SelfCloseWindow selfclosewindow = new SelfCloseWindow(pdata,0);
                    selfclosewindow.Owner = Application.Current.MainWindow;
                    selfclosewindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 點擊儲存格切換篩選標記
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The walk goes up from the clicked element to the nearest cell or column header. A
            // click on empty grid space clears the selection, a header click clears it as well,
            // and a cell click flips IsFilter on the currently selected row.
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // VisualTreeHelper.GetParent returns null at the tree root, which ends the loop
                // when the click was outside any cell or header.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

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
                    // The toggle acts on SelectedItem, which the mouse-down before this mouse-up
                    // has already set, not on the row looked up from the cell.
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if (pdata != null)
                        pdata.IsFilter = !pdata.IsFilter;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 行情

        /// <summary>
        /// Command messages from the quote API are received but not acted on.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Routes DataType 6 to OnQuoteGreeks and DataType 1 to OnQuote; other data types are
        /// dropped. Exceptions are logged so they do not propagate back into the quote API's
        /// callback.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 6)
                {
                    OnQuoteGreeks(QuoteData, SecurityType);
                }
                else if (DataType == 1)
                {
                    OnQuote(QuoteData, SecurityType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts one OptionGreeks update into display strings and raw long values on every row
        /// of positionDatas with the same symbol. All conversions are done once before the row
        /// loop, and each row is updated inside its own try so one bad row does not stop the
        /// others.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                GarviRex.OptionGreeks greeks = (GarviRex.OptionGreeks)QuoteData;

                // Only the first Greeks object per non-empty symbol is cached, for
                // UseQuoteDataGreeks to replay later.
                if (greeks.Symbol != "" && !dict_quoteDataGreeks.ContainsKey(greeks.Symbol))
                    dict_quoteDataGreeks[greeks.Symbol] = QuoteData;

                // Builds a fixed-decimal format from Common.frac_IV; with frac_IV 2 it is
                // "{0:F2}".
                string ivFormat = "{0:F" + Common.frac_IV + "}";

                // Each volatility field is divided by 10^10 and rounded to frac_IV places;
                // long.MinValue shows as "0". For example, an ImpVol of 253400000000 gives 25.34,
                // shown as "25.34" with frac_IV 2.
                string hv20 = greeks.HV_W4 == long.MinValue ? "0" : string.Format(ivFormat, Math.Round((decimal)greeks.HV_W4 / 10000000000m, Common.frac_IV));
                string iv = greeks.ImpVol == long.MinValue ? "0" : string.Format(ivFormat, Math.Round((decimal)greeks.ImpVol / 10000000000m, Common.frac_IV));
                string biv = greeks.BIV == long.MinValue ? "0" : string.Format(ivFormat, Math.Round((decimal)greeks.BIV / 10000000000m, Common.frac_IV));
                string siv = greeks.SIV == long.MinValue ? "0" : string.Format(ivFormat, Math.Round((decimal)greeks.SIV / 10000000000m, Common.frac_IV));
                string piv = greeks.PreImpVol == long.MinValue ? "0" : string.Format(ivFormat, Math.Round((decimal)greeks.PreImpVol / 10000000000m, Common.frac_IV));
                // Rho and the theoretical value show "-" for long.MinValue instead of "0". The
                // theoretical value is left unrounded here and rounded below.
                string rho = greeks.Rho == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)greeks.Rho / 10000000000m, Common.frac_Rho));
                string theory = greeks.TheoVal == long.MinValue ? "-" : ((decimal)greeks.TheoVal / 10000000000m).ToString();

                // Delta gets an extra division by 100 beyond the 10^10 scale. For example,
                // 50000000000 becomes 5 and then 0.05 before rounding to frac_Delta places.
                // long.MinValue gives 0.
                decimal delta = greeks.Delta == long.MinValue ? 0 : Math.Round((decimal)greeks.Delta / 10000000000m / 100m, Common.frac_Delta);
                decimal gamma = greeks.Gamma == long.MinValue ? 0 : Math.Round((decimal)greeks.Gamma / 10000000000m, Common.frac_Gamma);
                decimal theta = greeks.Theta == long.MinValue ? 0 : Math.Round((decimal)greeks.Theta / 10000000000m, Common.frac_Theta);
                decimal vega = greeks.Vega == long.MinValue ? 0 : Math.Round((decimal)greeks.Vega / 10000000000m, Common.frac_Vega);

                // 理論價依跳動點位數顯示
                if (theory != "")
                {
                    // theory is never empty at this point, so this block always runs. The decimal
                    // count comes from the tick size text: "0.05" has its '.' at index 1 in a
                    // 4-character string, giving 2 decimals. A tick size without '.', or one that
                    // does not parse, gives 0 decimals.
                    TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(greeks.Symbol);
                    double tickSize = 0;
                    int decimals = -1;
                    if (double.TryParse(info.TickSize, out tickSize))
                    {
                        string tick = tickSize.ToString();
                        if (tick.IndexOf('.') > 0)
                            decimals = tick.Length - tick.IndexOf('.') - 1;
                        else
                            decimals = 0;
                    }
                    else
                    {
                        decimals = 0;
                    }

                    decimal theoryValue = 0;
                    // A "-" theory does not parse, so it is replaced by zero formatted to the
                    // tick's decimals.
                    decimal.TryParse(theory, out theoryValue);
                    // AwayFromZero rounds midpoints up in magnitude; for example, 12.345 with 2
                    // decimals becomes "12.35".
                    theory = string.Format("{0:F" + decimals + "}", Math.Round(theoryValue, decimals, MidpointRounding.AwayFromZero));
                }

                // Walks the live shared collection by index. Every row with the matching symbol is
                // updated, since the same symbol can appear once per account.
                for (int i = 0; i < Common.positionDatas.Count; i++)
                {
                    try
                    {
                        PositionData pdata = Common.positionDatas[i];
                        if (pdata.Symbol == greeks.Symbol)
                        {
                            // The first Greeks object is kept on the row, which makes
                            // UseQuoteDataGreeks skip the replay for it.
                            if (pdata.QuoteDataGreeks == null)
                                pdata.QuoteDataGreeks = QuoteData;

                            string deltaText = string.Format("{0:F" + Common.frac_Delta + "}", delta);
                            // Futures get a fixed delta of 1: the text is 1 formatted to
                            // frac_Delta places, and DeltaLong is 10000000000, which is 1 after
                            // the 10^10 scale.
                            if (greeks.Symbol.StartsWith("TC.F."))
                            {
                                deltaText = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                pdata.DeltaLong = 10000000000L;
                            }
                            else
                            {
                                pdata.DeltaLong = greeks.Delta;
                            }

                            pdata.HV20 = hv20;
                            pdata.IV = iv;
                            pdata.BIV = biv;
                            pdata.SIV = siv;
                            pdata.PIV = piv;
                            // The raw long Greeks are stored alongside the formatted strings, so
                            // other code can use the unrounded values.
                            pdata.GammaLong = greeks.Gamma;
                            pdata.ThetaLong = greeks.Theta;
                            pdata.VegaLong = greeks.Vega;
                            pdata.Delta = deltaText;
                            pdata.Gamma = string.Format("{0:F" + Common.frac_Gamma + "}", gamma);
                            pdata.Theta = string.Format("{0:F" + Common.frac_Theta + "}", theta);
                            pdata.Vega = string.Format("{0:F" + Common.frac_Vega + "}", vega);
                            pdata.Rho = rho;
                            pdata.Theory = theory;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 將帳號損益送至保證金
        internal void SendTotalPLToMargin(string broker_acc)
        {
            // Sums day P/L per account and currency and broadcasts totals that changed. The method
            // only acts for accounts present in accountMap.
            try
            {
                if (!Common.accountMap.Keys.ToList().Contains(broker_acc))
                    return;

                // Counts the margin records of this account. More than one record switches to the
                // rule below, where only the base-currency record gets a computed total.
                int marginCount = 0;
                foreach (MarginData margin in Common.marginData)
                {
                    if (margin.BrokerID + "-" + margin.Account == broker_acc)
                        marginCount++;
                }

                // Each margin record of the account produces one key and one pair of messages.
                // With several records, a non-base record skips the sum and is compared and sent
                // with totalPL and futurePL of 0.
                foreach (MarginData margin in Common.marginData)
                {
                    if (margin.BrokerID + "-" + margin.Account != broker_acc)
                        continue;

                    decimal totalPL = 0;
                    decimal futurePL = 0;

                    string currency = margin.CurrencyToSystem;
                    // Falls back to CurrencyToClient when CurrencyToSystem is empty.
                    if (currency == "")
                        currency = margin.CurrencyToClient;

                    // 多幣別時只以基準幣別計算
                    if (marginCount <= 1 || margin.CurrencyToClient == Common.BaseCurrencyString)
                    {
                        foreach (PositionData pdata in Common.list_all_position.ToList())
                        {
                            // Counts only rows of this account that are shown and have a nonzero
                            // long or short quantity.
                            if (pdata.BrokerID + "-" + pdata.Account == broker_acc && (pdata.SumLongQty != 0 || pdata.SumShortQty != 0) && pdata.IsShow)
                            {
                                // A DayPL equal to decimal(long.MinValue), the value CalculatePL
                                // writes when it has no price, counts as 0.
                                decimal dayPL = pdata.DayPL == new decimal(long.MinValue) ? 0 : pdata.DayPL;
                                // The rate is looked up under "rowCurrency/targetCurrency" and
                                // applied only when the currencies differ and the rate parses. For
                                // example, dayPL 100 with rate "30.5" adds 3050; a rate that does
                                // not parse leaves the 100 unconverted.
                                string rate = TCoreAPI.Util.GetCurrencyExchangeRate(pdata.CurrencyToClient + "/" + currency);
                                if (currency != pdata.CurrencyToClient)
                                {
                                    decimal exchangeRate = 0;
                                    if (decimal.TryParse(rate, out exchangeRate))
                                        dayPL *= exchangeRate;
                                }

                                totalPL += dayPL;
                                // futurePL is a subset of totalPL restricted to symbols starting
                                // with "TC.F.".
                                if (pdata.Symbol.StartsWith("TC.F."))
                                    futurePL += dayPL;
                            }
                        }
                    }

                    // The key combines broker-account and currency, for example "B1-ACC-USD", so
                    // one account can hold several totals.
                    string key = broker_acc + "-" + currency;

                    bool changed = true;
                    // The first total for a key is always sent; after that only a changed total is
                    // sent. This keeps the per-quote call from flooding other plugins with
                    // unchanged values.
                    if (Common.m_dict_AccPL.ContainsKey(key))
                        changed = Common.m_dict_AccPL[key] != totalPL;

                    if (changed)
                    {
                        Common.m_dict_AccPL[key] = totalPL;
                        // The message payload is [key, total, broker_acc], in that order.
                        List<string> msg = new List<string>();
                        msg.Add(key);
                        msg.Add(totalPL.ToString());
                        msg.Add(broker_acc);
                        Func.SendMessage(this, MessageType.MainToPlugin, msg, "OrderManager_ChangeAccountPositionPL");
                    }

                    bool changedFuture = true;
                    if (Common.m_dict_AccPLFuture.ContainsKey(key))
                        changedFuture = Common.m_dict_AccPLFuture[key] != futurePL;

                    // The futures-only total follows the same send-on-change rule under its own
                    // dictionary and message group.
                    if (changedFuture)
                    {
                        Common.m_dict_AccPLFuture[key] = futurePL;
                        List<string> msg = new List<string>();
                        msg.Add(key);
                        msg.Add(futurePL.ToString());
                        msg.Add(broker_acc);
                        Func.SendMessage(this, MessageType.MainToPlugin, msg, "OrderManager_ChangeAccountPositionPLFuture");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles one quote object in two phases. First it copies the fields into locals by
        /// security type (1 stock, 2 future, 3 option). Then it applies them to every row holding
        /// this symbol and to every row whose Future is this symbol. Calls in this class never pass
        /// positionData, so the row loop always runs.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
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
                string underlying = "";
                string optionStyle = "";
                // Today's local date is used below to turn the HHMMSS fill time into a DateTime.
                string today = DateTime.Now.ToString("yyyy/MM/dd");
                string filledTime = "";

                switch (SecurityType)
                {
                    case 1:
                        try
                        {
                            GarviRex.QuoteDataStock stock = (GarviRex.QuoteDataStock)QuoteData;
                            if (!list_log_quote_symbol.Contains(stock.Symbol))
                            {
                                list_log_quote_symbol.Add(stock.Symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "[OnQuote] " + stock.Symbol + " TradingPrice=" + stock.TradingPrice + " ReferencePrice=" + stock.ReferencePrice + " YClosedPrice=" + stock.YClosedPrice);
                            }

                            securityName = stock.SecurityName;
                            symbol = stock.Symbol;
                            tradingPrice = stock.TradingPrice;
                            // The displayed price falls back from TradingPrice to ReferencePrice
                            // to YClosedPrice while the value is zero or negative. The same chain
                            // is used for futures and options.
                            if (tradingPrice <= 0)
                                tradingPrice = stock.ReferencePrice;
                            if (tradingPrice <= 0)
                                tradingPrice = stock.YClosedPrice;
                            referencePrice = stock.ReferencePrice;
                            upperLimitPrice = stock.UpperLimitPrice;
                            lowerLimitPrice = stock.LowerLimitPrice;
                            bid = stock.Bid;
                            ask = stock.Ask;
                            change = stock.Change;
                            bidVolume = stock.BidVolume;
                            askVolume = stock.AskVolume;

                            try
                            {
                                // FilledTime is an HHMMSS integer. For example, 93015 splits into
                                // 9, 30 and 15 and gives "09:30:15"; that time is then treated as
                                // UTC and converted to local time, so UTC+8 shows "17:30:15". If
                                // parsing fails, the time is left empty and the row's Time is not
                                // overwritten.
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", stock.FilledTime / 10000 % 100, stock.FilledTime / 100 % 100, stock.FilledTime % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        // If the cast or a field read throws, the inner catch logs it and symbol
                        // stays "". Nothing is applied to rows for that quote.
                        break;
                    case 2:
                        try
                        {
                            GarviRex.QuoteDataFuture fut = (GarviRex.QuoteDataFuture)QuoteData;
                            if (!list_log_quote_symbol.Contains(fut.Symbol))
                            {
                                list_log_quote_symbol.Add(fut.Symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "[OnQuote] " + fut.Symbol + " TradingPrice=" + fut.TradingPrice + " ReferencePrice=" + fut.ReferencePrice + " YClosedPrice=" + fut.YClosedPrice);
                            }

                            securityName = fut.SecurityName;
                            symbol = fut.Symbol;
                            tradingPrice = fut.TradingPrice;
                            if (tradingPrice <= 0)
                                tradingPrice = fut.ReferencePrice;
                            if (tradingPrice <= 0)
                                tradingPrice = fut.YClosedPrice;
                            referencePrice = fut.ReferencePrice;
                            upperLimitPrice = fut.UpperLimitPrice;
                            lowerLimitPrice = fut.LowerLimitPrice;
                            bid = fut.Bid;
                            ask = fut.Ask;
                            change = fut.Change;
                            bidVolume = fut.BidVolume;
                            askVolume = fut.AskVolume;
                            month = fut.Month;
                            settlementPrice = fut.SettlementPrice;
                            // For futures and options the previous settlement is taken from
                            // ReferencePrice; stocks leave both settlement values at 0.
                            prevSettlementPrice = fut.ReferencePrice;

                            try
                            {
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", fut.FilledTime / 10000 % 100, fut.FilledTime / 100 % 100, fut.FilledTime % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case 3:
                        try
                        {
                            GarviRex.QuoteDataOption opt = (GarviRex.QuoteDataOption)QuoteData;
                            if (!list_log_quote_symbol.Contains(opt.Symbol))
                            {
                                list_log_quote_symbol.Add(opt.Symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "[OnQuote] " + opt.Symbol + " TradingPrice=" + opt.TradingPrice + " ReferencePrice=" + opt.ReferencePrice + " YClosedPrice=" + opt.YClosedPrice);
                            }

                            securityName = opt.SecurityName;
                            symbol = opt.Symbol;
                            tradingPrice = opt.TradingPrice;
                            if (tradingPrice <= 0)
                                tradingPrice = opt.ReferencePrice;
                            if (tradingPrice <= 0)
                                tradingPrice = opt.YClosedPrice;
                            referencePrice = opt.ReferencePrice;
                            upperLimitPrice = opt.UpperLimitPrice;
                            lowerLimitPrice = opt.LowerLimitPrice;
                            bid = opt.Bid;
                            ask = opt.Ask;
                            change = opt.Change;
                            bidVolume = opt.BidVolume;
                            askVolume = opt.AskVolume;

                            // The expiration text is cut into positions 0–3, 4–5 and 6–7 and
                            // joined with '/'. An empty result gives an empty end date; a
                            // non-empty value needs at least 8 characters.
                            string expiration = TCoreAPI.Util.GetExpirationDate(opt.Symbol);
                            if (expiration == "")
                                endDate = "";
                            else
                                endDate = expiration.Substring(0, 4) + "/" + expiration.Substring(4, 2) + "/" + expiration.Substring(6, 2);

                            callPut = opt.CallPut;
                            // A strike of long.MinValue gives an empty display string.
                            strikePrice = opt.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(opt.Symbol, opt.StrikePrice);
                            month = opt.Month;
                            settlementPrice = opt.SettlementPrice;
                            prevSettlementPrice = opt.ReferencePrice;
                            // Both the option's Future and its Underlying are kept, because the
                            // row loop below uses one or the other depending on the exchange
                            // segment.
                            future = opt.Future;
                            underlying = opt.Underlying;
                            if (opt.OptionStyle != "")
                                optionStyle = opt.OptionStyle;

                            try
                            {
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", opt.FilledTime / 10000 % 100, opt.FilledTime / 100 % 100, opt.FilledTime % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    default:
                        // Security types other than 1, 2 and 3 return without caching or updating
                        // anything.
                        return;
                }

                if (symbol != "")
                {
                    // Only the first quote object per symbol is cached for UseQuoteData to replay.
                    if (!dict_quoteData.ContainsKey(symbol))
                        dict_quoteData[symbol] = QuoteData;

                    if (positionData == null)
                    {
                        for (int i = 0; i < Common.positionDatas.Count; i++)
                        {
                            try
                            {
                                PositionData pdata = Common.positionDatas[i];

                                // Rows of accounts missing from Common.accountMap are skipped
                                // entirely, including the underlying-future branch below.
                                if (!Common.accountMap.Keys.ToList().Contains(pdata.BrokerID + "-" + pdata.Account))
                                    continue;

                                if (pdata.Symbol == symbol)
                                {
                                    // Only the first quote object is stored on the row, which
                                    // makes UseQuoteData skip replaying it later.
                                    if (pdata.QuoteData == null)
                                        pdata.QuoteData = QuoteData;

                                    if (filledTime != "")
                                        pdata.Time = filledTime;

                                    // 標的期貨
                                    if (pdata.Future == null || pdata.Future == "")
                                    {
                                        // The underlying future is resolved only while the row's
                                        // Future is empty. For "SSE" in the third dot segment (for
                                        // example "TC.O.SSE.X") the option's Underlying is used;
                                        // otherwise its Future is used. Stocks bring both as "",
                                        // so their Future stays empty. The symbol needs at least
                                        // three dot segments, or the index throws and the row's
                                        // catch logs it.
                                        if (pdata.Symbol.Split('.')[2] == "SSE")
                                            pdata.Future = underlying;
                                        else
                                            pdata.Future = future;

                                        if (pdata.Future != "")
                                        {
                                            // Runs under the m_subSymbolList lock. A future not
                                            // yet subscribed is subscribed and recorded, and its
                                            // own quotes later fill the row through the else-if
                                            // branch below. An already subscribed future instead
                                            // copies its fields at once from another row, so this
                                            // row does not wait for the next quote.
                                            lock (m_subSymbolList)
                                            if (!m_subSymbolList.Contains(pdata.Future))
                                            {
                                                Func.SystemLogger(LogStatus.Debug, this, "訂閱future " + pdata.Future);
                                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pdata.Future);
                                                m_subSymbolList.Add(pdata.Future);
                                            }
                                            else
                                            {
                                                foreach (PositionData other in Common.list_all_position.ToList())
                                                {
                                                    // The first match wins. It is either the row that
                                                    // holds the future itself, using that row's own
                                                    // price fields, or a row that shares the same
                                                    // Future, using its Future* fields. A non-null
                                                    // Change or FutureChange shows that row has already
                                                    // been filled by a quote.
                                                    if (other.Symbol == pdata.Future && other.Change != null && other.ChangePercent != null)
                                                    {
                                                        pdata.FutureName = other.ProductName;
                                                        pdata.FutureTradingPrice = other.TradingPrice;
                                                        pdata.FutureSettlementPrice = other.SettlementPrice;
                                                        pdata.FuturePrevSettlementPrice = other.PrevSettlementPrice;
                                                        pdata.FutureChange = other.Change;
                                                        pdata.FutureChangePercent = other.ChangePercent;
                                                        pdata.ColorFuture = other.ColorTrade;
                                                        break;
                                                    }

                                                    if (other.Future == pdata.Future && other.FutureChange != null && other.FutureChangePercent != null)
                                                    {
                                                        pdata.FutureName = other.FutureName;
                                                        pdata.FutureTradingPrice = other.FutureTradingPrice;
                                                        pdata.FutureSettlementPrice = other.FutureSettlementPrice;
                                                        pdata.FuturePrevSettlementPrice = other.FuturePrevSettlementPrice;
                                                        pdata.FutureChange = other.FutureChange;
                                                        pdata.FutureChangePercent = other.FutureChangePercent;
                                                        pdata.ColorFuture = other.ColorFuture;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    pdata.Underlying = underlying;
                                    // Prices are converted from the API's long form to display
                                    // text per symbol. The settlement values are 0 for stocks and
                                    // are shown as such.
                                    pdata.TradingPrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, tradingPrice);
                                    pdata.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, upperLimitPrice);
                                    pdata.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, lowerLimitPrice);
                                    pdata.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, referencePrice);
                                    pdata.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, settlementPrice);
                                    pdata.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, prevSettlementPrice);

                                    // 市值
                                    TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                    // Market value is the display price, falling back to
                                    // ReferencePrice when the price is not positive, times
                                    // PointValue times Qty, negated for Side 2. For example, 100.5
                                    // × 50 × 2 gives 10050, shown as "10,050.00", or "-10,050.00"
                                    // on Side 2. A PointValue that does not parse shows "-" and
                                    // leaves marketValue at 0.
                                    decimal pointValue = 0;
                                    decimal marketValue = 0;
                                    if (decimal.TryParse(info.PointValue, out pointValue))
                                    {
                                        decimal price = 0;
                                        decimal.TryParse(pdata.TradingPrice, out price);
                                        if (price <= 0)
                                            decimal.TryParse(pdata.ReferencePrice, out price);

                                        marketValue = price * pointValue * pdata.Qty;
                                        if (pdata.Side == 2)
                                            marketValue = -marketValue;

                                        pdata.MarketValue = ((double)marketValue).ToString("N");
                                    }
                                    else
                                    {
                                        pdata.MarketValue = "-";
                                    }

                                    // Color code 1 is used for a positive value, 2 for a negative
                                    // one and 0 for zero or no value.
                                    int colorValue = 0;
                                    if (marketValue > 0)
                                        colorValue = 1;
                                    else if (marketValue < 0)
                                        colorValue = 2;
                                    pdata.ColorValue = colorValue;

                                    // CalculatePL reads back the MarketValue string just written,
                                    // so this order matters. decimal.TryParse's default number
                                    // style accepts the "N" group separators, so "10,050.00" reads
                                    // as 10050. SendTotalPLToMargin then re-sums the whole account
                                    // on every quote.
                                    CalculatePL(pdata);
                                    SendTotalPLToMargin(pdata.BrokerID + "-" + pdata.Account);

                                    // 漲跌
                                    string changeText = "";
                                    // The change text gets a ▼ or ▲ marker with the absolute value
                                    // in display form. A zero change gives an empty text, and
                                    // long.MinValue also leaves it empty.
                                    if (change != long.MinValue)
                                    {
                                        changeText = change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(change)))
                                            : change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    pdata.Change = changeText;

                                    // The percentage uses the raw longs, and both share one scale,
                                    // so the ratio holds; for example, 150 / 10000 × 100 shows
                                    // "1.50%". A zero reference price shows a full-width dash, and
                                    // an absent value keeps "0.00%".
                                    string changePercent = "0.00%";
                                    if (change != long.MinValue && referencePrice != long.MinValue)
                                    {
                                        if (referencePrice == 0)
                                            changePercent = "－";
                                        else
                                            changePercent = string.Format("{0:0.00}%", (double)change / (double)referencePrice * 100d);
                                    }
                                    pdata.ChangePercent = changePercent;

                                    int colorBid = 0;
                                    // A bid of long.MinValue keeps the previous Bid text but
                                    // resets its color to 0. Ask follows the same rule.
                                    if (bid != long.MinValue)
                                    {
                                        pdata.Bid = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, bid);
                                        colorBid = Common.getColorType(1, bid, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    pdata.ColorBid = colorBid;

                                    int colorAsk = 0;
                                    if (ask != long.MinValue)
                                    {
                                        pdata.Ask = TCoreAPI.Util.ConvertToDisplay(pdata.Symbol, ask);
                                        colorAsk = Common.getColorType(1, ask, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    pdata.ColorAsk = colorAsk;

                                    pdata.ColorTrade = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                    // 結算價
                                    int colorSettlement = 0;
                                    // Settlement change is computed only when the settlement
                                    // display text is present and not "-". A zero difference shows
                                    // "-"; otherwise the text has a ▼/▲ marker and a percentage of
                                    // the reference price. For example, settlement 10100 against
                                    // reference 10000 gives ▲100 and "1.00%".
                                    if (pdata.SettlementPrice != null && pdata.SettlementPrice != "-" && pdata.SettlementPrice != "")
                                    {
                                        colorSettlement = Common.getColorType(1, settlementPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                        string settlementChange = "";
                                        long settlementDiff = settlementPrice - referencePrice;
                                        if (settlementDiff == 0)
                                        {
                                            settlementChange = "-";
                                        }
                                        else if (settlementDiff != long.MinValue)
                                        {
                                            settlementChange = settlementDiff < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(settlementDiff)))
                                                : settlementDiff > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, settlementDiff)) : "";
                                        }
                                        pdata.SettlementPriceChange = settlementChange;

                                        string settlementPercent = "0.00%";
                                        if (referencePrice == 0)
                                            settlementPercent = "－";
                                        else
                                            settlementPercent = string.Format("{0:0.00}%", (double)settlementDiff / (double)referencePrice * 100d);
                                        pdata.SettlementPriceChangePercent = settlementPercent;
                                    }
                                    pdata.ColorSettlementPrice = colorSettlement;

                                    // Limit prices get fixed color codes 3 and 4 instead of a
                                    // comparison against the reference price.
                                    pdata.ColorUpper = 3;
                                    pdata.ColorLower = 4;

                                    pdata.ColorAvgPrice = Common.getColorType(1, pdata.AvgPrice, referencePrice, upperLimitPrice, lowerLimitPrice);

                                    pdata.CallPut = callPut;

                                    // The end date is set only once. Setting it queues
                                    // UserControl5.view.Refresh on this control's dispatcher at
                                    // Background priority, so that refresh runs on the UI thread
                                    // after the current work.
                                    if (pdata.EndDate == null || pdata.EndDate == "")
                                    {
                                        pdata.EndDate = endDate;

                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                if (UserControl5.view != null)
                                                    UserControl5.view.Refresh();
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }

                                    pdata.BidVolume = bidVolume;
                                    pdata.AskVolume = askVolume;
                                    pdata.StrikePrice = strikePrice;
                                    pdata.Month = month;
                                    pdata.SecurityName = securityName;

                                    // An empty option style from a quote does not blank a style
                                    // the row already has.
                                    if (optionStyle != "")
                                        pdata.OptionStyle = optionStyle;
                                }
                                else if (pdata.Future != null && pdata.Future == symbol)
                                {
                                    // This branch fills the underlying-future columns of a row
                                    // that is not itself this symbol, using the same change,
                                    // percent and color rules as the row's own columns.
                                    pdata.FutureName = TCoreAPI.Util.GetProductShowName(symbol);
                                    pdata.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(symbol, tradingPrice);
                                    pdata.FutureSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, settlementPrice);
                                    pdata.FuturePrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, prevSettlementPrice);

                                    string futureChange = "";
                                    if (change != long.MinValue)
                                    {
                                        futureChange = change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(change)))
                                            : change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    pdata.FutureChange = futureChange;

                                    string futureChangePercent = "0.00%";
                                    if (change != long.MinValue && referencePrice != long.MinValue)
                                    {
                                        if (referencePrice == 0)
                                            futureChangePercent = "－";
                                        else
                                            futureChangePercent = string.Format("{0:0.00}%", (double)change / (double)referencePrice * 100d);
                                    }
                                    pdata.FutureChangePercent = futureChangePercent;

                                    pdata.ColorFuture = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, "SecurityType=" + SecurityType + " " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 計算損益
        public void CalculatePL(PositionData data)
        {
            // Computes DayPL and OpenPL from strings already on the row (MarketValue,
            // PositionCost, OpenCost) plus the raw average prices divided by 10^10. When the row
            // has no price, both are set to decimal(long.MinValue) with color 0.
            // SendTotalPLToMargin and other readers compare against that value.
            try
            {
                int qty = data.Qty;
                decimal avgPrice = (decimal)data.AvgPrice / 10000000000m;

                decimal marketValue = 0;
                decimal.TryParse(data.MarketValue, out marketValue);
                decimal positionCost = 0;
                decimal.TryParse(data.PositionCost, out positionCost);
                decimal openCost = 0;
                decimal.TryParse(data.OpenCost, out openCost);

                decimal dayPL = 0;
                decimal openPL = 0;

                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(data.Symbol);
                decimal longAvgPrice = (decimal)data.LongAvgPrice / 10000000000m;
                decimal shortAvgPrice = (decimal)data.ShortAvgPrice / 10000000000m;

                // With Qty 0, day P/L comes from the average price alone, negated when the long
                // average exceeds the short average and then scaled by PointValue. For example, an
                // AvgPrice of 25000000000 is 2.5; with a higher long average it becomes -2.5, and
                // PointValue 50 gives -125. An open quantity uses MarketValue minus PositionCost.
                if (qty == 0)
                {
                    if (longAvgPrice > shortAvgPrice)
                        dayPL = avgPrice * -1;
                    else
                        dayPL = avgPrice;

                    decimal pointValue = 0;
                    if (decimal.TryParse(info.PointValue, out pointValue))
                        dayPL *= pointValue;
                }
                else
                {
                    dayPL = marketValue - positionCost;
                }

                // An OpenCost of 0, including one that does not parse, marks open P/L as
                // unavailable instead of treating the whole market value as profit.
                if (openCost == 0)
                    openPL = 0;
                else
                    openPL = marketValue - openCost;

                if (openCost == 0)
                {
                    data.OpenPL = new decimal(long.MinValue);
                }
                else if (data.HasPrice)
                {
                    data.OpenPL = openPL;
                    int colorOpenPL = 0;
                    if (openPL > 0)
                        colorOpenPL = 1;
                    else if (openPL < 0)
                        colorOpenPL = 2;
                    data.ColorOpenPL = colorOpenPL;
                }
                else
                {
                    data.OpenPL = new decimal(long.MinValue);
                    data.ColorOpenPL = 0;
                }

                // DayPL and its color are only written from a real price. Otherwise the "no value"
                // decimal is stored, so it is not read as a real zero.
                if (data.HasPrice)
                {
                    data.DayPL = dayPL;
                    int colorDayPL = 0;
                    if (dayPL > 0)
                        colorDayPL = 1;
                    else if (dayPL < 0)
                        colorDayPL = 2;
                    data.ColorDayPL = colorDayPL;
                }
                else
                {
                    data.DayPL = new decimal(long.MinValue);
                    data.ColorDayPL = 0;
                }

                // ProfitLoss is filled only in the "1" mode. Rows with a Side other than 1 or 2
                // keep their previous ProfitLoss.
                if (OrderManager_Jalrelor == "1")
                {
                    decimal tradingPrice = 0;
                    decimal.TryParse(data.TradingPrice, out tradingPrice);
                    decimal pointValue = 0;
                    decimal.TryParse(info.PointValue, out pointValue);

                    // With OrderManager_Jalrelor "1", ProfitLoss is (price − long average) for
                    // Side 1 and (short average − price) for Side 2, times point value and
                    // quantity.
                    if (data.Side == 1)
                        data.ProfitLoss = ((tradingPrice - longAvgPrice) * pointValue * data.SumLongQty).ToString();
                    else if (data.Side == 2)
                        data.ProfitLoss = ((shortAvgPrice - tradingPrice) * pointValue * data.SumShortQty).ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 重新讀取持倉

        /// <summary>
        /// Reloading first drops every quote and Greeks subscription and empties the subscription
        /// and log lists under the lock. It then asks the main side for fresh positions, so
        /// SetFilter later re-subscribes the rows that come back. The button stays disabled until
        /// PositionReloadOK arrives or the 10-second guard fires.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[btn_reload_Click] start");

                lock (m_subSymbolList)
                {
                // Unsubscribes run in parallel inside the lock. The worker lambdas do not take the
                // lock, so they cannot wait on it, and Parallel.ForEach returns only after all of
                // them finish, so Clear sees a fully processed list.
                System.Threading.Tasks.Parallel.ForEach(m_subSymbolList, (symbol) => {

                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
                });
                 

                m_subSymbolList.Clear();
                }
                list_log_quote_symbol.Clear();

                // The reload request carries an empty payload. Completion comes back as the
                // OrderManager_PositionReloadOK message.
                I4Framework.Func.SendMessage(this, MessageType.MainToPlugin, "", "ReloadPositionData");


                btn_reload.IsEnabled = false;
                btn_reload.Content = I4Framework.Func.GetResource("PositionReport.k003", "Reloading...").ToString();

                // 防呆機制 (reload 10000 ms 將解鎖 btn_reload)
                if (reloadTimer == null)
                    reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, 10000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when no PositionReloadOK arrives within 10000 ms. It
        /// disposes the timer so a later reload can start a new one, then shows the timeout dialog,
        /// which marshals itself to the UI thread.
        /// </summary>
        private void ReloadTimeOut(Object state)
        {
            // 處理
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }

                Func.SystemLogger(LogStatus.Debug, this, "重新查詢持倉超過 10000 ms -> 顯示查詢逾時");
                ShowQueryFaileMessageWindow((int)WarningMessage.QueryPositionTimeOut);

            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Queued to the UI dispatcher because it can be called from the timer thread. The reload
        /// button and loading overlay are reset only after the modal dialog closes.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                  new ThreadStart(() =>
                  {
                      try
                      {
                          DialogWindow SendDataFailWindow = new DialogWindow(msg_type, true);
                          SendDataFailWindow.Owner = Application.Current.MainWindow;
                          SendDataFailWindow.ShowDialog();

                          btn_reload.IsEnabled = true;
                          btn_reload.Content = Func.GetResource("Margin.k26","Reload").ToString(); 

                          // 隱藏loading window
                          border_loading.Visibility = Visibility.Collapsed;
                      }
                      catch(Exception ex)
                      {
                          Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                      }
                  }));
        }

        #endregion

        /// <summary>
        /// Reuses the open SetGroupWindow when one exists and points it at this control. Clearing
        /// parent_report makes that window act on the position grid rather than a report.
        /// </summary>
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SetGroupWindow.self == null)
                {
                    // 呼叫SetGroupWindow Windows
                    SetGroupWindow Sgroupwindow = new SetGroupWindow(2);
                    Sgroupwindow.Owner = I4Framework.Prop.MainWindow;
                    Sgroupwindow.parent_position =this;
                    Sgroupwindow.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent_report = null;
                    SetGroupWindow.self.parent_position = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

       
        #region 平倉

        // 全部平倉
        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is closed unless the confirmation dialog returns true. A market-order
            // capability check runs before any order is sent.
            try
            {
                
                TCoreAPI.DialogWindow YesNo = new TCoreAPI.DialogWindow(false);
                YesNo.Owner = Application.Current.MainWindow;
                YesNo.Width = 320;
                YesNo.Height = 180;
                YesNo.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k04", "").ToString() + Environment.NewLine + Func.GetResource("OrderManager.DialogWindow.k05", "").ToString() + Environment.NewLine + Func.GetResource("OrderManager.DialogWindow.k06", "").ToString();

                YesNo.ShowDialog();
                                
                if (YesNo.DialogResult == true)
                {
                    bool flgfalse = false;

                    // The pre-check covers shown rows only. It flags the first row whose
                    // order-type matrix (selector 0) contains "MARKET" while selector 6 returns
                    // "FALSE", warns once, and cancels the whole close if the user declines.
                    foreach (PositionData item in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        if (item.IsShow)
                        {
                            string NewOrderBoxMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(item.BrokerID, item.Account, item.Symbol, 0).ToUpper();
                            string checkMarketOrderFlag = ToggleButtons.TradeAPI.GetOrderTypeMatrix(item.BrokerID, item.Account, item.Symbol, 6).ToUpper();
                            NewOrderBoxMatrix = NewOrderBoxMatrix.ToUpper();
                            if (NewOrderBoxMatrix.Contains("MARKET") && checkMarketOrderFlag == "FALSE")
                            {
                                flgfalse = true;
                                break;
                            }
                        }
                    }

                    if (flgfalse == true)
                    {

                        string ss = I4Framework.Func.GetResource("PositionReport.k95", "Some Products").ToString();

                        System.Windows.Window dialog = Util.ShowDialogMessage((int)WarningMessage.NoTouchPrice, ss, null);

                        if (dialog.DialogResult == false)
                            return;
                    }

                    // All rows in the grid are closed one by one, including rows that are not
                    // IsShow, unlike the check above.
                    foreach (PositionData data in myDataGrid.Items.Cast<PositionData>().ToList()) {
                        // Each row is closed inside its own try, so one failing row does not stop
                        // the rest. ClosePosition is called with price type 0.
                        try
                        {
                            ClosePosition(data);
                        }
                        catch(Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 平倉單一商品
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected row, or null when nothing is selected. The dialog is owned by
            // the hosting window, or by MainWindow when the control has none.
            try
            {
                PositionData data = myDataGrid.SelectedItem as PositionData;
                ClosePositionWindow closePositionWindow = new ClosePositionWindow(data);

                Window window = Window.GetWindow(this);
                if (window == null)
                    closePositionWindow.Owner = Application.Current.MainWindow;
                else
                    closePositionWindow.Owner = window;

                closePositionWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// For price type 0 the order type comes from the matrix. "MARKET" gives 0, otherwise
        /// "5LVLMKT" gives 3, otherwise "BST" gives 4, and none of them shows an error and returns.
        /// Types 1 and 2 pass through unchanged. Stocks then close LongAvailable on the row's Side,
        /// while futures and options send separate orders for LongAvailable (side 1) and
        /// ShortAvailable (side 2).
        /// </summary>
        private void ClosePosition(PositionData pdata,int price_type = 0, int tick = 0)//0 represent 市價 1:委買賣價 2:依跳動點
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");

                string NewOrderBoxMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + NewOrderBoxMatrix);

                NewOrderBoxMatrix = NewOrderBoxMatrix.ToUpper();

                int order_type_modify = price_type;//市價

                // The Contains checks run in order, so a matrix listing both MARKET and BST uses
                // 0.
                if (price_type == 0)
                {
                    if (NewOrderBoxMatrix.Contains("MARKET"))
                    {
                        order_type_modify = 0;
                    }
                    else
                    {
                        if (NewOrderBoxMatrix.Contains("5LVLMKT"))
                        {
                            order_type_modify = 3;
                        }
                        else
                        {
                            if (NewOrderBoxMatrix.Contains("BST"))
                            {
                                order_type_modify = 4;
                            }
                            else
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Debug, this, pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + NewOrderBoxMatrix);

                                string name = TCoreAPI.Util.GetSymbolName(pdata.Symbol);

                                DialogWindow dw = new DialogWindow((int)WarningMessage.Comm_Error, true);
                                dw.Owner = I4Framework.Prop.MainWindow;
                                dw.text1.Text = I4Framework.Func.GetResource("CloseAllPosition.k11", "Order type not support").ToString() + Environment.NewLine + "(" + name + ")";
                                dw.ShowDialog();

                                return;
                            }
                        }
                    }
                }

                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    // A stock is closed only while Qty and LongAvailable are both positive;
                    // otherwise the skip is just logged.
                    if ((pdata.Qty > 0) && (pdata.LongAvailable > 0))
                    {
                        int qty = pdata.LongAvailable;

                        int side = pdata.Side;
                        CloseStockPosition(pdata, Math.Abs(qty), side, order_type_modify, tick);
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Debug, this, pdata.Symbol + " 不可平倉 Qty=" + pdata.Qty + " LongAvailable="+ pdata.LongAvailable);
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    // A row holding both long and short availability produces two independent
                    // close calls, one per side.
                    if (pdata.LongAvailable > 0)
                    {
                        int qty = pdata.LongAvailable;
                        int Side = 1;
                        CloseFutureOptionPosition(pdata, qty, Side, order_type_modify,tick);
                    }
                    if (pdata.ShortAvailable > 0)
                    {
                        int qty = pdata.ShortAvailable;
                        int Side = 2;
                        CloseFutureOptionPosition(pdata, qty, Side, order_type_modify,tick);
                    }
                }
            }
            catch (Exception ex)
            {

                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds one stock close order from the row. The price type maps as follows: 0 gives
        /// OrderType 1 with TimeInForce 2 and price "0"; 1 gives OrderType 2 with TimeInForce 1 at
        /// the bid for side 1 or the ask otherwise; 2 uses the trading price moved tick steps
        /// against the position; 3 and 4 give OrderTypes 22 and 20 with TimeInForce 2. Any other
        /// price type leaves those fields unset.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side,int price_type,int tick)
        {
            try
            {
                string user = pdata.Account;
                string brokerid = pdata.BrokerID;


                TCTradeWrapperAPILib.NOPStock stockOrder = new TCTradeWrapperAPILib.NOPStock();
                stockOrder.Symbol = pdata.Symbol;
                stockOrder.BrokerID = brokerid;
                stockOrder.Account = user;
                stockOrder.OrderQty = System.Convert.ToInt32(qty);
                stockOrder.Strategy = I4Framework.Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                stockOrder.UserKey1 = Member.MemberID;
                stockOrder.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    case 0:
                        stockOrder.OrderType = 1;
                        stockOrder.TimeInForce = 2;
                        stockOrder.Price = "0";
                        break;
                    case 1:
                        stockOrder.OrderType = 2;
                        stockOrder.TimeInForce = 1;
                        // Closing a long (side 1) prices at the bid and closing a short at the
                        // ask, so the order meets the opposite side of the book.
                        if (side == 1)
                            stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                        stockOrder.OrderType = 2;
                        stockOrder.TimeInForce = 1;
                        // Side 1 moves the price down by tick steps and side 2 moves it up. For
                        // example, with tick 2 a long close is priced two tick steps below the
                        // trading price. A trading price that does not parse starts from 0.
                        Decimal PriceDecimal = 0;
                        Decimal.TryParse(pdata.TradingPrice, out PriceDecimal);
                        if (side == 1)
                        {
                            
                            PriceDecimal = Util.GetPriceByTick(pdata.Symbol, PriceDecimal, -tick);
                        }
                        else
                        {
                            PriceDecimal = Util.GetPriceByTick(pdata.Symbol, PriceDecimal, tick);
                        }
                        stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, PriceDecimal.ToString()).ToString();
                        break;
                    case 3:
                        stockOrder.OrderType = 22;
                        stockOrder.TimeInForce = 2;
                        stockOrder.Price = "0";
                        break;
                    case 4:
                        stockOrder.OrderType = 20;
                        stockOrder.TimeInForce = 2;
                        stockOrder.Price = "0";
                        break;
                }

                string order_type_string = "";

                // The order side is the opposite of the position side: position 1 sends order side
                // 2 ("Sell"), and position 2 sends side 1 ("Buy").
                if (side == 1)
                {
                    stockOrder.Side = 2;
                    order_type_string = "Sell";
                }
                else if (side == 2)
                {
                    stockOrder.Side = 1;
                    order_type_string = "Buy";
                }

                order_type_string += " Qty=" + qty;
                //预留字段（可自定义）
                JObject jObj2 = new JObject();
                // UserKey2 carries compact JSON such as {"MSG":"Sell Qty=5"}.
                jObj2["MSG"] = order_type_string;
                stockOrder.UserKey2 = jObj2.ToString(Newtonsoft.Json.Formatting.None);


                // With TradeAPI present, the order is sent directly if its quantity is positive,
                // and a negative return code shows the error dialog. With no TradeAPI, the built
                // order is handed to the main side as a message instead.
                if (ToggleButtons.TradeAPI != null)
                {
                    if (stockOrder.OrderQty > 0)
                    {
                        int retCode = ToggleButtons.TradeAPI.NewOrder2((int)FunctionMode.NewStockNOP, stockOrder);

                        Func.SystemLogger(LogStatus.Debug, this, "[New Order][Exchange]" + stockOrder.Exchange.ToString() +
                                                                    "[Security]" + stockOrder.Security.ToString() +
                                                                    "[Symbol]" + stockOrder.Symbol.ToString() +
                                                                    "[BrokerID]" + stockOrder.BrokerID.ToString() +
                                                                    "[Account]" + stockOrder.Account.ToString() +
                                                                    "[OrderQty]" + stockOrder.OrderQty.ToString() +
                                                                    "[UserKey1]" + stockOrder.UserKey1.ToString() +
                                                                    "[UserKey2]" + stockOrder.UserKey2.ToString() +
                                                                    "[Side]" + stockOrder.Side.ToString() +
                                                                    "[OrderType]" + stockOrder.OrderType.ToString() +
                                                                    "[Price]" + stockOrder.Price.ToString() +
                                                                    "[StopPrice]" + stockOrder.StopPrice.ToString() +
                                                                    "[TimeInForce]" + stockOrder.TimeInForce.ToString() +
                                                                    "[ExtCommands]" + stockOrder.ExtCommands.ToString());

                        if (retCode < 0)
                        {
                            string symbol = Util.GetSymbolName(stockOrder.Symbol);

                            string str = Util.GetNewOrderErrorMsg(retCode);
                            Func.SystemLogger(LogStatus.Debug, this, "[New Order] error message = " + str + " symbol = " + stockOrder.Symbol);

                            //限制 20181116
                            DialogWindow dw = new DialogWindow((int)WarningMessage.Comm_Error, true);
                            dw.Owner = Prop.MainWindow;
                            dw.text1.Text = str + Environment.NewLine + "(" + symbol + ")";
                            dw.ShowDialog();
                        }
                    }
                }
                else
                {
                    Func.SendMessage(this, MessageType.PluginToMain, stockOrder, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the futures/options close for one side. When the requested quantity exceeds what
        /// can be closed normally, it is split into two orders: the closable part with
        /// PositionEffect 1, then the remainder with PositionEffect 11. SSE options are sliced
        /// above a per-order size. Unlike the stock path, nothing is sent when TradeAPI is null.
        /// </summary>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            try
            {
                string user = pdata.Account;
                string brokerid = pdata.BrokerID;

                TCTradeWrapperAPILib.NOPFutOpt futOptOrder = new TCTradeWrapperAPILib.NOPFutOpt();
                futOptOrder.Symbol = pdata.Symbol;
                futOptOrder.BrokerID = brokerid;
                futOptOrder.Account = user;
                futOptOrder.Strategy = I4Framework.Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                futOptOrder.UserKey1 = Member.MemberID;
                futOptOrder.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    case 0:
                        futOptOrder.OrderType = 1;

                        I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + user + " symbol=" + futOptOrder.Symbol + " GetOrderTypeMatrix start...");

                        // The matrix is queried again here to choose TimeInForce for the market
                        // close.
                        string dd = ToggleButtons.TradeAPI.GetOrderTypeMatrix(brokerid, user, futOptOrder.Symbol, 0);

                        I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + user + " symbol=" + futOptOrder.Symbol + " GetOrderTypeMatrix=" + dd);

                        // 將OrderTypeMatrix字串拆解成操作下單型態的Dictionary
                        String[] orderTypeMatrix = dd.Split(new Char[] { ';' });
                        // The matrix text has the form "TYPE:TIF,TIF;TYPE:...". For example,
                        // "MARKET:IOC,FOK;LIMIT:ROD" stores MARKET → [IOC, FOK] in the shared
                        // ToggleButtons.dict_orderTypeMatrix, overwriting keys present in this
                        // matrix. Each non-empty entry needs a ':', or the index throws into the
                        // outer catch and no order is sent.
                        foreach (String i in orderTypeMatrix) { 
                            if(i != "")
                            {
                                String[] orderTypeElement = i.Split(new Char[] { ':' });
                                List<string> subOrderType = orderTypeElement[1].Split(new Char[] { ',' }).ToList();
                                ToggleButtons.dict_orderTypeMatrix[orderTypeElement[0]] = subOrderType;
                            }
                        }
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> subOrderType = ToggleButtons.dict_orderTypeMatrix["MARKET"];

                                
                            // ROD is preferred over IOC, and IOC over FOK. The MARKET list above
                            // therefore gives TimeInForce 2.
                            if (subOrderType.Contains("ROD"))
                                futOptOrder.TimeInForce = 1;
                            else if (subOrderType.Contains("IOC"))
                                futOptOrder.TimeInForce = 2;
                            else if (subOrderType.Contains("FOK"))
                                futOptOrder.TimeInForce = 3;
                        }

                        futOptOrder.Price = "0";
                        break;
                    case 1:
                        futOptOrder.OrderType = 2;
                        futOptOrder.TimeInForce = 1;
                        if (side == 1)
                            futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                        futOptOrder.OrderType = 2;
                        futOptOrder.TimeInForce = 1;
                        Decimal PriceDecimal = 0;
                        Decimal.TryParse(pdata.TradingPrice, out PriceDecimal);
                         if (side == 1)
                        {
                            PriceDecimal = Util.GetPriceByTick(pdata.Symbol, PriceDecimal, -tick);
                        }
                        else
                        {
                            PriceDecimal = Util.GetPriceByTick(pdata.Symbol, PriceDecimal, tick);
                        }

                        futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, PriceDecimal.ToString()).ToString();
                        break;
                    case 3:
                        futOptOrder.OrderType = 22;
                        futOptOrder.TimeInForce = 2;
                        futOptOrder.Price = "0";
                        break;
                    case 4:
                        futOptOrder.OrderType = 20;
                        futOptOrder.TimeInForce = 2;
                        futOptOrder.Price = "0";
                        break;
                }

                string order_type_string = "";

                if (side == 1)
                {
                    futOptOrder.Side = 2;
                    order_type_string = "Sell";
                }
                else if (side == 2)
                {
                    futOptOrder.Side = 1;
                    order_type_string = "Buy";
                }
                order_type_string += " Qty=" + qty;
                //预留字段（可自定义）
                JObject jObj2 = new JObject();
                jObj2["MSG"] = order_type_string;

                futOptOrder.UserKey2 = jObj2.ToString(Newtonsoft.Json.Formatting.None);

                // The normally closable amount is LongAvailable for a long, or ShortAvailable
                // minus Covered, floored at 0, for a short. For example, ShortAvailable 8 and
                // Covered 3 give 5.
                int order_available_open = 0;

                if (side == 1)
                {
                    order_available_open = pdata.LongAvailable;
                }
                else
                {
                    order_available_open = Math.Max(0, pdata.ShortAvailable - pdata.Covered);
                }

                // Example: qty 8 with 5 closable sends 5 with PositionEffect 1 and then 3 with
                // PositionEffect 11. From ClosePosition the short quantity is ShortAvailable, so
                // the remainder equals the Covered part.
                if (qty > order_available_open)
                {

                    futOptOrder.PositionEffect = 1;
                    futOptOrder.OrderQty = order_available_open;
                    futOptOrder.SlicedType = 0;
                    futOptOrder.DiscloseQty = 0;

                    // For symbols starting with "TC.O.SSE", limit-priced closes (types 1 and 2)
                    // over 10 lots are sliced with DiscloseQty 10, and other types over 5 lots
                    // with 5. For example, 23 lots at market gives SlicedType 1 and DiscloseQty 5.
                    // The slicing fields are reset before each of the split orders.
                    if ((futOptOrder.Symbol).StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if ((futOptOrder.OrderQty) > 10)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if ((futOptOrder.OrderQty) > 5)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 5;
                            }
                        }
                    }

                    // A zero closable part sends no first order; the remainder order below still
                    // goes out.
                    if (ToggleButtons.TradeAPI != null && (futOptOrder.OrderQty) > 0)
                    {
                        int retCode = ToggleButtons.TradeAPI.NewOrder2((int)FunctionMode.NewFutOptNOP, futOptOrder);

                        Func.SystemLogger(LogStatus.Debug, this, "[New Order] ●[Symbol]" + futOptOrder.Symbol.ToString() +
                                                                    " ●[BrokerID]" + futOptOrder.BrokerID.ToString() +
                                                                    " ●[Account]" + futOptOrder.Account.ToString() +
                                                                    " ●[OrderQty]" + futOptOrder.OrderQty.ToString() +
                                                                    " ●[UserKey1]" + futOptOrder.UserKey1.ToString() +
                                                                    " ●[UserKey2]" + futOptOrder.UserKey2.ToString() +
                                                                    " ●[UserKey3]" + futOptOrder.UserKey3.ToString() +
                                                                    " ●[Side]" + futOptOrder.Side.ToString() +
                                                                    " ●[OrderType]" + futOptOrder.OrderType.ToString() +
                                                                    " ●[PositionEffect]" + futOptOrder.PositionEffect.ToString() +
                                                                    " ●[TimeInForce]" + futOptOrder.TimeInForce.ToString() +
                                                                    " ●[Price]" + futOptOrder.Price.ToString() +
                                                                    " ●[ChasePrice]" + futOptOrder.ChasePrice.ToString() +
                                                                    " ●[StopPrice]" + futOptOrder.StopPrice.ToString() +
                                                                    " ●[TouchPrice]" + futOptOrder.TouchPrice.ToString() +
                                                                    " ●[TouchField]" + futOptOrder.TouchField.ToString() +
                                                                    " ●[TouchCondition]" + futOptOrder.TouchCondition.ToString() +
                                                                    " ●[GroupType]" + futOptOrder.GroupType.ToString() +
                                                                    " ●[GroupID]" + futOptOrder.GroupID.ToString() +
                                                                    " ●[ExtCommands]" + futOptOrder.ExtCommands.ToString() +
                                                                    " ●[Synthetic]" + futOptOrder.Synthetic.ToString());

                        if (retCode < 0)
                        {
                            string symbol = Util.GetSymbolName(futOptOrder.Symbol);

                            string str = Util.GetNewOrderErrorMsg(retCode);
                            Func.SystemLogger(LogStatus.Debug, this, "[New Order] error message = " + str + " symbol = " + futOptOrder.Symbol);

                            //限制 20181116
                            DialogWindow dw = new DialogWindow((int)WarningMessage.Comm_Error, true);
                            dw.Owner = Prop.MainWindow;
                            dw.text1.Text = str + Environment.NewLine + "(" + symbol + ")";
                            dw.ShowDialog();
                        }
                    }

                    futOptOrder.PositionEffect = 11; // 2020/04/15 從自訂order 平倉需要開倉碼(11)
                    // The same order object is reused for the remainder, so its side, price and
                    // type carry over from the first order.
                    futOptOrder.OrderQty = qty - order_available_open;
                    futOptOrder.SlicedType = 0;
                    futOptOrder.DiscloseQty = 0;

                    if ((futOptOrder.Symbol).StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if ((futOptOrder.OrderQty) > 10)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if ((futOptOrder.OrderQty) > 5)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 5;
                            }
                        }
                    }

                    if (ToggleButtons.TradeAPI != null && (futOptOrder.OrderQty) > 0)
                    {
                        int retCode = ToggleButtons.TradeAPI.NewOrder2((int)FunctionMode.NewFutOptNOP, futOptOrder);

                        Func.SystemLogger(LogStatus.Debug, this, "[New Order] ●[Symbol]" + futOptOrder.Symbol.ToString() +
                                                                    " ●[BrokerID]" + futOptOrder.BrokerID.ToString() +
                                                                    " ●[Account]" + futOptOrder.Account.ToString() +
                                                                    " ●[OrderQty]" + futOptOrder.OrderQty.ToString() +
                                                                    " ●[UserKey1]" + futOptOrder.UserKey1.ToString() +
                                                                    " ●[UserKey2]" + futOptOrder.UserKey2.ToString() +
                                                                    " ●[UserKey3]" + futOptOrder.UserKey3.ToString() +
                                                                    " ●[Side]" + futOptOrder.Side.ToString() +
                                                                    " ●[OrderType]" + futOptOrder.OrderType.ToString() +
                                                                    " ●[PositionEffect]" + futOptOrder.PositionEffect.ToString() +
                                                                    " ●[TimeInForce]" + futOptOrder.TimeInForce.ToString() +
                                                                    " ●[Price]" + futOptOrder.Price.ToString() +
                                                                    " ●[ChasePrice]" + futOptOrder.ChasePrice.ToString() +
                                                                    " ●[StopPrice]" + futOptOrder.StopPrice.ToString() +
                                                                    " ●[TouchPrice]" + futOptOrder.TouchPrice.ToString() +
                                                                    " ●[TouchField]" + futOptOrder.TouchField.ToString() +
                                                                    " ●[TouchCondition]" + futOptOrder.TouchCondition.ToString() +
                                                                    " ●[GroupType]" + futOptOrder.GroupType.ToString() +
                                                                    " ●[GroupID]" + futOptOrder.GroupID.ToString() +
                                                                    " ●[ExtCommands]" + futOptOrder.ExtCommands.ToString() +
                                                                    " ●[Synthetic]" + futOptOrder.Synthetic.ToString());

                        if (retCode < 0)
                        {
                            string symbol = Util.GetSymbolName(futOptOrder.Symbol);

                            string str = Util.GetNewOrderErrorMsg(retCode);
                            Func.SystemLogger(LogStatus.Debug, this, "[New Order] error message = " + str + " symbol = " + futOptOrder.Symbol);
                            //限制 20181116
                            DialogWindow dw = new DialogWindow((int)WarningMessage.Comm_Error, true);
                            dw.Owner = Prop.MainWindow;
                            dw.text1.Text = str + Environment.NewLine + "(" + symbol + ")";
                            dw.ShowDialog();
                        }
                    }
                }
                else
                {
                    futOptOrder.PositionEffect = 1;
                    // When everything is normally closable, a single PositionEffect 1 order covers
                    // the whole quantity.
                    futOptOrder.OrderQty = qty;
                    futOptOrder.SlicedType = 0;
                    futOptOrder.DiscloseQty = 0;

                    if ((futOptOrder.Symbol).StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if ((futOptOrder.OrderQty) > 10)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if ((futOptOrder.OrderQty) > 5)
                            {
                                futOptOrder.SlicedType = 1;
                                futOptOrder.DiscloseQty = 5;
                            }
                        }
                    }

                    if (ToggleButtons.TradeAPI != null && (futOptOrder.OrderQty) > 0)
                    {
                        int retCode = ToggleButtons.TradeAPI.NewOrder2((int)FunctionMode.NewFutOptNOP, futOptOrder);

                        Func.SystemLogger(LogStatus.Debug, this, "[New Order] ●[Symbol]" + futOptOrder.Symbol.ToString() +
                                                                    " ●[BrokerID]" + futOptOrder.BrokerID.ToString() +
                                                                    " ●[Account]" + futOptOrder.Account.ToString() +
                                                                    " ●[OrderQty]" + futOptOrder.OrderQty.ToString() +
                                                                    " ●[UserKey1]" + futOptOrder.UserKey1.ToString() +
                                                                    " ●[UserKey2]" + futOptOrder.UserKey2.ToString() +
                                                                    " ●[UserKey3]" + futOptOrder.UserKey3.ToString() +
                                                                    " ●[Side]" + futOptOrder.Side.ToString() +
                                                                    " ●[OrderType]" + futOptOrder.OrderType.ToString() +
                                                                    " ●[PositionEffect]" + futOptOrder.PositionEffect.ToString() +
                                                                    " ●[TimeInForce]" + futOptOrder.TimeInForce.ToString() +
                                                                    " ●[Price]" + futOptOrder.Price.ToString() +
                                                                    " ●[ChasePrice]" + futOptOrder.ChasePrice.ToString() +
                                                                    " ●[StopPrice]" + futOptOrder.StopPrice.ToString() +
                                                                    " ●[TouchPrice]" + futOptOrder.TouchPrice.ToString() +
                                                                    " ●[TouchField]" + futOptOrder.TouchField.ToString() +
                                                                    " ●[TouchCondition]" + futOptOrder.TouchCondition.ToString() +
                                                                    " ●[GroupType]" + futOptOrder.GroupType.ToString() +
                                                                    " ●[GroupID]" + futOptOrder.GroupID.ToString() +
                                                                    " ●[ExtCommands]" + futOptOrder.ExtCommands.ToString() +
                                                                    " ●[Synthetic]" + futOptOrder.Synthetic.ToString());

                        if (retCode < 0)
                        {
                            string symbol = Util.GetSymbolName(futOptOrder.Symbol);

                            string str = Util.GetNewOrderErrorMsg(retCode);
                            Func.SystemLogger(LogStatus.Debug, this, "[New Order] error message = " + str + " symbol = " + futOptOrder.Symbol);
                            //限制 20181116
                            DialogWindow dw = new DialogWindow((int)WarningMessage.Comm_Error, true);
                            dw.Owner = Prop.MainWindow;
                            dw.text1.Text = str + Environment.NewLine + "(" + symbol + ")";
                            dw.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 更新報價

        /// <summary>
        /// Replays cached Greeks for a row that has none yet. OnQuoteGreeks updates every row with
        /// that symbol. The datatype computed here goes into its SecurityType argument, which does
        /// not change what it does.
        /// </summary>
        private void UseQuoteDataGreeks(PositionData pd)
        {
            try
            {
                if (pd.QuoteDataGreeks == null)
                {
                    if (dict_quoteDataGreeks.ContainsKey(pd.Symbol))
                    {
                        int datatype = 0;
                        if (pd.Symbol.StartsWith("TC.S."))
                            datatype = 1;
                        else if (pd.Symbol.StartsWith("TC.F."))
                            datatype = 2;
                        else if (pd.Symbol.StartsWith("TC.O."))
                            datatype = 3;

                        OnQuoteGreeks(dict_quoteDataGreeks[pd.Symbol], datatype);
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replays the cached quote for a row that has no QuoteData yet. The prefix gives the
        /// security type: "TC.S." → 1, "TC.F." → 2, "TC.O." → 3. Any other prefix gives 0, which
        /// OnQuote drops.
        /// </summary>
        private void UseQuoteData(PositionData pd)
        {
            try
            {
                if (pd.QuoteData == null)
                {
                    if (dict_quoteData.ContainsKey(pd.Symbol))
                    {
                        int datatype = 0;
                        if (pd.Symbol.StartsWith("TC.S."))
                            datatype = 1;
                        else if (pd.Symbol.StartsWith("TC.F."))
                            datatype = 2;
                        else if (pd.Symbol.StartsWith("TC.O."))
                            datatype = 3;

                        OnQuote(dict_quoteData[pd.Symbol], datatype);
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 過濾條件

        /// <summary>
        /// Works in two passes. The first copies rows from Common.list_all_position that are
        /// missing from positionDatas into it, keeping the order of the "Account Product" text. The
        /// second walks a snapshot of positionDatas and removes every row that is gone from
        /// list_all_position or fails the group, symbol, account, currency or product-type tests,
        /// unsubscribing quotes no shown row needs any more. list_symbol, when given, lists symbol
        /// prefixes for product types 3 and 4.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            try
            {
                // 確認所有商品
                foreach (PositionData data in Common.list_all_position.ToList())
                {
                    if (!Common.positionDatas.Contains(data))
                    {
                        bool add_ok = false;
                        for (int i = 0; i < Common.positionDatas.Count; i++)
                        {
                            // The insert position is found by string comparison. For example, with
                            // existing "A x" and "C y", a new "B z" compares greater than "A x"
                            // and less than "C y", so it goes in at index 1. An equal key is
                            // appended at the end of the list rather than next to its match.
                            int result = string.Compare(data.Account + " " + data.Product, Common.positionDatas[i].Account + " " + Common.positionDatas[i].Product);
                            if(result < 0)
                            {
                                lock (Common.positionDatas)
                                {
                                    Common.positionDatas.Insert(i, data);
                                }

                                add_ok = true;
                                break;
                            }else if(result == 0)
                            {
                                lock (Common.positionDatas)
                                {
                                    Common.positionDatas.Add(data);
                                }
                                add_ok = true;
                                break;
                            }
                            else if(result > 0)
                            {
                                if (i < Common.positionDatas.Count - 1)
                                {
                                    int result2 = string.Compare(data.Account + " " + data.Product, Common.positionDatas[i+1].Account + " " + Common.positionDatas[i+1].Product);
                                    if(result2 < 0)
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Insert(i+1, data);
                                        }

                                        add_ok = true;
                                        break;
                                    }
                                    
                                }
                                else
                                {
                                    lock (Common.positionDatas)
                                    {
                                        Common.positionDatas.Add(data);
                                    }
                                    add_ok = true;
                                    break;
                                }
                                
                            }
                        }

                        // A row not placed by the loop, for example when positionDatas is empty,
                        // is appended here. Unlike the other adds, this one takes no lock.
                        if (!add_ok)
                        {
                            Common.positionDatas.Add(data);
                        }
                    }
                }

                // 過濾分頁
                lock (m_subSymbolList)
                foreach (PositionData data in Common.positionDatas.ToList())
                {
                    if (data != null)
                    {
                        // A row that left list_all_position loses its grid slot. Its symbol is
                        // unsubscribed only when no other shown row in positionDatas has the same
                        // symbol.
                        if (!Common.list_all_position.Contains(data))
                        {
                            // 最後一項，Unsub 
                            if (m_subSymbolList.Contains(data.Symbol))
                            {
                                bool m_UnSub = true;
                                foreach (PositionData data2 in Common.positionDatas)
                                {
                                    if (data2 != data)
                                    {
                                        if (data.Symbol == data2.Symbol)
                                        {
                                            if (data2.IsShow)
                                            {
                                                m_UnSub = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (m_UnSub)
                                {
                                    try
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.Debug, this, "取消訂閱 " + data.Symbol);

                                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, data.Symbol);
                                        TCoreAPI.Quote.UnSubGreeks(QuoteAPI, data.Symbol, "");
                                    }
                                    catch (Exception)
                                    { }

                                    m_subSymbolList.Remove(data.Symbol);
                                    if (list_log_quote_symbol.Contains(data.Symbol))
                                        list_log_quote_symbol.Remove(data.Symbol);

                                    // The row's underlying future is released by the same test. It
                                    // stays subscribed while another shown row has it as its
                                    // Symbol or as its Future.
                                    if (m_subSymbolList.Contains(data.Future))
                                    {
                                        bool m_UnSub_2 = true;
                                        foreach (PositionData data2 in Common.positionDatas)
                                        {
                                            if (data2 != data)
                                            {
                                                if (data.Future == data2.Symbol || data.Future == data2.Future)
                                                {
                                                    if (data2.IsShow)
                                                    {
                                                        m_UnSub_2 = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (m_UnSub_2)
                                        {
                                            try
                                            {
                                                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "取消訂閱future " + data.Future);

                                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, data.Future);
                                            }
                                            catch (Exception)
                                            { }

                                            m_subSymbolList.Remove(data.Future);
                                            if (list_log_quote_symbol.Contains(data.Future))
                                                list_log_quote_symbol.Remove(data.Future);
                                        }
                                    }
                                }
                            }

                            lock (Common.positionDatas)
                            {
                                Common.positionDatas.Remove(data);
                            }
                            continue;
                        }

                        // A row is kept only when the active ToggleButtons.groupID is known and
                        // lists the row's broker-account. A missing group falls through to the
                        // removal at the end of the loop.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                        {
                            if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                            {
                                // Subscription happens before the user filters, so a row of a
                                // group account keeps its quotes even when a symbol, account or
                                // currency filter hides it. Subscribe errors are swallowed, but
                                // the symbol is still recorded as subscribed.
                                if (!m_subSymbolList.Contains(data.Symbol))
                                {
                                    try
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.Debug, this, "訂閱 " + data.Symbol);
                                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Symbol);
                                        
                                        TCoreAPI.Quote.SubGreeks(QuoteAPI, data.Symbol, "");
                                        
                                    }
                                    catch (Exception)
                                    { }

                                    m_subSymbolList.Add(data.Symbol);

                                    if (data.Future != null && data.Future != "" && !m_subSymbolList.Contains(data.Future))
                                    {
                                        try
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.Debug, this, "訂閱future " + data.Future);

                                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Future);
                                        }
                                        catch (Exception)
                                        { }

                                        m_subSymbolList.Add(data.Future);
                                    }
                                }
                                else
                                {
                                    // A symbol that was already subscribed does not resend its
                                    // last quote, so the cached quote and Greeks are replayed to
                                    // fill this row.
                                    UseQuoteData(data);
                                    UseQuoteDataGreeks(data);
                                }

                                // 商品篩選
                                if (list_filter_symbol.Count > 0)
                                {
                                    // An empty filter list means no filtering. A non-empty one
                                    // keeps only rows whose symbol it contains.
                                    if (!list_filter_symbol.Contains(data.Symbol))
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(data);
                                        }
                                        continue;
                                    }
                                }
                                
                                // 交易帳號篩選
                                if (list_filter_brokerAcc.Count > 0)
                                { 
                                    
                                   // The account filter compares "BrokerID-Account" strings, the
                                   // same form the popup puts in its check box Tags.
                                   if (!list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                                   {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(data);
                                        }
                                        continue;
                                   }
                                }                                   

                                // 幣別篩選
                                if (list_filter_currency.Count > 0)
                                {
                                    // The currency filter matches the row's CurrencyToClient.
                                    if (!list_filter_currency.Contains(data.CurrencyToClient))
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(data);
                                        }
                                        continue;
                                    }
                                }

                                // 全部
                                if (ToggleButtons.productType == 0 && data.IsShow)
                                {
                                    // Reaching continue keeps the row; falling out of these tests
                                    // removes it below. Product type 0 keeps every shown row, 1
                                    // keeps shown "TC.S." rows and 2 keeps shown "TC.F." rows.
                                    continue;
                                }
                                // 股票
                                if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S.") && data.IsShow)
                                {
                                    continue;
                                }
                                // 期貨
                                if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F.") && data.IsShow)
                                {
                                    continue;
                                }                                   

                                // Without a prefix list, product type 3 keeps shown option and
                                // futures rows.
                                if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    // 選擇權
                                    if (ToggleButtons.productType == 3 && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F.")) && data.IsShow)
                                    {
                                        continue;
                                    }  
                                }
                                else
                                {
                                    // With a prefix list, the row's symbol is cut to four and
                                    // three dot segments. For example, "TC.F.AAA.BBB.CCC" gives
                                    // "TC.F.AAA.BBB" and "TC.F.AAA". Type 3 keeps options or rows
                                    // matching either prefix, and type 4 keeps only prefix
                                    // matches. Symbols with fewer than four segments are removed
                                    // for these types.
                                    string[] mysplit = data.Symbol.Split('.');
                                    if(mysplit.Length >= 4)
                                    {
                                        string symbol1 = string.Format("{0}.{1}.{2}.{3}", mysplit[0], mysplit[1], mysplit[2], mysplit[3]);
                                        string symbol2 = string.Format("{0}.{1}.{2}", mysplit[0], mysplit[1], mysplit[2]);
                                        if (data.IsShow)
                                        {
                                            // 選擇權
                                            if (ToggleButtons.productType == 3)
                                            {
                                                if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(symbol1) || (list_symbol.Contains(symbol2)))
                                                {
                                                    continue;
                                                }
                                            }
                                            else if (ToggleButtons.productType == 4)
                                            {
                                                if (list_symbol.Contains(symbol1) || (list_symbol.Contains(symbol2)))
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

                    // Every path that does not continue ends here, so removal is the default
                    // outcome.
                    lock (Common.positionDatas)
                    {
                        Common.positionDatas.Remove(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Every column drag persists the whole layout immediately.
            SaveColumnSetting();
        }

        #region 接收訊息處理

        /// <summary>
        /// Dispatches by comparing Group.ToString() against each registered group name. A group
        /// with no branch is ignored. Each branch reads MsgData in the form that group's sender
        /// uses.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow") 
                {
                    int msg_type = 0;
                    // The payload is a WarningMessage value as text. A payload that does not parse
                    // shows no dialog.
                    if (int.TryParse(MsgData.ToString(), out msg_type))
                        ShowQueryFaileMessageWindow(msg_type); 
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingPosition") // 2020 GIF 持倉loading
                {
                    // Shows the loading overlay and points the GIF at Images/loading.gif under the
                    // site-of-origin path from Prop.AppDictionariesRPath.
                    border_loading.Visibility = Visibility.Visible;

                    string deletePath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + deletePath + "Images/loading.gif";
                }
                else if(Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // After a symbol lookup update, rows whose ProductName is still empty get the
                    // now-resolvable name. Names already set are not changed.
                    foreach(PositionData p in Common.list_all_position.ToList())
                    {
                        if (p.ProductName == "")
                        {
                            p.ProductName = Util.GetSymbolName(p.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_PositionReloadOK")// 重新讀取持倉OK
                {
                    // The reload finished, so the guard timer is disposed before it can show a
                    // timeout.
                    if(reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = I4Framework.Func.GetResource("PositionReport.k002","Reload").ToString();

                    // 隱藏loading window
                    border_loading.Visibility = Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    string symbol_list = MsgData.ToString();
                    // An empty payload filters without a prefix list; otherwise the
                    // comma-separated text becomes SetFilter's list_symbol.
                    if (symbol_list == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> symbols = symbol_list.Split(',').ToList();
                        SetFilter(symbols);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string flag = MsgData.ToString();

                    // Only the exact text "1" enables analysis-all; anything else disables it.
                    if (flag == "1")
                        sodata.EnableAnalysisAll = true;
                    else
                        sodata.EnableAnalysisAll = false;
                }
                else if (Group.ToString() == "OrderManager_RefreshPositionData" ||
                    Group.ToString() == "OrderManager_RefreshPositionData_Now" ||
                    Group.ToString() == "OrderManager_RefreshData")
                {
                    // 檢查 groupid
                    if (ToggleButtons.groupID != "")
                    {
                        // When a group is active, the payload must name exactly that group, or the
                        // refresh is ignored. With no active group, every refresh is accepted.
                        if (MsgData == null || MsgData.ToString() == "")
                            return;

                        string groupid = MsgData.ToString();
                        if (groupid != ToggleButtons.groupID)
                            return;
                    }

                    // 檢查按鈕狀態
                    sodata.IsAnalysisAll = false;
                    // IsAnalysisAll becomes true only if at least one row allows analysis and
                    // every such row is already in analysis. For example, 3 enabled rows with 3 in
                    // analysis gives true, 1 missing gives false, and no enabled rows gives false.
                    if ( myDataGrid.Items.Count > 0)
                    {
                        bool FlagAna = true;
                        int cntAna = 0;
                        foreach (PositionData i in myDataGrid.Items)
                        {
                            if (i.EnableAnalysis)
                            {
                                cntAna++;
                                if (!i.IsAnalysis)
                                {
                                    FlagAna = false;
                                    break;
                                }

                            }
                        }
                        if (cntAna > 0)
                            sodata.IsAnalysisAll = FlagAna;
                    }

                    // 過濾符號
                    SetFilter();
                }
                else if (Group.ToString() == "OrderManager_PositionFreezeColumn")
                {
                    // The payload must be an integer string, or int.Parse throws into the outer
                    // catch.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    int prodcutType = int.Parse(MsgData.ToString());

                    // Only stores the product type. The grid changes on the next SetFilter call.
                    ToggleButtons.productType = prodcutType;
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // The drag handler is detached so the DisplayIndex changes made by the restore
                    // do not save the layout again.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // Recomputes P/L for every row of the broker-account named in the payload,
                    // then re-aggregates that account's totals.
                    string brokerid_account = MsgData.ToString();
                    foreach (PositionData pdata in Common.list_all_position.ToList())
                    {
                        if ((pdata.BrokerID + "-" + pdata.Account) == brokerid_account)
                        {
                            CalculatePL(pdata);
                        }
                    }

                    SendTotalPLToMargin(brokerid_account);
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Marks each analysis-enabled row not yet in analysis, sends just those rows,
                    // and sets the all-flag without rechecking.
                    List<PositionData> items = new List<PositionData>();
                    foreach (PositionData item in myDataGrid.Items)
                    {
                        if (item.EnableAnalysis && !item.IsAnalysis)
                        {
                            item.IsAnalysis = true;
                            items.Add(item);
                        }
                    }

                    Func.SendMessage(this, MessageType.PluginToMain, items, "OrderManager_PositionAddAnalysis");
                    sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Enable and disable both cover the close-all and reload buttons together.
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
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //計入延遲刷新
        private void StartRefreshTimer(int dueTime = 1000)//持倉刷新1 秒
        {
            // The default delay is 1000 ms. While a timer is pending, further calls are ignored,
            // so a burst of requests produces one refresh.
            try
            {
                if (refreshTimer == null)
                    refreshTimer = new System.Threading.Timer(RefreshView, null, dueTime, 0);
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It clears the timer first so a new refresh can be
        /// requested, then queues SetFilter on the UI dispatcher at Background priority, because
        /// SetFilter edits the grid's bound collection.
        /// </summary>
        private void RefreshView(Object state)
        {
            // Kill timer, 允許再重新呼叫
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
                    // 過濾商品
                    SetFilter();
                }));

            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #endregion

        #region Group相關


        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;

            // Only a horizontal scroll of a grouped grid moves the group headers.
            if (dataGrid.IsGrouping)
            {
                if (e.HorizontalChange != 0)
                {
                    TraverseVisualTree(dataGrid, e.HorizontalOffset);
                }
            }
        }


        /// <summary>
        /// Recursively sets the left margin of group-header toggle buttons to the scroll offset, so
        /// they stay in view while the grid scrolls sideways. CheckBox derives from ToggleButton
        /// and is skipped. The recursion does not descend into toggle buttons.
        /// </summary>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(reference);
            if (childrenCount == 0)
                return;

            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, i);

                if (child is System.Windows.Controls.Primitives.ToggleButton)
                {
                    if (child is CheckBox)
                        continue;

                    System.Windows.Controls.Primitives.ToggleButton myButton = (System.Windows.Controls.Primitives.ToggleButton)child;

                    myButton.Margin = new Thickness(offset, 0, 0, 0);
                }
                else
                {
                    TraverseVisualTree(child, offset);
                }
            }
        }

        private void btn_group1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Groups first by ShowAccount and then by ProductType. The label list uses the
                // localized account header for the first level.
                List<string> list = new List<string>();
                list.Add("ShowAccount");
                list.Add("ProductType");

                List<string> grouplist = new List<string>();
                grouplist.Add(I4Framework.Func.GetResource("PositionReport.k03").ToString());
                grouplist.Add("ProductType");

                SetGroup(list, grouplist);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_group2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Three nested levels: Exchange, ProductType and LeftDayString. The label shows
                // "LeftDay" for the last level.
                List<string> list = new List<string>();
                list.Add("Exchange");
                list.Add("ProductType");
                list.Add("LeftDayString");

                List<string> grouplist = new List<string>();
                grouplist.Add("Exchange");
                grouplist.Add("ProductType");
                grouplist.Add("LeftDay");

                SetGroup(list, grouplist);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_group3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 清除Group
        private void btn_group_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the grouping only. txt_group and group_list keep their last values.
                if (view != null)
                    view.GroupDescriptions.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        

        #endregion


        #region myDataGrid右鍵選單

        /// <summary>
        /// Each item's Tag is the key subitem_Click switches on. The chart item is added only when
        /// TCSystemName starts with "MCTrader", and the Flash item only outside the "1" mode.
        /// myDataGrid_ContextMenuOpening reads the freeze item at menu position 2, after the Open
        /// item and the first separator, so that order must stay.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();

            try
            {
                Image image;

                // 開啟
                MenuItem openItem = new MenuItem();
                openItem.Header = Func.GetResource("PositionReport.Menu.k00", "Open...").ToString();
                // Tag 0 matches no case in subitem_Click, so clicking the parent item only opens
                // its submenu.
                openItem.Tag = 0;
                openItem.FontSize = 14;
                openItem.Click += subitem_Click;
                menu.Items.Add(openItem);

                string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (systemName.StartsWith("MCTrader"))
                {
                    MenuItem chartItem = new MenuItem();
                    chartItem.Header = Func.GetResource("PositionReport.Menu.k02", "Open MC Chart").ToString();
                    chartItem.Tag = 6;
                    chartItem.FontSize = 14;
                    image = new Image();
                    image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/MultiCharts.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    image.Height = 16;
                    image.Width = 16;
                    chartItem.Icon = image;
                    chartItem.Click += subitem_Click;
                    openItem.Items.Add(chartItem);
                }

                if (OrderManager_Jalrelor != "1")
                {
                    MenuItem flashItem = new MenuItem();
                    flashItem.Header = Func.GetResource("PositionReport.Menu.k01", "Flash").ToString();
                    flashItem.Tag = 5;
                    flashItem.FontSize = 14;
                    image = new Image();
                    image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    image.Height = 16;
                    image.Width = 16;
                    flashItem.Icon = image;
                    flashItem.Click += subitem_Click;
                    openItem.Items.Add(flashItem);
                }

                MenuItem orderBoxItem = new MenuItem();
                orderBoxItem.Header = Func.GetResource("PositionReport.k88", "Order Box").ToString();
                orderBoxItem.Tag = 4;
                orderBoxItem.FontSize = 14;
                orderBoxItem.Click += subitem_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                orderBoxItem.Icon = image;
                openItem.Items.Add(orderBoxItem);

                menu.Items.Add(new Separator());

                // 凍結欄位
                MenuItem freezeItem = new MenuItem();
                freezeItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                freezeItem.Tag = 1;
                freezeItem.FontSize = 14;
                freezeItem.Click += subitem_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                freezeItem.Icon = image;
                menu.Items.Add(freezeItem);

                // 輸出csv
                MenuItem csvItem = new MenuItem();
                csvItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                csvItem.Tag = 3;
                csvItem.FontSize = 14;
                csvItem.Click += subitem_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                csvItem.Icon = image;
                menu.Items.Add(csvItem);

                menu.Items.Add(new Separator());

                // 欄位設定
                MenuItem settingItem = new MenuItem();
                settingItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                settingItem.Tag = 2;
                settingItem.FontSize = 14;
                settingItem.Click += subitem_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                settingItem.Icon = image;
                menu.Items.Add(settingItem);

                // 輸出log
                MenuItem logItem = new MenuItem();
                logItem.Header = Func.GetResource("Margin.k00", "Print log").ToString();
                // This is the one string Tag; subitem_Click checks it before parsing the other
                // Tags as integers.
                logItem.Tag = "log";
                logItem.FontSize = 14;
                logItem.Click += subitem_Click;
                menu.Items.Add(logItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return menu;
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try {
                // Cleared before the hit test, so a right-click outside any row leaves the Flash
                // and chart items without a row.
                temp_position_data = null;

                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;


                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = (dep as DataGridColumnHeader);
                    // A header or cell hit records its column's display index for the freeze item.
                    frozenColumnIndex = header.DisplayIndex;
                    
                }
                else if (dep is DataGridCell)
                {

                    DataGridCell cell = (dep as DataGridCell);
                    frozenColumnIndex = cell.Column.DisplayIndex;

                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }


                    DataGridRow row = (dep as DataGridRow);

                    if (row != null)
                    {
                        // The row index is looked up through the item container generator instead
                        // of SelectedItem, so the right-clicked row is used even when it is not
                        // selected.
                        int RowIndex = FindRowIndex(row);

                        PositionData tmp_position_data = myDataGrid.Items[RowIndex] as PositionData;


                        if (tmp_position_data != null)
                            temp_position_data = tmp_position_data;

                    }

                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid =
                ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;

            // works in MVVM pattern, when using virtualized rows!!
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);

            return index;
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;

                // The "log" Tag is tested before int.Parse, which would throw on it.
                if (subitem.Tag.ToString() == "log")
                {
                    Common.PrintLog();
                }
                else
                {
                    int menu_type = int.Parse(subitem.Tag.ToString());
                    switch (menu_type)
                    {
                        case 1: // 凍結
                            // Toggles freezing. With columns already frozen the count becomes 0;
                            // otherwise it becomes the right-clicked display index plus one. For
                            // example, a right-click on display index 3 freezes 4 columns. The
                            // count is saved and broadcast to other instances.
                            if (myDataGrid.FrozenColumnCount > 0)
                                frozenColumnIndex = -1;

                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            Func.SetAppCommonProperty("OrderManager_PositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                            Func.SendMessage(this, MessageType.PluginToMain, myDataGrid.FrozenColumnCount, "OrderManager_PositionFreezeColumn");
                            break;
                        case 2: // 欄位設定
                            // The mouse position relative to the item is converted to screen
                            // coordinates to place the settings window.
                            Point aa = Mouse.GetPosition(subitem);//point相對當前控件位置         
                            Point bb = subitem.PointToScreen(aa);//控件轉換為屏幕位置
                            ShowSettingWindow(bb);
                            break;
                        case 3: // 輸出csv
                            Common.ExportCsv(myDataGrid,Func.GetResource("TradeReport.k623","Position").ToString(),2);
                            break;
                        case 4:
                            // Opens a close order box for the selected row (side 1, type 1), not
                            // for the right-clicked row.
                            PositionData p = myDataGrid.SelectedItem as PositionData;
                            if (p != null)
                            {
                                ShowOrderBox(p, 1, 1);
                            }
                            break;
                        case 5:// 閃電
                            // The app is launched even when no row was hit, with an empty symbol
                            // after "A00026?".
                            string tmp_flash_symbol = "";
                            if (temp_position_data != null)
                                tmp_flash_symbol = temp_position_data.Symbol;

                            if (tmp_flash_symbol != "")
                            {
                                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                                data.Symbol = tmp_flash_symbol;
                                Func.SendMessage(this, MessageType.PluginToMain, data, "I4_AddSymbol");
                            }

                            Func.SendMessage(Application.Current, MessageType.PluginToMain, @"A00026?" + tmp_flash_symbol, "I4_ExecApp");
                            break;
                        case 6:
                            if(temp_position_data != null)
                            {
                                object result = null;
                                // Publishes the symbol on the "MCOPENCHART" topic through
                                // QuoteAPI. Nothing happens without a right-clicked row.
                                QuoteAPI.TopicPublish("MCOPENCHART", 1, temp_position_data.Symbol, ref result);
                                Func.SystemLogger(LogStatus.Debug, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);

                            }
                            break;
                        // No item built by CreateContentMenu carries Tags 7, 8 or 9.
                        case 7:
                            btn_group_clear_Click(null, null);
                            break;
                        case 8:
                            btn_group1_Click(null, null);
                            break;
                        case 9:
                            btn_group2_Click(null, null);
                            break;
                    }
                }
                
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void ShowSettingWindow(Point point)
        {
            try
            {
                // Places the window 100 above and 70 left of the given screen point.
                ColumnSettingWindow csw = new ColumnSettingWindow(this);
                csw.Top = point.Y - 100;
                csw.Left = point.X - 70;
                csw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        // 選擇之後，重新 Refresh 畫面
        public void ModifyColumnSetting()
        {
            // Matches each text and template column to a ColumnSettingWindow.colDatas entry by
            // header text and applies its Check state. A column with an empty header matches the
            // localized "K-Bar" entry. Columns with no match keep their visibility. The result is
            // then persisted.
            try
            {
                

                foreach (object column in myDataGrid.Columns)
                {
                    DataGridTextColumn textcol = column as DataGridTextColumn;
                    if (textcol != null && textcol.Header != null)
                    {
                        foreach (ColumnData item in ColumnSettingWindow.colDatas)
                        {
                            if (textcol.Header.ToString() == item.Name)
                            {
                                textcol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;

                                break;
                            }
                            else if (textcol.Header.ToString() == "" && item.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                textcol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;

                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn templateCol = column as DataGridTemplateColumn;
                        if (templateCol != null && templateCol.Header != null)
                        {
                            foreach (ColumnData item in ColumnSettingWindow.colDatas)
                            {
                                if (templateCol.Header.ToString() == item.Name)
                                {
                                    templateCol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (templateCol.Header.ToString() == "" && item.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    templateCol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;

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
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SaveColumnSetting()
        {
            try
            {
                // Writes two comma lists in column-collection order: visibility as 1/0 and the
                // current DisplayIndex. For example, three columns with the second hidden and
                // dragged to the front save "1,0,1" and "1,0,2". RestoreColumnSetting reads these
                // "New" keys.
                List<int> colVisibleList = new List<int>();
                List<int> colIndexList = new List<int>();

                foreach (object column in myDataGrid.Columns)
                {
                    DataGridTextColumn textcol = column as DataGridTextColumn;
                    if (textcol != null)
                    {
                        colVisibleList.Add(textcol.Visibility == Visibility.Visible ? 1 : 0);
                        colIndexList.Add(textcol.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templateCol = column as DataGridTemplateColumn;
                        if (templateCol != null)
                        {
                            colVisibleList.Add(templateCol.Visibility == Visibility.Visible ? 1 : 0);
                            colIndexList.Add(templateCol.DisplayIndex);
                        }
                    }
                }

                Func.SetAppCommonProperty("OrderManager_PositionColumnVisibleNew", string.Join(",", colVisibleList.ToArray()));
                Func.SetAppCommonProperty("OrderManager_PositionColumnIndexNew", string.Join(",", colIndexList.ToArray()));
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Reapplies the layout that SaveColumnSetting stored. Text columns get their saved
        /// visibility, all columns get their saved order, and NULLCOL columns are then hidden
        /// again. It runs from UserControl_Loaded with the drag handler detached.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string visible = Func.GetAppCommonProperty("OrderManager_PositionColumnVisibleNew", "").ToString();
                string displayIndex = Func.GetAppCommonProperty("OrderManager_PositionColumnIndexNew", "").ToString();

                if (visible != "")
                {
                    string[] visibleList = visible.Split(',');

                    List<string> ll = new List<string>(visibleList);
                    // When the grid has more columns than were saved, the extra columns are hidden
                    // and placed at the end. For example, 3 saved and 5 present adds "0,0" to the
                    // visibility list and ",3,4" to the index text.
                    if(ll.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - visibleList.Length; i++)
                        {
                            ll.Add("0");

                            displayIndex = displayIndex + "," + (visibleList.Length - 1 + i);
                        }
                    }

                    // Only text columns take the saved visibility here. Template columns keep
                    // their current state.
                    foreach (object column in myDataGrid.Columns)
                    {
                        DataGridTextColumn textcol = column as DataGridTextColumn;
                        if (textcol != null)
                        {
                            int indexcol = myDataGrid.Columns.IndexOf(textcol);
                            
                            if (ll.Count > indexcol)
                            {
                                if(ll[indexcol] == "0")
                                {
                                    textcol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textcol.Visibility = Visibility.Visible;
                                }
                            }
                        }

                    }
                }

                if (displayIndex != "")
                {
                    string[] indexList = displayIndex.Split(',');
                    int[] realDisplayIndex = new int[indexList.Length];

                    // Inverts the saved list: entry i is column i's display index, so
                    // realDisplayIndex[d] = i. For example, "1,0,2" gives column 1 at display 0,
                    // column 0 at display 1 and column 2 at display 2. Assigning in display order
                    // avoids WPF reshuffling already placed columns. Each saved index must be
                    // below the list length, or the write throws.
                    for (int i = 0; i < indexList.Length; i++)
                        realDisplayIndex[int.Parse(indexList[i])] = i;

                    for (int i = 0; i < realDisplayIndex.Length; i++)
                    {
                        if(myDataGrid.Columns.Count > realDisplayIndex[i])
                            myDataGrid.Columns[realDisplayIndex[i]].DisplayIndex = i;
                    }
                }


                // Runs last so no restored visibility can show a NULLCOL column again.
                foreach (var column in self.myDataGrid.Columns)
                {
                    // 隱藏 NULLCOL
                    DataGridTextColumn col = column as DataGridTextColumn;
                    if (col != null)
                    {
                        if (col.Header == null || col.Header.ToString() == "" || col.Header.ToString().Trim(' ') == "NULLCOL")
                            col.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    DataGridTemplateColumn col2 = column as DataGridTemplateColumn;
                    if (col2 != null)
                    {
                        // 隱藏 NULLCOL
                        if (col2.Header == null || col2.Header.ToString() == "" || col2.Header.ToString().Trim(' ') == "NULLCOL")
                            col2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Updates the freeze item's caption and icon each time the menu opens, so it reads as
            // release when columns are frozen and as freeze otherwise. Items[2] must be that item,
            // as built by CreateContentMenu.
            try
            {
                DataGrid datagrid = sender as DataGrid;
                if (datagrid != null)
                {
                    if(myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem subitem = (MenuItem)myDataGrid.ContextMenu.Items[2];
                        subitem.Header = Func.GetResource("TradeReport.k61","Release Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        subitem.Icon = image;
                    }
                    else
                    {
                        MenuItem subitem = (MenuItem)myDataGrid.ContextMenu.Items[2];
                        subitem.Header = Func.GetResource("TradeReport.k60","Freeze Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        subitem.Icon = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
      
        /// <summary>
        /// 當畫面Load的時候
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the first-load setup once. It filters with TargetSymbolList, applies a column
            // list carried in Tag, builds the context menu and restores the saved layout.
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // A non-empty TargetSymbolList is split on commas into the prefix list for
                    // SetFilter.
                    string symbol_list = I4Framework.Func.GetAppCommonProperty("TargetSymbolList", "").ToString();

                    if (symbol_list == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> symbols = symbol_list.Split(',').ToList();
                        SetFilter(symbols);
                    }

                    try
                    {
                        // Tag is either "flags:indices" or just "indices". If the first flag
                        // (before any comma) is "0", grid_buttons is hidden, and the listed column
                        // indices are the only visible columns. For example, "0,1:0,2,5" hides the
                        // buttons and shows columns 0, 2 and 5. An empty part after ':' leaves
                        // every column as it is.
                        if (this.Tag != null)
                        {
                            string col_index_string = this.Tag.ToString();
                            string[] col_index = new string[] { };
                            if (col_index_string.IndexOf(":") > 0)
                            {
                                string[] tmp_mytag = col_index_string.Split(':');

                                if (tmp_mytag[0].Contains(","))
                                {
                                    string[] s1 = tmp_mytag[0].Split(',');
                                    if (s1[0] == "0")
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    if (tmp_mytag[0] == "0")
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                }

                                if (tmp_mytag[1].Trim() != "")
                                    col_index = tmp_mytag[1].Split(',');
                            }
                            else
                            {
                                col_index = col_index_string.Split(',');
                            }

                            if (col_index.Length > 0)
                            {
                                for (int i = 0; i <= myDataGrid.Columns.Count - 1; i++)
                                {
                                    if (col_index.Contains(i.ToString()))
                                        myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                                    else
                                        myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }

                        // The menu is built once here, after the permission property has been read
                        // in the constructor.
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;

                        RestoreColumnSetting();

                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch(Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        #region 篩選商品條件

        /// <summary>
        /// Handles the analysis check box of a row, whose Tag carries the row data. It sends the
        /// add or remove request, recomputes the analysis-all flag, and refilters.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBoxAnalysis = sender as CheckBox;
                if (checkBoxAnalysis != null && checkBoxAnalysis.Tag != null)
                {
                    object symbol_data = checkBoxAnalysis.Tag;

                    if (checkBoxAnalysis.IsChecked == true)
                    {
                        Func.SendMessage(this, MessageType.PluginToMain, symbol_data, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.PluginToMain, symbol_data, "OrderManager_PositionRemoveAnalysis");
                    }

                    // 檢查是否全部加入分析
                    sodata.IsAnalysisAll = false;
                    // Uses the same analysis-all rule as the refresh message: at least one enabled
                    // row, and every enabled row in analysis.
                    if ( myDataGrid.Items.Count > 0)
                    {
                        bool FlagAna = true;
                        int cntAna = 0;
                        foreach (PositionData i in myDataGrid.Items)
                        {
                            if (i.EnableAnalysis)
                            {
                                cntAna++;
                                if (!i.IsAnalysis)
                                {
                                    FlagAna = false;
                                    break;
                                }

                            }
                        }
                        if(cntAna >0)
                            sodata.IsAnalysisAll = FlagAna;
                    }
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps cell Tags to order boxes for the selected row. "0" opens a close sized by the
        /// quantity's sign, "1" closes long, "2" closes short and "3" opens an exercise. "4" and
        /// "5" open the long or short self-close window only when the row has self-close volume.
        /// Nothing happens for a grid without a Tag.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid tmpgrid = sender as Grid;
                if ((tmpgrid != null) && tmpgrid.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;

                    if (tmpgrid.Tag.ToString() == "0")
                    {
                        ShowOrderBox(pdata, 0, 1);
                    }
                    else if (tmpgrid.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 1, 1);
                    }
                    else if (tmpgrid.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 2, 1);
                    }
                    else if (tmpgrid.Tag.ToString() == "3")
                    {
                        ShowOrderBox(pdata, 1, 2);
                    }
                    // 進階下單平倉
                    else if (tmpgrid.Tag.ToString() == "4")
                    {
                        if (pdata.LongSelfCloseVolume > 0)
                        {
                            SelfCloseWindow selfClose = new SelfCloseWindow(pdata, 1);
                                selfClose.Owner = Application.Current.MainWindow;
                                selfClose.ShowDialog();
                        }
                    }
                    else if (tmpgrid.Tag.ToString() == "5")
                    {
                        if (pdata.ShortSelfCloseVolume > 0)
                        {
                            SelfCloseWindow selfClose = new SelfCloseWindow(pdata, 2);
                                selfClose.Owner = Application.Current.MainWindow;
                                selfClose.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared order box for the row and offers every distinct "BrokerID,Account" from
        /// accountMap and accountGroupMap. type 0 opens a normal order (its three side branches
        /// make the same call), type 1 a close, type 2 an exercise of the Covered quantity, and
        /// type 3 an exercise only for a positive quantity. Stocks pass 100 instead of 1 as the
        /// fifth argument of a normal order.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                int TradeType = 1;

                if (pdata.Symbol.StartsWith("TC.S."))
                    TradeType = 100;

                List<string> ll = new List<string>();
                // The list de-duplicates accounts present in both maps.
                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountMap.Values.ToList())
                {
                    if (!ll.Contains(acc.BrokerID + "," + acc.Account))
                        ll.Add(acc.BrokerID + "," + acc.Account);
                }

                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountGroupMap.Values.ToList())
                {
                    if (!ll.Contains(acc.BrokerID + "," + acc.Account))
                        ll.Add(acc.BrokerID + "," + acc.Account);
                }

                if (type == 0)
                {
                    if (side == 0)
                        MutilControl.ShowOrderBox((int)NewOrderType.Normal, pdata.Account, pdata.BrokerID, pdata.Symbol, TradeType, side, "", ll);
                    else if (side == 1)
                        MutilControl.ShowOrderBox((int)NewOrderType.Normal, pdata.Account, pdata.BrokerID, pdata.Symbol, TradeType, side, "", ll);
                    else
                        MutilControl.ShowOrderBox((int)NewOrderType.Normal, pdata.Account, pdata.BrokerID, pdata.Symbol, TradeType, side, "", ll);
                }
                else if (type == 1)
                {
                    if (side == 0)
                    {
                        // For a close without a side, the sign of QtyString picks the side. A
                        // positive quantity opens a side-2 close of Qty, a negative one a side-1
                        // close of Qty, and zero a side-1 close of 1.
                        int qty = 0;
                        int.TryParse(pdata.QtyString, out qty);
                        if (qty > 0)
                            MutilControl.ShowOrderBox((int)NewOrderType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 2, "", ll); // 多單
                        else if (qty < 0)
                            MutilControl.ShowOrderBox((int)NewOrderType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 1, "", ll); // 空單
                        else
                            MutilControl.ShowOrderBox((int)NewOrderType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, 1, 1, "", ll); // 數量為0 

                    }
                    else if (side == 1)
                        MutilControl.ShowOrderBox((int)NewOrderType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", ll);
                    else
                        MutilControl.ShowOrderBox((int)NewOrderType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", ll);
                }
                else if (type == 2)
                {
                    if (side == 1)
                        MutilControl.ShowOrderBox((int)NewOrderType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", ll);
                    else
                        MutilControl.ShowOrderBox((int)NewOrderType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", ll);
                }
                else if (type == 3)
                {
                    int qty = 0;
                    int.TryParse(pdata.QtyString, out qty);
                    // A zero or negative quantity opens nothing for type 3.
                    if (qty != 0)
                    {
                        if (qty > 0)
                            MutilControl.ShowOrderBox((int)NewOrderType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", ll);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tag "1" opens a normal order on side 2 and Tag "2" on side 1 for the selected row.
        /// Button_Click below uses the same mapping for buttons.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid tmpgrid = sender as Grid;
                if ((tmpgrid != null) && tmpgrid.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if (tmpgrid.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (tmpgrid.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button tmpbutton = sender as Button;
                if ((tmpbutton != null) && tmpbutton.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if (tmpbutton.Tag.ToString() == "1")
                    {
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (tmpbutton.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// The image's Tag must hold the row. An exercise window opens only with positive
        /// LongAvailable; otherwise the shortfall is logged and a warning dialog is shown.
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            // 處理選擇的商品
            try
            {
                Image tmpgrid = sender as Image;
                PositionData pdata = tmpgrid.Tag as PositionData;

                if (pdata.LongAvailable > 0)
                {
                    ExerciseWindow exercise = new ExerciseWindow(pdata);
                    exercise.ShowDialog();
                }
                else
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "可行权数量不足 Symbol=" + pdata.Symbol + " LongAvailable=" + pdata.LongAvailable);

                    DialogWindow dw = new DialogWindow((int)WarningMessage.Open_Position_Error, true);
                    dw.Owner = Application.Current.MainWindow;
                    dw.ShowDialog();

                    return;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            // 放棄行權
            try
            {
                // Only shows the Exercise_Fail dialog; no request is sent.
                DialogWindow dw = new DialogWindow((int)WarningMessage.Exercise_Fail, true);
                dw.Owner = Application.Current.MainWindow;
                dw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the popup's list for the filter named by the image Tag. Values already in the
        /// filter come first, sorted and checked. After them come other values from shown rows of
        /// the active group's accounts, sorted and unchecked. The snapshot for Cancel is taken only
        /// when the popup opens or switches type. Marking the event handled stops the header from
        /// also taking the click as a sort.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                floatingFilter.PlacementTarget = img;
                stackPanel_product.Children.Clear();

                if (img.Tag != null)
                {
                    var prev_filter_type = filter_type;
                    filter_type = img.Tag.ToString();

                    // 商品
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Sort();
                        var list_choice = new List<string>();
                        foreach (string symbol in list_filter_symbol)
                        {
                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            cb.Content = TCoreAPI.Util.GetProductShowName(symbol);

                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }

                        // Candidates are limited to shown rows of accounts the active group lists,
                        // matching what SetFilter can keep.
                        foreach (PositionData pdata in Common.list_all_position.ToList())
                        {
                            if (!pdata.IsShow)
                                continue;

                            if (list_filter_symbol.Contains(pdata.Symbol))
                                continue;

                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                continue;
                            
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pdata.BrokerID + "-" + pdata.Account))
                                continue;


                            if (!list_choice.Contains(pdata.Symbol))
                                list_choice.Add(pdata.Symbol);
                        }

                        list_choice.Sort();
                        foreach (string symbol in list_choice)
                        {
                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            cb.Content = TCoreAPI.Util.GetProductShowName(symbol);
                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }

                        // The snapshot used by Cancel is taken when the popup opens or switches
                        // filter type, not when it is rebuilt for the same type while open.
                        if (!floatingFilter.IsOpen || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04","").ToString();

                            list_filter_symbol_temp.Clear();
                            foreach (string data in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(data);
                            }
                        }
                        
                    }
                    // 交易帳號
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        var list_choice = new List<string>();
                        foreach (string brokerAcc in list_filter_brokerAcc)
                        {
                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = brokerAcc;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();

                            string[] brokerAccSplit = brokerAcc.Split('-');

                            // Shows the broker's name in place of the broker ID and keeps the
                            // remaining dash parts. For example, "B1-ACC-9" shows B1's name
                            // followed by "-ACC-9". A value without a dash is shown as is.
                            if (brokerAccSplit.Length > 1)
                            {
                                string brokerID = brokerAccSplit[0];
                                string brokerName = Util.GetBrokerName(brokerID);

                                string accName = brokerName;
                                for (int i = 1; i < brokerAccSplit.Length; i++)
                                    accName += "-" + brokerAccSplit[i];


                                tb.Text = accName;
                            }
                            else
                            {
                                tb.Text = brokerAcc;
                            }

                            cb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }

                        foreach (PositionData pdata in Common.list_all_position.ToList())
                        {
                            string brokerAcc = pdata.BrokerID + "-" + pdata.Account;

                            if (!pdata.IsShow)
                                continue;

                            if (list_filter_brokerAcc.Contains(brokerAcc))
                                continue;


                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                continue;

                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(brokerAcc))
                                continue;

                            if (!list_choice.Contains(brokerAcc))
                                list_choice.Add(brokerAcc);
                        }

                        list_choice.Sort();
                        foreach (string brokerAcc in list_choice)
                        {

                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = brokerAcc;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                           
                            string[] brokerAccSplit = brokerAcc.Split('-');
                            
                            if (brokerAccSplit.Length > 1)
                            {
                                string brokerID = brokerAccSplit[0];
                                string brokerName = Util.GetBrokerName(brokerID);

                                string accName = brokerName;
                                for (int i = 1; i < brokerAccSplit.Length; i++)
                                    accName += "-" + brokerAccSplit[i];


                                tb.Text = accName;
                            }
                            else
                            {
                                tb.Text = brokerAcc;
                            }

                            cb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }

                        // Same snapshot rule as the product popup, applied to the account list.
                        if (!floatingFilter.IsOpen || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();

                            list_filter_brokerAcc_temp.Clear();
                            foreach (string data in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(data);
                            }
                        }
                    }
                    // 幣別
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Sort();
                        var list_choice = new List<string>();
                        foreach (string currency in list_filter_currency)
                        {
                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = currency;

                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }

                        foreach (PositionData pdata in Common.list_all_position.ToList())
                        {
                            string currency = pdata.CurrencyToClient;

                            if (!pdata.IsShow)
                                continue;

                            if (list_filter_currency.Contains(currency))
                                continue;


                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                continue;

                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pdata.BrokerID + "-" + pdata.Account))
                                continue;

                            if (!list_choice.Contains(currency))
                                list_choice.Add(currency);
                        }

                        list_choice.Sort();
                        foreach (string currency in list_choice)
                        {
                            StackPanel st = new StackPanel();
                            st.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            cb.Content = currency;
                            if (Common.AppExtendedResources == "Dark")
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            st.Children.Add(cb);
                            stackPanel_product.Children.Add(st);
                        }


                        // Same snapshot rule as the product popup, applied to the currency list.
                        if (!floatingFilter.IsOpen || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();

                            list_filter_currency_temp.Clear();
                            foreach (string data in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(data);
                            }
                        }
                    }
                }

                // Set even when the image has no Tag, so the click never reaches the header.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Edits the active filter list as soon as a box is clicked, adding on check and removing
        /// on uncheck. The grid does not change until OK runs SetFilter, and Cancel restores the
        /// snapshot. The select-all box is then checked only when every listed box is checked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    // 商品    
                    if (filter_type == "product")
                    {
                        string symbol = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(symbol))
                                list_filter_symbol.Add(symbol);
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(symbol))
                                list_filter_symbol.Remove(symbol);
                        }
                    }
                    // 交易帳號
                    else if (filter_type == "account")
                    {
                        string brokerAcc = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(brokerAcc))
                                list_filter_brokerAcc.Add(brokerAcc);
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(brokerAcc))
                                list_filter_brokerAcc.Remove(brokerAcc);
                        }
                    }
                    // 幣別
                    else if (filter_type == "currency")
                    {
                        string currency = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(currency))
                                list_filter_currency.Add(currency);
                        }
                        else
                        {
                            if (list_filter_currency.Contains(currency))
                                list_filter_currency.Remove(currency);
                        }
                    }

                    bool check_all = true;

                    foreach (StackPanel item in stackPanel_product.Children)
                    {
                        // Each popup row is a StackPanel whose first child is the check box.
                        CheckBox cboxtemp = item.Children[0] as CheckBox;
                        if (cboxtemp.IsChecked == false)
                        {
                            check_all = false;
                            break;
                        }
                    }
                    if (check_all)
                        checkBox_filterAll.IsChecked = true;
                    else
                        checkBox_filterAll.IsChecked = false;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the active filter. Its header switches to the "2" style variant while its list
        /// is non-empty and back to the plain style when empty; product and account use fixed
        /// columns 4 and 3, and currency is found by its localized header. The clear-filter button
        /// shows while any of the three lists has entries.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;

                // 商品    
                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;

                        if (Common.AppExtendedResources == "Dark")
                            style = this.Resources["ProductColumnHeaderStyle2_white"] as Style;

                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        Style style1 = this.Resources["ProductColumnHeaderStyle"] as Style;

                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ProductColumnHeaderStyle_white"] as Style;

                        myDataGrid.Columns[4].HeaderStyle = style1;
                    }
                }
                // 交易帳號
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;

                        if (Common.AppExtendedResources == "Dark")
                            style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;

                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        Style style1 = this.Resources["ShowAccountColumnHeaderStyle"] as Style;

                        if (Common.AppExtendedResources == "Dark")
                            style1 = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;

                        myDataGrid.Columns[3].HeaderStyle = style1;
                    }
                }
                // 幣別
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var column in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = column as DataGridTextColumn;
                            if (col != null)
                            {
                                // The currency column is found by header text, so a column with a
                                // null header would throw here.
                                if (col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;

                                    if (Common.AppExtendedResources == "Dark")
                                        style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;

                                    col.HeaderStyle = style;
                                    break;
                                }   
                            }
                        }
                    }
                    else
                    {
                        foreach (var column in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = column as DataGridTextColumn;
                            if (col != null)
                            {
                                if (col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style1 = this.Resources["CurrencyColumnHeaderStyle"] as Style;

                                    if (Common.AppExtendedResources == "Dark")
                                        style1 = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;

                                    col.HeaderStyle = style1;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;

                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }

                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Empties all three filters and their snapshots, resets the header styles, then runs the
        /// OK handler so the grid and the clear button update at once.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_symbol.Clear();
                list_filter_symbol_temp.Clear();
                // 清除交易帳號篩選條件
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();

                ResetFilterStyle();

                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重設filter圖示色彩
        /// </summary>
        private void ResetFilterStyle()
        {
            // Puts the plain or dark _white header style on the product column (4), the account
            // column (3) and the column whose header equals the localized currency text.
            try
            {
                Style style_product = this.Resources["ProductColumnHeaderStyle"] as Style;

                if (Common.AppExtendedResources == "Dark")
                    style_product = this.Resources["ProductColumnHeaderStyle_white"] as Style;

                myDataGrid.Columns[4].HeaderStyle = style_product;


                Style style_account = this.Resources["ShowAccountColumnHeaderStyle"] as Style;

                if (Common.AppExtendedResources == "Dark")
                    style_account = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;

                myDataGrid.Columns[3].HeaderStyle = style_account;

                foreach (var column in myDataGrid.Columns)
                {
                    DataGridTextColumn col = column as DataGridTextColumn;
                    if (col != null)
                    {
                        if (col.Header != null && col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                        {
                            Style style_curr = this.Resources["CurrencyColumnHeaderStyle"] as Style;

                            if (Common.AppExtendedResources == "Dark")
                                style_curr = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;

                            col.HeaderStyle = style_curr;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checking adds every listed value to the active filter. Unchecking empties the active
        /// filter and clears every box. Since every selected value is listed as checked, both paths
        /// end with the list matching the boxes.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel item in stackPanel_product.Children)
                    {
                        CheckBox cboxtemp = item.Children[0] as CheckBox;
                        if (cboxtemp != null)
                        {
                            cboxtemp.IsChecked = true;

                            string tag = cboxtemp.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(tag))
                                    list_filter_symbol.Add(tag);
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(tag))
                                    list_filter_brokerAcc.Add(tag);
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(tag))
                                    list_filter_currency.Add(tag);
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }

                    foreach (StackPanel item in stackPanel_product.Children)
                    {
                        CheckBox cboxtemp = item.Children[0] as CheckBox;
                        if (cboxtemp != null)
                            cboxtemp.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the active filter with the snapshot taken when the popup opened,
                // discarding clicks made since.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string s in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(s);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string s in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(s);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string s in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(s);
                    }
                }

                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        #region Expander狀態

        // 展開
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Stores the expanded state under the expander's Tag in
            // Converter.IsExpandConverter.dict. An expander without a Tag records nothing.
            Expander tmpexpander = sender as Expander;

            if (tmpexpander.Tag != null)
            {
                string name = tmpexpander.Tag.ToString();
                Converter.IsExpandConverter.dict[name] = (true);
            }
        }

        // 收合
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Stores the collapsed state in the same dictionary entry that Expander_Expanded
            // writes.
            Expander tmpexpander = sender as Expander;

            if (tmpexpander.Tag != null)
            {
                string name = tmpexpander.Tag.ToString();
                Converter.IsExpandConverter.dict[name] = (false);
            }
        }

        #endregion

        #region 設定Group

        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                // Without a view, nothing changes, including the label and group_list.
                if (view == null)
                    return;

                view.GroupDescriptions.Clear();

                // Adds one PropertyGroupDescription per name, in nesting order; the first name is
                // the outermost level.
                for (int i = 0; i < list.Count; ++i)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }

                group_list.Clear();
                // grouplist only feeds the label and group_list. An empty one shows the localized
                // basic label. Otherwise the names are joined in full-width parentheses, for
                // example "（Exchange > ProductType）".
                if (grouplist.Count == 0)
                {
                    txt_group.Text = Func.GetResource("TradeReport.k43", null).ToString();// "BASIC";
                }
                else
                {
                    if (myDataGrid.GroupStyle.Count == 0)
                    {
                        // 將GroupStyle設定起來
                        GroupStyle gstyle = new GroupStyle();
                        // Container style template for the item container
                        
                        gstyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
                        
                        myDataGrid.GroupStyle.Add(gstyle);
                    }

                    txt_group.Text = "（";
                    for (int i = 0; i < grouplist.Count; i++)
                    {
                        if (i > 0)
                            txt_group.Text += " > ";

                        txt_group.Text += grouplist[i];
                        group_list.Add(grouplist[i]);
                    }
                    txt_group.Text += "）";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
