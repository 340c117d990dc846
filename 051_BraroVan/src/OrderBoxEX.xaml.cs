/*
 * A WPF order-entry panel for futures and options. It picks an account and a symbol, shows a
 * four-row quote ladder fed by a quote connection, and lets the user set price, stop price,
 * quantity, order type and time in force. On Buy or Sell it builds one order object, and a
 * repeating DispatcherTimer then sends that object several times. SetData loads a symbol and
 * drives the controls, GetOrderTypeMatrix rebuilds the order-type list from the trade connection,
 * and ComboOrderType_SelectionChanged reshapes the price fields. Connections open on background
 * threads in the constructor, and again in Loaded after an Unloaded that paused the timers and
 * disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;
using System.Threading;
using System.Text.RegularExpressions;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using TCoreAPI;
using GarviRex;
using TCTradeWrapperAPILib;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using AccountData = TWBatchOrderBox.AccountData;
using OrderBoxData = TWBatchOrderBox.OrderBoxData;

namespace BraroVan
{
    /// <summary>
    /// OrderBoxEX.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBoxEX : UserControl
    {
        /// <summary>
        /// Assigned on a background thread started in the constructor or in UserControl_Loaded, so
        /// it can still be null when a handler runs. UserControl_Unloaded sets it back to null
        /// before disconnecting, and that null is what makes the next Loaded reconnect.
        /// </summary>
        public LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Same lifecycle as QuoteAPI: set by the connect thread, nulled by Unloaded.
        /// GetOrderTypeMatrix returns early and PlaceFutureOptionOrder starts no run while it is
        /// null.
        /// </summary>
        public CTCTradeAPIEx TradeAPI;
        public bool bPopupOrderBox = false;
        /// <summary>
        /// Latest quote snapshot for the current symbol, overwritten field by field in
        /// QuoteAPI_OnQuoteData. LoadClosePositionSetting reads its Bid and Ask, the stop branch of
        /// ComboOrderType_SelectionChanged reads TradingPrice, and the confirmation window shows
        /// its Exchange.
        /// </summary>
        MiniQuoteData quoteData = new MiniQuoteData();
        /// <summary>
        /// Keyed by Account followed directly by BrokerID with no separator, so account "A1" at
        /// broker "B2" is "A1B2". Dock messages use "BrokerID-Account" strings instead. The map is
        /// cleared and refilled on each account update and cleared on disconnect.
        /// </summary>
        public ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Items bound to comboAccount. Only accounts whose Status is 2 are added, so its indexes
        /// do not follow accountMap, and all lookups into it go through FirstOrDefault and IndexOf.
        /// </summary>
        public ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();
        /// <summary>
        /// The four quote rows: index 0 holds the upper limit or high, 1 the ask, 2 the bid, and 3
        /// the lower limit or low, as filled by QuoteAPI_OnQuoteData. DoOrder_function reads rows 1
        /// and 2 as order prices, so the row order matters beyond display.
        /// </summary>
        private ObservableCollection<VerticalQuoteData> dataList;
        private ObservableCollection<SymbolLookupData> symbolList;
        /// <summary>
        /// Working order state and the control's DataContext. SetData may replace it with a new
        /// object and then reassigns DataContext itself.
        /// </summary>
        private OrderBoxData orderData;
        /// <summary>
        /// Target account as "BrokerID-Account" for the close modes 99 and 100 of SetData.
        /// DoCloseOrderSetAccount applies it.
        /// </summary>
        private string strSelectedAccount = "";
        /// <summary>
        /// Account last announced through the DockTrader messages, as "BrokerID-Account". While it
        /// is empty, an account update selects the first account, and a close-mode account change
        /// waits on tm_SetCloseOrder.
        /// </summary>
        private string strDockAccount = "";
        //key : BrokerID-Account@Symbol
        private Dictionary<string, int> dict_PositionQtyData = new Dictionary<string, int>();
        private ADIAccount selectedAccount;
        /// <summary>
        /// Tick size of the current symbol, set by SetData and then replaced by Common.GetInterval
        /// on each whole-price step. At zero, the price steppers leave the boxes unchanged.
        /// </summary>
        private decimal m_priceInterval = 0;
        /// <summary>
        /// Tag of the selected order-type item, such as "2" for LIMIT, set in
        /// ComboOrderType_SelectionChanged.
        /// </summary>
        private string OrderType = "";
        /// <summary>
        /// Time-in-force codes the instrument allows, from InstrumentInfo.TradableTimeInForce. It
        /// is searched with Contains for "ROD", "IOC" and "FOK", both in SetData and per order
        /// type.
        /// </summary>
        private string TimeInForceList = "";
        /// <summary>
        /// Price handed to SetData, used to prefill the limit and stop-limit boxes. Any value other
        /// than "0", including the empty default, also makes GetOrderTypeMatrix preselect LIMIT.
        /// </summary>
        private string SelectedPrice = "0";
        /// <summary>
        /// Maps an upper-case order type name such as "MARKET" to the text listing its allowed
        /// time-in-force codes. It is parsed from TradeAPI.GetOrderTypeMatrix and read by
        /// ComboOrderType_SelectionChanged.
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();

        /// <summary>
        /// When set, DockTrader_ChangeAccount and DoCloseOrderSetAccount leave the account
        /// selection alone. AccImg_MouseLeftButtonDown toggles it. With both locks set, SetData
        /// returns without loading anything.
        /// </summary>
        public bool acclock = false;
        /// <summary>
        /// When set, OnFrameworkMessageEx ignores I4_ChangeSymbol, so other panels cannot change
        /// the symbol here.
        /// </summary>
        public bool symbollock = false;

        /// <summary>
        /// Cap on the lookup entries examined for the symbol list, read from
        /// BraroVan.SymbolLookup.ResultCount in the constructor.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// Message group name built from this instance's hash code. It is registered in the
        /// constructor and Loaded and dropped in Unloaded together with the shared groups.
        /// </summary>
        private string ucFocusGroup = "";
        public bool bIsDeno = false;		//Shows if the symbol we are trading is tradeble in fractions

        //for showing Trade Time
        private Dictionary<string, string> SymboltoTradeTime = new Dictionary<string, string>();
        /// <summary>
        /// Per symbol, "TradeDate;GroupType" from the latest quote. The confirmation window splits
        /// it on ';' and uses both parts to pick the session label.
        /// </summary>
        private Dictionary<string, string> SymboltoQuoteStatus = new Dictionary<string, string>();
        private int nTradeDate = 0;
        private int nGroupType = 0;

        public OrderBoxEX()
        {
            InitializeComponent();

            // The close-mode timer waits 200 seconds for a dock account, then
            // SetCloseOrder_function applies the close settings anyway. SetData restarts it on
            // each close-mode call that has no dock account yet.
            tm_SetCloseOrder = new DispatcherTimer();
            tm_SetCloseOrder.Tick += SetCloseOrder_function;
            tm_SetCloseOrder.Interval = TimeSpan.FromSeconds(200);

            tm_Order = new DispatcherTimer();
            tm_Order.Tick += DoOrder_function;
            // The repeat timer ticks every nInterval milliseconds (the special-setting dialog's
            // interval). The first order goes out one full interval after the timer starts.
            tm_Order.Interval = TimeSpan.FromMilliseconds(nInterval);

            //字型大小
            double dbFontsize = 13.0f;
            // Font size comes from the key "1", "2" or "3", which select the small, medium or
            // large common property. Any other key leaves dbFontsize at 13. When EnableFontSize is
            // not "1", the control keeps its own FontSize, and the lines below copy that value to
            // the children.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1").ToString() == "1")
            {
                string key = Func.GetAppGlobalPermanentData("FontSize", "2").ToString();
                if (key == "1")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                }
                else if (key == "2")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                }
                else if (key == "3")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                }
                this.FontSize = dbFontsize;
            }
            // TryParse always writes dbBtnFontsize, so its field default is replaced. 24 is used
            // when the property is missing. The value also goes to the confirmation window's
            // buttons.
            double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dbBtnFontsize);
            comboAccount.FontSize = this.FontSize;
            ButtonBuy.FontSize = dbBtnFontsize;
            ButtonSell.FontSize = dbBtnFontsize;
            ComboPositionEffect.FontSize = this.FontSize;
            CheckDayTrade.FontSize = this.FontSize;
            ComboTimeInForce.FontSize = this.FontSize;
            ComboOrderType.FontSize = this.FontSize;

            myDataGrid.FontSize = this.FontSize;
            ButtonSpinner_StopPrice.FontSize = this.FontSize;
            ButtonSpinner_StopPriceFraction.FontSize = this.FontSize;
            ButtonSpinner_Price.FontSize = this.FontSize;
            ButtonSpinner_PriceFraction.FontSize = this.FontSize;
            Text_Qty.FontSize = this.FontSize;
            MarketText.FontSize = this.FontSize;
            Text_Contract.FontSize = this.FontSize;
            CheckConfirm.FontSize = this.FontSize;

            //MiddayPreOrderTime,EarlyPreOrderTime 轉為int中午(盤中) & 清晨(盤前)前期單5
            string[] dataMidday = Func.GetAppCommonProperty("MiddayPreOrderTime", "1400,1500").ToString().Split(',');
            // Each setting is two HHMM values split on a comma, so "1400,1500" gives 1400 and
            // 1500, and "0500,0845" gives 500 and 845. With fewer than two parts the fields stay
            // 0. Any zero among the four turns off the pre-order session check in
            // PlaceFutureOptionOrder.
            if (dataMidday.Length > 1)
            {
                int.TryParse(dataMidday[0], out middayPreOrderOpenTime);
                int.TryParse(dataMidday[1], out middayPreOrderCloseTime);
            }
            string[] dataEarly = Func.GetAppCommonProperty("EarlyPreOrderTime", "0500,0845").ToString().Split(',');
            if (dataEarly.Length > 1)
            {
                int.TryParse(dataEarly[0], out earlyPreOrderOpenTime);
                int.TryParse(dataEarly[1], out earlyPreOrderCloseTime);
            }

            // Kept as text and applied after CheckConfirm is bound: "1" clears
            // Common.CKStatus.bDisableWindow, and anything else sets it. CheckConfirm_Checked and
            // CheckConfirm_Unchecked write this same property.
            string key2 = Func.GetAppCommonProperty("EnableConfirmWindow", "1").ToString();
            
            //Change Font in comboBox after its creating
            foreach (Object obj in ComboTimeInForce.Items)
            {
                ComboBoxItem comboItem = obj as ComboBoxItem;
                if (comboItem != null)
                {
                    comboItem.FontSize = this.FontSize;
                }
            }
            foreach (Object obj in ComboPositionEffect.Items)
            {
                ComboBoxItem comboItem = obj as ComboBoxItem;
                if (comboItem != null)
                {
                    comboItem.FontSize = this.FontSize;
                }
            }

            //The data for the Quote data grid
            try
            {
                // Rows are created in resource order k03, k02, k01, k04, and other code addresses
                // them only by index. Adding or reordering rows changes what the quote handler
                // fills and what DoOrder_function prices from.
                dataList = new ObservableCollection<VerticalQuoteData>();

                dataList.Add(new VerticalQuoteData(Func.GetResource("BraroVan.OrderBox.k03", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(Func.GetResource("BraroVan.OrderBox.k02", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(Func.GetResource("BraroVan.OrderBox.k01", null).ToString(), ""));
                dataList.Add(new VerticalQuoteData(Func.GetResource("BraroVan.OrderBox.k04", null).ToString(), ""));
                
                myDataGrid.ItemsSource = dataList;
            }
            catch (Exception ex)
            {
                // If building the rows throws, the grid keeps fewer than four rows. The Count > 3
                // guards in the quote handler and SetData then skip their row updates instead of
                // failing.
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            //The data for the contract autobox
            symbolList = new ObservableCollection<SymbolLookupData>();
            // The AutoCompleteBox lists symbolList through its DataContext. Populating refills it
            // through DoSymbolLookup, and DropDownClosing loads the chosen entry through SetData.
            Text_Contract.DataContext = symbolList;

            Text_Contract.Populating += Text_Contract_Populating;
            Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;

            //Order data holder
            orderData = new OrderBoxData();

            //Connect the orderdata to the data bindings for the contract info and the Stop fields
            this.DataContext = orderData;
            // SetData collapses both stop flags again for each new symbol. Only the "-1"
            // order-type branch makes them visible.
            orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;

            //Connect data checkbox
            CheckConfirm.DataContext = Common.CKStatus;
            if (key2 == "1")
            {
                Common.CKStatus.bDisableWindow = false;
            }
            else
            {
                Common.CKStatus.bDisableWindow = true;
            }

            // bShowRegion is handed to every AccountData built in TradeAPI_OnAccountUpdate,
            // together with the account's Region item.
            if (Func.GetAppGlobalPermanentData("EnableAccountOBType", "").ToString() == "1")
            {
                // 這邊是顯示盤別
                bShowRegion = true;
            }
            else
            {
                bShowRegion = false;
            }

            //Set global keypress option
            this.KeyUp += new KeyEventHandler(OrderBox_KeyUp);
            // KeyUp stops a running repeat order on Esc, while PreviewKeyDown moves focus to the
            // symbol box on the same key, so one Esc press does both.
            this.PreviewKeyDown += new KeyEventHandler(OrderBox_PreviewKeyDown);

            // The combo shows accountDataList directly. Selection changes reach AccountChanged
            // through comboAccount_SelectionChanged, and TradeAPI_OnAccountUpdate also calls it
            // directly.
            comboAccount.ItemsSource = accountDataList;

            //Binding the buttonclick events in code behind because binding them in XAML didn't worked
            ButtonBuy.Click += ButtonBuy_Click;
            ButtonSell.Click += ButtonSell_Click;
            ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;
            ButtonSpinner_StopPrice.Spin += ButtonSpinner_StopPrice_Spin;
            ButtonSpinner_StopPrice.PreviewMouseWheel += ButtonSpinner_StopPrice_PreviewMouseWheel;
            ButtonSpinner_PriceFraction.Spin += ButtonSpinner_PriceFraction_Spin;
            ButtonSpinner_PriceFraction.PreviewMouseWheel += ButtonSpinner_PriceFraction_PreviewMouseWheel;
            ButtonSpinner_StopPriceFraction.Spin += ButtonSpinner_StopPriceFraction_Spin;
            ButtonSpinner_StopPriceFraction.PreviewMouseWheel += ButtonSpinner_StopPriceFraction_PreviewMouseWheel;

            // Quantity edits go straight into orderData.Qty, which PlaceOrder requires to be above
            // zero before building an order.
            Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            Text_Price.PreviewKeyDown += Text_Price_PreviewKeyDown;
            Text_StopPrice.PreviewKeyDown += Text_StopPrice_PreviewKeyDown;
            Text_PriceFraction.PreviewKeyDown += Text_PriceFraction_PreviewKeyDown;
            Text_StopPriceFraction.PreviewKeyDown += Text_StopPriceFraction_PreviewKeyDown;

            ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            ComboPositionEffect.PreviewKeyDown += ComboPositionEffect_PreviewKeyDown;

            ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            ComboOrderType.PreviewKeyDown += ComboOrderType_PreviewKeyDown;
            ComboTimeInForce.PreviewKeyDown += ComboTimeInForce_PreviewKeyDown;

            // A click on a value cell of the quote grid copies that price into the price box.
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;

            //註冊關心的訊息，並給定獨一無二的識別碼。
            Func.RegisterMessage(this, "I4_ChangeSymbol");
            // DockTrader_SelectedAccount is registered only here, and its own handler unregisters
            // it on the first reply. It therefore answers the request sent below once, and Loaded
            // does not register it again.
            Func.RegisterMessage(this, "DockTrader_SelectedAccount");
            Func.RegisterMessage(this, "DockTrader_ChangeAccount");

            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode().ToString();
            // The per-instance group is registered like the shared ones. OnFrameworkMessageEx has
            // no case for it, so its messages fall through the switch.
            Func.RegisterMessage(this, ucFocusGroup);

            //帳號鎖定功能
            acclockimage.Style = Func.GetResource("UnLockImageStyle", "") as Style;
            acclockimage.MouseDown += AccImg_MouseLeftButtonDown;
            acclockimage.ToolTip = Func.GetResource("BraroVans.Tip.k01", "鎖定商品").ToString();

            string strSearchCount = Func.GetAppProperty("BraroVan.SymbolLookup.ResultCount", "20").ToString();
            // Convert.ToInt16 takes the setting as a whole number; "20" gives 20 entries.
            listResultCount = Convert.ToInt16(strSearchCount);

            tbStopPrice.Visibility = Visibility.Collapsed;
            GridStopPrice.Visibility = Visibility.Collapsed;

            // Asks the dock for its selected account. The answer arrives as
            // DockTrader_SelectedAccount in OnFrameworkMessageEx.
            Func.SendMessage(this, MessageType.Request, null, "DockTrader_RequestSelectedAccount");

            // 連線元件
            if (TradeAPI == null)
                new Thread(() => TradeAPI = TWTradeController.TradeLib.ConnectEx(out bool bConnected, TradeAPI_OnCommandMsg, TradeAPI_OnAccountUpdate, null, null, null, null, null, null, null)).Start();

            // Each connection is made on its own thread so the constructor does not wait. The
            // fields stay null until each call returns. The callbacks passed here deliver
            // connection status, account data and quotes.
            if (QuoteAPI == null)
                new Thread(() => QuoteAPI = TWTradeController.TradeLib.ConnectQuote(out bool bLogin, out Common.AD_ErrorCode, out Common.AD_ErrorMessage, QuoteAPI_OnQuoteData)).Start();
        }

        /// <summary>
        /// Runs on every load, including a re-load after UserControl_Unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Only enable numeric input for the quantity textbox and disable IME to prevent the use of double byte numbers
            TextBox textBox = Common.FindVisualChild<TextBox>(Text_Qty);
            if (textBox != null)
            {
                if (textBox.IsInputMethodEnabled)
                {
                    // With the input method off, the quantity box takes only single-byte digits;
                    // Text_Qty_PreviewKeyDown filters the keys as well.
                    System.Windows.Input.InputMethod.SetIsInputMethodEnabled(textBox, false);
                }
            }
            try
            {
                // SetComboBoxOneTabStop searches the visual tree, so it needs applied templates.
                // That is why it runs here and not in the constructor.
                SetComboBoxOneTabStop();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }



            // Undoes UserControl_Unloaded: it re-registers the message groups that were dropped,
            // reconnects whichever connection was nulled, and restarts only the timers that were
            // running at unload. The quote thread subscribes the current symbol itself, because
            // QuoteAPI is still null when the line after this block runs.
            if (bUnloaded)
            {
                bUnloaded = false;
                Func.RegisterMessage(this, "I4_ChangeSymbol");
                Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                Func.RegisterMessage(this, ucFocusGroup);
                if (TradeAPI == null)
                    new Thread(() => TradeAPI = TWTradeController.TradeLib.ConnectEx(out bool bConnected, TradeAPI_OnCommandMsg, TradeAPI_OnAccountUpdate, null, null, null, null, null, null, null)).Start();
                if (QuoteAPI == null)
                    new Thread(() => { QuoteAPI = TWTradeController.TradeLib.ConnectQuote(out bool bLogin, out Common.AD_ErrorCode, out Common.AD_ErrorMessage, QuoteAPI_OnQuoteData); if (orderData != null) DoSubSymbol(orderData.Symbol); }).Start();
                if (bOrderTimerPaused && tm_Order != null)
                {
                    bOrderTimerPaused = false;
                    tm_Order.Start();
                }
                if (bCloseTimerPaused && tm_SetCloseOrder != null)
                {
                    bCloseTimerPaused = false;
                    tm_SetCloseOrder.Start();
                }
            }

            // On a first load with a quote connection already present, this subscribes the current
            // symbol. Quote.SubSymbol runs on the UI thread here, unlike in DoSubSymbol.
            if (QuoteAPI != null && orderData != null)
                Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
        }

        /// <summary>
        /// Each ComboBox's ToggleButton is found in the visual tree, so this only works after the
        /// templates are applied; a combo without one is skipped.
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            //Disable the tab stop on one of the child components of the comboBox to make sure enter confirms the currently selected value
            //instead of selecting a new one.
            ToggleButton comboBoxToggleButton = Common.FindVisualChild<ToggleButton>(ComboPositionEffect);
            if (comboBoxToggleButton != null)
            {
                comboBoxToggleButton.IsTabStop = false;
            }

            comboBoxToggleButton = Common.FindVisualChild<ToggleButton>(ComboOrderType);
            if (comboBoxToggleButton != null)
            {
                comboBoxToggleButton.IsTabStop = false;
            }
            comboBoxToggleButton = Common.FindVisualChild<ToggleButton>(ComboTimeInForce);
            if (comboBoxToggleButton != null)
            {
                comboBoxToggleButton.IsTabStop = false;
            }
        }

        /// <summary>
        /// Close-mode timer, set to 200 seconds in the constructor and stopped by its own tick, so
        /// each start fires at most once.
        /// </summary>
        private DispatcherTimer tm_SetCloseOrder;
        /// <summary>
        /// Passed to each AccountData; set in the constructor from EnableAccountOBType.
        /// </summary>
        private bool bShowRegion = false;
        /// <summary>
        /// The pre-order windows as HHMM integers from the constructor. All four must be nonzero
        /// for PlaceFutureOptionOrder to test them.
        /// </summary>
        private int middayPreOrderOpenTime = 0;
        private int middayPreOrderCloseTime = 0;
        private int earlyPreOrderOpenTime = 0;
        private int earlyPreOrderCloseTime = 0;
        /// <summary>
        /// Send mode for DoOrder_function. 0 starts nOrderCountMutli threads that each send
        /// nOrderCountSingle orders. 1 sends nOrderCountSingle orders on the UI thread. 2 starts
        /// nOrderCountMutli threads that each send one order.
        /// </summary>
        private int nOrderThread = 0;
        /// <summary>
        /// 0 keeps the price from the form. For LIMIT orders, 1 reprices from the bid row and 2
        /// from the ask row, on every tick.
        /// </summary>
        private int nOrderPriceType = 0;
        private int nOrderCountSingle = 1;
        private int nOrderCountMutli = 1;
        /// <summary>
        /// Ticks done in the current run. Esc, each new order, and reaching nRepeatCount reset it.
        /// </summary>
        private int nCurrenctCount = 0;
        /// <summary>
        /// Number of timer ticks per run. With 5, the fifth tick stops the timer but still sends
        /// its orders, so five rounds go out.
        /// </summary>
        private int nRepeatCount = 5;
        /// <summary>
        /// Tick spacing in milliseconds, copied into tm_Order.Interval by the constructor and by
        /// the special-setting dialog.
        /// </summary>
        private int nInterval = 1000;
        private double dbBtnFontsize = 20;
        private DispatcherTimer tm_Order;
        /// <summary>
        /// Set by Unloaded so that the next Loaded re-registers messages and reconnects.
        /// </summary>
        private bool bUnloaded = false;
        /// <summary>
        /// Records whether each timer was running at Unloaded, so Loaded restarts only those.
        /// </summary>
        private bool bOrderTimerPaused = false;
        private bool bCloseTimerPaused = false;

        /// <summary>
        /// Esc is the key shown here for ending a repeat run early. It stops the timer and resets
        /// the count, so the next order starts a full run.
        /// </summary>
        private void OrderBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    if (tm_Order != null)
                    {
                        if (tm_Order.IsEnabled)
                        {
                            tm_Order.Stop();
                            nCurrenctCount = 0;
                            MessageBox.Show("取消連續下單");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void OrderBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                //委託面板全局捕獲Esc，跳到symbol輸入
                TextBox textBox = Common.FindVisualChild<TextBox>(Text_Contract);
                // The text box is found inside the AutoCompleteBox template. SelectAll lets the
                // next typed symbol replace the old one.
                if (textBox != null)
                {
                    textBox.Focus();
                    Keyboard.Focus(textBox);
                    textBox.SelectAll();
                }
            }
        }
        /// <summary>
        /// Only true has an effect and makes the symbol box read-only. Passing false does not undo
        /// an earlier true.
        /// </summary>
        public void IsPopupWindow(bool bPopup)
        {
            if (bPopup)
            {
                TextBox textBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (textBox != null)
                {
                    textBox.IsReadOnly = true;
                }
            }
        }

        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;

            // Shift held alone reverses the direction. Any other modifier mix moves forward.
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
                // The key is consumed only when focus actually moved. At the end of the tab order
                // it is left for other handlers.
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Prepares and fires an order that flattens orderData.Position. A long position becomes a
        /// sell at the bid and a short one a buy at the ask, as LIMIT (tag "2") with ROD and
        /// position effect tag "4". The work is queued at ContextIdle and calls the Buy or Sell
        /// handler with null event args, so it goes through the same running-run check and
        /// PlaceOrder as a click.
        /// </summary>
        private void LoadClosePositionSetting()
        {
            if (orderData != null)
            {
                // Convert.ToInt16 accepts a leading sign, so "+3" gives 3 and "-3" gives -3. Zero
                // means there is nothing to close.
                int position = Convert.ToInt16(orderData.Position);
                if (position == 0)
                {
                    return;
                }
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        Text_Qty.Text = orderData.Position;

                        // The sign is stripped so the quantity box gets the size, "-3" becoming
                        // "3". The side comes from the sign instead.
                        Text_Qty.Text = Text_Qty.Text.TrimStart(new char[] { '+', '-' });

                        // In the items GetOrderTypeMatrix builds, tag "2" is LIMIT. If the
                        // account's matrix has no LIMIT, the current order type stays selected.
                        foreach (ComboBoxItem obj in ComboOrderType.Items)
                        {
                            if (obj.Tag.ToString() == "2")
                            {
                                ComboOrderType.SelectedIndex = ComboOrderType.Items.IndexOf(obj);
                                break;
                            }
                        }

                        // The price comes from quoteData, not from the grid. The Count check only
                        // confirms that the quote rows exist.
                        if (dataList.Count > 0)
                        {
                            if (position > 0)
                            {
                                Text_Price.Text = quoteData.Bid;
                            }
                            else
                            {
                                Text_Price.Text = quoteData.Ask;
                            }
                        }


                        foreach (ComboBoxItem obj in ComboTimeInForce.Items)
                        {
                            if (obj.Tag.ToString() == "ROD")
                            {
                                ComboTimeInForce.SelectedIndex = ComboTimeInForce.Items.IndexOf(obj);
                                break;
                            }
                        }
                        foreach (ComboBoxItem obj in ComboPositionEffect.Items)
                        {
                            if (obj.Tag.ToString() == "4")
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(obj);
                                break;
                            }
                        }

                        if (position > 0)
                        {
                            ButtonSell_Click(ButtonSell, null);
                        }
                        else
                        {
                            ButtonBuy_Click(ButtonBuy, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string msgGroup = Group as string;
            switch (msgGroup)
            {
                case "I4_ChangeSymbol":
                    #region Change Symbol
                    // A symbol from another panel loads as a LIMIT entry through SetData type 2.
                    // Nothing happens without a selected account, while the symbol is locked, or
                    // for symbols containing '^' or a newline.
                    TCoreAPI.DataObject symbolData = MsgData as TCoreAPI.DataObject;
                    if (symbolData == null || selectedAccount == null || symbollock == true)
                        return;
                    // 不處理含^或換行的商品
                    if (symbolData.Symbol.Contains('^') || symbolData.Symbol.Contains('\n'))
                        return;

                    // Side and quantity default to 1 when the message leaves them empty. SetData
                    // raises a quantity of zero or less to 1.
                    int side = 1;
                    if (symbolData.Side != null && symbolData.Side != "")
                        side = Convert.ToInt16(symbolData.Side);

                    int qty = 1;
                    if (symbolData.Qty != null && symbolData.Qty != "")
                        qty = Convert.ToInt16(symbolData.Qty);
                    SetData(2, "", symbolData.Symbol, symbolData.SecurityName, qty, side, symbolData.Price);
                    #endregion

                    break;
                case "DockTrader_SelectedAccount":
                    #region DockTrader_SelectedAccount
                    // Unregistered at once, so only the first answer to the constructor's request
                    // is used. Later changes come as DockTrader_ChangeAccount.
                    Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                    strDockAccount = MsgData as string;
                    // Matching is by "BrokerID-Account". Nothing is selected while the combo is
                    // empty; TradeAPI_OnAccountUpdate applies the stored strDockAccount once
                    // accounts arrive.
                    if (orderData.Account != strDockAccount && comboAccount.Items.Count > 0)
                    {
                        AccountData account = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strDockAccount);
                        if (account != null)
                        {
                            comboAccount.SelectedIndex = accountDataList.IndexOf(account);
                        }
                    }
                    #endregion
                    break;
                case "DockTrader_ChangeAccount":
                    #region DockTrader_ChangeAccount
                    // Same matching as the first reply, but this path respects the account lock,
                    // so a locked panel keeps its account.
                    strDockAccount = MsgData as string;
                    if (orderData.Account != strDockAccount && comboAccount.Items.Count > 0 && acclock == false)
                    {
                        AccountData account = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strDockAccount);
                        if (account != null)
                        {
                            comboAccount.SelectedIndex = accountDataList.IndexOf(account);
                        }
                    }
                    #endregion
                    break;


            }
        }

        /// <summary>
        /// 訂閱報價
        /// </summary>
        /// <param name="symbol"></param>
        private void DoSubSymbol(string symbol)
        {
            // An empty symbol or a missing connection is skipped. The subscribe runs on a new
            // thread and its exceptions are only logged, so a failed subscribe just leaves the
            // grid unchanged.
            if (symbol == "" || QuoteAPI == null)
                return;
            new Thread(() =>
            {
                try
                {
                    Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }).Start();
        }

        /// <summary>
        /// 取消報價
        /// </summary>
        /// <param name="symbol"></param>
        private void DoUnSubSymbol(string symbol)
        {
            // Same pattern as DoSubSymbol: a new thread per call, with errors logged. SetData and
            // ClearData call it before the symbol changes.
            if (symbol == "" || QuoteAPI == null)
                return;
            new Thread(() =>
            {
                try
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }).Start();
        }

        /// <summary>
        /// 接收即時報價
        /// </summary>
        /// <param name="SecurityType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only DataType 1 is handled. SecurityType 2 carries QuoteDataFuture and 3 carries
                // QuoteDataOption; any other type is ignored.
                if (DataType == 1)
                {
                    GarviRex.QuoteDataFuture future;
                    GarviRex.QuoteDataOption option;
                    string ask, bid, trade, reference, opening, high, low, upper, lower;
                    int tradeSize;
                    int askColor, bidColor, tradeColor;
                    switch (SecurityType)
                    {
                        case 2:
                            future = (GarviRex.QuoteDataFuture)QuoteData;
                            // A quote for a symbol other than the current one is unsubscribed and
                            // dropped here. This keeps leftovers from a replaced symbol out of the
                            // rows.
                            if (future.Symbol != orderData.Symbol)
                            {
                                Quote.UnSubSymbol(QuoteAPI, 1, future.Symbol);
                                return;
                            }
                            // long.MinValue marks a missing price and shows as empty text. Other
                            // values go through Util.ConvertToDisplay, whose text other methods
                            // here split on ' ' and '/' for fractional symbols.
                            ask = future.Ask == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.Ask);
                            bid = future.Bid == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.Bid);
                            trade = future.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.TradingPrice);
                            reference = future.ReferencePrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.ReferencePrice);
                            opening = future.OpeningPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.OpeningPrice);
                            high = future.HighPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.HighPrice);
                            low = future.LowPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.LowPrice);
                            upper = future.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.UpperLimitPrice);
                            lower = future.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.LowerLimitPrice);
                            tradeSize = future.TradeQuantity;

                            string tradeQ = tradeSize.ToString();

                            // Colors compare against the reference price, or yesterday's close
                            // when no reference is set. All three colors are computed with the Buy
                            // direction.
                            long referencePrice = future.ReferencePrice;
                            if (referencePrice == long.MinValue)
                                referencePrice = future.YClosedPrice;

                            bidColor = Common.getColorType((int)TradeDirection.Buy, future.Bid, referencePrice, future.UpperLimitPrice, future.LowerLimitPrice);
                            askColor = Common.getColorType((int)TradeDirection.Buy, future.Ask, referencePrice, future.UpperLimitPrice, future.LowerLimitPrice);
                            tradeColor = Common.getColorType((int)TradeDirection.Buy, future.TradingPrice, referencePrice, future.UpperLimitPrice, future.LowerLimitPrice);

                            // The trade date and the value at index 125 are stored per symbol as
                            // "TradeDate;GroupType" for the session label in the confirmation
                            // window.
                            nTradeDate = future.TradeDate;
                            nGroupType = (int)future.GetValueFromIndex(125);	
                            SymboltoQuoteStatus[future.Symbol] = nTradeDate.ToString() + ";" + nGroupType.ToString(); //TradeDate&GroupType

                            // The snapshot is recreated if missing, then every field is
                            // overwritten, so nothing from an earlier symbol's quote remains.
                            if (quoteData == null)
                                quoteData = new MiniQuoteData();
                            quoteData.Exchange = future.Exchange;
                            quoteData.Ask = ask;
                            quoteData.Bid = bid;
                            quoteData.Ask = ask;
                            quoteData.BidVolume = future.BidVolume;
                            quoteData.AskVolume = future.AskVolume;
                            quoteData.TradingPrice = trade;
                            quoteData.ReferencePrice = reference;
                            quoteData.OpeningPrice = opening;
                            quoteData.HighPrice = high;
                            quoteData.LowPrice = low;
                            quoteData.UpperLimitPrice = upper;
                            quoteData.LowerLimitPrice = lower;

                            quoteData.ColorBid = bidColor;
                            quoteData.ColorAsk = askColor;
                            quoteData.ColorTrade = tradeColor;
                            quoteData.ColorUpper = 3;
                            quoteData.ColorLower = 4;

                            // TWF futures show the upper and lower limit prices in rows 0 and 3,
                            // and other futures show the high and low. SetData picks the matching
                            // row titles when the symbol changes.
                            if (dataList.Count > 3)
                            {
                                if (future.Symbol.Contains("TC.F.TWF."))
                                {
                                    dataList[0].Value = quoteData.UpperLimitPrice;
                                }
                                else
                                {
                                    dataList[0].Value = quoteData.HighPrice;
                                }

                                dataList[0].Color = quoteData.ColorUpper;

                                dataList[1].Value = quoteData.Ask;
                                dataList[1].Color = quoteData.ColorAsk;

                                dataList[2].Value = quoteData.Bid;
                                dataList[2].Color = quoteData.ColorBid;

                                if (future.Symbol.Contains("TC.F.TWF."))
                                {
                                    dataList[3].Value = quoteData.LowerLimitPrice;
                                }
                                else
                                {
                                    dataList[3].Value = quoteData.LowPrice;
                                }
                                dataList[3].Color = quoteData.ColorLower;
                            }
                            break;
                        case 3:
                            // Option quotes follow the same steps as futures, including the
                            // unsubscribe of stray symbols and the stored quote status.
                            option = (GarviRex.QuoteDataOption)QuoteData;
                            if (option.Symbol != orderData.Symbol)
                            {
                                Quote.UnSubSymbol(QuoteAPI, 1, option.Symbol);
                                return;
                            }
                            ask = option.Ask == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.Ask);
                            bid = option.Bid == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.Bid);
                            trade = option.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.TradingPrice);
                            reference = option.ReferencePrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.ReferencePrice);
                            opening = option.OpeningPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.OpeningPrice);
                            high = option.HighPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.HighPrice);
                            low = option.LowPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.LowPrice);
                            upper = option.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.UpperLimitPrice);
                            lower = option.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.LowerLimitPrice);
                            tradeSize = option.TradeQuantity;

                            tradeQ = tradeSize.ToString();

                            referencePrice = option.ReferencePrice;
                            if (referencePrice == long.MinValue)
                                referencePrice = option.YClosedPrice;

                            bidColor = Common.getColorType((int)TradeDirection.Buy, option.Bid, referencePrice, option.UpperLimitPrice, option.LowerLimitPrice);
                            askColor = Common.getColorType((int)TradeDirection.Buy, option.Ask, referencePrice, option.UpperLimitPrice, option.LowerLimitPrice);
                            tradeColor = Common.getColorType((int)TradeDirection.Buy, option.TradingPrice, referencePrice, option.UpperLimitPrice, option.LowerLimitPrice);

                            nTradeDate = option.TradeDate;
                            nGroupType = (int)option.GetValueFromIndex(125);
                            SymboltoQuoteStatus[option.Symbol] = nTradeDate.ToString() + ";" + nGroupType.ToString(); 

                            if (quoteData == null)
                                quoteData = new MiniQuoteData();
                            quoteData.Exchange = option.Exchange;
                            quoteData.Ask = ask;
                            quoteData.Bid = bid;
                            quoteData.Ask = ask;
                            quoteData.BidVolume = option.BidVolume;
                            quoteData.AskVolume = option.AskVolume;
                            quoteData.TradingPrice = trade;
                            quoteData.ReferencePrice = reference;
                            quoteData.OpeningPrice = opening;
                            quoteData.HighPrice = high;
                            quoteData.LowPrice = low;
                            quoteData.UpperLimitPrice = upper;
                            quoteData.LowerLimitPrice = lower;

                            quoteData.ColorBid = bidColor;
                            quoteData.ColorAsk = askColor;
                            quoteData.ColorTrade = tradeColor;
                            quoteData.ColorUpper = 3;
                            quoteData.ColorLower = 4;

                            // Options always show the limit prices in rows 0 and 3, whatever the
                            // exchange.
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
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Loads a symbol into the panel. Types 99 and 100 turn the given side around and disable
        /// the other button for closing. Any other type selects the order-type item whose Tag
        /// equals it, so 2 gives LIMIT. Fields are updated at once, control updates are queued at
        /// ContextIdle, and the quote subscription comes last.
        /// </summary>
        public void SetData(int type, string strAccount, string symbol, string symbolName, int qty, int side, string price = "")
        {
            try
            {
                // Refused while a repeat run is active, because the run keeps sending the order
                // already prepared. Esc stops the run.
                if (tm_Order != null && tm_Order.IsEnabled)
                {
                    MessageBox.Show("連續下單執行中 勿擾 esc可停止");
                    return;
                }
                if (symbollock == true && acclock == true)
                {
                    return;
                }
               
                
                // InstrumentInfo supplies the tick size, tick list, trading hours, denominator and
                // allowed time in force. Everything below depends on it.
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);

                string strTickSize = info.TickSize;

                // The tick-size list goes into a shared Common map keyed by symbol, before any of
                // the values are checked.
                Common.dict_SymbolToTicksizeList[symbol] = info.TickSizeList;

                // For TWF symbols, TradableTime is split into "HH:MM~HH:MM" pairs. Colons are
                // dropped, and 800 is added to each HHMM, subtracting 2400 above 2400. So
                // "00:45~05:00" becomes "0845~1300" and "17:00~21:00" becomes "0100~0500". A pair
                // without '~' throws, and the outer catch skips the rest of SetData.
                if (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."))
                {
                    string[] trades = info.TradableTime.Split(';');
                    string ori = "";
                    foreach (string str in trades)
                    {
                        string[] vals = str.Split('~');
                        vals[0] = vals[0].Replace(":", "");
                        vals[1] = vals[1].Replace(":", "");

                        int val1=0, val2=0;

                        int.TryParse(vals[0],out val1);
                        int.TryParse(vals[1],out val2);
                        
                        val1 = val1 + 800;
                        if(val1>2400)
                        {
                            val1 = val1 - 2400;
                        }
                        val2 = val2 + 800;
                        if (val2 > 2400)
                        {
                            val2 = val2 - 2400;
                        }
                        string va01 = string.Format("{0:0000}", val1);
                        string va02 = string.Format("{0:0000}", val2);

                        //修正TradableTime錯誤
                        ori = ori + va01 + "~" + va02 + ";";
                    }
                    ori = ori.TrimEnd(';');
                    SymboltoTradeTime[symbol] = ori;
                }

                // On failure, TryParse leaves m_priceInterval at 0, which makes the fraction
                // steppers do nothing. The failure is logged with the symbol.
                if (decimal.TryParse(strTickSize, out m_priceInterval))
                {
                    
                        decimal.TryParse(strTickSize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "TickSize error!! symbol=" + symbol });
                }
                // A zero or negative quantity becomes 1, so a loaded symbol always starts with a
                // positive size.
                if (qty <= 0)
                {
                    qty = 1;
                }
                // A new OrderBoxData is built only when there is no symbol yet. The account fields
                // are copied so the selected account survives. Otherwise the existing object is
                // updated in place after the old symbol is unsubscribed.
                if (orderData == null
                    || String.IsNullOrEmpty(orderData.Symbol))
                {
                    OrderBoxData oldData = orderData;
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    if (oldData != null)
                    {
                        orderData.Account = oldData.Account;
                        orderData.AccountID = oldData.AccountID;
                        orderData.AccountName = oldData.AccountName;
                        orderData.BrokerID = oldData.BrokerID;
                    }
                    this.DataContext = orderData;

                    if (dataList.Count > 3)
                    {
                        if (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."))
                        {
                            dataList[0].Title = Func.GetResource("BraroVan.OrderBox.k03", null).ToString();
                            dataList[3].Title = Func.GetResource("BraroVan.OrderBox.k04", null).ToString();
                        }
                        else
                        {
                            dataList[0].Title = Func.GetResource("BraroVan.OrderBox.k06", null).ToString();
                            dataList[3].Title = Func.GetResource("BraroVan.OrderBox.k07", null).ToString();
                        }
                    }

                }
                else
                {
                    DoUnSubSymbol(orderData.Symbol);
                    // Row titles switch only when the TWF futures/options status differs between
                    // the old and new symbol; otherwise the current titles already fit.
                    bool isoldFutureOption = orderData.Symbol.Contains("TC.F.TWF.") || orderData.Symbol.Contains("TC.O.TWF.");
                    bool newFutureOption = symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF.");
                    orderData.Symbol = symbol;
                    if (isoldFutureOption != newFutureOption)
                    {
                        if (dataList.Count > 3)
                        {
                            if (newFutureOption)
                            {
                                dataList[0].Title = Func.GetResource("BraroVan.OrderBox.k03", null).ToString();
                                dataList[3].Title = Func.GetResource("BraroVan.OrderBox.k04", null).ToString();
                            }
                            else
                            {
                                dataList[0].Title = Func.GetResource("BraroVan.OrderBox.k06", null).ToString();
                                dataList[3].Title = Func.GetResource("BraroVan.OrderBox.k07", null).ToString();
                            }
                        }

                    }

                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Qty = qty;
                }

                // A failed parse sets nDeno to 0, which every Deno > 1 check treats like a
                // non-fractional symbol.
                int nDeno = 1;
                int.TryParse(info.Denominator, out nDeno);
                //if it's fractional we should parse it ex. 99 1/4 and display as two separate values
                //whole value in Price text box and fraction in Fraction_ text box

                orderData.Deno = nDeno;

                TimeInForceList = info.TradableTimeInForce;

                // A time-in-force choice is shown only if the instrument lists it.
                // ComboOrderType_SelectionChanged narrows this further per order type.
                if (TimeInForceList.Contains("ROD"))
                {
                    orderData.RODVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                }

                if (TimeInForceList.Contains("IOC"))
                {
                    orderData.IOCVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                }

                if (TimeInForceList.Contains("FOK"))
                {
                    orderData.FOKVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                }
                // Advanced items are shown and both stop flags hidden again for every new symbol.
                orderData.AdvanceItemVisibility = System.Windows.Visibility.Visible;
                orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
                orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;

                // Set before GetOrderTypeMatrix, because the rebuild reads it to preselect LIMIT,
                // and the LIMIT branch of the selection handler reads it to prefill the price.
                SelectedPrice = price;

                // When TradeAPI is connected, this queues the combo rebuild at Normal priority,
                // ahead of the ContextIdle work below. The order-type items therefore exist when
                // that work picks one by Tag.
                GetOrderTypeMatrix();


                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {

                        // The change of the symbol code symbol is done in the Textbox changed event, so we don't want that event to be triggered here.
                        Text_Contract.DropDownClosing -= new RoutedPropertyChangingEventHandler<bool>(Text_Contract_DropDownClosing);

                        // The box shows the name when there is one, otherwise the raw symbol.
                        if (symbolName == "" || symbolName == null)
                        {
                            Text_Contract.Text = symbol;
                        }
                        else
                        {
                            Text_Contract.Text = symbolName;
                        }
                        Text_Contract.DropDownClosing += new RoutedPropertyChangingEventHandler<bool>(Text_Contract_DropDownClosing);

                        //Parse the price 2 3/16 into its respective parts so it can be inserted to the two textboxes, Price and Fraction

                        string fraction = "";

                        // For fractional symbols, "99 3/16" splits into "99" and "3". A price
                        // without '/' keeps the whole text in the price box and leaves the
                        // fraction empty.
                        if (orderData.Deno > 1)
                        {
                            if (price.Contains('/'))
                            {
                                string[] priceAndFraction = price.Split(' ');
                                string[] denominator = priceAndFraction[1].Split('/');
                                price = priceAndFraction[0];
                                fraction = denominator[0];
                            }

                            // The denominator labels read like "/16". CalcTickPrice2 and
                            // PlaceFutureOptionOrder append them to build the full price text.
                            tbPriceDeno.Text = "/" + orderData.Deno.ToString();
                            tbStopPriceDeno.Text = "/" + orderData.Deno.ToString();

                            ButtonSpinner_PriceFraction.Visibility = System.Windows.Visibility.Visible;
                            ButtonSpinner_StopPriceFraction.Visibility = System.Windows.Visibility.Visible;
                            tbPriceDeno.Visibility = System.Windows.Visibility.Visible;
                            tbStopPriceDeno.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ButtonSpinner_PriceFraction.Visibility = System.Windows.Visibility.Collapsed;
                            ButtonSpinner_StopPriceFraction.Visibility = System.Windows.Visibility.Collapsed;
                            tbPriceDeno.Visibility = System.Windows.Visibility.Collapsed;
                            tbStopPriceDeno.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        Text_Price.Text = price;
                        Text_StopPrice.Text = "";
                        Text_PriceFraction.Text = fraction;
                        Text_StopPriceFraction.Text = "";

                        // Both buttons are enabled on every load; the close modes below then
                        // disable one.
                        ButtonBuy.IsEnabled = true;
                        ButtonSell.IsEnabled = true;
                        if (type == 99)//特殊快速 平母單(原本買的 改下賣)
                        {
                            // A Sell side becomes Buy with the Sell button disabled, and Buy
                            // becomes Sell with the Buy button disabled, leaving only the closing
                            // direction clickable.
                            if (orderData.Side == (int)TradeDirection.Sell)
                            {
                                orderData.Side = 1;
                                ButtonSell.IsEnabled = false;
                            }
                            else if (orderData.Side == (int)TradeDirection.Buy)
                            {
                                orderData.Side = 2;
                                ButtonBuy.IsEnabled = false;
                            }

                            Text_Qty.Value = orderData.Qty;

                            // With a target account, the close settings are applied now if the
                            // dock account is already known, or when tm_SetCloseOrder fires
                            // otherwise. Stopping and starting it gives the full 200 seconds
                            // again.
                            if (strAccount != "")
                            {
                                strSelectedAccount = strAccount;
                                if (strDockAccount != "")
                                {
                                    DoCloseOrderSetAccount();
                                }
                                else
                                {
                                    if (tm_SetCloseOrder != null)
                                    {
                                        if (tm_SetCloseOrder.IsEnabled)
                                        {
                                            tm_SetCloseOrder.Stop();
                                        }
                                        tm_SetCloseOrder.Start();
                                    }
                                }
                            }
                        }
                        else if (type == 100)//特殊快速 平子單(原本賣的 改下買)
                        {
                            // Type 100 takes the same steps as type 99.
                            if (orderData.Side == (int)TradeDirection.Sell)
                            {
                                orderData.Side = 1;
                                ButtonSell.IsEnabled = false;
                            }
                            else if (orderData.Side == (int)TradeDirection.Buy)
                            {
                                orderData.Side = 2;
                                ButtonBuy.IsEnabled = false;
                            }

                            Text_Qty.Value = orderData.Qty;
                            if (strAccount != "")
                            {
                                strSelectedAccount = strAccount;
                                if (strDockAccount != "")
                                {
                                    DoCloseOrderSetAccount();
                                }
                                else
                                {
                                    if (tm_SetCloseOrder != null)
                                    {
                                        if (tm_SetCloseOrder.IsEnabled)
                                        {
                                            tm_SetCloseOrder.Stop();
                                        }
                                        tm_SetCloseOrder.Start();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Normal entry re-enables position effect, which the close modes
                            // disable, and selects tag "4". It then picks the order type whose Tag
                            // equals type; with no match, the selection made by GetOrderTypeMatrix
                            // stays.
                            ComboPositionEffect.IsEnabled = true;
                            foreach (ComboBoxItem obj in ComboPositionEffect.Items)
                            {
                                if (obj.Tag.ToString() == "4")
                                {
                                    ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(obj);
                                    break;
                                }
                            }
                            orderData.Side = side;
                            orderData.Qty = qty;
                            Text_Qty.Value = qty;
                            foreach (ComboBoxItem obj in ComboOrderType.Items)
                            {
                                if (obj.Tag.ToString() == type.ToString())
                                {
                                    ComboOrderType.SelectedItem = obj;
                                }
                            }
                            // Time in force goes back to the first item, which PlaceOrder sends as
                            // code 1.
                            ComboTimeInForce.SelectedIndex = 0;
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));

                // The subscription runs on the calling thread, while the UI work above is only
                // queued.
                if (QuoteAPI != null)
                {
                    Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 平倉下單設定帳號
        /// </summary>
        private void SetCloseOrder_function(object state, EventArgs e)
        {
            // The timer stops itself before applying the close settings, so it fires once per
            // start.
            if (tm_SetCloseOrder != null)
            {
                if (tm_SetCloseOrder.IsEnabled)
                {
                    tm_SetCloseOrder.Stop();
                }
            }
            DoCloseOrderSetAccount();
        }

        /// <summary>
        /// Sets the panel up for closing: the target account unless locked, position effect tag "1"
        /// with the combo disabled, MARKET (tag "1") or else the first order type, and the second
        /// time-in-force item. It is queued at ContextIdle, behind SetData's UI work at the same
        /// priority.
        /// </summary>
        private void DoCloseOrderSetAccount()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    if (orderData.Account != strSelectedAccount && comboAccount.Items.Count > 0 && acclock == false)
                    {
                        AccountData account = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strSelectedAccount);
                        if (account != null)
                        {
                            comboAccount.SelectedIndex = accountDataList.IndexOf(account);
                        }
                    }

                    foreach (ComboBoxItem obj in ComboPositionEffect.Items)
                    {
                        if (obj.Tag.ToString() == "1")
                        {
                            ComboPositionEffect.SelectedItem = obj;
                        }
                    }
                    ComboPositionEffect.IsEnabled = false;

                    //先預設為市價
                    bool marketFlag = false;
                    // In the rebuilt list, MARKET is tag "1". If the account's matrix has no
                    // MARKET, the first item is taken.
                    foreach (ComboBoxItem obj in ComboOrderType.Items)
                    {
                        if (obj.Tag.ToString() == "1")
                        {
                            ComboOrderType.SelectedItem = obj;
                            marketFlag = true;
                            break;
                        }
                    }
                    if (!marketFlag)
                    {
                        ComboOrderType.SelectedIndex = 0;
                    }

                    // The second time-in-force item, which PlaceOrder sends as code 2.
                    ComboTimeInForce.SelectedIndex = 1;
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void PlaceOrder()
        {
            // With no selected account, a click does nothing at all, not even a message.
            if (selectedAccount == null)
            {
                return;
            }

            try
            {
                // A combo with no selection gives a null item, and the outer catch logs the
                // exception, so no order is built.
                ComboBoxItem posItem = ComboPositionEffect.SelectedItem as ComboBoxItem;
                int posEffect = int.Parse(posItem.Tag.ToString());

                ComboBoxItem typeItem = ComboOrderType.SelectedItem as ComboBoxItem;
                int type = int.Parse(typeItem.Tag.ToString());

                ComboBoxItem tifItem = ComboTimeInForce.SelectedItem as ComboBoxItem;
                // The time-in-force code is the selected index plus one, so the item order in
                // ComboTimeInForce decides the code: index 0 sends 1 and index 1 sends 2.
                int tif = ComboTimeInForce.SelectedIndex + 1;

                orderData.PositionEffect = posItem.Content.ToString();
                orderData.OrderType = typeItem.Content.ToString();
                orderData.TimeInForce = tifItem.Content.ToString();

                if (orderData.Qty > 0)
                {
                    
                    // Only TC.F. and TC.O. symbols go on to PlaceFutureOptionOrder. Other symbols
                    // and a zero quantity do nothing.
                    if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {
                        bool bOK = true;
                        PlaceFutureOptionOrder(posEffect, type, tif, out bOK);

                        TextBox textBox = Common.FindVisualChild<TextBox>(Text_Qty);
                        if (textBox != null)
                        {
                            textBox.Focus();
                        }

                        // 下單不成功(價格錯誤) 不視窗關閉
                        if (bOK == true)
                        {
                            // This applies only when the panel sits directly in an OrderBoxWindow.
                            // Docked panels keep their data after an order.
                            OrderBoxWindow window = this.Parent as OrderBoxWindow;
                            if (window != null)
                            {
                                if (orderData.Symbol != null && orderData.Symbol != "")
                                {
                                    ClearData();
                                }
                                Application.Current.MainWindow.Focus();
                                window.Hide();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private string GetGUID()
        {
            // The "N" format gives 32 hex digits without hyphens, used as a group id.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The order last prepared by PlaceFutureOptionOrder. DoOrder_function sends this same
        /// instance on every tick and from every worker thread. A new click replaces it only when
        /// no run is active, since the Buy and Sell handlers refuse during a run.
        /// </summary>
        NOPFutOpt futopt;
        /// <summary>
        /// Builds futopt from the form, shows the confirmation window unless CheckConfirm is
        /// ticked, and then starts tm_Order instead of sending; the sends happen in
        /// DoOrder_function. bOK starts true, so PlaceOrder counts any return other than a failed
        /// price check or a cancelled confirmation as success.
        /// </summary>
        void PlaceFutureOptionOrder(int PositionEffect, int OrderType, int TimeInForce, out bool bOK)
        {
            bOK = true;

            if (selectedAccount == null) return;
            try
            {
                string account = selectedAccount.Account;
                string contract = orderData.Contract;
                string broker = selectedAccount.BrokerID;
                // An empty account or broker returns before futopt is replaced, leaving the
                // previous order object in place.
                if (account == "" || broker == "")
                {
                    return;
                }
                int daytradeFlag = 0;
                // The day-trade flag is 1 when CheckDayTrade is ticked and 0 otherwise, including
                // when its state is null.
                if (CheckDayTrade.IsChecked == true)
                {
                    daytradeFlag = 1;
                }

                futopt = new NOPFutOpt();

                //Set order specifications
                futopt.Symbol = orderData.Symbol;
                futopt.BrokerID = broker;
                futopt.Account = account;
                futopt.OrderQty = orderData.Qty;
                futopt.Strategy = "BraroVan PlaceOrder";
                // UserKey1 and UserKey3 tag the order with the member and this panel, and Strategy
                // names the entry point.
                futopt.UserKey1 = Member.MemberID;
                futopt.UserKey3 = "BraroVan";
                futopt.TimeInForce = TimeInForce;
                futopt.PositionEffect = PositionEffect;
                futopt.OrderType = OrderType;
                futopt.DayTrade = daytradeFlag;

                string priceString = "";
                string stopPriceString = "";

                // Prices are kept twice: futopt gets the Util.ConvertToTrade integer as text, and
                // priceString gets the display text for the confirmation window. Market and MWP
                // send price "0".
                switch (OrderType)
                {
                    case 1: //Market
                        futopt.Price = "0";
                        priceString = Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                        break;
                    case 2: //Limit
                        //Parse the price with fraction. Example: 99 3/16
                        string price = "";
                        // Only the whole-number box is checked with Double.TryParse. The fraction
                        // box is joined as is, so "99", "3" and "/16" become "99 3/16".
                        if (!Double.TryParse(Text_Price.Text, out _))
                        {
                            new TCoreAPI.DialogWindow(false)
                            {
                                Owner = Application.Current.MainWindow,
                                txtBlock1 = { Text = Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString() },
                                btn_no = { Visibility = Visibility.Collapsed },
                                btn_ok = { Margin = new System.Windows.Thickness(0) },
                            }.ShowDialog();
                            bOK = false;
                            return;
                        }
                        if (orderData.Deno > 1)
                        {
                            price = Text_Price.Text + " " + Text_PriceFraction.Text + tbPriceDeno.Text;
                        }
                        else
                        {
                            price = Text_Price.Text;
                        }
                        
                        priceString = price;

                        long nPrice = Util.ConvertToTrade(orderData.Symbol, price);

                        futopt.Price = nPrice.ToString();

                        break;
                    case 3: //stop
                        // The stop type converts its input without a parse check. Its price is
                        // "0", and the window shows the market label.
                        string stopPrice = "";
                        if (orderData.Deno > 1)
                        {
                            stopPrice = Text_StopPrice.Text + " " + Text_StopPriceFraction.Text + tbStopPriceDeno.Text;
                        }
                        else
                        {
                            stopPrice = Text_StopPrice.Text;
                        }
                        priceString = Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                        stopPriceString = stopPrice;

                        long stop = Util.ConvertToTrade(orderData.Symbol, stopPrice);

                        futopt.StopPrice = stop.ToString();
                        futopt.Price = (0).ToString();
                        break;
                    case 4://stop limit
                        //Parse the price with fraction. Example: 99 3/16
                        string price2 = "";
                        string stopPrice2 = "";
                        // Stop-limit requires both whole-number boxes to parse before either price
                        // is converted.
                        if (!Double.TryParse(Text_Price.Text, out _) || !(Double.TryParse(Text_StopPrice.Text, out _)))
                        {
                            new TCoreAPI.DialogWindow(false)
                            {
                                Owner = Application.Current.MainWindow,
                                txtBlock1 = { Text = Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString() },
                                btn_no = { Visibility = Visibility.Collapsed },
                                btn_ok = { Margin = new System.Windows.Thickness(0) },
                            }.ShowDialog();
                            bOK = false;
                            return;
                        }
                        
                        if (orderData.Deno > 1)
                        {
                            stopPrice2 = Text_StopPrice.Text + " " + Text_StopPriceFraction.Text + tbStopPriceDeno.Text;
                            price2 = Text_Price.Text + " " + Text_PriceFraction.Text + tbPriceDeno.Text;
                        }
                        else
                        {
                            price2 = Text_Price.Text;
                            stopPrice2 = Text_StopPrice.Text;
                        }

                        priceString = price2;
                        stopPriceString = stopPrice2;

                        long stop2 = Util.ConvertToTrade(orderData.Symbol, stopPrice2);

                        futopt.StopPrice = stop2.ToString();

                        long price3 = Util.ConvertToTrade(orderData.Symbol, price2);

                        futopt.Price = price3.ToString();


                        break;
                    case 25://MWP
                        futopt.Price = "0";
                        priceString = Func.GetResource("BraroVan.OrderBox.c18", "MWP").ToString();
                        break;
                }

                //Displaying the order confirmation window
                //---------------------------------------------
                string color = "Data";
                // color names the style for the side rows of the confirmation window, and bsChar
                // its button. A side other than 1 or 2 keeps "Data" and "N".
                string bsChar = "N";

                if (orderData.Side == 1)
                {
                    color = "Buy";
                    bsChar = "B";
                    orderData.BuySell = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                }
                else if (orderData.Side == 2)
                {
                    color = "Sell";
                    bsChar = "S";
                    orderData.BuySell = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                }

                string strtif = "none";
                // The time-in-force text is looked up from the selected item's content. Any other
                // content shows "none".
                if (orderData.TimeInForce == "ROD")
                    strtif = Func.GetResource("BraroVan.OrderBox.s32", "ROD").ToString(); //Fix From ROD to Rest Of Day
                else if (orderData.TimeInForce == "FOK")
                    strtif = Func.GetResource("BraroVan.OrderBox.s33", "FOK").ToString();
                else if (orderData.TimeInForce == "IOC")
                    strtif = Func.GetResource("BraroVan.OrderBox.s34", "IOC").ToString();

                // The confirmation window appears only while CheckConfirm is unticked. Ticking it
                // also stores EnableConfirmWindow "0" for later sessions.
                if (CheckConfirm.IsChecked == false)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] {
                            "[PlaceFutureOptionOrder] show OrderConfirmWindow "
                            + "●[Contracts]" + orderData.Contract
                            + " ●[Account]" + selectedAccount.Account
                            + " ●[Broker]" + selectedAccount.BrokerName
                            + " ●[Exchange]" + quoteData.Exchange
                            + " ●[BuySell]" + orderData.BuySell
                            + " ●[OpenClose]" + orderData.PositionEffect
                            + " ●[Type]" + orderData.OrderType + " / " + strtif
                            + " ●[Price]" + priceString
                            + " ●[Qty]" + orderData.Qty.ToString()});

                    OrderConfirmWindow conWin = new OrderConfirmWindow();
                    conWin.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s12", "Contracts").ToString(), orderData.Contract, "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), selectedAccount.Account, "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), quoteData.Exchange, "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s16", "BuySell").ToString(), orderData.BuySell, "Header", "Header", color, "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), orderData.PositionEffect, "Header", "Header", color, "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), orderData.OrderType + " / " + strtif, "Header", "Header", color, "Data");
                    if (stopPriceString != string.Empty)
                    {
                        conWin.AddData(Func.GetResource("BraroVan.OrderBox.s20", "StopPrice").ToString(), stopPriceString, "Header", "Header", "Data", "Data");
                    }
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), priceString, "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), orderData.Qty.ToString(), "Header", "Header", "Data", "Data");
                    conWin.AddData(Func.GetResource("BraroVan.OrderBox.s221", "DayTrade").ToString(), daytradeFlag == 1 ? Func.GetResource("BraroVan.OrderBox.s222", "DayTrade").ToString() : Func.GetResource("BraroVan.OrderBox.s223", "DayTrade").ToString(), "Header", "Header", "Data", "Data");
                    conWin.strBtnBS = bsChar;
                    conWin.FontSize = this.FontSize;
                    conWin.dbBtnFontsize = dbBtnFontsize;

                    // For TWF symbols, a session row is added from SymboltoTradeTime and
                    // SymboltoQuoteStatus. If either is missing, only a debug line is logged and
                    // the row is left out.
                    if (orderData.Symbol.Contains("TC.F.TWF") || orderData.Symbol.Contains("TC.O.TWF"))
                    {
                        try
                        {
                            string strtime = "";
                            if (!(SymboltoTradeTime.TryGetValue(orderData.Symbol, out strtime)))
                                strtime = "";

                            // vals holds the sessions from SymboltoTradeTime, indexed below by
                            // Common.getAfterIndex and Common.getMorningIndex.
                            string[] vals = strtime.Split(';');

                            string quotetime = "";
                            if (!(SymboltoQuoteStatus.TryGetValue(orderData.Symbol, out quotetime))) 
                                quotetime = "";
                            string[] quotestatus = quotetime.Split(';');
                            if (String.IsNullOrEmpty(strtime))
                                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[PlaceFutureOptionOrder] show OrderConfirmWindow TradeTime error!!! TradeTime=" + strtime });
                            if (String.IsNullOrEmpty(quotetime)) 
                                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[PlaceFutureOptionOrder] show OrderConfirmWindow QuoteStatus error!!! QuoteStatus=" + quotetime });
                            if (!String.IsNullOrEmpty(strtime) && !String.IsNullOrEmpty(quotetime))
                            {
                                string strt = "";
                                string time = "";
                                time = quotestatus[0];
                                int nspe = 0;
                                

                                // The holiday check uses the local time minus five hours, so at
                                // 03:00 it still uses the previous date. On a holiday the date
                                // moves forward a day at a time to the next trading date, which
                                // replaces the trade date in the label, and nspe is 2.
                                DateTime now = DateTime.Now.AddHours(-5);
                                string today = now.Year.ToString() + now.Month.ToString("00") + now.Day.ToString("00");//tomorrow尚未下至明日早盤，疑似假日
                                if (QuoteAPI.isHoliday(today, orderData.Symbol) == 1)
                                {
                                    //美西假日
                                    nspe = 2;
                                    while (QuoteAPI.isHoliday(today, orderData.Symbol) == 1)
                                    {
                                        now = now.AddDays(1);
                                        today = now.Year.ToString() + now.Month.ToString("00") + now.Day.ToString("00");
                                    }
                                    time = today;
                                }
                                //preopen時間改為由傳入值控制
                                else if (middayPreOrderOpenTime != 0 && middayPreOrderCloseTime != 0 && earlyPreOrderOpenTime != 0 && earlyPreOrderCloseTime != 0)
                                {
                                    // The clock is read in UTC+8 as HHMM, so 14:30 there gives
                                    // 1430. With the defaults, that falls in the 1400–1500 window
                                    // and sets nspe to 1, while 0600 falls in 0500–0845 and sets
                                    // 2. Both cases also need more than one session in vals.
                                    int timenow = DateTimeOffset.Now.ToOffset(new TimeSpan(8, 0, 0)).Hour * 100 + DateTimeOffset.Now.ToOffset(new TimeSpan(8, 0, 0)).Minute;
                                    if (middayPreOrderOpenTime <= timenow && timenow < middayPreOrderCloseTime && vals.Length > 1)
                                    {//中午前期單
                                        nspe = 1;
                                    }
                                    else if (earlyPreOrderOpenTime <= timenow && timenow < earlyPreOrderCloseTime && vals.Length > 1)
                                    {//清晨前期單
                                        nspe = 2;
                                    }
                                }
                             
                                // GroupType "0" gives an empty label. nspe 1, or GroupType "10" or
                                // "11" without nspe 2, gives the s26 label with the session at
                                // Common.getAfterIndex. Everything else gives the s25 label with
                                // the session at Common.getMorningIndex, or the only session. The
                                // row reads "label(date session)".
                                if (quotestatus[1] == "0")   // ex.TC.F.TWF.FITX.HOT 夜盤
                                {
                                    strt = "";
                                }
                                else if ((nspe == 1) || ((quotestatus[1] == "10" || quotestatus[1] == "11") && nspe != 2)) // 13:45 ~ end nspe==1
                                {
                                    strt = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();
                                    if (Common.getAfterIndex() < vals.Length)
                                    {
                                        time = time + " " + vals[Common.getAfterIndex()];
                                    }
                                }
                                else
                                {
                                    strt = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();
                                    if (Common.getMorningIndex() >= 0 && Common.getMorningIndex() < vals.Length)
                                    {
                                        time = time + " "+vals[Common.getMorningIndex()];
                                    }
                                    else if (vals.Length == 1) // ex 08450-13450盤中單
                                    {
                                        time = time + " " + vals[0];
                                    }
                                }
                                string as1 = strt + "(" + time + ")";
                                conWin.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), as1, "Header", "Header", "Data", "Data");
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    conWin.RecalculateLayout();
                    // Anything but OK clears bOK and returns, so the timer is not started and the
                    // form stays as it is.
                    if (conWin.ShowDialog() != true)
                    {
                        bOK = false;
                        return;
                    }
                }
                
                //---------------------------------------------

                string bsStr = "";
                // The side is copied only after confirmation, from orderData.Side as set by the
                // Buy or Sell handler.
                futopt.Side = orderData.Side;
                if (orderData.Side == 1)
                {
                    bsStr = "Buy";
                }
                else if (orderData.Side == 2)
                {
                    bsStr = "Sell";
                }
                bsStr += " Qty=" + orderData.Qty.ToString();
                JObject info = new JObject();

                info["MSG"] = bsStr;

                string orderFirst = "";
                List<string> conditions = new List<string>();

                if (conditions.Count > 0)
                {
                    if (orderFirst == "")
                    {
                        orderFirst = GetGUID();
                    }
                    info["COND"] = string.Join(",", conditions.ToArray());
                }				

                // Nothing is logged and no run starts while TradeAPI is not connected yet.
                if (TradeAPI != null)
                {
                    if (orderFirst != "")
                    {
                        if (conditions.Count == 1)
                        {
                            futopt.GroupID = "OTOID=" + orderFirst;
                            futopt.GroupType = 3;//OTO
                        }
                        else if (conditions.Count == 2)
                        {
                            futopt.GroupID = "OTOCOID=" + orderFirst;
                            futopt.GroupType = 4;//OTOCO
                        }
                    }

					futopt.Synthetic = 0;

                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[New Order] ●[Symbol]" + futopt.Symbol.ToString()
                            + " ●[BrokerID]" + futopt.BrokerID.ToString()
                            + " ●[Account]" + futopt.Account.ToString()
                            + " ●[OrderQty]" + futopt.OrderQty.ToString()
                            + " ●[UserKey1]" + futopt.UserKey1.ToString()
                            + " ●[UserKey2]" + futopt.UserKey2.ToString()
                            + " ●[UserKey3]" + futopt.UserKey3.ToString()
                            + " ●[Side]" + futopt.Side.ToString()
                            + " ●[OrderType]" + futopt.OrderType.ToString()
                            + " ●[PositionEffect]" + futopt.PositionEffect.ToString()
                            + " ●[TimeInForce]" + futopt.TimeInForce.ToString()
                            + " ●[Price]" + futopt.Price.ToString()
                            + " ●[StopPrice]" + futopt.StopPrice.ToString()
                            + " ●[TouchPrice]" + futopt.TouchPrice.ToString()
                            + " ●[TouchField]" + futopt.TouchField.ToString()
                            + " ●[TouchCondition]" + futopt.TouchCondition.ToString()
                            + " ●[GroupType]" + futopt.GroupType.ToString()
                            + " ●[GroupID]" + futopt.GroupID.ToString()
                            + " ●[ExtCommands]" + futopt.ExtCommands.ToString()});
                    // Instead of sending now, the count is reset and the timer started. The timer
                    // starts only after the user closes the message box, and its first tick comes
                    // one interval after that.
                    nCurrenctCount = 0;

                    if (tm_Order != null && !tm_Order.IsEnabled)
                    {
                        MessageBox.Show("連續下單執行中 啟動");
                        tm_Order.Start();
                    }
                    else
                    {
                        MessageBox.Show("連續下單執行中 勿擾 esc可停止");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Both side buttons refuse while a run is active, then set the side and go through
        /// PlaceOrder. LoadClosePositionSetting calls them directly with null event args.
        /// </summary>
        private void ButtonBuy_Click(object sender, RoutedEventArgs e)
        {
            if (tm_Order != null)
            {
                if (tm_Order.IsEnabled == true)
                {
                    MessageBox.Show("連續下單執行中 勿擾 esc可停止");
                    return;
                }
            }

            orderData.Side = (int)TradeDirection.Buy;
            PlaceOrder();
        }

        private void ButtonSell_Click(object sender, RoutedEventArgs e)
        {
            if (tm_Order != null)
            {
                if (tm_Order.IsEnabled == true)
                {
                    MessageBox.Show("連續下單執行中 勿擾 esc可停止");
                    return;
                }
            }

            orderData.Side = (int)TradeDirection.Sell;
            PlaceOrder();
        }

        /// <summary>
        /// The spinner arrows and the mouse wheel move the whole price by one step through
        /// CalcTickPrice. The fraction spinners use CalcTickPrice2 instead.
        /// </summary>
        private void ButtonSpinner_Price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (!ButtonSpinner_Price.IsEnabled)
                return;

            int intervalChange = 0;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                intervalChange = 1;
            }
            else
            {
                intervalChange = -1;
            }

            CalcTickPrice(Text_Price, intervalChange);
        }
        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ButtonSpinner_Price.IsEnabled)
                return;

            // A wheel delta of zero does nothing. This handler leaves e.Handled unset, unlike the
            // fraction spinners.
            if (e.Delta > 0)
            {
                CalcTickPrice(Text_Price, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_Price, -1);
            }
        }

        private void ButtonSpinner_StopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (!ButtonSpinner_StopPrice.IsEnabled)
                return;

            int intervalChange = 0;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                intervalChange = 1;
            }
            else
            {
                intervalChange = -1;
            }

            CalcTickPrice(Text_StopPrice, intervalChange);
        }
        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ButtonSpinner_StopPrice.IsEnabled)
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

        private void ButtonSpinner_PriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (!ButtonSpinner_PriceFraction.IsEnabled)
                return;

            int intervalChange = 0;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                intervalChange = 1;
            }
            else
            {
                intervalChange = -1;
            }
            CalcTickPrice2(Text_Price, Text_PriceFraction, intervalChange);
        }
        private void ButtonSpinner_PriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ButtonSpinner_PriceFraction.IsEnabled)
                return;

            if (e.Delta > 0)
            {
                CalcTickPrice2(Text_Price, Text_PriceFraction, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice2(Text_Price, Text_PriceFraction, -1);
            }
            // Marking the wheel event handled keeps it from reaching a parent that would scroll.
            e.Handled = true;
        }

        private void ButtonSpinner_StopPriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (!ButtonSpinner_StopPriceFraction.IsEnabled)
                return;
                
            int intervalChange = 0;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                intervalChange = 1;
            }
            else
            {
                intervalChange = -1;
            }

            CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, intervalChange);
        }
        private void ButtonSpinner_StopPriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ButtonSpinner_StopPriceFraction.IsEnabled)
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

        /// <summary>
        /// Steps a price box by diff ticks. For fractional symbols only the whole number moves, by
        /// exactly diff, so "99" goes to "100". Otherwise the tick times 10,000,000,000 is added to
        /// the ConvertToTrade value: with a tick of 0.5 and diff 1, that adds 5,000,000,000 before
        /// ConvertToDisplay.
        /// </summary>
        private void CalcTickPrice(TextBox textBox, int diff)
        {

            long tempPrice = Util.ConvertToTrade(orderData.Symbol, textBox.Text);

            // The interval is refreshed from the current price and direction on every step, and
            // the result is kept in m_priceInterval for CalcTickPrice2.
            m_priceInterval = Common.GetInterval(orderData.Symbol, tempPrice, diff, m_priceInterval);

            // A zero interval leaves the box as it is.
            if (m_priceInterval == 0)
            {
                return;
            }

            if (m_priceInterval > 0)
            {
                try
                {
                    long startPrice = (long)(m_priceInterval * 10000000000);
    
                    string result = "";

                    if (orderData.Deno > 1)//regular fractional instruments 99 5/6
                    {
                        long.TryParse(textBox.Text, out tempPrice);

                        tempPrice += diff;

                        result = tempPrice.ToString();   
                    }
                    else
                    {
                        tempPrice += diff*startPrice;

                        result = Util.ConvertToDisplay(orderData.Symbol, tempPrice);
                    }
                    textBox.Text = result;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }
        /// <summary>
        /// Steps a fractional price through its integer form. The two boxes and the price
        /// denominator label are joined as "99 3/16", converted, moved by diff times the tick
        /// scaled by 10,000,000,000, and displayed again. A result with '/' splits back into both
        /// boxes; one without it puts "0" in the fraction box.
        /// </summary>
        private void CalcTickPrice2(TextBox textBox, TextBox textBoxFraction, int diff)
        {
            if (m_priceInterval == 0)
            {
                return;
            }

            if (m_priceInterval > 0)
            {
                try
                {
                    // The stop boxes also use tbPriceDeno; SetData gives it the same text as
                    // tbStopPriceDeno.
                    string price = textBox.Text + " " + textBoxFraction.Text + tbPriceDeno.Text;

                    long oldprice = Util.ConvertToTrade(orderData.Symbol, price);

                    long startPrice = (long)(m_priceInterval * 10000000000);
                    oldprice += diff * startPrice;
                    string newprice = Util.ConvertToDisplay(orderData.Symbol, oldprice);

                    if (newprice.Contains("/"))
                    {
                        string[] priceAndFraction = newprice.Split(' ');
                        string[] denominator = priceAndFraction[1].Split('/');
                        textBox.Text = priceAndFraction[0];
                        textBoxFraction.Text = denominator[0];
                    }
                    else
                    {
                        textBoxFraction.Text = "0";
                        textBox.Text = newprice;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }
        /// <summary>
        /// Picking a lookup entry loads it as LIMIT with quantity 1 and side 1. Closing the list
        /// without a selection, or on an entry with no ID, changes nothing.
        /// </summary>
        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            if (Text_Contract.SelectedItem == null)
            {
                return;
            }
            SymbolLookupData lookupData = Text_Contract.SelectedItem as SymbolLookupData;
            string symbol = lookupData.ID;
            string name = lookupData.Name;
            if (lookupData.ID != null && lookupData.ID != "")
            {
                SetData(2, "", lookupData.ID, lookupData.Name, 1, 1);
               
            }
        }


        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            DoSymbolLookup(Text_Contract.Text);
        }

        /// <summary>
        /// The lookup runs on the calling thread, and only the list update is queued. An empty
        /// text, no result, or a first entry containing "(null)" clears the list. Each entry is
        /// "ID,Name"; entries without a comma or with '^' in the ID are skipped.
        /// </summary>
        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;

                if (symbol != "")
                {
                    strList = Quote.SymbolLookup(QuoteAPI, 0, symbol);
                }
                if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        symbolList.Clear();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            symbolList.Clear();

                            // Only the first listResultCount entries are examined, so skipped ones
                            // leave fewer items shown.
                            for (int i = 0; i < strList.Count && i < listResultCount; i++)
                            {
                                string[] contractItem = strList[i].Split(',');
                                if (contractItem.Length > 1)
                                    if (!contractItem[0].Contains('^'))
                                    {
                                        SymbolLookupData symbolData = new SymbolLookupData(contractItem[0], contractItem[1]);
                                        symbolList.Add(symbolData);
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // GetValueOrDefault turns a cleared box into 0, which PlaceOrder then refuses.
            orderData.Qty = Text_Qty.Value.GetValueOrDefault();
        }

        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed in the price box, so it never reaches the text.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        private void Text_StopPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the stop price by one tick only when no modifier is held. Other
            // keys pass through.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (e.Key == Key.Up)
                {
                    CalcTickPrice(Text_StopPrice, 1);
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    CalcTickPrice(Text_StopPrice, -1);
                    return;
                }
            }
        }
        private void Text_PriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the fraction through CalcTickPrice2, which may also carry into the
            // whole number.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (e.Key == Key.Up)
                {
                    CalcTickPrice2(Text_Price, Text_PriceFraction, 1);
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    CalcTickPrice2(Text_Price, Text_PriceFraction, -1);
                    return;
                }
            }
        }
        private void Text_StopPriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (e.Key == Key.Up)
                {
                    CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, 1);
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    CalcTickPrice2(Text_StopPrice, Text_StopPriceFraction, -1);
                    return;
                }
            }
        }

        private void ComboTimeInForce_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is swallowed while the list is closed, so the combo does not act on it. With
            // the list open it passes through and confirms the highlighted item. The two handlers
            // below follow the same rule.
            if (e.Key == Key.Return && !ComboTimeInForce.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }
        private void ComboOrderType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !ComboOrderType.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }
        private void ComboPositionEffect_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !ComboPositionEffect.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi = ComboPositionEffect.SelectedItem as ComboBoxItem;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Reshapes the form for the chosen order type by its Tag. "1" MARKET and "25" MWP hide the
        /// price entry behind a label, "2" LIMIT shows the price only, "3" STOP shows the stop box
        /// with the market label, and "4" STPLMT shows both. For 1, 2 and 25, a time-in-force item
        /// stays visible only if both the order-type matrix and the instrument allow it.
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderData == null)
            {
                return;
            }

            try
            {
                ComboBoxItem cbi = ComboOrderType.SelectedItem as ComboBoxItem;
                int nSelectedIndex = ComboOrderType.SelectedIndex;
                // With no selection, cbi is null and the catch below logs the exception.
                OrderType = cbi.Tag.ToString();
                orderData.OrderType = cbi.Content.ToString();

                string strType = cbi.Tag.ToString();
                switch (strType)
                {
                    // For "-1", the advanced items collapse and the stop flags show. Then, on the
                    // dispatcher, the selection steps back one item and the list reopens, after
                    // this change has finished.
                    case "-1":
                        orderData.AdvanceItemVisibility = Visibility.Collapsed;
                        orderData.StopFlagVisibility = Visibility.Visible;
                        orderData.StopLimitFlagVisibility = Visibility.Visible;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                MarketText.Visibility = Visibility.Collapsed;
                                GridPrice.Visibility = Visibility.Visible;
                                //索引為 -1 時，需要讓原本的選擇退回前一個選項
                                ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                ComboOrderType.IsDropDownOpen = true;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                        break;
                    case "1":
                        if (OrderTypeMatrix.ContainsKey("MARKET"))
                        {
                            string market = OrderTypeMatrix["MARKET"];
                            if (market.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (market.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (market.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }

                            // The default time in force prefers IOC, then FOK, then ROD, among the
                            // visible ones.
                            if (orderData.IOCVisibility == System.Windows.Visibility.Visible)
                            {
                                foreach (ComboBoxItem obj in ComboTimeInForce.Items)
                                {
                                    if (obj.Tag.ToString() == "IOC")
                                    {
                                        ComboTimeInForce.SelectedItem = obj;
                                        break;
                                    }
                                }
                            }
                            else if (orderData.FOKVisibility == System.Windows.Visibility.Visible)
                            {
                                foreach (ComboBoxItem obj in ComboTimeInForce.Items)
                                {
                                    if (obj.Tag.ToString() == "FOK")
                                    {
                                        ComboTimeInForce.SelectedItem = obj;
                                        break;
                                    }
                                }
                            }
                            else if (orderData.RODVisibility == System.Windows.Visibility.Visible)
                            {
                                foreach (ComboBoxItem obj in ComboTimeInForce.Items)
                                {
                                    if (obj.Tag.ToString() == "ROD")
                                    {
                                        ComboTimeInForce.SelectedItem = obj;
                                        break;
                                    }
                                }
                            }
                        }

                        try
                        {
                            Text_StopPrice.Text = "";
                            GridStopPrice.IsEnabled = false;
                            tbStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            GridStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            // Text_Price gets the market label text. Text_Price_TextChanged leaves
                            // it as it is because it does not parse as a number, and
                            // PlaceFutureOptionOrder does not read the box for MARKET.
                            Text_Price.Text = Func.GetResource("BraroVan.OrderBox.c07", null).ToString();
                            Text_Price.IsEnabled = false;
                            Text_PriceFraction.Text = "";
                            Text_PriceFraction.IsEnabled = false;
                            MarketText.Text = Func.GetResource("BraroVan.OrderBox.c07", null).ToString();
                            MarketText.Visibility = System.Windows.Visibility.Visible;
                            GridPrice.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        break;
                    case "2":
                        Text_Price.IsEnabled = true;
                        ComboTimeInForce.SelectedIndex = 0;
                        if (OrderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            string limit = OrderTypeMatrix["LIMIT"];
                            if (limit.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (limit.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (limit.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        try
                        {
                            Text_StopPrice.Text = "";
                            GridStopPrice.IsEnabled = false;
                            tbStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            GridStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            Text_Price.IsEnabled = true;
                            Text_PriceFraction.IsEnabled = true;
                            MarketText.Visibility = System.Windows.Visibility.Collapsed;
                            GridPrice.Visibility = System.Windows.Visibility.Visible;
                            // The limit price is prefilled from the price SetData received. "0"
                            // leaves the boxes empty, and "99 3/16" fills both.
                            if (orderData.Deno > 1)
                            {
                                if (SelectedPrice != "0")
                                {
                                    string Number, Fraction;
                                    PriceDenoParser(SelectedPrice, out Number, out Fraction);
                                    Text_Price.Text = Number;
                                    Text_PriceFraction.Text = Fraction;
                                }
                                else
                                {
                                    Text_Price.Text = "";
                                    Text_PriceFraction.Text = "";
                                }
                            }
                            else
                            {
                                if (SelectedPrice != "0")
                                {
                                    Text_Price.Text = SelectedPrice;
                                }
                                else
                                {
                                    Text_Price.Text = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        break;
                    case "3":
                        ComboTimeInForce.SelectedIndex = 0;
                        try
                        {
                            Text_StopPrice.Text = "";
                            GridStopPrice.IsEnabled = true;
                            GridPrice.Visibility = System.Windows.Visibility.Visible;
                            GridStopPrice.Visibility = System.Windows.Visibility.Visible;
                            tbStopPrice.Visibility = System.Windows.Visibility.Visible;

                            // For fractional symbols the price boxes get the last trade as well,
                            // though STOP sends only the stop price. For others, only the stop box
                            // gets the last trade.
                            Text_Price.Text = Func.GetResource("BraroVan.OrderBox.c07", null).ToString();
                            Text_Price.IsEnabled = false;
                            MarketText.Text = Func.GetResource("BraroVan.OrderBox.c07", null).ToString();
                            MarketText.Visibility = System.Windows.Visibility.Visible;
                            GridPrice.Visibility = System.Windows.Visibility.Collapsed;

                            if (orderData.Deno > 1)
                            {
                                if (quoteData.TradingPrice != "0")
                                {
                                    string Number, Fraction;
                                    PriceDenoParser(quoteData.TradingPrice, out Number, out Fraction);
                                    Text_Price.Text = Number;
                                    Text_StopPrice.Text = Number;
                                    Text_PriceFraction.Text = Fraction;
                                    Text_StopPriceFraction.Text = Fraction;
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
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        break;
                    case "4":
                        try
                        {
                            GridStopPrice.IsEnabled = true;
                            // Both boxes are enabled for stop-limit, and both are prefilled with
                            // the same price from SetData.
                            GridStopPrice.Background = Brushes.Transparent;
                            Text_Price.IsEnabled = true;
                            Text_PriceFraction.IsEnabled = true;
                            ComboTimeInForce.SelectedIndex = 0;
                            GridPrice.Visibility = Visibility.Visible;
                            GridStopPrice.Visibility = Visibility.Visible;
                            tbStopPrice.Visibility = Visibility.Visible;
                            MarketText.Visibility = Visibility.Collapsed;
                            GridPrice.Visibility = Visibility.Visible;
                            if (orderData.Deno > 1)
                            {
                                if (SelectedPrice != "0")
                                {
                                    string Number, Fraction;
                                    PriceDenoParser(SelectedPrice, out Number, out Fraction);
                                    Text_StopPrice.Text = Number;
                                    Text_Price.Text = Number;
                                    Text_PriceFraction.Text = Fraction;
                                    Text_StopPriceFraction.Text = Fraction;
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
                                if (SelectedPrice != "0")
                                {
                                    Text_StopPrice.Text = SelectedPrice;
                                    Text_Price.Text = SelectedPrice;
                                }
                                else
                                {
                                    Text_StopPrice.Text = "";
                                    Text_Price.Text = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        break;
                    case "25":
                        // MWP starts on the second time-in-force item, before the visibilities are
                        // updated.
                        ComboTimeInForce.SelectedIndex = 1;
                        if (OrderTypeMatrix.ContainsKey("MWP"))
                        {
                            string MWP = OrderTypeMatrix["MWP"];
                            if (MWP.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (MWP.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (MWP.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        try
                        {
                            Text_StopPrice.Text = "";
                            GridStopPrice.IsEnabled = false;
                            tbStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            GridStopPrice.Visibility = System.Windows.Visibility.Collapsed;
                            Text_Price.Text = Func.GetResource("BraroVan.OrderBox.c18", null).ToString();
                            Text_Price.IsEnabled = false;
                            Text_PriceFraction.Text = "";
                            Text_PriceFraction.IsEnabled = false;
                            MarketText.Text = Func.GetResource("BraroVan.OrderBox.c18", null).ToString();
                            MarketText.Visibility = System.Windows.Visibility.Visible;
                            GridPrice.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //Paste data to Price text boxes

        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on a value cell (display index 1 or more) copies its text into the price
            // box. The title column and clicks outside a row do nothing. For fractional symbols
            // "99 3/16" splits into the two boxes, and text without '/' clears the fraction.
            string price;

            try
            {
                DataGridCell dgCell = TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(this.myDataGrid));
                if (dgCell == null)
                {
                    return;
                }
                if (dgCell.Column.DisplayIndex < 1)
                {
                    return;
                }
                DataGridRow dgRow = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(this.myDataGrid));
                if (dgRow == null)
                {
                    return;
                }

                // The cell content is cast to TextBlock; other content throws and is logged by the
                // catch.
                TextBlock txtBlock = (TextBlock)dgCell.Content;
                price = txtBlock.Text;

                if (price != "")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        if (orderData.Deno > 1)//fraction
                        {
                            if (price.Contains('/'))
                            {
                                string[] priceAndFraction = price.Split(' ');
                                string[] denominator = priceAndFraction[1].Split('/');
                                Text_Price.Text = priceAndFraction[0];
                                Text_PriceFraction.Text = denominator[0];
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
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region OnTC_Message
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only MsgType 2 is handled. Code 0 drops the selected account at once and empties
            // both account collections on the UI thread. Code 1 is only logged.
            if (MsgType == 2)//MsgType=2 : 連線狀態改變
            {
                if (MsgCode == 0)
                {
                    #region Change TC Status to False
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[OrderBox] TC Disconnected" });
                    selectedAccount = null;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            lock (accountMap)
                            {
                                accountMap.Clear();
                            }
                            lock (accountDataList)
                            {
                                accountDataList.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                    #endregion
                    return;
                }
                else if (MsgCode == 1)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[OrderBox] TC Connected" });

                    return;
                }
                return;
            }
        }
        /// <summary>
        /// dataType 1 rebuilds the account lists. dataType 7 updates the net position per
        /// "BrokerID-Account@Symbol" key.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    #region Account
                    case 1:
                        #region Account Info
                        if (comboAccount.Items.Count > 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                            {
                                if (comboAccount.SelectedValue == null)
                                    return;
                                string strkey = comboAccount.SelectedValue.ToString();
                                AccountData data = comboAccount.SelectedItem as AccountData;
                                strkey += data.BrokerID.ToString();
                                if (strkey != null && accountMap.ContainsKey(strkey))
                                {
                                    ADIAccount current = accountMap[strkey];
                                }
                            }));
                        }
                        try
                        {
                            // accountMap is cleared and refilled on the callback's thread, and the
                            // combo list is rebuilt from it later on the UI thread. Entries where
                            // GetAccountData does not return 1 are skipped.
                            accountMap.Clear();

                            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[BraroVan][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString() });

                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIAccount account = new ADIAccount();
                                int ret = TradeAPI.GetAccountData(dataType, i, "", account);
                                if (ret == 1)
                                {
                                    accountMap[account.Account + account.BrokerID] = account;
                                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "[BraroVan][TradeAPI_OnAccountUpdate] account = " + account.Account });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                accountDataList.Clear();

                                foreach (string str in accountMap.Keys)
                                {
                                    ADIAccount account = accountMap[str];
                                    // Only accounts with Status 2 are offered, and each row
                                    // carries its Region item and bShowRegion.
                                    if (account.Status == 2)
                                    {
                                        //盤別
                                        string region = account.GetStringItem("Region");
                                        AccountData accountData = new AccountData(account.Account, account.AccountName, account.BrokerID,
                                             account.AccountType, region, bShowRegion);
                                        accountDataList.Add(accountData);
                                    }
                                }

                                // A known dock account is selected if it is present. Otherwise the
                                // first account is selected and AccountChanged is also called
                                // directly.
                                if (strDockAccount != "")
                                {
                                    AccountData account = accountDataList.FirstOrDefault(p => p.BrokerID + "-" + p.Account == strDockAccount);
                                    if (account != null && comboAccount.SelectedIndex != accountDataList.IndexOf(account))
                                    {
                                        comboAccount.SelectedIndex = accountDataList.IndexOf(account);
                                    }
                                }
                                else
                                {
                                    //Select the first account to display in the combobox//avoid funtion error
                                    comboAccount.SelectedIndex = 0;
                                    AccountChanged();
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));

                        #endregion

                        break;
                    case 7:
                        #region Position Info
                        try
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                // No positions are read without an account mask.
                                if (AccMask == "")
                                {
                                    continue;
                                }
                                ADIPosition position = new ADIPosition();
                                int ret = TradeAPI.GetAccountData(dataType, i, AccMask, position);
                                if (ret != 1)
                                {
                                    continue;
                                }

                                if (position.Symbol == "")
                                {
                                    continue;
                                }

                                string SpreadTyp = "";
                                // Only symbols whose second dot-separated part is one character
                                // are kept: in "TC.F.TWF.FITX" the text after the first dot is
                                // "F.TWF.FITX", and its character 1 is '.'. A symbol too short for
                                // this check throws and ends the loop through the catch.
                                SpreadTyp = position.Symbol.Substring(position.Symbol.IndexOf(".") + 1)[1].ToString();
                                if (SpreadTyp != ".")
                                {
                                    continue;
                                }
                                else
                                {
                                    SpreadTyp = position.GetItemData("SpreadType");
                                }

                                string symbol = "";
                                symbol = position.Symbol;

                                string key;
                                key = position.BrokerID + "-" + position.Account + "@" + symbol;

                                // A flat position removes its key. Otherwise the net quantity is
                                // long minus short, so 3 long and 1 short store 2.
                                if (position.Quantity <= 0 && position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                {
                                    if (dict_PositionQtyData.ContainsKey(key))
                                    {
                                        dict_PositionQtyData.Remove(key);
                                    }
                                    continue;
                                }

                                int qty;
                                qty = position.SumLongQty - position.SumShortQty;
                                dict_PositionQtyData[key] = qty;
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        #endregion
                        break;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AccountChanged();
        }

        /// <summary>
        /// 帳號改變
        /// </summary>
        private void AccountChanged()
        {
            // Looks up the selected row in accountMap by SelectedValue followed by BrokerID, so it
            // matches only when SelectedValue yields the account number. A miss clears
            // selectedAccount and the account fields, which makes PlaceOrder refuse. With no
            // selection, the first line throws and the catch keeps the previous account.
            try
            {
                string strkey = comboAccount.SelectedValue.ToString();

                AccountData data = comboAccount.SelectedItem as AccountData;

                strkey += data.BrokerID.ToString();
                if (strkey != null && accountMap.ContainsKey(strkey))
                {
                    ADIAccount account = accountMap[strkey];
                    if (account != null)
                    {
                        selectedAccount = account;
                        orderData.Account = account.BrokerID + "-" + account.Account;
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
                // The order-type list is reloaded for the new account, because the matrix depends
                // on broker, account and symbol.
                GetOrderTypeMatrix();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Asks TradeAPI for the order types allowed for the broker, account and symbol, as text
        /// such as "MARKET:ROD,IOC;LIMIT:ROD" after upper-casing. It then rebuilds ComboOrderType
        /// from that text on the UI thread. Empty entries are skipped. An entry without ':' throws,
        /// and the parse stops where it is.
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }
                string result = TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + result });

                string[] listOrderType = result.Split(';');
                OrderTypeMatrix.Clear();

                int nIndex = -1;
                //set content resource
                foreach (string str in listOrderType)
                {
                    if (str != "")
                    {
                        string[] pairs = str.Split(':');
                        OrderTypeMatrix[pairs[0]] = pairs[1];
                    }
                }
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    try
                    {
                        // SelectionChanged is detached only around Clear and is back before items
                        // are added, so the selection set below runs
                        // ComboOrderType_SelectionChanged.
                        ComboOrderType.SelectionChanged -= new SelectionChangedEventHandler(ComboOrderType_SelectionChanged);
                        ComboOrderType.Items.Clear();
                        ComboOrderType.SelectionChanged += new SelectionChangedEventHandler(ComboOrderType_SelectionChanged);

                        foreach (string strKey in OrderTypeMatrix.Keys)
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            // Tags are the order-type codes that PlaceOrder parses and sends. Only
                            // MARKET, LIMIT, STOP, STPLMT and MWP get display text; the other
                            // types show an empty item.
                            switch (strKey)
                            {
                                case "MARKET":
                                    cbi.Tag = "1";
                                    cbi.Content = Func.GetResource("BraroVan.OrderBox.c07", strKey).ToString();
                                    break;
                                case "LIMIT":
                                    cbi.Tag = "2";
                                    cbi.Content = Func.GetResource("BraroVan.OrderBox.c06", strKey).ToString();
                                    break;
                                case "STOP":
                                    cbi.Tag = "3";
                                    cbi.Content = Func.GetResource("BraroVan.OrderBox.c08", strKey).ToString();
                                    break;
                                case "STPLMT":
                                    cbi.Tag = "4";
                                    cbi.Content = Func.GetResource("BraroVan.OrderBox.c09", strKey).ToString();
                                    break;
                                case "TSTOP":
                                    cbi.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    cbi.Tag = "6";
                                    break;
                                case "MIT":
                                    cbi.Tag = "7";
                                    break;
                                case "LIT":
                                    cbi.Tag = "8";
                                    break;
                                case "TLMT":
                                    cbi.Tag = "9";
                                    break;
                                case "HIT":
                                    cbi.Tag = "10";
                                    break;
                                case "JOIN":
                                    cbi.Tag = "11";
                                    break;
                                case "DTS":
                                    cbi.Tag = "12";
                                    break;
                                case "DTSL":
                                    cbi.Tag = "13";
                                    break;
                                case "BST":
                                    cbi.Tag = "20";
                                    break;
                                case "BSTL":
                                    cbi.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    cbi.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    cbi.Tag = "23";
                                    break;
                                case "MTL":
                                    cbi.Tag = "24";
                                    break;
                                case "MWP":
                                    cbi.Tag = "25";
                                    cbi.Content = Func.GetResource("BraroVan.OrderBox.c18", strKey).ToString();
                                    break;
                            }
                            cbi.FontSize = this.FontSize;
                            // When SelectedPrice is anything but "0", LIMIT becomes the first
                            // choice. Otherwise the second item is chosen.
                            if(SelectedPrice != "0" && cbi.Tag.ToString() == "2")
                            {
                                nIndex = ComboOrderType.Items.Add(cbi);
                            }
                            else
                            {
                                ComboOrderType.Items.Add(cbi);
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
                        Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void AccImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Toggles the account lock and disables comboAccount while locked. The icon style
                // follows the state.
                if (acclock == false)
                {
                    acclockimage.Style = Func.GetResource("LockImageStyle", "") as Style;
                    acclock = !acclock;
                    comboAccount.IsEnabled = !acclock;
                }

                else
                {
                    acclockimage.Style = Func.GetResource("UnLockImageStyle", "") as Style;
                    acclock = !acclock;
                    comboAccount.IsEnabled = !acclock;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //Parse the price of fractional instruments 99 4/16
        public void PriceDenoParser(string price, out string Number, out string Fraction)
        {
            // Splits "99 4/16" into "99" and "4", dropping the denominator. Text with '/' but no
            // space, such as "4/16", throws on priceAndFraction[1].
            Number = "";
            Fraction = "";
            if (price.Contains('/'))
            {
                string[] priceAndFraction = price.Split(' ');
                string[] denominator = priceAndFraction[1].Split('/');
                Number = priceAndFraction[0];
                Fraction = denominator[0];
            }
            else
            {
                Number = price; 
            }
        }

        //For the abillity to forcefully clear the OrderBox
        public void ClearData()
        {
            try
            {
                // Unsubscribes the current symbol and replaces orderData with an empty one with
                // side 1 and quantity 1, so the next SetData takes its new-object path.
                if (orderData != null)
                {
                    DoUnSubSymbol(orderData.Symbol);
                    orderData = new OrderBoxData("", "", "", "", "", 1, 1);

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckConfirm_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking skips the confirmation window. The stored "0" is read as bDisableWindow true
            // at the next construction.
            Func.SetAppCommonProperty("EnableConfirmWindow", "0");
        }

        private void CheckConfirm_Unchecked(object sender, RoutedEventArgs e)
        {
            Func.SetAppCommonProperty("EnableConfirmWindow", "1");
        }

        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only digits, Delete, Backspace, Tab, Return and the left and right arrows pass. All
            // other keys, such as Up and Down, are blocked.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Left || e.Key == Key.Right)
            {
                //can move

            }
            else
            {
                e.Handled = true;
            }
        }

        private void Button_SpecialSetting_Click(object sender, RoutedEventArgs e)
        {

            // Refused while a run is active. On OK, the dialog's mode, counts, price source,
            // repeats and interval replace the current ones, and the timer interval is updated at
            // once.
            if (tm_Order != null)
            {
                if (tm_Order.IsEnabled == true)
                {
                    MessageBox.Show("連續下單執行中 勿擾 esc可停止");
                    return;
                }
            }

            SpecialSettingWindow conWin = new SpecialSettingWindow();


            conWin.Init(nOrderCountSingle, nOrderCountMutli, nInterval, nRepeatCount,nOrderPriceType);

            if (conWin.ShowDialog() == true)
            {
                nOrderThread = conWin.nMutliThread;
                nOrderCountSingle = conWin.nOrderCountSingle;
                nOrderCountMutli = conWin.nOrderCountMutli;
                nOrderPriceType = conWin.nPriceType;
                nRepeatCount = conWin.nRepeat;
                nInterval = conWin.nInterval;
                tm_Order.Interval = TimeSpan.FromMilliseconds(nInterval);
            }
        }

        /// <summary>
        /// One tick of a repeat run. The count rises first and the timer stops once it reaches
        /// nRepeatCount, but this tick still sends. Orders go out per nOrderThread: in mode 0 with
        /// 3 threads of 2 orders each, one tick sends 6. All threads share futopt. A result other
        /// than 1 is logged with its error text.
        /// </summary>
        private void DoOrder_function(object state, EventArgs e)
        {
            nCurrenctCount++;

            if (nCurrenctCount >= nRepeatCount)
            {
                nCurrenctCount = 0;
                if (tm_Order != null)
                {
                    tm_Order.Stop();
                }
            }

            try
            {
                // Only LIMIT orders are repriced. The bid or ask row's display text is converted
                // back into trade units, and an empty row keeps the previous price.
                if (futopt.OrderType == (int)TC_OrderType.Limit)
                {
                    bool bADChange = false;
                    string buysellquote = "";
                    if (nOrderPriceType == 1)
                    {
                        buysellquote = dataList[2].Value;
                        bADChange = true;
                    }
                    else if (nOrderPriceType == 2)
                    {
                        buysellquote = dataList[1].Value;
                        bADChange = true;
                    }

                    if (bADChange && string.IsNullOrEmpty(buysellquote) == false)
                    {
                        long nPrice = Util.ConvertToTrade(orderData.Symbol, buysellquote);
                        futopt.Price = nPrice.ToString();
                    }
                }


                switch (nOrderThread)
                {
                    case 0://多核心
                        for (int j = 0; j < nOrderCountMutli; j++)
                        {
                            // Each thread reads the shared futopt and TradeAPI fields when it
                            // runs, not when it was started.
                            new Thread(() =>
                            {
                                try
                                {
                                    for (int i = 0; i < nOrderCountSingle; i++)
                                    {
                                        int code = TradeAPI.NewOrder2(9, futopt);
                                        if (code != 1)
                                        {
                                            string errMsg = Util.GetNewOrderErrorMsg(code);
                                            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[New Order] errorCode=" + code.ToString() + " ,error message = " + errMsg });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }).Start();
                        }
                        break;

                    // Mode 1 sends on the UI thread, so the panel does not respond until the loop
                    // ends.
                    case 1://單核心
                        for (int i = 0; i < nOrderCountSingle; i++)
                        {
                            int code = TradeAPI.NewOrder2(9, futopt);
                            if (code != 1)
                            {
                                string errMsg = Util.GetNewOrderErrorMsg(code);
                                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[New Order] errorCode=" + code.ToString() + " ,error message = " + errMsg });
                            }
                        }
                        break;

                    case 2://asycn多核
                        for (int j = 0; j < nOrderCountMutli; j++)
                        {
                            new Thread(() =>
                            {
                                try
                                {
           
                                    int code = TradeAPI.NewOrder2(9, futopt);
                                    if (code != 1)
                                    {
                                        string errMsg = Util.GetNewOrderErrorMsg(code);
                                        Func.SystemLogger(LogStatus.Debug, this, new string[] { "[New Order] errorCode=" + code.ToString() + " ,error message = " + errMsg });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }).Start();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Records which timers were running before stopping them, and drops the message groups.
        /// Both connections move into locals before the fields are nulled, so Disconnect on its
        /// thread gets the old objects while the next Loaded sees null and reconnects.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            bUnloaded = true;
            bOrderTimerPaused = tm_Order != null && tm_Order.IsEnabled;
            if (tm_Order != null)
                tm_Order.Stop();
            bCloseTimerPaused = tm_SetCloseOrder != null && tm_SetCloseOrder.IsEnabled;
            if (tm_SetCloseOrder != null)
                tm_SetCloseOrder.Stop();
            Func.UnRegisterMessage(this, "I4_ChangeSymbol");
            Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
            Func.UnRegisterMessage(this, ucFocusGroup);
            // 退出關閉連線
            var tradeApi = TradeAPI;
            var quoteApi = QuoteAPI;
            TradeAPI = null;
            QuoteAPI = null;
            new Thread(() => { TWTradeController.TradeLib.Disconnect(out bool bLogin, out bool bConnected, tradeApi, quoteApi); }).Start();
        }

        #region -- Event Hanlder for NvKeyboard --
        /// <summary>
        /// 輸入的時候要限制格式
        /// </summary>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("^[-+]?[0-9]*(?:\\.[0-9]*)?$"); //regex that matches allowed text
                if (regex.IsMatch(e.Text))
                {
                    if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                        e.Handled = true;
                    else if (e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text))
                        e.Handled = true;
                    else
                        e.Handled = false;
                }
                else
                    e.Handled = true;

                if (orderData.Symbol.Split('.')[2].Equals("TWF") && e.Text.Equals("-"))
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.StackTrace });
            }
        }

        //檢查分數格式，分子不得大於等於分母
        private void Text_StopPriceFraction_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strDenominator;
            double douDenominator;
            string strMolecular;
            TextBox textBox;
            double douMoelcular;
            try
            {
                // A numerator that reaches the denominator resets to "0": with "/32", typing 35
                // gives "0". The denominator is read after the '/' of tbStopPriceDeno. Setting
                // Text raises TextChanged again, and that pass ends because 0 is below the
                // denominator.
                textBox = sender as TextBox;
                strMolecular = null;
                douMoelcular = 0;
                strDenominator = null;
                douDenominator = 0;

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    strDenominator = tbStopPriceDeno.Text.Split('/')[1];
                    double.TryParse(strDenominator, out douDenominator);

                    strMolecular = textBox.Text;
                    double.TryParse(strMolecular, out douMoelcular);

                    if (douMoelcular >= douDenominator)
                        textBox.Text = "0";
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// FatFingerControl：限制價格範圍與小數位數
        /// </summary>
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var tbox = sender as TextBox;

                string text = tbox.Text;
                string fcl = null;
                if (text.Contains('.'))
                {
                    fcl = text.Split('.')[1];//取FCL 如數字: 222.000[000]00
                    // Only one digit is cut per pass, but writing Text raises TextChanged again.
                    // So "1.12345678" becomes "1.1234567" and then "1.123456".
                    if (fcl.Length > 6)
                    {
                        fcl = fcl.Remove(fcl.Length - 1, 1);//只能輸入至6位，長度超過6位刪除
                    }
                }

                var text_result = "";
                decimal num;
                num = 0;
                decimal.TryParse(text, out num); // 嘗試解析輸入框中商品價格

                if (num > 999999)
                    text_result = string.IsNullOrEmpty(fcl) ? "999999" : "999999." + fcl; //若價格超過數字順序上限，價格強制為999999
                else if (num < -999999)
                    text_result = string.IsNullOrEmpty(fcl) ? "-999999" : "-999999." + fcl;
                else
                    text_result = string.IsNullOrEmpty(fcl) ? text : text.Split('.')[0] + "." + fcl;

                //強制代入FCL
                if (!string.IsNullOrEmpty(text_result))
                {
                    if (text_result.StartsWith("."))//如果為.開頭，在加入0, ex..1234->0.1234
                        text_result = "0" + text_result;
                    tbox.Text = text_result;
                    tbox.CaretIndex = tbox.Text.Length;//將游標移至Text最後
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.StackTrace });
            }
        }
      
        #endregion

    }
}
