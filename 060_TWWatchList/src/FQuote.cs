/*
 * Implements a WPF watch-list control that shows quote rows in a DataGrid, with a group combo box
 * filled from the sections of a UTF-8 INI file. The constructor starts the quote and trade API
 * connections on their own threads, wires the grid and search-box events, registers for pub-sub
 * messages and applies font, interval and frozen-column settings. It then converts and reads the
 * watch-list file. ReadWatchListFile compares the file with the dict_watchlist snapshot and, only
 * on a change, rebuilds the combo through dispatcher-queued steps that run in order before the
 * saved index is restored. Left clicks publish I4_ChangeSymbol and can open an order box; right
 * clicks select a row or record a header's display index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using TCoreAPI;
using System.IO;
using System.Diagnostics;
using I4Framework;
using System.Windows.Threading;
using System.Xaml;
using GarviRex;
using TCTradeWrapperAPILib;
using BraroVan;

namespace TWWatchList
{
    /// <summary>
    /// Layout.xaml 的互動邏輯
    /// </summary>
    public partial class FQuote : System.Windows.Controls.UserControl
    {
        #region about API
        /// <summary>
        /// Both API fields have no initializer, so the constructor always finds them null and
        /// starts the connection threads.
        /// </summary>
        public LormeLinAPIEx QuoteAPI;
        public CTCTradeAPIEx TradeAPI;
        private bool bConnected = false;
        private int nConnectQuoteAPI = 0;
        private string GroupName = "";
        public string SelectedSymbol = "";
        private bool bUpdatePosition = false;
        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor, so rows added here appear in
        /// myDataGrid.
        /// </summary>
        private ObservableCollection<QuoteData> quoteDatas;
        private ConcurrentDictionary<string, QuoteData> Dic_symbol = new ConcurrentDictionary<string, QuoteData>();
        /// <summary>
        /// Created alongside quoteDatas but not bound to any control in the constructor.
        /// </summary>
        private ObservableCollection<QuoteData> background_data;
        #endregion
        #region area for autocomplete box
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        string sortcolum = "";
        private bool bAscendingSort = false;
        DataGridColumn oldcolumn = null;
        private List<string> m_allSymbolList = new List<string>();
        private List<string> m_allNameList = new List<string>();
        public List<string> m_subSymbolList = new List<string>();
        /// <summary>
        /// Read from the EnableOrderBox setting with default "1"; Bid_Btn_Click returns at once
        /// when it is "0".
        /// </summary>
        public string EnableOrderBox = "";
        private bool IsLoadedRunOnce = false;
        private int listResultCount = 20;
        private string m_FindSymbolID = "";
        #endregion
        #region about RTD
        /// <summary>
        /// RTDHeader and RTDList below are filled by SetRTDToList and SetRTDMap with 30 entries
        /// each, paired by position.
        /// </summary>
        private List<string> listRTD;
        private string strTVChart;
        private System.Threading.Timer tm_UpdateGrid = null;
        public int frac_Delta = 4;
        public int frac_Gamma = 4;
        public int frac_Theta = 4;
        public int frac_Vega = 4;
        public int frac_Rho = 4;
        public int frac_IV = 2;
        #endregion
        #region about rtd header
        private List<string> RTDHeader = new List<string>();
        private List<string> RTDList = new List<string>();
        private Dictionary<string, string> RTDT = new Dictionary<string, string>();
        private Dictionary<string, string> strikeprice = new Dictionary<string, string>();
        //缓存quote第一次更新的数据，等待symbols.lst读取到才对比更新
        private Dictionary<string, string> dictFirstTimeUpdateQuote = new Dictionary<string, string>();
        /// <summary>
        /// Filled in the constructor; the four FIMT codes map to FIMTX and the four TX codes map to
        /// TXO.
        /// </summary>
        private Dictionary<string, string> Dict_Spotid = new Dictionary<string, string>();
        private Dictionary<string, string> Dict_SymboltoSpotid = new Dictionary<string, string>();
        Dictionary<string, SymbolStatus> Dict_SpotStatus = new Dictionary<string, SymbolStatus>();
        List<string> list_UpdateSymbol = new List<string>(); // 将指数更新到现有资料中
        #endregion
        private List<string> list_UnLoadSymbol = new List<string>();
        /// <summary>
        /// Holds 99 until the constructor replaces it with the TWFutureQuote_Interval setting,
        /// whose default is "100".
        /// </summary>
        private int nInterval = 99;
        private bool IsRestoreColumnsDone = false;
        private bool IsPopup = false;
        /// <summary>
        /// Set by a right-click on a column header to that header's DisplayIndex; stays -1 until
        /// then.
        /// </summary>
        private int frozenColumnIndex = -1;
        #region about list file
        /// <summary>
        /// ListFilePath names the source file; ListFilePath_utf8 is the file every read in
        /// ReadWatchListFile and StoreWatchList uses.
        /// </summary>
        private string ListFilePath = "";
        private string ListFilePath_utf8 = "";
        private string strTechAppID = "";
        private string strSimStatus1 = "";
        private string strSimStatus2 = "";
        private string SelectAccount = "";
        private string strGroupComboText = "";
        #endregion
        #region 功能区 search
        /// <summary> 用於清除畫面上合約，但保留帳戶是有部位STATUS </summary>
        private List<string> list_ClearSymbol = new List<string>();
        Dictionary<string, List<string>> dict_position = new Dictionary<string, List<string>>();
        private Dictionary<string, string> dict_PositonSymbol = new Dictionary<string, string>();
        #endregion
        #region about layout
        private bool IsDockLayoutChanging = false;
        private int m_nDockLayoutChanging = 0;
        /// <summary>
        /// Passed as StrParam in the I4_ChangeSymbol message built by the left-click handler.
        /// </summary>
        private string m_sMyLayoutName = "";
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        private Widget_VisibleStatus widget_VisibleStatus;
        #endregion
        #region save group setting file
        /// <summary>
        /// Per-application settings file; ReadWatchListFile reads the saved combo index from its
        /// TWWatchList section.
        /// </summary>
        string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Snapshot of the watch-list file: section name to that section's "key=value" lines joined
        /// with commas, used to detect file changes.
        /// </summary>
        private Dictionary<string, string> dict_watchlist = new Dictionary<string, string>();
        #endregion
        #region logtype
        private int logType = 1; // 1=1840, 2=1100
        #endregion
        #region “成交”的通知时间 
        decimal quote_tick_time_s = -1;
        decimal quote_tick_time_f = -1;
        decimal quote_tick_time_o = -1;
        Dictionary<string, decimal> dict_quote_tick_time = new Dictionary<string, decimal>();
        #endregion

        ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        readonly object lockObj = new object();
        int prev_selectedIndex = -1;

        List<string> removeSymbolList = new List<string>();
        /// <summary>
        /// Static, so it is shared by every FQuote instance and the last constructor to run sets it
        /// for all of them.
        /// </summary>
        public static bool isUpdateChangeColor = false;

        public FQuote()
        {
            // InitializeComponent must run first, because every later step uses named controls
            // such as myDataGrid and Group_combo.
            this.InitializeComponent();
            if (QuoteAPI == null)
            {
                // ConnectQuoteAPI runs on its own thread. The constructor continues without waiting for it.
                Thread thread = new Thread(ConnectQuoteAPI);
                thread.Start();

                // Queued at ContextIdle, so it runs after the constructor returns and once the
                // dispatcher has no higher-priority work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    myDataGrid.ContextMenu = CreateContentMenu();  // RestoreColumnSetting 会去"show/hide" CreateContentMenu()产生的right-click menu item, 所以要CreateContentMenu()在RestoreColumnSetting() 之前执行
                    RestoreColumnSetting();
                }));
            }

            // TradeAPI also has no initializer, so this thread always starts from the constructor.
            if (TradeAPI == null)
            {
                // ConnectTradeAPI also runs on its own thread. No order between the two is kept.
                Thread thread = new Thread(ConnectTradeAPI);
                thread.Start();
            }
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown; // 因为custom grid header drag and drop, 所以选择DataGrid 特定Column 属性控制不能drag 之机制改为用PreviewMouseLeftButtonDown,IsColumnNeedMouseHitTest,FindVisualParent<OXW.DataGridColumnHeader>
            myDataGrid.Drop += myDataGrid_Drop;
            // The setting is turned into a string so Bid_Btn_Click can compare it with "0".
            EnableOrderBox = Func.GetAppCommonProperty("EnableOrderBox", "1").ToString();
            this.AllowDrop = true;

            #region 选择一笔数据，自动输入到联码合约框抛出讯息，供其它小窗口接收。
            myDataGrid.SelectedCellsChanged += myDataGrid_SelectedCellsChanged;
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.MouseDoubleClick += myDataGrid_MouseDoubleClick;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.KeyUp += MyDataGrid_KeyUp;

            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
            #endregion

            #region watch list cotent grid
            // quoteDatas is bound to the grid here; background_data is only created.
            quoteDatas = new ObservableCollection<QuoteData>();
            background_data = new ObservableCollection<QuoteData>();
            myDataGrid.ItemsSource = quoteDatas;
            myDataGrid.UpdateLayout();
            #endregion

            #region search function
            // The autocomplete box binds to symbolList; suggestions are filled in its Populating
            // handler and handled again when the drop-down closes.
            Text_Contract.DataContext = symbolList;
            Text_Contract.Populating += Text_Contract_Populating;
            Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;
            #endregion
            
            #region 註冊事件
            // Each RegisterMessage names a pub-sub topic this control wants to receive, covering
            // column visibility, account changes, dock visibility, layout and symbol lookup.
            Func.RegisterMessage(this, "Watchlist_ChangeColumnShowHide", false);           

            Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
            Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "DockTrader_UpdateWatchList", false);

            Func.RegisterMessage(this, "DockTrader_Visible", false);
            Func.RegisterMessage(this, "DockTrader_Invisible", false);

            Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);

            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
            Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);

            Func.RegisterMessage(this, "DockTrader_OpenFindSymbolResult", false);
            Func.RegisterMessage(this, "Watchlist_AddSymbol", false);
            #endregion

            // Captions for two symbol statuses, looked up from resources with the given default
            // text.
            strSimStatus1 = Func.GetResource("TWWatchList.k65", "試撮").ToString();
            strSimStatus2 = Func.GetResource("TWWatchList.k67", "禁刪").ToString();

            // 存储是否改变涨跌标识颜色 如果设为0 跳动就不更新操作
            isUpdateChangeColor = Func.GetAppCommonProperty("TWWatchList_UpdateChangeColor", "1").ToString().Equals("1") ? true : false;

            // Builds the two parallel lists: RTDHeader holds captions and RTDList holds field
            // suffixes, matched by index.
            SetRTDToList();
            SetRTDMap();            

            Func.SendMessage(this, Define.MessageType.PubSubService, null, "DockTrader_RequestSelectedAccount"); //DockTrader_UniversalReinviaDatos要跳回AccountInfoChanged

            // Font size applies only when EnableFontSize is "1". For example, FontSize "3" with
            // DockTrader.FontSize.Large set to "15" gives 15; any value other than 1, 2 or 3 keeps
            // 13.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString().Equals("1"))
            {
                string fsz = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                double fntsz = 13;
                if (fsz.Equals("1"))
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out fntsz);
                }
                else if (fsz.Equals("2"))
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out fntsz);
                }
                else if (fsz.Equals("3"))
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out fntsz);
                }
                // The same size is copied to the combo, the add button, the grid and the search
                // box, because each sets its own font size.
                this.FontSize = fntsz;

                Group_combo.FontSize = this.FontSize;
                btnAddWatchList.FontSize = this.FontSize;
                myDataGrid.FontSize = this.FontSize;
                Text_Contract.FontSize = this.FontSize;
            }

            string s;
            // Int32.Parse is used here, so this setting has to hold a whole number.
            s = Func.GetAppCommonProperty("TWFutureQuote_Interval", "100").ToString();
            nInterval = Int32.Parse(s);

            #region 临时方案 调整GRID的指数显示
            // Every key is added exactly once to a dictionary created fresh for this instance, so
            // Add cannot meet a duplicate key here.
            Dict_Spotid.Add("FIMT1", "FIMTX");
            Dict_Spotid.Add("FIMT2", "FIMTX");
            Dict_Spotid.Add("FIMT4", "FIMTX");
            Dict_Spotid.Add("FIMT5", "FIMTX");

            Dict_Spotid.Add("TX1", "TXO");
            Dict_Spotid.Add("TX2", "TXO");
            Dict_Spotid.Add("TX4", "TXO");
            Dict_Spotid.Add("TX5", "TXO");
            #endregion
            
            // This placeholder becomes combo index 0. ReadWatchListFile never removes index 0, so
            // it has to be added before that method's queued work runs.
            Group_combo.Items.Add(Func.GetResource("TWWatchList.w01", null).ToString());

            ListFilePath = Prop.AppUsersRootPath + "TWWatchList.ini";
            ListFilePath_utf8 = Prop.AppUsersRootPath + "TWWatchList_utf8.ini";

            // ReadWatchListFile reads only ListFilePath_utf8, so the conversion and file check
            // have to come before it.
            ConvertFileToUtf8();
            CheckFile();
            
            // TechAppID falls back to "A00007" when no value is stored.
            strTechAppID = Func.GetAppGlobalPermanentData("TechAppID", "A00007", false).ToString();
            strTVChart = Func.GetResource("LanneLio.Component.DockWebCef.TVChart", "技術分析").ToString();

            //load file
            ReadWatchListFile();

            int fColumnCount = 0;
            // If the setting does not parse, TryParse leaves 0 and no columns are frozen.
            int.TryParse(Func.GetAppCommonProperty("TWWatchList_FrozenColumn", "0").ToString(), out fColumnCount);
            myDataGrid.FrozenColumnCount = fColumnCount;

        }
        #region Store WatchList
        /// <summary>
        /// Rebuilds dict_watchlist from the file. For example, a section G1 with keys k1=v1 and
        /// k2=v2 is stored as "k1=v1,k2=v2"; a section whose ReadKeys returns null is stored as "".
        /// </summary>
        private void StoreWatchList()
        {
            dict_watchlist.Clear();
            foreach (var section in TCoreAPI.Util.ReadSections(ListFilePath_utf8))
            {
                var data = new List<string>();
                var keys = TCoreAPI.Util.ReadKeys(section, ListFilePath_utf8);

                if (keys != null)
                {
                    foreach (var key in keys)
                    {
                        var value = TCoreAPI.Util.ReadString(section, key, "", ListFilePath_utf8, "utf-8");
                        data.Add(key + "=" + value);
                    }
                }

                // Uses the indexer rather than Add, so a section name met twice overwrites the
                // earlier entry instead of throwing.
                dict_watchlist[section] = String.Join(",", data);
            }
        }
        #endregion
        /// <summary>
        /// Decides whether the file has changed since the last snapshot. Only on a change does it
        /// rebuild the combo entries, then it always queues the selection of the saved index. All
        /// combo work is posted with BeginInvoke at Normal priority, so it runs in the order
        /// posted, after this method returns.
        /// </summary>
        private void ReadWatchListFile()
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[ReadWatchListFile] start");
            try
            {
                var sections = TCoreAPI.Util.ReadSections(ListFilePath_utf8);
                // With no sections, every group entry is removed and only the placeholder at index
                // 0 is kept.
                if (sections == null)
                {
                    //5. Reset combo when no section exists
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            //remove from the end to the start, the first one "--Please Select--" can not be removed.
                            while (Group_combo.Items.Count > 1)
                            {
                                Group_combo.Items.RemoveAt(Group_combo.Items.Count - 1);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }));
                }
                else
                {
                    //1. Store watchlist if dict is empty
                    Boolean isDiff = false;
                    // An empty snapshot, as on the first call, counts as a change so the combo is
                    // filled from the file.
                    if (dict_watchlist.Count == 0)
                    {
                        isDiff = true;
                        StoreWatchList();
                    }
                    else
                    {
                        
                        // Section names are compared as one joined string, so a reordering of
                        // sections counts as a change as well as an added or removed section.
                        String oldSectionString = String.Join(",", dict_watchlist.Keys);
                        String newSectionString = String.Join(",", sections);

                        //2-1.check file's section name is the same as the prev file or not
                        if (oldSectionString != newSectionString)
                        {
                            isDiff = true;
                        }
                        else
                        {
                            // Each section is rebuilt in the same "key=value" comma format that
                            // StoreWatchList uses, so the strings can be compared directly with
                            // the snapshot.
                            foreach (var section in sections)
                            {
                                var data = new List<string>();
                                var keys = TCoreAPI.Util.ReadKeys(section, ListFilePath_utf8);
                                if (keys != null)
                                {
                                    foreach (var key in keys)
                                    {
                                        var value = TCoreAPI.Util.ReadString(section, key, "", ListFilePath_utf8, "utf-8");
                                        data.Add(key + "=" + value);
                                    }
                                }
                                // dict_watchlist[section] is already a single joined string, so
                                // joining it alone returns it unchanged.
                                String oldSectionValueString = String.Join(",", dict_watchlist[section]);
                                String newSectionValueString = String.Join(",", data);
                                if (oldSectionValueString != newSectionValueString)
                                {
                                    isDiff = true;
                                    // The first differing section is enough to trigger a rebuild,
                                    // so the remaining sections are not read.
                                    break;
                                }
                            }
                        }

                    }

                    //2. Update the combo if needed
                    if (isDiff)
                    {
                        // The snapshot is refreshed before the combo updates are queued, so the
                        // next call compares against this file content.
                        StoreWatchList();

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Items are copied to a list first, because removing items from
                                // Group_combo.Items while enumerating it directly would invalidate
                                // the enumeration.
                                var itemsArray = Group_combo.Items.Cast<string>().ToList();
                                foreach (var item in itemsArray)
                                {
                                    // The item at index 0 is the placeholder and is never removed.
                                    if (Group_combo.Items.IndexOf(item) != 0)
                                    {
                                        // The combo holds names with trailing dots trimmed, so an
                                        // item stays if the file has it either bare or with one
                                        // trailing dot.
                                        if (!sections.Contains(item) && !sections.Contains(item + "."))
                                        {
                                            Group_combo.Items.Remove(item);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }));

                        //3.Iterate section from file and then update the combo
                        foreach (var section in sections)
                        {
                            // TrimEnd removes every trailing dot, so "A" and "A." both show as
                            // "A". section2 is declared inside the loop, so each queued lambda
                            // keeps its own name.
                            string section2 = section.TrimEnd('.');
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    // The Contains check keeps a name that is already listed, or
                                    // that two sections trim to, from being added twice.
                                    if (!Group_combo.Items.Contains(section2))
                                    {
                                        Group_combo.Items.Add(section2);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(this, ex);
                                }
                            }));

                        }
                    }
                }



                //4. change combo index
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // The index comes from UserSetting.ini, or "0" when that file is missing;
                        // a value that does not parse also gives 0.
                        if (Group_combo.Items.Count > 0)
                        {
                            string v = "0";
                            if (File.Exists(m_strFile))
                            {
                                v = TCoreAPI.Util.ReadString("TWWatchList", "TWWatchList_ComboBoxIndex", "0", m_strFile, "utf-8");
                            }
                            int index = 0;
                            Int32.TryParse(v, out index);
                            // With 3 items (indices 0 to 2), a stored 5 is out of range and
                            // selects 1, while a stored 2 selects 2 as saved.
                            if (index > 0 && index > Group_combo.Items.Count - 1)
                            {
                                Group_combo.SelectedIndex = 1;
                            }
                            else
                            {
                                Group_combo.SelectedIndex = index;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(this, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                // A failure here is only logged; any combo work already posted still runs.
                Logger.Exception(this, ex);
            }
        }


        /// <summary>
        /// Loads the 30 column captions from resources, each with default text. There is no data7,
        /// so the position after the caption for k06 holds the caption for k08.
        /// </summary>
        private void SetRTDToList()
        {
            String data1 = Func.GetResource("TWWatchList.k01", "合约").ToString();
            String data2 = Func.GetResource("TWWatchList.k02", "合约名").ToString();
            String data3 = Func.GetResource("TWWatchList.k03", "买价").ToString();
            String data4 = Func.GetResource("TWWatchList.k04", "卖价").ToString();
            String data5 = Func.GetResource("TWWatchList.k05", "最新价").ToString();
            String data6 = Func.GetResource("TWWatchList.k06", "涨跌").ToString();
            String data8 = Func.GetResource("TWWatchList.k08", "现量").ToString();
            String data9 = Func.GetResource("TWWatchList.k09", "成交量").ToString();
            String data10 = Func.GetResource("TWWatchList.k49", "合约代码").ToString();
            String data11 = Func.GetResource("TWWatchList.EndDate", "下市日期").ToString();
            String data12 = Func.GetResource("TWWatchList.BeginDate", "上市日期").ToString();
            String data13 = Func.GetResource("TWWatchList.Exchange", "交易所代码").ToString();
            String data14 = Func.GetResource("TWWatchList.k20", "买量").ToString();
            String data15 = Func.GetResource("TWWatchList.k21", "卖量").ToString();
            String data16 = Func.GetResource("TWWatchList.k22", "开盘价").ToString();
            String data17 = Func.GetResource("TWWatchList.k23", "昨结算价").ToString();
            String data18 = Func.GetResource("TWWatchList.k24", "最高价").ToString();
            String data19 = Func.GetResource("TWWatchList.k25", "最低价").ToString();
            String data20 = Func.GetResource("TWWatchList.k26", "涨停价").ToString();
            String data21 = Func.GetResource("TWWatchList.k27", "跌停价").ToString();
            String data22 = Func.GetResource("TWWatchList.k28", "结算价").ToString();
            String data23 = Func.GetResource("TWWatchList.k29", "昨收盘价").ToString();
            String data24 = Func.GetResource("TWWatchList.k30", "昨成交量").ToString();
            // Two captions are declared on this line; they are added in the order data25 then
            // data26.
            String data25 = Func.GetResource("TWWatchList.k32", "昨持仓量").ToString(); String data26 = Func.GetResource("TWWatchList.k31", "持仓量").ToString();
            String data27 = Func.GetResource("TWWatchList.Pos", "净仓").ToString();
            String data28 = Func.GetResource("TWWatchList.WrkBuys", "委買數量").ToString();
            String data29 = Func.GetResource("TWWatchList.WrkSells", "委賣數量").ToString();
            String data30 = Func.GetResource("TWWatchList.k73", "委買筆數").ToString();
            String data31 = Func.GetResource("TWWatchList.k74", "委賣筆數").ToString();
            //------------------------------------------------------

            RTDHeader.Add(data1);
            RTDHeader.Add(data2);
            RTDHeader.Add(data3);
            RTDHeader.Add(data4);
            RTDHeader.Add(data5);
            RTDHeader.Add(data6);
            // This is position 7 of both lists: the caption for k08 pairs with the LTQ entry in
            // RTDList.
            RTDHeader.Add(data8);
            RTDHeader.Add(data9);
            RTDHeader.Add(data10);
            RTDHeader.Add(data11);
            RTDHeader.Add(data12);
            RTDHeader.Add(data13);
            RTDHeader.Add(data14);
            RTDHeader.Add(data15);
            RTDHeader.Add(data16);
            RTDHeader.Add(data17);
            RTDHeader.Add(data18);
            RTDHeader.Add(data19);
            RTDHeader.Add(data20);
            RTDHeader.Add(data21);
            RTDHeader.Add(data22);
            RTDHeader.Add(data23);
            RTDHeader.Add(data24);
            RTDHeader.Add(data25);
            RTDHeader.Add(data26);
            RTDHeader.Add(data27);
            RTDHeader.Add(data28);
            RTDHeader.Add(data29);
            RTDHeader.Add(data30);
            RTDHeader.Add(data31);
        }

        /// <summary>
        /// Each entry is the closing part of a quoted argument pair such as "\",\"Bid\")", meant to
        /// follow text that ends inside an open quote. Its order matches RTDHeader entry by entry,
        /// for example position 3 is the bid caption and "Bid".
        /// </summary>
        private void SetRTDMap()
        {
            RTDList.Add("\",\"Instrument\")");
            RTDList.Add("\",\"Description\")");
            RTDList.Add("\",\"Bid\")");
            RTDList.Add("\",\"Ask\")");
            RTDList.Add("\",\"Last\")");
            RTDList.Add("\",\"Netchg\")");
            RTDList.Add("\",\"LTQ\")");
            RTDList.Add("\",\"Volumn\")");
            RTDList.Add("\",\"SymbolCode\")");
            RTDList.Add("\",\"EndDate\")"); //下市日期 本w合约无用
            RTDList.Add("\",\"BeginDate\")"); //上市日期 本w合约无用
            RTDList.Add("\",\"Exchange\")"); //交易所代码 本w合约无用
            RTDList.Add("\",\"BidVolumn\")"); //买量
            RTDList.Add("\",\"AskVolumn\")"); //卖量
            RTDList.Add("\",\"OpeningPrice\")"); //开盘价
            RTDList.Add("\",\"ReferencePrice\")"); //昨结算价
            RTDList.Add("\",\"HeightPrice\")"); // Height
            RTDList.Add("\",\"LowPrice\")"); // Low
            RTDList.Add("\",\"UpperLimitPrice\")"); // Uncing
            RTDList.Add("\",\"LowerLimitPrice\")"); // Lcing
            RTDList.Add("\",\"SettlementPrice\")"); // Sellprc
            RTDList.Add("\",\"YesterdayClosedPrice\")"); //昨收盘价
            RTDList.Add("\",\"YesterdayTradeVolumn\")"); //昨成交量
            RTDList.Add("\",\"YesterdayOpenInterest\")"); //昨持仓量
            RTDList.Add("\",\"OpenInterest\")"); //持仓量
            RTDList.Add("\",\"Pos\")");
            RTDList.Add("\",\"TotalBidVolume\")"); //委買數量
            RTDList.Add("\",\"TotalAskVolume\")"); //委賣數量
            RTDList.Add("\",\"TotalBidCount\")"); //委買筆數
            RTDList.Add("\",\"TotalAskCount\")"); //委賣筆數
        }
        /// <summary>
        /// F10 reaches WPF as a system key (Key.System), so the handler checks e.SystemKey rather
        /// than e.Key. It acts only when SelectedSymbol starts with "TC.S.".
        /// </summary>
        private void MyDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.F10 && SelectedSymbol.StartsWith("TC.S."))
            {
                Func.SendMessage(this, Define.MessageType.PubSub, SelectedSymbol, "WebBrowser_QuoteMonitor");
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a cell or a column
        /// header; a click on neither returns with nothing changed.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // iterative approach to get row item
            DependencyObject _dep = (DependencyObject)e.OriginalSource;
            while ((_dep != null) && !(_dep is DataGridCell) && !(_dep is DataGridColumnHeader))
            {
                _dep = VisualTreeHelper.GetParent(_dep);
            }

            if (_dep == null)
            {
                return;
            }

            if (_dep is DataGridCell)
            {
                (_dep as DataGridCell).Focus();
                // For a cell, the walk goes on up to the row, so the row's DataContext becomes the
                // selected item. After this loop _dep is no longer a header, so the header branch
                // below does not run for a cell click.
                while ((_dep != null) && !(_dep is DataGridRow))
                {
                    _dep = VisualTreeHelper.GetParent(_dep);
                }

                DataGridRow row = _dep as DataGridRow;
                Guard.NotNull(row, "row");
                myDataGrid.SelectedItem = row.DataContext;
            }

            if (_dep is DataGridColumnHeader)
            {
                var col = _dep as DataGridColumnHeader;
                // A header right-click records only the display index; the FrozenColumnCount
                // setting is not changed here.
                frozenColumnIndex = col.DisplayIndex;
            }
        }
		
		/// <summary>
		/// Replaces ".HOT" with "." plus month, but only for the five listed MX symbols. For
		/// example, "TC.F.TWF.MX3.HOT" with month "X" becomes "TC.F.TWF.MX3.X"; any other symbol is
		/// returned unchanged.
		/// </summary>
		private string CheckMXFHotSymbol(string symbol, string month)
        {
            string ret = symbol;
            if (ret.Equals("TC.F.TWF.MX1.HOT") || ret.Equals("TC.F.TWF.MX2.HOT") || ret.Equals("TC.F.TWF.MX3.HOT") || ret.Equals("TC.F.TWF.MX4.HOT") || ret.Equals("TC.F.TWF.MX5.HOT"))
            {
                ret = ret.Replace(".HOT", "." + month);
            }
            return ret;
        }
        #region watchlist 選一筆的資料Focus到合約
        /// <summary>
        /// Handles a left click on a grid cell: it publishes the selected row's symbol, and for a
        /// price column it first opens an order box.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The work is posted with BeginInvoke, so it runs after this handler returns and
                // reads SelectedItem and CurrentCell as they are at that time. Errors inside are
                // caught and logged by the inner catch.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    try
                    {
                        DependencyObject origionalSource = (DependencyObject)e.OriginalSource;
                        while ((origionalSource != null) && !(origionalSource is DataGridCell) && !(origionalSource is DataGridColumnHeader))
                        {
                            origionalSource = VisualTreeHelper.GetParent(origionalSource);
                        }
                        //datagridcell -> 用tag, datagridcolumnheader -> 用caption
                        if (origionalSource != null)
                        {
                            DataGridCell cell = origionalSource as DataGridCell;
                            if (cell != null)
                            {
                                // Clicks on the column whose header matches the k60 caption are
                                // ignored, so that column's controls handle their own clicks.
                                if (cell.Column != null && cell.Column.Header.ToString() == Func.GetResource("TWWatchList.k60", "功能").ToString())
                                {
                                    return;
                                }

                                // Nothing is sent when no row is selected or the selected item is
                                // not a QuoteData.
                                if (myDataGrid.SelectedIndex >= 0)
                                {
                                    QuoteData data = myDataGrid.SelectedItem as QuoteData;
                                    if (data != null)
                                    {
                                        TCoreAPI.DataObject obj = new TCoreAPI.DataObject();
                                        // The published symbol goes through CheckMXFHotSymbol, so
                                        // a listed ".HOT" MX symbol is sent with the row's month.
                                        obj.Symbol = CheckMXFHotSymbol(data.Symbol, data.Month);
                                        obj.SecurityName = data.C1;
                                        obj.StrParam = m_sMyLayoutName;

                                        // If IsTradeableFuture rejects the symbol, neither the
                                        // order box nor the I4_ChangeSymbol message is sent.
                                        if (!IsTradeableFuture(obj.Symbol))
                                        {
                                            return;
                                        }

                                        // 如果按买一卖一跟指针，让订单盒（OrderBox）接收数据。
                                        DataGridCellInfo currentCell = myDataGrid.CurrentCell;
                                        string MKG = Func.GetResource("TWWatchList.k05", "市價").ToString();
                                        string Bid = Func.GetResource("TWWatchList.k03", "買價").ToString();
                                        string Offer = Func.GetResource("TWWatchList.k04", "賣價").ToString();
                                        // The ▲ and ▼ sort markers are stripped so that a sorted
                                        // column still matches its plain caption.
                                        string selectedColumnHeader = currentCell.Column.Header.ToString().Replace("▲", "").Replace("▼", "");
                                        if (currentCell.Column != null && currentCell.Column.Header != null && (selectedColumnHeader.Equals(MKG) || selectedColumnHeader.ToString().Equals(Bid) || selectedColumnHeader.ToString().Equals(Offer)))
                                        {
                                            string price = "";
                                            double p;
                                            FrameworkElement fe = new FrameworkElement { DataContext = currentCell.Item };
                                            
                                            if (fe.Tag != null)
                                            {
                                                price = fe.Tag.ToString();
                                                if (!double.TryParse(price, out p))
                                                {
                                                    price = "";
                                                }
                                            }
                                            // The price comes from the clicked column: the k05
                                            // caption uses C4, k03 uses C2 and k04 uses C3. For
                                            // example, a click in the bid column passes the row's
                                            // C2 text as the price.
                                            if (selectedColumnHeader.Equals(MKG))
                                            {
                                                price = data.C4;
                                            }
                                            else if (selectedColumnHeader.Equals(Bid))
                                            {
                                                price = data.C2;
                                            }
                                            else if (selectedColumnHeader.Equals(Offer))
                                            {
                                                price = data.C3;
                                            }
                                            // The order box gets data.Symbol as stored, while the
                                            // message below carries the converted obj.Symbol.
                                            ShowOrderBox(2, data.Symbol, data.C1, 1, 1, price, "", this);
                                        }

                                        // Sent for every click that passes the earlier checks,
                                        // whether or not an order box was opened.
                                        Func.SendMessage(this, Define.MessageType.PubSubService, obj, "I4_ChangeSymbol");
                                        Logger.Debug(this, "2 send I4_ChangeSymbol " + obj.Symbol);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region ColumnDisplayIndexChanged
        /// <summary>
        /// Every column reorder saves the column settings at once, so the new order is kept.
        /// </summary>
        void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        #endregion
        #region MouseDoubleClick
        void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }
        #endregion
        #region Bid_Btn_Click
        /// <summary>
        /// Handles the bid button in a row. The button's Tag has to hold that row's QuoteData;
        /// otherwise the dereference throws and the exception is logged.
        /// </summary>
        private void Bid_Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (EnableOrderBox.Equals("0"))
                {
                    return;
                }
                QuoteData data = (sender as Button).Tag as QuoteData;
                // When C2 holds the same text as the bid caption, an empty price is passed;
                // otherwise C2 is passed as the price.
                if (data.C2 == Func.GetResource("TWWatchList.k03", "買價").ToString())
                {
                    ShowOrderBox(2, data.Symbol, data.C1, 1, 2, "", "", this);
                }
                else
                {
                    ShowOrderBox(2, data.Symbol, data.C1, 1, 2, data.C2, "", this);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
