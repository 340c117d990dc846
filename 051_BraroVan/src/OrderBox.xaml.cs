/*
 * Runs a futures and options order box: a symbol arrives from a framework message or the lookup
 * list, SetData builds the order fields from instrument info, the box's own quote client fills the
 * quote rows and margin or premium estimates, and its own trade client sends the order after an
 * optional confirmation dialog. The constructor starts both clients on background threads. Quote
 * callbacks write quoteData, dataList and the estimate text blocks, while trade callbacks fill the
 * account maps that AccountChanged and PlaceFutureOptionOrder read. Symbol messages that arrive
 * before the first account selection are queued, and only the last one is replayed when
 * AccountChanged first runs. Subscriptions follow the dock layout's Visible, Invisible and popup
 * messages, matched by a layout name that comes from the visual tree or from the host. The close
 * preset for type 99 runs on a worker thread that waits for an account mask and then applies
 * DoCloseOrderSetAccount on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using TWTradeController;
using TCoreAPI;
using I4Framework;
using System.Diagnostics;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Threading;
using Xceed.Wpf.Toolkit.Primitives;
using LogStatus = I4Framework.Define.LogStatus;
using AccountData = TWBatchOrderBox.AccountData;
using OrderBoxData = TWBatchOrderBox.OrderBoxData;

namespace BraroVan
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        #region Member Variables
        /// <summary>
        /// Quote client created by InitQuoteAPI on a background thread. Quote, subscription and
        /// margin-topic calls go through it, and most of them return early while it is still null.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Trade client created by InitTradeAPI. It supplies account data and order-type matrices,
        /// and NewOrder2 uses it to send orders.
        /// </summary>
        public TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Latest quote for the current symbol, held as display strings and overwritten by every
        /// OnQuoteData. LoadClosePositionSetting, the stop order types and the confirm window's
        /// exchange row read it.
        /// </summary>
        MiniQuoteData quoteData = new MiniQuoteData();
        /// <summary>
        /// Ordinary accounts keyed "BrokerID-Account". The map is cleared and rebuilt on each
        /// Query_Account update and cleared on disconnect. AccountChanged and the order send look
        /// here before trying the group map.
        /// </summary>
        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        /// <summary>
        /// Group accounts under the same "BrokerID-Account" key form. They are checked after
        /// accountMap, and a hit makes the confirm window show the group-order label in place of a
        /// broker name.
        /// </summary>
        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountGroupMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        /// <summary>
        /// Member sub-account strings for each group key. Only groups with a non-empty account,
        /// broker and account type get an entry.
        /// </summary>
        public ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Account names for group keys, written in the Query_AccountGroup branch of
        /// TradeAPI_OnAccountUpdate.
        /// </summary>
        public Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
       
        /// <summary>
        /// Cleared on trade disconnect together with the account maps, under a lock taken on the
        /// collection itself.
        /// </summary>
        public ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();
        /// <summary>
        /// Net position per "BrokerID-Account@Symbol", stored as long sum minus short sum. An entry
        /// is removed when quantity and both sums are all zero or below, and the table is emptied
        /// when the box is detached.
        /// </summary>
        Dictionary<string, int> dict_PositionQtyData = new Dictionary<string, int>();
        /// <summary>
        /// Four quote rows bound to myDataGrid in a fixed order: 0 upper limit or high, 1 ask, 2
        /// bid, 3 lower limit or low. The list is replaced whole when the symbol changes or the box
        /// is cleared, so writers check Count &gt; 3 first.
        /// </summary>
        ObservableCollection<VerticalQuoteData> dataList;
        /// <summary>
        /// Lookup suggestions bound to Text_Contract. DoSymbolLookup refills it on the dispatcher.
        /// </summary>
        ObservableCollection<SymbolLookupData> symbolList;
        /// <summary>
        /// Bound order state and the control's DataContext. SetData, AccountChanged and ClearData
        /// replace or update it, and order placement reads symbol, side, quantity and account
        /// fields from it.
        /// </summary>
        OrderBoxData orderData;
        /// <summary>
        /// Focused before a popup owner window hides after a successful order, when it is set.
        /// </summary>
        Window parentWindow;
        /// <summary>
        /// Tag of the selected order type as text, for example "1" for market or "2" for limit as
        /// mapped in GetOrderTypeMatrix. It is refreshed from the combo before each premium
        /// calculation.
        /// </summary>
        string OrderType = "";
        /// <summary>
        /// Instrument's tradable time-in-force text from SetData. A TIF item is shown only if both
        /// this text and the order-type matrix entry contain its name.
        /// </summary>
        string TimeInForceList = "";
        /// <summary>
        /// Price handed to SetData. GetOrderTypeMatrix preselects the limit item when it parses to
        /// a non-zero number, and the limit case restores it into the price boxes unless it is "0".
        /// </summary>
        string SelectedPrice = "0";
        /// <summary>
        /// Order type name mapped to its allowed time-in-force text, parsed from the trade client's
        /// matrix string. A part "LIMIT:ROD,IOC" maps "LIMIT" to "ROD,IOC".
        /// </summary>
        Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();
        /// <summary>
        /// Account or group object chosen in AccountChanged. While it is null, PlaceOrder does
        /// nothing, and a trade disconnect resets it to null.
        /// </summary>
        TCTradeWrapperAPILib.ADIAccount selectedAccount = null;
        /// <summary>
        /// Largest number of suggestions DoSymbolLookup adds, read from
        /// BraroVan.SymbolLookup.ResultCount.
        /// </summary>
        int listResultCount = 20;
        /// <summary>
        /// Per-instance message group name built from the hash code. It is registered in the
        /// constructor and unregistered when the detached box unloads.
        /// </summary>
        string ucFocusGroup = "";
        public bool bPopupOrderBox = false;
        /// <summary>
        /// Symbol to tradable sessions as "HHMM~HHMM;..." after the 800 shift applied in SetData.
        /// The confirm window's session row picks one session from it by index.
        /// </summary>
        Dictionary<string, string> SymboltoTradeTime = new Dictionary<string, string>();
        /// <summary>
        /// Symbol to "tradeDate;groupType" from the latest quote. The confirm window splits it to
        /// choose the session label.
        /// </summary>
        Dictionary<string, string> SymboltoQuoteStatus = new Dictionary<string, string>();
        /// <summary>
        /// Price step from the instrument's tick size. CalcTickPrice replaces it with
        /// Common.GetInterval on every step, and a value of zero stops all price stepping.
        /// </summary>
        private decimal m_priceInterval = 0;
        /// <summary>
        /// Buy and sell button font size, four points above the body size. It is also handed to the
        /// confirm window.
        /// </summary>
        double dbBtnFontsize = 20;
        /// <summary>
        /// Name of the dock layout hosting this box. While it is empty, symbol messages from every
        /// layout are accepted; once it is set, only messages whose StrParam matches apply.
        /// </summary>
        private string m_sMyLayoutName = "";
        /// <summary>
        /// Layout names currently visible, stored as a dictionary keyed and valued by name. This
        /// box subscribes only while its own layout name is present.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Midday pre-order window bounds as HHMM integers from MiddayPreOrderTime. The confirm
        /// dialog tests the window only when all four bounds are non-zero.
        /// </summary>
        private int middayPreOrderOpenTime = 0;
        private int middayPreOrderCloseTime = 0;
        /// <summary>
        /// Early pre-order window bounds, read the same way from EarlyPreOrderTime.
        /// </summary>
        private int earlyPreOrderOpenTime = 0;
        private int earlyPreOrderCloseTime = 0;
        /// <summary>
        /// When true, DoCloseOrderSetAccount leaves the account unchanged. Combined with symbollock
        /// it makes SetData return at once.
        /// </summary>
        public bool acclock = false;
        /// <summary>
        /// When true, I4_ChangeSymbol messages are ignored and the contract box is disabled.
        /// </summary>
        public bool symbollock = false;
        public bool bIsDeno;
        /// <summary>
        /// INI file whose Common/ShowChangeDeleteOrderMessage key drives the order confirmation.
        /// "1" or a missing key shows the confirmation, and "0" skips it.
        /// </summary>
        private string userSettingFilePath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
        // 讀取設定檔 判斷顯示哪個交易所的切換
        public string m_strTCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();

        /// <summary>
        /// Win32 INI writer used to save the confirmation setting.
        /// </summary>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section,
          string key, string val, string filePath);

        /// <summary>
        /// Win32 INI reader. Callers pass a 16-character buffer and treat an empty result as "1".
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);
        #endregion

        #region Constructor
        /// <summary>
        /// Sets up UI state, reads font and confirmation settings, wires handlers and framework
        /// messages, then starts the trade and quote clients on their own threads. Quotes and
        /// accounts arrive later through callbacks, so nothing here can rely on them.
        /// </summary>
        public OrderBox()
        {
            InitializeComponent();

            // Invoke on the application dispatcher runs synchronously, so the margin and premium
            // titles are in place before the rest of the constructor continues.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                this.TextBlock_Future_UsedMargin_Title.Text = I4Framework.Func.GetResource("BraroVans.UsedMargin", "保證金試算").ToString();
                this.TextBlock_UsedMargin_Title.Text = I4Framework.Func.GetResource("BraroVans.UsedMargin", "保證金試算").ToString();
                this.TextBlock_Premium_Title.Text = I4Framework.Func.GetResource("BraroVans.Premium", "權利金試算").ToString();
            }));

            //設定字體大小
            double FontSize = 13;
            // Font size applies only when EnableFontSize is "1". Setting "1", "2" or "3" picks the
            // small, medium or large common property; any other value keeps 13.
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
            {
                //字體大小
                string fontsize = I4Framework.Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                if (fontsize == "1")
                {
                    // A non-numeric property leaves FontSize at 0, since TryParse writes 0 to its
                    // out value on failure.
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(),
                        out FontSize);
                }
                else if (fontsize == "2")
                {
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(),
                        out FontSize);
                }
                else if (fontsize == "3")
                {
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(),
                        out FontSize);
                }
                this.FontSize = FontSize;
            }

            // Buttons are four points larger than the body. With font sizing disabled the local
            // value stays 13, so the buttons get 17 while the other controls take the control's
            // current FontSize.
            dbBtnFontsize = FontSize + 4;
            this.AccountSelector.FontSize = this.FontSize;
            this.ButtonBuy.FontSize = dbBtnFontsize;
            this.ButtonSell.FontSize = dbBtnFontsize;
            this.ComboPositionEffect.FontSize = this.FontSize;
            this.CheckDayTrade.FontSize = this.FontSize;
            this.ComboTimeInForce.FontSize = this.FontSize;
            this.ComboOrderType.FontSize = this.FontSize;
            this.myDataGrid.FontSize = this.FontSize;
            this.ButtonSpinner_StopPrice.FontSize = this.FontSize;
            this.Text_StopPriceFraction.FontSize = this.FontSize;
            this.ButtonSpinner_Price.FontSize = this.FontSize;
            this.ButtonSpinner_PriceFraction.FontSize = this.FontSize;
            this.Text_Qty.FontSize = this.FontSize;
            this.MarketText.FontSize = this.FontSize;
            this.Text_Contract.FontSize = this.FontSize;
            this.CheckConfirm.FontSize = this.FontSize;

            /* 由使用者設定檔讀取是否顯示下單確認訊息 */
            StringBuilder stringBuilder = new StringBuilder(16);
            // An empty read, from either a missing key or an empty value, is treated as "1" so the
            // confirmation shows by default.
            GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", stringBuilder, 16, userSettingFilePath);
            if (stringBuilder.Length == 0)
            {
                stringBuilder.Append("1");
            }
            string ShowChangeDeleteOrderMessage = stringBuilder.ToString();
            // Time-in-force and position-effect items declared in the combos get the body size
            // too; null entries are skipped.
            foreach (ComboBoxItem item in ComboTimeInForce.Items)
            {
                if (item != null)
                {
                    item.FontSize = this.FontSize;
                }

            }
            foreach (ComboBoxItem item in ComboPositionEffect.Items)
            {
                if (item != null)
                {
                    item.FontSize = this.FontSize;
                }

            }

            try
            {
                // Quote rows are built in the order the quote handler writes them. SetData later
                // replaces the first and last titles for each symbol.
                dataList = new ObservableCollection<VerticalQuoteData>();
                dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k03", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k02", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k01", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k04", null).ToString(), ""));
                myDataGrid.ItemsSource = dataList;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


            // Populating fills the suggestions, and DropDownClosing turns the chosen suggestion
            // into a SetData call.
            symbolList = new ObservableCollection<SymbolLookupData>();
            Text_Contract.DataContext = symbolList;
            Text_Contract.Populating += Text_Contract_Populating;
            Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;

            // An empty OrderBoxData becomes the DataContext. Its empty Symbol tells SetData that
            // the box has not been filled yet.
            orderData = new OrderBoxData();
            this.DataContext = orderData;
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;
            // The confirm checkbox binds to the shared Common.CKStatus. bDisableWindow mirrors the
            // INI value and is true whenever that value is not "1".
            CheckConfirm.DataContext = Common.CKStatus;
            if (ShowChangeDeleteOrderMessage == "1")
            {
                Common.CKStatus.bDisableWindow = false;
            }
            else
            {
                Common.CKStatus.bDisableWindow = true;
            }
            //
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableAccountOBType", "", false).ToString() == "1")
            {
                bShowRegion = true;
            }
            else
            {
                bShowRegion = false;
            }

            //加入Event Handler
            this.KeyUp += OrderBox_KeyUp;
            // PreviewKeyDown tunnels from the top, so the Esc handler sees the key before child
            // controls can handle it.
            this.PreviewKeyDown += OrderBox_PreviewKeyDown;

            this.ButtonBuy.Click += ButtonBuy_Click;
            this.ButtonSell.Click += ButtonSell_Click;
            this.ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            this.ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;
            this.ButtonSpinner_StopPrice.Spin += ButtonSpinner_StopPrice_Spin;
            this.ButtonSpinner_StopPrice.PreviewMouseWheel += ButtonSpinner_StopPrice_PreviewMouseWheel;
            this.ButtonSpinner_PriceFraction.Spin += ButtonSpinner_PriceFraction_Spin;
            this.ButtonSpinner_PriceFraction.PreviewMouseWheel += ButtonSpinner_PriceFraction_PreviewMouseWheel;
            this.ButtonSpinner_StopPriceFraction.Spin += ButtonSpinner_StopPriceFraction_Spin;
            this.ButtonSpinner_StopPriceFraction.PreviewMouseWheel += ButtonSpinner_StopPriceFraction_PreviewMouseWheel;
            this.Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            this.Text_Price.PreviewKeyDown += Text_Price_PreviewKeyDown;
            this.Text_StopPrice.PreviewKeyDown += Text_StopPrice_PreviewKeyDown;
            this.Text_PriceFraction.PreviewKeyDown += Text_PriceFraction_PreviewKeyDown;
            this.Text_StopPriceFraction.PreviewKeyDown += Text_StopPriceFraction_PreviewKeyDown;
            this.ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            this.ComboPositionEffect.PreviewKeyDown += ComboPositionEffect_PreviewKeyDown;
            this.ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            this.ComboOrderType.PreviewKeyDown += ComboOrderType_PreviewKeyDown;
            this.ComboTimeInForce.PreviewKeyDown += ComboTimeInForce_PreviewKeyDown;
            this.myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;

            //全域訊息
            I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            // These groups are handled in OnFrameworkMessageEx. DockTrader_SelectedAccount is
            // unregistered there after its first delivery; the rest are unregistered when a
            // detached box unloads.
            I4Framework.Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_Visible", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_Invisible", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);
            // The hash code makes this focus group name unique per instance. The same hash
            // identifies this box in DockTrader_SetLayoutName replies.
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode().ToString();
            I4Framework.Func.RegisterMessage(this, ucFocusGroup, false);

            // 讀取預掛時間設定
            var MiddayPreOrderOpenTime = I4Framework.Func.GetAppCommonProperty("MiddayPreOrderTime", "1400,1500").ToString();
            // Pre-order windows arrive as "open,close" HHMM text, default "1400,1500". With fewer
            // than two parts, or parts that do not parse, the fields stay 0 and the confirm dialog
            // skips the window test.
            var MiddayPreOrderOpenTimeAry = MiddayPreOrderOpenTime.Split(',');
            if (MiddayPreOrderOpenTimeAry.Length > 1)
            {
                int.TryParse(MiddayPreOrderOpenTimeAry[0], out middayPreOrderOpenTime);
                int.TryParse(MiddayPreOrderOpenTimeAry[1], out middayPreOrderCloseTime);
            }
            // The default "0500,0845" parses to 500 and 845 because int.TryParse drops the leading
            // zeros.
            var EarlyPreOrderOpenTime = I4Framework.Func.GetAppCommonProperty("EarlyPreOrderTime", "0500,0845").ToString();
            var EarlyPreOrderOpenTimeAry = EarlyPreOrderOpenTime.Split(',');
            if (EarlyPreOrderOpenTimeAry.Length > 1)
            {
                int.TryParse(EarlyPreOrderOpenTimeAry[0], out earlyPreOrderOpenTime);
                int.TryParse(EarlyPreOrderOpenTimeAry[1], out earlyPreOrderCloseTime);
            }

            //
            acclockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", "") as Style;
            // Clicking either lock image toggles its lock and swaps the image style.
            acclockimage.MouseDown += AccImg_MouseLeftButtonDown;
            acclockimage.ToolTip = I4Framework.Func.GetResource("BraroVans.Tip.k01", "鎖定帳號").ToString();
            symbollockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", "") as Style;
            symbollockimage.MouseDown += SymbolImg_MouseLeftButtonDown;
            symbollockimage.ToolTip = I4Framework.Func.GetResource("BraroVans.Tip.k02", "鎖定商品").ToString();
            MasterCombatFlashImage.Source = (ImageSource)I4Framework.Func.GetImageFromFile(this,
                                                                              I4Framework.Prop.AppDictionariesAPath + "Images/MasterCombatFlash.ico",
                                                                                        System.Drawing.Imaging.ImageFormat.Png, true);
            MasterCombatFlashImage.ToolTip = I4Framework.Func.GetResource("BraroVans.Tip.k03", "啟動戰鬥閃電").ToString();

            // Convert.ToInt16 requires numeric text; a value such as "abc" throws out of the
            // constructor.
            string strResultCount = I4Framework.Func.GetAppProperty("BraroVan.SymbolLookup.ResultCount", "20").ToString();
            listResultCount = Convert.ToInt16(strResultCount);

            // The stop price row starts hidden, and only the stop order types show it.
            tbStopPrice.Visibility = Visibility.Collapsed;
            GridStopPrice.Visibility = Visibility.Collapsed;

            // Asks the host for the selected account; the reply comes back as
            // DockTrader_SelectedAccount.
            Func.SendMessage(this, I4Framework.Define.MessageType.Request, null, "DockTrader_RequestSelectedAccount");

            // Until the first AccountChanged, incoming I4_ChangeSymbol messages are queued instead
            // of applied.
            doneFirstLoadAccount = false;
            queue_ChangeSymbol = new Queue<TCoreAPI.DataObject>();

            // Each client is created on its own thread. The fields become non-null partway through
            // those threads, which is why other methods test them for null.
            if (TradeAPI == null)
            {
                new Thread(new ThreadStart(InitTradeAPI)).Start();
            }
            if (QuoteAPI == null)
            {
                new Thread(new ThreadStart(InitQuoteAPI)).Start();
            }
        }
        #endregion
        #region 鎖定帳號 鎖定商品 戰情室
        /// <summary>
        /// Toggles the symbol lock. While locked, the contract box is disabled and
        /// OnFrameworkMessageEx ignores symbol messages.
        /// </summary>
        private void SymbolImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!symbollock)
                {
                    symbollockimage.Style = I4Framework.Func.GetResource("LockImageStyle", "") as Style;
                    symbollock = !symbollock;
                    Text_Contract.IsEnabled = !symbollock;
                }
                else
                {
                    symbollockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", "") as Style;
                    symbollock = !symbollock;
                    Text_Contract.IsEnabled = !symbollock;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 鎖定帳號 鎖定商品 戰情室

        #region Event Handler

        /// <summary>
        /// True between Loaded and Unloaded. Visibility and layout-name messages subscribe only
        /// while it is set.
        /// </summary>
        bool isLoaded2 = false;

        /// <summary>
        /// Form Loaded Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded2 = true;

            // Turns off the input method on the quantity editor's inner TextBox so typed digits go
            // straight into the value.
            TextBox tb = Common.FindVisualChild<TextBox>(Text_Qty);
            if (tb != null)
            {
                if (tb.IsInputMethodEnabled)
                {
                    System.Windows.Input.InputMethod.SetIsInputMethodEnabled(tb, false);
                }
            }

            try
            {
                // The combos' inner toggle buttons exist only once their templates are applied, so
                // this runs in Loaded and not in the constructor.
                SetComboBoxOneTabStop();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Subscribes the current symbol on every load, since Unloaded may have unsubscribed
            // it.
            if (QuoteAPI != null && orderData != null)
            {
                Quote.SubSymbol(this.QuoteAPI, 1, orderData.Symbol);
            }

            // Loading ends any layout change that made Unloaded keep the subscription.
            IsDockLayoutChanging = false;
            // The layout name is the Tag string of a Grid stored in the Tag of the parent Grid's
            // parent control. When that chain is missing, the host is asked and answers through
            // DockTrader_SetLayoutName.
            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
            {
                var d1 = this.Parent as Grid;
                if (d1 != null)
                {
                    var d2 = (d1.Parent as Control)?.Tag as Grid;
                    if (d2 != null)
                    {
                        var dstr = d2.Tag as string;
                        if (dstr != null)
                        {
                            m_sMyLayoutName = dstr;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    Func.SendMessage(this, I4Framework.Define.MessageType.Request, null, "DockTrader_GetLayoutName");
                }
            }
        }

        /// <summary>
        /// Takes each combo's inner toggle button out of the tab order, so Tab stops on the combo
        /// itself and not also on its button.
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            ToggleButton tb;
            tb = Common.FindVisualChild<ToggleButton>(ComboPositionEffect);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(ComboOrderType);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(ComboTimeInForce);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
        }

        private void OrderBox_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// ESC事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Esc moves focus to the contract text and selects it, ready for a new symbol.
            if (e.Key == Key.Escape)
            {
                TextBox tb = Common.FindVisualChild<TextBox>(Text_Contract);
                if (tb != null)
                {
                    tb.Focus();
                    Keyboard.Focus(tb);
                    tb.SelectAll();
                }
            }

        }

        /// <summary>
        /// In a popup the symbol is fixed, so the contract text becomes read-only. Passing false
        /// leaves the text unchanged.
        /// </summary>
        public void IsPopupWindow(bool bPopup)
        {
            if (bPopup)
            {
                TextBox tb = Common.FindVisualChild<TextBox>(Text_Contract);
                if (tb != null)
                {
                    tb.IsReadOnly = true;
                }

            }
        }

        /// <summary>
        /// Moves focus to the next element, or the previous one when Shift is the only modifier.
        /// The key is marked handled only when focus actually moved.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
            {
                focusDirection = FocusNavigationDirection.Previous;
            }

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                if (elementWithFocus.MoveFocus(request)) e.Handled = true;
            }
        }

        /// <summary>
        /// 載入 Framework 傳來的平倉參數
        /// </summary>
        private void LoadClosePositionSetting()
        {
            // orderData.Position holds a signed quantity. Zero returns without changes, and text
            // that is not a number makes Convert.ToInt16 throw.
            if (orderData != null)
            {
                int side = Convert.ToInt16(orderData.Position);
                if (side == 0) { return; }

                //Master指定商品下單
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (System.Threading.ThreadStart)(() =>
                {
                    try
                    {
                        // The quantity is the position size without its sign: "-2" becomes "2".
                        Text_Qty.Text = orderData.Position;
                        Text_Qty.Text = Text_Qty.Text.TrimStart(new char[] { '+', '-' });

                        //指定限價單
                        foreach (ComboBoxItem item in ComboOrderType.Items)
                        {
                            if (item.Tag.ToString().Equals("2"))
                            {
                                ComboOrderType.SelectedIndex = ComboOrderType.Items.IndexOf(item);
                                break;
                            }
                        }
                        //指定現價
                        if (dataList.Count > 0)
                        {
                            // A long position is closed by selling at the bid and a short one by
                            // buying at the ask. For example, "+3" gives quantity 3, price
                            // quoteData.Bid and a Sell click.
                            if (side > 0)
                            {
                                Text_Price.Text = quoteData.Bid;
                            }
                            else
                            {
                                Text_Price.Text = quoteData.Ask;
                            }
                        }

                        //指定Rod
                        foreach (ComboBoxItem item in ComboTimeInForce.Items)
                        {
                            if (item.Tag.ToString().Equals("ROD"))
                            {
                                ComboTimeInForce.SelectedIndex = ComboTimeInForce.Items.IndexOf(item);
                                break;
                            }
                        }

                        //指定開平倉自動
                        foreach (ComboBoxItem item in ComboPositionEffect.Items)
                        {
                            if (item.Tag.ToString().Equals("4"))
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(item);
                                break;
                            }
                        }

                        // The click handlers set orderData.Side and run PlaceOrder, so this sends
                        // the order or asks for confirmation first.
                        if (side > 0)
                        {
                            this.ButtonSell_Click(ButtonSell, null);
                        }
                        else
                        {
                            this.ButtonBuy_Click(ButtonBuy, null);
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Framework message entry point. Group holds the message name that picks the branch, and
        /// MsgData carries the payload.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Group names match the RegisterMessage calls in the constructor; any other group
            // falls through without effect.
            switch (Group as string)
            {
                case "I4_ChangeSymbol":
                    TCoreAPI.DataObject dataObject = MsgData as TCoreAPI.DataObject;
                    // Ignored while the symbol is locked or when no data object came; SecurityType
                    // "100" is dropped as well.
                    if (dataObject == null || symbollock) return;
                    if (dataObject.SecurityType.Equals("100")) return;
                    // Once the layout name is known, only messages aimed at that layout apply.
                    if (!string.IsNullOrEmpty(m_sMyLayoutName) && !m_sMyLayoutName.Equals(dataObject.StrParam)) return;
                    Func.SystemLogger(LogStatus.Info, this, "[" + this.GetHashCode().ToString() + "] [OnFrameworkMessageEx] I4_ChangeSymbol " + dataObject.Symbol);
                    // 帳號尚未載入前先加入序列
                    if (selectedAccount == null && !doneFirstLoadAccount) 
                    {
                        // With no account chosen yet, the message waits in the queue;
                        // AccountChanged later replays only the newest one.
                        queue_ChangeSymbol.Enqueue(dataObject);
                        Func.SystemLogger(LogStatus.Info, this, "[" + this.GetHashCode().ToString() + "] [OnFrameworkMessageEx] I4_ChangeSymbol Enqueue " + dataObject.Symbol);
                        return;
                    }
                    // Symbols that contain '^' or a newline are rejected.
                    if (dataObject.Symbol.Contains('^') || dataObject.Symbol.Contains('\n')) return;

                    var splitStrAry = dataObject.Symbol.Split('.');
                    
                    // A "TC.F." symbol needs at least five dot-separated parts. "TC.F.TWF.QFF.HOT"
                    // has five and passes, while a four-part one is ignored.
                    if (dataObject.Symbol.Contains("TC.F.") && splitStrAry.Length < 5)
                    {
                        return;
                    }

                    string symbol = dataObject.Symbol;
                    // A ".HOT" symbol is replaced by the instrument's hot month before anything
                    // else uses it.
                    if (dataObject.Symbol.Contains(".HOT"))
                    {
                        symbol = TCoreAPI.Util.GetInstrumentInfo(dataObject.Symbol).HotMonth;
                    }
                    // A missing side defaults to 1, which is buy, and a missing quantity defaults
                    // to 1. Convert.ToInt16 throws on non-numeric text.
                    int side = (dataObject.Side == null || dataObject.Side == "") ? 1 : Convert.ToInt16(dataObject.Side); // 1 buy(default) 2 sell
                    int qty = string.IsNullOrWhiteSpace(dataObject.Qty) ? 1 : Convert.ToInt16(dataObject.Qty);
                    // 2.限價 98.乙式投組 99.乙式反向平倉
                    int type = 2;
                    // SecurityType "99" and "98" become the matching SetData types; anything else
                    // is sent as type 2, a limit order.
                    if (dataObject.SecurityType.Equals("99"))
                    {
                        type = 99;
                    }
                    if (dataObject.SecurityType.Equals("98"))
                    {
                        type = 98;
                    }

                    if (!string.IsNullOrEmpty(symbol))
                    {
                        // m_strSelectSymbol feeds the margin, premium and input checks elsewhere.
                        // The symbol is also reported to the host as a statistics message.
                        this.m_strSelectSymbol = symbol;
                        Func.SendMessage(this, I4Framework.Define.MessageType.Request, this.m_strSelectSymbol, "DockTrader_WidgetStatistics");
                    }

                    //切商品時，取消當沖勾選，trigger UsedMargin change
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // Unchecking day trade fires CheckDayTrade_Unchecked when the box was
                        // checked, which doubles the shown margin back. Invoke waits until the UI
                        // thread has done it.
                        CheckDayTrade.IsChecked = false;
                    }));

                    string account = "";
                    // The account key is "BrokerID-Account" when both parts are given; otherwise
                    // the Exchange field is passed as it is.
                    if (!string.IsNullOrEmpty(dataObject.BrokerID) && !string.IsNullOrEmpty(dataObject.Account))
                    {
                        account = dataObject.BrokerID + "-" + dataObject.Account;
                    }
                    else
                    {
                        account = dataObject.Exchange;
                    }

                    if (string.IsNullOrEmpty(dataObject.SecurityName))
                    {
                        // A missing name is looked up from the resolved symbol, so ".HOT" requests
                        // show the hot month's name.
                        dataObject.SecurityName = TCoreAPI.Util.GetSymbolName(symbol);
                    }
                    SetData(type, account, symbol, dataObject.SecurityName, qty, side, dataObject.Price);
                    break;
                case "DockTrader_SelectedAccount":
                    // Registered for a single delivery: the registration is dropped before the
                    // account is applied.
                    Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                    if (MsgData is string fSeAcc)
                    { if (!string.IsNullOrEmpty(fSeAcc)) AccountSelector.SetAccount(fSeAcc); }
                    break;
                case "DockTrader_ChangeAccount":
                    // Empty account strings are ignored; any other value goes to the account
                    // selector.
                    if (MsgData is string fChAcc)
                    { if (!string.IsNullOrEmpty(fChAcc)) AccountSelector.SetAccount(fChAcc); }
                    break;

                case "DockTrader_SetLayoutName":
                    // The first layout name wins, and later replies are ignored.
                    if (!string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        //先告知訊息不用處理
                        break;
                    }
 
                    if (this.Parent != null && MsgData != null && MsgData is string)
                    {
                        // The payload is "layoutName,hashCode" and only the reply carrying this
                        // instance's hash is taken. For example, "Main,12345" sets the name "Main"
                        // when GetHashCode() returns 12345.
                        string[] strAry = (MsgData as string).Split(',');
                        if (strAry.Length > 1 && strAry[1] == this.GetHashCode().ToString())
                        {
                            m_sMyLayoutName = strAry[0];
                            Func.SystemLogger(LogStatus.Info, this, "[" + this.GetHashCode().ToString() + "] DockTrader_SetLayoutName " + MsgData.ToString());
                            if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName)) // 有些會被接到兩次此事件，第一次時物件沒創立就訂閱了
                            {
                                if (!string.IsNullOrWhiteSpace(orderData.Symbol))
                                {
                                    this.DoSubSymbol(orderData.Symbol);
                                }
                            }
                            else
                            {
                                // When the box is not loaded or its layout is not visible, the
                                // subscription is dropped until DockTrader_Visible arrives.
                                if (!string.IsNullOrWhiteSpace(orderData.Symbol))
                                {
                                    this.DoUnSubSymbol(orderData.Symbol);
                                }
                            }
                        }
                    }
                    break;
                case "DockTrader_Visible":
                    // Same layout-name discovery as in UserControl_Loaded, repeated here in case
                    // it has not been resolved yet.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        var d1 = this.Parent as Grid;
                        if (d1 != null)
                        {
                            var d2 = (d1.Parent as Control)?.Tag as Grid;
                            if (d2 != null)
                            {
                                var dstr = d2.Tag as string;
                                if (dstr != null)
                                {
                                    m_sMyLayoutName = dstr;
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.Request, null, "DockTrader_GetLayoutName");
                        }
                    }

                    if (MsgData != null && MsgData is string)
                    {
                        string key = MsgData as string;
                        bool isAdd = true;
                        // isAdd stays true for an empty key or a key seen for the first time. A
                        // repeated Visible message for an already visible layout does not
                        // subscribe again.
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            if (dictVisibleLayout.ContainsKey(key))
                            {
                                isAdd = false;
                            }
                            else
                            {
                                dictVisibleLayout[key] = key;
                            }
                        }

                        // Subscribes only for this box's own layout, and only on the first Visible
                        // message for it.
                        if (isLoaded2 && this.Parent != null && key == m_sMyLayoutName)
                        {
                            Func.SystemLogger(LogStatus.Info, this, "[" + this.GetHashCode().ToString() + "] DockTrader_Visible " + m_sMyLayoutName);
                            if (isAdd && isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                            {
                                if (!string.IsNullOrWhiteSpace(orderData.Symbol))
                                {
                                    this.DoSubSymbol(orderData.Symbol);
                                }
                            }

                        }
                    }
                    break;
                case "DockTrader_Invisible":
                    // Same layout-name discovery as in the Visible case.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        var d1 = this.Parent as Grid;
                        if (d1 != null)
                        {
                            var d2 = (d1.Parent as Control)?.Tag as Grid;
                            if (d2 != null)
                            {
                                var dstr = d2.Tag as string;
                                if (dstr != null)
                                {
                                    m_sMyLayoutName = dstr;
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.Request, null, "DockTrader_GetLayoutName");
                        }
                    }

                    if (MsgData != null && MsgData is string)
                    {
                        string key = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            // Removing the key lets the next DockTrader_Visible for this layout
                            // subscribe again.
                            dictVisibleLayout.Remove(key);
                        }

                        if (isLoaded2 && this.Parent != null && key == m_sMyLayoutName)
                        {
                            Func.SystemLogger(LogStatus.Info, this, "[" + this.GetHashCode().ToString() + "] DockTrader_Invisible " + m_sMyLayoutName);
                            if (!string.IsNullOrWhiteSpace(orderData.Symbol))
                            {
                                this.DoUnSubSymbol(orderData.Symbol);
                            }
                        }
                    }
                    break;
                // While the layout is popped out, IsPopup keeps Unloaded from unsubscribing.
                case "DockTrader_PopupLayoutBegin":
                    if (MsgData != null && MsgData is string)
                    {
                        string key = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(key) && key == m_sMyLayoutName)
                        {
                            this.IsPopup = true;
                        }
                    }
                    break;
                case "DockTrader_PopupLayoutEnd":
                    if (MsgData != null && MsgData is string)
                    {
                        string key = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(key) && key == m_sMyLayoutName)
                        {
                            this.IsPopup = false;
                        }
                    }
                    break;
                case "DockTrader_LayoutChanging":
                    // Set on any layout change so Unloaded keeps the subscription; the next Loaded
                    // resets it.
                    this.IsDockLayoutChanging = true;
                    break;
            }



        }

        #endregion



        #region Private Method

        /// <summary>
        /// Doing Used Margin Query
        /// </summary>
        private void QueryUsedMargin()
        {
            // Requests a margin estimate over the quote client's topic channel. The answer arrives
            // later in QuoteAPI_OnSetTopic as RETURN_USEDMARGIN, and any exception here is
            // swallowed.
            try
            {
                if (string.IsNullOrEmpty(orderData.Symbol)) return;
                if (QuoteAPI == null) return;
                // Only symbols whose third dot-part is not "TWF" are requested, since TWF margins
                // come with the quote itself. A symbol with fewer than three parts throws into the
                // empty catch.
                if (!orderData.Symbol.Split('.')[2].Equals("TWF"))
                {
                    if (!string.IsNullOrEmpty(orderData.BrokerID) && !string.IsNullOrEmpty(orderData.Account))
                    {
                        // The login ID comes from dict_acc_loginid, filled by Query_Account
                        // updates under the same "BrokerID-Account" key. A key missing there
                        // throws, and no request is sent.
                        string account = dict_acc_loginid[orderData.Account];
                        // Parameter form "symbol@BrokerID:loginID:AccountID". OnSetTopic reads the
                        // broker and account from the same positions in the reply.
                        string strParam = orderData.Symbol + "@" + orderData.BrokerID + ":" + account + ":" + orderData.AccountID;
                        object pvParam = null;
                        QuoteAPI.TopicPublish("TRADE.USEDMARGIN", 1, strParam, ref pvParam);
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[QueryUsedMargin] TopicPublish TRADE.USEDMARGIN param=" + strParam);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Quote API Public Method
        /// <summary>
        /// Do Sub Symbol
        /// </summary>
        /// <param name="symbol"></param>
        private void DoSubSymbol(string symbol)
        {
            // Returns when orderData has no symbol, even if a different symbol is passed in. The
            // subscribe call runs on a new thread so the caller does not wait on the quote client.
            if (string.IsNullOrEmpty(orderData.Symbol)) return;
            if (QuoteAPI == null) return;
            new Thread(() =>
            {
                try
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                        ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Do UnSub Symbol
        /// </summary>
        /// <param name="symbol"></param>
        private void DoUnSubSymbol(string symbol)
        {
            // Same guards as DoSubSymbol; the unsubscribe also runs on its own thread, so it may
            // finish after a later subscribe call has started.
            if (string.IsNullOrEmpty(orderData.Symbol)) return;
            if (QuoteAPI == null) return;
            new Thread(() =>
            {
                try
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                        ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// QuoteAPI 事件:OnSymbolClassificationsUpdate
        /// 商品名稱或到期日取不到時，解除訂閱並清空畫面
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                if (!string.IsNullOrEmpty(orderData.Symbol))
                {
                    string symbolName = QuoteAPI.GetSymbolName(orderData.Symbol);
                    string endDate = QuoteAPI.GetExpirationDate(orderData.Symbol);
                    Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[QuoteAPI_OnSymbolClassificationsUpdate][" + orderData.Symbol + "] SymbolName = " + symbolName + ", EndDate = " + endDate);
                    // A missing name or expiry date unsubscribes the symbol. The box keeps the raw
                    // symbol text but blanks the quote rows, the prices and both estimate panels.
                    if (string.IsNullOrEmpty(symbolName) || string.IsNullOrEmpty(endDate))
                    {
                        this.DoUnSubSymbol(orderData.Symbol);
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // DropDownClosing is detached while Text is set, so the change is not
                            // taken as a pick from the lookup list and does not re-enter SetData.
                            this.Text_Contract.DropDownClosing -= this.Text_Contract_DropDownClosing;
                            this.Text_Contract.Text = orderData.Symbol;
                            this.Text_Contract.DropDownClosing += this.Text_Contract_DropDownClosing;
                            foreach (VerticalQuoteData data in dataList)
                            {
                                data.Value = "";
                            }
                            this.Text_Price.Text = "";
                            this.Text_StopPrice.Text = "";
                            this.Text_PriceFraction.Text = "";
                            this.Text_StopPriceFraction.Text = "";
                            this.Grid_Cal_Future.Visibility = Visibility.Collapsed;
                            this.Grid_Cal_Option.Visibility = Visibility.Collapsed;
                        }));
                    }
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[QuoteAPI_OnSymbolClassificationsUpdate] Symbol is empty");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }


        /// <summary>
        /// Set Topic Event
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="lParam"></param>
        /// <param name="strParam"></param>
        /// <param name="pvParam"></param>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " strParam=" + strParam);
            try
            {
                if (strTopic == "RETURN_USEDMARGIN")
                {
                    // The payload is "symbol@broker:user:accountID@margin". Fewer than three '@'
                    // parts throws into the empty catch.
                    string[] strTokens = strParam.Split('@');
                    string symbol = strTokens[0];
                    string account = strTokens[1];
                    string usedMarginStr = strTokens[2];
                    string currency = "";
                    string[] accounts = account.Split(':');
                    string brokerID = "";
                    string accountID = "";
                    if (accounts.Length > 0)
                    {
                        brokerID = accounts[0];
                    }
                    if (accounts.Length > 1)
                    {
                        string user = accounts[1];
                    }
                    if (accounts.Length > 2)
                    {
                        accountID = accounts[2];
                    }
                    // Rebuilt as "broker-accountID" so it matches orderData.Account, which
                    // AccountChanged writes in the same form.
                    account = String.Format("{0}-{1}", brokerID, accountID);
                    decimal usedMargin = 0;
                    decimal.TryParse(usedMarginStr, out usedMargin);
                    // long.MinValue marks a missing value and becomes 0; otherwise the raw figure
                    // is divided by 10^10, so 1840000000000000 gives 184000.
                    if (usedMargin == long.MinValue) usedMargin = 0;
                    else usedMargin = usedMargin / 10000000000;

                    if (orderData.Symbol == symbol)
                    {
                        if (orderData.Account == account)
                        {
                            this.m_strUsedMargin = usedMargin.ToString();

                            this.Dispatcher.BeginInvoke(
                                                    DispatcherPriority.Normal,
                                                    (ThreadStart)(() =>
                                                    {
                                                        // The currency here is empty and the day-trade box
                                                        // is not consulted: margin 184000 with quantity 2
                                                        // shows "368,000". Both margin text blocks get the
                                                        // same text.
                                                        this.TextBlock_UsedMargin.Text = currency + (usedMargin * Text_Qty.Value.Value).ToString("N0");
                                                        this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                                    }));

                        }
                        else
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[QuoteAPI_OnSetTopic] RETURN_USEDMARGIN account not match");
                        }
                    }
                    else
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[QuoteAPI_OnSetTopic] RETURN_USEDMARGIN symbol not match");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// QuoteAPI 事件:OnCommandMsg
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)GarviRex.TCMsgKind.CK_MsgConnection)
                {
                    switch (MsgCode)
                    {
                        // Subscribes the margin reply topic on each connect.
                        case (int)GarviRex.TCConnection.CC_MSG_Connected:
                            //加入Topic
                            QuoteAPI.TopicSub("RETURN_USEDMARGIN");
                            break;
                        case (int)GarviRex.TCConnection.CC_MSG_DisConnected:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// QuoteAPI 事件:OnQuoteData
        /// </summary>
        /// <param name="SecurityType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only CT_Quote data is handled. Futures and options follow the same steps but
                // fill the rows and estimate panels differently.
                if (DataType == (int)GarviRex.LormeLinDataType.CT_Quote)
                {
                    switch (SecurityType)
                    {
                        case (int)GarviRex.TCSecurityType.TC_SecurityFuture:
                            var dataFuture = (GarviRex.QuoteDataFuture)QuoteData;
                            // A quote for any symbol other than the box's current one is
                            // unsubscribed at once, which drops subscriptions left from an earlier
                            // symbol.
                            if (dataFuture.Symbol != orderData.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, dataFuture.Symbol);
                                break;
                            }

                            long upperLimitPrice = dataFuture.UpperLimitPrice;      //漲停價
                            long lowerLimitPrice = dataFuture.LowerLimitPrice;      //跌停價
                            long bid = dataFuture.Bid;                              //買價
                            long ask = dataFuture.Ask;                              //賣價

                            // long.MinValue marks a missing field and becomes an empty string. Bid
                            // and ask are also blank when their volume is below 1.
                            string bidStr = (dataFuture.BidVolume < 1 || bid == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, bid);
                            string askStr = (dataFuture.AskVolume < 1 || ask == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, ask);
                            string tradingPriceStr = (dataFuture.TradingPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.TradingPrice);
                            string referencePriceStr = (dataFuture.ReferencePrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.ReferencePrice);
                            string openingPriceStr = (dataFuture.OpeningPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.OpeningPrice);
                            string highPriceStr = (dataFuture.HighPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.HighPrice);
                            string lowPriceStr = (dataFuture.LowPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.LowPrice);
                            string yClosedPriceStr = (dataFuture.YClosedPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.YClosedPrice);
                            string upperLimitPriceStr = (upperLimitPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, upperLimitPrice);
                            string lowerLimitPriceStr = (lowerLimitPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, lowerLimitPrice);
                            int tradeQty = dataFuture.TradeQuantity;
                            tradeQty.ToString();
                            // Colors compare against the reference price, or yesterday's close
                            // when no reference price is present.
                            long referPriceOrClosePrice = dataFuture.ReferencePrice;    //參考價
                            if (referPriceOrClosePrice == long.MinValue)
                            {
                                referPriceOrClosePrice = dataFuture.YClosedPrice;       //昨收盤價
                            }
                            int bidColor = Common.getColorType(1, bid, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                            int askColor = Common.getColorType(1, ask, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                            int tradeColor = Common.getColorType(1, dataFuture.TradingPrice, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                            // The trade date and the value at index 125 are stored together as
                            // "date;groupType" for the confirm window's session row.
                            this.nTradeDate = dataFuture.TradeDate; // 正進場日期
                            this.nGroupType = (int)dataFuture.GetValueFromIndex(125);

                            SymboltoQuoteStatus[dataFuture.Symbol] = this.nTradeDate.ToString() + ";" + this.nGroupType.ToString();

                            if (quoteData == null)
                                quoteData = new MiniQuoteData();

                            quoteData.Exchange = dataFuture.Exchange;
                            quoteData.Ask = askStr;
                            quoteData.Bid = bidStr;
                            quoteData.Ask = askStr;
                            quoteData.BidVolume = dataFuture.BidVolume;
                            quoteData.AskVolume = dataFuture.AskVolume;
                            quoteData.TradingPrice = tradingPriceStr;
                            quoteData.ReferencePrice = referencePriceStr;
                            quoteData.OpeningPrice = openingPriceStr;
                            quoteData.HighPrice = highPriceStr;
                            quoteData.LowPrice = lowPriceStr;
                            quoteData.UpperLimitPrice = upperLimitPriceStr;
                            quoteData.LowerLimitPrice = lowerLimitPriceStr;
                            quoteData.ColorBid = bidColor;
                            quoteData.ColorAsk = askColor;
                            quoteData.ColorTrade = tradeColor;
                            quoteData.ColorUpper = (int)Common.ValueColorEnum.UpperLimit;
                            quoteData.ColorLower = (int)Common.ValueColorEnum.LowerLimit;
                            // FB 系統一律顯示期貨保證金試算
                            if (m_strTCSystemName.StartsWith("FB"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    this.Grid_Cal_Future.Visibility = Visibility.Visible;
                                    this.Grid_Cal_Option.Visibility = Visibility.Collapsed;
                                }));
                            }
                            // TWF futures carry their margin in the quote, under the item named by
                            // BraroVan.Future.UsedMargin.IndexName. Empty or long.MinValue shows
                            // "--"; otherwise the value is divided by 10^10.
                            if (dataFuture.Symbol.Split('.')[2].Equals("TWF"))
                            {
                                string strUsedMargin = dataFuture.GetStringItem(Func.GetProp("BraroVan.Future.UsedMargin.IndexName", "UsedMargin").ToString());
                                if (string.IsNullOrEmpty(strUsedMargin))
                                {
                                    strUsedMargin = "--";
                                }
                                else if (long.Parse(strUsedMargin) == long.MinValue)
                                {
                                    strUsedMargin = "--";
                                }
                                else
                                {
                                    // long.Parse above throws on text that is not an integer, and
                                    // the outer catch logs it.
                                    double douUsedMargin = 0;
                                    double.TryParse(strUsedMargin, out douUsedMargin);
                                    double douTempUsedMargin = douUsedMargin / 10000000000;
                                    strUsedMargin = douTempUsedMargin.ToString();
                                }

                                quoteData.UsedMargin = strUsedMargin;
                                this.m_strUsedMargin = strUsedMargin;
                                string sCurrency = TCoreAPI.Util.GetInstrumentInfo(dataFuture.Symbol).Currency;
                                this.m_strCurrency = sCurrency;
                                // Runs synchronously on the UI thread. The shown value is margin ×
                                // quantity, halved when day trade is checked: margin 184000 with
                                // quantity 3 and day trade shows 276,000.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    // 非 FB 系統才在此顯示Grid
                                    if (!m_strTCSystemName.StartsWith("FB"))
                                    {
                                        this.Grid_Cal_Future.Visibility = Visibility.Visible;
                                        this.Grid_Cal_Option.Visibility = Visibility.Collapsed;
                                    }

                                    // "--" shows "-" and removes the underline from both blocks.
                                    if (!strUsedMargin.Equals("--"))
                                    {
                                        double douUsedMargin = 0;
                                        double.TryParse(strUsedMargin, out douUsedMargin);
                                        if (this.CheckDayTrade.IsChecked == true)
                                        {
                                            this.TextBlock_UsedMargin.Text = sCurrency + " " + (douUsedMargin * Text_Qty.Value.Value / 2).ToString("N0");
                                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                                        }
                                        else
                                        {
                                            this.TextBlock_UsedMargin.Text = sCurrency + " " + (douUsedMargin * Text_Qty.Value.Value).ToString("N0");
                                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                                        }
                                    }
                                    else
                                    {
                                        this.TextBlock_UsedMargin.Text = "-";
                                        this.TextBlock_UsedMargin.TextDecorations = null;
                                        this.TextBlock_Future_UsedMargin.TextDecorations = null;
                                    }

                                    // Both margin text blocks always end up with the same text.
                                    this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                }));
                            }
                            else
                            {
                                // Non-TWF futures hide both estimate panels, except when the
                                // system name starts with "FB".
                                if (!m_strTCSystemName.StartsWith("FB")) // FB不隱藏
                                {
                                    Application.Current.Dispatcher.Invoke((Action)(() =>
                                    {
                                        this.Grid_Cal_Future.Visibility = Visibility.Collapsed;
                                        this.Grid_Cal_Option.Visibility = Visibility.Collapsed;
                                    }));
                                }
                            }

                            // For TWF futures the first and last rows show the limit prices, and
                            // for other futures the session high and low; rows 1 and 2 are always
                            // ask and bid.
                            if (dataList.Count > 3)
                            {
                                if (dataFuture.Symbol.Contains("TC.F.TWF."))
                                {
                                    dataList[0].Value = quoteData.UpperLimitPrice;
                                    int colorUpper = Common.getColorType(1, upperLimitPrice, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                    dataList[0].Color = colorUpper;
                                }
                                else
                                {
                                    dataList[0].Value = quoteData.HighPrice;
                                    int colorHigh = Common.getColorType(1, dataFuture.HighPrice, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                    dataList[0].Color = colorHigh;
                                }


                                dataList[1].Value = quoteData.Ask;
                                int colorAsk = Common.getColorType(1, ask, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                dataList[1].Color = colorAsk;

                                dataList[2].Value = quoteData.Bid;
                                int colorBid = Common.getColorType(1, bid, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                dataList[2].Color = colorBid;

                                if (dataFuture.Symbol.Contains("TC.F.TWF."))
                                {
                                    dataList[3].Value = quoteData.LowerLimitPrice;
                                    int colorLower = Common.getColorType(1, lowerLimitPrice, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                    dataList[3].Color = colorLower;
                                }
                                else
                                {
                                    dataList[3].Value = quoteData.LowPrice;
                                    int colorLow = Common.getColorType(1, dataFuture.LowPrice, referPriceOrClosePrice, upperLimitPrice, lowerLimitPrice);
                                    dataList[3].Color = colorLow;
                                }
                            }

                            break;
                        case (int)GarviRex.TCSecurityType.TC_SecurityOption:

                            var dataOption = (GarviRex.QuoteDataOption)QuoteData;
                            // Same rule as for futures: quotes for another symbol are
                            // unsubscribed.
                            if (dataOption.Symbol != orderData.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, dataOption.Symbol);
                                break;
                            }

                            long upperLimitPriceO = dataOption.UpperLimitPrice;      //漲停價
                            long lowerLimitPriceO = dataOption.LowerLimitPrice;      //跌停價
                            long bidO = dataOption.Bid;                              //買價
                            long askO = dataOption.Ask;                              //賣價

                            string bidStrO = (dataOption.BidVolume < 1 || bidO == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, bidO);
                            string askStrO = (dataOption.AskVolume < 1 || askO == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, askO);
                            string tradingPriceStrO = (dataOption.TradingPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.TradingPrice);
                            string referencePriceStrO = (dataOption.ReferencePrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.ReferencePrice);
                            string openingPriceStrO = (dataOption.OpeningPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.OpeningPrice);
                            string highPriceStrO = (dataOption.HighPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.HighPrice);
                            string lowPriceStrO = (dataOption.LowPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.LowPrice);
                            string yClosedPriceStrO = (dataOption.YClosedPrice == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.YClosedPrice);
                            string upperLimitPriceStrO = (upperLimitPriceO == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, upperLimitPriceO);
                            string lowerLimitPriceStrO = (lowerLimitPriceO == long.MinValue) ?
                                "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, lowerLimitPriceO);
                            int tradeQtyO = dataOption.TradeQuantity;
                            tradeQtyO.ToString();
                            long referPriceOrClosePriceO = dataOption.ReferencePrice;    //參考價
                            if (referPriceOrClosePriceO == long.MinValue)
                            {
                                referPriceOrClosePriceO = dataOption.YClosedPrice;       //昨收盤價
                            }
                            int bidColorO = Common.getColorType(1, bidO, referPriceOrClosePriceO, upperLimitPriceO, lowerLimitPriceO);
                            int askColorO = Common.getColorType(1, askO, referPriceOrClosePriceO, upperLimitPriceO, lowerLimitPriceO);
                            int tradeColorO = Common.getColorType(1, dataOption.TradingPrice, referPriceOrClosePriceO, upperLimitPriceO, lowerLimitPriceO);
                            this.nTradeDate = dataOption.TradeDate; // 正進場日期
                            this.nGroupType = (int)dataOption.GetValueFromIndex(125);

                            SymboltoQuoteStatus[dataOption.Symbol] = this.nTradeDate.ToString() + ";" + this.nGroupType.ToString();

                            if (quoteData == null)
                                quoteData = new MiniQuoteData();

                            quoteData.Exchange = dataOption.Exchange;
                            quoteData.Ask = askStrO;
                            quoteData.Bid = bidStrO;
                            quoteData.Ask = askStrO;
                            quoteData.BidVolume = dataOption.BidVolume;
                            quoteData.AskVolume = dataOption.AskVolume;
                            quoteData.TradingPrice = tradingPriceStrO;
                            // The last trade price is kept for ComboOrderType_SelectionChanged_1's
                            // premium calculation.
                            this.m_strTradingPrice = tradingPriceStrO;
                            quoteData.ReferencePrice = referencePriceStrO;
                            quoteData.OpeningPrice = openingPriceStrO;
                            quoteData.HighPrice = highPriceStrO;
                            quoteData.LowPrice = lowPriceStrO;
                            quoteData.UpperLimitPrice = upperLimitPriceStrO;
                            quoteData.LowerLimitPrice = lowerLimitPriceStrO;
                            quoteData.ColorBid = bidColorO;
                            quoteData.ColorAsk = askColorO;
                            quoteData.ColorTrade = tradeColorO;
                            quoteData.ColorUpper = (int)Common.ValueColorEnum.UpperLimit;
                            quoteData.ColorLower = (int)Common.ValueColorEnum.LowerLimit;
                            // Options always show the option panel, whatever the system name.
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.Grid_Cal_Option.Visibility = Visibility.Visible;
                                this.Grid_Cal_Future.Visibility = Visibility.Collapsed;
                            }));

                            string sCurrencyO = TCoreAPI.Util.GetInstrumentInfo(dataOption.Symbol).Currency;
                            this.m_strCurrency = sCurrencyO;
                            // Option margin uses the item named by
                            // BraroVan.Option.UsedMargin.IndexName, with the same "--" rules and
                            // 10^10 scaling as futures.
                            string strUsedMarginO = dataOption.GetStringItem(Func.GetProp("BraroVan.Option.UsedMargin.IndexName", "UsedMargin").ToString());
                            if (string.IsNullOrEmpty(strUsedMarginO))
                            {
                                strUsedMarginO = "--";
                            }
                            else if (long.Parse(strUsedMarginO) == long.MinValue)
                            {
                                strUsedMarginO = "--";
                            }
                            else
                            {
                                double douUsedMarginO = 0;
                                double.TryParse(strUsedMarginO, out douUsedMarginO);
                                double douTempUsedMargin = douUsedMarginO / 10000000000;
                                strUsedMarginO = douTempUsedMargin.ToString();
                            }

                            quoteData.UsedMargin = strUsedMarginO;
                            this.m_strUsedMargin = strUsedMarginO;

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                if (!strUsedMarginO.Equals("--"))
                                {
                                    double douUsedMarginO = 0;
                                    double.TryParse(strUsedMarginO, out douUsedMarginO);
                                    if (this.CheckDayTrade.IsChecked == true)
                                    {
                                        this.TextBlock_UsedMargin.Text = sCurrencyO + " " + (douUsedMarginO * Text_Qty.Value.Value / 2).ToString("N0");
                                        this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                        this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                                    }
                                    else
                                    {
                                        this.TextBlock_UsedMargin.Text = sCurrencyO + " " + (douUsedMarginO * Text_Qty.Value.Value).ToString("N0");
                                        this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                        this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                                    }
                                }
                                else
                                {
                                    this.TextBlock_UsedMargin.Text = "-";
                                    this.TextBlock_UsedMargin.TextDecorations = null;
                                    this.TextBlock_Future_UsedMargin.TextDecorations = null;
                                }
                                this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                            }));

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // OrderType is refreshed from the combo on the UI thread. With no
                                // selection this throws, and the outer catch skips the rest of
                                // this quote.
                                ComboBoxItem cbi = ComboOrderType.SelectedItem as ComboBoxItem;
                                this.OrderType = cbi.Tag.ToString();
                            }));
                            // The point value is read from instrument info item "6".
                            string strPointValue = TCoreAPI.Util.GetSingleInstrumentInfo("6", dataOption.Symbol);
                            double douPointValue = 0;
                            double.TryParse(strPointValue, out douPointValue);
                            double douPrice = 0;
                            // The premium price is the limit text when the order type is limit or
                            // no trade price exists; otherwise it is the last trade price. For
                            // example, 45 × point value 50 × quantity 2 shows 4,500.
                            if (this.OrderType.Equals("2") || string.IsNullOrEmpty(tradingPriceStrO))
                            {
                                string strLimitPrice = null;
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    strLimitPrice = this.Text_Price.Text;
                                }));
                                double.TryParse(strLimitPrice, out douPrice);
                            }
                            else
                            {
                                double.TryParse(tradingPriceStrO, out douPrice);
                            }

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // A zero or unparsable price shows "-" without an underline.
                                if (douPrice.Equals(0))
                                {
                                    this.TextBlock_Premium.Text = "-";
                                    this.TextBlock_Premium.TextDecorations = null;
                                }
                                else
                                {
                                    this.TextBlock_Premium.Text = sCurrencyO + " " + (douPrice * douPointValue * Text_Qty.Value.Value).ToString("N0");
                                    this.TextBlock_Premium.TextDecorations = TextDecorations.Underline;
                                }

                            }));

                            // Stored so Text_Qty_ValueChanged and Text_Price_TextChanged can
                            // recompute the premium without waiting for a new quote.
                            this.m_douPremiumPointValue = douPointValue;
                            this.m_douPremiumPrice = douPrice;

                            // Options always show limit prices in the first and last rows, with
                            // the fixed limit colors.
                            if (dataList.Count > 3)
                            {
                                dataList[0].Value = quoteData.UpperLimitPrice;
                                dataList[0].Color = quoteData.ColorUpper;

                                dataList[1].Value = quoteData.Ask;
                                dataList[1].Color = quoteData.ColorAsk;

                                dataList[2].Value = quoteData.Bid;
                                dataList[2].Color = quoteData.ColorBid;

                                dataList[3].Value = quoteData.LowerLimitPrice;
                                dataList[3].Color = quoteData.ColorLower;

                            }

                            break;
                    }



                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region #Public Method

        /// <summary>
        /// 設定該商品所以的下單參數
        /// </summary>
        /// <param name="type">
        /// 下單類別
        /// 1.市價 2.限價 3.停損 4.停損限價 98.乙式投組 99.乙式反向平倉 100.下次登入執行 </param>
        /// <param name="account">交易帳號</param>
        /// <param name="symbol">商品代碼</param>
        /// <param name="symbolName">商品名稱</param>
        /// <param name="qty">委託數量</param>
        /// <param name="side">買賣</param>
        /// <param name="price">price</param>
        public void SetData(int type, string strAccount, string symbol, string symbolName, int qty, int side,
            string price = "")
        {
            try
            {
                // Only both locks together stop the call; either lock alone still lets the rest
                // run.
                if (symbollock && acclock) return;
                Func.SystemLogger(LogStatus.Info, this, "[SetData] " + symbol);

                // 清空保證金和幣別
                this.m_strUsedMargin = "";
                this.m_strCurrency = "";

                // 清空保證金試算
                this.TextBlock_UsedMargin.Text = "";
                this.TextBlock_Future_UsedMargin.Text = "";

                // Instrument info supplies tick size, position-effect letters, sessions,
                // denominator and time-in-force list. The tick list is cached under the symbol in
                // Common.dict_SymbolToTicksizeList.
                Util.InstrumentInfo ii = Util.GetInstrumentInfo(symbol);
                string tickSize = ii.TickSize;
                Common.dict_SymbolToTicksizeList[symbol] = ii.TickSizeList;
                //設定開平倉
                String[] posEffList = ii.PositionEffect.Split(';');
                //程式交易-試算下單類別卡控(2022-03-07)
                bool enableTransPositionEffectAuto = (I4Framework.Func.GetAppGlobalPermanentData("EnableTransPositionEffectAuto", "0", false).Equals("1")) ? true : false;

                // Position-effect items are rebuilt from ii.PositionEffect split on ';': "A" adds
                // tag 4, "O" adds tag 0 and "C" adds tag 1, always in that order. For example,
                // "A;O;C" gives three items.
                ComboPositionEffect.Items.Clear();
                if (symbol.Contains("TC.F."))
                {
                    // TWF futures always follow the letters. For other symbols,
                    // EnableTransPositionEffectAuto set to "1" replaces the letters with the
                    // single tag 4 item.
                    if (symbol.Contains(".TWF."))
                    {
                        if (posEffList.Contains("A"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                            item.Tag = "4";
                            ComboPositionEffect.Items.Add(item);
                        }

                        if (posEffList.Contains("O"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                            item.Tag = "0";
                            ComboPositionEffect.Items.Add(item);
                        }
                        if (posEffList.Contains("C"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                            item.Tag = "1";
                            ComboPositionEffect.Items.Add(item);
                        }
                    }
                    else
                    {

                        //程式交易-試算下單類別卡控(2022-03-07)
                        if (enableTransPositionEffectAuto)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                            item.Tag = "4";
                            ComboPositionEffect.Items.Add(item);
                        }
                        else
                        {
                            if (posEffList.Contains("A"))
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                                item.Tag = "4";
                                ComboPositionEffect.Items.Add(item);
                            }

                            if (posEffList.Contains("O"))
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                                item.Tag = "0";
                                ComboPositionEffect.Items.Add(item);
                            }
                            if (posEffList.Contains("C"))
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                                item.Tag = "1";
                                ComboPositionEffect.Items.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    //程式交易-試算下單類別卡控(2022-03-07)
                    if (enableTransPositionEffectAuto)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                        item.Tag = "4";
                        ComboPositionEffect.Items.Add(item);
                    }
                    else
                    {
                        if (posEffList.Contains("A"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                            item.Tag = "4";
                            ComboPositionEffect.Items.Add(item);
                        }

                        if (posEffList.Contains("O"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                            item.Tag = "0";
                            ComboPositionEffect.Items.Add(item);
                        }
                        if (posEffList.Contains("C"))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                            item.Tag = "1";
                            ComboPositionEffect.Items.Add(item);
                        }
                    }
                }
                // The selection is cleared so that the type-specific picks below, or the
                // first-item fallback, decide it.
                ComboPositionEffect.SelectedIndex = -1;

                // Type 99 locks the combo on the tag 1 item and type 98 on the tag 4 item. The
                // type 98 branch further down enables the combo again.
                if (type == 99)
                {
                    foreach (ComboBoxItem item in ComboPositionEffect.Items)
                    {
                        if (item.Tag.ToString() == "1") //平倉
                        {
                            ComboPositionEffect.SelectedItem = item;
                            ComboPositionEffect.IsEnabled = false;
                            break;
                        }
                    }
                }
                if (type == 98)
                {
                    foreach (ComboBoxItem item in ComboPositionEffect.Items)
                    {
                        if (item.Tag.ToString() == "4") //自動
                        {
                            ComboPositionEffect.SelectedItem = item;
                            ComboPositionEffect.IsEnabled = false;
                            break;
                        }
                    }
                }

                // When no type pick applied, the first item is selected; an empty list keeps no
                // selection.
                if (ComboPositionEffect.SelectedIndex == -1 && ComboPositionEffect.Items.Count > 0)
                {
                    ComboPositionEffect.SelectedIndex = 0;
                }

                // 期貨加開盤時間
                if ((symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF.")))
                {
                    // TWF sessions come as "HH:MM~HH:MM;..." and each bound gains 800 in HHMM
                    // form, wrapping above 2400. "23:45~05:00" becomes "0745~1300", while a sum of
                    // exactly 2400 stays "2400". Every part needs a '~'.
                    var st = ii.TradableTime.Split(';');
                    string sTradableTime = "";
                    foreach (var iter in st)
                    {
                        var sityAry = iter.Split('~');
                        sityAry[0] = sityAry[0].Replace(":", "");
                        sityAry[1] = sityAry[1].Replace(":", "");
                        int iTime0 = 0;
                        int iTime1 = 0;
                        int.TryParse(sityAry[0], out iTime0);
                        int.TryParse(sityAry[1], out iTime1);
                        iTime0 = iTime0 + 800;
                        if (iTime0 > 2400)
                        {
                            iTime0 = iTime0 - 2400;
                        }
                        iTime1 = iTime1 + 800;
                        if (iTime1 > 2400)
                        {
                            iTime1 = iTime1 - 2400;
                        }
                        string strtime0 = string.Format("{0:0000}", iTime0);
                        string strtime1 = string.Format("{0:0000}", iTime1);
                        sTradableTime = sTradableTime + strtime0 + "~" + strtime1 + ";";
                    }
                    sTradableTime = sTradableTime.TrimEnd(';');
                    // Only TWF symbols get an entry; the confirm window reads it for its session
                    // row.
                    SymboltoTradeTime[symbol] = sTradableTime;
                }

                // The tick size becomes the step for the price spinners. On a parse failure
                // TryParse writes 0, which stops stepping until GetInterval returns a value.
                if (decimal.TryParse(tickSize, out this.m_priceInterval))
                {
                    decimal.TryParse(tickSize, out this.m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "TickSize error!! symbol=" + symbol);
                }
                // A quantity below 1 is raised to 1.
                if (qty <= 0)
                {
                    qty = 1;
                }

                // First fill: a new OrderBoxData is built that carries over the account fields
                // AccountChanged has already set, and it becomes the DataContext.
                if (orderData == null || string.IsNullOrEmpty(orderData.Symbol))
                {
                    //一開始時
                    string brokerID = orderData.BrokerID;
                    string account = orderData.Account;
                    string accountID = orderData.AccountID;
                    string accountName = orderData.AccountName;
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty)
                    {
                        Account = account,
                        AccountID = accountID,
                        BrokerID = brokerID,
                        AccountName = accountName
                    };
                    this.DataContext = orderData;

                    // Margin is requested after symbol and account are both in orderData, since
                    // QueryUsedMargin reads both from it.
                    QueryUsedMargin();

                    //期貨漲停與跌停以及最高最低
                    if (dataList.Count > 3)
                    {
                        // TWF symbols title the first and last rows with the k03 and k04
                        // resources, and others with k06 and k07, matching the limit or high and
                        // low values the quote handler writes.
                        if (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."))
                        {
                            dataList[0].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k03", null).ToString();
                            dataList[3].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k04", null).ToString();
                        }
                        else
                        {
                            dataList[0].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k06", null).ToString();
                            dataList[3].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k07", null).ToString();
                        }
                    }
                }
                else
                {
                    // Switching symbols: the old symbol is unsubscribed and fresh rows replace the
                    // grid source, so stale prices disappear at once.
                    this.DoUnSubSymbol(orderData.Symbol);

                    dataList = new ObservableCollection<VerticalQuoteData>();
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k03", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k02", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k01", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k04", null).ToString(), ""));
                    myDataGrid.ItemsSource = dataList;
                    // The row titles are set for the new symbol.
                    // TWF shows limit prices and others show high and low.
                    bool isNewFuture = (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."));
                    //避免在此function外面被更改掉

                    orderData.Symbol = symbol;
                    // The new symbol is written before this call, so the margin request uses it.
                    QueryUsedMargin();

                    //期貨漲停與跌停以及內外盤
                    if (dataList.Count > 3) 
                    { 
                        if (isNewFuture)
                        {
                            dataList[0].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k03", null).ToString();
                            dataList[3].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k04", null).ToString();
                        }
                        else 
                        {
                            dataList[0].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k06", null).ToString();
                            dataList[3].Title = I4Framework.Func.GetResource("BraroVan.OrderBox.k07", null).ToString();
                        }
                    }


                    // The existing OrderBoxData is updated in place, so its account fields stay.
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Qty = qty;
                }
                // A denominator above 1 switches the price boxes to whole-plus-fraction entry. A
                // parse failure writes 0, which counts as no fraction.
                int denominator = 1;
                int.TryParse(ii.Denominator, out denominator);
                orderData.Deno = denominator;
                // Each TIF item's visibility follows whether the instrument's list contains "ROD",
                // "IOC" or "FOK". ComboOrderType_SelectionChanged narrows it further for each
                // order type.
                TimeInForceList = ii.TradableTimeInForce;
                if (TimeInForceList.Contains("ROD"))
                {
                    orderData.RODVisibility = Visibility.Visible;
                }
                else
                {
                    orderData.RODVisibility = Visibility.Collapsed;
                }
                if (TimeInForceList.Contains("IOC"))
                {
                    orderData.IOCVisibility = Visibility.Visible;
                }
                else
                {
                    orderData.IOCVisibility = Visibility.Collapsed;
                }
                if (TimeInForceList.Contains("FOK"))
                {
                    orderData.FOKVisibility = Visibility.Visible;
                }
                else
                {
                    orderData.FOKVisibility = Visibility.Collapsed;
                }

                // Stop flags are reset so that a previous stop order type does not leave its
                // fields visible.
                orderData.AdvanceItemVisibility = Visibility.Visible;
                orderData.StopFlagVisibility = Visibility.Collapsed;
                orderData.StopLimitFlagVisibility = Visibility.Collapsed;

                // SelectedPrice has to be set before GetOrderTypeMatrix, which reads it to
                // preselect the limit item. That call also rebuilds ComboOrderType before the tag
                // matching below runs.
                SelectedPrice = price;
                GetOrderTypeMatrix();

                // Day trade is hidden for "TC.O." symbols, and orders for them never set DayTrade.
                if (orderData.Symbol.Contains("TC.O."))
                { CheckDayTrade.Visibility = Visibility.Collapsed; }
                else
                { CheckDayTrade.Visibility = Visibility.Visible; }

                //設定下單提示是否要彈出訊息窗
                StringBuilder sbChangeDeleteOrderMessage = new StringBuilder(16);
                // The INI value is read again on every call. "0" pre-checks CheckConfirm, which
                // skips the dialog, and anything else unchecks it.
                GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", sbChangeDeleteOrderMessage, 16, userSettingFilePath);
                if (sbChangeDeleteOrderMessage.Length == 0)
                {
                    sbChangeDeleteOrderMessage.Append("1");
                }
                string ShowChangeDeleteOrderMessage = sbChangeDeleteOrderMessage.ToString();

                /* 由使用者設定檔讀取是否顯示下單確認訊息 */
                if (ShowChangeDeleteOrderMessage == "0")
                {
                    CheckConfirm.IsChecked = true;
                }
                else
                {
                    CheckConfirm.IsChecked = false;
                }

                //填入商品資訊欄
                try
                {
                    // The handler is detached while the text is set, so showing the name is not
                    // taken as a new pick.
                    this.Text_Contract.DropDownClosing -= this.Text_Contract_DropDownClosing;
                    if (symbolName == "" || symbolName == null)
                    {
                        this.Text_Contract.Text = symbol;
                    }
                    else
                    {
                        this.Text_Contract.Text = symbolName;
                    }
                    this.Text_Contract.DropDownClosing += this.Text_Contract_DropDownClosing;

                    string priceFraction = "";
                    // Fractional symbols split a price such as "105 3/32" into "105" and "3". With
                    // Deno 32 both denominator labels read "/32".
                    if (orderData.Deno > 1)
                    {
                        if (price.Contains('/'))
                        {
                            var prices = price.Split(' ');
                            var priceFractions = prices[1].Split('/');
                            price = prices[0];
                            priceFraction = priceFractions[0];
                        }
                        tbPriceDeno.Text = @"/" + orderData.Deno;
                        tbStopPriceDeno.Text = @"/" + orderData.Deno;
                        this.ButtonSpinner_PriceFraction.Visibility = Visibility.Visible;
                        this.ButtonSpinner_StopPriceFraction.Visibility = Visibility.Visible;
                        tbPriceDeno.Visibility = Visibility.Visible;
                        tbStopPriceDeno.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.ButtonSpinner_PriceFraction.Visibility = Visibility.Collapsed;
                        this.ButtonSpinner_StopPriceFraction.Visibility = Visibility.Collapsed;
                        tbPriceDeno.Visibility = Visibility.Collapsed;
                        tbStopPriceDeno.Visibility = Visibility.Collapsed;
                    }

                    this.Text_Price.Text = price;
                    //將StopPrice和StopPriceFraction清空 避免買賣互轉時未清空
                    this.Text_StopPrice.Text = "";
                    this.Text_PriceFraction.Text = priceFraction;
                    this.Text_StopPriceFraction.Text = "";

                    // Both sides are enabled first; the preset types below disable the side
                    // opposite to the requested one.
                    this.ButtonBuy.IsEnabled = true;
                    this.ButtonSell.IsEnabled = true;

                    // Type 99: side 2 leaves only Sell enabled and side 1 only Buy. The close
                    // preset is queued for the worker, which is created on first use and only
                    // resumed after that.
                    if (type == 99)
                    {
                        if (orderData.Side == 2)
                        {
                            this.ButtonBuy.IsEnabled = false;
                        }
                        else if (orderData.Side == 1)
                        {
                            this.ButtonSell.IsEnabled = false;
                        }
                        this.Text_Qty.Value = orderData.Qty;

                        // The worker drains this queue once an account mask is known, then applies
                        // DoCloseOrderSetAccount on the UI thread.
                        WidgetSetCloseOrderQueue.Enqueue("SetCloseOrder");
                        if (widget_SetCloseOrder == null)
                        {
                            widget_SetCloseOrder = new Widget_SetCloseOrder(this);
                            widget_SetCloseOrder.Start();
                        }
                        else
                        {
                            widget_SetCloseOrder.Resume();
                        }
                    }
                    else if (type == 98)  // 98.乙式投組
                    {
                        if (orderData.Side == 2)
                        {
                            this.ButtonBuy.IsEnabled = false;
                        }
                        else if (orderData.Side == 1)
                        {
                            this.ButtonSell.IsEnabled = false;
                        }
                        this.ComboPositionEffect.IsEnabled = true;
                        foreach (ComboBoxItem item in ComboPositionEffect.Items)
                        {
                            if (item.Tag.ToString().Equals("4")) //自動
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(item);
                                break;
                            }
                        }
                        orderData.Side = side;
                        orderData.Qty = qty;
                        this.Text_Qty.Value = qty;
                        // The order type is chosen by a tag equal to the type number. No item gets
                        // tag "98" in GetOrderTypeMatrix's mapping, so for type 98 the selection
                        // that method made stays.
                        foreach (ComboBoxItem item in ComboOrderType.Items)
                        {
                            if (item.Tag.ToString().Equals(type.ToString()))
                            {
                                this.ComboOrderType.SelectedItem = item;
                            }
                        }
                        // TIF index 0 is the first item in the combo, whatever its visibility.
                        this.ComboTimeInForce.SelectedIndex = 0;
                    }
                    else if (type == 100)   // 100.下次登入執行
                    {
                        if (orderData.Side == 2)
                        {
                            this.ButtonBuy.IsEnabled = false;
                        }
                        else if (orderData.Side == 1)
                        {
                            this.ButtonSell.IsEnabled = false;
                        }
                        // Type 100 also sends I4TWDelMarketLoading and I4_DockTrader_Show requests
                        // to the host.
                        this.Text_Qty.Value = orderData.Qty;
                        // 登入後執行的新單同時打開下單器
                        Func.SendMessage(this, I4Framework.Define.MessageType.Request, null, "I4TWDelMarketLoading");
                        Func.SendMessage(this, I4Framework.Define.MessageType.Request, "DockTrader", "I4_DockTrader_Show");
                    }
                    else
                    {
                        // Ordinary types select tag 4, the requested side and quantity, and the
                        // order type whose tag equals the type number, so 2 selects the limit
                        // item.
                        this.ComboPositionEffect.IsEnabled = true;
                        foreach (ComboBoxItem item in ComboPositionEffect.Items)
                        {
                            if (item.Tag.ToString().Equals("4")) //自動
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(item);
                                break;
                            }
                        }
                        orderData.Side = side;
                        orderData.Qty = qty;
                        this.Text_Qty.Value = qty;
                        foreach (ComboBoxItem item in ComboOrderType.Items)
                        {
                            if (item.Tag.ToString().Equals(type.ToString()))
                            {
                                this.ComboOrderType.SelectedItem = item;
                            }
                        }
                        this.ComboTimeInForce.SelectedIndex = 0;
                    }
                    // An explicit account is applied last, after the order fields are set.
                    if (!string.IsNullOrWhiteSpace(strAccount))
                    {
                        this.AccountSelector.SetAccount(strAccount);
                    }

                    // The symbol named by BraroVan.QueryShortCode.IOQuerySymbol, default
                    // "TC.F.TWF.QFF.HOT", is not subscribed here.
                    if (this.QuoteAPI != null && orderData.Symbol != Func.GetProp("BraroVan.QueryShortCode.IOQuerySymbol", "TC.F.TWF.QFF.HOT").ToString())
                    {
                        Quote.SubSymbol(this.QuoteAPI, 1, orderData.Symbol);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定平倉模式：切換帳號，並將開平倉、委託類別、效期切至平倉相關預設值
        /// </summary>
        /// <param name="state"></param>
        public void doSetCloseOrder(Object state)
        {
            try
            {
                // With no account mask yet, the pause event is signalled again so Job calls this
                // method on its next pass. The queue stays untouched until a mask exists.
                if (string.IsNullOrWhiteSpace(m_strSelectAccMask))
                {
                    widget_SetCloseOrder.Resume();
                    return;
                }
                // All pending requests collapse into one apply, so several type 99 calls in a row
                // set the account and combos only once.
                if (WidgetSetCloseOrderQueue.Count > 0)
                {
                    String cleanStr;
                    do { } while (WidgetSetCloseOrderQueue.TryDequeue(out cleanStr));
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // Invoke blocks the worker until the UI thread has applied the preset.
                        DoCloseOrderSetAccount();
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Empties the close-order queue. The worker's Dispose calls it so that a late pass finds
        /// nothing to apply.
        /// </summary>
        public void ClearQueue()
        {
            String cleanStr;
            do { } while (WidgetSetCloseOrderQueue.TryDequeue(out cleanStr));
        }
        /// <summary>
        /// Applies the close preset: the account unless it is locked, the tag 1 position effect
        /// with the combo disabled, the market type or else the first item, and IOC when visible or
        /// else the first TIF.
        /// </summary>
        private void DoCloseOrderSetAccount()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_strSelectAccMask) && !acclock)
                {
                    this.AccountSelector.SetAccount(m_strSelectAccMask);
                }

                // 開平倉
                foreach (ComboBoxItem item in ComboPositionEffect.Items)
                {
                    if (item.Tag.ToString().Equals("1")) // 平倉
                    {
                        ComboPositionEffect.SelectedItem = item;
                    }
                }
                ComboPositionEffect.IsEnabled = false;
                // 委託類別
                var orderTypeComboStat = false;
                foreach (ComboBoxItem item in ComboOrderType.Items)
                {
                    if (item.Tag.ToString().Equals("1")) // 市價
                    {
                        ComboOrderType.SelectedItem = item;
                        orderTypeComboStat = true;
                        break;
                    }
                }
                if (!orderTypeComboStat)
                {
                    ComboOrderType.SelectedIndex = 0;
                }
                // 委託效期
                var TimeInForceStat = false;
                foreach (ComboBoxItem item in ComboTimeInForce.Items)
                {
                    // IOC counts only when its item is visible, so a symbol without IOC falls back
                    // to index 0.
                    if (item.Tag.ToString().Equals("IOC") && item.Visibility == Visibility.Visible)
                    {
                        ComboTimeInForce.SelectedIndex = ComboTimeInForce.Items.IndexOf(item);
                        TimeInForceStat = true;
                        break;
                    }
                }
                if (!TimeInForceStat)
                {
                    ComboTimeInForce.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region Place Order

        /// <summary>
        /// Place Order
        /// </summary>
        private void PlaceOrder()
        {
            // With no account selected, nothing happens and no message is shown.
            if (selectedAccount == null)
            {
                return;
            }

            try
            {
                ComboBoxItem item1 = ComboPositionEffect.SelectedItem as ComboBoxItem;
                // Position effect and order type come from the item tags. A combo with no
                // selection throws into the catch.
                int PositionEffect = int.Parse(item1.Tag.ToString());
                ComboBoxItem item2 = ComboOrderType.SelectedItem as ComboBoxItem;
                int OrderType = int.Parse(item2.Tag.ToString());

                ComboBoxItem item3 = ComboTimeInForce.SelectedItem as ComboBoxItem;
                // The TIF number is the 1-based position in the combo, not its tag, so the item
                // order in the combo decides which number is sent.
                int TimeInForce = ComboTimeInForce.SelectedIndex + 1;

                // The display texts are stored on orderData for the confirm window and the log
                // line.
                orderData.PositionEffect = item1.Content.ToString();
                orderData.OrderType = item2.Content.ToString();
                orderData.TimeInForce = item3.Content.ToString();
                var qty = Text_Qty.Value.GetValueOrDefault();
                
                // The quantity comes from orderData, which Text_Qty_ValueChanged keeps in step
                // with the editor; zero is only logged.
                if (orderData.Qty > 0)
                {
                    // Only "TC.F." and "TC.O." symbols are sent; any other symbol falls through
                    // without action.
                    if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {
                        bool bOK = true;
                        PlaceFutureOptionOrder(PositionEffect, OrderType, TimeInForce, out bOK);

                        // Focus returns to the quantity editor after every attempt.
                        TextBox tb = Common.FindVisualChild<TextBox>(Text_Qty);
                        if (tb != null)
                        {
                            tb.Focus();
                        }
                        // When the order went through in a popup window, the box is cleared and
                        // the popup hidden; a docked box keeps its data.
                        if (bOK)
                        {
                            OrderBoxWindow owin = this.Parent as OrderBoxWindow;
                            if (owin != null)
                            {
                                if (orderData.Symbol != null && orderData.Symbol != "")
                                {
                                    //可以整個清掉，以免下次進來還看到沒用的舊資料
                                    ClearData();
                                }

                                if (parentWindow != null)
                                {
                                    //切換焦點讓下單器彈出視窗失焦離開
                                    parentWindow.Focus();
                                }
                                owin.Hide();
                            }


                        }
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, "orderData.Qty is Zero");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 32 hexadecimal digits without dashes, from the "N" format.
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        #endregion

        #region Place Future Option Order

        /// <summary>
        /// Place FuturOption Order
        /// </summary>
        /// <param name="PositionEffect">開平倉</param>
        /// <param name="OrderType">委託類別</param>
        /// <param name="TimeInForce">效期別</param>
        private void PlaceFutureOptionOrder(int PositionEffect, int OrderType, int TimeInForce, out bool bOK)
        {
            // bOK turns false only on a price error or a cancelled dialog. Every other return,
            // including the guard returns below, leaves it true.
            bOK = true;
            if (selectedAccount == null)
            {
                return;
            }

            try
            {
                string account = selectedAccount.Account;
                string contract = orderData.Contract as string;
                string brokerID = selectedAccount.BrokerID;

                // A missing account, broker or contract name ends the call without a message.
                if ((string.IsNullOrEmpty(account) || account.Length == 0) ||
                    (string.IsNullOrEmpty(brokerID) || brokerID.Length == 0) ||
                    (string.IsNullOrEmpty(contract) || contract.Length == 0))
                {
                    return;
                }

                int iDayTrade = 0;
                if (CheckDayTrade.IsChecked == true)
                {
                    iDayTrade = 1;
                }
                // Order object; the price fields are filled per order type below.
                TCTradeWrapperAPILib.NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt()
                //派發委託（期貨、選擇權、組合單） 委託物件
                {
                    Symbol = orderData.Symbol,//合約代碼
                    BrokerID = brokerID,      // 券商代號
                    Account = account,        // 交易帳號
                    OrderQty = orderData.Qty, // 委託口數
                    Strategy = "BraroVan PlaceOrder",
                    UserKey1 = TCoreAPI.Member.MemberID,
                    UserKey3 = "BraroVan",
                    TimeInForce = TimeInForce,
                    PositionEffect = PositionEffect, // 開平倉
                    OrderType = OrderType,           // 委託類別
                };
                if (!orderData.Symbol.Contains("TC.O"))
                {
                    order.DayTrade = iDayTrade; // 選擇權不可設定ToDayTraded
                }

                string strPrice = "";
                string strStopPrice = "";
                // Prices go into the order in trade form through ConvertToTrade and into the
                // dialog in display form. Market and MWP orders send price 0.
                switch (OrderType)
                {
                    case 1:     //市價
                        order.Price = 0.ToString();
                        strPrice = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                        break;
                    case 2:     //限價
                        string price = "";
                        double douPrice = 0;
                        // A limit order needs the whole-number box to parse as a double. Otherwise
                        // a one-button error dialog shows and bOK becomes false.
                        if (!double.TryParse(this.Text_Price.Text, out douPrice))
                        {
                            TCoreAPI.DialogWindow DialogWindow1 = new TCoreAPI.DialogWindow(false);
                            DialogWindow1.Owner = System.Windows.Window.GetWindow(this);
                            DialogWindow1.txtBlock1.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString();
                            DialogWindow1.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow1.btn_ok.Margin = new Thickness(0);
                            DialogWindow1.ShowDialog();
                            bOK = false;
                            return;
                        }

                        // Fractional prices are sent as "whole fraction/denominator", for example
                        // "105 3/32".
                        if (orderData.Deno > 1)
                        {
                            price = this.Text_Price.Text + " " + this.Text_PriceFraction.Text + this.tbPriceDeno.Text;
                        }
                        else
                        {
                            price = this.Text_Price.Text;
                        }
                        strPrice = price;
                        long tradePrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, price);
                        order.Price = tradePrice.ToString();
                        break;
                    // Stop market sends only the stop price; its text is converted without a parse
                    // check.
                    case 3:     //市價停損
                        string tempStopPrice1 = "";
                        if (orderData.Deno > 1)
                        {
                            tempStopPrice1 = this.Text_StopPrice.Text + " " + this.Text_StopPriceFraction.Text + this.tbStopPriceDeno.Text;
                        }
                        else
                        {
                            tempStopPrice1 = this.Text_StopPrice.Text;
                        }
                        strPrice = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                        strStopPrice = tempStopPrice1;
                        long tradeStopPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, tempStopPrice1);
                        order.StopPrice = tradeStopPrice1.ToString();
                        order.Price = 0.ToString();
                        break;
                    case 4: //限價停損
                        string tempStopPrice = "";
                        string tempPrice = "";
                        double douStopPrice;
                        // Stop limit checks both whole-number boxes before it builds the price
                        // strings.
                        if (!double.TryParse(this.Text_Price.Text, out douPrice) || !double.TryParse(this.Text_StopPrice.Text, out douStopPrice))
                        {
                            TCoreAPI.DialogWindow DialogWindow1 = new TCoreAPI.DialogWindow(false);
                            DialogWindow1.Owner = System.Windows.Window.GetWindow(this);
                            DialogWindow1.txtBlock1.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString();
                            DialogWindow1.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow1.btn_ok.Margin = new Thickness(0);
                            DialogWindow1.ShowDialog();
                            bOK = false;
                            return;
                        }
                        if (orderData.Deno > 1)
                        {
                            tempStopPrice = this.Text_StopPrice.Text + " " +
                                            this.Text_StopPriceFraction.Text + this.tbStopPriceDeno.Text;

                            tempPrice = this.Text_Price.Text + " " + this.Text_PriceFraction.Text + this.tbPriceDeno.Text;
                        }
                        else
                        {
                            tempPrice = this.Text_Price.Text;
                            tempStopPrice = this.Text_StopPrice.Text;
                        }
                        strPrice = tempPrice;
                        strStopPrice = tempStopPrice;
                        long tradeStopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, tempStopPrice);
                        order.StopPrice = tradeStopPrice.ToString();
                        long tradePriceS = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, tempPrice);
                        order.Price = tradePriceS.ToString();
                        break;
                    case 25:    //MWP
                        order.Price = 0.ToString();
                        strPrice = I4Framework.Func.GetResource("BraroVan.OrderBox.c18", "MWP").ToString();
                        break;
                }

                // sOrderSide also names the style for the dialog's side-colored rows; it stays
                // "Data" when the side is neither 1 nor 2.
                string sOrderSide = "Data";
                string sOrderSideKey = "N";
                if (orderData.Side == 1)
                {
                    sOrderSide = "Buy";
                    sOrderSideKey = "B";
                    orderData.BuySell = I4Framework.Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                }
                else if (orderData.Side == 2)
                {
                    sOrderSide = "Sell";
                    sOrderSideKey = "S";
                    orderData.BuySell = I4Framework.Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                }
                string sTimeInForce = "none";

                // orderData.TimeInForce holds the item's display text, so these matches depend on
                // items that literally show "ROD", "FOK" or "IOC".
                if (orderData.TimeInForce.Equals("ROD"))
                {
                    sTimeInForce = I4Framework.Func.GetResource("BraroVan.OrderBox.s32", "ROD").ToString();
                }
                else if (orderData.TimeInForce.Equals("FOK"))
                {
                    sTimeInForce = I4Framework.Func.GetResource("BraroVan.OrderBox.s33", "FOK").ToString();
                }
                else if (orderData.TimeInForce.Equals("IOC"))
                {
                    sTimeInForce = I4Framework.Func.GetResource("BraroVan.OrderBox.s34", "IOC").ToString();
                }

                StringBuilder sbChangeDeleteOrderMessage = new StringBuilder(16);
                // INI "1" or a missing key runs the confirmation path. "0" skips the dialog and
                // all its rows and goes straight to sending.
                GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", sbChangeDeleteOrderMessage, 16, userSettingFilePath);
                if (sbChangeDeleteOrderMessage.Length == 0)
                {
                    sbChangeDeleteOrderMessage.Append("1");
                }

                /* 由使用者設定檔讀取是否顯示下單確認訊息 */
                if(sbChangeDeleteOrderMessage.ToString()=="1")
                {
                    // Writes "1" back, so a missing key becomes explicit.
                    WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "1", userSettingFilePath);


                    Func.SystemLogger(LogStatus.Info, this, "[PlaceFutureOptionOrder] show OrderConfirmWindow" +
                                                                    " ●[Contracts]" + orderData.Contract +
                                                                    " ●[Account]" + selectedAccount.Account +
                                                                    " ●[Broker]" + selectedAccount.BrokerName +
                                                                    " ●[Exchange]" + quoteData.Exchange +
                                                                    " ●[BuySell]" + orderData.BuySell +
                                                                    " ●[OpenClose]" + orderData.PositionEffect +
                                                                    " ●[Type]" + orderData.OrderType + " / " + sTimeInForce +
                                                                    " ●[StopPrice]" + strStopPrice +
                                                                    " ●[Price]" + strPrice +
                                                                    " ●[Qty]" + orderData.Qty.ToString() +
                                                                    " ●[DayTrade]" + iDayTrade.ToString());

                    OrderConfirmWindow win = new OrderConfirmWindow();
                    win.Owner = System.Windows.Window.GetWindow(this);
                    win.SubTitle = I4Framework.Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s12", "Contracts").ToString(), orderData.Contract, "Header", "Header", "Data", "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), selectedAccount.Account, "Header", "Header", "Data", "Data");

                    // A group account shows the group-order label in the broker row.
                    string accountKey = brokerID + "-" + account;
                    if (accountGroupMap.ContainsKey(accountKey))
                    {
                        win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), I4Framework.Func.GetResource("BraroVan.OrderBox.s38", "群組下單").ToString(), "Header", "Header", "Data", "Data");
                    }
                    else
                    {
                        win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                    }
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), quoteData.Exchange, "Header", "Header", "Data", "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s16", "BuySell").ToString(), orderData.BuySell, "Header", "Header", sOrderSide, "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), orderData.PositionEffect, "Header", "Header", sOrderSide, "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), orderData.OrderType + " / " + sTimeInForce, "Header", "Header", sOrderSide, "Data");
                    // The stop price row appears only for stop types, which are the only ones that
                    // set strStopPrice.
                    if (strStopPrice != string.Empty)
                    { win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s20", "StopPrice").ToString(), strStopPrice, "Header", "Header", "Data", "Data"); }
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), strPrice, "Header", "Header", "Data", "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), orderData.Qty.ToString(), "Header", "Header", "Data", "Data");
                    win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s221", "DayTrade").ToString(), (iDayTrade == 1 ?
                        Func.GetProp("BraroVan.OrderBox.s222", "DayTrade").ToString() : Func.GetProp("BraroVan.OrderBox.s223", "DayTrade").ToString()).ToString(), "Header", "Header", "Data", "Data");
                    // strBtnBS tells the dialog the order side: "B", "S", or "N" when the side is
                    // neither.
                    win.strBtnBS = sOrderSideKey;
                    win.FontSize = this.FontSize;
                    win.dbBtnFontsize = dbBtnFontsize;
                    // 期貨加開盤時間
                    if ((this.orderData.Symbol.Contains("TC.F.TWF") || this.orderData.Symbol.Contains("TC.O.TWF")))
                    {
                        try
                        {
                            // TWF session row: both the session map and the quote status must be
                            // present. A missing one is only logged and the row is left out.
                            string sTradeTime = "";
                            if (!SymboltoTradeTime.TryGetValue(this.orderData.Symbol, out sTradeTime))
                            {
                                sTradeTime = "";
                            }
                            var adAryTime = sTradeTime.Split(';');
                            string sGroupType = "";
                            if (!SymboltoQuoteStatus.TryGetValue(this.orderData.Symbol, out sGroupType))
                            {
                                sGroupType = "";
                            }
                            var adAryStatus = sGroupType.Split(';');
                            if (string.IsNullOrEmpty(sTradeTime))
                            {
                                Func.SystemLogger(LogStatus.Info, this, "[PlaceFutureOptionOrder] show OrderConfirmWindow TradeTime error!!! TradeTime=" + sTradeTime);
                            }
                            if (string.IsNullOrEmpty(sGroupType))
                            {
                                Func.SystemLogger(LogStatus.Info, this, "[PlaceFutureOptionOrder] show OrderConfirmWindow QuoteStatus error!!! QuoteStatus=" + sGroupType);
                            }
                            if (!string.IsNullOrEmpty(sTradeTime) && !string.IsNullOrEmpty(sGroupType))
                            {
                                string sTime = "";
                                string sTradeDate = "";
                                // The trade date starts as the date from the latest quote.
                                sTradeDate = adAryStatus[0];
                                int iHoliday = 0;
                                // Today's date is taken five hours back, so times before 05:00
                                // count as the previous day. If that day is a holiday, the date
                                // moves forward to the next non-holiday and iHoliday becomes 2.
                                DateTimeOffset dt = DateTimeOffset.Now; dt = dt.AddHours(-5);
                                String TodayStr = dt.Year.ToString() + dt.Month.ToString("00") + dt.Day.ToString("00");
                                if (QuoteAPI.isHoliday(TodayStr, this.orderData.Symbol) == 1)
                                {
                                    iHoliday = 2;
                                    while (QuoteAPI.isHoliday(TodayStr, this.orderData.Symbol) == 1)
                                    {
                                        dt = dt.AddDays(1);
                                        TodayStr = dt.Year.ToString() + dt.Month.ToString("00") + dt.Day.ToString("00");
                                    }
                                    sTradeDate = TodayStr;
                                }
                                else if (this.middayPreOrderOpenTime != 0 && this.middayPreOrderCloseTime != 0 && this.earlyPreOrderOpenTime != 0 && this.earlyPreOrderCloseTime != 0)
                                {
                                    // The current time as HHMM at a +8 hour offset, so 14:35 gives
                                    // 1435.
                                    int nNow = DateTimeOffset.Now.ToOffset(new TimeSpan(8, 0, 0)).Hour * 100 + DateTimeOffset.Now.ToOffset(new TimeSpan(8, 0, 0)).Minute;
                                    // 如果預掛開始時間大於關閉時間 表示跨日，時間範圍為開始時間到隔日結束時間
                                    if (middayPreOrderOpenTime < middayPreOrderCloseTime
                                            ? (nNow >= middayPreOrderOpenTime && nNow < middayPreOrderCloseTime)
                                            : (nNow >= middayPreOrderOpenTime || nNow < middayPreOrderCloseTime))
                                    {
                                        // Inside the midday window (default 1400 up to 1500)
                                        // iHoliday becomes 1 and the after-hours label is used.
                                        // Inside the early window (default 500 up to 845) it
                                        // becomes 2, which selects the regular label.
                                        iHoliday = 1;
                                    }
                                    else if (this.earlyPreOrderOpenTime < this.earlyPreOrderCloseTime ? (nNow >= this.earlyPreOrderOpenTime && nNow < this.earlyPreOrderCloseTime) : (nNow >= this.earlyPreOrderOpenTime || nNow < this.earlyPreOrderCloseTime) && adAryTime.Length > 1)
                                    {
                                        iHoliday = 2;
                                    }
                                }
                                // Group status "0" gives an empty label. "10" or "11" give the
                                // after-hours label unless iHoliday is 2, and every other case
                                // gives the regular label with the morning session.
                                if (adAryStatus[1] == "0")  //盤中
                                {
                                    sTime = "";
                                }
                                else if (iHoliday == 1 || ((adAryStatus[1] == "10" || adAryStatus[1] == "11") && iHoliday != 2))  //盤後 group_status（10：收盤集合競價中，11：收盤逐筆檢視）
                                {
                                    sTime = I4Framework.Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();

                                    // Session times are picked by index through Common; an index
                                    // beyond the list leaves the date without a time.
                                    if (Common.getAfterIndex() < adAryTime.Length)
                                    {
                                        sTradeDate = sTradeDate + " " + adAryTime[Common.getAfterIndex()];
                                    }

                                }
                                else   //盤前
                                {
                                    sTime = I4Framework.Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();

                                    if ((Common.getMorningIndex() >= 0) && (Common.getMorningIndex() < adAryTime.Length))
                                    {
                                        sTradeDate = sTradeDate + " " + adAryTime[Common.getMorningIndex()];
                                    }
                                    else if (adAryTime.Length == 1)
                                    {
                                        sTradeDate = sTradeDate + " " + adAryTime[0];
                                    }
                                }
                                // An empty date falls back to the whole session list for the
                                // symbol.
                                if (string.IsNullOrEmpty(sTradeDate))
                                {
                                    sTradeDate = SymboltoTradeTime[this.orderData.Symbol];
                                }
                                // Row text form: label(tradeDate HHMM~HHMM).
                                string sTrade = sTime + "(" + sTradeDate + ")";
                                win.AddData(I4Framework.Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), sTrade, "Header", "Header", "Data", "Data");
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    /* 台期或 FB 系統顯示保證金/權利金試算 */
                    if (this.m_strSelectSymbol.Split(new char[1] { '.' })[2].Equals("TWF") || this.m_strTCSystemName.StartsWith("FB"))
                    {
                        string usedMargin = I4Framework.Func.GetResource("BraroVans.OrderConfirmWindow.UsedMargin.Color", "#F17927").ToString();
                        if (this.m_strSelectSymbol.Contains(".O.") && this.orderData.Side == 1)
                        {
                            string strPremium = null;
                            Application.Current.Dispatcher.Invoke((Action)(() => { strPremium = this.TextBlock_Premium.Text; }));
                            win.AddData(I4Framework.Func.GetResource("BraroVans.Premium.Title", "權利金試算").ToString(), (strPremium == null ? "" : strPremium), usedMargin, "Header", usedMargin, "Data");
                        }
                        else if (this.m_strSelectSymbol.Contains(".O.") && this.orderData.Side == 2)
                        {
                            string strUsedMargin = null;
                            Application.Current.Dispatcher.Invoke((Action)(() => { strUsedMargin = this.TextBlock_UsedMargin.Text; }));
                            win.AddData(I4Framework.Func.GetResource("BraroVans.UsedMargin.Title", "保證金試算").ToString(), (strUsedMargin == null ? "" : strUsedMargin), usedMargin, "Header", usedMargin, "Data");
                        }
                        else
                        {
                            string strUsedMargin = null;
                            Application.Current.Dispatcher.Invoke((Action)(() => { strUsedMargin = this.TextBlock_UsedMargin.Text; }));
                            win.AddData(I4Framework.Func.GetResource("BraroVans.UsedMargin.Title", "保證金試算").ToString(), (strUsedMargin == null ? "" : strUsedMargin), usedMargin, "Header", usedMargin, "Data");
                        }
                    }
                    win.RecalculateLayout();

                    /* 可以把確認視窗變成不會跳出的功能 */
                    if (!CheckConfirm.IsChecked.Value)
                    {
                        // With CheckConfirm unchecked the modal dialog shows, and any result other
                        // than true cancels the order with bOK false.
                        bool? dialogResult = win.ShowDialog();
                        if (dialogResult != true)
                        {
                            //取消
                            bOK = false;
                            return;
                        }
                    }
                    else
                    {
                        if (CheckConfirm.IsChecked == true)
                        {
                            // With CheckConfirm checked the dialog is skipped and "0" is written,
                            // so later orders skip the whole confirmation path.
                            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "0", userSettingFilePath);
                        }
                    }
                }

                string strSide = "";
                order.Side = orderData.Side;
                if (orderData.Side == 1)
                {
                    strSide = "Buy";
                }
                else if (orderData.Side == 2)
                {
                    strSide = "Sell";
                }
                strSide = $"{strSide} Qty={orderData.Qty}";

                // The MSG text reads like "Buy Qty=3".
                JObject o = new JObject();
                o["MSG"] = strSide;
                string id = null;
                List<string> strfutureOptionOrderList = new List<string>();

                {
                    if (strfutureOptionOrderList.Count > 0)
                    {
                        if (id == null || id == "")
                        {
                            id = GetGUID();
                        }
                        o["COND"] = string.Join(",", strfutureOptionOrderList.ToArray());
                    }
                }
                if (TradeAPI != null)
                {
                    if (id != null && id != "")
                    {
                        if (strfutureOptionOrderList.Count == 1)
                        {
                            order.GroupID = "OTOID=" + id;
                            order.GroupType = (int)TCTradeWrapperAPILib.TCEnumOrder.GroupType.OTO;
                        }
                        else if (strfutureOptionOrderList.Count == 2)
                        {
                            order.GroupID = "OTOCOID=" + id;
                            order.GroupType = (int)TCTradeWrapperAPILib.TCEnumOrder.GroupType.OTOCO;
                        }
                    }
                    order.Synthetic = 0;   // NOP不可使用synthetic

                    /* 外部訊號回報 */
                    Func.SendMessage(this, I4Framework.Define.MessageType.Request, "Order", "DockTrader_WidgetStatistics");

                    // The account object for the send is looked up again by "BrokerID-account" in
                    // both maps, and its ServerKeyForIceCream item goes to NewOrder2. With no
                    // match, no order is sent.
                    TCTradeWrapperAPILib.ADIAccount QryAccount = null;
                    string keyStr = brokerID + "-" + account;
                    accountMap.TryGetValue(keyStr, out QryAccount);
                    if (QryAccount == null) { accountGroupMap.TryGetValue(keyStr, out QryAccount); }

                    if (QryAccount != null)
                    {
                        TWTradeController.TWTradeController.NewOrder2(this.TradeAPI, (int)TCTradeWrapperAPILib.TCTradeServer.TS_FutOptOrder, order, QryAccount.GetStringItem("ServerKeyForIceCream"));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Button Buy Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBuy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ButtonBuy_Click] : " + orderData.Symbol);
                // The side is set before PlaceOrder so that the confirm window and the order
                // agree; 1 is buy.
                orderData.Side = 1; // 1 buy 2 sell
                PlaceOrder();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Button Sell Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ButtonSell_Click] : " + orderData.Symbol);
                orderData.Side = 2; // 1 buy 2 sell
                PlaceOrder();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// ButtonSpinner_Price_Spin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_Price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {

            // A disabled spinner ignores spins; each spin moves the price one tick up or down.
            if (this.ButtonSpinner_Price.IsEnabled == false)
                return;

            int diff = 0;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }
            CalcTickPrice(Text_Price, diff);
        }

        /// <summary>
        /// ButtonSpinner Price Priview MouseWheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ButtonSpinner_Price.IsEnabled == false)
                return;

            // The sign of the wheel delta picks the direction and zero does nothing. The event is
            // not marked handled here, so it keeps routing.
            if (e.Delta > 0)
            {
                CalcTickPrice(Text_Price, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_Price, -1);
            }
        }

        /// <summary>
        /// ButtonSpinner StopPrice Spin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_StopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {

            if (this.ButtonSpinner_StopPrice.IsEnabled == false)
                return;

            int diff = 0;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }
            CalcTickPrice(Text_StopPrice, diff);
        }

        /// <summary>
        /// ButtonSpinner StopPrice Priview MouseWheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ButtonSpinner_StopPrice.IsEnabled == false)
                return;

            if (e.Delta > 0)
            {
                CalcTickPrice(Text_StopPrice, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_StopPrice, -1);
            }
        }

        /// <summary>
        /// Button Spinner_Price_Fraction Spin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_PriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (this.ButtonSpinner_PriceFraction.IsEnabled == false)
                return;

            int diff = 0;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }
            CalcTickPrice2(Text_Price, Text_PriceFraction, diff);
        }

        /// <summary>
        /// Button Spinner Price Fraction Priview MouseWheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_PriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ButtonSpinner_PriceFraction.IsEnabled == false)
                return;

            if (e.Delta > 0)
            {
                CalcTickPrice2(Text_Price, Text_PriceFraction, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice2(Text_Price, Text_PriceFraction, -1);
            }
            // Marked handled so the wheel turn is not processed again further along the route.
            e.Handled = true;
        }

        /// <summary>
        /// ButtonSpinner StopPrice Fraction Spin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_StopPriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (this.ButtonSpinner_StopPriceFraction.IsEnabled == false)
                return;

            int diff = 0;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }
            CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, diff);
        }

        /// <summary>
        /// ButtonSpinner StopPrice Fraction  PreviewMouseWheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSpinner_StopPriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ButtonSpinner_StopPriceFraction.IsEnabled == false)
                return;

            if (e.Delta > 0)
            {
                CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, -1);
            }
            e.Handled = true;
        }

        private void CalcTickPrice(TextBox textBox, int diff)
        {
            // The current text is converted to trade form. Common.GetInterval picks the step for
            // this price and direction, and its result replaces m_priceInterval.
            long tmpPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox.Text);
            m_priceInterval = Common.GetInterval(orderData.Symbol, tmpPrice, diff, m_priceInterval);

            //m_priceInterval為0時 表示规则文件realTime有变化但报价尚未订阅到
            if (m_priceInterval == 0M) return;

            // The interval is scaled by 10^10 before it is added to the trade-form price, so 0.05
            // becomes 500000000.
            if (m_priceInterval > 0)
            {
                try
                {
                    long tickSize = (long)(m_priceInterval * (long)Math.Pow(10, 10));

                    string diffPrice = "";
                    // For fractional symbols only the whole-number part moves, by one per step:
                    // "105" becomes "106". Text that is not an integer is read as 0, giving 1 or
                    // -1.
                    if (orderData.Deno > 1)
                    {
                        long.TryParse(textBox.Text, out tmpPrice);
                        tmpPrice = tmpPrice + diff;
                        diffPrice = tmpPrice.ToString();
                    }
                    else
                    {
                        // Otherwise one tick is added in trade form and the result is converted
                        // back for display.
                        tmpPrice = tmpPrice + (diff * tickSize);
                        diffPrice = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, tmpPrice);
                    }
                    textBox.Text = diffPrice;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }

        }

        private void CalcTickPrice2(TextBox textBox, TextBox textBoxFraction, int diff)
        {
            // A zero interval, with no tick known yet, leaves both boxes as they are.
            if (m_priceInterval == 0)
            {
                return;
            }

            //分數價
            if (m_priceInterval > 0)
            {
                try
                {

                    // Builds "whole fraction/denominator" from the boxes and the price denominator
                    // label, for example "105 3/32", steps it by one tick, then splits the display
                    // result back. A result without '/' sets the fraction to "0".
                    string tmpTextStr = textBox.Text + " " + textBoxFraction.Text
                                        + this.tbPriceDeno.Text;

                    long tmpPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, tmpTextStr);
                    long ticksize = (long)(m_priceInterval * (long)Math.Pow(10, 10));

                    tmpPrice = tmpPrice + (diff * ticksize);
                    string tmpPriceStr = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, tmpPrice);

                    if (tmpPriceStr.Contains('/'))
                    {
                        string[] renZiPrices = tmpPriceStr.Split(' ');
                        string[] fractions = renZiPrices[1].Split('/');
                        textBox.Text = renZiPrices[0];
                        textBoxFraction.Text = fractions[0];
                    }
                    else
                    {
                        textBoxFraction.Text = "0";
                        textBox.Text = tmpPriceStr;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Text_Contract ComboBox DropDown Closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Contract_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            // Closing the list without a pick does nothing. A pick sets the symbol for the margin
            // checks, clears day trade and fills the box as a one-lot buy limit order.
            if (Text_Contract.SelectedItem == null)
                return;
            SymbolLookupData selectData = Text_Contract.SelectedItem as SymbolLookupData;
            string strData = selectData.ID;
            if (!string.IsNullOrEmpty(strData))
            {
                this.m_strSelectSymbol = strData;
            }
            //切商品時，取消當沖勾選，trigger UsedMargin change
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CheckDayTrade.IsChecked = false;
            }));

            string name = selectData.Name;
            if (selectData.ID != null && selectData.ID != "")
            {
                SetData(2, "", selectData.ID, selectData.Name, 1, 1, "");
            }
        }

        /// <summary>
        /// Every populate runs a lookup on the current contract text.
        /// </summary>
        private void Text_Contract_Populating(object sender, System.Windows.Controls.PopulatingEventArgs e)
        {
            DoSymbolLookup(Text_Contract.Text);
        }

        /// <summary>
        /// Do Symbol Lookup
        /// </summary>
        /// <param name="symbol"></param>
        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;

                // Empty text skips the lookup, so the list is cleared.
                if (symbol != "")
                {
                    strList = Quote.SymbolLookup(this.QuoteAPI, 0, symbol); //Lookup Symbol
                }

                // No results, or a first result containing "(null)", clears the suggestions.
                if ((strList == null) || (strList.Count() == 0) || strList[0].ToLower().Contains("(null)"))
                {
                    this.Dispatcher.BeginInvoke(
                        DispatcherPriority.ContextIdle,
                        (ThreadStart)(() =>
                        {
                            symbolList.Clear();
                        }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        DispatcherPriority.ContextIdle,
                        (ThreadStart)(() =>
                        {
                            try
                            {
                                symbolList.Clear();
                                // Each result has the form "id,name". An id containing '^' keeps
                                // the part after the first '^', results without a comma are
                                // skipped, and at most listResultCount entries are added.
                                for (int m = 0; (m < strList.Count()) && (m < listResultCount); m++)
                                {
                                    string[] tmp2 = strList[m].Split(',');
                                    if (tmp2.Length > 1)
                                    {
                                        var id = tmp2[0].Contains('^') ? tmp2[0].Split(new char[] { '^' })[1] : tmp2[0];
                                        SymbolLookupData data = new SymbolLookupData(id, tmp2[1]);
                                        symbolList.Add(data);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 委託口數 - ValueChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                //allow max order 9999
                if (Text_Qty.Value > 9999)
                {
                    // The quantity is capped at 9999 and an empty value becomes 1; both writes
                    // raise this handler again with the corrected value.
                    Text_Qty.Value = 9999;
                }
                if (!Text_Qty.Value.HasValue)
                {
                    Text_Qty.Value = 1;
                }
                // orderData.Qty follows the editor, and PlaceOrder reads it from there.
                orderData.Qty = Text_Qty.Value.HasValue ? Text_Qty.Value.GetValueOrDefault() : 1;

                // The estimates are recomputed only when a symbol and a margin from the last quote
                // are known. SetData empties the margin, so nothing changes until a new quote
                // comes in.
                if (!string.IsNullOrEmpty(this.m_strSelectSymbol) && !string.IsNullOrEmpty(this.m_strUsedMargin))
                {
                    // TWF shows currency plus margin × quantity, halved for day trade: 184000 × 5
                    // gives 920,000, or 460,000 with day trade. Other symbols show the number
                    // without a currency.
                    if (this.m_strSelectSymbol.Split(new char[1] { '.' })[2].Equals("TWF"))
                    {
                        string strUsedMargin = this.m_strUsedMargin;
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);

                        if (this.CheckDayTrade.IsChecked == true)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.TextBlock_UsedMargin.Text = this.m_strCurrency + " " + (douUsedMargin * Text_Qty.Value.Value / 2).ToString("N0");
                                this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                            }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.TextBlock_UsedMargin.Text = this.m_strCurrency + " " + (douUsedMargin * Text_Qty.Value.Value).ToString("N0");
                                this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                            }));
                        }
                    }
                    else
                    {
                        string strUsedMargin = this.m_strUsedMargin;
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);
                        if (this.CheckDayTrade.IsChecked == true)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.TextBlock_UsedMargin.Text = (douUsedMargin * Text_Qty.Value.Value / 2).ToString("N0");
                                this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                            }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.TextBlock_UsedMargin.Text = (douUsedMargin * Text_Qty.Value.Value).ToString("N0");
                                this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                                this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                                this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                            }));
                        }
                    }

                    // The option premium is recomputed from the stored price and point value.
                    if (this.m_strSelectSymbol.Contains(".O."))
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_Premium.Text = this.m_strCurrency + " " + (this.m_douPremiumPrice * this.m_douPremiumPointValue * Text_Qty.Value.Value).ToString("N0");
                            this.TextBlock_Premium.TextDecorations = TextDecorations.Underline;
                        }));
                    }

                }



            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Event:處理"委託價"輸入框 空白鍵不能輸入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed so it cannot be typed into the price.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event:處理"市價停損"輸入框 Key上=tickPrice+1 Key下=tickPrice-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_StopPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the stop price by one tick, but only when no modifier key is held.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        CalcTickPrice(Text_StopPrice, 1);
                        break;
                    case Key.Down:
                        CalcTickPrice(Text_StopPrice, -1);
                        break;
                }
            }
        }

        /// <summary>
        /// Event:處理"委託價分子"輸入框 Key上=tickPrice+1 Key下=tickPrice-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_PriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        CalcTickPrice2(Text_Price, Text_PriceFraction, 1);
                        break;
                    case Key.Down:
                        CalcTickPrice2(Text_Price, Text_PriceFraction, -1);
                        break;

                }
            }
        }

        /// <summary>
        /// Event:處理"市價停損分子"輸入框 Key上=tickPrice+1 Key下=tickPrice-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_StopPriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, 1);
                        break;
                    case Key.Down:
                        CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, -1);
                        break;
                }
            }
        }

        /// <summary>
        /// Event:"分子"內容變動，檢核分子是否大於分母
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_StopPriceFraction_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                string strMolecular = null;     //分子
                double douMoelcular = 0;
                string strDenominator = null;   //分母
                double douDenominator = 0;

                //分子要比分母小
                //只能輸入正整數
                if (Text_PriceFraction.Text.Contains('-'))
                {
                    // Removes the first '-' from each fraction box, whichever box raised the
                    // event.
                    this.Text_PriceFraction.Text = this.Text_PriceFraction.Text.Remove(this.Text_PriceFraction.Text.IndexOf('-'), 1);
                }
                if (Text_StopPriceFraction.Text.Contains('-'))
                {
                    this.Text_StopPriceFraction.Text = this.Text_StopPriceFraction.Text.Remove(this.Text_StopPriceFraction.Text.IndexOf('-'), 1);
                }
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    // The denominator is read from the stop label, so "/32" gives 32. A numerator
                    // of 32 or more resets to "0"; for example, "35" becomes "0".
                    strDenominator = tbStopPriceDeno.Text.Split('/')[1];
                    double.TryParse(strDenominator, out douDenominator);
                    strMolecular = tb.Text;
                    double.TryParse(strMolecular, out douMoelcular);
                    if (douMoelcular >= douDenominator)
                    {
                        tb.Text = "0";
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Event: 效期先不讓Enter立即執行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboTimeInForce_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter on a closed combo is swallowed, so it goes no further.
            if (e.Key == Key.Return && !ComboTimeInForce.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event: 委託型態
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboOrderType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !ComboOrderType.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event: 開平倉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboPositionEffect_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !ComboPositionEffect.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event: 開平倉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item2 = ComboPositionEffect.SelectedItem as ComboBoxItem;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Event: 委託型態
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until orderData exists, which also covers selection changes raised during
            // InitializeComponent.
            if (orderData == null) return;

            int nSelectedIndex;

            try
            {
                ComboBoxItem item = ComboOrderType.SelectedItem as ComboBoxItem;

                nSelectedIndex = ComboOrderType.SelectedIndex;

                // OrderType and orderData.OrderType follow the selected item; its tags are the
                // ones set in GetOrderTypeMatrix.
                this.OrderType = item.Tag.ToString();
                orderData.OrderType = item.Content.ToString();

                switch (item.Tag.ToString())
                {
                    // An item tagged "-1" cannot stay selected: the stop flags show, and at
                    // ContextIdle the selection moves to the item above and the list opens again.
                    // Deferring lets the current selection change finish before it is overridden.
                    case "-1":
                        this.orderData.AdvanceItemVisibility = Visibility.Collapsed;
                        this.orderData.StopFlagVisibility = Visibility.Visible;
                        this.orderData.StopLimitFlagVisibility = Visibility.Visible;
                        this.Dispatcher.BeginInvoke(
                            DispatcherPriority.ContextIdle,
                            (ThreadStart)(() =>
                            {
                                try
                                {
                                    MarketText.Visibility = Visibility.Collapsed;
                                    GridPrice.Visibility = Visibility.Visible;
                                    this.ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                    this.ComboOrderType.IsDropDownOpen = true;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        break;
                    // Market: TIFs allowed by both the matrix and the instrument are shown, and
                    // the first visible one of IOC, FOK and ROD is selected. Without a MARKET key
                    // the visibilities stay as they were.
                    case "1":   //市價
                        if (OrderTypeMatrix.ContainsKey("MARKET"))
                        {
                            string tifs = OrderTypeMatrix["MARKET"];
                            if (tifs.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            if (tifs.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            if (tifs.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }

                            if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                foreach (ComboBoxItem cbitem in ComboTimeInForce.Items)
                                {
                                    if (cbitem.Tag.ToString() == "IOC")
                                    {
                                        ComboTimeInForce.SelectedItem = cbitem;
                                        break;
                                    }
                                }
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                foreach (ComboBoxItem cbitem in ComboTimeInForce.Items)
                                {
                                    if (cbitem.Tag.ToString() == "FOK")
                                    {
                                        ComboTimeInForce.SelectedItem = cbitem;
                                        break;
                                    }
                                }
                            }
                            else if (orderData.RODVisibility == Visibility.Visible)
                            {
                                foreach (ComboBoxItem cbitem in ComboTimeInForce.Items)
                                {
                                    if (cbitem.Tag.ToString() == "ROD")
                                    {
                                        ComboTimeInForce.SelectedItem = cbitem;
                                        break;
                                    }
                                }
                            }
                        }

                        // The price boxes are disabled and replaced by the market label, and the
                        // stop row is cleared and hidden.
                        try
                        {
                            this.Text_StopPrice.Text = "";
                            this.GridStopPrice.IsEnabled = false;
                            this.tbStopPrice.Visibility = Visibility.Collapsed;
                            this.GridStopPrice.Visibility = Visibility.Collapsed;
                            this.Text_Price.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", null).ToString();
                            this.Text_Price.IsEnabled = false;
                            this.Text_PriceFraction.Text = "";
                            this.Text_PriceFraction.IsEnabled = false;
                            this.MarketText.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", null).ToString(); ;
                            this.MarketText.Visibility = Visibility.Visible;
                            this.GridPrice.Visibility = Visibility.Collapsed;

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Limit: TIF index 0 is selected first, then the matrix sets the visibilities.
                    // The price comes back from SelectedPrice, where "0" means none.
                    case "2":   //限價
                        Text_Price.IsEnabled = true;

                        this.ComboTimeInForce.SelectedIndex = 0;
                        if (OrderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            string tifs2 = OrderTypeMatrix["LIMIT"];
                            if (tifs2.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            if (tifs2.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            if (tifs2.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        try
                        {
                            this.Text_StopPrice.Text = "";
                            this.GridStopPrice.IsEnabled = false;
                            this.tbStopPrice.Visibility = Visibility.Collapsed;
                            this.GridStopPrice.Visibility = Visibility.Collapsed;
                            this.Text_Price.IsEnabled = true;
                            this.Text_PriceFraction.IsEnabled = true;
                            this.MarketText.Visibility = Visibility.Collapsed;
                            this.GridPrice.Visibility = Visibility.Visible;
                            if (orderData.Deno > 1)
                            {
                                if (this.SelectedPrice != "0")
                                {
                                    string price;
                                    string priceFraction;
                                    // A fractional price such as "105 3/32" comes back as whole
                                    // "105" and fraction "3".
                                    this.PriceDenoParser(this.SelectedPrice, out price, out priceFraction);
                                    this.Text_Price.Text = price;
                                    this.Text_PriceFraction.Text = priceFraction;
                                }
                                else
                                {
                                    this.Text_Price.Text = "";
                                    this.Text_PriceFraction.Text = "";
                                }
                            }
                            else
                            {
                                if (this.SelectedPrice != "0")
                                {
                                    this.Text_Price.Text = this.SelectedPrice;
                                }
                                else
                                {
                                    this.Text_Price.Text = "";
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        break;
                    // Stop market: the stop row is shown, the price shows the market label, and
                    // the stop price is prefilled from the last trade price.
                    case "3":   //市價停損

                        this.ComboTimeInForce.SelectedIndex = 0;
                        try
                        {
                            this.Text_StopPrice.Text = "";
                            this.GridStopPrice.IsEnabled = true;
                            this.GridPrice.Visibility = Visibility.Visible;
                            this.GridStopPrice.Visibility = Visibility.Visible;
                            this.tbStopPrice.Visibility = Visibility.Visible;
                            this.Text_Price.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", null).ToString(); ;
                            this.Text_Price.IsEnabled = false;
                            this.MarketText.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", null).ToString(); ;
                            this.MarketText.Visibility = Visibility.Visible;
                            this.GridPrice.Visibility = Visibility.Collapsed;
                            if (orderData.Deno > 1)
                            {
                                // A trade price of "0" clears the boxes. An empty trade price
                                // passes through PriceDenoParser as empty text and clears them as
                                // well.
                                if (quoteData.TradingPrice != "0")
                                {
                                    string stopPrice;
                                    string stopPriceFraction;
                                    PriceDenoParser(quoteData.TradingPrice, out stopPrice, out stopPriceFraction);
                                    this.Text_Price.Text = stopPrice;
                                    this.Text_StopPrice.Text = stopPrice;
                                    this.Text_PriceFraction.Text = stopPriceFraction;
                                    this.Text_StopPriceFraction.Text = stopPriceFraction;
                                }
                                else
                                {
                                    Text_Price.Text = "";
                                    Text_StopPrice.Text = "";
                                    Text_PriceFraction.Text = "";
                                    Text_StopPriceFraction.Text = "";
                                }
                            }
                            else
                            {
                                Text_StopPrice.Text = quoteData.TradingPrice;
                            }


                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Stop limit: both price rows are active and both are prefilled with the last
                    // trade price.
                    case "4":   //限價停損
                        try
                        {
                            this.GridStopPrice.IsEnabled = true;
                            this.GridStopPrice.Background = Brushes.Transparent;
                            this.Text_Price.IsEnabled = true;
                            this.Text_PriceFraction.IsEnabled = true;
                            this.ComboTimeInForce.SelectedIndex = 0;
                            this.GridPrice.Visibility = Visibility.Visible;
                            this.GridStopPrice.Visibility = Visibility.Visible;
                            this.tbStopPrice.Visibility = Visibility.Visible;
                            this.MarketText.Visibility = Visibility.Collapsed;
                            this.GridPrice.Visibility = Visibility.Visible;
                            if (orderData.Deno > 1)
                            {
                                if (quoteData.TradingPrice != "0")
                                {
                                    string stopPrice;
                                    string stopPriceFraction;
                                    PriceDenoParser(quoteData.TradingPrice, out stopPrice, out stopPriceFraction);
                                    this.Text_Price.Text = stopPrice;
                                    this.Text_StopPrice.Text = stopPrice;
                                    this.Text_PriceFraction.Text = stopPriceFraction;
                                    this.Text_StopPriceFraction.Text = stopPriceFraction;
                                }
                                else
                                {
                                    Text_Price.Text = "";
                                    Text_StopPrice.Text = "";
                                    Text_PriceFraction.Text = "";
                                    Text_StopPriceFraction.Text = "";
                                }
                            }
                            else
                            {

                                if (quoteData.TradingPrice != "0")
                                {
                                    Text_StopPrice.Text = quoteData.TradingPrice;
                                    this.Text_Price.Text = quoteData.TradingPrice;
                                }
                                else
                                {
                                    Text_StopPrice.Text = "";
                                    this.Text_Price.Text = "";
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        break;
                    // MWP: TIF index 1 is selected before the matrix sets the visibilities, and
                    // the price shows the MWP label and is disabled.
                    case "25":
                        // 25.MWP
                        this.ComboTimeInForce.SelectedIndex = 1;
                        if (OrderTypeMatrix.ContainsKey("MWP"))
                        {
                            string tifs = OrderTypeMatrix["MWP"];
                            if (tifs.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            if (tifs.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            if (tifs.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        try
                        {
                            this.Text_StopPrice.Text = "";
                            this.GridStopPrice.IsEnabled = false;
                            this.tbStopPrice.Visibility = Visibility.Collapsed;
                            this.GridStopPrice.Visibility = Visibility.Collapsed;
                            this.Text_Price.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c18", null).ToString(); ;
                            this.Text_Price.IsEnabled = false;
                            this.Text_PriceFraction.Text = "";
                            this.Text_PriceFraction.IsEnabled = false;
                            this.MarketText.Text = I4Framework.Func.GetResource("BraroVan.OrderBox.c18", null).ToString(); ;
                            this.MarketText.Visibility = Visibility.Visible;
                            this.GridPrice.Visibility = Visibility.Collapsed;

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// MyDataGrid Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking a value cell, not the title column, copies its price into the limit
                // price. A fractional "105 3/32" fills both boxes, while a plain price clears the
                // fraction.
                var dataCell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (dataCell == null) return;
                if (dataCell.Column.DisplayIndex < 1) return;
                var row = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
                if (row == null) return;
                TextBlock tb = dataCell.Content as TextBlock;
                string price = tb.Text;
                if (price != "")
                {
                    this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        (ThreadStart)(() =>
                        {
                            if (orderData.Deno > 1)
                            {
                                if (price.Contains('/'))
                                {
                                    string[] renZiPrices = price.Split(' ');
                                    string[] fractions = renZiPrices[1].Split('/');
                                    Text_Price.Text = renZiPrices[0];
                                    Text_PriceFraction.Text = fractions[0];
                                }
                                else
                                {
                                    Text_Price.Text = price;
                                    Text_PriceFraction.Text = "";
                                }
                            }
                            else
                            {
                                Text_Price.Text = price;
                            }
                        }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Init API
        /// <summary>
        /// Creates the box's trade client, wires its handlers and only then connects, so the
        /// account list the core sends on connecting reaches TradeAPI_OnAccountUpdate.
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                TCTradeWrapperAPILib.CTCTradeAPIEx api = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                api.OnCommandMsg += TradeAPI_OnCommandMsg;
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                // TradeAPI is set before Connect, so the account callback, which calls
                // TradeAPI.GetAccountData, finds it in place.
                TradeAPI = api;
                api.Connect(".", "", "", 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates the box's quote client, wires its handlers and logs it in; the symbol already in
        /// the box is subscribed once logged in.
        /// </summary>
        private void InitQuoteAPI()
        {
            try
            {
                GarviRex.LormeLinAPIEx api = new GarviRex.LormeLinAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnSetTopic += QuoteAPI_OnSetTopic;
                // QuoteAPI is set before Connect so the callbacks and DoSubSymbol can use it. A
                // non-zero connect result skips the initial subscription.
                QuoteAPI = api;
                if (TCoreAPI.Quote.Connect(api) == 0 && orderData != null)
                {
                    DoSubSymbol(orderData.Symbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Trade API Event
        /// <summary>
        /// TradeAPI On CommandMsg
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == (int)TCTradeWrapperAPILib.TCMsgKind.CK_MsgConnection)
            {
                switch (MsgCode)
                {
                    case (int)TCTradeWrapperAPILib.TCConnection.CC_MSG_Connected:
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OrderBox] TC Connected");
                        break;

                    case (int)TCTradeWrapperAPILib.TCConnection.CC_MSG_DisConnected:
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OrderBox] TC Disconnected");
                        selectedAccount = null; // 連線狀態改變 把Account清空
                        //account清空
                        this.Dispatcher.BeginInvoke(
                            DispatcherPriority.ContextIdle,
                            (ThreadStart)(() =>
                            {
                                try
                                {
                                    // Account maps and list are emptied on the UI thread at
                                    // ContextIdle; a later Query_Account update fills them again.
                                    lock (accountMap)
                                    {
                                        accountMap.Clear();
                                        accountGroupMap.Clear();
                                        accountGroupDetail.Clear(); // 清空群組
                                    }
                                    lock (accountDataList)
                                    {
                                        accountDataList.Clear();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        break;
                }
            }
        }

        /// <summary>
        /// TradeAPI On Account Update
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="AccMask"></param>
        /// <param name="itemCount"></param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    case (int)TCTradeWrapperAPILib.TCAcctQueryType.Query_Account:
                        try
                        {
                            // Full refresh: the map is cleared and rebuilt from items 0 to
                            // itemCount - 1. Only items for which GetAccountData returns 1 are
                            // kept, and each also stores its login ID for QueryUsedMargin.
                            accountMap.Clear();
                            Func.SystemLogger(LogStatus.Info, this, "[BraroVan][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString());
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount infoAcc = new TCTradeWrapperAPILib.ADIAccount();
                                if (this.TradeAPI.GetAccountData((int)TCTradeWrapperAPILib.TCAcctQueryType.Query_Account, i, "", infoAcc) == 1) //取得帳號資訊
                                {
                                    string strAccount = infoAcc.BrokerID + "-" + infoAcc.Account;
                                    this.dict_acc_loginid[strAccount] = infoAcc.LoginID;
                                    accountMap[strAccount] = infoAcc;
                                    Func.SystemLogger(LogStatus.Info, this, "[BraroVan][TradeAPI_OnAccountUpdate] account = " + infoAcc.Account);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case (int)TCTradeWrapperAPILib.TCAcctQueryType.Query_AccountGroup:
                        // Groups are rebuilt the same way but accept any positive return. A group
                        // enters the map and the name table before the emptiness check, so an
                        // incomplete group is still found by AccountChanged but has no member
                        // list.
                        accountGroupMap.Clear();
                        accountGroupDetail.Clear();
                        // 查詢群組
                        for (int i = 0; i < itemCount; i++)
                        {
                            TCTradeWrapperAPILib.ADIAccount infoAcc = new TCTradeWrapperAPILib.ADIAccount();
                            if (this.TradeAPI.GetAccountData((int)TCTradeWrapperAPILib.TCAcctQueryType.Query_AccountGroup, i, "", infoAcc) > 0) //取得帳號資訊
                            {
                                string strAccount = infoAcc.BrokerID + "-" + infoAcc.Account;
                                accountGroupMap[strAccount] = infoAcc;
                                this.dict_accountName[strAccount] = infoAcc.AccountName;
                                if (string.IsNullOrEmpty(infoAcc.Account) || string.IsNullOrEmpty(infoAcc.BrokerID) || string.IsNullOrEmpty(infoAcc.AccountType))
                                {
                                    Func.SystemLogger(LogStatus.Info, this, "[BraroVan][TradeAPI_OnAccountUpdate] (Group) account is empty!!!");
                                    continue;
                                }
                                int subCount = infoAcc.GetSubAccountCount();
                                List<string> members = new List<string>();
                                for (int j = 0; j < subCount; j++)
                                {
                                    string subAccount = infoAcc.GetSubAccountData(j);
                                    Func.SystemLogger(LogStatus.Info, this, "[BraroVan][TradeAPI_OnAccountUpdate] (Group) Sub Account=" + subAccount);
                                    members.Add(subAccount);
                                }
                                accountGroupDetail[strAccount] = members;
                            }

                        }
                        break;

                    case (int)TCTradeWrapperAPILib.TCAcctQueryType.Query_Position:

                        try
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                // Position updates need an account mask; each position is read by
                                // index for that mask.
                                if (AccMask == "") continue;
                                TCTradeWrapperAPILib.ADIPosition posi = new TCTradeWrapperAPILib.ADIPosition();
                                int ret = this.TradeAPI.GetAccountData((int)TCTradeWrapperAPILib.TCAcctQueryType.Query_Position, i, AccMask, posi); //取得AccMask之庫存
                                if (ret != 1) continue;
                                if (posi.Symbol == "") continue;
                                // Keeps only symbols whose second dot-part is one character, as in
                                // "TC.F.TWF.QFF.HOT". For a symbol with no dot, the second
                                // character of the whole string is tested.
                                if (posi.Symbol.Substring(posi.Symbol.IndexOf(".") + 1)[1] != '.') continue; // 如果不是期貨或選擇權，跳過
                                var spType = posi.GetItemData("SpreadType");
                                string symbol = posi.Symbol; // 商品代碼
                                string userVal = posi.BrokerID + "-" + posi.Account + "@" + symbol;
                                // A flat position removes its entry. Otherwise net = long sum −
                                // short sum, so 5 long and 2 short store 3.
                                if (posi.Quantity <= 0 && posi.SumLongQty <= 0 && posi.SumShortQty <= 0)
                                {
                                    if (this.dict_PositionQtyData.ContainsKey(userVal))
                                    {
                                        this.dict_PositionQtyData.Remove(userVal);
                                    }
                                    continue;
                                }

                                int qty = posi.SumLongQty - posi.SumShortQty; // 淨部位
                                this.dict_PositionQtyData[userVal] = qty;
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Account Event Handler
        /// <summary>
        /// Account Changed
        /// </summary>
        private void AccountChanged()
        {
            try
            {
                // The mask is looked up first among ordinary accounts, then among groups. An
                // unknown or empty mask clears the selection and all account fields.
                if (!string.IsNullOrWhiteSpace(m_strSelectAccMask) && accountMap.ContainsKey(m_strSelectAccMask))
                {
                    TCTradeWrapperAPILib.ADIAccount account;
                    this.accountMap.TryGetValue(m_strSelectAccMask, out account);
                    if (account != null)
                    {
                        selectedAccount = account;
                        orderData.Account = account.BrokerID + "-" + account.Account;
                        orderData.AccountID = selectedAccount.Account;
                        orderData.AccountName = selectedAccount.AccountName;
                        orderData.BrokerID = selectedAccount.BrokerID;
                    }
                }
                else if (!string.IsNullOrEmpty(m_strSelectAccMask) && this.accountGroupMap.ContainsKey(m_strSelectAccMask))  // 判斷是不是群組帳號
                {
                    TCTradeWrapperAPILib.ADIAccount groupAccount = this.accountGroupMap[m_strSelectAccMask];
                    if (groupAccount != null)
                    {
                        selectedAccount = groupAccount;
                        orderData.Account = groupAccount.BrokerID + "-" + groupAccount.Account;
                        orderData.AccountID = selectedAccount.Account;
                        orderData.AccountName = selectedAccount.AccountName;
                        orderData.BrokerID = selectedAccount.BrokerID;
                    }
                }
                else
                {
                    selectedAccount = null;
                    orderData.Account = "";
                    orderData.AccountID = "";
                    orderData.AccountName = "";
                    orderData.BrokerID = "";
                }
                
                //委託類別 OrderTypeMatrix

                QueryUsedMargin();
                // Margin and the order-type matrix depend on the account, so both are refreshed on
                // every change; the matrix call also rebuilds ComboOrderType.
                GetOrderTypeMatrix();

                // 帳號載入前預先進來的商品，查詢完帳號才執行
                if (!doneFirstLoadAccount)
                {
                    // The flag is set before the replay so the replayed message is applied, not
                    // queued again. Only the newest queued message is replayed and the rest are
                    // dropped, so three queued symbols lead to a single SetData for the third.
                    doneFirstLoadAccount = true;
                    if (queue_ChangeSymbol.Count > 0)
                    {
                        TCoreAPI.DataObject dataObject2 = queue_ChangeSymbol.Last();
                        OnFrameworkMessageEx(this, I4Framework.Define.MessageType.Request, dataObject2, "I4_ChangeSymbol");
                        queue_ChangeSymbol.Clear();
                    }
 
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Login ID per "BrokerID-Account", filled by Query_Account updates and read by
        /// QueryUsedMargin.
        /// </summary>
        Dictionary<string, string> dict_acc_loginid = new Dictionary<string, string>();
        /// <summary>
        /// Account selector OnAccount Changed
        /// </summary>
        /// <param name="AccMask"></param>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                // The mask is stored before AccountChanged, which reads it; doSetCloseOrder also
                // waits for it to be non-empty.
                m_strSelectAccMask = AccMask;
                AccountChanged();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Get OrderTypeMatrix
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            int nIndex;
            try
            {
                // Needs the trade client. Broker, account and symbol come from orderData, so call
                // this only after they are set.
                if (TradeAPI == null) return;
                string result = TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + result);
                // The result is upper-cased and split on ';' into "TYPE:TIFS" parts. Empty parts
                // are skipped, and a part without ':' throws before the combo is touched.
                string[] types = result.Split(';');
                OrderTypeMatrix.Clear();
                nIndex = -1;

                foreach (string type in types)
                {
                    if (type == "") continue;
                    string[] tag_content = type.Split(':');
                    OrderTypeMatrix[tag_content[0]] = tag_content[1];
                }

                // The combo rebuild runs synchronously on the UI thread.
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        try
                        {
                            // The handler is detached only around Clear; the Adds and the
                            // SelectedIndex write below still raise it.
                            this.ComboOrderType.SelectionChanged -= ComboOrderType_SelectionChanged;
                            this.ComboOrderType.Items.Clear();
                            this.ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
                            foreach (string key in OrderTypeMatrix.Keys)
                            {
                                //有這個OrderType
                                ComboBoxItem item = new ComboBoxItem();
                                // MARKET, LIMIT, STOP, STPLMT and MWP get a tag and a resource
                                // text; the other listed keys get only a tag. A key outside this
                                // list leaves Tag null, the tag check below throws, and the combo
                                // stays partly filled.
                                switch (key)
                                {
                                    case "MARKET":
                                        item.Tag = "1";
                                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c07", key).ToString();
                                        break;
                                    case "LIMIT":
                                        item.Tag = "2";
                                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c06", key).ToString();
                                        break;
                                    case "STOP":
                                        item.Tag = "3";
                                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c08", key).ToString();
                                        break;
                                    case "STPLMT":
                                        item.Tag = "4";
                                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c09", key).ToString();
                                        break;
                                    case "TSTOP":
                                        item.Tag = "5";
                                        break;
                                    case "TSTPLMT":
                                        item.Tag = "6";
                                        break;
                                    case "MIT":
                                        item.Tag = "7";
                                        break;
                                    case "LIT":
                                        item.Tag = "8";
                                        break;
                                    case "TLMT":
                                        item.Tag = "9";
                                        break;
                                    case "HIT":
                                        item.Tag = "10";
                                        break;
                                    case "JOIN":
                                        item.Tag = "11";
                                        break;
                                    case "DTS":
                                        item.Tag = "12";
                                        break;
                                    case "DTSL":
                                        item.Tag = "13";
                                        break;
                                    case "BST":
                                        item.Tag = "20";
                                        break;
                                    case "BSTL":
                                        item.Tag = "21";
                                        break;
                                    case "5LVLMKT":
                                        item.Tag = "22";
                                        break;
                                    case "5LVLMTL":
                                        item.Tag = "23";
                                        break;
                                    case "MTL":
                                        item.Tag = "24";
                                        break;
                                    case "MWP":
                                        item.Tag = "25";
                                        item.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c18", key).ToString(); ;
                                        break;
                                }
                                item.FontSize = this.FontSize;

                                // The limit item is preselected when SelectedPrice parses to a
                                // non-zero value such as "17500"; otherwise the second item is
                                // selected, whatever its type.
                                decimal price = 0;
                                decimal.TryParse(SelectedPrice, out price);
                                //若SelectedPrice有值，且為限價單，會重新選一次限價單，否則會預設市價單
                                if (price != 0 && item.Tag.ToString() == "2")
                                {
                                    nIndex = this.ComboOrderType.Items.Add(item);
                                }
                                else
                                {
                                    this.ComboOrderType.Items.Add(item);
                                }
                            }
                            if (nIndex != -1)
                            {
                                ComboOrderType.SelectedIndex = nIndex;
                            }
                            else
                            {
                                ComboOrderType.SelectedIndex = 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Account Image MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Toggles the account lock. While locked, the selector is disabled,
                // DoCloseOrderSetAccount keeps the account, and together with the symbol lock
                // SetData returns at once.
                if (!acclock)
                {
                    acclockimage.Style = I4Framework.Func.GetResource("LockImageStyle", "") as Style;
                    acclock = !acclock;
                    AccountSelector.IsEnabled = !acclock;
                }
                else
                {
                    acclockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", "") as Style;
                    acclock = !acclock;
                    AccountSelector.IsEnabled = !acclock;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// PriceDenoParser
        /// </summary>
        /// <param name="price"></param>
        /// <param name="Number"></param>
        /// <param name="Fraction"></param>
        public void PriceDenoParser(string price, out string Number, out string Fraction)
        {
            // Splits "whole fraction/denominator" on the space and the slash, so "105 3/32" gives
            // "105" and "3". Text without '/' is taken whole, with an empty fraction.
            Number = "";
            Fraction = "";
            if (price.Contains('/'))
            {
                var prices = price.Split(' ');
                var priceFractions = prices[1].Split('/');
                Number = prices[0];
                Fraction = priceFractions[0];
            }
            else
            {
                Number = price;
            }
        }

        /// <summary>
        /// ClearDATA
        /// </summary>
        public void ClearData()
        {
            try
            {
                // Unsubscribes, rebuilds the four quote rows with default titles and replaces
                // orderData with an empty one whose side and quantity are 1. The new object has
                // empty account fields, while selectedAccount is kept.
                if (orderData != null)
                {
                    //解除訂閱，資料重設初始化
                    this.DoUnSubSymbol(orderData.Symbol);

                    dataList = new ObservableCollection<VerticalQuoteData>();
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k03", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k02", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k01", null).ToString(), ""));
                    dataList.Add(new VerticalQuoteData(I4Framework.Func.GetResource("BraroVan.OrderBox.k04", null).ToString(), ""));
                    myDataGrid.ItemsSource = dataList;

                    orderData = new OrderBoxData("", "", "", "", "", 1, 1);
                    this.DataContext = orderData;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckConfirm_Checked(object sender, RoutedEventArgs e)
        {

            // Checked means skip the confirmation: "0" is written so later orders, and other boxes
            // reading the file, skip it too.
            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "0", userSettingFilePath);

        }

        private void CheckConfirm_Unchecked(object sender, RoutedEventArgs e)
        {

            // Unchecked writes "1", so the dialog shows again.
            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "1", userSettingFilePath);

        }


        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //避免使用UpDownBase適用不了之滑鼠滾輪事件，改用PreviewKeyDown
            //故有上下左右鍵皆有限制
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Delete ||
                e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Left || e.Key == Key.Right)
            {
                // Nothing to do so allow normal key processing.
            }
            else
            {
                // Only digits, Delete, Backspace, Tab, Enter, Left and Right get through; Up, Down
                // and every other key are swallowed.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Form UnLoad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded2 = false;
                // While popped out or during a layout change the subscription is kept; the next
                // Loaded clears IsDockLayoutChanging.
                if (!this.IsPopup && !this.IsDockLayoutChanging)
                {
                    this.DoUnSubSymbol(orderData.Symbol);
                }
                // A box with no parent and a live quote client is treated as removed: its message
                // registrations are dropped and the position table is cleared on a separate
                // thread.
                if (this.Parent == null && QuoteAPI != null)
                {
                    I4Framework.Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_Visible");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                    I4Framework.Func.UnRegisterMessage(this, ucFocusGroup);
                    // 清空用來保存持倉狀態的字典
                    new Thread(() =>
                    {
                        try
                        {
                            dict_PositionQtyData.Clear();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }).Start();
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void MasterCombatFlashImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends I4_ExecApp with the Plus8Dom path followed by
            // "?SYMBOL=<symbol>,ACCOUNT=<account>" from orderData.
            string DomPath = I4Framework.Func.GetAppGlobalPermanentData("Plus8Dom", "", false);
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Request,
                DomPath + "?SYMBOL=" + orderData.Symbol + ",ACCOUNT=" + orderData.Account,
                              "I4_ExecApp");
        }
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Each typed piece must match an optional '-', digits, and an optional '.' with
                // digits. A second '.' or '-' in the box is refused, so "1" and "." pass while "a"
                // is refused.
                Regex regex = new Regex(@"^[-]?[0-9]*(?:\.[0-9]*)?$");
                if (regex.IsMatch(e.Text))
                {
                    if ((e.Text == "." && ((TextBox)sender).Text.Contains(e.Text)))
                    {
                        e.Handled = true;
                    }
                    else if ((e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text)))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }

                //期貨只能輸入正整數，故負號要禁掉
                if (this.orderData.Symbol.Split('.')[2].Equals("TWF") && e.Text.Equals("-"))
                {
                    // This runs after the regex result, so it refuses '-' even when the checks
                    // above allowed it.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // With a symbol chosen, the text is clamped according to the symbol kind; with
                // none, the general clamp in the else branch runs.
                if (!string.IsNullOrEmpty(this.m_strSelectSymbol))
                {
                    TextBox myTextBox = sender as TextBox;
                    string myText = myTextBox.Text;
                    //price only has 6 decimal places
                    string y = null;
                    // With more than six decimals, one trailing digit is dropped per change:
                    // "12.1234567" becomes "12.123456".
                    if (myText.Contains('.'))
                    {
                        y = myText.Split('.')[1];
                        if (y.Length > 6)
                        {
                            y = y.Remove((y.Length - 1), 1);
                        }
                    }

                    string tempPrice = "";
                    // TWF: values above 999999 become "999999" plus the kept decimals, and there
                    // is no lower clamp. Other symbols clamp both ways, and zero or unparsable
                    // text leaves tempPrice empty.
                    if (this.m_strSelectSymbol.Split(new char[1] { '.' })[2].Equals("TWF"))
                    {
                        decimal tempPrice_1 = 0;
                        decimal.TryParse(myText, out tempPrice_1);
                        if (tempPrice_1 > 999999) //6 digits after decimal
                        {
                            tempPrice = string.IsNullOrEmpty(y) ? "999999" : "999999." + y;
                        }
                        else
                        {
                            tempPrice = string.IsNullOrEmpty(y) ? myText : myText.Split('.')[0] + "." + y;
                        }
                    }
                    else
                    {
                        decimal tempPrice_2 = 0;
                        decimal.TryParse(myText, out tempPrice_2);
                        if (tempPrice_2 > 999999) //6 digits after decimal
                        {
                            tempPrice = string.IsNullOrEmpty(y) ? "999999" : "999999." + y;
                        }
                        else if (tempPrice_2 < -999999)
                        {
                            tempPrice = string.IsNullOrEmpty(y) ? "-999999" : "-999999." + y;
                        }
                        else if (tempPrice_2 != 0)
                        {
                            tempPrice = string.IsNullOrEmpty(y) ? myText : myText.Split('.')[0] + "." + y;
                        }
                    }

                    // Only a non-empty result is written back, and the caret then moves to the
                    // end. A leading "." or "-." gains a 0, so ".5" becomes "0.5".
                    if (!string.IsNullOrEmpty(tempPrice))
                    {
                        if (tempPrice.StartsWith("."))
                        {
                            tempPrice = "0" + tempPrice;
                        }
                        if (tempPrice.StartsWith("-."))
                        {
                            tempPrice = tempPrice.Replace("-.", "-0.");
                        }
                        myTextBox.Text = tempPrice;
                        myTextBox.CaretIndex = myTextBox.Text.Length;
                    }

                    //如果是選擇權 的限價單 才需要更新PremiumMargin
                    if (this.m_strSelectSymbol.Contains(".O."))
                    {
                        // For option limit orders the premium follows the typed price × point
                        // value × quantity, and the price is stored for later quantity changes.
                        string strPrice = null;
                        double douPrice = 0;
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            ComboBoxItem item = ComboOrderType.SelectedItem as ComboBoxItem;
                            if (item == null) return;
                            this.OrderType = item.Tag.ToString();
                        }));
                        if (this.OrderType.Equals("2"))
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() => { strPrice = myTextBox.Text; }));
                            double.TryParse(strPrice, out douPrice);
                            this.m_douPremiumPrice = douPrice;
                            if (douPrice.Equals(0))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    this.TextBlock_Premium.Text = "-";
                                    this.TextBlock_Premium.TextDecorations = null;
                                }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    this.TextBlock_Premium.Text = this.m_strCurrency + " " + (douPrice * this.m_douPremiumPointValue * Text_Qty.Value.Value).ToString("N0");
                                    this.TextBlock_Premium.TextDecorations = TextDecorations.Underline;
                                }));
                            }
                        }
                    }
                }
                else
                {
                    TextBox myTextBox = sender as TextBox;
                    string myText = myTextBox.Text;
                    //price only has 6 decimal places
                    string y = null;
                    if (myText.Contains('.'))
                    {
                        y = myText.Split('.')[1];
                        if (y.Length > 6)
                        {
                            y = y.Remove((y.Length - 1), 1);
                        }
                    }

                    string tempPrice = "";
                    decimal tempPrice_2 = 0;
                    decimal.TryParse(myText, out tempPrice_2);
                    if (tempPrice_2 > 999999) //6 digits after decimal
                    {
                        tempPrice = string.IsNullOrEmpty(y) ? "999999" : "999999." + y;
                    }
                    else if (tempPrice_2 < -999999)
                    {
                        tempPrice = string.IsNullOrEmpty(y) ? "-999999" : "-999999." + y;
                    }
                    else
                    {
                        tempPrice = string.IsNullOrEmpty(y) ? myText : myText.Split('.')[0] + "." + y;
                    }

                    if (!string.IsNullOrEmpty(tempPrice))
                    {
                        if (tempPrice.StartsWith("."))
                        {
                            tempPrice = "0" + tempPrice;
                        }
                        if (tempPrice.StartsWith("-."))
                        {
                            tempPrice = tempPrice.Replace("-.", "-0.");
                        }
                        myTextBox.Text = tempPrice;
                        myTextBox.CaretIndex = myTextBox.Text.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void CheckDayTrade_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Halves the shown margin text instead of recomputing it. For TWF the number after
                // the first space of "currency 368,000" is parsed, thousands separators allowed,
                // and 184,000 is shown; other symbols parse the whole text.
                string strUsedMargin = this.TextBlock_UsedMargin.Text;

                if (!string.IsNullOrEmpty(this.m_strSelectSymbol) && !string.IsNullOrEmpty(strUsedMargin))
                {
                    if (this.m_strSelectSymbol.Split(new char[1] { '.' })[2].Equals("TWF"))
                    {
                        // Text without a space, such as "-", throws here and the catch logs it.
                        strUsedMargin = strUsedMargin.Split(' ')[1];
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_UsedMargin.Text = this.m_strCurrency + " " + (douUsedMargin / 2).ToString("N0");
                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                            this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                        }));
                    }
                    else
                    {
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_UsedMargin.Text = (douUsedMargin / 2).ToString("N0");
                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                            this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void CheckDayTrade_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reverses the halving by doubling the shown text, so 184,000 returns to 368,000.
                string strUsedMargin = this.TextBlock_UsedMargin.Text;

                if (!string.IsNullOrEmpty(this.m_strSelectSymbol) && !string.IsNullOrEmpty(strUsedMargin))
                {
                    if (this.m_strSelectSymbol.Split(new char[1] { '.' })[2].Equals("TWF"))
                    {
                        strUsedMargin = strUsedMargin.Split(' ')[1];
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_UsedMargin.Text = this.m_strCurrency + " " + (douUsedMargin * 2).ToString("N0");
                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                            this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                        }));
                    }
                    else
                    {
                        double douUsedMargin = 0;
                        double.TryParse(strUsedMargin, out douUsedMargin);

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_UsedMargin.Text = (douUsedMargin * 2).ToString("N0");
                            this.TextBlock_UsedMargin.TextDecorations = TextDecorations.Underline;
                            this.TextBlock_Future_UsedMargin.Text = this.TextBlock_UsedMargin.Text;
                            this.TextBlock_Future_UsedMargin.TextDecorations = TextDecorations.Underline;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void ComboOrderType_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Second selection handler, for options only. The premium uses the limit text when the
            // type is limit or no trade price is stored; otherwise it uses the last trade price.
            try
            {
                //如果是選擇權 的限價單 才需要更新PremiumMargin
                if (!string.IsNullOrEmpty(m_strSelectSymbol) && m_strSelectSymbol.Contains(".O."))
                {
                    string strPrice = null;
                    double douPrice = 0;
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        ComboBoxItem item = ComboOrderType.SelectedItem as ComboBoxItem;
                        if (item == null) return;
                        OrderType = item.Tag.ToString();
                    }));
                    if (this.OrderType.Equals("2") || string.IsNullOrEmpty(this.m_strTradingPrice))
                    {

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            strPrice = this.Text_Price.Text;
                        }));
                        double.TryParse(strPrice, out douPrice);
                    }
                    else
                    {
                        double.TryParse(this.m_strTradingPrice, out douPrice);
                    }
                    this.m_douPremiumPrice = douPrice;
                    if (douPrice.Equals(0))
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_Premium.Text = "-";
                            this.TextBlock_Premium.TextDecorations = null;
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            this.TextBlock_Premium.Text = this.m_strCurrency + " " + (douPrice * this.m_douPremiumPointValue * Text_Qty.Value.Value).ToString("N0");
                            this.TextBlock_Premium.TextDecorations = TextDecorations.Underline;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        public void Dispose()
        {
            // Only the close-order worker is disposed here; the clients and subscriptions are not
            // touched.
            if (widget_SetCloseOrder != null)
            {
                widget_SetCloseOrder.Dispose();
            }
        }
        #endregion

        #region #Private Variables

        /// <summary>
        /// True while this box's layout is popped out, between PopupLayoutBegin and PopupLayoutEnd;
        /// Unloaded keeps the subscription then.
        /// </summary>
        private bool IsPopup;
        /// <summary>
        /// Set by DockTrader_LayoutChanging and cleared on Loaded.
        /// </summary>
        private bool IsDockLayoutChanging;

        /// <summary>
        /// Per-contract margin from the last quote or margin reply, already divided by 10^10.
        /// SetData empties it, and it stays empty until a new figure arrives.
        /// </summary>
        private string m_strUsedMargin;
        /// <summary>
        /// Currency from instrument info, used as the prefix of the margin and premium texts.
        /// </summary>
        private string m_strCurrency;
        /// <summary>
        /// Premium inputs from the last option quote or typed limit price; the premium is price ×
        /// point value × quantity.
        /// </summary>
        private double m_douPremiumPrice;
        private double m_douPremiumPointValue;
        /// <summary>
        /// Last option trade price in display text.
        /// </summary>
        private string m_strTradingPrice;

        /// <summary>
        /// False until the first AccountChanged; while it is false and no account is selected,
        /// symbol messages are queued.
        /// </summary>
        private bool doneFirstLoadAccount;

        /// <summary>
        /// Close-order worker, created on the first type 99 request and disposed with the box.
        /// </summary>
        private Widget_SetCloseOrder widget_SetCloseOrder;

        /// <summary>
        /// Runs doSetCloseOrder on a dedicated thread, one pass each time it is resumed.
        /// </summary>
        private class Widget_SetCloseOrder : IDisposable
        {
            OrderBox view = null;
            Thread _thread;
            ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
            /// <summary>
            /// Starts signalled, so the first Job pass runs at once. Each Resume allows one more
            /// pass, since the AutoResetEvent resets after every wait.
            /// </summary>
            AutoResetEvent _pauseEvent = new AutoResetEvent(true);

            public Widget_SetCloseOrder(OrderBox view)
            {
                this.view = view;
            }

            /// <summary>
            /// Loop: wait for a resume, apply, then stop only if shutdown is signalled. A Dispose
            /// during a pass ends the loop after that pass.
            /// </summary>
            public void Job()
            {
                do
                {
                    _pauseEvent.WaitOne(Timeout.Infinite);
                    view.doSetCloseOrder(null);
                } while (!_shutdownEvent.WaitOne(0));
            }

            public void Start()
            {
                _thread = new Thread(Job);
                _thread.Start();
            }
            public void Resume()
            {
                _pauseEvent.Set();
            }
            /// <summary>
            /// Signals shutdown, wakes the waiting loop and blocks until the thread has ended.
            /// </summary>
            public void Stop()
            {
                _shutdownEvent.Set();
                _pauseEvent.Set();
                _thread.Join();
            }

            /// <summary>
            /// Dispose clears pending requests and signals the thread to end without joining; Stop
            /// is the method that also joins.
            /// </summary>
            public void Dispose()
            {
                view.ClearQueue();
                _shutdownEvent.Set();
                _pauseEvent.Set();
            }
        }

        /// <summary>
        /// Pending close-order requests. Only the count matters: the strings are drained and
        /// discarded.
        /// </summary>
        private ConcurrentQueue<String> WidgetSetCloseOrderQueue = new ConcurrentQueue<String>();
        /// <summary>
        /// Last account mask from the account selector.
        /// </summary>
        private string m_strSelectAccMask;
        /// <summary>
        /// Symbol chosen through messages or the lookup. Margin, premium and input checks read its
        /// third dot-part and test it for ".O.".
        /// </summary>
        private string m_strSelectSymbol;
        /// <summary>
        /// Symbol messages held until the first account change; the constructor creates the queue.
        /// </summary>
        private Queue<TCoreAPI.DataObject> queue_ChangeSymbol;

        /// <summary>
        /// Trade date and group type from the latest quote, also stored per symbol in
        /// SymboltoQuoteStatus.
        /// </summary>
        private int nTradeDate;
        private int nGroupType;
        private bool bShowRegion = false;   // 跨區設定時顯示下單來源
        #endregion
    }

}
