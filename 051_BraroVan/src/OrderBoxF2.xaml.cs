/*
 * A WPF order box for two-leg futures spread orders. It builds exchange, group and two month
 * pickers from QuoteAPI symbol classifications. It joins the two chosen legs into one spread
 * symbol and sends it as a single order through TradeAPI. Framework messages (I4_ChangeSymbol and
 * the DockTrader_* set) and the month combos both lead to SetData, which fills orderData, the
 * position-effect and order-type lists and the price boxes, and then subscribes quotes for the new
 * symbol. TradeAPI callbacks fill accountMap, accountGroupMap and dict_PositionQtyData, which
 * AccountChanged, UpdatePosition and PlaceOrder read. QuoteAPI and TradeAPI are public fields
 * assigned after construction, so the constructor starts threads that wait for them before hooking
 * events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using BraroVan;
using TWTradeController;
using DataObject = TCoreAPI.DataObject;
using AccountData = TWBatchOrderBox.AccountData;
using OrderBoxData = TWBatchOrderBox.OrderBoxData;
using SymbolGroup = TWBatchOrderBox.SymbolGroup;

namespace BraroVan
{
    /// <summary>
    /// OrderBoxF2.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBoxF2 : UserControl, IDisposable
    {
        /// <summary>
        /// Latest quote for orderData.Symbol as written by QuoteAPI_OnQuoteData. SetData and the
        /// STOP and STPLMT branches of ComboOrderType_SelectionChanged seed stop and limit boxes
        /// from its TradingPrice. PlaceOrder shows its Exchange in the confirmation window.
        /// </summary>
        private MiniQuoteData quoteData = new MiniQuoteData();

        /// <summary>
        /// Both API handles are null after construction and are assigned from outside. The
        /// constructor's waiting threads attach the event handlers once each one becomes non-null,
        /// and UserControl_Unloaded detaches them again when the control has lost its parent.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        public TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

        /// <summary>
        /// Individual accounts from TradeAPI account updates with dataType 1, keyed
        /// "BrokerID-Account", so broker B1 with account 9 gives "B1-9". Each such update clears
        /// and refills the whole map, and a disconnect clears it too.
        /// </summary>
        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        /// <summary>
        /// Group accounts from updates with dataType 31 whose AccountType contains "F", using the
        /// same key form. AccountChanged and PlaceOrder fall back to this map when accountMap has
        /// no entry for the key, and PlaceOrder shows the group-order text in the confirmation's
        /// broker row for keys found here.
        /// </summary>
        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountGroupMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        /// <summary>
        /// Sub-account strings per group key. The map is rebuilt together with accountGroupMap on
        /// each dataType 31 update and is emptied on a disconnect.
        /// </summary>
        public ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();        
        /// <summary>
        /// Display names of group accounts by key. Type 31 updates add or overwrite names, and
        /// nothing in this class removes them, so names from earlier updates stay.
        /// </summary>
        public Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
        /// <summary>
        /// Account rows. The disconnect handler removes each row whose "BrokerID-Account" key is no
        /// longer in accountGroupMap.
        /// </summary>
        public ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();
        /// <summary>
        /// The bound order state and the DataContext. ClearData replaces the whole object, so code
        /// must read the field again rather than keep an old reference.
        /// </summary>
        private OrderBoxData orderData = null;
        private Window parentWindow = null;
        /// <summary>
        /// Account resolved by AccountChanged from m_strSelectAccMask, and set to null on a
        /// disconnect. While it is null PlaceOrder returns without sending, and before the first
        /// account load a null here makes I4_ChangeSymbol queue its symbol.
        /// </summary>
        private TCTradeWrapperAPILib.ADIAccount selectedAccount = null;
        /// <summary>
        /// Net position per "BrokerID-Account@Symbol", computed as long minus short from dataType 7
        /// updates. UpdatePosition looks up orderData.Account + "@" + orderData.Symbol in it.
        /// </summary>
        private Dictionary<string, int> dict_PositionQtyData = new Dictionary<string, int>();
        /// <summary>
        /// Order type name to allowed time-in-force text, parsed from TradeAPI.GetOrderTypeMatrix.
        /// ComboOrderType_SelectionChanged shows ROD, IOC or FOK only if both this entry and
        /// TimeInForceList contain that text.
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();
        /// <summary>
        /// Trading sessions per symbol, written by SetData as "HHMM~HHMM" pairs joined by ';'.
        /// PlaceOrder picks one session from this text for the session row of the confirmation.
        /// </summary>
        private Dictionary<string, string> SymboltoTradeTime = new Dictionary<string, string>();        
        /// <summary>
        /// "TradeDate;value" per symbol, written by QuoteAPI_OnQuoteData. PlaceOrder shows the
        /// first part as the date and compares the second part with "0", "10" and "11" to choose
        /// the session label.
        /// </summary>
        private Dictionary<string, string> SymboltoQuoteStatus = new Dictionary<string, string>();
        /// <summary>
        /// Name of the dock layout that hosts this box. It stays empty until it is read from the
        /// parent grid's Tag or set by DockTrader_SetLayoutName. Once it is set, I4_ChangeSymbol
        /// messages whose StrParam names another layout are ignored.
        /// </summary>
        private string m_sMyLayoutName = "";
        /// <summary>
        /// False until AccountChanged runs for the first time. While it is false and no account is
        /// selected, I4_ChangeSymbol messages are queued instead of handled.
        /// </summary>
        private bool doneFirstLoadAccount = false;
        /// <summary>
        /// Symbol changes that arrived before the first account load. AccountChanged replays only
        /// the last one and then clears the queue.
        /// </summary>
        private Queue<DataObject> queue_ChangeSymbol = new Queue<DataObject>();
        /// <summary>
        /// Names of the layouts that are visible now, used as a set because key and value are the
        /// same string. A DockTrader_Visible message for a name that is already listed does not
        /// subscribe again.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Locking the account disables AccountSelector and stops SetData and
        /// DoCloseOrderSetAccount from setting m_strSelectAccMask on the selector again.
        /// </summary>
        public bool acclock = false;//帳號鎖定
        public bool symbollock = false;//商品鎖定
        public bool bIsDeno = false;
        /// <summary>
        /// Trade date and the GetValueFromIndex(125) value from the last accepted quote. They are
        /// stored together per symbol in SymboltoQuoteStatus.
        /// </summary>
        private int nTradeDate = 0;
        private int nGroupType = 0;
        /// <summary>
        /// TradableTimeInForce of the current instrument, set by SetData. A ROD, IOC or FOK choice
        /// becomes visible only when this text contains it.
        /// </summary>
        private string TimeInForceList = "";
        private string SelectedPrice = "0";
        /// <summary>
        /// True between Loaded and Unloaded. The layout messages subscribe quotes only while it is
        /// set.
        /// </summary>
        private bool isLoaded2 = false;
        /// <summary>
        /// When IsPopup or IsDockLayoutChanging is set at Unloaded, the quote subscription is kept.
        /// IsDockLayoutChanging is cleared again in UserControl_Loaded.
        /// </summary>
        private bool IsPopup = false;
        private bool IsDockLayoutChanging = false;
        /// <summary>
        /// Localised texts for the direction buttons, read once in the constructor and reused
        /// whenever Side1 or Side2 changes.
        /// </summary>
        private string strBuybtnText = "";
        private string strSellbtnText = "";
        /// <summary>
        /// True while SetData runs, including its deferred block. CheckMonthcombo skips its own
        /// SetData call while it is set, so month changes made by SetData do not call SetData
        /// again.
        /// </summary>
        public bool onSetData = false;

        /// <summary>
        /// HHMM bounds of two pre-order windows, parsed in the constructor. PlaceOrder uses them
        /// only when all four are non-zero.
        /// </summary>
        private int middayPreOrderOpenTime = 0;
        private int middayPreOrderCloseTime = 0;
        private int earlyPreOrderOpenTime = 0;
        private int earlyPreOrderCloseTime = 0;

        /// <summary>
        /// False while LoadGroupList rebuilds BaseGroup and true once the rebuild is done.
        /// </summary>
        private bool bLoadGroupList = false;
        /// <summary>
        /// True only when the global setting EnableAccountOBType is "1".
        /// </summary>
        private bool bShowRegion = false;
        /// <summary>
        /// Button font size passed on to OrderConfirmWindow.
        /// </summary>
        private double dbBtnFontsize = 20;
        /// <summary>
        /// Pending close-order setup requests added by SetData for type 99. doSetCloseOrder empties
        /// the whole queue at once, so several queued requests lead to a single
        /// DoCloseOrderSetAccount call.
        /// </summary>
        private ConcurrentQueue<string> WidgetSetCloseOrderQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Input filter for price boxes. e.Text holds only the newly typed characters, so the regex
        /// checks that piece alone: an optional minus, digits, and at most one dot followed by
        /// digits. A piece that fails, or a '.' or '-' when the box already contains one, is marked
        /// handled and does not reach the text. For example, typing '.' into "12.5" is blocked,
        /// while '7' passes.
        /// </summary>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("^[-]?[0-9]*(?:\\.[0-9]*)?$");
                if (regex.IsMatch(e.Text))
                {
                    if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                        return;
                    }
                    if (e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception e2)
            {
                // Only the stack trace is logged. The key press itself is left unhandled.
                Func.SystemLogger(LogStatus.Exception, this, e2.StackTrace);
            }
        }

        /// <summary>
        /// Sets fonts and pre-order windows from app settings and binds a new OrderBoxData. It
        /// registers for framework messages, asks for the selected account, and starts one thread
        /// each to wait for TradeAPI and QuoteAPI. The combos are filled later by ResetCombo,
        /// because they need the classification data.
        /// </summary>
        public OrderBoxF2()
        {
            InitializeComponent();

            double dbFontSize = 13;
            // Font size applies only when EnableFontSize is "1". A setting of "1", "2" or "3"
            // picks the small, medium or large property, and any other value keeps 13. A property
            // that fails to parse gives 0, because TryParse writes 0 on failure.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1").ToString() == "1")
            {
                string strFontSize = Func.GetAppGlobalPermanentData("FontSize", "2").ToString();
                if (strFontSize == "1")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontSize);
                }
                else if (strFontSize == "2")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontSize);
                }
                else if (strFontSize == "3")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontSize);
                }
                this.FontSize = dbFontSize;
            }

            // ButtonFontSize is only passed to the confirmation window. The controls below copy
            // this.FontSize, which keeps its inherited value when font sizing is turned off.
            double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dbBtnFontsize);
            this.AccountSelector.FontSize = this.FontSize;
            this.ComboTimeInForce.FontSize = this.FontSize;
            this.ComboPositionEffect.FontSize = this.FontSize;
            this.Buybtn.FontSize = this.FontSize;
            this.Sellbtn.FontSize = this.FontSize;
            this.comboSymbolMonth1.FontSize = this.FontSize;
            this.comboSymbolMonth2.FontSize = this.FontSize;
            this.comboExchange.FontSize = this.FontSize;
            this.comboGroup1.FontSize = this.FontSize;
            this.Text_Qty.FontSize = this.FontSize;
            this.ComboOrderType.FontSize = this.FontSize;
            this.SubmitBtn.FontSize = this.FontSize;
            this.tbPrice.FontSize = this.FontSize;
            CheckConfirm.FontSize = this.FontSize;

            // "1400,1500" parses to open 1400 and close 1500, and "0500" parses as 500. A setting
            // without a comma leaves both values at 0, which turns off the pre-order window check
            // in PlaceOrder.
            string strMidday = Func.GetAppCommonProperty("MiddayPreOrderTime", "1400,1500").ToString();
            string[] ssMidday = strMidday.Split(',');
            if (ssMidday.Length > 1)
            {
                int.TryParse(ssMidday[0], out this.middayPreOrderOpenTime);
                int.TryParse(ssMidday[1], out this.middayPreOrderCloseTime);
            }

            string strEarly = Func.GetAppCommonProperty("EarlyPreOrderTime", "0500,0845").ToString();
            string[] ssEarly = strEarly.Split(',');
            if (ssEarly.Length > 1)
            {
                int.TryParse(ssEarly[0], out this.earlyPreOrderOpenTime);
                int.TryParse(ssEarly[1], out this.earlyPreOrderCloseTime);
            }

            double dbFontsize = 15;
            double.TryParse(Func.GetAppCommonProperty("BraroVan_PositionTextFontsize", "15").ToString(), out dbFontsize);

            // Reads the confirmation setting from UserSetting.ini. A missing key returns the empty
            // default, and the code then treats it as "1", meaning the confirmation window is
            // shown, while "0" skips the window. SetData and PlaceOrder repeat the same read, so
            // each of them sees the value currently in the file.
            StringBuilder ShowChangeDeleteOrderMessage = new StringBuilder(16);
            GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", ShowChangeDeleteOrderMessage, 16, userSettingFilePath);
            if (ShowChangeDeleteOrderMessage.Length == 0)
            {
                ShowChangeDeleteOrderMessage.Append("1");
            }
            string ConfirmOrder = ShowChangeDeleteOrderMessage.ToString();

            // Both lock icons start unlocked, which matches acclock and symbollock being false.
            acclockimage.Style = Func.GetResource("UnLockImageStyle", "") as System.Windows.Style;//鎖定帳號
            acclockimage.ToolTip = Func.GetResource("BraroVans.Tip.k01", "鎖定帳號").ToString();
            symbollockimage.Style = Func.GetResource("UnLockImageStyle", "") as System.Windows.Style;//鎖定商品
            symbollockimage.ToolTip = Func.GetResource("BraroVans.Tip.k02", "鎖定商品").ToString();

            strBuybtnText = Func.GetResource("BraroVan.OrderBox.c19", "買").ToString();
            strSellbtnText = Func.GetResource("BraroVan.OrderBox.c20", "賣").ToString();

            // bShowRegion is true only for the exact value "1". An empty or missing setting gives
            // false.
            string strBarType = Func.GetAppGlobalPermanentData("EnableAccountOBType", "").ToString();
            if (strBarType == "1")
            {
                bShowRegion = true;
            }
            else
            {
                bShowRegion = false;
            }

            // A new OrderBoxData becomes the DataContext before any handler can run, so later code
            // can read orderData without a null check. Both stop flags start collapsed.
            orderData = new OrderBoxData();
            this.DataContext = orderData;
            orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;

            // CheckConfirm binds to the shared Common.CKStatus. bDisableWindow is true only when
            // the stored value is not "1".
            CheckConfirm.DataContext = Common.CKStatus;
            if (ConfirmOrder == "1")
            {
                Common.CKStatus.bDisableWindow = false;
            }
            else
            {
                Common.CKStatus.bDisableWindow = true;
            }

            this.KeyUp += OrderBoxF2_KeyUp;
            ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;

            acclockimage.MouseDown += AccImg_MouseLeftButtonDown;
            symbollockimage.MouseDown += SymbolImg_MouseLeftButtonDown;
            Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            Buybtn.Click += Buybtn_Click;
            SubmitBtn.Click += SubmitBtn_Click;

            comboExchange.SelectionChanged += comboExchange_SelectionChanged;
            comboGroup1.SelectionChanged += comboGroup1_SelectionChanged;

            // Each registered name is delivered to OnFrameworkMessageEx.
            // DockTrader_SelectedAccount is unregistered there after its first reply, and
            // UserControl_Unloaded unregisters the others.
            Func.RegisterMessage(this, "I4_ChangeSymbol");
            Func.RegisterMessage(this, "DockTrader_SelectedAccount");
            Func.RegisterMessage(this, "DockTrader_ChangeAccount");
            Func.RegisterMessage(this, "DockTrader_Visible");
            Func.RegisterMessage(this, "DockTrader_Invisible");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
            Func.RegisterMessage(this, "DockTrader_SetLayoutName");
            Func.RegisterMessage(this, "DockTrader_LayoutChanging");

            // Asks for the account that is selected now. The answer arrives as
            // DockTrader_SelectedAccount.
            Func.SendMessage(this, MessageType.Default, null, "DockTrader_RequestSelectedAccount");

            doneFirstLoadAccount = false;
            queue_ChangeSymbol = new Queue<DataObject>();

            // TradeAPI has no value yet in a new instance, so this thread starts every time. It
            // polls every 30 ms until a caller assigns the field, then queues AccountChanged on
            // the UI thread and hooks the account and command events.
            if (TradeAPI == null)
            {
                Thread th1 = new Thread(() =>
                {
                    ConcurrentBag<Exception> exBag = new ConcurrentBag<Exception>();
                    while (TradeAPI == null)
                    {
                        Thread.Sleep(30);
                    }
                    try
                    {
                        if (TradeAPI != null)
                        {
                            // ContextIdle lets AccountChanged run after the UI thread has finished
                            // its pending layout and input work.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                            {
                                AccountChanged();
                            });
                            // Each handler is removed before it is added, so every event has
                            // exactly one subscription even if this code runs more than once on
                            // the same API object.
                            this.TradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                            this.TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                            this.TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                            this.TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                            // Requests account data (1) and group data (31). The replies arrive
                            // through TradeAPI_OnAccountUpdate, which fills the account maps.
                            this.TradeAPI.UpdateAccount1(1, 0, "");
                            this.TradeAPI.UpdateAccount1(31, 0, "");//UpdateGroupData
                            // BackOrderStatus decides whether orders and positions are requested
                            // with 1 or 0 as the first argument. A status of 0 or below requests
                            // neither.
                            if (this.TradeAPI.BackOrderStatus == 1)
                            {
                                this.TradeAPI.UpdateOrder1(1, 0, "");
                                this.TradeAPI.UpdatePosition1(1, 0, "");
                            }
                            else if (this.TradeAPI.BackOrderStatus >= 2)
                            {
                                this.TradeAPI.UpdateOrder1(0, 0, "");
                                this.TradeAPI.UpdatePosition1(0, 0, "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are collected and logged after the try block, with the stack
                        // trace only.
                        exBag.Add(ex);
                    }
                    if (!exBag.IsEmpty)
                    {
                        foreach (Exception ex in exBag)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.StackTrace);
                        }
                    }
                });
                th1.Start();
            }
            // Same waiting pattern for QuoteAPI. Once the field is set, the classification and
            // quote events are hooked, but only if orderData exists.
            if (QuoteAPI == null)
            {
                Thread th1 = new Thread(() =>
                {
                    ConcurrentBag<Exception> exBag = new ConcurrentBag<Exception>();
                    while (QuoteAPI == null)
                    {
                        Thread.Sleep(30);
                    }
                    try
                    {
                        if (QuoteAPI != null && orderData != null)
                        {
                            QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                            QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                        }
                    }
                    catch (Exception ex)
                    {
                        exBag.Add(ex);
                    }
                    if (!exBag.IsEmpty)
                    {
                        foreach (Exception ex in exBag)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.StackTrace);
                        }
                    }
                });
                th1.Start();
            }
        }

        //二個方法不能在建構函式中執行,否則new OrderBoxF2（）時,依comboExchange.SelectedItem產生的dict_GroupToSymbol物件依然是null，導致SetData方法執行時會判斷錯誤（!dict_GroupToSymbol.ContainsKey(symbol)）
        public void ResetCombo()
        {
            // All combo work is queued to the UI thread, so ResetCombo can be called from the
            // classification worker thread. The current selections are saved first, so each
            // rebuilt list can select an item with the same Content again. The handlers are
            // detached while the lists are cleared, so clearing does not fire them.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                comboExchange.SelectionChanged -= comboExchange_SelectionChanged;
                comboGroup1.SelectionChanged -= comboGroup1_SelectionChanged;
                comboSymbolMonth1.SelectionChanged -= comboSymbolMonth1_SelectionChanged;
                comboSymbolMonth2.SelectionChanged -= comboSymbolMonth2_SelectionChanged;

                m_SelectExchangeItem = comboExchange.SelectedItem as ComboBoxItem;
                m_SelectGroupItem = comboGroup1.SelectedItem as ComboBoxItem;
                m_SelectSymbolMonth1Item = comboSymbolMonth1.SelectedItem as ComboBoxItem;
                m_SelectSymbolMonth2Item = comboSymbolMonth2.SelectedItem as ComboBoxItem;

                comboExchange.Items.Clear();
                comboGroup1.Items.Clear();
                comboSymbolMonth1.Items.Clear();
                comboSymbolMonth2.Items.Clear();

                ComboBoxItem defaultItem = null;
                // The first level of BaseGroup becomes the exchange list, in list_NextLevel order,
                // because the dictionary alone keeps no stable order. Setting the selection after
                // the handler is attached again fires comboExchange_SelectionChanged, which fills
                // comboGroup1 and, through it, the month combos.
                if (BaseGroup != null && BaseGroup.dict_NextLevel.Count > 0)
                {
                    SymbolGroup _GroupItem = null;
                    comboExchange.SelectionChanged -= comboExchange_SelectionChanged;
                    foreach (string strkey in BaseGroup.list_NextLevel)
                    {
                        _GroupItem = BaseGroup.dict_NextLevel[strkey];
                        ComboBoxItem sbItem = new ComboBoxItem();
                        sbItem.Tag = _GroupItem;
                        sbItem.Content = strkey;
                        comboExchange.Items.Add(sbItem);
                        if(m_SelectExchangeItem != null && sbItem.Content.Equals(m_SelectExchangeItem.Content))
                        {
                            defaultItem = sbItem;
                        }
                    }
                    comboExchange.SelectionChanged += comboExchange_SelectionChanged;
                    if (defaultItem != null)
                    {
                        comboExchange.SelectedItem = defaultItem;
                        // The saved exchange is used once and then dropped. The next ResetCombo
                        // call saves a fresh one.
                        m_SelectExchangeItem = null;
                    }
                    else
                    {
                        // With no matching item, the first exchange is selected. An empty
                        // BaseGroup leaves all four combos empty.
                        comboExchange.SelectedIndex = 0;
                    }
                }
            });
        }
        /// <summary>
        /// Month changes go through CheckMonthcombo, with type 2 for month2 and type 1 for month1.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void comboSymbolMonth2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CheckMonthcombo(2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void comboSymbolMonth1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CheckMonthcombo(1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only a leaf group, one with no next level, fills the month combos; a group with children
        /// leaves them as they are. The symbols come from dict_GroupToSymbol under the leaf's full
        /// name. Each symbol with at least five dot-separated parts adds the same label to both
        /// month combos.
        /// </summary>
        private void comboGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SymbolGroup _GroupItem = (comboGroup1.SelectedItem as ComboBoxItem).Tag as SymbolGroup;

                if (_GroupItem == null || _GroupItem.dict_NextLevel.Count <= 0)
                {
                    if (_GroupItem != null)
                    {
                        comboSymbolMonth1.SelectionChanged -= comboSymbolMonth1_SelectionChanged;
                        comboSymbolMonth1.Items.Clear();
                        comboSymbolMonth2.SelectionChanged -= comboSymbolMonth2_SelectionChanged;
                        comboSymbolMonth2.Items.Clear();

                        // A leaf name missing from dict_GroupToSymbol throws here, and the catch
                        // below logs it.
                        List<string> ResultSymbol = dict_GroupToSymbol[_GroupItem.strGroupName];
                        ComboBoxItem defaultMonth1Item = null;
                        ComboBoxItem defaultMonth2Item = null;
                        if (ResultSymbol != null)
                        {
                            foreach (string sTemp in ResultSymbol)
                            {
                                // A label is the fifth dot-separated part plus a week suffix:
                                // "TC.F.X.MX2.7" gives "7W2", and a symbol without a week marker
                                // gives "7". Symbols with four parts or fewer are skipped.
                                string[] str = sTemp.Split('.');
                                if (str.Length <= 4)
                                {
                                    continue;
                                }

                                string strWeek = "";
                                // The markers are checked in this order and the first match wins.
                                // Only the numbers 1, 2, 4 and 5 get a suffix, so an MX3 symbol,
                                // for example, gets no suffix.
                                if (sTemp.Contains("MX1"))
                                {
                                    strWeek = "W1";
                                }
                                else if (sTemp.Contains("MX2"))
                                {
                                    strWeek = "W2";
                                }
                                else if (sTemp.Contains("MX4"))
                                {
                                    strWeek = "W4";
                                }
                                else if (sTemp.Contains("MX5"))
                                {
                                    strWeek = "W5";
                                }
                                else if (sTemp.Contains("FIMT1"))
                                {
                                    strWeek = "W1";
                                }
                                else if (sTemp.Contains("FIMT2"))
                                {
                                    strWeek = "W2";
                                }
                                else if (sTemp.Contains("FIMT4"))
                                {
                                    strWeek = "W4";
                                }
                                else if (sTemp.Contains("FIMT5"))
                                {
                                    strWeek = "W5";
                                }

                                // Each combo gets its own ComboBoxItem, because a WPF element can
                                // be the child of only one items control at a time.
                                ComboBoxItem item1 = new ComboBoxItem();
                                item1.Tag = sTemp;
                                item1.Content = str[4] + strWeek;
                                comboSymbolMonth1.Items.Add(item1);
                                // A saved month selection is matched by label, so after a rebuild
                                // the same label is chosen again even though the item objects are
                                // new.
                                if (m_SelectSymbolMonth1Item != null && item1.Content.Equals(m_SelectSymbolMonth1Item.Content))
                                {
                                    defaultMonth1Item = item1;
                                }

                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = sTemp;
                                item.Content = str[4] + strWeek;
                                comboSymbolMonth2.Items.Add(item);
                                if (m_SelectSymbolMonth2Item != null && item.Content.Equals(m_SelectSymbolMonth2Item.Content))
                                {
                                    defaultMonth2Item = item;
                                }
                            }
                        }
                        // CheckMonthcombo(0) hides the edge items, attaches the month handlers
                        // again, and selects the defaults. The handlers that fire then run SetData
                        // for the new pair.
                        CheckMonthcombo(0, defaultMonth1Item, defaultMonth2Item);
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Keeps the two month combos consistent and turns their selection into a spread symbol.
        /// Type 0 follows a refill, type 1 a month1 change and type 2 a month2 change. Types 1 and
        /// 2 end in SetData unless onSetData shows that SetData itself caused the change.
        /// </summary>
        private void CheckMonthcombo(int nType = 0, ComboBoxItem defaultMonth1Item = null, ComboBoxItem defaultMonth2Item = null)
        {
            try
            {
                switch (nType)
                {
                    case 0:
                        // After a refill, month1 hides its last entry and month2 hides its first.
                        // Month2's default index 1 below matches this, because index 0 is hidden.
                        if (comboSymbolMonth1.Items.Count >= 1)
                        {
                            ((ComboBoxItem)(comboSymbolMonth1.Items[comboSymbolMonth1.Items.Count - 1])).Visibility = System.Windows.Visibility.Hidden;
                            ((ComboBoxItem)(comboSymbolMonth2.Items[0])).Visibility = System.Windows.Visibility.Hidden;
                        }

                        //避免comboSymbolMonth1_SelectionChanged事件加2次
                        comboSymbolMonth2.SelectionChanged += comboSymbolMonth2_SelectionChanged;
                        // The selection changes below fire these handlers: month1's runs
                        // CheckMonthcombo(1), then month2's runs CheckMonthcombo(2), each of which
                        // can call SetData.
                        comboSymbolMonth1.SelectionChanged += comboSymbolMonth1_SelectionChanged;

                        if (defaultMonth1Item != null)
                        {
                            comboSymbolMonth1.SelectedItem = defaultMonth1Item;
                            m_SelectSymbolMonth1Item = null;
                        }
                        else
                        {
                            comboSymbolMonth1.SelectedIndex = 0;
                        }
                        if (defaultMonth2Item != null)
                        {
                            comboSymbolMonth2.SelectedItem = defaultMonth2Item;
                            m_SelectSymbolMonth2Item = null;
                        }
                        else
                        {
                            // The default far leg is the second entry, paired with the first entry
                            // chosen for month1.
                            comboSymbolMonth2.SelectedIndex = 1;
                        }
                        break;
                    case 1:
                        // Labels become sortable numbers: "7W2" turns into 7.2 and a plain "7"
                        // into 7.3. So a monthly label sorts after weeks 1 and 2 of the same
                        // number and before weeks 4 and 5. A label that fails to parse counts as
                        // 0, or 0.3 when it has no W.
                        ComboBoxItem selectmoth1item = comboSymbolMonth1.SelectedItem as ComboBoxItem;
                        ComboBoxItem selectmoth2item = comboSymbolMonth2.SelectedItem as ComboBoxItem;
                        if (selectmoth1item == null || selectmoth2item == null)
                            return;

                        double next1 = 0;
                        double next2 = 0;
                        if (selectmoth1item.Content.ToString().Contains("W"))
                        {
                            double.TryParse(selectmoth1item.Content.ToString().Replace("W", "."), out next1);
                        }
                        else
                        {
                            double.TryParse(selectmoth1item.Content.ToString(), out next1);
                            next1 += 0.3;
                        }

                        if (selectmoth2item.Content.ToString().Contains("W"))
                        {
                            double.TryParse(selectmoth2item.Content.ToString().Replace("W", "."), out next2);
                        }
                        else
                        {
                            double.TryParse(selectmoth2item.Content.ToString(), out next2);
                            next2 += 0.3;
                        }

                        //month2只顯示晚於month1的項目
                        ComboBoxItem minItem2 = null;
                        // Month2 entries that are not later than month1 are hidden, and the first
                        // later entry is kept as the fallback. Example: with month1 at 7.3, the
                        // entries 7.2 and 7.3 are hidden and 7.4 becomes minItem2.
                        foreach (ComboBoxItem myitem in comboSymbolMonth2.Items)
                        {
                            double nEnd = 0;
                            if (myitem.Content.ToString().Contains("W"))
                            {
                                double.TryParse(myitem.Content.ToString().Replace("W", "."), out nEnd);
                            }
                            else
                            {
                                double.TryParse(myitem.Content.ToString(), out nEnd);
                                nEnd += 0.3;
                            }
                            if (next1 >= nEnd)
                            {
                                myitem.Visibility = System.Windows.Visibility.Hidden;
                            }
                            else
                            {
                                if (minItem2 == null)
                                {
                                    minItem2 = myitem;
                                }
                                myitem.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        // If the current month2 is no longer later, the fallback is selected with
                        // the handler detached, so CheckMonthcombo(2) does not run a second
                        // SetData. When no entry is later, minItem2 is null and month2 loses its
                        // selection.
                        if (next1 >= next2)
                        {
                            comboSymbolMonth2.SelectionChanged -= comboSymbolMonth2_SelectionChanged;
                            comboSymbolMonth2.SelectedItem = minItem2;
                            comboSymbolMonth2.SelectionChanged += comboSymbolMonth2_SelectionChanged;
                        }

                        selectmoth2item = comboSymbolMonth2.SelectedItem as ComboBoxItem;
                        // The spread symbol is month1's symbol with ".F." changed to ".F2.", then
                        // '^', then the last two dot-separated parts of month2's symbol.
                        // "TC.F.X.A.7" and "TC.F.X.B.9" give "TC.F2.X.A.7^B.9", and SetData splits
                        // this back into the same two legs.
                        string month1 = selectmoth1item.Tag.ToString().Replace(".F.", ".F2.");
                        string[] month2 = selectmoth2item.Tag.ToString().Split('.');
                        string strmonth2 = month2[month2.Length - 2] + "." + month2[month2.Length - 1];

                        string strSymbol = month1 + "^" + strmonth2;
                        // Type 0 matches no order-type tag in SetData, so the LIMIT default set by
                        // GetOrderTypeMatrix stays selected when LIMIT is offered. The current
                        // side is passed through.
                        if (!onSetData)
                        {
                            SetData(0, "", strSymbol, "", 1, orderData.Side, "");
                        }

                        break;
                    case 2:
                        // Month2 changed: the pair is rebuilt the same way as in case 1, but
                        // without the visibility pass.
                        ComboBoxItem m1item = comboSymbolMonth1.SelectedItem as ComboBoxItem;
                        ComboBoxItem m2item = comboSymbolMonth2.SelectedItem as ComboBoxItem;
                        if(m1item == null || m2item == null)
                            return;
                        string ssm1 = m1item.Tag.ToString().Replace(".F.", ".F2.");
                        string[] ssm2 = m2item.Tag.ToString().Split('.');
                        string strssm2 = ssm2[ssm2.Length - 2] + "." + ssm2[ssm2.Length - 1];

                        string ressymbol = ssm1 + "^" + strssm2;
                        if (!onSetData)
                        {
                            SetData(0, "", ressymbol, "", 1, orderData.Side, "");
                        }
                        break;
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Root of the exchange and group tree that LoadGroupList builds from GroupList. The same
        /// object is reused across rebuilds through ClearData.
        /// </summary>
        private SymbolGroup BaseGroup = null;
        /// <summary>
        /// Rebuilds BaseGroup from GroupList, where each "A.B" entry becomes node A with child B.
        /// GroupList holds one entry per symbol, so duplicates are common; AddGroupList walks into
        /// existing nodes instead of adding them again.
        /// </summary>
        private void LoadGroupList()
        {
            bLoadGroupList = false;
            if (BaseGroup != null)
            {
                BaseGroup.ClearData();
            }
            else
            {
                BaseGroup = new SymbolGroup();
            }
            foreach (string strItem in GroupList)
            {
                AddGroupList(BaseGroup, strItem, strItem);
            }
            bLoadGroupList = true;
        }
        /// <summary>
        /// Inserts one dotted name recursively. The text before the first '.' is the child at this
        /// level and the rest is passed down. When nothing is left, the node reached gets the full
        /// name. Example: "Name1.Name2" makes BaseGroup → Name1 → Name2, and Name2 gets
        /// strGroupName "Name1.Name2", the key used in dict_GroupToSymbol.
        /// </summary>
        private void AddGroupList(SymbolGroup pGroup, string strGroup, string strGroupName)
        {
            if (strGroup == "")
            {
                pGroup.strGroupName = strGroupName;
                return;
            }

            string strGroup2;
            string strNextGroup = "";

            // IndexOf > 0 means a '.' at index 0 is not treated as a separator, and the whole
            // remaining text becomes a single child.
            int nTid = strGroup.IndexOf('.');
            if (nTid > 0)
            {
                strGroup2 = strGroup.Substring(0, nTid);
                strNextGroup = strGroup.Substring(nTid + 1, strGroup.Length - nTid - 1);
            }
            else
            {
                strGroup2 = strGroup;
            }

            SymbolGroup _NextGroup = null;
            if (!pGroup.dict_NextLevel.TryGetValue(strGroup2, out _NextGroup))
            {
                _NextGroup = new SymbolGroup();
                pGroup.dict_NextLevel[strGroup2] = _NextGroup;//add it when key is new
                pGroup.list_NextLevel.Add(strGroup2);//這樣才不會讓combobox的選項隨機亂跳
                // nPointCount is set on the parent each time it gains a child, from the part count
                // of the full name, so "Name1.Name2" gives 2.
                pGroup.nPointCount = GetDecimalPoint(strGroupName);
            }
            AddGroupList(_NextGroup, strNextGroup, strGroupName);
        }
        /// <summary>
        /// Counts dot-separated parts, not dots: "a.b.c" gives 3, and a string without a dot gives
        /// 1.
        /// </summary>
        private int GetDecimalPoint(string strText)
        {
            string[] strArr = strText.Split('.');
            return strArr.Length;
        }
        /// <summary>
        /// Selections saved by ResetCombo before clearing. Each one is used by the handler that
        /// rebuilds its combo, which picks the new item with equal Content and then sets the field
        /// to null.
        /// </summary>
        private System.Windows.Controls.ComboBoxItem m_SelectExchangeItem = null;
        private System.Windows.Controls.ComboBoxItem m_SelectGroupItem = null;
        private System.Windows.Controls.ComboBoxItem m_SelectSymbolMonth1Item = null;
        private System.Windows.Controls.ComboBoxItem m_SelectSymbolMonth2Item = null;
        /// <summary>
        /// Fills comboGroup1 with the children of the chosen exchange in insertion order, restoring
        /// a saved selection when one matches. An exchange without children leaves comboGroup1 as
        /// it is. Setting the selection after the handler is attached again leads into
        /// comboGroup1_SelectionChanged.
        /// </summary>
        private void comboExchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SymbolGroup _GroupItem = (comboExchange.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
                if (_GroupItem != null && _GroupItem.dict_NextLevel.Count > 0)
                {
                    SymbolGroup _NextGroupItem = null;
                    comboGroup1.SelectionChanged -= comboGroup1_SelectionChanged;
                    comboGroup1.Items.Clear();
                    ComboBoxItem defaultItem = null;
                    foreach (string strkey in _GroupItem.list_NextLevel)
                    {
                        _NextGroupItem = _GroupItem.dict_NextLevel[strkey];
                        ComboBoxItem sbItem = new ComboBoxItem();
                        sbItem.Tag = _NextGroupItem;
                        sbItem.Content = strkey;
                        comboGroup1.Items.Add(sbItem);
                        if (m_SelectGroupItem != null && sbItem.Content.Equals(m_SelectGroupItem.Content))
                        {
                            defaultItem = sbItem;
                        }
                    }
                    comboGroup1.SelectionChanged += comboGroup1_SelectionChanged;
                    if (defaultItem != null)
                    {
                        comboGroup1.SelectedItem = defaultItem;
                        m_SelectGroupItem = null;
                    }
                    else
                    {
                        comboGroup1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the symbol lock. Locking disables the exchange and group combos, and
        /// OnFrameworkMessageEx drops I4_ChangeSymbol messages while symbollock is true. The month
        /// combos stay enabled.
        /// </summary>
        private void SymbolImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!symbollock)
                {
                    symbollockimage.Style = Func.GetResource("LockImageStyle", "") as System.Windows.Style;//到鎖住狀態
                    symbollock = !symbollock;
                    comboGroup1.IsEnabled = !symbollock;
                    comboExchange.IsEnabled = !symbollock;
                }
                else
                {
                    symbollockimage.Style = Func.GetResource("UnLockImageStyle", "") as System.Windows.Style;//到未鎖住狀態
                    symbollock = !symbollock;
                    comboGroup1.IsEnabled = !symbollock;
                    comboExchange.IsEnabled = !symbollock;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Marks the control as loaded, turns off input-method editing on the TextBox inside
        /// Text_Qty, subscribes the current symbol, and resolves the layout name when it is still
        /// unknown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded2 = true;
            TextBox textBox = Common.FindVisualChild<TextBox>(Text_Qty);
            if (null != textBox && textBox.IsInputMethodEnabled)
            {
                InputMethod.SetIsInputMethodEnabled(textBox, false);
            }

            if (this.QuoteAPI != null && orderData != null)
            {
                // This call subscribes even when orderData.Symbol is empty. DoSubSymbol, in
                // contrast, skips an empty symbol.
                Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
            }

            // Reaching Loaded ends any dock layout change, so the flag is cleared before the next
            // Unloaded checks it.
            this.IsDockLayoutChanging = false;
            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
            {
                // Layout name lookup: the parent Grid's parent Control has a Grid in its Tag, and
                // that Grid's own Tag is the layout name string. If any link is missing, the name
                // is requested with DockTrader_GetLayoutName and arrives later as
                // DockTrader_SetLayoutName.
                Grid pThis = this.Parent as Grid;
                if (pThis != null)
                {
                    Grid pParent = (pThis.Parent as Control)?.Tag as Grid;
                    if (pParent != null)
                    {
                        string strTag = pParent.Tag as string;
                        if (strTag != null)
                        {
                            m_sMyLayoutName = strTag;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    Func.SendMessage(this, MessageType.Default, null, "DockTrader_GetLayoutName");
                }
            }
        }
        /// <summary>
        /// The rebuild runs on its own thread; only ResetCombo's combo work is sent to the UI
        /// thread. The maps are rebuilt from scratch, then turned into the BaseGroup tree, and then
        /// the combos are refilled from that tree.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            new Thread(() =>
            {
                Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                Func.SystemLogger(LogStatus.Debug, this, "OrderboxF2 test if [QuoteAPI_OnSymbolClassificationsUpdate] load");
                ConcurrentBag<Exception> exBag = new ConcurrentBag<Exception>();
                try
                {
                    // Clearing first leaves the maps empty for a while. A SetData call in that
                    // time finds no group for its symbol and leaves the exchange and group combos
                    // unchanged.
                    dict_GroupToSymbol.Clear();
                    dict_SymbolToGroup.Clear();
                    GroupList.Clear();

                    // strDefaultKey is a field that SetGroup and SetSpreadGroup read, so it must
                    // be set before each call. Futures run first, and SetSpreadGroup then skips
                    // leg symbols that are already mapped.
                    strDefaultKey = "FUTURES";
                    SetGroup();
                    strDefaultKey = "OBFUTURESSPREAD";
                    SetSpreadGroup();

                    // LoadGroupList must finish before ResetCombo, because ResetCombo reads
                    // BaseGroup when its queued delegate runs.
                    LoadGroupList();
                    ResetCombo();
                }
                catch (Exception ex)
                {
                    exBag.Add(ex);
                }
                if (!exBag.IsEmpty)
                {
                    foreach (Exception ex in exBag)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Group key "level1.level2" to the futures symbols under it. Spread groups add their leg
        /// symbols here, not the spread symbols.
        /// </summary>
        private Dictionary<string, List<string>> dict_GroupToSymbol = new Dictionary<string, List<string>>();
        /// <summary>
        /// Reverse map from a futures leg symbol to its group key. SetData uses it to select the
        /// exchange and group for a spread's first leg.
        /// </summary>
        private Dictionary<string, string> dict_SymbolToGroup = new Dictionary<string, string>();
        /// <summary>
        /// One group key per symbol found, duplicates included, in the order found. LoadGroupList
        /// turns it into the BaseGroup tree.
        /// </summary>
        private List<string> GroupList = new List<string>();
        /// <summary>
        /// Classification root passed to GetSymbolClassifications. The rebuild sets it just before
        /// each call.
        /// </summary>
        private string strDefaultKey = "";

        /// <summary>
        /// Walks three levels of QuoteAPI.GetSymbolClassifications under strDefaultKey. Each result
        /// is a '|'-separated list of comma-separated items. Field 0 of an item is passed to the
        /// next query, and field 1 of the first two levels goes into the group key. Second-level
        /// items HOT and HOT2 are skipped. Only third-level items whose field 0 contains "TC.F."
        /// are filed, under "level1.level2".
        /// </summary>
        private void SetGroup()
        {
            ConcurrentBag<Exception> exBag = new ConcurrentBag<Exception>();
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] start");

                // An item without a comma has no field 1, so B[1] or D[1] throws. The catch then
                // ends the whole walk and keeps what was added so far.
                string[] A = QuoteAPI.GetSymbolClassifications(strDefaultKey, "", "", "", "").Split('|');
                foreach (string Item in A)
                {
                    string[] B = Item.Split(',');
                    string[] C = QuoteAPI.GetSymbolClassifications(strDefaultKey, B[0], "", "", "").Split('|');
                    foreach (string Item2 in C)
                    {
                        string[] D = Item2.Split(',');
                        if (D[0].Equals("HOT") || D[0].Equals("HOT2"))
                        {
                            continue;
                        }
                        string[] E = QuoteAPI.GetSymbolClassifications(strDefaultKey, B[0], D[0], "", "").Split('|');
                        foreach (string Item3 in E)
                        {
                            string[] F = Item3.Split(',');
                            // Contains is used, not StartsWith. "TC.F2." does not contain "TC.F."
                            // because the character after F is '2', so spread symbols are left to
                            // SetSpreadGroup.
                            if (!F[0].Contains("TC.F."))
                            {
                                continue;
                            }
                            // The key joins the display names of the first two levels, such as
                            // "Name1.Name2". LoadGroupList splits it on '.' again into exchange
                            // and group.
                            string key = B[1] + "." + D[1];
                            List<string> Values = null;
                            GroupList.Add(key);
                            // TryGetValue followed by the assignment creates the list on first
                            // use. Storing an existing list again does no harm.
                            if (!dict_GroupToSymbol.TryGetValue(key, out Values))
                            {
                                Values = new List<string>();
                            }
                            dict_GroupToSymbol[key] = Values;
                            // A symbol found under two groups keeps the group seen last.
                            dict_SymbolToGroup[F[0]] = key;
                            Values.Add(F[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exBag.Add(ex);
            }
            if (!exBag.IsEmpty)
            {
                foreach (Exception ex in exBag)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Same three-level walk as SetGroup, but it keeps items containing "TC.F2." and files each
        /// spread's two legs, not the spread itself, under the group key. A leg already in
        /// dict_SymbolToGroup, whether from SetGroup or from an earlier spread, is neither mapped
        /// again nor added to this group's list.
        /// </summary>
        private void SetSpreadGroup()
        {
            ConcurrentBag<Exception> exBag = new ConcurrentBag<Exception>();
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] start");

                string[] A = QuoteAPI.GetSymbolClassifications(strDefaultKey, "", "", "", "").Split('|');
                foreach (string Item in A)
                {
                    string[] B = Item.Split(',');
                    string[] C = QuoteAPI.GetSymbolClassifications(strDefaultKey, B[0], "", "", "").Split('|');
                    foreach (string Item2 in C)
                    {
                        string[] D = Item2.Split(',');
                        if (D[0].Equals("HOT") || D[0].Equals("HOT2"))
                        {
                            continue;
                        }
                        string[] E = QuoteAPI.GetSymbolClassifications(strDefaultKey, B[0], D[0], "", "").Split('|');
                        foreach (string Item3 in E)
                        {
                            string[] F = Item3.Split(',');
                            if (!F[0].Contains("TC.F2."))
                            {
                                continue;
                            }
                            string key = B[1] + "." + D[1];
                            List<string> Values = null;
                            GroupList.Add(key);
                            if (!dict_GroupToSymbol.TryGetValue(key, out Values))
                            {
                                Values = new List<string>();
                            }
                            dict_GroupToSymbol[key] = Values;

                            // First leg: the part before '^' with its second segment replaced by
                            // "F". "TC.F2.X.A.7^B.9" splits to TC, F2, X, A, 7 and gives
                            // "TC.F.X.A.7". Fewer than five parts before '^' throw, ending the
                            // walk.
                            string strKey1 = F[0].Split('^')[0].Split('.')[0] + ".F." + F[0].Split('^')[0].Split('.')[2] + "." + F[0].Split('^')[0].Split('.')[3] + "." + F[0].Split('^')[0].Split('.')[4];
                            if (!dict_SymbolToGroup.ContainsKey(strKey1))
                            {
                                dict_SymbolToGroup[strKey1] = key;
                                Values.Add(strKey1);
                            }

                            // Second leg: prefix and third part from strKey1 plus the text after
                            // '^', so the example gives "TC.F.X.B.9", the same legs SetData
                            // rebuilds from the spread.
                            string strKey2 = strKey1.Split('.')[0] + ".F." + strKey1.Split('.')[2] + "." + F[0].Split('^')[1];
                            if (!dict_SymbolToGroup.ContainsKey(strKey2))
                            {
                                dict_SymbolToGroup[strKey2] = key;
                                Values.Add(strKey2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exBag.Add(ex);
            }
            if (!exBag.IsEmpty)
            {
                foreach (Exception ex in exBag)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Only MsgType 2 is handled. Code 0 logs a disconnect, drops selectedAccount at once and
        /// clears the account maps on the UI thread. Code 1 only logs.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)  // Login or Connection
            {
                if (MsgCode == 0)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[OrderBoxF2] TC Disconnected");
                    selectedAccount = null;
                    // The maps are cleared on the UI thread, after any work already queued there,
                    // while selectedAccount is cleared on the calling thread right away.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            //TC斷線,清空所有的資料
                            lock (accountMap)
                            {
                                accountMap.Clear();
                                accountGroupMap.Clear();
                                accountGroupDetail.Clear();
                            }
                            lock (accountDataList)
                            {
                                // ToList makes a copy, so rows can be removed while looping. The
                                // group map was cleared just above, so a row is kept only if its
                                // key was added back in the meantime.
                                foreach (AccountData _Acount in accountDataList.ToList())
                                {
                                    string strBrokerID = _Acount.BrokerID + "-" + _Acount.Account;
                                    if (!accountGroupMap.ContainsKey(strBrokerID))
                                    {
                                        accountDataList.Remove(_Acount);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                else if (MsgCode == 1)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[OrderBoxF2] TC Connected");
                }
            }
        }
        /// <summary>
        /// Dispatches on dataType. Type 1 rebuilds accountMap, type 31 rebuilds the group maps, and
        /// type 7 updates net positions and refreshes the displayed one. Other types are ignored.
        /// Each case asks GetAccountData for items 0 to itemCount-1.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    case 1:
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "[BraroVanF2][TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount.ToString() + " AccMask=" + AccMask);
                            
                            // The map is cleared before it is refilled, so a reader between the
                            // clear and the loop sees no accounts, and an account missing from
                            // this update disappears.
                            accountMap.Clear();
                            
                            try
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[BraroVanF2][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString());
                                for (int i = 0; i < itemCount; i++)
                                {
                                    TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                                    // Only a return value of 1 counts as success here, while the
                                    // group case accepts any positive return value.
                                    if (this.TradeAPI.GetAccountData(dataType, i, "", account) == 1)
                                    {
                                        string key = account.BrokerID + "-" + account.Account;
                                        accountMap[key] = account;
                                        Func.SystemLogger(LogStatus.Debug, this, "[BraroVanF2][TradeAPI_OnAccountUpdate] account = " + account.Account);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                    case 31:
                        {
                            accountGroupMap.Clear();
                            accountGroupDetail.Clear();
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                                if (this.TradeAPI.GetAccountData(dataType, i, "", account) > 0)
                                {
                                    // Group entries are kept only when AccountType contains "F".
                                    // They are stored and named before the empty-field check
                                    // below, so only the sub-account list depends on that check.
                                    if (account.AccountType.Contains("F"))
                                    {
                                        string key = account.BrokerID + "-" + account.Account;
                                        accountGroupMap[key] = account;
                                        dict_accountName[key] = account.AccountName;
                                        if (string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))
                                        {
                                            Func.SystemLogger(LogStatus.Debug, this, "[BraroVanF2][TradeAPI_OnAccountUpdate] (Group) account is empty!!!");
                                            continue;
                                        }
                                        // The sub-accounts are read by index through the account
                                        // object and replace any earlier list for the same key.
                                        int nDetailCount = account.GetSubAccountCount();
                                        List<string> detailaccounts = new List<string>();
                                        for (int j = 0; j < nDetailCount; j++)
                                        {
                                            string strItem = account.GetSubAccountData(j);
                                            Func.SystemLogger(LogStatus.Debug, this, "[BraroVanF2][TradeAPI_OnAccountUpdate] (Group) Sub Account=" + strItem);
                                            detailaccounts.Add(strItem);
                                        }
                                        accountGroupDetail[account.BrokerID + "-" + account.Account] = detailaccounts;
                                    }
                                }
                            }
                        }
                        break;
                    case 7:
                        try
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                // AccMask is the same in every iteration, so an empty mask skips
                                // the whole batch. UpdatePosition still runs after the loop.
                                if (AccMask == "")
                                {
                                    continue;
                                }
                                TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                                if (this.TradeAPI.GetAccountData(dataType, i, AccMask, position) == 1)
                                {
                                    if (position.Symbol == "")
                                    {
                                        continue;
                                    }
                                    // The text after the first '.' must have '.' as its second
                                    // character, so the next segment must be one character long:
                                    // "TC.F.X.7" gives "F.X.7" and passes. A symbol without any
                                    // '.' keeps its whole text, because IndexOf returns -1 and
                                    // Substring starts at 0.
                                    string strSymbolBody = position.Symbol.Substring(position.Symbol.IndexOf(".") + 1);
                                    if (strSymbolBody[1] != '.')
                                    {
                                        continue;
                                    }
                                    
                                    var sSpreadType = position.GetItemData("SpreadType");

                                    string key = position.Symbol;
                                    string strAccount = position.BrokerID + "-" + position.Account + "@" + key;

                                    // A position with no quantity, long or short left is removed.
                                    // Otherwise the net is long minus short, so long 3 and short 5
                                    // store -2.
                                    if (position.Quantity <= 0 && position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                    {
                                        if (dict_PositionQtyData.ContainsKey(strAccount))
                                        {
                                            dict_PositionQtyData.Remove(strAccount);
                                        }
                                    }
                                    else
                                    {
                                        int nQty = (position.SumLongQty - position.SumShortQty);
                                        dict_PositionQtyData[strAccount] = nQty;
                                    }
                                }
                            }

                            // UpdatePosition runs once per batch on its own thread after every
                            // item has been stored.
                            new Thread(() =>
                            {
                                try
                                {
                                    UpdatePosition();
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }).Start();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles only DataType 1 with SecurityType 2, cast to GarviRex.QuoteDataFuture. A quote
        /// for any symbol other than orderData.Symbol is unsubscribed and ignored, which also drops
        /// a symbol still subscribed after a switch.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1 && SecurityType == 2)
                {
                    GarviRex.QuoteDataFuture fut = (GarviRex.QuoteDataFuture)QuoteData;
                    if (fut.Symbol != orderData.Symbol)
                    {
                        Quote.UnSubSymbol(QuoteAPI, 1, fut.Symbol);
                        return;
                    }

                    // long.MinValue marks a missing price, which becomes an empty string. Other
                    // prices are formatted for display by Util.ConvertToDisplay.
                    string Ask = fut.Ask == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.Ask);
                    string Bid = fut.Bid == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.Bid);
                    string Trading = fut.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.TradingPrice);
                    string Ref = fut.ReferencePrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.ReferencePrice);
                    string Open = fut.OpeningPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.OpeningPrice);
                    string High = fut.HighPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.HighPrice);
                    string Low = fut.LowPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.LowPrice);
                    string YClosed = fut.YClosedPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.YClosedPrice);
                    string Upper = fut.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.UpperLimitPrice);
                    string Lower = fut.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(fut.Symbol, fut.LowerLimitPrice);

                    string strTotal = fut.TradeQuantity.ToString();

                    // The colour reference is the reference price, or YClosedPrice when
                    // ReferencePrice is long.MinValue.
                    long refClose = fut.ReferencePrice;
                    if (refClose == long.MinValue)
                    {
                        refClose = fut.YClosedPrice;
                    }

                    //ColorType.DEF = 0, //標準顏色
                    //ColorType.UP = 1, //漲
                    //ColorType.DOWN = 2, //跌
                    //ColorType.UPLMT = 3, //漲停價
                    //ColorType.DOWNLMT = 4 //跌停價
                    int colorBid = Common.getColorType(1, fut.Bid, refClose, fut.UpperLimitPrice, fut.LowerLimitPrice);
                    int colorAsk = Common.getColorType(1, fut.Ask, refClose, fut.UpperLimitPrice, fut.LowerLimitPrice);
                    int colorTrade = Common.getColorType(1, fut.TradingPrice, refClose, fut.UpperLimitPrice, fut.LowerLimitPrice);
                    // These two values are stored per symbol as "TradeDate;value" for the session
                    // row in PlaceOrder.
                    nTradeDate = fut.TradeDate;
                    nGroupType = (int)fut.GetValueFromIndex(125);
                    SymboltoQuoteStatus[fut.Symbol] = nTradeDate.ToString() + ";" + nGroupType.ToString();

                    // quoteData starts non-null and nothing here sets it to null, so this branch
                    // only guards against outside changes.
                    if (this.quoteData == null)
                    {
                        this.quoteData = new MiniQuoteData();
                    }
                    quoteData.Exchange = fut.Exchange;
                    quoteData.Ask = Ask;
                    quoteData.Bid = Bid;
                    quoteData.Ask = Ask;
                    quoteData.BidVolume = fut.BidVolume;
                    quoteData.AskVolume = fut.AskVolume;
                    quoteData.TradingPrice = Trading;
                    quoteData.ReferencePrice = Ref;
                    quoteData.OpeningPrice = Open;
                    quoteData.HighPrice = High;
                    quoteData.LowPrice = Low;
                    quoteData.UpperLimitPrice = Upper;
                    quoteData.LowerLimitPrice = Lower;
                    quoteData.ColorBid = colorBid;
                    quoteData.ColorAsk = colorAsk;
                    quoteData.ColorTrade = colorTrade;
                    // Upper and lower limits always use colour types 3 and 4, the limit-up and
                    // limit-down values in the list above.
                    quoteData.ColorUpper = 3;
                    quoteData.ColorLower = 4;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Entry point for every registered framework message. Group carries the message name and
        /// MsgData its payload. Names not listed in the switch do nothing.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string MsgCommand = Group as string;
            switch (MsgCommand)
            {
                case "I4_ChangeSymbol":
                    {
                        DataObject quote = MsgData as DataObject;
                        // Ignored: a null payload, a locked symbol, a symbol containing a line
                        // break, or a symbol without ".F2.". So only symbols containing ".F2."
                        // reach SetData through this path.
                        if (quote == null || symbollock || quote.Symbol.Contains("\n") || quote.Symbol.Contains(".F2." )== false)
                        {
                            return;
                        }
                        // When the layout name is known, only messages whose StrParam names the
                        // same layout are accepted. When it is unknown, every message is accepted.
                        if (!string.IsNullOrEmpty(m_sMyLayoutName) && !(m_sMyLayoutName.Equals(quote.StrParam)))
                        {
                            return;
                        }
                        // Symbol changes that arrive before the first account load are queued, and
                        // AccountChanged replays the newest one later.
                        if (selectedAccount == null && doneFirstLoadAccount == false)
                        {
                            queue_ChangeSymbol.Enqueue(quote);
                            return;
                        }
                        // Side and Qty default to 1 when they are empty. Otherwise Convert.ToInt16
                        // parses them, so Side "2" gives 2.
                        int nActiveIndex = quote.Side != null && quote.Side != "" ? Convert.ToInt16(quote.Side) : 1;
                        int nQty = quote.Qty != null && quote.Qty != "" ? Convert.ToInt16(quote.Qty) : 1;
                        int nType = 2;
                        // SecurityType "99" selects SetData type 99, which also sets up a close
                        // order through Widget_SetCloseOrder. Other messages use type 2, which
                        // selects the LIMIT order type when it is offered.
                        if (quote.SecurityType == "99") // SPREAD
                        {
                            nType = 99;
                        }
                        Func.SystemLogger(LogStatus.Debug, this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] I4_ChangeSymbol " + quote.Symbol + " SecurityType=" + quote.SecurityType);
                        Func.SendMessage(this, MessageType.Default, quote.Symbol, "DockTrader_WidgetStatistics");
                        // quote.Exchange is passed as SetData's strAccount argument. A non-blank
                        // value lets SetData's deferred block set m_strSelectAccMask on
                        // AccountSelector again, unless the account is locked. A price of "-"
                        // becomes an empty price box.
                        SetData(nType, quote.Exchange, quote.Symbol, quote.SecurityName, nQty, nActiveIndex, quote.Price.Equals("-") ? "" : quote.Price);
                    }
                    break;
                case "DockTrader_SelectedAccount":
                    {
                        // Reply to the constructor's request. It is unregistered on first receipt,
                        // so later account changes come only through DockTrader_ChangeAccount.
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        string strAccMask = MsgData as string;
                        if (string.IsNullOrEmpty(strAccMask))
                        {
                            return;
                        }

                        AccountSelector.SetAccount(strAccMask);
                    }
                    break;
                case "DockTrader_ChangeAccount":
                    {
                        string strAccMask = MsgData as string;
                        if (string.IsNullOrEmpty(strAccMask))
                        {
                            return;
                        }
                        AccountSelector.SetAccount(strAccMask);
                    }
                    break;
                case "DockTrader_SetLayoutName":
                    // A name that is already known is kept. The first name resolved, from the
                    // parent grid or from this message, stays in place.
                    if (!string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        return;
                    }
                    if (this.Parent == null || MsgData == null || !(MsgData is string))
                    {
                        return;
                    }

                    // The payload is "layoutName,hashCode", and only the box whose GetHashCode
                    // matches takes the name: "L1,4021" goes to the box with hash 4021.
                    string[] ss = (MsgData as string).Split(',');
                    if (ss.Length <= 1)
                    {
                        return;
                    }
                    if (ss[1] != this.GetHashCode().ToString())
                    {
                        return;
                    }
                    m_sMyLayoutName = ss[0];
                    Func.SystemLogger(LogStatus.Debug, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                    // With the name known, the symbol is subscribed if that layout is already
                    // marked visible and the control is loaded. Otherwise it is unsubscribed.
                    if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        if (string.IsNullOrWhiteSpace(orderData.Symbol))
                        {
                            break;
                        }
                        DoSubSymbol(orderData.Symbol);
                        break;
                    }
                    if (string.IsNullOrWhiteSpace(orderData.Symbol))
                    {
                        break;
                    }
                    DoUnSubSymbol(orderData.Symbol);
                    break;
                case "DockTrader_Visible":
                    {
                        // Same layout-name lookup as in UserControl_Loaded, used here in case this
                        // message arrives before the name is known.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Grid pThis = this.Parent as Grid;
                            if (pThis != null)
                            {
                                Grid pParent = (pThis.Parent as Control)?.Tag as Grid;
                                if (pParent != null)
                                {
                                    string sName = pParent.Tag as string;
                                    if (sName != null)
                                    {
                                        m_sMyLayoutName = sName;
                                    }
                                }
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.Default, null, "DockTrader_GetLayoutName");
                            }
                        }
                    }
                    if (MsgData == null || !(MsgData is string))
                    {
                        return;
                    }
                    string sLayoutName = MsgData as string;
                    // A layout's first Visible message adds it to dictVisibleLayout. A repeat
                    // while it is still listed leaves isMainWindow false, so only the first
                    // message after each Invisible subscribes.
                    bool isMainWindow = true;
                    if (!string.IsNullOrWhiteSpace(sLayoutName))
                    {
                        if (dictVisibleLayout.ContainsKey(sLayoutName))
                        {
                            isMainWindow = false;
                        }
                        else
                        {
                            dictVisibleLayout[sLayoutName] = sLayoutName;
                        }
                    }
                    // Only this box's own layout acts, and only while the control is loaded and
                    // has a parent.
                    if (isLoaded2 && this.Parent != null && sLayoutName == m_sMyLayoutName)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_Visible " + m_sMyLayoutName);
                        if (isMainWindow && isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                        {
                            if (string.IsNullOrWhiteSpace(orderData.Symbol))
                            {
                                break;
                            }
                            DoSubSymbol(orderData.Symbol);
                        }
                    }
                    break;
                case "DockTrader_Invisible":
                    {
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Grid pThis = this.Parent as Grid;
                            if (pThis != null)
                            {
                                Grid pParent = (pThis.Parent as Control)?.Tag as Grid;
                                if (pParent != null)
                                {
                                    string sName = pParent.Tag as string;
                                    if (sName != null)
                                    {
                                        m_sMyLayoutName = sName;
                                    }
                                }
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.Default, null, "DockTrader_GetLayoutName");
                            }
                        }
                    }
                    if (MsgData == null || !(MsgData is string))
                    {
                        return;
                    }
                    string sLayoutName2 = MsgData as string;
                    if (!string.IsNullOrWhiteSpace(sLayoutName2))
                    {
                        // Removing the name lets the next Visible message for this layout
                        // subscribe again.
                        dictVisibleLayout.Remove(sLayoutName2);
                    }
                    if (isLoaded2 && this.Parent != null && sLayoutName2 == m_sMyLayoutName)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_Invisible " + m_sMyLayoutName);
                        if (string.IsNullOrWhiteSpace(orderData.Symbol))
                        {
                            break;
                        }
                        DoUnSubSymbol(orderData.Symbol);
                    }
                    break;
                case "DockTrader_PopupLayoutBegin":
                    if (MsgData == null || !(MsgData is string))
                    {
                        return;
                    }
                    string sLayoutName3 = MsgData as string;
                    if (string.IsNullOrWhiteSpace(sLayoutName3) || sLayoutName3 != m_sMyLayoutName)
                    {
                        return;
                    }
                    // IsPopup stays set between PopupLayoutBegin and PopupLayoutEnd for this
                    // layout, and UserControl_Unloaded keeps the subscription while it is set.
                    IsPopup = true;
                    break;
                case "DockTrader_PopupLayoutEnd":
                    if (MsgData == null || !(MsgData is string))
                    {
                        return;
                    }
                    string sLayoutName4 = MsgData as string;
                    if (string.IsNullOrWhiteSpace(sLayoutName4) || sLayoutName4 != m_sMyLayoutName)
                    {
                        return;
                    }
                    IsPopup = false;
                    break;
                case "DockTrader_LayoutChanging":
                    // Any layout change sets the flag, whatever its payload. UserControl_Loaded
                    // clears it.
                    IsDockLayoutChanging = true;
                    break;
            }
        }

        private void OrderBoxF2_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Moves keyboard focus to the next element, or to the previous one when Shift alone is
        /// held. Because the modifier set is compared for equality, Ctrl+Shift moves forward.
        /// e.Handled is set only when focus actually moved.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Shift reverses the focus direction.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
            {
                focusDirection = FocusNavigationDirection.Previous;
            }

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request =
                new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Resolves m_strSelectAccMask against accountMap first and then accountGroupMap, and
        /// copies the account's identity into orderData. An unknown or empty mask clears
        /// selectedAccount but leaves the account fields in orderData as they were. The method then
        /// reloads the order-type list for the account and refreshes the position.
        /// </summary>
        private void AccountChanged()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(m_strSelectAccMask) && accountMap.ContainsKey(m_strSelectAccMask))
                {
                    TCTradeWrapperAPILib.ADIAccount ADIAccount = accountMap[m_strSelectAccMask];
                    if (ADIAccount != null)
                    {
                        selectedAccount = ADIAccount;
                        orderData.Account = ADIAccount.BrokerID + "-" + ADIAccount.Account;
                        orderData.AccountID = selectedAccount.Account;
                        orderData.AccountName = selectedAccount.AccountName;
                        orderData.BrokerID = selectedAccount.BrokerID;
                    }
                }
                else if (!string.IsNullOrEmpty(m_strSelectAccMask) && accountGroupMap.ContainsKey(m_strSelectAccMask))
                {
                    TCTradeWrapperAPILib.ADIAccount value = accountGroupMap[m_strSelectAccMask];
                    if (value != null)
                    {
                        selectedAccount = value;
                        orderData.Account = value.BrokerID + "-" + value.Account;
                        orderData.AccountID = selectedAccount.Account;
                        orderData.AccountName = selectedAccount.AccountName;
                        orderData.BrokerID = selectedAccount.BrokerID;
                    }
                }
                else
                {
                    selectedAccount = null;
                }
                GetOrderTypeMatrix();
                UpdatePosition();

                // On the first account load, only the newest symbol change queued before the
                // account existed is replayed. The others are dropped.
                if (doneFirstLoadAccount == false)
                {
                    // The flag is set before the replay, so the replayed message passes the queue
                    // check instead of being queued again.
                    doneFirstLoadAccount = true;
                    if (queue_ChangeSymbol.Count > 0)
                    {
                        DataObject data = queue_ChangeSymbol.Last();
                        OnFrameworkMessageEx(this, MessageType.Default, data, "I4_ChangeSymbol");
                        queue_ChangeSymbol.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private string m_strSelectAccMask = "";
        /// <summary>
        /// AccountSelector reports the chosen mask here. It is kept so that SetData and
        /// DoCloseOrderSetAccount can apply it to the selector again.
        /// </summary>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                m_strSelectAccMask = AccMask;
                AccountChanged();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Caps the quantity at 9999 and turns a cleared box into 1. Each correction assigns Value
        /// again, which raises this handler once more with the corrected value. A null Value
        /// compares false against 9999, so the null check below handles it.
        /// </summary>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Text_Qty.Value > 9999)
            {
                Text_Qty.Value = 9999;
            }
            if (Text_Qty.Value == null)
            {
                Text_Qty.Value = 1;
            }
            orderData.Qty = (Text_Qty.Value == null ? 1 : Text_Qty.Value.Value);
        }

        /// <summary>
        /// Asks TradeAPI which order types the account may use for leg Symbol1 and rebuilds
        /// ComboOrderType from the answer. The reply is upper-cased and split into ';'-separated
        /// "TYPE:TIF" pairs, so "LIMIT:ROD;MARKET:IOC" gives two entries. Each known type gets a
        /// tag that PlaceOrder sends as the order type: MARKET 1, LIMIT 2, MWP 25, STOP 3, STPLMT
        /// 4.
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                if (this.TradeAPI == null)
                {
                    return;
                }
                string sResult = TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol1, 0).ToUpper();
                Func.SystemLogger(LogStatus.Debug, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + sResult + "");
                string[] GPTypes = sResult.Split(';');
                // Empty pieces, such as the one after a trailing ';', are skipped. A type listed
                // twice keeps its last pair.
                OrderTypeMatrix.Clear();
                foreach (string OPType in GPTypes)
                {
                    if (OPType == "")
                    {
                        continue;
                    }
                    string[] pair = OPType.Split(':');
                    OrderTypeMatrix[pair[0]] = pair[1];
                }
                //refresh combox
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        // The handler is detached only around Clear. Dispatcher.Invoke waits for
                        // the UI thread, so the new items exist when the default is chosen below.
                        this.ComboOrderType.SelectionChanged -= ComboOrderType_SelectionChanged;
                        ComboOrderType.Items.Clear();
                        this.ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
                        foreach (string key in OrderTypeMatrix.Keys)
                        {
                            ComboBoxItem cbitem = new ComboBoxItem();
                            switch (key)
                            {
                                case "MARKET":
                                    cbitem.Tag = "1";
                                    cbitem.Content = Func.GetResource("BraroVan.OrderBox.c07", key).ToString();
                                    break;
                                case "LIMIT":
                                    cbitem.Tag = "2";
                                    cbitem.Content = Func.GetResource("BraroVan.OrderBox.c06", key).ToString();
                                    break;
                                case "MWP": //SendOrder Type 25 : 最優價 每口
                                    cbitem.Tag = "25";
                                    cbitem.Content = Func.GetResource("BraroVan.OrderBox.c18", key).ToString();
                                    break;
                                case "STOP":
                                    cbitem.Tag = "3";
                                    cbitem.Content = Func.GetResource("BraroVan.OrderBox.c08", key).ToString();
                                    break;
                                case "STPLMT":
                                    cbitem.Tag = "4";
                                    cbitem.Content = Func.GetResource("BraroVan.OrderBox.c09", key).ToString();
                                    break;
                            }
                            cbitem.FontSize = this.FontSize;
                            // Items tagged 3 or 4, and types without a case above (Tag null), are
                            // left out. So this list never offers STOP or STPLMT, even when the
                            // matrix lists them.
                            if (cbitem.Tag != null && cbitem.Tag.Equals("3") == false &&  cbitem.Tag.Equals("4")==false  )
                            {
                                ComboOrderType.Items.Add(cbitem);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                //default price type is LIMIT
                foreach (ComboBoxItem li in ComboOrderType.Items)
                {
                    // LIMIT is selected when it is offered, which raises
                    // ComboOrderType_SelectionChanged. Otherwise nothing is selected after the
                    // clear until SetData or DoCloseOrderSetAccount selects an item. With no
                    // selection, PlaceOrder returns early.
                    if (li.Tag.ToString() == "2")
                    {
                        ComboOrderType.SelectedItem = li;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads a spread symbol into the box. The synchronous part selects the exchange and group
        /// for the first leg, rebuilds the position-effect choices, stores the trading sessions,
        /// fills orderData and the price boxes, and reloads the order types. A ContextIdle block
        /// then syncs the month combos, sides, quantity and order type. Types 99 and 100 take the
        /// side from orderData.Side; other types use the side argument.
        /// </summary>
        public void SetData(int type, string strAccount, string symbol, string symbolName = "", int qty = 1, int side = 1, string price = "")
        {
            try
            {
                // Set first, so the combo selections made below do not call back into SetData
                // through CheckMonthcombo.
                onSetData = true;
                // "TC.F2.X.A.7^B.9" gives symbol1 "TC.F.X.A.7" and symbol2 "TC.F.X.B.9". A symbol
                // without '^' throws on strSymbol[1], and the catch at the end logs it.
                string[] strSymbol = symbol.Split('^');
                string[] strSplitedSymbol1 = strSymbol[0].Split('.');
                string symbol1 = strSymbol[0].Replace("TC.F2.", "TC.F.");
                string symbol2 = string.Format("{0}.F.{1}.{2}", strSplitedSymbol1[0], strSplitedSymbol1[2], strSymbol[1]);

                // Only the first leg decides which exchange and group are shown. The group key
                // "Name1.Name2" gives the two combo labels to look up.
                if (dict_SymbolToGroup.ContainsKey(symbol1))
                {
                    string strExchangeGroup = dict_SymbolToGroup[symbol1];
                    string[] ssStrExchange = strExchangeGroup.Split('.');

                    if (ssStrExchange.Length > 1)
                    {
                        // Selecting the exchange runs comboExchange_SelectionChanged right away,
                        // which refills comboGroup1, so the group lookup on the next line searches
                        // the new list. A label that is not found selects null.
                        ComboBoxItem defaultItem2 = comboExchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == ssStrExchange[0]);
                        comboExchange.SelectedItem = defaultItem2;
                        defaultItem2 = comboGroup1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == ssStrExchange[1]);
                        comboGroup1.SelectedItem = defaultItem2;
                    }
                }

                // The instrument info for the full spread symbol supplies the sessions, position
                // effects, denominator and time-in-force list used below.
                Util.InstrumentInfo _InstInfo = Util.GetInstrumentInfo(symbol);
                string[] ssTradeTime = _InstInfo.TradableTime.Split(';');
                string strTimetoTrade = "";
                string[] ssEffect = _InstInfo.PositionEffect.Split(';');
                // EnableTransPositionEffectAuto applies only to symbols without ".TWF.". Symbols
                // with it always list the instrument's own effects.
                bool bAutoTrans = Func.GetAppGlobalPermanentData("EnableTransPositionEffectAuto", "0").Equals("1");

                ComboPositionEffect.Items.Clear();
                // The tags are the position-effect codes sent with the order: "4" auto, "0" open,
                // "1" close, added in that order when listed. ssEffect.Contains is the LINQ
                // element match, so "A;O;C" offers all three and "AO" offers none.
                if (symbol.Contains(".TWF."))
                {
                    if (ssEffect.Contains("A"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                        newItem.Tag = "4";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                    if (ssEffect.Contains("O"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                        newItem.Tag = "0";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                    if (ssEffect.Contains("C"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                        newItem.Tag = "1";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                }
                else if (bAutoTrans)
                {
                    // With the automatic setting on, auto is the only position effect offered,
                    // whatever the instrument lists.
                    ComboBoxItem newItem = new ComboBoxItem();
                    newItem.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                    newItem.Tag = "4";
                    ComboPositionEffect.Items.Add(newItem);
                }
                else
                {
                    if (ssEffect.Contains("A"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                        newItem.Tag = "4";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                    if (ssEffect.Contains("O"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                        newItem.Tag = "0";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                    if (ssEffect.Contains("C"))
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Content = Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                        newItem.Tag = "1";
                        ComboPositionEffect.Items.Add(newItem);
                    }
                }
                // The first offered effect is chosen. With none offered, PlaceOrder returns early.
                if (ComboPositionEffect.Items.Count != 0)
                {
                    ComboPositionEffect.SelectedIndex = 0;
                }
                // Each "hh:mm~hh:mm" session gets 800 added to both ends as HHMM numbers and wraps
                // past 2400. "10:00~12:30" becomes "1800~2030", and "17:30" becomes 2530 and then
                // "0130". A value of exactly 2400 stays "2400". An entry without '~', including an
                // empty TradableTime, throws on ssItem[1], and the outer catch stops SetData
                // there.
                foreach (string strItem in ssTradeTime)
                {
                    string[] ssItem = strItem.Split('~');
                    ssItem[0] = ssItem[0].Replace(":", "");
                    ssItem[1] = ssItem[1].Replace(":", "");

                    int n1 = 0;
                    int n2 = 0;

                    int.TryParse(ssItem[0], out n1);
                    int.TryParse(ssItem[1], out n2);

                    n1 += 800;
                    if (n1 > 2400)
                    {
                        n1 -= 2400;
                    }
                    n2 += 800;
                    if (n2 > 2400)
                    {
                        n2 -= 2400;
                    }

                    string p1 = string.Format("{0:0000}", n1);
                    string p2 = string.Format("{0:0000}", n2);

                    strTimetoTrade += p1 + "~" + p2 + ";";
                }
                strTimetoTrade = strTimetoTrade.TrimEnd(';');
                SymboltoTradeTime[symbol] = strTimetoTrade;

                // side 1 gives Side1 2 and Side2 1, and any other value gives Side1 1 and Side2 2.
                // Buybtn shows Side1 and PlaceOrder labels the order a buy when Side2 is 1, so
                // side 1 means buy.
                int BuySideNum;
                int SellSideNum;
                if (side == 1)
                {
                    BuySideNum = 2;
                    SellSideNum = 1;
                }
                else
                {
                    BuySideNum = 1;
                    SellSideNum = 2;
                }

                // The constructor and ClearData both create orderData, so this first branch runs
                // only if the field is null. The other branch unsubscribes the old symbol before
                // overwriting it.
                if (orderData == null)
                {
                    orderData = new OrderBoxData("",
                    "",
                    "",
                    symbol,
                    symbol1,
                    symbol2,
                    symbolName,
                    side,
                    BuySideNum,
                    SellSideNum,
                    1);
                    this.DataContext = orderData;
                }
                else
                {
                    if (orderData.Symbol != null && orderData.Symbol != "")
                    {
                        DoUnSubSymbol(orderData.Symbol);
                    }
                    orderData.Symbol = symbol;
                    orderData.Symbol1 = symbol1;
                    orderData.Symbol2 = symbol2;
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Side1 = BuySideNum;
                    orderData.Side2 = SellSideNum;
                    orderData.Qty = qty;
                }
                // A Denominator that fails to parse makes Deno 0, because TryParse writes 0. The
                // checks below treat that the same as 1.
                int nDeno = 1;
                int.TryParse(_InstInfo.Denominator, out nDeno);
                orderData.Deno = nDeno;
                TimeInForceList = _InstInfo.TradableTimeInForce;
                // ROD, IOC and FOK visibility follows the instrument's time-in-force list here.
                // ComboOrderType_SelectionChanged narrows it further by order type.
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
                orderData.AdvanceItemVisibility = System.Windows.Visibility.Visible;
                orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
                orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;
                SelectedPrice = price;
                // Order types are reloaded for the new Symbol1. This also selects LIMIT and runs
                // ComboOrderType_SelectionChanged before the price boxes below are filled.
                GetOrderTypeMatrix();
                UpdatePosition();

                string strFraction = "";
                // A fractional price "whole numerator/denominator" is split for the three-box
                // editor: "12 3/8" puts "12" and "3" into the boxes. The denominator box shows "/"
                // plus Deno, not the 8 from the text. PlaceOrder joins the boxes back into "12
                // 3/8".
                if (orderData.Deno > 1)
                {
                    if (price.Contains('/'))
                    {
                        string[] strTemp = price.Split(' ');
                        string[] strFra = strTemp[1].Split('/');
                        price = strTemp[0];
                        strFraction = strFra[0];
                    }

                    // Application.Current.Dispatcher.Invoke runs the delegate synchronously on the
                    // UI thread, and directly when the caller is already on it.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbPrice.Visibility = Visibility.Hidden;
                        Grid_DenoPrice.Visibility = Visibility.Visible;
                        tbPriceDeno.Text = "/" + orderData.Deno;
                        Text_Price.Text = price;
                        Text_PriceFraction.Text = strFraction;
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbPrice.Visibility = Visibility.Visible;
                        Grid_DenoPrice.Visibility = Visibility.Hidden;
                        tbPrice.Text = price;
                    });
                }

                // The stop price box starts from quoteData.TradingPrice, which still holds the
                // last quote accepted before this symbol change. The new symbol is only subscribed
                // at the end of SetData.
                string strStopPrice = quoteData.TradingPrice;
                if (orderData.Deno >1 )
                {
                    if(strStopPrice.Contains('/'))
                    {
                        string[] strTemp = strStopPrice.Split(' ');
                        string[] strFra = strTemp[1].Split('/');
                        strStopPrice = strTemp[0];
                        strFraction = strFra[0];
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbStopPriceDeno.Text = "/" + orderData.Deno;
                        Text_StopPrice.Text = strStopPrice;
                        Text_StopPriceFraction.Text = strFraction;
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbStopPrice.Text = strStopPrice;
                    });
                }

                // ContextIdle defers this block until pending UI work, such as combo refills, has
                // run. onSetData is set again because the synchronous part clears it before this
                // block executes.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                {
                    try
                    {
                        onSetData = true;
                        if (symbol != "")
                        {
                            string[] instrument = symbol.Split('^');

                            string strPerMonth1 = "";
                            string strPerMonth2 = "";
                            List<string> ResultSymbol = null;
                            if (symbol != "")
                            {
                                // SymbolLookup must return exactly one line that does not contain
                                // "(null)". Field 0 of that line is split on '^' into the legs,
                                // and their labels are built the same way as in
                                // comboGroup1_SelectionChanged so they match the combo items:
                                // "TC.F2.X.MX2.7^B.9" gives "7W2" and "9".
                                ResultSymbol = Quote.SymbolLookup(QuoteAPI, 0, symbol);
                                //TW.MIXF.F.201905.F2.201906
                            }
                            if (ResultSymbol != null && ResultSymbol.Count() != 0 && ResultSymbol[0].ToLower().Contains("(null)") == false && ResultSymbol.Count() == 1)
                            {
                                string[] Month = ResultSymbol[0].Split(',')[0].Split('^');

                                if (Month.Count() > 1)
                                {
                                    string[] month1 = Month[0].Split('.');
                                    string[] month2 = Month[1].Split('.');
                                    if (month1.Count() > 4 && month2.Count() > 1)
                                    {
                                        strPerMonth1 = month1[4];
                                        if (Month[0].Contains("MX1") || Month[0].Contains("FIMT1"))
                                        {
                                            strPerMonth1 += "W1";
                                        }
                                        else if (Month[0].Contains("MX2") || Month[0].Contains("FIMT2"))
                                        {
                                            strPerMonth1 += "W2";
                                        }
                                        else if (Month[0].Contains("MX4") || Month[0].Contains("FIMT4"))
                                        {
                                            strPerMonth1 += "W4";
                                        }
                                        else if (Month[0].Contains("MX5") || Month[0].Contains("FIMT5"))
                                        {
                                            strPerMonth1 += "W5";
                                        }

                                        strPerMonth2 = month2[1];
                                        if (Month[1].Contains("MX1") || Month[1].Contains("FIMT1"))
                                        {
                                            strPerMonth2 += "W1";
                                        }
                                        else if (Month[1].Contains("MX2") || Month[1].Contains("FIMT2"))
                                        {
                                            strPerMonth2 += "W2";
                                        }
                                        else if (Month[1].Contains("MX4") || Month[1].Contains("FIMT4"))
                                        {
                                            strPerMonth2 += "W4";
                                        }
                                        else if (Month[1].Contains("MX5") || Month[1].Contains("FIMT5"))
                                        {
                                            strPerMonth2 += "W5";
                                        }
                                    }
                                }
                            }
                            // Month1 takes the first matching label, while month2 takes the last
                            // match. With onSetData set, the handlers these selections fire only
                            // adjust visibility and skip SetData.
                            if (!string.IsNullOrEmpty(strPerMonth1))
                            {
                                foreach (System.Windows.Controls.ComboBoxItem Item in comboSymbolMonth1.Items)
                                {
                                    if (Item.Content.ToString() == strPerMonth1)
                                    {
                                        comboSymbolMonth1.SelectedItem = Item;
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(strPerMonth2))
                            {
                                foreach (System.Windows.Controls.ComboBoxItem Item in comboSymbolMonth2.Items)
                                {
                                    if (Item.Content.ToString() == strPerMonth2)
                                    {
                                        comboSymbolMonth2.SelectedItem = Item;
                                    }
                                }
                            }
                        }

                        // CheckConfirm shows as checked when the stored setting is "0", which
                        // means the confirmation is off.
                        StringBuilder ShowChangeDeleteOrderMessage = new StringBuilder(16);
                        GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", ShowChangeDeleteOrderMessage, 16, userSettingFilePath);
                        if (ShowChangeDeleteOrderMessage.Length == 0)
                        {
                            ShowChangeDeleteOrderMessage.Append("1");
                        }
                        string ConfirmOrder = ShowChangeDeleteOrderMessage.ToString();
                        CheckConfirm.IsChecked = (ConfirmOrder == "0");

                        // Type 99 keeps orderData.Side, sets Side1 to it and Side2 to the other
                        // side. So Side 1 gives Side2 2, which PlaceOrder labels a sell. A
                        // close-order request is then queued and the worker is started or resumed;
                        // it selects the close effect once an account mask is set.
                        if (type == 99)
                        {
                            if (orderData.Side == 1)
                            {
                                orderData.Side = 1;
                                orderData.Side1 = 1;
                                orderData.Side2 = 2;
                            }
                            else if (orderData.Side == 2)
                            {
                                orderData.Side = 2;
                                orderData.Side1 = 2;
                                orderData.Side2 = 1;
                            }
                            Text_Qty.Value = orderData.Qty;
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
                        else if (type == 100)
                        {
                            // Type 100 flips the side: 2 becomes 1 with Side1 1 and Side2 2, and 1
                            // becomes 2 with Side1 2 and Side2 1.
                            if (orderData.Side == 2)
                            {
                                orderData.Side = 1;
                                orderData.Side1 = 1;
                                orderData.Side2 = 2;
                            }
                            else if (orderData.Side == 1)
                            {
                                orderData.Side = 2;
                                orderData.Side1 = 2;
                                orderData.Side2 = 1;
                            }
                            Text_Qty.Value = orderData.Qty;
                        }
                        else
                        {
                            // Other types enable the effect combo again, since a close-order setup
                            // may have disabled it. They apply the default side mapping, set the
                            // quantity, and select the order type whose tag equals type, so 2
                            // selects LIMIT and 0 matches nothing. Time in force goes back to the
                            // first entry.
                            ComboPositionEffect.IsEnabled = true;
                            ComboPositionEffect.SelectedIndex = 0;
                            orderData.Side = side;
                            if (orderData.Side == 1)
                            {
                                orderData.Side1 = 2;
                                orderData.Side2 = 1;
                            }
                            else if (orderData.Side == 2)
                            {
                                orderData.Side1 = 1;
                                orderData.Side2 = 2;
                            }
                            orderData.Qty = qty;
                            Text_Qty.Value = qty;
                            foreach (System.Windows.Controls.ComboBoxItem Item in ComboOrderType.Items)
                            {
                                if (Item.Tag != null && Item.Tag.ToString() == type.ToString())
                                {
                                    ComboOrderType.SelectedItem = Item;
                                }
                            }
                            ComboTimeInForce.SelectedIndex = 0;
                        }
                        onSetData = false;

                        // The button styles follow the final Side1 and Side2 values, with the same
                        // rules as Buybtn_Click.
                        if (orderData.Side1 == 1)
                        {
                            Buybtn.Style = Func.GetResource("DockBuyButton", null) as Style;
                            Buybtn.Content = strBuybtnText;
                        }
                        else
                        {
                            Buybtn.Style = Func.GetResource("DockSellButton", null) as Style;
                            Buybtn.Content = strSellbtnText;
                        }
                        if (orderData.Side2 == 1)
                        {
                            Sellbtn.Style = Func.GetResource("DockBuyButton", null) as Style;
                            Sellbtn.Content = strBuybtnText;
                        }
                        else
                        {
                            Sellbtn.Style = Func.GetResource("DockSellButton", null) as Style;
                            Sellbtn.Content = strSellbtnText;
                        }

                        // The remembered mask is set on AccountSelector again when strAccount is
                        // not blank and the account is not locked.
                        if (!string.IsNullOrWhiteSpace(strAccount) && !string.IsNullOrEmpty(m_strSelectAccMask) && acclock == false)
                        {
                            AccountSelector.SetAccount(m_strSelectAccMask);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.onSetData = false;
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                // The new symbol is subscribed after the deferred block is queued but before it
                // runs.
                if (QuoteAPI != null)
                {
                    Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                }

                // Cleared here on the calling thread. The deferred block sets it again while it
                // runs and clears it when done.
                onSetData = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called in a loop by Widget_SetCloseOrder's thread. With no account mask, it signals the
        /// worker again, so the check repeats until AccountSelector_OnAccountChanged sets a mask,
        /// and the queued requests stay. With a mask and queued requests, it empties the queue and
        /// runs DoCloseOrderSetAccount once on the UI thread. With an empty queue it does nothing,
        /// and the worker waits for the next Resume.
        /// </summary>
        public void doSetCloseOrder(object state)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(m_strSelectAccMask))
                {
                    widget_SetCloseOrder.Resume();
                }
                else if (WidgetSetCloseOrderQueue.Count > 0)
                {
                    string tTmp;
                    // The empty loop body keeps dequeuing until TryDequeue fails, which removes
                    // every request; one setup covers them all.
                    do
                    {
                    } while (WidgetSetCloseOrderQueue.TryDequeue(out tTmp));
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //切換主執行緒
                        DoCloseOrderSetAccount();
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Empties the close-order queue. Widget_SetCloseOrder.Dispose calls it before signalling
        /// the worker to stop.
        /// </summary>
        public void ClearQueue()
        {
            string tTmp;
            do
            {
            } while (WidgetSetCloseOrderQueue.TryDequeue(out tTmp));
        }

        /// <summary>
        /// Sets up a close order. It sets the account mask on the selector again unless the account
        /// is locked, picks the position effect tagged "1" and disables that combo, selects LIMIT
        /// or else the first order type, and picks the second time-in-force entry.
        /// </summary>
        private void DoCloseOrderSetAccount()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_strSelectAccMask) && acclock == false)
                {
                    AccountSelector.SetAccount(m_strSelectAccMask);
                }

                // There is no break, so if several items carry tag "1", the last one is selected.
                foreach (System.Windows.Controls.ComboBoxItem Item in ComboPositionEffect.Items)
                {
                    if (Item.Tag.ToString().Equals("1"))
                    {
                        ComboPositionEffect.SelectedItem = Item;
                    }
                }
                // The combo stays disabled until a SetData call with a type other than 99 or 100
                // enables it again.
                ComboPositionEffect.IsEnabled = false;
                bool bFound = false;
                foreach (System.Windows.Controls.ComboBoxItem Item in ComboOrderType.Items)
                {
                    if (Item.Tag.ToString().Equals("2"))
                    {
                        ComboOrderType.SelectedItem = Item;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    ComboOrderType.SelectedIndex = 0;
                }
                // Index 1 is the second time-in-force item, which PlaceOrder sends as code 2.
                ComboTimeInForce.SelectedIndex = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the net position stored under orderData.Account + "@" + orderData.Symbol, the same
        /// key form that dict_PositionQtyData uses. The format "+#;-#;0" gives "+3", "-2" and "0".
        /// With no entry, the text comes from resource s27 and TQty and YQty are reset to 0.
        /// </summary>
        private void UpdatePosition()
        {
            try
            {
                if (dict_PositionQtyData.ContainsKey(orderData.Account + "@" + orderData.Symbol))
                {
                    int nQty = dict_PositionQtyData[orderData.Account + "@" + orderData.Symbol];
                    orderData.Position = nQty.ToString("+#;-#;0");
                    // The colour compares the net quantity with a reference of 0, so a long
                    // position takes the up colour and a short position the down colour.
                    orderData.Color_Position = Common.getColorType(1, nQty, 0, 0, 0);
                }
                else
                {//庫存沒有時
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    orderData.Position = Func.GetResource("BraroVan.OrderBox.s27", "無").ToString();
                    orderData.Color_Position = Common.getColorType(1, 0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adjusts the price fields for the chosen order type. For each tag, ROD, IOC and FOK are
        /// shown only when both the type's OrderTypeMatrix entry and TimeInForceList contain them,
        /// and ComboTimeInForce moves to its first visible item. A type missing from
        /// OrderTypeMatrix keeps the visibility set by SetData.
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderData == null)
            {
                return;
            }

            try
            {
                ComboBoxItem li = this.ComboOrderType.SelectedItem as ComboBoxItem;
                int nIndex = this.ComboOrderType.SelectedIndex;
                string value = li.Tag.ToString();
                orderData.OrderType = li.Content.ToString();
                string strPriceType = li.Tag.ToString();

                switch (strPriceType)
                {
                    // Tag "-1" enables the price box, hides the stop row, selects the first
                    // visible time-in-force item and opens the order-type drop-down.
                    case "-1":
                        tbPrice.IsEnabled = true;
                        Grid_StopPrice.Visibility = Visibility.Hidden;
                        try
                        {
                            foreach (ComboBoxItem x in ComboTimeInForce.Items)
                            {
                                if ((x.Visibility == System.Windows.Visibility.Visible))
                                {
                                    this.ComboTimeInForce.SelectedItem = x;
                                    break;
                                }
                            }
                            ComboOrderType.IsDropDownOpen = true;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // MARKET: the price box is disabled and shows the c07 resource text. The
                    // fractional editor is hidden even when Deno is above 1.
                    case "1":
                        tbPrice.IsEnabled = false;
                        Grid_StopPrice.Visibility = Visibility.Hidden;
                        if (OrderTypeMatrix.ContainsKey("MARKET"))
                        {
                            string TIFForThisOrderType = OrderTypeMatrix["MARKET"];
                            if (TIFForThisOrderType.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        foreach (ComboBoxItem x in ComboTimeInForce.Items)
                        {
                            if ((x.Visibility == System.Windows.Visibility.Visible))
                            {
                                this.ComboTimeInForce.SelectedItem = x;
                                break;
                            }
                        }
                        // MARKET
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (orderData.Deno > 1)
                                {
                                    Grid_DenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                    tbPrice.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    tbPrice.Visibility = Visibility.Visible;
                                }
                            });

                            tbPrice.Text = Func.GetResource("BraroVan.OrderBox.c07").ToString();
                            tbPrice.Style = Func.GetResource("BraroVanTextBoxStyle", null) as Style;
                            tbPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground", null) as SolidColorBrush;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // LIMIT: the price is editable, and with Deno above 1 the three-box fractional
                    // editor replaces tbPrice. tbPrice takes orderData.Price.
                    case "2":
                        tbPrice.IsEnabled = true;
                        Grid_StopPrice.Visibility = Visibility.Hidden;
                        if (OrderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            string TIFForThisOrderType = OrderTypeMatrix["LIMIT"];
                            if (TIFForThisOrderType.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        foreach (ComboBoxItem x in ComboTimeInForce.Items)
                        {
                            if ((x.Visibility == System.Windows.Visibility.Visible))
                            {
                                this.ComboTimeInForce.SelectedItem = x;
                                break;
                            }
                        }
                        // LIMIT
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (orderData.Deno > 1)
                                {
                                    Grid_DenoPrice.Visibility = System.Windows.Visibility.Visible;
                                    tbPrice.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    tbPrice.Visibility = Visibility.Visible;
                                }
                            });

                            tbPrice.Text = orderData.Price;
                            tbPrice.Style = Func.GetResource("BraroVanTextBoxStyle2", null) as Style;
                            tbPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground2", null) as SolidColorBrush;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // MWP behaves like MARKET but shows the c18 resource text, and the visibility
                    // is set directly instead of through the dispatcher.
                    case "25":
                        tbPrice.IsEnabled = false;
                        Grid_StopPrice.Visibility = Visibility.Hidden;
                        if (OrderTypeMatrix.ContainsKey("MWP"))
                        {
                            string TIFForThisOrderType = OrderTypeMatrix["MWP"];
                            if (TIFForThisOrderType.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        foreach (ComboBoxItem x in ComboTimeInForce.Items)
                        {
                            if ((x.Visibility == System.Windows.Visibility.Visible))
                            {
                                this.ComboTimeInForce.SelectedItem = x;
                                break;
                            }
                        }
                        //MWP
                        try
                        {
                            if (orderData.Deno > 1)
                            {
                                Grid_DenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbPrice.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                tbPrice.Visibility = Visibility.Visible;
                            }
                            tbPrice.Text = Func.GetResource("BraroVan.OrderBox.c18").ToString();
                            tbPrice.Style = Func.GetResource("BraroVanTextBoxStyle", null) as Style;
                            tbPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground", null) as SolidColorBrush;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // STOP: the stop row is shown and, when Deno is 1, seeded from
                    // quoteData.TradingPrice. The price box is disabled and shows the market text.
                    case "3":
                        tbPrice.IsEnabled = false;
                        Grid_StopPrice.Visibility = Visibility.Visible;
                        if (OrderTypeMatrix.ContainsKey("STOP"))
                        {
                            string TIFForThisOrderType = OrderTypeMatrix["STOP"];
                            if (TIFForThisOrderType.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        foreach (ComboBoxItem x in ComboTimeInForce.Items)
                        {
                            if ((x.Visibility == System.Windows.Visibility.Visible))
                            {
                                this.ComboTimeInForce.SelectedItem = x;
                                break;
                            }
                        }
                        // STOP
                        try
                        {
                            if (orderData.Deno > 1)
                            {
                                Grid_StopDenoPrice.Visibility = System.Windows.Visibility.Visible;
                                tbStopPrice.Visibility = Visibility.Hidden;
                                Grid_DenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbPrice.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                Grid_StopDenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbStopPrice.Visibility = Visibility.Visible;
                                tbStopPrice.Text = quoteData.TradingPrice;
                                tbStopPrice.Style = Func.GetResource("BraroVanTextBoxStyle2", null) as Style;
                                tbStopPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground2", null) as SolidColorBrush;
                                Grid_DenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbPrice.Visibility = Visibility.Visible;
                            }
                            tbPrice.Text = Func.GetResource("BraroVan.OrderBox.c07").ToString();
                            tbPrice.Style = Func.GetResource("BraroVanTextBoxStyle", null) as Style;
                            tbPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground", null) as SolidColorBrush;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // STPLMT: when Deno is 1, both the stop box and the limit box are seeded with
                    // the last trading price. With Deno above 1, both fractional editors are shown
                    // and keep their current values.
                    case "4":
                        tbPrice.IsEnabled = true;
                        Grid_StopPrice.Visibility = Visibility.Visible;
                        if (OrderTypeMatrix.ContainsKey("STPLMT"))
                        {
                            string TIFForThisOrderType = OrderTypeMatrix["STPLMT"];
                            if (TIFForThisOrderType.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (TIFForThisOrderType.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        foreach (ComboBoxItem x in ComboTimeInForce.Items)
                        {
                            if ((x.Visibility == System.Windows.Visibility.Visible))
                            {
                                this.ComboTimeInForce.SelectedItem = x;
                                break;
                            }
                        }
                        // STOP LIMIT
                        try
                        {
                            if (orderData.Deno > 1)
                            {
                                Grid_StopDenoPrice.Visibility = System.Windows.Visibility.Visible;
                                tbStopPrice.Visibility = Visibility.Hidden;
                                Grid_DenoPrice.Visibility = System.Windows.Visibility.Visible;
                                tbPrice.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                Grid_StopDenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbStopPrice.Visibility = Visibility.Visible;
                                tbStopPrice.Text = quoteData.TradingPrice;
                                tbStopPrice.Style = Func.GetResource("BraroVanTextBoxStyle2", null) as Style;
                                tbStopPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground2", null) as SolidColorBrush;
                                Grid_DenoPrice.Visibility = System.Windows.Visibility.Hidden;
                                tbPrice.Visibility = Visibility.Visible;
                                tbPrice.Text = quoteData.TradingPrice;
                                tbPrice.Style = Func.GetResource("BraroVanTextBoxStyle2", null) as Style;
                                tbPrice.Foreground = Func.GetResource("BraroVan.TextBoxForeground2", null) as SolidColorBrush;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Toggles the account lock. Locking disables AccountSelector and stops SetData and
        /// DoCloseOrderSetAccount from setting m_strSelectAccMask on it again.
        /// </summary>
        private void AccImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!acclock)
                {
                    acclockimage.Style = Func.GetResource("LockImageStyle", "") as System.Windows.Style;//到鎖住狀態
                    acclock = !acclock;
                    AccountSelector.IsEnabled = !acclock;
                }
                else
                {
                    acclockimage.Style = Func.GetResource("UnLockImageStyle", "") as System.Windows.Style;//到未鎖住狀態
                    acclock = !acclock;
                    AccountSelector.IsEnabled = !acclock;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses the direction. Side, Side1 and Side2 each swap 1 and 2, and any other value
        /// becomes 1.
        /// </summary>
        private void Buybtn_Click(object sender, RoutedEventArgs e)
        {
            if (orderData.Side == 1)
            {
                orderData.Side = 2;
            }
            else
            {
                orderData.Side = 1;
            }
            if (orderData.Side1 == 1)
            {
                orderData.Side1 = 2;
            }
            else
            {
                orderData.Side1 = 1;
            }
            if (orderData.Side2 == 1)
            {
                orderData.Side2 = 2;
            }
            else
            {
                orderData.Side2 = 1;
            }
            // Buybtn follows Side1 and Sellbtn follows Side2, and the value 1 shows the buy style
            // and text.
            if (orderData.Side1 == 1)
            {
                Buybtn.Style = Func.GetResource("DockBuyButton", null) as Style;
                Buybtn.Content = strBuybtnText;
            }
            else
            {
                Buybtn.Style = Func.GetResource("DockSellButton", null) as Style;
                Buybtn.Content = strSellbtnText;
            }
            if (orderData.Side2 == 1)
            {
                Sellbtn.Style = Func.GetResource("DockBuyButton", null) as Style;
                Sellbtn.Content = strBuybtnText;
            }
            else
            {
                Sellbtn.Style = Func.GetResource("DockSellButton", null) as Style;
                Sellbtn.Content = strSellbtnText;
            }
        }


        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            PlaceOrder();
        }

        /// <summary>
        /// Acts only when the control's direct Parent is an OrderBoxWindow. It clears the form,
        /// gives focus back to parentWindow if there is one, and hides the window.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            OrderBoxWindow Frm = this.Parent as OrderBoxWindow;
            if (Frm != null)
            {
                if (orderData.Symbol != null && orderData.Symbol != "")
                {
                    ClearData();
                }
                if (parentWindow != null)
                {
                    parentWindow.Focus();
                }
                Frm.Hide();
            }
        }

        /// <summary>
        /// Reads the three combos and checks the price. It builds a NOPFutOpt for the spread and
        /// its two legs, shows OrderConfirmWindow if that is enabled, and sends the order with
        /// TWTradeController.NewOrder2. It returns without sending when a combo has no selection,
        /// Qty is 0 or less, no account is selected, the account or broker is empty, a price does
        /// not parse, or the confirmation is not accepted.
        /// </summary>
        private void PlaceOrder()
        {
            int value = 0;
            // A missing selection in position effect, order type or time in force makes
            // PlaceOrder return here, before the try block, without sending anything.
            ComboBoxItem li = ComboPositionEffect.SelectedItem as ComboBoxItem;
            if (li == null)
            {
                return;
            }
            // A tag that fails to parse leaves value at 0, which then becomes the position effect.
            // value is reused for the order type below.
            Int32.TryParse(li.Tag.ToString(), out value);
            int nPositionEffect = value;

            ComboBoxItem li1 = ComboOrderType.SelectedItem as ComboBoxItem;
            if (li1 == null)
            {
                return;
            }
            Int32.TryParse(li1.Tag.ToString(), out value);
            int nOrderType = value;
            int nTimeInForce = 1;

            ComboBoxItem li2 = ComboTimeInForce.SelectedItem as ComboBoxItem;
            if (li2 == null)
            {
                return;
            }
            // Time in force is the combo index plus 1, so the item order defines the codes: the
            // first item is 1 and the second is 2. The tag is not used.
            nTimeInForce = ComboTimeInForce.SelectedIndex + 1;

            orderData.PositionEffect = li.Content.ToString();
            orderData.OrderType = li1.Content.ToString();
            orderData.TimeInForce = li2.Content.ToString();

            if (this.orderData.Qty > 0)
            {
                if (selectedAccount == null)
                {
                    return;
                }
                try
                {
                    // An empty Contract falls back to the symbol's name and then to the symbol
                    // text itself, for use in the confirmation and the log.
                    if (String.IsNullOrWhiteSpace(orderData.Contract))
                    {
                        orderData.Contract = Util.GetSymbolName(orderData.Symbol);
                        if (string.IsNullOrWhiteSpace(orderData.Contract))
                        {
                            orderData.Contract = orderData.Symbol;
                        }
                    }
                    string account = selectedAccount.Account;
                    string Contract = orderData.Contract;
                    string broker = selectedAccount.BrokerID;
                    if (account == "" || broker == "")
                    {
                        return;
                    }

                    // Symbol carries the spread, and SymbolA and SymbolB carry its two futures
                    // legs as SetData split them.
                    TCTradeWrapperAPILib.NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();
                    order.Symbol = orderData.Symbol;
                    order.SymbolA = orderData.Symbol1;
                    order.SymbolB = orderData.Symbol2;
                    order.BrokerID = broker;
                    order.Account = account;
                    order.OrderQty = orderData.Qty;
                    order.Strategy = "BraroVan PlaceOrder";
                    order.UserKey1 = TCoreAPI.Member.MemberID;
                    order.UserKey3 = "BraroVan";
                    string tmp_price = "";
                    // Price fields per type: MARKET and MWP send "0". LIMIT converts the box text
                    // with Util.ConvertToTrade. STOP sends a converted stop price with price "0",
                    // and STPLMT sends both. tmp_price is only the text shown in the confirmation.
                    switch (nOrderType)
                    {
                        case 1:       //Market
                            order.Price = "0";
                            tmp_price = Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                            break;
                        case 2:       //Limit
                            string price = "";
                            if (orderData.Deno > 1)
                            {
                                // With Deno above 1 the limit text is rebuilt as "whole
                                // numerator/denominator", so "12", "3" and "/8" give "12 3/8".
                                // This text is not checked with TryParse.
                                price = Text_Price.Text + " " + Text_PriceFraction.Text + tbPriceDeno.Text;
                            }
                            else
                            {
                                price = tbPrice.Text;
                                double outp = 0;
                                if (!double.TryParse(price, out outp))
                                {
                                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                    dialog.Owner = Window.GetWindow(this);
                                    dialog.txtBlock1.Text = Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString();
                                    dialog.btn_no.Visibility = Visibility.Hidden;
                                    dialog.btn_ok.Margin = new Thickness(0);
                                    dialog.ShowDialog();
                                    return;
                                }
                            }
                            tmp_price = price;
                            long priceResult = Util.ConvertToTrade(orderData.Symbol, price);
                            order.Price = priceResult.ToString();
                            break;
                        case 3:       //Stop Market
                            string stopprice = "";
                            if (orderData.Deno > 1)
                            {
                                stopprice = Text_StopPrice.Text + " " + Text_StopPriceFraction.Text + tbStopPriceDeno.Text;
                            }
                            else
                            {
                                stopprice = tbStopPrice.Text;
                            }
                            tmp_price = Func.GetResource("BraroVan.OrderBox.c07", "market").ToString();
                            long stopResult = Util.ConvertToTrade(orderData.Symbol, stopprice);
                            order.StopPrice = stopResult.ToString();
                            order.Price = "0";
                            break;
                        case 4:       //Stop Limit
                            string stopPrice = "";
                            string limitPrice = "";
                            if(orderData.Deno  > 1)
                            {
                                stopPrice = Text_StopPrice.Text + " " + Text_StopPriceFraction.Text + tbStopPriceDeno.Text;
                                limitPrice = Text_Price.Text + " " + Text_PriceFraction.Text + tbPriceDeno.Text;
                            }
                            else
                            {
                                double outputPrice = 0;
                                // Both boxes must parse; outputPrice is only a scratch value.
                                if (!double.TryParse(tbPrice.Text, out outputPrice) || !double.TryParse(tbStopPrice.Text, out outputPrice))
                                {
                                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                    dialog.Owner = Window.GetWindow(this);
                                    dialog.txtBlock1.Text = Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString();
                                    dialog.btn_no.Visibility = Visibility.Hidden;
                                    dialog.btn_ok.Margin = new Thickness(0);
                                    dialog.ShowDialog();
                                    return;
                                }
                                limitPrice = tbPrice.Text;
                                stopPrice = tbStopPrice.Text;
                            }
                            tmp_price = limitPrice;
                            long stopLimitResult = Util.ConvertToTrade(orderData.Symbol, stopPrice);
                            order.StopPrice = stopLimitResult.ToString();
                            long limitResult = Util.ConvertToTrade(orderData.Symbol, limitPrice);
                            order.Price = limitResult.ToString();
                            break;
                        case 25:       //MWP 最優價每口
                            order.Price = "0";
                            tmp_price = Func.GetResource("BraroVan.OrderBox.c18", "MWP").ToString();
                            break;
                    }

                    // Side2 decides the confirmation label and the button: 1 is buy ("Buy", "B")
                    // and 2 is sell. Any other value keeps "Data" and "N".
                    string BrokerNo = "Data";
                    var bsOpt = "N";
                    if (orderData.Side2 == 1)
                    {
                        BrokerNo = "Buy";
                        bsOpt = "B";
                        orderData.BuySell = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                    }
                    else if (orderData.Side2 == 2)
                    {
                        BrokerNo = "Sell";
                        bsOpt = "S";
                        orderData.BuySell = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                    }

                    // The TimeInForce text is matched against ROD, FOK and IOC, and anything else
                    // gives "none". The result appears only in the log and the confirmation.
                    string sTimeInForce = "none";
                    if (this.orderData.TimeInForce.Equals("ROD"))
                    {
                        sTimeInForce = Func.GetResource("BraroVan.OrderBox.s32", "ROD")+"";
                    }
                    else if (this.orderData.TimeInForce.Equals("FOK"))
                    {
                        sTimeInForce = Func.GetResource("BraroVan.OrderBox.s33", "FOK")+"";
                    }
                    else if (this.orderData.TimeInForce.Equals("IOC"))
                    {
                        sTimeInForce = Func.GetResource("BraroVan.OrderBox.s34", "IOC")+"";
                    }

                    StringBuilder ShowChangeDeleteOrderMessage = new StringBuilder(16);
                    GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", ShowChangeDeleteOrderMessage, 16, userSettingFilePath);
                    if (ShowChangeDeleteOrderMessage.Length == 0)
                    {
                        ShowChangeDeleteOrderMessage.Append("1");
                    }
                    // With setting "1", the confirmation is shown and "1" is written back. With
                    // any other value no dialog appears, and a checked CheckConfirm writes "0".
                    if (ShowChangeDeleteOrderMessage.ToString() == "1")
                    {
                        WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "1", userSettingFilePath);
                        Func.SystemLogger(LogStatus.Debug, this, "[PlaceOrder] show OrderConfirmWindow ●[Contracts]" + orderData.Contract +
                            " ●[Account]" + selectedAccount.Account + " ●[Broker]" + selectedAccount.BrokerName + " ●[Exchange]" + quoteData.Exchange +
                            " ●[BuySell]" + orderData.BuySell + " ●[OpenClose]" + orderData.PositionEffect + " ●[Type]" + orderData.OrderType + " / "+ sTimeInForce +
                            " ●[Price]" + tmp_price + " ●[Qty]" + orderData.Qty);
                        OrderConfirmWindow OrderConfirm = new OrderConfirmWindow();
                        OrderConfirm.Owner = Window.GetWindow(this);
                        OrderConfirm.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s12", "Contracts").ToString(), (orderData.Contract + ""), "Header", "Header", "Data", "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), String.IsNullOrWhiteSpace(selectedAccount.Account) ? "" : selectedAccount.Account, "Header", "Header", "Data", "Data");
                        //群組帳號則顯示為"群組下單"
                        string sKey = broker + "-" + account;
                        // For a group account, the broker row shows the s38 group-order text
                        // instead of a broker name.
                        if (this.accountGroupMap.ContainsKey(sKey))
                        {
                            OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), Func.GetResource("BraroVan.OrderBox.s38", "群組下單").ToString(), "Header", "Header", "Data", "Data");
                        }
                        else
                        {
                            OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), String.IsNullOrWhiteSpace(selectedAccount.BrokerName) ? "" : selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                        }
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), (quoteData.Exchange + ""), "Header", "Header", "Data", "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s16", "BuySell").ToString(), (orderData.BuySell + ""), "Header", "Header", BrokerNo, "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), (orderData.PositionEffect + ""), "Header", "Header", BrokerNo, "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), orderData.OrderType + " / " + sTimeInForce, "Header", "Header", BrokerNo, "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), tmp_price, "Header", "Header", "Data", "Data");
                        OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), orderData.Qty + "", "Header", "Header", "Data", "Data");
                        OrderConfirm.strBtnBS = bsOpt;
                        OrderConfirm.FontSize = this.FontSize;
                        OrderConfirm.dbBtnFontsize = this.dbBtnFontsize;
                        // The session row is added only for symbols containing "TC.F2.TWF". It
                        // uses the sessions stored by SetData and the status stored by
                        // OnQuoteData; if either is missing, only a debug line is logged.
                        if (orderData.Symbol.Contains("TC.F2.TWF"))
                        {
                            try
                            {
                                string strSymbolTime = "";
                                if (SymboltoTradeTime.TryGetValue(orderData.Symbol, out strSymbolTime) == false)
                                {
                                    strSymbolTime = "";
                                }
                                string[] ssTradeTime = strSymbolTime.Split(';');
                                string strSymbolStatus = "";
                                if (SymboltoQuoteStatus.TryGetValue(orderData.Symbol, out strSymbolStatus) == false)
                                {
                                    strSymbolStatus = "";
                                }
                                string[] ResultStatus = strSymbolStatus.Split(';');

                                if (String.IsNullOrEmpty(strSymbolTime))
                                {
                                    Func.SystemLogger(LogStatus.Debug, this, "[PlaceOrder] show OrderConfirmWindow TradeTime error!!! TradeTime=" + strSymbolTime);
                                }
                                if (String.IsNullOrEmpty(strSymbolStatus))
                                {
                                    Func.SystemLogger(LogStatus.Debug, this, "[PlaceOrder] show OrderConfirmWindow QuoteStatus error!!! QuoteStatus=" + strSymbolStatus);
                                }

                                if (String.IsNullOrEmpty(strSymbolTime) == false && String.IsNullOrEmpty(strSymbolStatus) == false)
                                {
                                    string AftertypeFlag = "";
                                    string strtissueTime = "";
                                    strtissueTime = ResultStatus[0];
                                    int nOffHours = 0;
                                    // The day checked is five hours before the local time,
                                    // formatted yyyyMMdd. If QuoteAPI marks that day as a holiday,
                                    // days are added until one is not, that date is shown, and
                                    // nOffHours becomes 2.
                                    DateTime dTimeNow = DateTime.Now.AddHours(-5);
                                    int nyears = dTimeNow.Year;
                                    string sMonth = nyears.ToString() + dTimeNow.Month.ToString("00") + dTimeNow.Day.ToString("00");
                                    string strHolidaySymbol = orderData.Symbol;
                                    if (string.IsNullOrEmpty(strHolidaySymbol))
                                    {
                                        strHolidaySymbol = orderData.Symbol1;
                                    }
                                    if ((QuoteAPI.isHoliday(sMonth, strHolidaySymbol) == 1))
                                    {
                                        nOffHours = 2;
                                        while ((QuoteAPI.isHoliday(sMonth, strHolidaySymbol) == 1))
                                        {
                                            dTimeNow = dTimeNow.AddDays(1);
                                            nyears = dTimeNow.Year;
                                            sMonth = nyears.ToString() + dTimeNow.Month.ToString("00") + dTimeNow.Day.ToString("00");
                                        }
                                        strtissueTime = sMonth;
                                    }
                                    else
                                    {
                                        // Otherwise, when all four pre-order bounds are non-zero,
                                        // the current time at UTC+8 as HHMM selects a window. A
                                        // symbol with a single session never matches. Example:
                                        // bounds 1400 and 1500 at 14:30 give 1430 and nOffHours 1.
                                        if (middayPreOrderOpenTime != 0
                                            && middayPreOrderCloseTime != 0
                                            && earlyPreOrderOpenTime != 0
                                            && earlyPreOrderCloseTime != 0
                                            )
                                        {
                                            DateTimeOffset dtcurTW = DateTimeOffset.Now;
                                            dtcurTW = dtcurTW.ToOffset(new TimeSpan(8, 0, 0));//送單時間用UTC+8
                                            int ntime = (dtcurTW.Hour) * 100 + dtcurTW.Minute;

                                            if (middayPreOrderOpenTime <= ntime && middayPreOrderCloseTime > ntime
                                                && ssTradeTime.Length > 1)
                                            {
                                                nOffHours = 1;
                                            }
                                            else if (earlyPreOrderOpenTime <= ntime && earlyPreOrderCloseTime > ntime
                                                     && ssTradeTime.Length > 1)
                                            {
                                                nOffHours = 2;
                                            }
                                        }
                                    }

                                    // Status "0" shows no session word. nOffHours 1, or status
                                    // "10" or "11" when nOffHours is not 2, shows the s26 text
                                    // with the session at Common.getAfterIndex(). Anything else
                                    // shows s25 with the session at getMorningIndex(), or the only
                                    // session.
                                    if (ResultStatus[1] == "0")
                                    {
                                        AftertypeFlag = "";
                                    }
                                    else if (nOffHours == 1 || ((ResultStatus[1] == "10" || ResultStatus[1] == "11") && nOffHours != 2))
                                    {
                                        AftertypeFlag = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();
                                        if (Common.getAfterIndex() < ssTradeTime.Length)
                                        {
                                            strtissueTime = strtissueTime + " " + ssTradeTime[Common.getAfterIndex()];
                                        }
                                    }
                                    else
                                    {
                                        AftertypeFlag = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();
                                        if (Common.getMorningIndex() >= 0 && Common.getMorningIndex() < ssTradeTime.Length)
                                        {
                                            strtissueTime = strtissueTime + " " + ssTradeTime[Common.getMorningIndex()];
                                        }
                                        else if (ssTradeTime.Length == 1)//若只有一個交易時間,代表沒有Morning盤.
                                        {
                                            strtissueTime = strtissueTime + " " + ssTradeTime[0];
                                        }
                                    }

                                    // The row reads the flag followed by the date and session in
                                    // parentheses, and it is shown under the s23 heading.
                                    string LastString = string.Format("{0}({1})", AftertypeFlag, strtissueTime);
                                    OrderConfirm.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), LastString, "Header", "Header", "Data", "Data");
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        OrderConfirm.RecalculateLayout();
                        // Any result other than an explicit true, including closing the dialog,
                        // stops the order.
                        if (OrderConfirm.ShowDialog() != true)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (CheckConfirm.IsChecked == true)
                        {
                            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "0", userSettingFilePath);
                        }
                    }

                    // Sides and codes are set only now, after the confirmation. Synthetic is fixed
                    // at 0.
                    order.Side = orderData.Side;
                    order.Side1 = orderData.Side1;
                    order.Side2 = orderData.Side2;
                    order.Synthetic = 0;
                    order.PositionEffect = nPositionEffect;
                    order.OrderType = nOrderType;
                    order.TimeInForce = nTimeInForce;
                    if (this.TradeAPI != null)
                    {
                        Func.SendMessage(this, MessageType.Default, "Order", "DockTrader_WidgetStatistics");
                        TCTradeWrapperAPILib.ADIAccount ADIAccount = null;
                        string strkey = broker + "-" + account;
                        // The account is looked up again by "broker-account", in the personal map
                        // first. If neither map has it, nothing is sent, but the window below is
                        // still cleared and hidden.
                        accountMap.TryGetValue(strkey, out ADIAccount);
                        if (ADIAccount == null)
                        {
                            accountGroupMap.TryGetValue(strkey, out ADIAccount);//假如個人map找不得到則找群組map
                        }
                        if (ADIAccount != null)
                        {
                            // The account's ServerKeyForIceCream item is passed along with the
                            // order.
                            TWTradeController.TWTradeController.NewOrder2(TradeAPI, SendOrderType.SO_FREE, order, ADIAccount.GetStringItem("ServerKeyForIceCream"));
                        }

                        OrderBoxWindow Frm = this.Parent as OrderBoxWindow;
                        if (Frm != null)
                        {
                            if (orderData.Symbol != null && orderData.Symbol != "")
                            {
                                ClearData();
                            }
                            if (parentWindow != null)
                            {
                                parentWindow.Focus();
                            }
                            Frm.Hide();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Subscribes on a new thread, so the calling thread does not wait on QuoteAPI. An empty
        /// symbol or a missing QuoteAPI is skipped.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || this.QuoteAPI == null)
            {
                return;
            }

            new Thread(() =>
            {
                try
                {
                    Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Unsubscribes on a new thread with the same checks as DoSubSymbol.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || this.QuoteAPI == null)
            {
                return;
            }

            new Thread(() =>
            {
                try
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }
        /// <summary>
        /// Unsubscribes the current symbol and replaces orderData with an empty object (Side 2,
        /// Side1 1, Side2 2, last argument 1), then binds DataContext to it again. Combos and price
        /// boxes are left as they are.
        /// </summary>
        public void ClearData()
        {
            try
            {
                if (orderData != null)
                {
                    DoUnSubSymbol(orderData.Symbol);
                    orderData = new OrderBoxData("",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    2,
                    1,
                    2,
                    1);
                    this.DataContext = orderData;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Ticking CheckConfirm turns the confirmation off at once by writing "0", and unticking it
        /// writes "1".
        /// </summary>
        private void CheckConfirm_Checked(object sender, RoutedEventArgs e)
        {
            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "0", userSettingFilePath);
        }
        private void CheckConfirm_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "1", userSettingFilePath);
        }

        /// <summary>
        /// Win32 INI file functions. GetPrivateProfileString returns the default, here "", when the
        /// key or file is missing, and the callers then treat that as "1".
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Allows only digits from the main row and the keypad, plus Delete, Backspace, Tab, Enter,
        /// Left and Right. Every other key, including '-' and '.', is swallowed.
        /// </summary>
        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab
                || e.Key == Key.Return || e.Key == Key.Left || e.Key == Key.Right)
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Path of the INI file that holds ShowChangeDeleteOrderMessage in section [Common].
        /// </summary>
        private string userSettingFilePath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";

        /// <summary>
        /// Drops the quote subscription unless IsPopup or IsDockLayoutChanging is set. A control
        /// with no Parent left also unregisters its messages and detaches the API events on a
        /// worker thread.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded2 = false;
                if (!IsPopup && !IsDockLayoutChanging)
                {
                    DoUnSubSymbol(orderData.Symbol);
                }

                if (this.Parent == null && this.QuoteAPI != null)
                {
                    // DockTrader_SelectedAccount is not listed here, because OnFrameworkMessageEx
                    // unregisters it after its first reply.
                    Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                    new Thread(() =>
                    {
                        try
                        {
                            this.QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                            this.QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;

                            this.TradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                            this.TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }).Start();
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Normalises price text: it drops the last decimal when there are more than six, clamps
        /// the value to ±999999 while keeping the decimals, and prefixes '0' to a leading dot.
        /// Example: "1234567.5" becomes "999999.5" and ".25" becomes "0.25". Writing Text raises
        /// TextChanged again, and the caret moves to the end.
        /// </summary>
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as System.Windows.Controls.TextBox;

                string strInput = txt.Text;
                string strDotNum = null;
                // Only one extra digit is removed per call; because the new text raises the
                // handler again, a longer fraction shrinks one digit per pass.
                if (strInput.Contains('.'))
                {
                    strDotNum = strInput.Split('.')[1];
                    if (strDotNum.Length > 6)
                    {
                        strDotNum = strDotNum.Remove(strDotNum.Length - 1, 1);
                    }
                }

                string strResult = "";
                decimal dInput = 0;
                // Text that does not parse, such as "-" or "", counts as 0 and is kept as typed.
                decimal.TryParse(strInput, out dInput);
                if(dInput > 999999)
                {
                    strResult = string.IsNullOrEmpty(strDotNum) ? "999999" : ("999999." + strDotNum);
                }
                else if(dInput < -999999)
                {
                    strResult = string.IsNullOrEmpty(strDotNum) ? "-999999" : ("-999999." + strDotNum);
                }
                else
                {
                    strResult = string.IsNullOrEmpty(strDotNum) ? strInput : strInput.Split('.')[0] + "." + strDotNum;
                }

                if (!string.IsNullOrEmpty(strResult))
                {
                    if (strResult.StartsWith("."))
                    {
                        strResult = "0" + strResult;
                    }

                    txt.Text = strResult;
                    txt.CaretIndex = txt.Text.Length;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Created by the first SetData call with type 99, then only resumed by later ones.
        /// </summary>
        Widget_SetCloseOrder widget_SetCloseOrder = null;
        /// <summary>
        /// Stops the close-order worker if one was created. The worker is signalled, not joined.
        /// </summary>
        public void Dispose()
        {
            if (this.widget_SetCloseOrder != null)
            {
                this.widget_SetCloseOrder.Dispose();
            }
        }

        /// <summary>
        /// Resets the stop numerator to "0" once it reaches the denominator shown after '/' in
        /// tbStopPriceDeno, so with "/8", typing 9 becomes 0. A denominator that does not parse
        /// counts as 0, so every numerator of 0 or more is reset.
        /// </summary>
        private void Text_StopPriceFraction_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strDenominator = null;
            double douDenominator = 0;
            string strMolecular = null;
            double douMoelcular = 0;
            try
            {
                TextBox textBox = sender as System.Windows.Controls.TextBox;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    strDenominator = tbStopPriceDeno.Text.Split('/')[1];
                    double.TryParse(strDenominator, out douDenominator);
                    strMolecular = textBox.Text;
                    double.TryParse(strMolecular, out douMoelcular);
                    if (douMoelcular >= douDenominator)
                    {
                        textBox.Text = "0";
                    }
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Space is swallowed here, which keeps it out of the price box.
        /// </summary>
        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Worker thread that calls view.doSetCloseOrder each time _pauseEvent is signalled. The
        /// AutoResetEvent starts signalled, so the first call happens right after Start, and each
        /// Resume allows one more call. The ManualResetEvent ends the loop and is checked after
        /// each call.
        /// </summary>
        private class Widget_SetCloseOrder : IDisposable
        {
            OrderBoxF2 view;
            Thread _thread;
            ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
            AutoResetEvent _pauseEvent = new AutoResetEvent(true);

            public Widget_SetCloseOrder(OrderBoxF2 view)
            {
                this.view = view;
            }

            public void Job()
            {
                do
                {
                    // Timeout.Infinite waits until Resume, Stop or Dispose sets the event.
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
            /// Sets the shutdown flag, wakes the thread so it can see it, and waits for the thread
            /// to finish. The wake-up runs doSetCloseOrder once more before the loop checks the
            /// flag.
            /// </summary>
            public void Stop()
            {
                _shutdownEvent.Set();
                _pauseEvent.Set();
                _thread.Join();
            }

            /// <summary>
            /// Dispose empties the request queue and signals the worker thread to leave its loop,
            /// without joining it.
            /// </summary>
            public void Dispose()
            {
                // The queue is emptied first, so the last doSetCloseOrder call after the wake-up
                // finds no request to act on.
                this.view.ClearQueue();
                _shutdownEvent.Set();
                _pauseEvent.Set();
            }
        }
    }
}
