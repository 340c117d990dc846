/*
 * Lets the user pick a trading symbol in one of two ways: by walking a chain of classification
 * combo boxes built from QuoteAPI.GetSymbolClassifications, or by typing a keyword that
 * TCoreAPI.Quote.SymbolLookup resolves. The quote API is created and logged in on a background
 * thread, and its classification-update event rebuilds the root combo box on the dispatcher. Each
 * selection change removes the lower boxes and builds the next level. Leaf symbols land in
 * symbol_db when browsing or symbol_dbQS when searching, and some option classifications switch to
 * a strike-price grid backed by the static priceDatas collection. Confirming fills m_symbol,
 * m_symbolName, m_month and isOK, then hides the window.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.ViewModel;
using ProductSelector2.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace ProductSelector2
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rows produced by the keyword quick search in AddQuickSearch, with columns RowTitle, ID,
        /// NAME, SYMBOL and MONTH. symbolList shows this table while rbtn1 is checked and m_bIsdb
        /// is false.
        /// </summary>
        DataTable symbol_dbQS;
        /// <summary>
        /// Rows for the classification chosen in the combo cascade, filled by SetClassify,
        /// SetClassify6 and UseGridView. It has the same five columns as symbol_dbQS and is the
        /// list shown while m_bIsdb is true.
        /// </summary>
        DataTable symbol_db;
        /// <summary>
        /// The caller reads this result once the window is hidden. In the option-grid path it holds
        /// several full symbols joined by '|'. The list-filling methods also read its previous
        /// value to preselect a matching row, and then blank it.
        /// </summary>
        public string m_symbol = "";
        public string m_symbolName = "";
        /// <summary>
        /// Comma-separated top-level classification codes that drive the root combo box. On first
        /// load, the value the caller set is also copied into the filter-out list before any
        /// fallback fills it.
        /// </summary>
        public string m_classify = "";
        /// <summary>
        /// Prefix made of the first four dot-separated parts of the first Call symbol in a month,
        /// plus a trailing dot. btn_OK_Click prepends it to each grid selection to rebuild a full
        /// symbol.
        /// </summary>
        private string symbolfistname = "";
        /// <summary>
        /// Holds the symbol prefix for months whose names contain "W1" or "W2". Entries are added
        /// in GetChildItem and read in btn_OK_Click when a chosen grid symbol carries one of those
        /// tags.
        /// </summary>
        Dictionary<string, string> symbolfistnamedictionary = new Dictionary<string, string>();
        public string m_exchange = "";
        public string u_exchange = "";
        public string m_symbolKind = "";
        public string u_symbolKind = "";
        public string m_month = "";
        public string u_month = "";
        /// <summary>
        /// Created on the constructor's background thread. Every classification query and symbol
        /// lookup in this window goes through this instance, so those calls need it to exist and be
        /// ready.
        /// </summary>
        private GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Widest measured text width seen so far. It sets columnSymbol.Width and is reset to zero
        /// at the start of each width pass.
        /// </summary>
        double maxLength = 0;
        /// <summary>
        /// m_classify split on commas. An empty m_classify yields a single empty element, which
        /// UpdateClassifyComboBox treats as "nothing to show".
        /// </summary>
        string[] classifyAry;
        public int m_dlgType = 0;//0:只能選查詢中的分類表 1:選擇結果將做為分類表查詢選項
        /// <summary>
        /// Set to true only in btn_OK_Click, and only when symbolList has a selected row. Closing
        /// through btn_Exit_Click leaves it unchanged.
        /// </summary>
        public bool isOK = false;
        /// <summary>
        /// Raised by a double-click and consumed by the next mouse-up, which confirms the selection
        /// as if OK were pressed.
        /// </summary>
        public bool isDoubleClick = false;
        /// <summary>
        /// Selected index at each level of the combo cascade, captured before the root is rebuilt.
        /// Index 0 belongs to the root and index n to the box whose nLevel is n, so a rebuild can
        /// restore the previous path where the indexes still fit.
        /// </summary>
        List<int> listSel = new List<int>();
        /// <summary>
        /// -1 while the add-type panel is hidden, 0 when the new-tab radio is chosen, 1 when the
        /// new-window radio is chosen.
        /// </summary>
        public int m_addType = -1;
        /// <summary>
        /// The root combo box currently in spChoose. UpdateClassifyComboBox reads its selections
        /// into listSel before replacing it.
        /// </summary>
        MyComboBoxRoot cbo_Root = null;
        /// <summary>
        /// True when the last combo item chosen had the ID "HOT". btn_OK_Click then swaps the month
        /// suffix of the list symbol for "HOT".
        /// </summary>
        private bool isHotMonth;

        public UserControlViewModel ViewModel;

        //股票下單選項
        public bool m_showAddType;
        /// <summary>
        /// Replaced by a fresh instance in GetChildItem and filled from the month list. It is bound
        /// as DataContext of the call and put grids, supplies their column visibilities, and is
        /// passed to PriceData.GetChooseSymbol when OK is pressed.
        /// </summary>
        GridData GD = new GridData();

        //排除市場分類
        private string sFilterOut = "";
        /// <summary>
        /// Second-level classification IDs to hide from the root combo box. It is built from the
        /// caller-set m_classify, so an empty value gives a list holding one empty string, which
        /// drops only entries with an empty ID.
        /// </summary>
        private List<string> listFilterOut = new List<string>();
        /// <summary>
        /// When not blank, the root combo box keeps only second-level entries whose ID equals this
        /// value. Entries without a comma pass the first check but are still dropped because they
        /// have no name.
        /// </summary>
        public string m_classifySecond = "";

        /// <summary>
        /// 期權
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<PriceData> priceDatas = new System.Collections.ObjectModel.ObservableCollection<PriceData>();
        /// <summary>
        /// 期權行使價與期貨契約
        /// </summary>
        public static Dictionary<string, string> strikePrice_security_map = new Dictionary<string, string>();

        /// <summary>
        /// Largest count of digits after the decimal point among the strikes of the current option
        /// chain. For example, strikes "100.5" and "100.25" give 2. It is reset to 0 each time
        /// GetChildItem starts a new chain.
        /// </summary>
        public static int digit_len = 0;
        /// <summary>
        /// Last non-empty SetPRIADJ suffix found while building the option chain. It is appended to
        /// strike keys there and moved between symbol parts in btn_OK_Click.
        /// </summary>
        public static string m_SetPRIADJ = "";

        /// <summary>
        /// ShowAddType controls whether the new-tab/new-window choice is offered. The second
        /// argument becomes m_classifySecond, which narrows the root combo box to one second-level
        /// entry.
        /// </summary>
        public MainWindow(bool ShowAddType = false,string m_classfySecond = "")
        {
            InitializeComponent();
            this.m_classifySecond = m_classfySecond;
            this.Loaded += MainWindow_Loaded;


            // The view model gets a back reference to this window and objectType 2 before anything
            // binds to it through DataContext.
            this.ViewModel = new UserControlViewModel();
            this.DataContext = this.ViewModel;
            this.ViewModel.parent = this;
            this.ViewModel.objectType = 2;


            // The dark window style is applied only when the application property
            // "AppExtendedResources" equals "Dark". Any other value keeps the default style.
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            m_showAddType = ShowAddType;

            // m_addType follows the panel: 0 (new tab preselected) when the choice is shown, -1
            // when it is hidden. The radio handlers update it later.
            if (m_showAddType)
            {
                stackPanel_addType.Visibility = System.Windows.Visibility.Visible;
                m_addType = 0;
                radioBtn_newTab.IsChecked = true;
            }
            else {
                stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                m_addType = -1;
                radioBtn_newTab.IsChecked = true;
            }
            radioBtn_newTab.Click += RadioBtn_newTab_Click;
            radioBtn_newWin.Click += RadioBtn_newWin_Click;
            // The quote API is built, logged in and waited on away from the UI thread. The
            // progress dialog's work item polls readiness before tables and grids are set up.
            if (QuoteAPI == null)
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    QuoteAPI = new GarviRex.LormeLinAPIEx();
                    // The handler is attached before LoginFinish, so a classification update
                    // raised once login completes reaches UpdateClassifyComboBox.
                    QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                    QuoteAPI.LoginFinish();
                    TCoreAPI.Util.ShowProgress("產品選擇", "Loading About 45M data...", 1.0, new DoWork(() =>
                    {
                        // Polls every 100 ms with no upper bound. Nothing below runs until the
                        // quote API reports ready.
                        while (!QuoteAPI.IsQuoteReady)
                        {

                            System.Threading.Thread.Sleep(100);

                        }
                        // Classifications are initialised against this API instance before any
                        // GetSymbolClassifications query in the combo handlers can return data.
                        TCoreAPI.Quote.ClassificationInit(QuoteAPI, TCoreAPI.Globals.CLASSIFY_STRING);
                        TCoreAPI.Util.InstrumentInfo jj = TCoreAPI.Util.GetInstrumentInfo("JJ");

                        maxLength = 0;

                        // The same empty, read-only tables are built here as in MainWindow_Loaded,
                        // and symbolList and the three grids are rebound to them once the quote
                        // feed is ready.
                        symbol_dbQS = new DataTable("SYMBOLDATA");
                        symbol_dbQS.Columns.Add("RowTitle", typeof(string));
                        symbol_dbQS.Columns.Add("ID", typeof(string));
                        symbol_dbQS.Columns.Add("NAME", typeof(string));
                        symbol_dbQS.Columns.Add("SYMBOL", typeof(string));
                        symbol_dbQS.Columns.Add("MONTH", typeof(string));
                        symbol_dbQS.DefaultView.AllowDelete = false;
                        symbol_dbQS.DefaultView.AllowEdit = false;
                        symbol_dbQS.DefaultView.AllowNew = false;
                        symbol_dbQS.DefaultView.ApplyDefaultSort = false;


                        symbol_db = new DataTable("SYMBOLDATA");
                        symbol_db.Columns.Add("RowTitle", typeof(string));
                        symbol_db.Columns.Add("ID", typeof(string));
                        symbol_db.Columns.Add("NAME", typeof(string));
                        symbol_db.Columns.Add("SYMBOL", typeof(string));
                        symbol_db.Columns.Add("MONTH", typeof(string));
                        symbol_db.DefaultView.AllowDelete = false;
                        symbol_db.DefaultView.AllowEdit = false;
                        symbol_db.DefaultView.AllowNew = false;
                        symbol_db.DefaultView.ApplyDefaultSort = false;

                        symbolList.ItemsSource = symbol_db.DefaultView;
                        m_bIsdb = true;
                        dataGrid_call.DataContext = GD;
                        dataGrid_put.DataContext = GD;
                        dataGrid_call.ItemsSource = MainWindow.priceDatas;
                        dataGrid_put.ItemsSource = MainWindow.priceDatas;
                        dataGrid_price.ItemsSource = MainWindow.priceDatas;
                    }));
                    // Splits whatever m_classify holds when the worker reaches this point. By then
                    // MainWindow_Loaded may already have filled it from the stored settings.
                    classifyAry = m_classify.Split(',');

                })).Start();
            }
        }


        /// <summary>
        /// Both radio handlers share this logic: they read both buttons after the click and store 0
        /// for new tab or 1 for new window, so the result does not depend on which button raised
        /// the event.
        /// </summary>
        private void RadioBtn_newWin_Click(object sender, RoutedEventArgs e)
        {
            if (radioBtn_newTab.IsChecked == true)
            {
                m_addType = 0;
            }
            else if (radioBtn_newWin.IsChecked == true)
            {
                m_addType = 1;
            }
        }

        private void RadioBtn_newTab_Click(object sender, RoutedEventArgs e)
        {
            if (radioBtn_newTab.IsChecked == true)
            {
                m_addType = 0;
            }
            else if (radioBtn_newWin.IsChecked == true)
            {
                m_addType = 1;
            }
        }

        /// <summary>
        /// Centres this window on its owner at ContextIdle priority, after layout has had a chance
        /// to set ActualWidth. Before layout it falls back to a 300×300 box. For example, an owner
        /// at Left 100 with Width 800 gives Left = 400 + 100 - 150 = 350. Errors are logged, not
        /// thrown.
        /// </summary>
        private void ResetWindowPoisition()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (this.Owner != null)
                    {

                        Window owner = this.Owner;
                        if (this.ActualWidth <= 0.1)
                        {
                            this.Left = owner.Width / 2 + owner.Left - 150;
                            this.Top = owner.Height / 2 + owner.Top - 150;
                        }
                        else
                        {
                            this.Left = owner.Width / 2 + owner.Left - this.ActualWidth / 2;
                            this.Top = owner.Height / 2 + owner.Top - this.ActualHeight / 2;
                        }

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Guards MainWindow_Loaded so the setup runs only on the first Loaded event. A window can
        /// raise Loaded again when it is re-shown or re-parented.
        /// </summary>
        bool IsInited = false;
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {

            if (!IsInited)
            {
                IsInited = true;
                // The filter-out list is taken from m_classify before the fallbacks below fill it.
                // For example, a caller value "A,B" hides second-level IDs "A" and "B", while an
                // empty value gives [""].
                sFilterOut = m_classify;
                listFilterOut = sFilterOut.Split(',').ToList();
                NewGrid.PreviewMouseWheel += NewGrid_MouseWheel;

                // Classification source, in order: the caller-set value, then the permanent
                // "TechTradeClassify" data, then the common property of the same name.
                if (m_classify == "")
                {
                    m_classify = I4Framework.Func.GetAppGlobalPermanentData("TechTradeClassify", "", false).ToString();
                }
                if (m_classify == "")
                {
                    m_classify = I4Framework.Func.GetAppCommonProperty("TechTradeClassify", "").ToString();
                }
                Func.SystemLogger(LogStatus.訊息, this, "ProductSelector2 Classify:" + m_classify);
                classifyAry = m_classify.Split(',');

                // Both tables get five string columns and a read-only default view. btn_OK_Click
                // indexes Rows by symbolList.SelectedIndex, which relies on the view keeping table
                // order without sorting.
                symbol_dbQS = new DataTable("SYMBOLDATA");
                symbol_dbQS.Columns.Add("RowTitle", typeof(string));
                symbol_dbQS.Columns.Add("ID", typeof(string));
                symbol_dbQS.Columns.Add("NAME", typeof(string));
                symbol_dbQS.Columns.Add("SYMBOL", typeof(string));
                symbol_dbQS.Columns.Add("MONTH", typeof(string));
                symbol_dbQS.DefaultView.AllowDelete = false;
                symbol_dbQS.DefaultView.AllowEdit = false;
                symbol_dbQS.DefaultView.AllowNew = false;
                symbol_dbQS.DefaultView.ApplyDefaultSort = false;


                symbol_db = new DataTable("SYMBOLDATA");
                symbol_db.Columns.Add("RowTitle", typeof(string));
                symbol_db.Columns.Add("ID", typeof(string));
                symbol_db.Columns.Add("NAME", typeof(string));
                symbol_db.Columns.Add("SYMBOL", typeof(string));
                symbol_db.Columns.Add("MONTH", typeof(string));
                symbol_db.DefaultView.AllowDelete = false;
                symbol_db.DefaultView.AllowEdit = false;
                symbol_db.DefaultView.AllowNew = false;
                symbol_db.DefaultView.ApplyDefaultSort = false;

                // Browsing mode starts active. symbolList shows symbol_db, and m_bIsdb tells
                // ChangeColumnWidth which table to measure.
                symbolList.ItemsSource = symbol_db.DefaultView;
                m_bIsdb = true;

                // The call and put grids share one static priceDatas collection, which
                // dataGrid_price also shows. All three must be rebound whenever GetChildItem
                // replaces that collection.
                dataGrid_call.DataContext = GD;
                dataGrid_put.DataContext = GD;
                dataGrid_call.ItemsSource = MainWindow.priceDatas;
                dataGrid_put.ItemsSource = MainWindow.priceDatas;
                dataGrid_price.ItemsSource = MainWindow.priceDatas;
            }
        }



        private void NewGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
          
        }

        #region 附加元件
        //選擇商品則顯示的部分
        public void setCustControl(System.Windows.Controls.UserControl uc)
        {
            this.custGrid.Children.Clear();
            this.custGrid.Children.Add(uc);
        }
        #endregion



        /// <summary>
        /// Only the left button starts DragMove, which lets the title area move the window.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }


        /// <summary>
        /// Wires the template's PART_Close button to hide the window and PART_Title to dragging.
        /// Each part is optional, and a template without it simply skips that wiring.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            var PART_Close = this.Template.FindName("PART_Close", this) as Button;

            var PART_Title = this.Template.FindName("PART_Title", this) as Grid;

            if (PART_Close != null)
            {
                PART_Close.Click += btn_Exit_Click;
            }

            if (PART_Title != null)
            {
                PART_Title.MouseDown += Window_MouseDown;
            }
        }
        /// <summary>
        /// A double-click only sets a flag. The confirmation happens on the following mouse-up, so
        /// the button is released before the window hides.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            isDoubleClick = true;
        }
        protected void HandleUpClick(object sender, MouseButtonEventArgs e)
        {
            // The flag is cleared after confirming, so a later single click's mouse-up does not
            // confirm again.
            if (isDoubleClick)
            {
                btn_OK_Click(null, null);
                isDoubleClick = false;
            }
        }
        /// <summary>
        /// Builds the result from the grid when NewGrid is visible, otherwise from the selected
        /// list row. Nothing happens unless symbolList has a selection, even in grid mode.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            this.m_symbol = "";
            if (symbolList.SelectedIndex != -1)
            {
                if (NewGrid.Visibility == Visibility.Visible)
                {
                    // Each chosen cell string is prefixed back into a full symbol. Prefix
                    // "A.B.C.D." plus chosen "E.F.G" gives parts [A,B,C,D,E,F,G], where part 6 (G)
                    // is the strike and part 3 (D) the contract.
                    foreach (PriceData pd in priceDatas)
                    {
                        foreach (string s1 in pd.GetChooseSymbol(GD))
                        {
                            string firstname = this.symbolfistname;
                            string lastname = s1;
                            // Only the text before the first dot is tested for W1 or W2. A match
                            // swaps in that month's stored prefix and strips the tag from the
                            // chosen string.
                            if (s1.Substring(0, s1.IndexOf('.')).Contains("W1"))
                            {
                                firstname = this.symbolfistnamedictionary["W1"];
                                lastname = s1.Replace("W1", "");
                            }
                            else
                                if (s1.Substring(0, s1.IndexOf('.')).Contains("W2"))
                            {
                                firstname = this.symbolfistnamedictionary["W2"];
                                lastname = s1.Replace("W2", "");
                            }
                            string symbol = firstname + lastname;


                            string[] s11 = symbol.Split('.');
                            string alternative1 = s11[6];
                            string alternative2 = s11[3];
                            // A strike with a decimal point splits into two parts, so parts 6 and
                            // 7 are rejoined. For example, "...G.125.5" gives the strike "125.5".
                            if (s11.Length >= 8)
                            {
                                alternative1 = s11[6] + "." + s11[7];
                            }
                            // Moves the SetPRIADJ suffix from the strike part onto the contract
                            // part. With suffix "X", strike "100X" and contract "D" become "100"
                            // and "DX". A strike without the suffix instead has it stripped from
                            // the contract. The symbol is then reassembled from seven parts.
                            if (m_SetPRIADJ != "")
                            {
                                if (alternative1.EndsWith(m_SetPRIADJ))
                                {
                                    alternative1 = alternative1.Replace(m_SetPRIADJ, "");
                                    if (!alternative2.EndsWith(m_SetPRIADJ))
                                    {
                                        alternative2 += m_SetPRIADJ;
                                    }
                                }
                                else
                                {
                                    alternative2 = alternative2.Replace(m_SetPRIADJ, "");
                                }
                                symbol = s11[0] + "." + s11[1] + "." + s11[2] + "." + alternative2 + "." + s11[4] + "." + s11[5] + "." + alternative1;

                            }

                            // Multiple grid selections are accumulated into m_symbol separated by
                            // '|'.
                            if (m_symbol != "")
                                m_symbol += "|";
                            m_symbol += symbol;

                        }
                    }
                }
                else
                {
                    // In search mode the row comes from symbol_dbQS; in browsing mode it comes
                    // from symbol_db. SelectedIndex is used directly as the row index.
                    if (rbtn1.IsChecked == true)
                    {
                        m_symbol = symbol_dbQS.Rows[symbolList.SelectedIndex]["ID"].ToString();
                        m_symbolName = symbol_dbQS.Rows[symbolList.SelectedIndex]["SYMBOL"].ToString();
                        m_month = symbol_dbQS.Rows[symbolList.SelectedIndex]["MONTH"].ToString();
                    }
                    else
                    {
                        m_symbol = symbol_db.Rows[symbolList.SelectedIndex]["ID"].ToString();
                        m_symbolName = symbol_db.Rows[symbolList.SelectedIndex]["SYMBOL"].ToString();
                        m_month = symbol_db.Rows[symbolList.SelectedIndex]["MONTH"].ToString();
                        // A "HOT" choice keeps everything except the last six characters and
                        // appends "HOT". For example, "TC.F.A.B.123456" becomes "TC.F.A.B.HOT".
                        if (isHotMonth)
                            m_symbol = m_symbol.Substring(0, m_symbol.Length - 6) + "HOT";
                    }
                }
                isOK = true;
                // The window is hidden rather than closed, so the caller can still read m_symbol,
                // m_symbolName, m_month and isOK afterwards.
                this.Visibility = System.Windows.Visibility.Hidden;
            }
    
        }


        /// <summary>
        /// Hides without touching the result fields, so isOK keeps its previous value.
        /// </summary>
        private void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Raised by the quote API, possibly off the UI thread. The rebuild is queued on the
        /// dispatcher, and UpdateClassifyComboBox queues its own work again.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(LogStatus.訊息, this, "ProductSelector2-OnSymbolClassificationsUpdate");

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                UpdateClassifyComboBox();
            }));

        }
        /// <summary>
        /// Combo-box tables use a TYPE column in place of SYMBOL and MONTH. Rows are only ever
        /// filled with RowTitle, ID and NAME, and NAME is the display member.
        /// </summary>
        System.Data.DataTable CreatDataTable(string sname)
        {
            var dt = new DataTable(sname);
            dt.Columns.Add("RowTitle", typeof(string));
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("NAME", typeof(string));
            dt.Columns.Add("TYPE", typeof(string));
            dt.DefaultView.AllowDelete = false;
            dt.DefaultView.AllowEdit = false;
            dt.DefaultView.AllowNew = false;
            dt.DefaultView.ApplyDefaultSort = false;

            return dt;
        }
        /// <summary>
        /// Walks down the chain of sub-level boxes, appending each selected index. It stops at the
        /// first missing box or one with no selection, so listSel ends up holding a contiguous path
        /// from the root.
        /// </summary>
        private void AddComboSelectIndex(MyComboBox myComboBox, List<int> listSel)
        {
            if (myComboBox != null && myComboBox.SelectedIndex >= 0)
            {
                listSel.Add(myComboBox.SelectedIndex);
                AddComboSelectIndex(myComboBox.cbo_SubLevels, listSel);
            }
        }

        /// <summary>
        /// Rebuilds the root combo box from classifyAry and tries to restore the previous root
        /// selection. Setting SelectedIndex fires cbo_Levels_SelectionChanged_Root, which rebuilds
        /// the lower levels from there.
        /// </summary>
        void UpdateClassifyComboBox()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // Returns when there is nothing to list. Splitting an empty string yields one
                    // blank element, so a classifyAry of [""] counts as empty.
                    if (classifyAry.Length < 1 || classifyAry.Length == 1 && string.IsNullOrWhiteSpace(classifyAry[0]))
                    {
                        return;
                    }
                    // The old path is captured before cbo_Root is replaced, since the replacement
                    // starts with no selection.
                    listSel.Clear();
                    if (cbo_Root != null)
                        if (cbo_Root != null && cbo_Root.SelectedIndex >= 0)
                        {
                            listSel.Add(cbo_Root.SelectedIndex);
                            AddComboSelectIndex(cbo_Root.cbo_SubLevels, listSel);
                        }

                    MyComboBoxRoot cbo_Levels = new MyComboBoxRoot();

                    cbo_Levels.Style = Func.GetResource("MyComboBoxStyle", null) as Style;
                    cbo_Levels.Background = Brushes.Red;
                    cbo_Root = cbo_Levels;
                    cbo_Levels.listLevels = new List<MyLevel>();
                    cbo_Levels.dtLevels = CreatDataTable("IceCream");
                    cbo_Levels.DisplayMemberPath = "NAME";
                    cbo_Levels.SelectedValuePath = "ID";

                    for (int i = 0; i < classifyAry.Length; i++)
                    {
                        string strClassify = classifyAry[i];
                        // Under FUTURES, any entry also returned for "STF" is removed from the
                        // FUTURES list and re-added after it, tagged with level-1 ID "STF". For
                        // example, FUTURES "a|b|c" and STF "b" give rows a, c, then b under STF.
                        if (strClassify.Equals("FUTURES"))
                        {
                            List<string> strList = QuoteAPI.GetSymbolClassifications(strClassify, "", "", "", "").Split('|').ToList();
                            List<string> strList2 = QuoteAPI.GetSymbolClassifications("STF", "", "", "", "").Split('|').ToList(); //Global STIR Index FUT
                            foreach(string sp in strList2)
                            {
                                
                                if(strList.Contains(sp))
                                {
                                    strList.Remove(sp);
                                }
                            }
                            foreach (string strTemp in strList)
                            {
                                string[] s1 = strTemp.Split(',');
                                // An entry is kept only if it has an ID and a name, its ID is not
                                // in listFilterOut, and either no second-level restriction is set
                                // or its ID matches m_classifySecond.
                                if (string.IsNullOrWhiteSpace(m_classifySecond)  || s1.Length <= 1 || s1[0] == m_classifySecond )
                                {
                                    if (s1.Length > 1 && !listFilterOut.Contains(s1[0]))
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        var list = new MyLevel();
                                        list.strLevel1ID = strClassify;
                                        list.strLevel1Name = strClassify;
                                        list.strLevel2ID = id;
                                        list.strLevel2Name = name;
                                        cbo_Levels.listLevels.Add(list);
                                        // The new row's index is the row count before the add, and
                                        // listLevels gets one entry per row. That lets the root
                                        // handler map SelectedIndex straight to listLevels.
                                        int cnt = cbo_Levels.dtLevels.Rows.Count;
                                        cbo_Levels.dtLevels.Rows.Add("");
                                        cbo_Levels.dtLevels.Rows[cnt]["RowTitle"] = "";
                                        cbo_Levels.dtLevels.Rows[cnt]["ID"] = id;
                                        cbo_Levels.dtLevels.Rows[cnt]["NAME"] = name;
                                    }
                                }
                            }
                            foreach (string strTemp in strList2)
                            {
                                string[] s1 = strTemp.Split(',');
                                if (string.IsNullOrWhiteSpace(m_classifySecond) || s1.Length <= 1 || s1[0] == m_classifySecond)
                                {
                                    if (s1.Length > 1 && !listFilterOut.Contains(s1[0]))
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        var list = new MyLevel();
                                        list.strLevel1ID = "STF";
                                        list.strLevel1Name = "STF";
                                        list.strLevel2ID = id;
                                        list.strLevel2Name = name;
                                        cbo_Levels.listLevels.Add(list);
                                        int cnt = cbo_Levels.dtLevels.Rows.Count;
                                        cbo_Levels.dtLevels.Rows.Add("");
                                        cbo_Levels.dtLevels.Rows[cnt]["RowTitle"] = "";
                                        cbo_Levels.dtLevels.Rows[cnt]["ID"] = id;
                                        cbo_Levels.dtLevels.Rows[cnt]["NAME"] = name;
                                    }
                                }
                            }
                        }
                        else
                        {
                            List<string> strList = QuoteAPI.GetSymbolClassifications(strClassify, "", "", "", "").Split('|').ToList();

                            foreach (string strTemp in strList)
                            {
                                string[] s1 = strTemp.Split(',');
                                if (string.IsNullOrWhiteSpace(m_classifySecond) || s1.Length <= 1 || s1[0] == m_classifySecond)
                                {
                                    if (s1.Length > 1 && !listFilterOut.Contains(s1[0]))
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        var list = new MyLevel();
                                        list.strLevel1ID = strClassify;
                                        list.strLevel1Name = strClassify;
                                        list.strLevel2ID = id;
                                        list.strLevel2Name = name;
                                        cbo_Levels.listLevels.Add(list);
                                        int cnt = cbo_Levels.dtLevels.Rows.Count;
                                        cbo_Levels.dtLevels.Rows.Add("");
                                        cbo_Levels.dtLevels.Rows[cnt]["RowTitle"] = "";
                                        cbo_Levels.dtLevels.Rows[cnt]["ID"] = id;
                                        cbo_Levels.dtLevels.Rows[cnt]["NAME"] = name;
                                    }
                                }
                            }
                        }

                    }
                    // Removing every child drops the old root and all its sub-level boxes before
                    // the new root is added.
                    spChoose.Children.Clear();
                    System.Data.DataView dataView = cbo_Levels.dtLevels.DefaultView;

                    cbo_Levels.ItemsSource = dataView;
                    // The handler is attached before SelectedIndex is set below, so the initial
                    // selection builds the level beneath the root.
                    cbo_Levels.SelectionChanged += cbo_Levels_SelectionChanged_Root;
                    spChoose.Children.Add(cbo_Levels);

                    // Restores the previous root index when it still fits the new rows, otherwise
                    // selects the first row. With no rows nothing is selected and no lower levels
                    // appear.
                    if (cbo_Levels.dtLevels.Rows.Count > 0)
                        if (listSel.Count > 0 && listSel[0] >= 0 && listSel[0] < cbo_Levels.dtLevels.Rows.Count)
                        {
                            cbo_Levels.SelectedIndex = listSel[0];
                        }
                        else
                        {
                            cbo_Levels.SelectedIndex = 0;
                        }
                }
                catch(Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Switches symbolList to the quick-search table and re-measures the column from that
        /// table.
        /// </summary>
        private void Rbtn1_Click(object sender, RoutedEventArgs e)
        {
            symbolList.ItemsSource = symbol_dbQS.DefaultView;
            m_bIsdb = false;
            ChangeColumnWidth();
        }

        /// <summary>
        /// Switches symbolList back to the browsing table and re-measures the column from that
        /// table.
        /// </summary>
        private void Rbtn2_Click(object sender, RoutedEventArgs e)
        {
            symbolList.ItemsSource = symbol_db.DefaultView;
            m_bIsdb = true;
            ChangeColumnWidth();
        }
        /// <summary>
        /// Runs SymbolLookup on a worker thread. Lookups run one after another in the order they
        /// are started, so the clearing lookup queues its rows before any appending lookup does.
        /// </summary>
        private void AddQuickSearch(string strKeyword, bool needClear)
        {
            Func.SystemLogger(LogStatus.訊息, this, "[AddQuickSearch] 1 strKeyword=" + strKeyword);
            // The lock means even a lookup scheduled outside this chain cannot run alongside
            // another on the shared quote API.
            m_taskQuickSearch = m_taskQuickSearch.ContinueWith(task =>
            {
                lock (lockObject)
                {
                    try
                    {
                        Func.SystemLogger(LogStatus.訊息, this, "[AddQuickSearch] 2 strKeyword=" + strKeyword);
                        var strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, strKeyword);
                        Func.SystemLogger(LogStatus.訊息, this, "[AddQuickSearch] SymbolLookup count=" + strList.Count);


                        maxLength = 0;
                        // Element 0 of the lookup result is parsed as a number. Symbol rows start
                        // at element 1, so a result holding only that header adds nothing.
                        if (strList.Count > 0)
                        {

                            int strCount = 0;
                            int.TryParse(strList[0], out strCount);

                            // Rows are added on the UI thread. The clearing search clears inside
                            // its own queued callback, just before adding its rows, so stale rows
                            // from earlier searches are not left behind.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                if (needClear)
                                {
                                    symbol_dbQS.Clear();
                                }
                                try
                                {
                                    for (int i = 1; i < strList.Count; i++)
                                    {
                                        string[] s1 = strList[i].Split(',');
                                        if (i == 1)
                                        {
                                            Func.SystemLogger(LogStatus.訊息, this, "[AddQuickSearch] strKeyword=" + strKeyword + " ssSymbol = " + s1[0]);
                                        }

                                        // Only entries with an ID starting "TC." and a name are
                                        // considered. "TC.F.U_" is tested before "TC.F." because
                                        // the latter prefix also matches it, and IDs starting
                                        // "TC.F.U_", "TC.F2." or "TC.O2." add no row.
                                        if (s1.Length > 1 && s1[0].IndexOf("TC.") == 0)
                                        {
                                            string ss1 = s1[0];
                                            string ss2 = s1[1];
                                            int cnt = symbol_dbQS.Rows.Count;
                                            if (ss1.IndexOf("TC.F.U_") == 0)
                                            {

                                            }
                                            else if (ss1.IndexOf("TC.F.") == 0)
                                            {
                                                string[] symbolSplit = ss1.Split('.');
                                                // Futures need exactly five ID parts, and part 4 is
                                                // the month, which is removed from the display name.
                                                // ID "TC.F.A.B.M1" with name "AM1" gives MONTH "M1"
                                                // and SYMBOL "A".
                                                if (symbolSplit.Length == 5)
                                                {
                                                    symbol_dbQS.Rows.Add("");
                                                    symbol_dbQS.Rows[cnt]["RowTitle"] = "";
                                                    symbol_dbQS.Rows[cnt]["ID"] = ss1;
                                                    symbol_dbQS.Rows[cnt]["NAME"] = ss2;

                                                    string strMonth = symbolSplit[4];
                                                    symbol_dbQS.Rows[cnt]["MONTH"] = strMonth;
                                                    ss2 = ss2.Replace(strMonth, "");
                                                    symbol_dbQS.Rows[cnt]["SYMBOL"] = ss2;
                                                    if (ss1.IndexOf(".HOT") >= 0)
                                                    {
                                                        // ".HOT2" is tested inside the ".HOT" branch because
                                                        // ".HOT" also matches it. Each gets its own label
                                                        // suffix and MONTH value.
                                                        if(ss1.IndexOf(".HOT2")>=0)
                                                        {
                                                            symbol_dbQS.Rows[cnt]["SYMBOL"] = ss2 + "(次熱門月)";
                                                            symbol_dbQS.Rows[cnt]["MONTH"] = "HOT2";
                                                        }
                                                        else
                                                        {
                                                            symbol_dbQS.Rows[cnt]["SYMBOL"] = ss2 + "(連續月)";
                                                            symbol_dbQS.Rows[cnt]["MONTH"] = "HOT";
                                                        }                                                        
                                                    }
                                                }
                                            }
                                            else if (ss1.IndexOf("TC.F2.") == 0)
                                            {

                                            }
                                            else if (ss1.IndexOf("TC.O.") == 0)
                                            {
                                                string[] symbolSplit = ss1.Split('.');
                                                // Options need exactly seven ID parts. Part 4 is
                                                // taken as the month and stripped from the display
                                                // name, the same way as futures.
                                                if (symbolSplit.Length == 7)
                                                {
                                                    symbol_dbQS.Rows.Add("");
                                                    symbol_dbQS.Rows[cnt]["RowTitle"] = "";
                                                    symbol_dbQS.Rows[cnt]["ID"] = ss1;
                                                    symbol_dbQS.Rows[cnt]["NAME"] = ss2;

                                                    string strMonth = symbolSplit[4];
                                                    symbol_dbQS.Rows[cnt]["MONTH"] = strMonth;
                                                    ss2 = ss2.Replace(strMonth, "");
                                                    symbol_dbQS.Rows[cnt]["SYMBOL"] = ss2;

                                                }
                                            }
                                            else if (ss1.IndexOf("TC.O2.") == 0)
                                            {

                                            }
                                            else if (ss1.IndexOf("TC.S") >= 0)
                                            {
                                                // Any ID containing "TC.S" is listed as is. Its
                                                // MONTH column holds the ID with "TC.S." removed.
                                                symbol_dbQS.Rows.Add("");
                                                symbol_dbQS.Rows[cnt]["RowTitle"] = "";
                                                symbol_dbQS.Rows[cnt]["ID"] = ss1;
                                                symbol_dbQS.Rows[cnt]["SYMBOL"] = ss2;
                                                symbol_dbQS.Rows[cnt]["NAME"] = ss2;
                                                symbol_dbQS.Rows[cnt]["MONTH"] = ss1.Replace("TC.S.", "");
                                            }
                                        }
                                    }
                                    ChangeColumnWidth();
                                }
                                catch (System.Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }

                    }
                    catch (System.Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }, System.Threading.Tasks.TaskScheduler.Default);
        }
        /// <summary>
        /// Measures the NAME of every row in the table currently shown and sets columnSymbol to the
        /// widest plus 50 units of padding. maxLength starts at zero, so an empty table leaves the
        /// column width unchanged.
        /// </summary>
        private void ChangeColumnWidth()
        {
            try
            {
                maxLength = 0;
                if (m_bIsdb == true)
                {
                    for (int i = 0; i < symbol_db.Rows.Count; i++)
                    {
                        TextBlock textB = new TextBlock();
                        textB.Text = symbol_db.Rows[i]["NAME"].ToString();
                        textB.FontFamily = symbolList.FontFamily;
                        textB.FontSize = symbolList.FontSize;
                        textB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Size textSize = new Size(textB.DesiredSize.Width, textB.DesiredSize.Height);
                        if (textSize.Width + 50 > maxLength)
                        {
                            maxLength = textSize.Width + 50;
                            columnSymbol.Width = maxLength;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < symbol_dbQS.Rows.Count; i++)
                    {
                        TextBlock textB = new TextBlock();
                        textB.Text = symbol_dbQS.Rows[i]["NAME"].ToString();
                        textB.FontFamily = symbolList.FontFamily;
                        textB.FontSize = symbolList.FontSize;
                        textB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Size textSize = new Size(textB.DesiredSize.Width, textB.DesiredSize.Height);
                        if (textSize.Width + 50 > maxLength)
                        {
                            maxLength = textSize.Width + 50;
                            columnSymbol.Width = maxLength;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Serialises quick-search lookups across the task chain.
        /// </summary>
        object lockObject = new object();
        /// <summary>
        /// Tail of the quick-search chain. It starts completed so the first ContinueWith runs at
        /// once, and each new lookup is chained after the previous one.
        /// </summary>
        System.Threading.Tasks.Task m_taskQuickSearch = System.Threading.Tasks.Task.CompletedTask;
        /// <summary>
        /// True when symbolList shows symbol_db, false when it shows symbol_dbQS. ChangeColumnWidth
        /// uses it to choose which table to measure.
        /// </summary>
        bool m_bIsdb = true;
        /// <summary>
        /// Each non-blank edit clears the search table and queues a clearing search. If the text
        /// contains either written form of the same character 台/臺, a second, appending search with
        /// the other form follows, so both spellings are found.
        /// </summary>
        private void TBoxInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string str1 = tBoxInput.Text;
                if ((!string.IsNullOrWhiteSpace(str1)) && str1 != "")
                {
                    symbol_dbQS.Clear();
                    string strSend = "0||100||";
                    strSend += str1;
                    AddQuickSearch(strSend, true);
                    if (str1.IndexOf('台') >= 0)
                    {
                        strSend = "0||100||" + str1.Replace('台', '臺');
                        AddQuickSearch(strSend, false);
                    }
                    else if (str1.IndexOf('臺') >= 0)
                    {
                        strSend = "0||100||" + str1.Replace('臺', '台');
                        AddQuickSearch(strSend, false);
                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the box and, recursively, every sub-level beneath it from spChoose. The links
        /// are not cleared, and callers replace cbo_SubLevels afterwards.
        /// </summary>
        void RemoveComboBox(MyComboBox myComboBox)
        {
            spChoose.Children.Remove(myComboBox);
            if (myComboBox.cbo_SubLevels != null)
            {
                RemoveComboBox(myComboBox.cbo_SubLevels);
            }
        }
        /// <summary>
        /// Drops everything below the root, then builds the level-1 box from the chosen MyLevel
        /// entry. Its arrLevels becomes [level-1 ID, level-2 ID], and nLevel 1 lets SetClassify
        /// restore listSel[1].
        /// </summary>
        void cbo_Levels_SelectionChanged_Root(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyComboBoxRoot cbo_Levels = sender as MyComboBoxRoot;
                if (cbo_Levels.SelectedIndex < 0)
                {
                    return;
                }

                //移除下方所有列表
                if (cbo_Levels.cbo_SubLevels != null)
                {
                    RemoveComboBox(cbo_Levels.cbo_SubLevels);
                }
                //建立新列表
                var select = cbo_Levels.listLevels[cbo_Levels.SelectedIndex];
                // This two-part name only names the sub-level table. Queries use arrLevels.
                string strClassify = select.strLevel1ID + "." + select.strLevel2ID;
                cbo_Levels.cbo_SubLevels = new MyComboBox();
                cbo_Levels.cbo_SubLevels.Style = Func.GetResource("MyComboBoxStyle", null) as Style;
                cbo_Levels.cbo_SubLevels.nLevel = 1;
                cbo_Levels.cbo_SubLevels.dtLevels = CreatDataTable(strClassify);
                cbo_Levels.cbo_SubLevels.arrLevels = new string[2];
                cbo_Levels.cbo_SubLevels.arrLevels[0] = select.strLevel1ID;
                cbo_Levels.cbo_SubLevels.arrLevels[1] = select.strLevel2ID;
                cbo_Levels.cbo_SubLevels.DisplayMemberPath = "NAME";
                cbo_Levels.cbo_SubLevels.SelectedValuePath = "ID";
                System.Data.DataView dataView = cbo_Levels.cbo_SubLevels.dtLevels.DefaultView;
                cbo_Levels.cbo_SubLevels.ItemsSource = dataView;

                cbo_Levels.cbo_SubLevels.SelectionChanged += cbo_Levels_SelectionChanged;
                SetClassify(cbo_Levels.cbo_SubLevels);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Pressing into the search box switches to search mode before any typing: rbtn1 is checked
        /// and symbolList shows the search table.
        /// </summary>
        private void TBoxInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                rbtn1.IsChecked = true;
                symbolList.ItemsSource = symbol_dbQS.DefaultView;

                m_bIsdb = false;
                ChangeColumnWidth();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the option strike grid for id "L1,L2,L3". It queries the month list, then the
        /// Call entries of each month, and records one PriceData per distinct strike with a
        /// checkbox for every month that lists it. The sorted result replaces priceDatas, and grid
        /// columns follow the month visibility flags.
        /// </summary>
        private void GetChildItem(string id)
        {

            try
            {
                if (id != null && id != "")
                {
                    int i = 0;
                    string strClassify;
                    string[] arrClassify;
                    string[] s1 = id.Split(',');
                    string sLevel1 = "";
                    string sLevel2 = "";
                    string sLevel3 = "";
                    string sLevel4 = "";
                    string sLevel5 = "";
                    sLevel1 = s1[0];
                    sLevel2 = s1[1];
                    sLevel3 = s1[2];
                    var arr = QuoteAPI.GetSymbolClassifications(sLevel1, sLevel2, sLevel3, sLevel4, sLevel5);
                    // The months under the chosen option series. An empty answer is logged and the
                    // grid is left as it was.
                    strClassify = QuoteAPI.GetSymbolClassifications(sLevel1, sLevel2, sLevel3, "", "");
                    if (strClassify == "")
                    {
                        Func.SystemLogger(LogStatus.訊息, this, $"[GetChildItem] 取得的分類表為空 GetSymbolClassifications({sLevel1},{sLevel2},{sLevel3},{sLevel4},{sLevel5}) -> {strClassify}");
                        return;
                    }
                    arrClassify = strClassify.Split('|');

                    List<PriceData> tempPriceDatas = new List<PriceData>();
                    List<string> tempStrikePrice = new List<string>();
                    this.symbolfistnamedictionary.Clear();
                    // A new collection object replaces the static one. The grids still point at
                    // the old object, which is why they are rebound just below.
                    priceDatas = new System.Collections.ObjectModel.ObservableCollection<PriceData>();

                    GD = new GridData();
                    GD.SetData(arrClassify);
                    dataGrid_call.DataContext = GD;
                    dataGrid_put.DataContext = GD;
                    dataGrid_call.ItemsSource = MainWindow.priceDatas;
                    dataGrid_put.ItemsSource = MainWindow.priceDatas;
                    dataGrid_price.ItemsSource = MainWindow.priceDatas;

                    m_SetPRIADJ = "";
                    MainWindow.digit_len = 0;

                    MainWindow.strikePrice_security_map.Clear();
                    // i counts months from 1, and each strike's checkbox for that month is set
                    // with this index.
                    foreach (string strClassify2 in arrClassify)
                    {
                        i++;

                        string[] s2 = strClassify2.Split(',');
                        // Only the Call side is queried per month. An empty answer for any month
                        // stops the whole build before priceDatas is filled.
                        strClassify = QuoteAPI.GetSymbolClassifications(sLevel1, sLevel2, sLevel3, s2[0], "Call");
                        if (strClassify == "")
                        {
                            Func.SystemLogger(LogStatus.訊息, this, $"[GetChildItem] 取得的分類表為空 GetSymbolClassifications({sLevel1},{sLevel2},{sLevel3},{s2[0]},Call) -> {strClassify}");
                            return;
                        }
                        System.Diagnostics.Trace.WriteLine("s = " + strClassify);
                        bool f1 = true;
                        string[] arrData = strClassify.Split('|');
                        List<string> tempList = new List<string>();
                        // First pass: finds the longest decimal part among this month's strikes.
                        // Strike "123.25" splits as parts 6 and 7, rejoins to "123.25", and yields
                        // "25", so digit_len becomes at least 2.
                        foreach (string strData in arrData)
                        {
                            string[] s3 = strData.Split(',')[0].Split('.');
                            var alternative1 = s3[6];
                            if (s3.Length >= 8)
                                alternative1 = s3[6] + "." + s3[7];
                            if (alternative1.IndexOf('.') > 0)
                            {
                                alternative1 = alternative1.Substring(alternative1.IndexOf('.') + 1);

                                int len = alternative1.Length;
                                if (len > MainWindow.digit_len)
                                {
                                    MainWindow.digit_len = len;
                                }

                            }
                        }
                        foreach (string strData in arrData)
                        {
                            string[] s3 = strData.Split(',');
                            if (s3.Count() >= 1)
                            {
                                string[] s4 = s3[0].Split('.');
                                var alternative1 = s4[6];
                                if (s4.Length >= 8)
                                    alternative1 = s4[6] + "." + s4[7];

                                string alternative2 = "";

                                // Each strike key gets the instrument's SetPRIADJ suffix appended.
                                // The last non-empty suffix is kept in m_SetPRIADJ for
                                // btn_OK_Click.
                                alternative2 = TCoreAPI.Util.GetInstrumentInfo(s3[0]).SetPRIADJ;

                                if (alternative2 != "")
                                {
                                    MainWindow.m_SetPRIADJ = alternative2;
                                }
                                alternative1 = alternative1 + alternative2;
                                // Maps each suffixed strike to the contract part (index 3) of its
                                // symbol, overwriting earlier months for the same strike.
                                MainWindow.strikePrice_security_map[alternative1] = s4[3]; //記錄期權行使價與期貨契約

                                // Only the first entry of each month sets the prefix. A month
                                // whose name contains W1 or W2 also stores it under that key.
                                if (f1)
                                {
                                    symbolfistname = s4[0] + "." + s4[1] + "." + s4[2] + "." + s4[3] + ".";  
                                    string key = s3[1].Contains("W1") ? "W1" : s3[1].Contains("W2") ? "W2" : "";
                                    if (key != "")
                                    {
                                        symbolfistnamedictionary.Add(key, symbolfistname);
                                    }
                                    f1 = false;
                                }

                                tempList.Add(alternative1);

                                // A strike seen in an earlier month reuses the existing PriceData,
                                // so each strike appears once across all months.
                                if (!tempStrikePrice.Contains(alternative1))
                                {
                                    tempStrikePrice.Add(alternative1);
                                    var priceData = new PriceData(alternative1, alternative2, 1);
                                    tempPriceDatas.Add(priceData);
                                }
                            }
                        }

                        foreach (string enable in tempList)
                        {
                            // Marks this month's checkbox on every strike it lists, matching by
                            // the string form of Price.
                            tempPriceDatas.FirstOrDefault(x => x.Price.ToString() == enable).SetPriceCheckBox(i, true);

                        }

                    }
                    // Rows are ordered by the numeric strike, not by text, so "95" comes before
                    // "100".
                    tempPriceDatas = tempPriceDatas.OrderBy(x => x.PriceDecimal).ToList();
                    foreach (PriceData p in tempPriceDatas)
                    {
                        priceDatas.Add(p);
                    }

                    // The call grid lists months from furthest to current, and the put grid lists
                    // them from current to furthest, so the two run in opposite order.
                    dataGrid_call.Columns[0].Visibility = GD.Next10MonthVis;
                    dataGrid_call.Columns[1].Visibility = GD.Next9MonthVis;
                    dataGrid_call.Columns[2].Visibility = GD.Next8MonthVis;
                    dataGrid_call.Columns[3].Visibility = GD.Next7MonthVis;
                    dataGrid_call.Columns[4].Visibility = GD.Next6MonthVis;
                    dataGrid_call.Columns[5].Visibility = GD.Next5MonthVis;
                    dataGrid_call.Columns[6].Visibility = GD.Next4MonthVis;
                    dataGrid_call.Columns[7].Visibility = GD.Next3MonthVis;
                    dataGrid_call.Columns[8].Visibility = GD.Next2MonthVis;
                    dataGrid_call.Columns[9].Visibility = GD.NextMonthVis;
                    dataGrid_call.Columns[10].Visibility = GD.NowMonthVis;

                    dataGrid_put.Columns[0].Visibility = GD.NowMonthVis;
                    dataGrid_put.Columns[1].Visibility = GD.NextMonthVis;
                    dataGrid_put.Columns[2].Visibility = GD.Next2MonthVis;
                    dataGrid_put.Columns[3].Visibility = GD.Next3MonthVis;
                    dataGrid_put.Columns[4].Visibility = GD.Next4MonthVis;
                    dataGrid_put.Columns[5].Visibility = GD.Next5MonthVis;
                    dataGrid_put.Columns[6].Visibility = GD.Next6MonthVis;
                    dataGrid_put.Columns[7].Visibility = GD.Next7MonthVis;
                    dataGrid_put.Columns[8].Visibility = GD.Next8MonthVis;
                    dataGrid_put.Columns[9].Visibility = GD.Next9MonthVis;
                    dataGrid_put.Columns[10].Visibility = GD.Next10MonthVis;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Queries the level path of the given box. If the answer holds "TC." symbols, they fill
        /// symbol_db. Otherwise the entry whose ID equals Symbol is passed to GetChildItem as
        /// "L1,L2,id" to build the strike grid.
        /// </summary>
        void UseGridView(MyComboBox cbo_Levels, string Symbol)
        {
            if (cbo_Levels == null)
                return;
            string[] arrClassify;

            try
            {
                string strLevel1 = "";
                string strLevel2 = "";
                string strLevel3 = "";
                string strLevel4 = "";
                string strLevel5 = "";
                if (cbo_Levels.arrLevels.Length > 0)
                {
                    strLevel1 = cbo_Levels.arrLevels[0];
                }
                if (cbo_Levels.arrLevels.Length > 1)
                {
                    strLevel2 = cbo_Levels.arrLevels[1];
                }
                if (cbo_Levels.arrLevels.Length > 2)
                {
                    strLevel3 = cbo_Levels.arrLevels[2];
                }
                if (cbo_Levels.arrLevels.Length > 3)
                {
                    strLevel4 = cbo_Levels.arrLevels[3];
                }
                if (cbo_Levels.arrLevels.Length > 4)
                {
                    strLevel5 = cbo_Levels.arrLevels[4];
                }
                string aa = QuoteAPI.GetSymbolClassifications(strLevel1, strLevel2, strLevel3, strLevel4, strLevel5);
                arrClassify = aa.Split('|');
                if (aa.IndexOf("TC.") >= 0)
                {
                    // The previous symbol is kept so its row can be preselected, and m_symbol is
                    // blanked while the list is rebuilt.
                    string symbolTemp = this.m_symbol;
                    this.m_symbol = "";
                    int nSel = 0;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            symbol_db.Clear();
                            for (int i = 0; i < arrClassify.Length; i++)
                            {
                                string strTemp = arrClassify[i];
                                if (!string.IsNullOrEmpty(strTemp))
                                {
                                    string[] s1 = strTemp.Split(',');
                                    if (s1.Length > 1)
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        // "TC.F.U_" IDs are left out, and nSel uses the actual row
                                        // index, so the preselected row lines up with the rows
                                        // that were kept.
                                        if (id.StartsWith("TC.F.U_"))
                                        {
                                            continue;
                                        }
                                        int cnt = symbol_db.Rows.Count;
                                        if (id == symbolTemp)
                                        {
                                            nSel = cnt;
                                        }
                                        symbol_db.Rows.Add("");
                                        symbol_db.Rows[cnt]["RowTitle"] = "";
                                        symbol_db.Rows[cnt]["ID"] = id;
                                        symbol_db.Rows[cnt]["NAME"] = name;
                                        symbol_db.Rows[cnt]["SYMBOL"] = name;
                                        if (id.IndexOf("TC.S") >= 0)
                                        {
                                            symbol_db.Rows[cnt]["MONTH"] = id.Replace("TC.S.", "");
                                        }
                                        else
                                        {
                                            string[] symbolSplit = id.Split('.');
                                            // IDs with more than four parts use part 4 as the
                                            // month, which is stripped from the name. Any ".HOT"
                                            // ID gets the continuous-month label and MONTH "HOT".
                                            if (symbolSplit.Length > 4)
                                            {
                                                string strMonth = symbolSplit[4];
                                                symbol_db.Rows[cnt]["MONTH"] = strMonth;
                                                name = name.Replace(strMonth, "");
                                                symbol_db.Rows[cnt]["SYMBOL"] = name;
                                                if (id.IndexOf(".HOT") >= 0)
                                                {
                                                    symbol_db.Rows[cnt]["SYMBOL"] = name + "(連續月)";
                                                    symbol_db.Rows[cnt]["MONTH"] = "HOT";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Selects the previously chosen symbol if it was found, otherwise the
                            // first row, and scrolls it into view.
                            if (symbolList.Items.Count > 0)
                            {
                                symbolList.SelectedIndex = nSel;
                                symbolList.ScrollIntoView(symbolList.SelectedItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
                        }
                    }));
                }
                else
                {
                    for (int i = 0; i < arrClassify.Length; i++)
                    {
                        string strTemp = arrClassify[i];
                        if (!string.IsNullOrEmpty(strTemp))
                        {
                            string[] s1 = strTemp.Split(',');
                            if (s1.Length > 1)
                            {
                                string id = "";
                                id = s1[0];
                                if (Symbol == s1[0])
                                {
                                    GetChildItem(strLevel1 + "," + strLevel2 + "," + id);
                                }
                            }
                        }
                    }
                    return;
                }
               
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles every non-root level. It drops the boxes below, then either switches to the
        /// option grid or builds the next combo box from the chosen ID.
        /// </summary>
        void cbo_Levels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyComboBox cbo_Levels = sender as MyComboBox;
                if (cbo_Levels.SelectedIndex < 0)
                {
                    return;
                }
                isHotMonth = false;
                //移除下方所有列表
                if (cbo_Levels.cbo_SubLevels != null)
                {
                    RemoveComboBox(cbo_Levels.cbo_SubLevels);
                }
                //建立新列表

                string strClassify;
                strClassify = cbo_Levels.dtLevels.Rows[cbo_Levels.SelectedIndex]["ID"].ToString();
                // isHotMonth is reset on every change, so only the latest selection decides
                // whether btn_OK_Click substitutes "HOT".
                if (strClassify == "HOT")
                    isHotMonth = true;
                // A level-2 ID containing "(O)" uses the strike grid, unless the
                // "ProductSelector2Opt" property is set, in which case the normal list path below
                // is used.
                if (!string.IsNullOrWhiteSpace(cbo_Levels.arrLevels[1]) && cbo_Levels.arrLevels[1].Contains("(O)"))
                {
                    string symbol30 = I4Framework.Func.GetAppCommonProperty("ProductSelector2Opt", "").ToString();
                    if (string.IsNullOrWhiteSpace(symbol30))
                    {
                        UseGridView(cbo_Levels, strClassify);
                        // Grid mode uses a 450-unit centre row and list mode a 300-unit row. The
                        // add-type panel appears only in grid mode when the constructor allowed
                        // it.
                        GridCenterRow.Height = new GridLength(450);
                        symbolList.Visibility = System.Windows.Visibility.Collapsed;
                        NewGrid.Visibility = System.Windows.Visibility.Visible;
                        if (m_showAddType)
                        {
                            stackPanel_addType.Visibility = System.Windows.Visibility.Visible;
                            m_addType = 0;
                            radioBtn_newTab.IsChecked = true;
                        }
                        else
                        {
                            stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                            m_addType = -1;
                            radioBtn_newTab.IsChecked = true;
                        }
                        return;
                    }
                }
                GridCenterRow.Height = new GridLength(300);
                symbolList.Visibility = System.Windows.Visibility.Visible;
                NewGrid.Visibility = System.Windows.Visibility.Collapsed;
                stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                m_addType = -1;
                radioBtn_newTab.IsChecked = true;
                // The next box's path is the parent's path plus the chosen ID, so [FUTURES, X]
                // plus Y gives [FUTURES, X, Y]. Its nLevel is one deeper, matching the listSel
                // index to restore.
                cbo_Levels.cbo_SubLevels = new MyComboBox();
                cbo_Levels.cbo_SubLevels.Style = Func.GetResource("MyComboBoxStyle", null) as Style;
                cbo_Levels.cbo_SubLevels.nLevel = cbo_Levels.nLevel + 1;
                cbo_Levels.cbo_SubLevels.dtLevels = CreatDataTable(strClassify);
                cbo_Levels.cbo_SubLevels.arrLevels = new string[cbo_Levels.arrLevels.Length + 1];
                if (cbo_Levels.arrLevels.Length > 0)
                {
                    cbo_Levels.arrLevels.CopyTo(cbo_Levels.cbo_SubLevels.arrLevels, 0);
                }
                cbo_Levels.cbo_SubLevels.arrLevels[cbo_Levels.arrLevels.Length] = strClassify;
                cbo_Levels.cbo_SubLevels.DisplayMemberPath = "NAME";
                cbo_Levels.cbo_SubLevels.SelectedValuePath = "ID";

                cbo_Levels.cbo_SubLevels.ItemsSource = cbo_Levels.cbo_SubLevels.dtLevels.DefaultView;
                cbo_Levels.cbo_SubLevels.SelectionChanged += cbo_Levels_SelectionChanged;
                // The query takes five level arguments. Paths longer than five go to SetClassify6,
                // which joins the extra levels into the fifth argument.
                if (cbo_Levels.cbo_SubLevels.arrLevels.Length > 5)
                {
                    SetClassify6(cbo_Levels.cbo_SubLevels);
                }
                else
                {
                    SetClassify(cbo_Levels.cbo_SubLevels);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Queries the box's level path. An answer containing "TC." fills symbol_db with symbols.
        /// Otherwise the box gets its own rows and is shown, and setting its SelectedIndex fires
        /// cbo_Levels_SelectionChanged, which builds the level after it.
        /// </summary>
        void SetClassify(MyComboBox cbo_Levels)
        {
            if (cbo_Levels == null)
                return;
            string[] arrClassify;
            maxLength = 0;
            try
            {
                string strLevel1 = "";
                string strLevel2 = "";
                string strLevel3 = "";
                string strLevel4 = "";
                string strLevel5 = "";
                if (cbo_Levels.arrLevels.Length > 0)
                {
                    strLevel1 = cbo_Levels.arrLevels[0];
                }
                if (cbo_Levels.arrLevels.Length > 1)
                {
                    strLevel2 = cbo_Levels.arrLevels[1];
                }
                if (cbo_Levels.arrLevels.Length > 2)
                {
                    strLevel3 = cbo_Levels.arrLevels[2];
                }
                if (cbo_Levels.arrLevels.Length > 3)
                {
                    strLevel4 = cbo_Levels.arrLevels[3];
                }
                if (cbo_Levels.arrLevels.Length > 4)
                {
                    strLevel5 = cbo_Levels.arrLevels[4];
                }
                string ss = QuoteAPI.GetSymbolClassifications(strLevel1, strLevel2, strLevel3, strLevel4, strLevel5);
                arrClassify = ss.Split('|');
                // The presence of any "TC." ID marks this as the bottom level: the rows become
                // selectable symbols in symbolList instead of another combo box.
                if (ss.IndexOf("TC.") >= 0)
                {
                    string symbolTemp = this.m_symbol;
                    this.m_symbol = "";
                    int nSel = 0;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            symbol_db.Clear();
                            for (int i = 0; i < arrClassify.Length; i++)
                            {
                                string strTemp = arrClassify[i];
                                if (!string.IsNullOrEmpty(strTemp))
                                {
                                    string[] s1 = strTemp.Split(',');
                                    if (s1.Length > 1)
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        // nSel and the row index both use the position in
                                        // arrClassify.
                                        if (id == symbolTemp)
                                        {
                                            nSel = i;
                                        }
                                        symbol_db.Rows.Add("");
                                        symbol_db.Rows[i]["RowTitle"] = "";
                                        symbol_db.Rows[i]["ID"] = id;
                                        symbol_db.Rows[i]["NAME"] = name;
                                        symbol_db.Rows[i]["SYMBOL"] = name;
                                        if (id.IndexOf("TC.S") >= 0)
                                        {
                                            symbol_db.Rows[i]["MONTH"] = id.Replace("TC.S.", "");
                                        }
                                        else if (id.Contains("^"))
                                        {
                                            // IDs containing '^' keep the full name as SYMBOL and
                                            // leave MONTH blank.
                                            var ss2 = id.Split('^');
                                            var ss21 = ss2[0];
                                            var ss22 = ss2[1];
                                            var year = ss21.Split('.')[4];
                                            var month = ss22.Split('.')[1];
                                            symbol_db.Rows[i]["SYMBOL"] = name;
                                            symbol_db.Rows[i]["MONTH"] = "";

                                        }
                                        else
                                        {
                                            string[] symbolSplit = id.Split('.');
                                            if (symbolSplit.Length > 4)
                                            {
                                                string strMonth = symbolSplit[4];
                                                symbol_db.Rows[i]["MONTH"] = strMonth;
                                                name = name.Replace(strMonth, "");
                                                symbol_db.Rows[i]["SYMBOL"] = name;
                                                if (id.IndexOf(".HOT") >= 0)
                                                {
                                                    symbol_db.Rows[i]["SYMBOL"] = name + "(連續月)";
                                                    symbol_db.Rows[i]["MONTH"] = "HOT";
                                                }
                                            }
                                        }
                                    }
                                    // Each row is measured as it is added and the column set to
                                    // the widest plus 20. ChangeColumnWidth then measures again
                                    // with 50 units of padding once the list is complete.
                                    if (symbol_db.Rows.Count > 0 && symbol_db.Rows.Count > i)
                                    {
                                        TextBlock textB = new TextBlock();
                                        textB.Text = symbol_db.Rows[i]["SYMBOL"].ToString();
                                        textB.FontFamily = symbolList.FontFamily;
                                        textB.FontSize = symbolList.FontSize;
                                        textB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                        Size textSize = new Size(textB.DesiredSize.Width, textB.DesiredSize.Height);

                                        if (textSize.Width > maxLength)
                                        {
                                            maxLength = textSize.Width;
                                            columnSymbol.Width = maxLength + 20;
                                        }
                                    }
                                }
                            }
                            if (symbolList.Items.Count > 0)
                            {
                                symbolList.SelectedIndex = nSel;
                                symbolList.ScrollIntoView(symbolList.SelectedItem);
                            }
                            ChangeColumnWidth();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
                        }
                    }));
                }
                else
                {
                    for (int i = 0; i < arrClassify.Length; i++)
                    {
                        string strTemp = arrClassify[i];
                        if (!string.IsNullOrEmpty(strTemp))
                        {
                            string[] s1 = strTemp.Split(',');
                            if (s1.Length > 1)
                            {
                                string id = "";
                                string name = "";
                                id = s1[0];
                                name = s1[1];
                                // Rows are written at the entry's position in arrClassify, and the
                                // box is added to spChoose only if it ends up with rows.
                                cbo_Levels.dtLevels.Rows.Add("");
                                cbo_Levels.dtLevels.Rows[i]["RowTitle"] = "";
                                cbo_Levels.dtLevels.Rows[i]["ID"] = id;
                                cbo_Levels.dtLevels.Rows[i]["NAME"] = name;
                            }
                        }
                    }

                    if (cbo_Levels.dtLevels.Rows.Count > 0)
                    {
                        if (spChoose.Children.IndexOf(cbo_Levels) < 0)
                        {
                            spChoose.Children.Add(cbo_Levels);
                        }
                        // Restores this level's index from listSel when it still fits, otherwise
                        // selects the first row. That selection triggers building the next level.
                        if (listSel.Count > cbo_Levels.nLevel && listSel[cbo_Levels.nLevel] >= 0 && listSel[cbo_Levels.nLevel] < cbo_Levels.dtLevels.Rows.Count)
                        {
                            cbo_Levels.SelectedIndex = listSel[cbo_Levels.nLevel];
                        }
                        else
                        {
                            cbo_Levels.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }

        }

        /// <summary>
        /// Same as SetClassify, except that path elements from index 4 onward are joined with '.'
        /// into the fifth query argument. For example, [a,b,c,d,e,f,g] is queried as (a, b, c, d,
        /// "e.f.g").
        /// </summary>
        void SetClassify6(MyComboBox cbo_Levels)
        {
            if (cbo_Levels == null)
                return;
            string[] arrClassify;

            try
            {
                string strLevel1 = "";
                string strLevel2 = "";
                string strLevel3 = "";
                string strLevel4 = "";
                string strLevel5 = "";
                if (cbo_Levels.arrLevels.Length > 0)
                {
                    strLevel1 = cbo_Levels.arrLevels[0];
                }
                if (cbo_Levels.arrLevels.Length > 1)
                {
                    strLevel2 = cbo_Levels.arrLevels[1];
                }
                if (cbo_Levels.arrLevels.Length > 2)
                {
                    strLevel3 = cbo_Levels.arrLevels[2];
                }
                if (cbo_Levels.arrLevels.Length > 3)
                {
                    strLevel4 = cbo_Levels.arrLevels[3];
                }
                if (cbo_Levels.arrLevels.Length > 4)
                {
                    strLevel5 = cbo_Levels.arrLevels[4];
                }
                string strTemp2 = strLevel5;
                for (int i2 = 5; i2 < cbo_Levels.arrLevels.Length; i2++)
                {
                    strTemp2 += "." + cbo_Levels.arrLevels[i2];
                }
                string ss = QuoteAPI.GetSymbolClassifications(strLevel1, strLevel2, strLevel3, strLevel4, strTemp2);

                arrClassify = ss.Split('|');
                if (ss.IndexOf("TC.") >= 0)
                {
                    string symbolTemp = this.m_symbol;
                    this.m_symbol = "";
                    int nSel = 0;
                    // Here symbol_db is cleared right away on the calling thread, before the
                    // refill is queued on the dispatcher.
                    symbol_db.Clear();


                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < arrClassify.Length; i++)
                            {
                                string strTemp = arrClassify[i];
                                if (!string.IsNullOrEmpty(strTemp))
                                {
                                    string[] s1 = strTemp.Split(',');
                                    if (s1.Length > 1)
                                    {
                                        string id = "";
                                        string name = "";
                                        id = s1[0];
                                        name = s1[1];
                                        if (id == symbolTemp)
                                        {
                                            nSel = i;
                                        }
                                        symbol_db.Rows.Add("");
                                        symbol_db.Rows[i]["RowTitle"] = "";
                                        symbol_db.Rows[i]["ID"] = id;
                                        symbol_db.Rows[i]["NAME"] = name;
                                        symbol_db.Rows[i]["SYMBOL"] = name;
                                        if (id.IndexOf("TC.S") >= 0)
                                        {
                                            symbol_db.Rows[i]["MONTH"] = id.Replace("TC.S.", "");
                                        }
                                        else
                                        {
                                            string[] symbolSplit = id.Split('.');
                                            if (symbolSplit.Length > 4)
                                            {
                                                string strMonth = symbolSplit[4];
                                                symbol_db.Rows[i]["MONTH"] = strMonth;
                                                name = name.Replace(strMonth, "");
                                                symbol_db.Rows[i]["SYMBOL"] = name;
                                                if (id.IndexOf(".HOT") >= 0)
                                                {
                                                    symbol_db.Rows[i]["SYMBOL"] = name + "(連續月)";
                                                    symbol_db.Rows[i]["MONTH"] = "HOT";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (symbolList.Items.Count > 0)
                            {
                                symbolList.SelectedIndex = nSel;
                                symbolList.ScrollIntoView(symbolList.SelectedItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
                        }
                    }));
                }
                else
                {
                    for (int i = 0; i < arrClassify.Length; i++)
                    {
                        string strTemp = arrClassify[i];
                        if (!string.IsNullOrEmpty(strTemp))
                        {
                            string[] s1 = strTemp.Split(',');
                            if (s1.Length > 1)
                            {
                                string id = "";
                                string name = "";
                                id = s1[0];
                                name = s1[1];
                                cbo_Levels.dtLevels.Rows.Add("");
                                cbo_Levels.dtLevels.Rows[i]["RowTitle"] = "";
                                cbo_Levels.dtLevels.Rows[i]["ID"] = id;
                                cbo_Levels.dtLevels.Rows[i]["NAME"] = name;
                            }
                        }
                    }
                    if (cbo_Levels.dtLevels.Rows.Count > 0)
                    {
                        if (spChoose.Children.IndexOf(cbo_Levels) < 0)
                        {
                            spChoose.Children.Add(cbo_Levels);
                        }
                        if (listSel.Count > cbo_Levels.nLevel && listSel[cbo_Levels.nLevel] >= 0 && listSel[cbo_Levels.nLevel] < cbo_Levels.dtLevels.Rows.Count)
                        {
                            cbo_Levels.SelectedIndex = listSel[cbo_Levels.nLevel];
                        }
                        else
                        {
                            cbo_Levels.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.系統, this, ex.StackTrace);
            }

        }

        /// <summary>
        /// Only EnableFindSymbol has an effect here: it makes the search-mode radio group visible.
        /// Other values are ignored.
        /// </summary>
        public void DoSomething(DoSomethingType type, object Sender)
        {
            if (type == DoSomethingType.EnableFindSymbol)
            {
                this.gridRadio1.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// One root combo-box entry, pairing the top-level classification with a second-level ID
        /// and name. For FUTURES entries moved to STF, the level-1 fields hold "STF".
        /// </summary>
        private class MyLevel
        {
            public string strLevel1ID;
            public string strLevel1Name;
            public string strLevel2ID;
            public string strLevel2Name;
        }
        /// <summary>
        /// Root of the cascade. listLevels and dtLevels rows share indexes, and cbo_SubLevels links
        /// to the level-1 box.
        /// </summary>
        private class MyComboBoxRoot : System.Windows.Controls.ComboBox
        {
            public List<MyLevel> listLevels;
            public DataTable dtLevels;
            public MyComboBox cbo_SubLevels = null;

            public MyComboBoxRoot()
            {
                this.FontSize = 13;
            }
        }
        /// <summary>
        /// A non-root level. arrLevels is the classification path used for its query, nLevel is its
        /// index into listSel, and cbo_SubLevels links to the next box down.
        /// </summary>
        private class MyComboBox : System.Windows.Controls.ComboBox
        {
            public string[] arrLevels;
            public DataTable dtLevels;
            public MyComboBox cbo_SubLevels = null;
            public int nLevel = -1;

            public MyComboBox()
            {
                this.FontSize = 13;
            }
        }

        /// <summary>
        /// Commands for DoSomething. Only EnableFindSymbol is acted on.
        /// </summary>
        public enum DoSomethingType
        {
            EnableFindSymbol =0,
            SetDispatcher,
        }
    }
}
