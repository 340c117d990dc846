/*
 * Implements a WPF order-entry panel for futures. The user picks a symbol through a chain of combo
 * boxes (root, exchange, Group1, Group2 and an optional Group3), and each choice fills the
 * OrderBoxData that serves as the DataContext. SetMainControl must run first to attach the
 * MainControl and the data object. ResetCombo then fills the root combo from MainCtrl.BaseGroup,
 * and each combo's selection handler fills the next combo until a leaf symbol reaches SetData.
 * SetData reads TCoreAPI instrument info, rebuilds the position-effect choices, manages the quote
 * subscription and calls GetOrderTypeMatrix, whose order types decide which price fields are
 * shown. PrepareOrder turns the entered text into numeric order fields, and the spinner, wheel and
 * key handlers step prices by ticks.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using TCoreAPI;

namespace TWBatchOrderBox
{
    /// <summary>
    /// FutureOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FutureOrderBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the symbol tree, the group and symbol dictionaries, the trade API, the price
        /// parser and the quote subscription calls. It stays null until SetMainControl runs.
        /// ResetCombo skips its work when this is null, but most other methods use it directly, and
        /// an exception there is caught and logged by the method's catch block.
        /// </summary>
        private MainControl MainCtrl = null;
        /// <summary>
        /// Classification key chosen in ResetCombo from the control's Tag. Only the child of
        /// BaseGroup whose key equals this value is added to the root combo.
        /// </summary>
        private string strDefaultKey;
        /// <summary>
        /// Order state shared with the XAML bindings and read by MainControl. SetMainControl
        /// assigns it, and SetData creates a new one only on a non-zero type when it is still null.
        /// </summary>
        public OrderBoxData orderData;
        /// <summary>
        /// Tradable time-in-force text of the current instrument, taken from InstrumentInfo in
        /// SetData. ComboOrderType_SelectionChanged shows a time-in-force choice only when both
        /// this text and the order-type matrix entry contain the code, using substring tests.
        /// </summary>
        private string TimeInForceList = "";
        /// <summary>
        /// Price text passed to the last SetData call, possibly in "whole fraction/denominator"
        /// form. "0" means no price to restore. The order-type handler copies it back into the
        /// price boxes and resets it to "0" when it equals the market label text.
        /// </summary>
        private string SelectedPrice = "0";
        /// <summary>
        /// Stop price text passed to the last SetData call. "0" means no stop price to restore when
        /// a stop order type is selected.
        /// </summary>
        private string SelectedStopPrice = "0";
        /// <summary>
        /// Tag string of the selected order-type item, written in ComboOrderType_SelectionChanged
        /// before it is parsed into orderData.nOrderType.
        /// </summary>
        private string OrderType = "";
        /// <summary>
        /// Buy and sell captions are resolved once in the constructor, so btnBuysell_Click only
        /// swaps between these two strings.
        /// </summary>
        private string strBuybtnText;
        private string strSellbtnText;
        /// <summary>
        /// Maps each uppercased order-type name returned by the trade API to its allowed
        /// time-in-force text. GetOrderTypeMatrix rebuilds it, and ComboOrderType_SelectionChanged
        /// reads it by name ("MARKET", "LIMIT", "MWP").
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();

        /// <summary>
        /// Dot-separated part count that marks a three-level group path. A path of exactly this
        /// length puts the symbols in Group2, and a longer path puts them in Group3. Index
        /// nNormalSymbolCount + 1, which is 4, picks the fifth part of a symbol as the item text:
        /// "A.B.C.D.E" is shown as "E".
        /// </summary>
        private const int nNormalSymbolCount = 3;

        #region Init
        /// <summary>
        /// Wires every handler once. The five symbol-combo handlers are detached and reattached
        /// elsewhere around item changes. Quantity, price and spinner handlers stay attached for
        /// the control's lifetime.
        /// </summary>
        public FutureOrderBox()
        {
            // Must come first: the named elements used on the following lines are created by
            // InitializeComponent.
            InitializeComponent();

            this.strBuybtnText = Func.GetResource("TWBatchOrderBox.Box.k05", "買").ToString();
            this.strSellbtnText = Func.GetResource("TWBatchOrderBox.Box.k06", "賣").ToString();
            // Starts with the buy background, which matches Side 1, the value SetMainControl
            // assigns.
            CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground") as Brush;

            // Hidden because ResetCombo only ever adds the entries whose key equals strDefaultKey
            // to this combo.
            combobox_Root.Visibility = Visibility.Collapsed;

            combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
            combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
            combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
            combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
            combobox_Group3.SelectionChanged += combobox_Group3_SelectionChanged;

            this.ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            this.ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            this.ComboTimeInForce.SelectionChanged += ComboTimeInForce_SelectionChanged;

            this.Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            this.Text_Price.PreviewKeyDown += Text_Price_PreviewKeyDown;
            this.Text_StopPrice.PreviewKeyDown += Text_StopPrice_PreviewKeyDown;

            this.Text_PriceFraction.PreviewKeyDown += Text_PriceFraction_PreviewKeyDown;
            this.Text_StopPriceFraction.PreviewKeyDown += Text_StopPriceFraction_PreviewKeyDown;

            this.ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            this.ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;

            this.ButtonSpinner_StopPrice.Spin += ButtonSpinner_StopPrice_Spin;
            this.ButtonSpinner_StopPrice.PreviewMouseWheel += ButtonSpinner_StopPrice_PreviewMouseWheel;

            this.ButtonSpinner_PriceFraction.Spin += ButtonSpinner_PriceFraction_Spin;
            this.ButtonSpinner_PriceFraction.PreviewMouseWheel += ButtonSpinner_PriceFraction_PreviewMouseWheel;

            this.ButtonSpinner_StopPriceFraction.Spin += ButtonSpinner_StopPriceFraction_Spin;
            this.ButtonSpinner_StopPriceFraction.PreviewMouseWheel += ButtonSpinner_StopPriceFraction_PreviewMouseWheel;

        }

        /// <summary>
        /// Attaches the owner and the shared data and binds the data as DataContext. It resets the
        /// stop flags and starts as buy (Side 1) with quantity 1. ResetCombo, SetData and the
        /// handlers read MainCtrl and orderData, so this call must come before them.
        /// </summary>
        public void SetMainControl(MainControl ctrl,OrderBoxData data)
        {
            this.MainCtrl = ctrl;
            this.orderData = data;
            // XAML bindings for visibilities, side and quantity resolve against this object from
            // now on.
            this.DataContext = orderData;

            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;
            orderData.Side = 1;
            orderData.Side1 = 1;
            orderData.Side2 = 2;
            orderData.Qty = 1;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Rebuilds the symbol combos from scratch. The work is queued at Background priority on
        /// the control's dispatcher, so it runs later on the UI thread and not inside the caller.
        /// The root combo receives only the entries matching strDefaultKey. Selecting index 0 then
        /// sets off the cascade that fills the exchange, group combos and finally calls SetData.
        /// </summary>
        public void ResetCombo()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
            {
                try
                {

                    // Handlers are detached while the items are cleared, so clearing a selected
                    // combo does not run a handler that would refill the next combo mid-reset.
                    combobox_Root.SelectionChanged -= combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged -= combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged -= combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged -= combobox_Group2_SelectionChanged;
                    combobox_Group3.SelectionChanged -= combobox_Group3_SelectionChanged;

                    combobox_Root.Items.Clear();
                    combobox_Exchange.Items.Clear();
                    combobox_Group1.Items.Clear();
                    combobox_Group2.Items.Clear();
                    combobox_Group3.Items.Clear();

                    // Reattached before any items are added, so the selections made below do drive
                    // the cascade.
                    combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
                    combobox_Group3.SelectionChanged += combobox_Group3_SelectionChanged;

                    if (MainCtrl != null)
                    {
                        // Only the Tags "FUT" and "FUTOB" choose a key. Any other Tag keeps the
                        // previous strDefaultKey, and a null Tag throws; the catch below logs it.
                        // A key missing from dict_Classification also throws here.
                        if (this.Tag.ToString() == "FUT")
                            this.strDefaultKey = MainCtrl.dict_Classification[MainCtrl.strFutureKey];
                        else if (this.Tag.ToString() == "FUTOB")
                            this.strDefaultKey = MainCtrl.dict_Classification[MainCtrl.strFuture2Key];

                        // BaseGroup is the root of the symbol tree. dict_NextLevel holds the
                        // children by name, and list_NextLevel gives their display order.
                        SymbolGroup symb_Root = MainCtrl.BaseGroup;
                        if (symb_Root != null)
                        {
                            if (symb_Root.dict_NextLevel.Count > 0)
                            {
                                SymbolGroup symb_Classify = null;
                                // Kept detached while the root items are added. The SelectedIndex
                                // assignment after reattaching is what starts
                                // combobox_Root_SelectionChanged.
                                this.combobox_Root.SelectionChanged -= this.combobox_Root_SelectionChanged;

                                // Walks list_NextLevel so the order follows the tree. Each key
                                // equal to strDefaultKey must also exist in dict_NextLevel, or the
                                // lookup throws.
                                foreach (string key in symb_Root.list_NextLevel)
                                {
                                    if (key == strDefaultKey)
                                    {
                                        symb_Classify = symb_Root.dict_NextLevel[key];
                                        ComboBoxItem combox = new ComboBoxItem();
                                        combox.Tag = symb_Classify;
                                        combox.Content = key;
                                        this.combobox_Root.Items.Add(combox);
                                    }
                                }
                                this.combobox_Root.SelectionChanged += this.combobox_Root_SelectionChanged;
                                // Selecting the first root entry runs
                                // combobox_Root_SelectionChanged synchronously, which fills the
                                // exchange combo and continues down the chain.
                                this.combobox_Root.SelectedIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged with message and stack trace and not rethrown, so a
                    // failed reset leaves the combos partly filled.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Fills the exchange combo with the children of the chosen root group, each item tagged
        /// with its SymbolGroup, then selects the first one to continue the chain. A group without
        /// children leaves the exchange combo as it was.
        /// </summary>
        private void combobox_Root_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem combox = this.combobox_Root.SelectedItem as ComboBoxItem;
                if (combox != null)
                {
                    SymbolGroup group = combox.Tag as SymbolGroup;
                    if (group != null && group.dict_NextLevel.Count > 0)
                    {
                        // Detached during Clear so the exchange handler does not run against a
                        // half-emptied list.
                        this.combobox_Exchange.SelectionChanged -= this.combobox_Exchange_SelectionChanged;
                        this.combobox_Exchange.Items.Clear();

                        foreach (string key in group.list_NextLevel)
                        {
                            SymbolGroup group2 = group.dict_NextLevel[key];
                            ComboBoxItem combox2 = new ComboBoxItem();
                            combox2.Tag = group2;
                            combox2.Content = key;
                            this.combobox_Exchange.Items.Add(combox2);
                        }
                        this.combobox_Exchange.SelectionChanged += this.combobox_Exchange_SelectionChanged;
                        // Setting index 0 runs combobox_Exchange_SelectionChanged, which fills
                        // Group1.
                        this.combobox_Exchange.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same step one level down: the children of the chosen exchange group fill Group1, and the
        /// first is selected to continue. No children means Group1 keeps its items.
        /// </summary>
        private void combobox_Exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem combox = this.combobox_Exchange.SelectedItem as ComboBoxItem;
                if (combox != null)
                {
                    SymbolGroup group = combox.Tag as SymbolGroup;
                    if (group != null && group.dict_NextLevel.Count > 0)
                    {
                        this.combobox_Group1.SelectionChanged -= this.combobox_Group1_SelectionChanged;
                        this.combobox_Group1.Items.Clear();

                        foreach (string key in group.list_NextLevel)
                        {
                            SymbolGroup group2 = group.dict_NextLevel[key];
                            ComboBoxItem combox2 = new ComboBoxItem();
                            combox2.Tag = group2;
                            combox2.Content = key;
                            this.combobox_Group1.Items.Add(combox2);
                        }
                        this.combobox_Group1.SelectionChanged += this.combobox_Group1_SelectionChanged;
                        this.combobox_Group1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills Group2 in one of two ways. A group with children lists them as SymbolGroup-tagged
        /// items. A group without children lists its symbols from MainCtrl.dict_GroupToSymbol as
        /// string-tagged items. combobox_Group2_SelectionChanged tells the two cases apart by the
        /// Tag's type.
        /// </summary>
        private void combobox_Group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem combox = this.combobox_Group1.SelectedItem as ComboBoxItem;
                if (combox != null)
                {
                    SymbolGroup group = combox.Tag as SymbolGroup;
                    if (group != null)
                    {
                        if (group.dict_NextLevel.Count > 0)
                        {
                            this.combobox_Group2.SelectionChanged -= this.combobox_Group2_SelectionChanged;
                            this.combobox_Group2.Items.Clear();

                            foreach (var key in group.list_NextLevel)
                            {
                                SymbolGroup group2 = group.dict_NextLevel[key];
                                ComboBoxItem combox2 = new ComboBoxItem();
                                combox2.Tag = group2;
                                combox2.Content = key;
                                this.combobox_Group2.Items.Add(combox2);
                            }
                            this.combobox_Group2.SelectionChanged += this.combobox_Group2_SelectionChanged;
                            this.combobox_Group2.SelectedIndex = 0;
                        }
                        else
                        {
                            this.combobox_Group2.SelectionChanged -= this.combobox_Group2_SelectionChanged;
                            this.combobox_Group2.Items.Clear();

                            // The group name must be a key of dict_GroupToSymbol; otherwise the
                            // lookup throws, the catch logs it, and Group2 stays empty with its
                            // handler detached.
                            foreach (string symbol in MainCtrl.dict_GroupToSymbol[group.strGroupName])
                            {
                                // A symbol needs more than four dot-separated parts to be listed.
                                // Shorter symbols are skipped, because index 4 would not exist.
                                string[] symbData = symbol.Split('.');
                                if (symbData.Length > nNormalSymbolCount + 1)
                                {
                                    ComboBoxItem combox2 = new ComboBoxItem();
                                    combox2.Tag = symbol;

                                    // For symbols containing these prefixes, the listed text gets
                                    // a suffix, so a part "X" under "TC.F.TWF.MX1" shows as "XW1".
                                    // ChangeSymbol builds the same suffix to find the item by
                                    // Content, so both places must change together. The tests are
                                    // substring matches taken in this order, and the first match
                                    // wins.
                                    if (symbol.Contains("TC.F.TWF.FIMT1") || symbol.Contains("TC.F.TWF.MX1"))
                                    {
                                        symbData[nNormalSymbolCount + 1] += "W1";
                                    }
                                    else if (symbol.Contains("TC.F.TWF.FIMT2") || symbol.Contains("TC.F.TWF.MX2"))
                                    {
                                        symbData[nNormalSymbolCount + 1] += "W2";
                                    }
                                    else if (symbol.Contains("TC.F.TWF.FIMT4") || symbol.Contains("TC.F.TWF.MX4"))
                                    {
                                        symbData[nNormalSymbolCount + 1] += "W4";
                                    }
                                    else if (symbol.Contains("TC.F.TWF.FIMT5") || symbol.Contains("TC.F.TWF.MX5"))
                                    {
                                        symbData[nNormalSymbolCount + 1] += "W5";
                                    }

                                    // Content shows only the fifth part (plus any suffix), while
                                    // Tag keeps the full symbol for SetData.
                                    combox2.Content = symbData[nNormalSymbolCount + 1];
                                    this.combobox_Group2.Items.Add(combox2);
                                }
                            }
                            this.combobox_Group2.SelectionChanged += this.combobox_Group2_SelectionChanged;
                            // Selecting the first entry runs combobox_Group2_SelectionChanged,
                            // which either fills Group3 or loads the symbol.
                            this.combobox_Group2.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finishes the selection chain. An item tagged with a plain symbol string hides Group3 and
        /// loads that symbol. An item tagged with a SymbolGroup shows Group3, lists that group's
        /// symbols and selects the first.
        /// </summary>
        private void combobox_Group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem combox = this.combobox_Group2.SelectedItem as ComboBoxItem;
                if (combox != null)
                {
                    // The as-cast yields null when the Tag is a symbol string, which is how a leaf
                    // entry from combobox_Group1_SelectionChanged is recognised.
                    SymbolGroup group = combox.Tag as SymbolGroup;

                    this.combobox_Group3.SelectionChanged -= this.combobox_Group3_SelectionChanged;
                    // Group3 is cleared in both branches, so a hidden Group3 keeps no stale
                    // symbols from an earlier group.
                    this.combobox_Group3.Items.Clear();
                    if (group == null)
                    {
                        this.combobox_Group3.Visibility = Visibility.Collapsed;
                        string symbol = combox.Tag.ToString();
                        // Type 0 only swaps the symbol and contract name; side, quantity and order
                        // type are kept. Time in force 1 and position effect 4 are the defaults
                        // SetData tries to select.
                        SetData(0, symbol, "","", 1, 1, "", "", 1, 4);
                    }
                    else
                    {
                        this.combobox_Group3.Visibility = Visibility.Visible;
                        foreach (string symbol in MainCtrl.dict_GroupToSymbol[group.strGroupName])
                        {
                            string[] symbData = symbol.Split('.');
                            if (symbData.Length > nNormalSymbolCount + 1)
                            {
                                ComboBoxItem combox2 = new ComboBoxItem();
                                combox2.Tag = symbol;
                                // Unlike Group2, the Group3 text carries no suffix. ChangeSymbol
                                // and SyncOrderData search Group3 by the symbol's last part, which
                                // matches this text only for five-part symbols.
                                combox2.Content = symbData[nNormalSymbolCount + 1];
                                this.combobox_Group3.Items.Add(combox2);
                            }
                        }
                        this.combobox_Group3.SelectionChanged += this.combobox_Group3_SelectionChanged;
                        // Index 0 runs combobox_Group3_SelectionChanged, which loads the first
                        // listed symbol.
                        this.combobox_Group3.SelectedIndex = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the symbol stored in the chosen Group3 item's Tag with type 0, keeping the current
        /// side and quantity.
        /// </summary>
        private void combobox_Group3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem combox = this.combobox_Group3.SelectedItem as ComboBoxItem;
                if (combox != null)
                {
                    string symbol = combox.Tag.ToString();
                    SetData(0, symbol, "","", 1, 1, "", "", 1, 4);
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        #endregion Init

        #region Set Font size

        // Set Font size
        public void SetFontsize(double dbFontsize)
        {
            // Applies the size to the control and to each input one by one. Order-type items built
            // later in GetOrderTypeMatrix copy this control's FontSize, so they follow this value
            // too.
            FontSize = dbFontsize;
            combobox_Root.FontSize = dbFontsize;
            combobox_Exchange.FontSize = dbFontsize;
            combobox_Group1.FontSize = dbFontsize;
            combobox_Group2.FontSize = dbFontsize;
            combobox_Group3.FontSize = dbFontsize;


            ComboPositionEffect.FontSize = dbFontsize;
            ComboTimeInForce.FontSize = dbFontsize;
            ComboOrderType.FontSize = dbFontsize;

            Text_Qty.FontSize = dbFontsize;
            ButtonSpinner_Price.FontSize = dbFontsize;
            ButtonSpinner_PriceFraction.FontSize = dbFontsize;
            ButtonSpinner_StopPrice.FontSize = dbFontsize;
            ButtonSpinner_StopPriceFraction.FontSize = dbFontsize;
            CheckDayTrade.FontSize = dbFontsize;
            btnBuysell.FontSize = dbFontsize;
        }

        #endregion

        #region Func
        //同步BrokerID / Account / AccountID
        public void SyncAccount(OrderBoxData data)
        {
            // Copies the account identity fields and then rebuilds the order-type matrix, because
            // GetOrderTypeMatrix queries the trade API with BrokerID and AccountID.
            try
            {
                this.orderData.Account = data.Account;
                this.orderData.AccountID = data.AccountID;
                this.orderData.AccountName = data.AccountName;
                this.orderData.BrokerID = data.BrokerID;
                this.GetOrderTypeMatrix();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }

        /// <summary>
        /// Copies the same four fields as SyncAccount but keeps the current order-type matrix and
        /// order-type combo untouched.
        /// </summary>
        public void SyncAccountNotResetMatrix(OrderBoxData data)
        {
            try
            {
                this.orderData.Account = data.Account;
                this.orderData.AccountID = data.AccountID;
                this.orderData.AccountName = data.AccountName;
                this.orderData.BrokerID = data.BrokerID;
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 設定資料
        /// </summary>
        /// <param name="type">下單分類 0:單純改商品代碼 1:切換商品清單時 2:其他下單軟體號召</param>
        /// <param name="symbol">商品代碼	</param>
        /// <param name="symbolname">商品名稱</param>
        /// <param name="price">下單價格</param>
        /// <param name="stopPrice">停損/停利價格</param>
        /// <param name="qty">下單股數	</param>
        /// <param name="side">下單類型</param>
        public void SetData(int type = 0, string symbol = "", string securityType = "",string symbolName = "", int qty = 1, int side = 1, string price = "", string stopPrice = "",int Timeinforce = 1,int PositionEffect = 4)
        {
            // Every symbol change ends here. Type 0 only replaces the symbol and looks up its
            // contract name. Any other type also sets the side and quantity and may create
            // orderData. Afterwards it subscribes the symbol, stores the prices, denominator and
            // time-in-force visibility, rebuilds the order types, and on the UI thread splits
            // fractional prices and selects the position effect, order type and time in force.
            // Exceptions outside the dispatcher block reach the caller.
            TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);
            // PositionEffect is a ';'-separated list. Contains on the string array matches whole
            // elements, so "A;O;C" yields three items tagged 4, 0 and 1, while "AO" would match
            // none.
            string[] strIndex = info.PositionEffect.Split(';');

            //是否傳入倉別為自動
            bool bPositionAuto = (Func.GetAppGlobalPermanentData("EnableTransPositionEffectAuto", "0", false).Equals("1")) ? true : false;

            // bPositionAuto is true only when the app setting EnableTransPositionEffectAuto is
            // "1". The items are cleared first because they are rebuilt for every symbol.
            this.ComboPositionEffect.Items.Clear();
            
            // Symbols containing ".TWF." always list what the instrument allows. Other symbols
            // collapse to the single auto item (tag 4) when bPositionAuto is set.
            if (symbol.Contains(".TWF."))
            {
                if (strIndex.Contains("A"))
                {
                    ComboBoxItem Combo = new ComboBoxItem();
                    Combo.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                    Combo.Tag = "4";
                    this.ComboPositionEffect.Items.Add(Combo);
                }

                if (strIndex.Contains("O"))
                {
                    ComboBoxItem Combo = new ComboBoxItem();
                    Combo.Content = Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                    Combo.Tag = "0";
                    this.ComboPositionEffect.Items.Add(Combo);
                }

                if (strIndex.Contains("C"))
                {
                    ComboBoxItem Combo = new ComboBoxItem();
                    Combo.Content = Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                    Combo.Tag = "1";
                    this.ComboPositionEffect.Items.Add(Combo);
                }
            }
            else
            {
                if (bPositionAuto)
                {
                    //台股強制為自動
                    ComboBoxItem Combo = new ComboBoxItem();
                    Combo.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                    Combo.Tag = "4";
                    this.ComboPositionEffect.Items.Add(Combo);
                }
                else
                {
                    if (strIndex.Contains("A"))
                    {
                        ComboBoxItem Combo = new ComboBoxItem();
                        Combo.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                        Combo.Tag = "4";
                        this.ComboPositionEffect.Items.Add(Combo);
                    }

                    if (strIndex.Contains("O"))
                    {
                        ComboBoxItem Combo = new ComboBoxItem();
                        Combo.Content = Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                        Combo.Tag = "0";
                        this.ComboPositionEffect.Items.Add(Combo);
                    }

                    if (strIndex.Contains("C"))
                    {
                        ComboBoxItem Combo = new ComboBoxItem();
                        Combo.Content = Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                        Combo.Tag = "1";
                        this.ComboPositionEffect.Items.Add(Combo);
                    }
                }
            }

            // Picks the first item by default. The dispatcher block below may select the caller's
            // PositionEffect instead when an item with that tag exists.
            if (this.ComboPositionEffect.Items.Count != 0)
            {
                this.ComboPositionEffect.SelectedIndex = 0;
            }
            // Rewrites each "start~end" segment of the instrument's tradable time as HHMM values
            // shifted by 800 and stores the result in MainCtrl.SymboltoTradeTime for this symbol.
            if (symbol.Contains("TC.F.TWF."))
            {
                string newTradableTime = "";
                var tradableTimeSplit = info.TradableTime.Split(';');
                foreach (var itable in tradableTimeSplit)
                {
                    // Each segment must contain '~'; otherwise splitTime[1] throws, and since
                    // SetData has no catch of its own, the exception reaches its caller. A part
                    // that does not parse becomes 0 and therefore 0800.
                    var splitTime = itable.Split('~');
                    splitTime[0] = splitTime[0].Replace(":", "");
                    splitTime[1] = splitTime[1].Replace(":", "");
                    int intStartTime = 0, intEndTime = 0;
                    int.TryParse(splitTime[0], out intStartTime);
                    int.TryParse(splitTime[1], out intEndTime);
                    // Example: "17:00~05:00" gives 1700 and 500, then 2500 wraps to 100, giving
                    // "0100~1300". Exactly 1600 becomes 2400 and is kept, because only values
                    // above 2400 wrap.
                    intStartTime += 800;
                    if (intStartTime > 2400)
                        intStartTime -= 2400;

                    intEndTime += 800;
                    if (intEndTime > 2400)
                        intEndTime -= 2400;

                    var strStartTime = String.Format("{0:0000}", intStartTime);
                    var strEndTime = String.Format("{0:0000}", intEndTime);
                    newTradableTime += strStartTime + "~" + strEndTime + ";";
                }
                // Removes the trailing ';' added after the last segment, so "0100~1300;" is stored
                // as "0100~1300".
                newTradableTime = newTradableTime.TrimEnd(';');
                this.MainCtrl.SymboltoTradeTime[symbol] = newTradableTime;
            }

            // Non-zero types come from ChangeSymbol (2) and SyncOrderData (the grid order type),
            // which also carry side and quantity.
            if (type != 0)
            {
                // Quantity 0 becomes 1 and negatives lose their sign, so -3 becomes 3.
                if (qty == 0)
                    qty = 1;
                else
                    qty = Math.Abs(qty);

                // Without existing data a fresh OrderBoxData is created and bound. Side and
                // quantity then come from its constructor, and the button and quantity box are not
                // refreshed on this path.
                if (this.orderData == null)
                {
                    this.orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    this.DataContext = orderData;
                }
                else
                {
                    if (this.MainCtrl != null && this.orderData.Symbol != null && this.orderData.Symbol != "")
                        this.MainCtrl.DoUnSubSymbol(this.orderData.Symbol);

                    this.orderData.Symbol = symbol;
                    this.orderData.Contract = symbolName;
                    this.orderData.Side = side;
                    this.orderData.Qty = qty;
                    // Each click flips Side between 1 and 2, so two clicks return Side to the
                    // value set above while repainting the button text, style and background. With
                    // side 2: the first click gives Side 1 (buy look), the second gives Side 2
                    // (sell look). A side other than 1 or 2 is left as is and nothing is
                    // repainted.
                    this.btnBuysell_Click(null, null);
                    this.btnBuysell_Click(null, null);
                    // Setting Value raises Text_Qty_ValueChanged, which caps the quantity at 9999
                    // and writes it back to orderData.Qty.
                    this.Text_Qty.Value = qty;
                }
            }
            else
            {
                //type :　0
                if (this.MainCtrl != null && this.orderData.Symbol != null && this.orderData.Symbol != "")
                    this.MainCtrl.DoUnSubSymbol(this.orderData.Symbol);

                // The type 0 path dereferences orderData without a null check, so SetMainControl
                // must have run. The contract name changes only when SymbolLookup returns exactly
                // one line, whose second comma field is used.
                orderData.Symbol = symbol;
                List<string> lstProdData = Util.SymbolLookup(0,symbol);
                if (lstProdData.Count == 1)
                {
                    string[] InstData = lstProdData[0].Split(',');
                    orderData.Contract = InstData[1];
                }
            }

            // Subscribes the symbol now held in orderData; an empty symbol is not subscribed.
            if (this.MainCtrl != null && this.orderData.Symbol != null && this.orderData.Symbol != "")
                this.MainCtrl.DoSubSymbol(this.orderData.Symbol);

            // The raw price strings are kept both in orderData and in SelectedPrice and
            // SelectedStopPrice, so the order-type handler can restore them when the order type
            // changes.
            orderData.Price = price;
            orderData.StopPrice = stopPrice;
            SelectedPrice = price;
            SelectedStopPrice = stopPrice;

            //get_deno
            int nDeno = 1;
            // int.TryParse sets nDeno to 0 when Denominator does not parse, overriding the initial
            // 1. A denominator of 0 or 1 is handled like a whole-number price everywhere Deno > 1
            // is tested.
            int.TryParse(info.Denominator, out nDeno);
            orderData.Deno = nDeno;

            //TimeInForce
            TimeInForceList = info.TradableTimeInForce;
            // Substring tests on the instrument's list set the starting visibility of each
            // time-in-force option. The order-type handler narrows them further against the
            // matrix.
            if (TimeInForceList.Contains("ROD"))
                orderData.RODVisibility = Visibility.Visible;
            else
                orderData.RODVisibility = Visibility.Collapsed;

            if (TimeInForceList.Contains("IOC"))
                orderData.IOCVisibility = Visibility.Visible;
            else
                orderData.IOCVisibility = Visibility.Collapsed;

            if (TimeInForceList.Contains("FOK"))
                orderData.FOKVisibility = Visibility.Visible;
            else
                orderData.FOKVisibility = Visibility.Collapsed;


            // Resets the advanced and stop indicators for the new symbol. The order-type handler's
            // "-1" case is the only code here that shows the stop flags again.
            orderData.AdvanceItemVisibility = Visibility.Visible;
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;

            // Must run after SelectedPrice and orderData.Symbol are set: the matrix is requested
            // for the new symbol, and a non-"0" SelectedPrice makes it select the limit item by
            // its recorded index.
            GetOrderTypeMatrix();
            // Dispatcher.Invoke blocks until the UI thread has run the block, so the boxes are
            // filled before SetData returns.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    String strFraction = "0";
                    String strStopFraction = "0";
                    // A fractional price like "101 3/4" splits at the space into "101" and "3/4",
                    // keeping "101" as price and "3" as the fraction. A price containing '/' but
                    // no space throws at index 1; the catch below logs it and the rest of the
                    // block is skipped.
                    if (orderData.Deno > 1)
                    {
                        if (price.Contains('/'))
                        {
                            var tmpPrice = price.Split(' ');
                            var strprice = tmpPrice[1].Split('/');
                            
                            price = tmpPrice[0];
                            strFraction = strprice[0];
                        }

                        
                        // Both denominator labels show the same "/" + Deno text, for example "/4".
                        // CalcTickPrice2 relies on this when it builds stop prices with
                        // tbPriceDeno.
                        tbPriceDeno.Text = "/" + orderData.Deno;

                        tbStopPriceDeno.Text = "/" + orderData.Deno;

                        if (stopPrice.Contains('/'))
                        {
                            var tmpstopPrice = stopPrice.Split(' ');
                            var strstopPrice = tmpstopPrice[1].Split('/');
                            
                            stopPrice = tmpstopPrice[0];
                            strStopFraction = strstopPrice[0];
                        }

                        this.ButtonSpinner_PriceFraction.Visibility = Visibility.Visible;
                        this.ButtonSpinner_StopPriceFraction.Visibility = Visibility.Visible;
                        this.tbPriceDeno.Visibility = Visibility.Visible;
                        this.tbStopPriceDeno.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        this.ButtonSpinner_PriceFraction.Visibility = Visibility.Collapsed;
                        this.ButtonSpinner_StopPriceFraction.Visibility = Visibility.Collapsed;
                        this.tbPriceDeno.Visibility = Visibility.Collapsed;
                        this.tbStopPriceDeno.Visibility = Visibility.Collapsed;
                    }
                    // Text_Price is not written here. ComboOrderType_SelectionChanged fills it
                    // from SelectedPrice when an order type is selected.
                    this.Text_StopPrice.Text = stopPrice;
                    this.Text_PriceFraction.Text = strFraction;
                    this.Text_StopPriceFraction.Text = strStopFraction;

                    ComboPositionEffect.IsEnabled = true;
                    // Security type "99" forces the position effect tagged "1" and the order type
                    // tagged "1" (market), and leaves the time in force as it is.
                    if (securityType.Equals("99"))
                    {
                        foreach (ComboBoxItem cb in ComboPositionEffect.Items)
                        {
                            if (cb.Tag.ToString() == "1")
                            {
                                // The break keeps the first item carrying the tag, although tags
                                // are unique within the items SetData adds.
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(cb);
                                break;
                            }
                        }

                        foreach (ComboBoxItem cb in ComboOrderType.Items)
                        {
                            if ("1".Equals(cb.Tag))
                                ComboOrderType.SelectedItem = cb;
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem cb in ComboPositionEffect.Items)
                        {
                            // Selects the caller's position effect when present, such as the
                            // default 4 for auto; if no item carries that tag, the first item
                            // chosen earlier stays selected.
                            if (cb.Tag.ToString() == PositionEffect.ToString())
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(cb);
                                break;
                            }
                        }

                        foreach (ComboBoxItem cb in ComboOrderType.Items)
                        {
                            // type is compared with the order-type tags. Type 0 matches no tag, so
                            // the choice made by GetOrderTypeMatrix stays. ChangeSymbol's 2 picks
                            // the item tagged "2" (limit), and SyncOrderData's grid order type
                            // restores that order type.
                            if (type.ToString().Equals(cb.Tag))
                                ComboOrderType.SelectedItem = cb;
                        }

                        foreach (ComboBoxItem cb in ComboTimeInForce.Items)
                        {
                            // Every time-in-force item must carry a Tag, since a null Tag throws
                            // here; the catch below logs it.
                            if (cb.Tag.ToString() == Timeinforce.ToString())
                                ComboTimeInForce.SelectedItem = cb;
                        }

                        
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }));

            
        }

        /// <summary>
        /// Asks the trade API which order types the current broker, account and symbol allow, then
        /// rebuilds ComboOrderType with one item per type. The result is uppercased and read as
        /// "NAME:TIF;NAME:TIF", so "MARKET:IOC;LIMIT:ROD" yields two matrix entries. A repeated
        /// name keeps its last value. A non-empty entry without ':' throws at ss[1], leaving the
        /// matrix partly filled and the combo not rebuilt.
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                // Without a trade API the previous matrix and order-type items are kept unchanged.
                if (MainCtrl.TradeAPI == null)
                    return;
                string strMatrix = MainCtrl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.SYSINFO, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + strMatrix);
                string[] strArrMatrix = strMatrix.Split(';');

                // Cleared before parsing, so types dropped for the new symbol or account do not
                // linger.
                OrderTypeMatrix.Clear();
                int nIndex = -1;
                foreach (string strMatrixInfo in strArrMatrix)
                {
                    if (strMatrixInfo != "")
                    {
                        string[] ss = strMatrixInfo.Split(':');
                        OrderTypeMatrix[ss[0]] = ss[1];
                    }
                }

                // The combo rebuild runs synchronously on the UI thread, because callers may be on
                // other threads while the matrix is a plain field.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    try
                    {
                        // The handler is detached only for Clear and reattached before items are
                        // added. Clearing therefore fires nothing, while the SelectedIndex or
                        // SelectedItem set after adding does run ComboOrderType_SelectionChanged.
                        ComboOrderType.SelectionChanged -= ComboOrderType_SelectionChanged;
                        ComboOrderType.Items.Clear();
                        ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;

                        foreach (string strKey in OrderTypeMatrix.Keys)
                        {
                            ComboBoxItem ComboItem = new ComboBoxItem();
                            // Turns each type name into the numeric tag that
                            // ComboOrderType_SelectionChanged and PrepareOrder switch on through
                            // nOrderType. Only MARKET, LIMIT, STOP, STPLMT and MWP get a display
                            // Content. The other named types carry a tag but no text, and
                            // selecting one makes Content.ToString throw in the selection handler,
                            // which the catch logs.
                            switch (strKey)
                            {
                                case "MARKET":
                                    ComboItem.Tag = "1";
                                    ComboItem.Content = Func.GetResource("TWBatchOrderBox.Box.k12", strKey).ToString();
                                    break;
                                case "LIMIT":
                                    ComboItem.Tag = "2";
                                    ComboItem.Content = Func.GetResource("TWBatchOrderBox.Box.k13", strKey).ToString();
                                    break;
                                case "STOP":
                                    ComboItem.Tag = "3";
                                    ComboItem.Content = Func.GetResource("TWBatchOrderBox.Box.k14", strKey).ToString();
                                    break;
                                case "STPLMT":
                                    ComboItem.Tag = "4";
                                    ComboItem.Content = Func.GetResource("TWBatchOrderBox.Box.k15", strKey).ToString();
                                    break;
                                case "TSTOP":
                                    ComboItem.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    ComboItem.Tag = "6";
                                    break;
                                case "MIT":
                                    ComboItem.Tag = "7";
                                    break;
                                case "LIT":
                                    ComboItem.Tag = "8";
                                    break;
                                case "TLMT":
                                    ComboItem.Tag = "9";
                                    break;
                                case "HIT":
                                    ComboItem.Tag = "10";
                                    break;
                                case "JOIN":
                                    ComboItem.Tag = "11";
                                    break;
                                case "DTS":
                                    ComboItem.Tag = "12";
                                    break;
                                case "DTSL":
                                    ComboItem.Tag = "13";
                                    break;
                                case "BST":
                                    ComboItem.Tag = "20";
                                    break;
                                case "BSTL":
                                    ComboItem.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    ComboItem.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    ComboItem.Tag = "23";
                                    break;
                                case "MTL"://大額委託
                                    ComboItem.Tag = "24";
                                    break;
                                case "MWP"://MOP
                                    ComboItem.Tag = "25";
                                    ComboItem.Content = Func.GetResource("TWBatchOrderBox.Box.k20", strKey).ToString(); ;
                                    break;
                            }

                            // Types without a case get an item whose Tag is null; the tag
                            // tests below compare without dereferencing it.
                            ComboItem.FontSize = FontSize;

                            // When SetData supplied a price, the index returned by Items.Add for
                            // the limit item (tag "2") is remembered so it can be selected
                            // directly.
                            if (SelectedPrice != "0" && "2".Equals(ComboItem.Tag))
                            {
                                nIndex = ComboOrderType.Items.Add(ComboItem);
                            }
                            else
                            {
                                ComboOrderType.Items.Add(ComboItem);
                            }
                        }

                        // Both branches end on the limit item when one exists; the loop keeps the
                        // last item tagged "2". With no limit item and no remembered index,
                        // nothing is selected after the Clear above.
                        if (nIndex != -1)
                        {
                            ComboOrderType.SelectedIndex = nIndex;
                        }
                        else
                        {
                            foreach (ComboBoxItem cb in ComboOrderType.Items)
                            {
                                if ("2".Equals(cb.Tag))
                                    ComboOrderType.SelectedItem = cb;
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Adapts the price inputs to the chosen order type. It stores the tag as OrderType and
        /// nOrderType, then per tag shows or hides the stop-price grid, fills or locks the price
        /// boxes from SelectedPrice and SelectedStopPrice, and limits time-in-force options to
        /// those allowed by both OrderTypeMatrix and TimeInForceList. A tag that is not an integer
        /// throws at int.Parse, and the catch logs it.
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when no data is bound yet, for example if the combo changes before
            // SetMainControl.
            if (orderData == null)
                return;
            try
            {
                ComboBoxItem ComboItem = ComboOrderType.SelectedItem as ComboBoxItem;
                if (ComboItem != null)
                {
                    int nSelectedIndex = ComboOrderType.SelectedIndex;
                    OrderType = ComboItem.Tag.ToString();
                    orderData.OrderType = ComboItem.Content.ToString();
                    orderData.nOrderType = int.Parse(OrderType);

                    string strOrderType = ComboItem.Tag.ToString();
                    switch (strOrderType)
                    {
                        // None of the tags set in GetOrderTypeMatrix is "-1". An item with that
                        // tag collapses the advanced items, shows both stop flags, and then moves
                        // the selection back one entry and opens the drop-down.
                        case "-1":
                            orderData.AdvanceItemVisibility = Visibility.Collapsed;
                            orderData.StopFlagVisibility = Visibility.Visible;
                            orderData.StopLimitFlagVisibility = Visibility.Visible;
                            // Deferred to ContextIdle so the selection change happens after this
                            // handler returns instead of re-entering it. nSelectedIndex is
                            // captured, so index 0 leads to -1, which clears the selection.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                            {
                                try
                                {
                                    ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                    ComboOrderType.IsDropDownOpen = true;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
                        // Market: each time-in-force option stays visible only if both the MARKET
                        // matrix entry and the instrument list contain it. The selection then
                        // prefers IOC (tag 2), then FOK (tag 3), then ROD (tag 1). Example: matrix
                        // "IOC,FOK" and instrument "ROD;IOC" leave only IOC visible, so tag 2 is
                        // selected.
                        case "1":
                            string strTimeMatrix;
                            if (OrderTypeMatrix.ContainsKey("MARKET"))
                            {
                                strTimeMatrix = OrderTypeMatrix["MARKET"];

                                if (strTimeMatrix.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                    orderData.RODVisibility = Visibility.Visible;
                                else
                                    orderData.RODVisibility = Visibility.Collapsed;

                                if (strTimeMatrix.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                    orderData.IOCVisibility = Visibility.Visible;
                                else
                                    orderData.IOCVisibility = Visibility.Collapsed;

                                if (strTimeMatrix.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                    orderData.FOKVisibility = Visibility.Visible;
                                else
                                    orderData.FOKVisibility = Visibility.Collapsed;

                                if (orderData.IOCVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem cb in ComboTimeInForce.Items)
                                    {
                                        if (cb.Tag.ToString() == "2")
                                        {
                                            ComboTimeInForce.SelectedItem = cb;
                                            break;
                                        }
                                    }
                                }
                                else if (orderData.FOKVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem cb in ComboTimeInForce.Items)
                                    {
                                        if (cb.Tag.ToString() == "3")
                                        {
                                            ComboTimeInForce.SelectedItem = cb;
                                            break;
                                        }
                                    }
                                }
                                else if (orderData.RODVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem cb in ComboTimeInForce.Items)
                                    {
                                        if (cb.Tag.ToString() == "1")
                                        {
                                            ComboTimeInForce.SelectedItem = cb;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The price box shows the market label and is disabled, the fraction
                            // is reset to "0", and the stop grid is hidden with its text cleared.
                            try
                            {
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Visibility = Visibility.Collapsed;
                                Text_Price.Text = Func.GetResource("TWBatchOrderBox.Box.k12").ToString();
                                Text_Price.IsEnabled = false;
                                Text_PriceFraction.Text = "0";
                                Text_PriceFraction.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;

                        // Stop market: the stop grid is shown, the price shows the market label
                        // and is locked, and the stop price is restored from SelectedStopPrice.
                        // With Deno > 1 it is split by MainCtrl.PriceDenoParser into whole and
                        // fraction parts; "0" leaves the stop boxes empty.
                        case "3":
                            try
                            {
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Visibility = Visibility.Visible;
                                Text_Price.Text = Func.GetResource("TWBatchOrderBox.Box.k12", null).ToString();
                                Text_Price.IsEnabled = false;
                                if (orderData.Deno > 1)
                                {
                                    if (SelectedStopPrice != "0")
                                    {
                                        String strStopBeginning, strStopFraction;
                                        MainCtrl.PriceDenoParser(SelectedStopPrice, out strStopBeginning, out strStopFraction);

                                        Text_StopPrice.Text = strStopBeginning;
                                        Text_StopPriceFraction.Text = strStopFraction;
                                    }
                                    else
                                    {
                                        Text_StopPrice.Text = "";
                                        Text_StopPriceFraction.Text = "0";
                                    }
                                }
                                else
                                {
                                    if (SelectedStopPrice != "0")
                                    {
                                        Text_StopPrice.Text = SelectedStopPrice;
                                    }
                                    else
                                    {
                                        Text_StopPrice.Text = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;

                        // Stop limit: both price and stop price become editable and are restored.
                        // A SelectedPrice equal to the market label is reset to "0" first;
                        // otherwise that label would be copied into the editable price box.
                        case "4":
                            try
                            {
                                if (SelectedPrice == (Func.GetResource("TWBatchOrderBox.Box.k12", null)).ToString())
                                {
                                    SelectedPrice = "0";
                                }
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = Brushes.Transparent;
                                Text_Price.IsEnabled = true;
                                Text_PriceFraction.IsEnabled = true;
                                // Stop limit always starts on the first time-in-force item,
                                // independent of the matrix, since this case does not consult
                                // OrderTypeMatrix.
                                ComboTimeInForce.SelectedIndex = 0;
                                GridStopPrice.Visibility = Visibility.Visible;
                                if (orderData.Deno > 1)
                                {
                                    if (SelectedPrice != "0")
                                    {
                                        String strBeginning, strFraction;
                                        MainCtrl.PriceDenoParser(SelectedPrice, out strBeginning, out strFraction);

                                        Text_Price.Text = strBeginning;
                                        Text_PriceFraction.Text = strFraction;
                                    }
                                    else
                                    {
                                        Text_Price.Text = "";
                                        Text_PriceFraction.Text = "0";
                                    }
                                    if (SelectedStopPrice != "0")
                                    {
                                        String strStopBeginning, strStopFraction;
                                        MainCtrl.PriceDenoParser(SelectedStopPrice, out strStopBeginning, out strStopFraction);

                                        Text_StopPrice.Text = strStopBeginning;
                                        Text_StopPriceFraction.Text = strStopFraction;
                                    }
                                    else
                                    {
                                        Text_StopPrice.Text = "";
                                        Text_StopPriceFraction.Text = "0";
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
                                    if (SelectedStopPrice != "0")
                                    {
                                        Text_StopPrice.Text = SelectedStopPrice;
                                    }
                                    else
                                    {
                                        Text_StopPrice.Text = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        // MWP (tag 25) selects the second time-in-force item first, then narrows
                        // visibility using the "MWP" matrix entry. Without that entry the earlier
                        // visibility stays.
                        case "25":
                            ComboTimeInForce.SelectedIndex = 1;
                            if (OrderTypeMatrix.ContainsKey("MWP"))
                            {
                                strTimeMatrix = OrderTypeMatrix["MWP"];
                                if (strTimeMatrix.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = Visibility.Collapsed;
                                }

                                if (strTimeMatrix.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = Visibility.Collapsed;
                                }

                                if (strTimeMatrix.Contains("FOK") && TimeInForceList.Contains("FOK"))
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
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Visibility = Visibility.Collapsed;
                                // The price box shows the MWP label and is locked. The fraction
                                // box is emptied rather than set to "0" as in the market case.
                                Text_Price.Text = Func.GetResource("TWBatchOrderBox.Box.k20").ToString();
                                Text_Price.IsEnabled = false;
                                Text_PriceFraction.Text = "";
                                Text_PriceFraction.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        // Limit: the price becomes editable, the first time-in-force item is
                        // chosen, visibility is narrowed by the "LIMIT" matrix entry, and the
                        // price is restored from SelectedPrice while the stop grid is hidden.
                        case "2":
                            Text_Price.IsEnabled = true;
                            ComboTimeInForce.SelectedIndex = 0;
                            // Clears the market label carried over from an earlier market
                            // selection, so it is not copied back as a limit price.
                            if (SelectedPrice == (Func.GetResource("TWBatchOrderBox.Box.k12", null)).ToString())
                            {
                                SelectedPrice = "0";
                            }
                            if (OrderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                strTimeMatrix = OrderTypeMatrix["LIMIT"];
                                if (strTimeMatrix.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                    orderData.RODVisibility = Visibility.Visible;
                                else
                                    orderData.RODVisibility = Visibility.Collapsed;

                                if (strTimeMatrix.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                    orderData.IOCVisibility = Visibility.Visible;
                                else
                                    orderData.IOCVisibility = Visibility.Collapsed;
                                if (strTimeMatrix.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                    orderData.FOKVisibility = Visibility.Visible;
                                else
                                    orderData.FOKVisibility = Visibility.Collapsed;
                            }

                            try
                            {
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Visibility = Visibility.Collapsed;
                                Text_Price.IsEnabled = true;
                                Text_PriceFraction.IsEnabled = true;
                                // With a denominator the stored price is split into whole and
                                // fraction boxes. Otherwise the whole string goes into Text_Price,
                                // and "0" leaves it empty for typing.
                                if (orderData.Deno > 1)
                                {
                                    if (SelectedPrice != "0")
                                    {
                                        String strBeginning, strFraction;
                                        MainCtrl.PriceDenoParser(SelectedPrice, out strBeginning, out strFraction);

                                        Text_Price.Text = strBeginning;
                                        Text_PriceFraction.Text = strFraction;
                                    }
                                    else
                                    {
                                        Text_Price.Text = "";
                                        Text_PriceFraction.Text = "0";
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
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Copies the label and numeric tag into orderData. The tags come from SetData (4,
                // 0 or 1). A null orderData or non-numeric tag throws, and the catch logs it.
                ComboBoxItem ComboItem = ComboPositionEffect.SelectedItem as ComboBoxItem;
                if (ComboItem != null)
                {
                    orderData.PositionEffect = ComboItem.Content.ToString();
                    orderData.nPositionEffect = int.Parse(ComboItem.Tag.ToString());
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ComboTimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Copies the label and numeric tag of the chosen time-in-force item into
                // orderData, just as the position-effect handler does.
                ComboBoxItem ComboItem = ComboTimeInForce.SelectedItem as ComboBoxItem;
                if (ComboItem != null)
                {
                    orderData.TimeInForce = ComboItem.Content.ToString();
                    orderData.nTimeInForce = int.Parse(ComboItem.Tag.ToString());
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        //買進賣出Button切換
        private void btnBuysell_Click(object sender, RoutedEventArgs e)
        {
            // Toggles Side between 1 and 2 and swaps caption, button style and control background
            // to match. SetData calls it twice with null arguments to repaint for a new side.
            // Sides other than 1 or 2 are left unchanged.
            try
            {
                if (orderData.Side == 1)
                {
                    orderData.Side = 2;
                    this.btnBuysell.Content = strSellbtnText;
                    this.btnBuysell.Style = Func.GetResource("DockSellButton") as Style;
                    CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlSellForeground") as Brush;
                }
                else if (orderData.Side == 2)
                {
                    orderData.Side = 1;
                    this.btnBuysell.Content = strBuybtnText;
                    this.btnBuysell.Style = Func.GetResource("DockBuyButton") as Style;
                    CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground") as Brush;
                }

            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        #endregion Func

        #region Order Preprare

        /// <summary>
        /// Converts the entered quantity and prices into orderData fields according to nOrderType
        /// and returns whether the order may proceed. Invalid price text shows a topmost modal
        /// warning and returns false. ShowPrice and ShowStopPrice keep the display form, while
        /// Price and StopPrice hold the TCoreAPI trade-unit value as text.
        /// </summary>
        public bool PrepareOrder()
        {
            // Text_Qty.Text that does not parse as an integer fails the preparation.
            int nQty;
            if (!int.TryParse(Text_Qty.Text, out nQty)) return false;
            orderData.Qty = nQty;
            bool PrepareOrder = true;
            // nOrderType values match the tags assigned in GetOrderTypeMatrix: 1 market, 2 limit,
            // 3 stop market, 4 stop limit, 25 MWP.
            switch (orderData.nOrderType)
            {
                case 1://市價
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k12", "market").ToString();
                    // Market orders send zero for both prices and show the market label.
                    orderData.Price = "0";
                    orderData.StopPrice = "0";
                    orderData.ShowStopPrice = "";
                    break;
                case 2://限價
                    string ShowPrice = "";
                    double price;
                    // Only the whole-number box is checked with double.TryParse. The fraction part
                    // is appended unchecked below when a denominator exists.
                    if (!double.TryParse(this.Text_Price.Text, out price))
                    {
                        new DialogWindow(false)
                        {
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0) },
                            Topmost = true
                        }.ShowDialog();
                        PrepareOrder = false;
                    }
                    else
                    {
                        // With a denominator the display form is "whole fraction/deno". For
                        // example "101", "3" and "/4" give "101 3/4", the same form SetData
                        // splits.
                        if (orderData.Deno > 1)
                            ShowPrice = this.Text_Price.Text + " " + this.Text_PriceFraction.Text + this.tbPriceDeno.Text;
                        else
                            ShowPrice = this.Text_Price.Text;
                        orderData.ShowPrice = ShowPrice;

                        // The sign is removed before conversion and applied afterwards, so "-12.5"
                        // converts "12.5" and the result is negated.
                        long lPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ShowPrice.Replace("-", ""));
                        if (ShowPrice.Contains("-"))
                            lPrice *= -1;
                        orderData.Price = lPrice.ToString();
                        orderData.StopPrice = "0";
                        orderData.ShowStopPrice = "";
                    }
                    break;
                case 3://停損市價
                    double tmpStopPrice;
                    // Stop market validates only the stop box. Price is sent as zero and shown as
                    // the market label.
                    if (!double.TryParse(this.Text_StopPrice.Text, out tmpStopPrice))
                    {
                        new DialogWindow(false)
                        {
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0) },
                            Topmost = true
                        }.ShowDialog();
                        PrepareOrder = false;
                    }
                    else
                    {
                        string ShowStopPrice = "";
                        if (orderData.Deno > 1)
                            ShowStopPrice = this.Text_StopPrice.Text + " " + this.Text_StopPriceFraction.Text + this.tbStopPriceDeno.Text;
                        else
                            ShowStopPrice = this.Text_StopPrice.Text;

                        orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k12", "market").ToString();
                        orderData.ShowStopPrice = ShowStopPrice;
                        long lStopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ShowStopPrice.Replace("-", ""));
                        if (ShowStopPrice.Contains("-"))
                            lStopPrice *= -1;
                        orderData.StopPrice = lStopPrice.ToString();
                        orderData.Price = 0.ToString();
                    }
                    break;
                case 4://停損限價
                    {
                        String ShowPrice1 = "";
                        String ShowStopPrice1 = "";
                        double tmpPrice, tmpStopPrice1;
                        // Both boxes must parse. Either failure shows the same warning and leaves
                        // orderData's prices unchanged.
                        if (!double.TryParse(this.Text_Price.Text, out tmpPrice) || !double.TryParse(this.Text_StopPrice.Text, out tmpStopPrice1))
                        {
                            new DialogWindow(false)
                            {
                                Owner = Window.GetWindow(this),
                                txtBlock1 = { Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString() },
                                btn_no = { Visibility = Visibility.Collapsed },
                                btn_ok = { Margin = new Thickness(0) },
                                Topmost = true
                            }.ShowDialog();
                            PrepareOrder = false;
                        }
                        else
                        {
                            if (orderData.Deno > 1)
                            {
                                ShowStopPrice1 = this.Text_StopPrice.Text + " " + this.Text_StopPriceFraction.Text + this.tbStopPriceDeno.Text;
                                ShowPrice1 = this.Text_Price.Text + " " + this.Text_PriceFraction.Text + this.tbPriceDeno.Text;
                            }
                            else
                            {
                                ShowStopPrice1 = this.Text_StopPrice.Text;
                                ShowPrice1 = this.Text_Price.Text;
                            }

                            orderData.ShowStopPrice = ShowStopPrice1;
                            long lStopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ShowStopPrice1.Replace("-", ""));
                            if (ShowStopPrice1.Contains("-"))
                                lStopPrice *= -1;
                            orderData.StopPrice = lStopPrice.ToString();

                            orderData.ShowPrice = ShowPrice1;
                            long lPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ShowPrice1.Replace("-", ""));
                            if (ShowPrice1.Contains("-"))
                                lPrice *= -1;
                            orderData.Price = lPrice.ToString();
                        }
                    }
                    break;
                case 25:
                    // MWP sends zero prices and shows its own label in place of a price.
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k20", "MWP").ToString();
                    orderData.Price = "0";
                    orderData.StopPrice = "0";
                    orderData.ShowStopPrice = "";
                    break;
                // Other types leave the price fields as they were and still return true.
                default:
                    break;
            }

            return PrepareOrder;
        }
        #endregion

        #region Event
        /// <summary>
        /// Steps a whole-number price box by diff ticks. The text is converted to trade units with
        /// its sign restored. With Deno &gt; 1, diff times a fixed constant is added and only the
        /// part before the first space of the displayed result is written back, leaving the
        /// fraction box alone. Otherwise Common.GetUpPrice or GetDownPrice moves |diff| ticks, and
        /// diff 0 returns without changes.
        /// </summary>
        private void CalcTickPrice(TextBox textBox, int diff)
        {
            long lPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox.Text.Replace("-", ""));
            if (textBox.Text.Contains("-"))
                lPrice *= -1;
            if (orderData.Deno > 1)
            {
                lPrice += diff * 10000000000;
                string[] strTmp = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, lPrice).Split(' ');
                textBox.Text = strTmp[0];
            }
            else
            {
                if (diff > 0)
                {
                    lPrice = Common.GetUpPrice(this, orderData.Symbol, lPrice, Math.Abs(diff));
                }
                else if (diff < 0)
                    lPrice = Common.GetDownPrice(this, orderData.Symbol, lPrice, Math.Abs(diff));
                else
                    return;

                textBox.Text = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, lPrice);
            }

        }

        /// <summary>
        /// Steps a price that has a fraction by combining whole box, fraction box and denominator
        /// label into "whole fraction/deno", moving |diff| ticks with Common.GetUpPrice or
        /// GetDownPrice, and splitting the result back. tbPriceDeno is used for both price and stop
        /// price because SetData gives both labels the same text.
        /// </summary>
        private void CalcTickPrice2(TextBox textBox, TextBox textBoxFraction, int diff)
        {
            string pricestr = textBox.Text + " " + textBoxFraction.Text + tbPriceDeno.Text;
            long lPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, pricestr.Replace("-", ""));
            if (pricestr.Contains("-"))
                lPrice *= -1;

            if (diff > 0)
            {
                lPrice = Common.GetUpPrice(this, orderData.Symbol, lPrice, Math.Abs(diff));
            }
            else if (diff < 0)
                lPrice = Common.GetDownPrice(this, orderData.Symbol, lPrice, Math.Abs(diff));
            else
                return;

            string str = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, lPrice);
            // A result like "101 1/4" puts "101" in the whole box and "1" in the fraction box. A
            // result without '/' goes entirely into the whole box with fraction "0".
            if (str.Contains('/'))
            {
                var tmpStr = str.Split(' ');
                var strPrice = tmpStr[1].Split('/');
                textBox.Text = tmpStr[0];
                textBoxFraction.Text = strPrice[0];
            }
            else
            {
                textBox.Text = str;
                textBoxFraction.Text = "0";
            }
        }

        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Caps the quantity at 9999. Setting Value raises this handler again with the capped
            // value, and a cleared box (null) stores 0.
            var value = Text_Qty.Value;
            var MaxValue = 9999;
            if (value > MaxValue)
            {
                Text_Qty.Value = 9999;
            }
            orderData.Qty = Text_Qty.Value ?? 0;
        }

        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Swallows the space key so it never reaches the price box.
                if (e.Key == Key.Space)
                    e.Handled = true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void Text_StopPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Up and Down without modifier keys step the stop price one tick through
                // CalcTickPrice; other keys pass through.
                if (Keyboard.Modifiers == ModifierKeys.None)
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
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void Text_PriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Up and Down without modifiers step the combined price with fraction by one tick.
                if (Keyboard.Modifiers == ModifierKeys.None)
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
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void Text_StopPriceFraction_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Same key stepping for the stop price with its fraction.
                if (Keyboard.Modifiers == ModifierKeys.None)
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
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_Price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // A disabled spinner (for example while the price shows the market label) is
                // ignored. Increase steps up one tick, anything else steps down one.
                if (!ButtonSpinner_Price.IsEnabled)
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
                CalcTickPrice(this.Text_Price, diff);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel up steps one tick up and wheel down one tick down. The event is marked
                // handled even when Delta is 0, so the wheel never scrolls an enclosing container
                // while over this spinner.
                if (!ButtonSpinner_Price.IsEnabled)
                    return;

                if (e.Delta > 0)
                    CalcTickPrice(this.Text_Price, 1);
                else if (e.Delta < 0)
                    CalcTickPrice(this.Text_Price, -1);
                e.Handled = true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_StopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Spinner stepping for the stop price, skipped while the spinner is disabled.
                if (!ButtonSpinner_StopPrice.IsEnabled)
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
                CalcTickPrice(this.Text_StopPrice, diff);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel stepping for the stop price; the event is marked handled as for the price
                // spinner.
                if (!ButtonSpinner_StopPrice.IsEnabled)
                    return;

                if (e.Delta > 0)
                    CalcTickPrice(this.Text_StopPrice, 1);
                else if (e.Delta < 0)
                    CalcTickPrice(this.Text_StopPrice, -1);
                e.Handled = true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_PriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Spinner stepping for the price with its fraction, using CalcTickPrice2.
                if (!ButtonSpinner_PriceFraction.IsEnabled)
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
                CalcTickPrice2(this.Text_Price, this.Text_PriceFraction, diff);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_PriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel stepping for the price with its fraction; marked handled whenever the
                // spinner is enabled.
                if (!ButtonSpinner_PriceFraction.IsEnabled)
                    return;

                if (e.Delta > 0)
                    CalcTickPrice2(this.Text_Price, this.Text_PriceFraction, 1);
                else if (e.Delta < 0)
                    CalcTickPrice2(this.Text_Price, this.Text_PriceFraction, -1);
                e.Handled = true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_StopPriceFraction_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Spinner stepping for the stop price with its fraction.
                if (!ButtonSpinner_StopPriceFraction.IsEnabled)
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
                CalcTickPrice2(this.Text_StopPrice, this.Text_StopPriceFraction, diff);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void ButtonSpinner_StopPriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel stepping for the stop price with its fraction.
                if (!ButtonSpinner_StopPriceFraction.IsEnabled)
                    return;

                if (e.Delta > 0)
                    CalcTickPrice2(this.Text_StopPrice, this.Text_StopPriceFraction, 1);
                else if (e.Delta < 0)
                    CalcTickPrice2(this.Text_StopPrice, this.Text_StopPriceFraction, -1);
                e.Handled = true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }
        #endregion

        #region OnQuoteData
        /// <summary>
        /// Handles quote callbacks for the symbol in this box. Only DataType 1 with SecurityType 2
        /// is read, as a GarviRex.QuoteDataFuture; quotes for other symbols return at once. It
        /// stores "TradeDate;status" in MainCtrl.SymboltoQuoteStatus, where status is the value at
        /// index 125 cast to int, and copies the quote's exchange into orderData.
        /// </summary>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1 && SecurityType == 2)
                {
                    GarviRex.QuoteDataFuture tmp = (GarviRex.QuoteDataFuture)QuoteData;
                    if (tmp.Symbol != orderData.Symbol)
                        return;
                    int tradeDate = tmp.TradeDate;
                    int quoteStatus = (int)tmp.GetValueFromIndex(125);
                    MainCtrl.SymboltoQuoteStatus[tmp.Symbol] = tradeDate.ToString() + ";" + quoteStatus.ToString();
                    orderData.Exchange = tmp.Exchange;

                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Selects a symbol given from outside by walking the combos along its group path from
        /// MainCtrl.dict_SymbolToGroup, then loads it with SetData type 2, which also applies side,
        /// quantity and price. Each SelectedItem assignment runs that combo's handler
        /// synchronously, refilling the next combo before it is searched. A symbol not in the
        /// dictionary changes nothing.
        /// </summary>
        public void ChangeSymbol(string symbol, string securityType,string symbolname, int nQty, int nSide, string strPrice)
        {
            try
            {
                if (this.MainCtrl.dict_SymbolToGroup.ContainsKey(symbol))
                {
                    string strComboGroupItems = MainCtrl.dict_SymbolToGroup[symbol];
                    string[] strComboGroupText = strComboGroupItems.Split('.');
                    string[] symbolSplit = symbol.Split('.');

                    ComboBoxItem SelectedItem = null; 

                    // A three-part group path means the symbol sits in Group2. A longer path means
                    // Group2 holds the fourth group and Group3 holds the symbol.
                    if (strComboGroupText.Length == nNormalSymbolCount)
                    {
                        SelectedItem = this.combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (SelectedItem != null)
                            this.combobox_Root.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (SelectedItem != null)
                            this.combobox_Exchange.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (SelectedItem != null)
                            this.combobox_Group1.SelectedItem = SelectedItem;

                        // Rebuilds the text used in Group2 from the symbol's last part plus the
                        // same prefix-based suffix combobox_Group1_SelectionChanged appends. The
                        // two rules must stay identical for the lookup to succeed.
                        string strMonth = symbolSplit[symbolSplit.Length - 1];
                        if (symbol.Contains("TC.F.TWF.FIMT1") || symbol.Contains("TC.F.TWF.MX1"))
                        {
                            strMonth += "W1";
                        }
                        else if (symbol.Contains("TC.F.TWF.FIMT2") || symbol.Contains("TC.F.TWF.MX2"))
                        {
                            strMonth += "W2";
                        }
                        else if (symbol.Contains("TC.F.TWF.FIMT4") || symbol.Contains("TC.F.TWF.MX4"))
                        {
                            strMonth += "W4";
                        }
                        else if (symbol.Contains("TC.F.TWF.FIMT5") || symbol.Contains("TC.F.TWF.MX5"))
                        {
                            strMonth += "W5";
                        }

                        // When no item matches, the first entry chosen by the cascade stays
                        // selected, yet SetData still loads the requested symbol.
                        SelectedItem = this.combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                        if (SelectedItem != null)
                            this.combobox_Group2.SelectedItem = SelectedItem;
                    }    
                    else if (strComboGroupText.Length > nNormalSymbolCount)
                    {
                        SelectedItem = this.combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (SelectedItem != null)
                            this.combobox_Root.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (SelectedItem != null)
                            this.combobox_Exchange.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (SelectedItem != null)
                            this.combobox_Group1.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (SelectedItem != null)
                            this.combobox_Group2.SelectedItem = SelectedItem;

                        string strMonth = symbolSplit[symbolSplit.Length - 1];
                        SelectedItem = this.combobox_Group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                        if (SelectedItem != null)
                            this.combobox_Group3.SelectedItem = SelectedItem;
                    }
                    // Type 2 goes through SetData's non-zero branch and makes the dispatcher block
                    // select the order-type item tagged "2".
                    SetData(2, symbol, securityType,symbolname, nQty, nSide, strPrice);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Restores a grid order into the panel: selects the combos along the symbol's group path
        /// as ChangeSymbol does, sets the day-trade box, and calls SetData with the grid's order
        /// type, side, quantity, prices, time in force and position effect.
        /// </summary>
        public void SyncOrderData(GridOrderData gData)
        {
            try
            {
                if (this.MainCtrl.dict_SymbolToGroup.ContainsKey(gData.Symbol))
                {
                    string strComboGroupItems = MainCtrl.dict_SymbolToGroup[gData.Symbol];
                    string[] strComboGroupText = strComboGroupItems.Split('.');
                    string[] symbolSplit = gData.Symbol.Split('.');

                    ComboBoxItem SelectedItem = null;

                    if (strComboGroupText.Length == nNormalSymbolCount)
                    {
                        SelectedItem = this.combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (SelectedItem != null)
                            this.combobox_Root.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (SelectedItem != null)
                            this.combobox_Exchange.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (SelectedItem != null)
                            this.combobox_Group1.SelectedItem = SelectedItem;

                        string strMonth = symbolSplit[symbolSplit.Length - 1];
                        // The suffix comes from the second-to-last symbol part. A part starting
                        // with "MX", other than "MXF", gives "W" plus the text after its first
                        // 'X', so "MX4" gives "W4" and "MXF" gives none. The symbol needs at least
                        // two parts.
                        string MXMonth = (symbolSplit[symbolSplit.Length - 2].StartsWith("MX") && !symbolSplit[symbolSplit.Length - 2].Equals("MXF")) ? "W" + symbolSplit[symbolSplit.Length - 2].Split('X')[1] : null;
                        if (!String.IsNullOrEmpty(MXMonth))
                        {
                            strMonth += MXMonth;
                        }

                        SelectedItem = this.combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                        if (SelectedItem != null)
                            this.combobox_Group2.SelectedItem = SelectedItem;
                    }
                    else if (strComboGroupText.Length > nNormalSymbolCount)
                    {
                        SelectedItem = this.combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (SelectedItem != null)
                            this.combobox_Root.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (SelectedItem != null)
                            this.combobox_Exchange.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (SelectedItem != null)
                            this.combobox_Group1.SelectedItem = SelectedItem;

                        SelectedItem = this.combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (SelectedItem != null)
                            this.combobox_Group2.SelectedItem = SelectedItem;
                        
                        string strMonth = symbolSplit[symbolSplit.Length - 1];
                        string MXMonth = (symbolSplit[symbolSplit.Length - 2].StartsWith("MX") && !symbolSplit[symbolSplit.Length - 2].Equals("MXF")) ? "W" + symbolSplit[symbolSplit.Length - 2].Split('X')[1] : null;
                        if (!String.IsNullOrEmpty(MXMonth))
                        {
                            strMonth += MXMonth;
                        }

                        SelectedItem = this.combobox_Group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                        if (SelectedItem != null)
                            this.combobox_Group3.SelectedItem = SelectedItem;
                    }

                    // Set before SetData so the day-trade flag matches the restored order.
                    this.CheckDayTrade.IsChecked = gData.DayTrade;
                    // A non-zero grid order type passes SetData's type test, so side and quantity
                    // are applied and the matching order-type tag is selected.
                    this.SetData(gData.nOrderType, gData.Symbol, "", gData.Contract, gData.Qty, gData.Side, gData.ShowPrice, gData.ShowStopPrice, gData.nTimeInForce, gData.nPositionEffect);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }


        /// <summary>
        /// Filters typed characters for the price boxes. The pattern checks only the typed text: an
        /// optional '-', digits and at most one '.'. A second '.' or '-' is blocked when the box
        /// already contains one. For symbols whose third part is "TWF", '-' is always blocked. A
        /// symbol with fewer than three parts throws; the log keeps the stack trace, and the
        /// Handled value set before the throw stands.
        /// </summary>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern allows "", "-", "7", ".5" and "-3.", so any single digit, '.' or '-'
                // passes. Anything else, such as a letter, is rejected.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[-]?[0-9]*(?:\\.[0-9]*)?$");
                //if正規式有符合的話
                if (regex.IsMatch(e.Text))
                {
                    //如果按到"."且textbox裡有". "就給handler為不鳥，故游標不移動也不打字
                    if ((e.Text == ".") && ((TextBox)sender).Text.Contains(e.Text))
                        e.Handled = true;
                    else if ((e.Text == "-") && ((TextBox)sender).Text.Contains(e.Text))
                        e.Handled = true;
                    else
                        e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }

                //if台股 且 按到下底線 (不允許輸入負號)
                if (orderData.Symbol.Split('.')[2].Equals("TWF"))
                {
                    if (e.Text.Equals("-"))
                        e.Handled = true;
                }
                    
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Normalises price text after each change. Decimals beyond six are cut by one digit per
        /// pass. Writing the text back raises this event again, so nine decimals shrink through
        /// eight and seven to six. Values above 999999 clamp to 999999 with their decimals kept,
        /// and the box is rewritten only when the computed text is non-empty.
        /// </summary>
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(orderData.Symbol))
                {
                    var box = sender as TextBox;
                    var tmpBox = box.Text;
                    string strDot = null;
                    if (tmpBox.Contains('.'))
                    {
                        strDot = tmpBox.Split('.')[1];
                        if (strDot.Length > 6)
                            strDot = strDot.Remove(strDot.Length - 1, 1);
                    }

                    string ffinal = "";
                    //台股
                    if (orderData.Symbol.Split('.')[2].Equals("TWF"))
                    {

                        decimal tmpValue;
                        if (!Decimal.TryParse(tmpBox, out tmpValue))
                            tmpValue = 0;

                        if (tmpValue > 999999)
                            ffinal = String.IsNullOrEmpty(strDot) ? "999999" : "999999." + strDot;
                        else
                            ffinal = String.IsNullOrEmpty(strDot) ? tmpBox : tmpBox.Split('.')[0] + "." + strDot;
                    }
                    else
                    {
                        // Other symbols also clamp below -999999. A value that parses as zero
                        // leaves ffinal empty, so partial input like "-" or "0." is not rewritten.
                        decimal tmpValue;
                        if (!Decimal.TryParse(tmpBox, out tmpValue))
                            tmpValue = 0;

                        if (tmpValue > 999999)
                            ffinal = String.IsNullOrEmpty(strDot) ? "999999" : "999999." + strDot;

                        else if (tmpValue < -999999)
                            ffinal = String.IsNullOrEmpty(strDot) ? "-999999" : "-999999." + strDot;

                        else if (tmpValue != 0)
                            ffinal = String.IsNullOrEmpty(strDot) ? tmpBox : tmpBox.Split('.')[0] + "." + strDot;
                    }

                    if (!String.IsNullOrEmpty(ffinal))
                    {
                        // A leading '.' becomes "0." and "-." becomes "-0.", so ".5" is shown as
                        // "0.5".
                        if (ffinal.StartsWith("."))
                            ffinal = "0" + ffinal;

                        if (ffinal.StartsWith("-."))
                            ffinal = ffinal.Replace("-.", "-0.");

                        box.Text = ffinal;
                        // The caret moves to the end because replacing Text would otherwise put it
                        // back at the start.
                        box.CaretIndex = box.Text.Length;
                    }
                }
                else
                {
                    // Without a symbol the same clamps apply in both directions, and a zero value
                    // is rewritten too.
                    var box = sender as TextBox;
                    var tmpBox = box.Text;
                    string strDot = null;
                    if (tmpBox.Contains('.'))
                    {
                        strDot = tmpBox.Split('.')[1];
                        if (strDot.Length > 6)
                            strDot = strDot.Remove(strDot.Length - 1, 1);
                    }

                    string ffinal = "";

                    decimal tmpValue;
                    if (!Decimal.TryParse(tmpBox, out tmpValue))
                        tmpValue = 0;

                    if (tmpValue > 999999)
                        ffinal = String.IsNullOrEmpty(strDot) ? "999999" : "999999." + strDot;

                    else if (tmpValue < -999999)
                        ffinal = String.IsNullOrEmpty(strDot) ? "-999999" : "-999999." + strDot;

                    else
                        ffinal = String.IsNullOrEmpty(strDot) ? tmpBox : tmpBox.Split('.')[0] + "." + strDot;

                    if (!String.IsNullOrEmpty(ffinal))
                    {
                        if (ffinal.StartsWith("."))
                            ffinal = "0" + ffinal;

                        if (ffinal.StartsWith("-."))
                            ffinal = ffinal.Replace("-.", "-0.");

                        box.Text = ffinal;
                        box.CaretIndex = box.Text.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Lets main-row and numpad digits and the editing keys Delete, Backspace, Tab, Enter,
            // Left and Right through; every other key is swallowed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9));
            else if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Left || e.Key == Key.Right)
                ;
            else
                e.Handled = true;
        }

        private void Text_PriceFraction_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Removes the first '-' in the fraction box. The removal changes the text and
                // raises this event again, so several '-' characters are removed one per pass.
                if (Text_PriceFraction.Text.Contains('-'))
                {
                    Text_PriceFraction.Text = Text_PriceFraction.Text.Remove(Text_PriceFraction.Text.IndexOf('-'), 1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }
    }
}
