/*
 * Builds this trading control's WPF layout in code. A settings WrapPanel sits above a TabControl
 * that holds the condition grid, the triggered grid and a warning tab. The strike combos feed
 * UpdateSymbolSubscriptions, which swaps the two legs' real-time quote subscriptions. The
 * ConditionRowData rows bound to the grids notify property changes to their bindings. A click on a
 * condition row turns that row's order text and symbol IDs into a DataObject and sends it as a
 * change-symbol framework message. Per-grid header and click-count fields drive the ascending,
 * descending and unsorted cycle of both grids, and Dispose releases the background workers and
 * widgets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using I4Framework;

namespace TWConsecutive
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl, IDisposable
    {
        /// <summary>
        /// Each memo text is computed once, when the class is first used, from GetResource with a
        /// key and a default text. Being static, these strings are shared by every instance of the
        /// control.
        /// </summary>
        public static string memo_string_already_change_trade_time = Func.GetResource("TWConsecutive.Memo.k01", "(已換盤)").ToString();
        public static string memo_reach_trigger_limit = Func.GetResource("TWConsecutive.Memo.k02", "(已達觸發次數上限)").ToString();
        public static string memo_string_user_stop = Func.GetResource("TWConsecutive.Memo.k03", "(使用者停止)").ToString();
        public static string memo_string_already_trigger_order = Func.GetResource("TWConsecutive.Memo.k04", "(已觸發下單)").ToString();
        public static string memo_count = Func.GetResource("TWConsecutive.Memo.k04.1", "次)").ToString();
        public static string memo_string_system_stop = Func.GetResource("TWConsecutive.Memo.k05", "(系統停止)").ToString();
        public static string memo_string_washing = Func.GetResource("TWConsecutive.Memo.k06", "(洗價中)").ToString();
        public static string memo_string_trigger_order = Func.GetResource("TWConsecutive.Memo.k07", "(觸價送單)").ToString();
        public static string memo_string_already_order = Func.GetResource("TWConsecutive.Memo.k08", " (已委託").ToString();
        public static string memo_trade_disconnect = Func.GetResource("TWConsecutive.Memo.k09", "(交易連線斷線)").ToString();

        /// <summary>
        /// 條件1 DataGrid
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ConditionRowData> ConditionList1 = new System.Collections.ObjectModel.ObservableCollection<ConditionRowData>();

        /// <summary>
        /// 條件2 DataGrid
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ConditionRowData> ConditionList2 = new System.Collections.ObjectModel.ObservableCollection<ConditionRowData>();

        #region Layout
        /// <summary>
        /// All layout fields below are null until InitializeComponent creates them, so handlers
        /// that touch them must not run before it.
        /// </summary>
        internal Grid gridMain;
        internal Grid gridSetting;
        internal TWAccountSelector.AccountSelector AccountSelector;
        /// <summary>
        /// Strategy items are tagged "1" to "5" by their position in the list, so reordering the
        /// names changes every tag.
        /// </summary>
        internal ComboBox cbStrategy;
        internal Image btnLockAcc;
        internal TextBlock tBlock00;
        internal ComboBox cbSymbol;
        /// <summary>
        /// Tagged "2" for IOC and "3" for FOK, with IOC preselected.
        /// </summary>
        internal ComboBox cbTimeInForce;
        internal ComboBox cbPositionEffect;
        internal ComboBox cbMonth1;
        internal ComboBox cbMonth2;
        internal ComboBox cbCallPut1;
        internal ComboBox cbCallPut2;
        /// <summary>
        /// UpdateSymbolSubscriptions reads the selected item's Tag as the symbol ID of leg 1, and
        /// cbStrike2 does the same for leg 2.
        /// </summary>
        internal ComboBox cbStrike1;
        internal ComboBox cbStrike2;
        internal ComboBox cbBuySell1;
        internal ComboBox cbBuySell2;
        internal TextBlock tBlock27;
        internal ComboBox cbStrategyCondition;
        internal TextBlock tBlock13;
        internal TextBox tBoxPrice;
        internal TextBlock tBlock14;
        internal TextBox tBoxVolume;
        internal CheckBox chBoxMarket;
        internal TextBlock tBlock16;
        internal TextBlock tBlock17;
        internal TextBlock tBlockPrice;
        internal TextBlock tBlock18;
        internal Button btnAddStrategy;
        internal Button btnDelStrategy;
        internal Button btnDelAllStrategy;
        internal StackPanel strategyButtonPanel;
        internal Button btnStart;
        internal Button btnStop;
        internal Button btnStartAll;
        internal Button btnStopAll;
        internal TextBlock tBlock25;
        internal TextBlock tBlockTriggerWarning;
        internal TabControl tab1;
        internal TabItem tabItem1;
        /// <summary>
        /// Read-only with single selection. Its first column is a checkbox bound one-way to
        /// StartStatus and enabled by ChkEnable, so a click does not write back through the binding
        /// and DataGrid1CheckBox_Click must act on it. Its second column is an X button that goes
        /// to BtnDelStrategy_Click, like the Delete button.
        /// </summary>
        internal DataGrid dataGrid1;
        internal TabItem tabItem2;
        internal DataGrid dataGrid2;
        internal TabItem tabItemWarning;
        /// <summary>
        /// Content of the third tab, which gets no header here.
        /// </summary>
        internal TextBlock tBlock26;

        /// <summary>
        /// 建立畫面元件
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;
            SizeChanged += UserControl_SizeChanged;

            FrameworkElementFactory dataGrid1CheckBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            dataGrid1CheckBoxFactory.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(DataGrid1CheckBox_Click));
            dataGrid1CheckBoxFactory.SetBinding(CheckBox.IsCheckedProperty, new Binding("StartStatus") { Mode = BindingMode.OneWay });
            dataGrid1CheckBoxFactory.SetBinding(UIElement.IsEnabledProperty, new Binding("ChkEnable"));
            FrameworkElementFactory delStrategyButtonFactory = new FrameworkElementFactory(typeof(Button));
            delStrategyButtonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler(BtnDelStrategy_Click));
            delStrategyButtonFactory.SetValue(ContentControl.ContentProperty, "X");
            // The constructor reads these items and texts as the defaults of their resources.
            Func<string, object, ComboBoxItem> item = (text, tag) => new ComboBoxItem { Content = text, Tag = tag };
            Func<string, string, DataGridTextColumn> column = (header, path) => new DataGridTextColumn { Header = header, Binding = new Binding(path) };

            gridMain = new Grid();
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            gridSetting = new Grid();
            WrapPanel settingPanel = new WrapPanel();
            gridSetting.Children.Add(settingPanel);
            Grid.SetRow(gridSetting, 0);
            gridMain.Children.Add(gridSetting);

            AccountSelector = new TWAccountSelector.AccountSelector();
            AccountSelector.OnAccountChanged += AccountSelector_OnAccountChanged;
            settingPanel.Children.Add(AccountSelector);

            cbStrategy = new ComboBox();
            foreach (string strategy in new[] { "價平跨月", "一契約複式", "合成賣權", "合成期貨", "合成轉換" })
            {
                cbStrategy.Items.Add(item(strategy, (cbStrategy.Items.Count + 1).ToString()));
            }
            cbStrategy.SelectionChanged += CbStrategy_SelectionChanged;
            settingPanel.Children.Add(cbStrategy);

            btnLockAcc = new Image();
            btnLockAcc.MouseLeftButtonDown += btnLockAcc_MouseLeftButtonDown;
            settingPanel.Children.Add(btnLockAcc);

            tBlock00 = new TextBlock { Text = "商品" };
            settingPanel.Children.Add(tBlock00);

            cbSymbol = new ComboBox();
            cbSymbol.SelectionChanged += CbSymbol_SelectionChanged;
            settingPanel.Children.Add(cbSymbol);

            cbTimeInForce = new ComboBox();
            cbTimeInForce.Items.Add(item("IOC", "2"));
            cbTimeInForce.Items.Add(item("FOK", "3"));
            cbTimeInForce.SelectedIndex = 0;
            settingPanel.Children.Add(cbTimeInForce);

            cbPositionEffect = new ComboBox();
            cbPositionEffect.Items.Add(item("自動", null));
            cbPositionEffect.Items.Add(item("新倉", null));
            cbPositionEffect.Items.Add(item("平倉", null));
            cbPositionEffect.SelectedIndex = 0;
            settingPanel.Children.Add(cbPositionEffect);

            cbMonth1 = new ComboBox();
            cbMonth1.SelectionChanged += CbMonth1_SelectionChanged;
            settingPanel.Children.Add(cbMonth1);

            cbMonth2 = new ComboBox();
            cbMonth2.SelectionChanged += CbMonth2_SelectionChanged;
            settingPanel.Children.Add(cbMonth2);

            cbCallPut1 = new ComboBox();
            cbCallPut1.SelectionChanged += CbCallPut1_SelectionChanged;
            settingPanel.Children.Add(cbCallPut1);

            cbCallPut2 = new ComboBox();
            cbCallPut2.SelectionChanged += CbCallPut2_SelectionChanged;
            settingPanel.Children.Add(cbCallPut2);

            cbStrike1 = new ComboBox();
            cbStrike1.SelectionChanged += CbStrike1_SelectionChanged;
            settingPanel.Children.Add(cbStrike1);

            cbStrike2 = new ComboBox();
            cbStrike2.SelectionChanged += CbStrike2_SelectionChanged;
            settingPanel.Children.Add(cbStrike2);

            cbBuySell1 = new ComboBox();
            cbBuySell1.Items.Add(item("買", null));
            cbBuySell1.Items.Add(item("賣", null));
            cbBuySell1.SelectionChanged += CbBuySell1_SelectionChanged;
            settingPanel.Children.Add(cbBuySell1);

            cbBuySell2 = new ComboBox();
            cbBuySell2.Items.Add(item("買", null));
            cbBuySell2.Items.Add(item("賣", null));
            cbBuySell2.SelectionChanged += CbBuySell2_SelectionChanged;
            settingPanel.Children.Add(cbBuySell2);

            tBlock27 = new TextBlock { Text = "價差／價和" };
            settingPanel.Children.Add(tBlock27);

            cbStrategyCondition = new ComboBox();
            cbStrategyCondition.Items.Add(item(">=", null));
            cbStrategyCondition.Items.Add(item("<=", null));
            settingPanel.Children.Add(cbStrategyCondition);

            tBlock13 = new TextBlock { Text = "價格" };
            settingPanel.Children.Add(tBlock13);

            tBoxPrice = new TextBox { MinWidth = 60 };
            tBoxPrice.PreviewTextInput += DecimalValidationTextBox;
            tBoxPrice.PreviewKeyDown += Text_Price_PreviewKeyDown;
            tBoxPrice.TextChanged += Text_Price_TextChanged;
            settingPanel.Children.Add(tBoxPrice);

            tBlock14 = new TextBlock { Text = "總口數" };
            settingPanel.Children.Add(tBlock14);

            tBoxVolume = new TextBox { MinWidth = 40 };
            tBoxVolume.PreviewKeyDown += Text_Qty_PreviewKeyDown;
            settingPanel.Children.Add(tBoxVolume);

            chBoxMarket = new CheckBox { Content = "市價" };
            settingPanel.Children.Add(chBoxMarket);

            tBlock16 = new TextBlock();
            settingPanel.Children.Add(tBlock16);

            tBlock17 = new TextBlock { Text = "策略價格" };
            settingPanel.Children.Add(tBlock17);

            tBlockPrice = new TextBlock();
            settingPanel.Children.Add(tBlockPrice);

            tBlock18 = new TextBlock();
            settingPanel.Children.Add(tBlock18);

            btnAddStrategy = new Button { Content = "新增" };
            btnAddStrategy.Click += BtnAddStrategy_Click;
            settingPanel.Children.Add(btnAddStrategy);

            btnDelStrategy = new Button { Content = "刪除" };
            btnDelStrategy.Click += BtnDelStrategy_Click;
            settingPanel.Children.Add(btnDelStrategy);

            btnDelAllStrategy = new Button { Content = "全部刪除" };
            btnDelAllStrategy.Click += BtnDelAllStrategy_Click;
            settingPanel.Children.Add(btnDelAllStrategy);

            strategyButtonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            settingPanel.Children.Add(strategyButtonPanel);

            btnStart = new Button { Content = "啟動" };
            btnStart.Click += BtnStart_Click;
            strategyButtonPanel.Children.Add(btnStart);

            btnStop = new Button { Content = "停止" };
            btnStop.Click += BtnStop_Click;
            strategyButtonPanel.Children.Add(btnStop);

            btnStartAll = new Button { Content = "全部啟動" };
            btnStartAll.Click += BtnStartAll_Click;
            strategyButtonPanel.Children.Add(btnStartAll);

            btnStopAll = new Button { Content = "全部停止" };
            btnStopAll.Click += BtnStopAll_Click;
            strategyButtonPanel.Children.Add(btnStopAll);

            tBlock25 = new TextBlock();
            settingPanel.Children.Add(tBlock25);

            tBlockTriggerWarning = new TextBlock();
            settingPanel.Children.Add(tBlockTriggerWarning);

            tab1 = new TabControl();
            tab1.SelectionChanged += Tab1_SelectionChanged;
            Grid.SetRow(tab1, 1);
            gridMain.Children.Add(tab1);

            dataGrid1 = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
            dataGrid1.Columns.Add(new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = dataGrid1CheckBoxFactory } });
            dataGrid1.Columns.Add(new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = delStrategyButtonFactory } });
            dataGrid1.Columns.Add(column("帳號", "AccountName"));
            dataGrid1.Columns.Add(column("商品", "SymbolName"));
            dataGrid1.Columns.Add(column("委託內容", "ShowOrderData"));
            dataGrid1.Columns.Add(column("觸發條件", "TriggerCondition"));
            dataGrid1.Columns.Add(column("策略價格", "StrategyPrice"));
            dataGrid1.Columns.Add(column("委託口數", "OrderQty"));
            dataGrid1.Columns.Add(column("成交口數", "CumQty"));
            dataGrid1.Columns.Add(column("未成交口數", "LeaveQty"));
            dataGrid1.Columns.Add(column("備註", "Memo"));
            dataGrid1.MouseLeftButtonUp += dataGrid1_MouseLeftButtonUp;
            dataGrid1.Sorting += dataGrid1_Sorting;
            tabItem1 = new TabItem { Content = dataGrid1, Header = "條件清單" };
            tab1.Items.Add(tabItem1);

            dataGrid2 = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, IsReadOnly = true };
            dataGrid2.Columns.Add(column("帳號", "AccountName"));
            dataGrid2.Columns.Add(column("商品", "SymbolName"));
            dataGrid2.Columns.Add(column("委託內容", "OrderData"));
            dataGrid2.Columns.Add(column("觸發條件", "TriggerCondition"));
            dataGrid2.Columns.Add(column("委託口數", "OrderQty"));
            dataGrid2.Columns.Add(column("時間", "AddTime"));
            dataGrid2.Sorting += dataGrid2_Sorting;
            tabItem2 = new TabItem { Content = dataGrid2, Header = "已觸發" };
            tab1.Items.Add(tabItem2);

            tBlock26 = new TextBlock();
            tabItemWarning = new TabItem { Content = tBlock26 };
            tab1.Items.Add(tabItemWarning);

            Content = gridMain;
        }
        #endregion

        #region DoSubUnSub Function
        /// <summary>
        /// 訂閱Strategy price
        /// </summary>
        private void UpdateSymbolSubscriptions()
        {
            // Any failure in the swap is logged with "DoSubUnSub" as the caller name, and the legs
            // may then be left half updated.
            try
            {
                // Without a quote API nothing is done, not even the reset of the leg symbols and
                // cached prices.
                if (QuoteAPI != null)
                {
                    // UnSub 
                    if (!string.IsNullOrWhiteSpace(m_symbol1) && !list_strategy_symbol.Contains(m_symbol1))
                    {
                        // A symbol listed in list_strategy_symbol is never unsubscribed here. Only
                        // a symbol absent from that list loses its real-time feed.
                        SystemLogger(I4Framework.Define.LogStatus.LOG, this, "[DoSubUnSub] 取消即時訂閱 " + m_symbol1);
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol1);
                    }

                    // The prices are reset to long.MinValue so that no price of the old leg 1
                    // carries over to the new symbol.
                    m_lLastPrice1 = long.MinValue;
                    m_lBidPrice1 = long.MinValue;
                    m_lAskPrice1 = long.MinValue;

                    // The symbol is cleared first, so with no strike selected, or an item without
                    // a Tag, leg 1 stays empty and the subscribe step below skips it.
                    m_symbol1 = "";
                    if (cbStrike1.SelectedItem != null && (cbStrike1.SelectedItem as ComboBoxItem).Tag != null)
                    {
                        // A Tag that is not a string yields null through "as", which the blank
                        // check later treats like no symbol.
                        m_symbol1 = (cbStrike1.SelectedItem as ComboBoxItem).Tag as string;
                    }
                    // The buy/sell handler is rerun with null sender and args so that its logic
                    // applies to the new leg 1. It must therefore tolerate null arguments.
                    CbBuySell1_SelectionChanged(null, null);

                    // UnSub 
                    if (!string.IsNullOrWhiteSpace(m_symbol2) && !list_strategy_symbol.Contains(m_symbol2))
                    {
                        // Both legs are unsubscribed before either is subscribed. A symbol that
                        // moves from leg 2 to leg 1 is therefore unsubscribed here and subscribed
                        // again below, not left without a feed.
                        SystemLogger(I4Framework.Define.LogStatus.LOG, this, "[DoSubUnSub] 取消即時訂閱 " + m_symbol2);
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol2);
                    }

                    // Same reset as leg 1, for the same reason.
                    m_lLastPrice2 = long.MinValue;
                    m_lBidPrice2 = long.MinValue;
                    m_lAskPrice2 = long.MinValue;

                    m_symbol2 = "";
                    if (cbStrike2.SelectedItem != null && (cbStrike2.SelectedItem as ComboBoxItem).Tag != null)
                    {
                        m_symbol2 = (cbStrike2.SelectedItem as ComboBoxItem).Tag as string;
                    }
                    // Reruns the leg 2 buy/sell handler with nulls, as for leg 1.
                    CbBuySell2_SelectionChanged(null, null);

                    // Sub
                    if (!string.IsNullOrWhiteSpace(m_symbol1))
                    {
                        // For a symbol listed in list_strategy_symbol no new subscription is made;
                        // its latest prices are copied from dictPrice instead.
                        if (!list_strategy_symbol.Contains(m_symbol1))
                        {
                            SystemLogger(I4Framework.Define.LogStatus.LOG, this, "[DoSubUnSub] 即時訂閱 " + m_symbol1);
                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, m_symbol1);
                        }
                        else
                        {
                            // Errors while reading dictPrice are swallowed, which leaves the
                            // prices at long.MinValue.
                            try
                            {
                                // With no entry for the symbol, all three prices stay at
                                // long.MinValue until a quote arrives.
                                if (dictPrice.ContainsKey(m_symbol1))
                                {
                                    m_lLastPrice1 = dictPrice[m_symbol1].LastPrice;
                                    m_lBidPrice1 = dictPrice[m_symbol1].BidPrice;
                                    m_lAskPrice1 = dictPrice[m_symbol1].AskPrice;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Leg 2 follows the same subscribe-or-copy rule as leg 1.
                    if (!string.IsNullOrWhiteSpace(m_symbol2))
                    {
                        if (!list_strategy_symbol.Contains(m_symbol2))
                        {
                            SystemLogger(I4Framework.Define.LogStatus.LOG, this, "[DoSubUnSub] 即時訂閱 " + m_symbol2);
                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, m_symbol2);
                        }
                        else
                        {
                            try
                            {
                                if (dictPrice.ContainsKey(m_symbol2))
                                {
                                    m_lLastPrice2 = dictPrice[m_symbol2].LastPrice;
                                    m_lBidPrice2 = dictPrice[m_symbol2].BidPrice;
                                    m_lAskPrice2 = dictPrice[m_symbol2].AskPrice;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The caller name is passed explicitly, so the log shows "DoSubUnSub" rather than
                // this method's name.
                WriteLog(string.Format("{0}", ex), true, "DoSubUnSub");
            }
        }
        #endregion


        /// <summary>
        /// 條件交易清單
        /// </summary>
        public partial class ConditionRowData : INotifyPropertyChanged
        {
            /// <summary>
            /// Each property below compares the new value first and returns on equality, so Notify
            /// fires only on a real change. The string given to Notify must match the property name
            /// for the grid bindings to refresh.
            /// </summary>
            private bool _StartStatus = false;
            private string _AccMask = "";

            // 帳號
            private string _AccountName = "";
            // 商品名稱
            private string _SymbolName = "";
            private string _OrderData = "";

            private int _OrderQty;
            private int _CumQty;
            private int _LeaveQty;
            private string _TriggerCondition = "";

            private string _Memo = "";
            private string _NewOrder2 = "";
            private string _Section = "";
            private string _UserKey1 = "";
            private string _LoginID = "";

            private string _ReportID = "";
            private string _OrderID = "";
            private string _ItsOdSeq = "";
            private int _ExecType;

            private bool _UserStop;

            private bool _Trigger;

            private bool _ChkEnable = false;

            public Dictionary<string, int> Dict_CumQty;
            public int startTimes = 0;
            public int TriggerTimes = 0;
            private DateTime _AddTime;


            // [商品代號]
            private string _symbolID1;
            private string _symbolID2;

            // 價格種類
            private int _priceType1;
            private int _priceType2;

            // 價格條件
            private int _priceCondition;
            private string _strategyPrice;

            // Cont. IOC
            private string _ContIOCState;
            // To client order data
            private string _ShowOrderData;

            /// <summary>
            /// Gets or sets a public property by its name through reflection. An unknown name makes
            /// GetProperty return null, and the call then throws. A value of the wrong type makes
            /// SetValue throw. Value-type results come back boxed.
            /// </summary>
            public object this[string propertyName]
            {
                get
                {
                    return typeof(ConditionRowData).GetProperty(propertyName).GetValue(this, null);
                }
                set
                {
                    typeof(ConditionRowData).GetProperty(propertyName).SetValue(this, value, null);
                }
            }

            /// <summary>
            /// Always reads as an empty string, and assignments are discarded.
            /// </summary>
            public string RowTitle
            {
                get { return ""; }
                set { }
            }

            /// <summary>
            /// Shown by the checkbox column of dataGrid1 through a one-way binding.
            /// </summary>
            public bool StartStatus
            {
                get { return _StartStatus; }
                set
                {
                    if (_StartStatus == value)
                        return;

                    _StartStatus = value;
                    Notify("StartStatus");
                }
            }

            public string AccMask
            {
                get { return _AccMask; }
                set
                {
                    if (_AccMask == value)
                        return;

                    _AccMask = value;
                    Notify("AccMask");
                }
            }

            public string AccountName
            {
                get { return _AccountName; }
                set
                {
                    if (_AccountName == value)
                        return;

                    _AccountName = value;
                    Notify("AccountName");
                }
            }

            public string SymbolName
            {
                get { return _SymbolName; }
                set
                {
                    if (_SymbolName == value)
                        return;

                    _SymbolName = value;

                    Notify("SymbolName");
                }
            }

            public string OrderData
            {
                get { return _OrderData; }
                set
                {
                    if (_OrderData == value)
                        return;

                    _OrderData = value;

                    Notify("OrderData");
                }
            }

            /// <summary>
            /// The condition grid shows this text. Its space-separated words 3 and 4 are also read
            /// when a row is clicked.
            /// </summary>
            public string ShowOrderData
            {
                get { return _ShowOrderData; }
                set
                {
                    if (_ShowOrderData == value)
                        return;
                    _ShowOrderData = value;

                    Notify("ShowOrderData");
                }
            }

            public int OrderQty
            {
                get { return _OrderQty; }
                set
                {
                    if (_OrderQty == value)
                        return;
                    _OrderQty = value;
                }
            }

            public int CumQty
            {
                get { return _CumQty; }
                set
                {
                    if (_CumQty == value)
                        return;
                    _CumQty = value;
                    Notify("CumQty");
                }
            }

            public int LeaveQty
            {
                get { return _LeaveQty; }
                set
                {
                    if (_LeaveQty == value)
                        return;
                    _LeaveQty = value;
                    Notify("LeaveQty");
                }
            }

            public string TriggerCondition
            {
                get { return _TriggerCondition; }
                set
                {
                    if (_TriggerCondition == value)
                        return;
                    _TriggerCondition = value;
                    Notify("TriggerCondition");
                }
            }

            public string Memo
            {
                get { return _Memo; }
                set
                {
                    if (_Memo == value)
                        return;
                    _Memo = value;
                    Notify("Memo");
                }
            }

            /// <summary>
            /// Splits the comma-separated order text. Fields 2 and 3 become the two leg symbol IDs
            /// only when both are non-blank; otherwise both are cleared. For example "a,b,S1,S2"
            /// gives S1 and S2, while "a,b,S1" gives two empty IDs.
            /// </summary>
            public string NewOrder2
            {
                get { return _NewOrder2; }
                set
                {
                    // Even when the value does not change, null symbol IDs are turned into empty
                    // strings. Later Split calls on them then do not throw, and no notification is
                    // raised in this case.
                    if (_NewOrder2 == value)
                    {
                        if (_symbolID1 == null)
                        {
                            _symbolID1 = "";
                        }
                        if (_symbolID2 == null)
                        {
                            _symbolID2 = "";
                        }
                        return;
                    }
                    _NewOrder2 = value;

                    string[] newer = _NewOrder2.Split(',');

                    if (newer.Length > 3 && !string.IsNullOrWhiteSpace(newer[2]) && !string.IsNullOrWhiteSpace(newer[3]))
                    {
                        _symbolID1 = newer[2];
                        _symbolID2 = newer[3];
                    }
                    else
                    {
                        _symbolID1 = "";
                        _symbolID2 = "";
                    }


                    Notify("NewOrder2");
                }
            }

            public string Section
            {
                get { return _Section; }
                set
                {
                    if (_Section == value)
                        return;
                    _Section = value;
                    Notify("Section");
                }
            }
        }

        #region DataGrid1 event
        /// <summary>
        /// 委託ID欄位變更時自動輸入欄位字串
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Acts on whatever row is selected when the button is released. A release on blank
                // grid space while a row is still selected resends that row.
                if (dataGrid1.SelectedItem is ConditionRowData data)
                {
                    if (!string.IsNullOrEmpty(data.AccMask))
                    {
                        // The account selector is switched only when the row carries an account
                        // mask.
                        AccountSelector.SetAccount(data.AccMask);
                    }

                    TCoreAPI.DataObject dataObject = new TCoreAPI.DataObject();

                    // ShowOrderData needs at least five space-separated words. A shorter text
                    // throws, the exception is only logged, and no message is sent.
                    string strRight = data.ShowOrderData.Split(' ')[3];
                    string strSide = data.ShowOrderData.Split(' ')[4];

                    // Each symbol ID needs at least seven dot-separated parts, since part 5 is
                    // sent as call/put and part 6 as strike price.
                    string[] symbolSplit = data.SymbolID1.Split('.');
                    string[] symbol2Split = data.SymbolID2.Split('.');
                    string[] newOrderSplit = data.NewOrder2.Split(',');

                    // Each two-leg field joins leg 1 and leg 2 with a newline, leg 1 first.
                    dataObject.Symbol = data.SymbolID1 + "\n" + data.SymbolID2;
                    dataObject.StrikePrice = symbolSplit[6] + "\n" + symbol2Split[6];
                    dataObject.StrikePrice = symbolSplit[6] + "\n" + symbol2Split[6];
                    // NewOrder2 fields 5 and 6 give each leg's side: "1" stays "1" and any other
                    // value becomes "2". For example, "1" and "S" give "1\n2".
                    dataObject.Side = (newOrderSplit[5] == "1" ? "1" : "2") + "\n" + (newOrderSplit[6] == "1" ? "1" : "2");

                    dataObject.CallPut = symbolSplit[5] + "\n" + symbol2Split[5];
                    dataObject.Qty = data.OrderQty.ToString();
                    long price = 0;
                    // Field 4 is parsed as a long, with 0 for unparsable text, and is formatted
                    // for display with leg 1's symbol.
                    dataObject.Price = TCoreAPI.Util.ConvertToDisplay(data.SymbolID1, (long.TryParse(newOrderSplit[4], out price) ? price : 0));
                    dataObject.StrParam = m_sMyLayoutName;
                    // TriggerCondition must contain a space, since word 1 is taken as the
                    // condition. Fields 3 and 4 of ShowOrderData are the time in force and the
                    // open/close choice, under the names doChangeSymbolOPT2 reads.
                    dataObject.ObjParam = Newtonsoft.Json.JsonConvert.SerializeObject(new { strategyCondition = data.TriggerCondition.Split(' ')[1], timeInForce = strRight, positionEffect = strSide });

                    // The whole row reaches the receiver as a single message of type
                    // DOCKTRADER_CHANGESYMBOL_OPT2.
                    OnFrameworkMessageEx(this, I4Framework.Define.MessageType.DOCKTRADER_CHANGESYMBOL_OPT2, dataObject, "DockTrader_ChangeSymbolOPT2");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion


        /// <summary>
        /// 套件log機制
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCaller"></param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // The message is prefixed with the class name and the caller name, which
            // CallerMemberName fills in unless a caller passes one. A call from
            // Text_Price_TextChanged, for example, logs "[UserControl1][Text_Price_TextChanged]…".
            TWConsecutiveModule.WriteLog(string.Format("[{0}][{1}]{2}", nameof(UserControl1), strCaller, strMsg), this, bIsException);
        }

        /// <summary>
        /// 資源釋放實作
        /// </summary>
        public void Dispose()
        {
            // Each widget or worker is disposed only if it was created. The fields keep their
            // references afterwards.
            if (widget_UpdateStrategyPrice != null)
            {
                widget_UpdateStrategyPrice.Dispose();
            }

            if (widget_CheckUnSub != null)
            {
                widget_CheckUnSub.Dispose();
            }

            if (widget_ChangeSymbolOPT2 != null)
            {
                widget_ChangeSymbolOPT2.Dispose();
            }

            if (worker_LoadStrategy != null)
            {
                worker_LoadStrategy.Dispose();
            }

            if (worker_ExecutionReport != null)
            {
                worker_ExecutionReport.Dispose();
            }
        }

        /// <summary>
        /// 限定輸入數字和小數點
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern is checked against the typed characters only, not the whole box, so
                // it admits digits, '.' and '-'. Placing '-' at the start is enforced later by
                // Text_Price_TextChanged.
                Regex regex = new Regex("^[-]?[0-9]*(?:\\.[0-9]*)?$");

                if (regex.IsMatch(e.Text))
                {
                    // A second decimal point is rejected while the box already holds one.
                    if (e.Text == "." && (sender as TextBox).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                        return;
                    }

                    // Likewise only one minus sign is allowed in the box.
                    if (e.Text == "-" && (sender as TextBox).Text.Contains(e.Text))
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
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 限制小數點位數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                string textBoxText = textBox.Text;
                string tmpDecimalString = null;
                if (textBoxText.Contains('.'))
                {
                    // Only the last character is dropped, so a seventh decimal digit typed at the
                    // end is removed: "1.1234567" becomes "1.123456". For "12." the decimal part
                    // is empty and the text is kept as it is.
                    tmpDecimalString = textBoxText.Split('.')[1];
                    if (tmpDecimalString.Length > 6)
                    {
                        tmpDecimalString = tmpDecimalString.Remove(tmpDecimalString.Length - 1, 1);
                    }
                }
                string subTextBoxText = "";

                decimal result = 0;

                // Unparsable text, such as "-" alone, parses as 0, so it is neither clamped nor
                // changed.
                decimal.TryParse(textBoxText, out result);
                // The integer part is capped at 999999 while the decimals are kept: "1234567.5"
                // becomes "999999.5".
                if (result > 999999)
                {
                    subTextBoxText = string.IsNullOrEmpty(tmpDecimalString) ? "999999" : "999999." + tmpDecimalString;
                }
                else if (result < -999999)
                {
                    subTextBoxText = string.IsNullOrEmpty(tmpDecimalString) ? "-999999" : "-999999." + tmpDecimalString;
                }
                else
                {
                    // Within range, the text is rebuilt from the integer part and the trimmed
                    // decimals.
                    subTextBoxText = string.IsNullOrEmpty(tmpDecimalString) ? textBoxText : textBoxText.Split('.')[0] + "." + tmpDecimalString;
                }

                // A minus that is not in first position removes every minus: "12-3" becomes "123".
                // This result replaces the text built above, including its decimal trimming.
                if (textBoxText.Contains('-') && textBoxText.IndexOf('-') > 0)
                {
                    textBoxText = textBoxText.Replace("-", "");
                    subTextBoxText = textBoxText;
                }

                if (!string.IsNullOrEmpty(subTextBoxText))
                {
                    // A leading point gets a zero: ".5" becomes "0.5", and "-.5" becomes "-0.5"
                    // below.
                    if (subTextBoxText.StartsWith("."))
                    {
                        subTextBoxText = "0" + subTextBoxText;
                    }
                    if (subTextBoxText.StartsWith("-."))
                    {
                        subTextBoxText = subTextBoxText.Replace("-.", "-0.");
                    }
                    // Assigning Text raises TextChanged again. That pass rebuilds the same string,
                    // so the assignment then makes no further change and the handler does not
                    // recurse.
                    textBox.Text = subTextBoxText;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 限制 price 不可輸入空白
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A space key press is cancelled before it can reach the price text.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 限制 Qty 只能輸入數字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only main-row digits, keypad digits, Delete, Backspace, Tab, Enter and the left and
            // right arrows pass. Every other key, Ctrl included, is cancelled.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Enter && e.Key != Key.Left && e.Key != Key.Right)
            {
                e.Handled = true;
                return;
            }
        }


        /// <summary>
        /// DataGrid1 排序功能(三段排序功能：升>降>無)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid1_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // Headerless columns, such as the checkbox and delete-button columns, are left to
                // the grid's default handling.
                if (e.Column.Header != null && !string.IsNullOrEmpty(e.Column.Header.ToString()))
                {
                    // Handling the event stops the DataGrid's built-in sort, so only the custom
                    // cycle applies.
                    e.Handled = true;
                    // Clicking a different header restarts the count for that header.
                    if (m_strSortGrid1Header == null || !m_strSortGrid1Header.Equals(e.Column.Header.ToString()))
                    {
                        m_strSortGrid1Header = e.Column.Header.ToString();
                        m_intSortGrid1Count = 0;
                    }

                    // Counts clicks on one header: 1 sorts ascending and 2 descending. On 3 the
                    // sort is cleared and the count returns to 0, so the fourth click sorts
                    // ascending again.
                    m_intSortGrid1Count++;

                    if (m_intSortGrid1Count == 3)
                    {
                        m_intSortGrid1Count = 0;
                        ClearGrid1Sort(sender, e.Column);
                    }
                    else
                    {
                        SmartGrid1Sort(sender, e.Column);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Grid1 智能自訂排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataGridColumn"></param>
        private void SmartGrid1Sort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                // An ascending column flips to descending, and any other state, unsorted or
                // descending, becomes ascending.
                ListSortDirection sortDirection =
                    (dataGridColumn.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                dataGridColumn.SortDirection = sortDirection;
                DataGrid dataGridView = sender as DataGrid;
                // The cast needs ItemsSource to give a ListCollectionView as its default view, as
                // an ObservableCollection does; otherwise it throws and is logged.
                m_listGrid1CollectionView =
                    (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridView.ItemsSource);
                // CustomSort overrides any SortDescriptions on the view, and SmartSorter compares
                // by the column's SortMemberPath.
                m_listGrid1CollectionView.CustomSort =
                    new SmartSorter(sortDirection, dataGridColumn.SortMemberPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 清除 Grid1 智能自訂排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataGridColumn"></param>
        private void ClearGrid1Sort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                dataGridColumn.SortDirection = null;
                DataGrid dataGridView = sender as DataGrid;
                m_listGrid1CollectionView =
                    (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridView.ItemsSource);
                // Removing CustomSort shows the rows in their source order again.
                m_listGrid1CollectionView.CustomSort = null;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// DataGrid2 排序功能(三段排序功能：升>降>無)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid2_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            try
            {
                // Uses the same three-click cycle as dataGrid1, with its own header and counter
                // fields.
                if (e.Column.Header != null && !string.IsNullOrEmpty(e.Column.Header.ToString()))
                {
                    e.Handled = true;
                    if (m_strSortGrid2Header == null || !m_strSortGrid2Header.Equals(e.Column.Header.ToString()))
                    {
                        m_strSortGrid2Header = e.Column.Header.ToString();
                        m_intSortGrid2Count = 0;
                    }

                    m_intSortGrid2Count++;

                    if (m_intSortGrid2Count == 3)
                    {
                        m_intSortGrid2Count = 0;
                        ClearGrid2Sort(sender, e.Column);
                    }
                    else
                    {
                        SmartGrid2Sort(sender, e.Column);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Grid2 智能自訂排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataGridColumn"></param>
        private void SmartGrid2Sort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                ListSortDirection sortDirection =
                    (dataGridColumn.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                dataGridColumn.SortDirection = sortDirection;
                DataGrid dataGridView = sender as DataGrid;
                m_listGrid2CollectionView =
                    (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridView.ItemsSource);
                // The same SmartSorter is applied, to the view of the triggered grid.
                m_listGrid2CollectionView.CustomSort =
                    new SmartSorter(sortDirection, dataGridColumn.SortMemberPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 清除 Grid2 智能自訂排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataGridColumn"></param>
        private void ClearGrid2Sort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                dataGridColumn.SortDirection = null;
                DataGrid dataGridView = sender as DataGrid;
                m_listGrid2CollectionView =
                    (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridView.ItemsSource);
                // Clears the triggered grid's custom sort and returns it to source order.
                m_listGrid2CollectionView.CustomSort = null;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        /// <summary>
        /// 欄寬調整
        /// </summary>
        /// <param name="state"></param>
        public void doColumnSizeChange(object state)
        {
            // The state argument is unused. The 500 ms sleep blocks the calling thread.
            try
            {
                Thread.Sleep(500);

                // Collapses a burst of queued column-size changes into one save. For example, five
                // entries queued before the wait ends lead to one SaveColumnSetting call.
                if (WidgetColumnSizeChangeQueue.Count > 0)
                {                    
                    string tmpMenu;
                    // The entries are only drained and never read; their count matters only
                    // through the check above.
                    while (WidgetColumnSizeChangeQueue.TryDequeue(out tmpMenu)) { }                    
                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }                      
        }
    }
}
