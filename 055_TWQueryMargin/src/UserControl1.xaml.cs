using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TCTradeWrapperAPILib;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Windows.Data;
using System.IO;

namespace TWQueryMargin
{
    public partial class UserControl1 : UserControl, IDisposable
    {
        #region Variables
        /// <summary>
        /// Stays null until InitTradeAPI runs on its own thread, so several callers check it for
        /// null before use; it is assigned before Connect is called.
        /// </summary>
        private CTCTradeAPIEx TradeAPI = null; /// 下單API物件

        /// <summary>
        /// True only when Connect returned a positive value; ReleaseTradeAPI sets it back to false
        /// after logging out.
        /// </summary>
        private bool bTradeAPIconnect = false;

        /// <summary>
        /// Holds "OB" for the foreign side, "Domestic" for the local side, or "" when no row is
        /// selected; SetData sets it from the selected row's display text, and the column methods
        /// use it to choose between the OB and domestic lists. The setter stores only a changed
        /// value, so assigning the current value does nothing.
        /// </summary>
        public string SelectMarginType {
            get { return _SelectMarginType; }
            set
            {
                if (value != _SelectMarginType)
                {
                    _SelectMarginType = value;
                }
            }
        }

        private string _SelectMarginType = "";

        /// <summary>
        /// Compared with AccMask in margin updates and with BrokerID + "-" + Account of each margin
        /// row, so it must use the same BrokerID-Account form as the keys of the account map and of
        /// DictionaryMarginCount.
        /// </summary>
        private string strCurAccountName = string.Empty; //目前帳號

        /// <summary>
        /// Broker and account that GetMarginData passes to QueryAccountData.
        /// </summary>
        private string strCurBroker = string.Empty; //目前經紀商

        private string strCurAccount = string.Empty; // 目前帳號

        /// <summary>
        /// Display currency saved by the reload button; GetCurAccMarginData prefers it over every
        /// other choice and then clears it, so it applies to a single refresh.
        /// </summary>
        private string strReloadCurreny = string.Empty;//重新查詢指定幣別

        /// <summary>
        /// Taken from the text before '|' in the parent grid's DataContext; it is the last fallback
        /// when GetCurAccMarginData chooses which row to select.
        /// </summary>
        private string strLastCurreny = string.Empty;//上一個幣別

        /// <summary>
        /// Last row count reported per account key by type-5 updates. InitMarginDataList reads rows
        /// 0 to count-1 for the current account (0 when the key is absent), and an account switch
        /// queues a refresh only once this holds at least one entry.
        /// </summary>
        private Dictionary<string, int> DictionaryMarginCount = null; //按callback次數計數

        /// <summary>
        /// Rows of the currency combo box, one per account currency and side; it is filled through
        /// dispatcher jobs and shown through the sorted view below.
        /// </summary>
        private ObservableCollection<MarginData> MarginDataList = null;//client端獲得的帳戶數據

        /// <summary>
        /// Sorted view over MarginDataList: OB descending, then CurrencyToClient ascending, so rows
        /// whose OB text is "2" come before rows whose OB text is "1".
        /// </summary>
        private ListCollectionView view = null;

        /// <summary>
        /// Grid rows, one per shown figure; ReloadColumns rebuilds it and UpdateColumns changes the
        /// existing rows' values and colours in place.
        /// </summary>
        private ObservableCollection<ColumnMarginData> ColumnMarginDataList = null; //表格中每行號的數據

        /// <summary>
        /// Domestic column titles, one for each slot from 1 to nColumnsize whose entry in
        /// marginColumnUserVisible is not "0"; AddShowData fills col_showdata and col_different in
        /// the same slot order, so index i in all three lists refers to the same figure.
        /// </summary>
        public List<string> col_name = null; //國內權益數行號

        /// <summary>
        /// Foreign counterpart of col_name, filtered by marginColumnUserVisibleOB; index i lines up
        /// with col_showdataOB and col_differentOB.
        /// </summary>
        public List<string> col_nameOB = null; //國外權益數行號

        private List<string> col_showdata = null; //國內權益數每行號的數據

        private List<string> col_showdataOB = null; //國外權益數每行號的數據

        /// <summary>
        /// Change flag per shown domestic figure; UpdateColumns turns true into Foreground_Up and
        /// false into Foreground_Par.
        /// </summary>
        public List<bool> col_different = null; //國內行號數據是否有更新

        public List<bool> col_differentOB = null; //國外行號數據是否有更新

        /// <summary>
        /// User show/hide flags as "1"/"0" text, indexed like col_name; RestoreColumnSetting loads
        /// them, ModifyColumnSetting changes them, and any value other than "0" shows the row.
        /// </summary>
        public List<string> col_visible = null; //國內權益數顯示/隱藏

        public List<string> col_visibleOB = null; //國外權益數顯示/隱藏

        /// <summary>
        /// Split from a comma-separated property: slot n (1-based) is offered only when the array
        /// has at least n entries and entry n-1 is not "0". Unlike col_visible, this filter decides
        /// which figures exist in the lists at all.
        /// </summary>
        private string[] marginColumnUserVisible = null;    // 權益數使用者欄位顯示
        private string[] marginColumnUserVisibleOB = null;  // 國外權益數使用者欄位顯示

        /// <summary>
        /// One-shot timer for the reload button: due in 100000 ms with period 0, so ReloadTimeOut
        /// runs once on a thread-pool thread each time it is armed.
        /// </summary>
        System.Threading.Timer reloadTimer = null;

        /// <summary>
        /// One-shot timer for the night query with the same 100000 ms due time; NightTimeOut runs
        /// when it fires.
        /// </summary>
        System.Threading.Timer nightTimer = null;

        /// <summary>
        /// Set on the first Loaded event so that framework messages are registered only once even
        /// when Loaded is raised again.
        /// </summary>
        private bool Isload = false;

        /// <summary>
        /// Number of column slots, parsed from a resource; it stays 0 when the resource is missing
        /// or not a number, and then every column list stays empty.
        /// </summary>
        int nColumnsize = 0;   //預設權益數顯示欄位數量

        /// <summary>
        /// True between the Loaded and Unloaded events.
        /// </summary>
        bool isLoaded2 = false;

        /// <summary>
        /// Display currency selected before a refresh, saved by SetData and by InitMarginDataList;
        /// GetCurAccMarginData reselects it and clears it once the row is found.
        /// </summary>
        string strCurrencyBeforeUpdate = "";

        /// <summary>
        /// True between DockTrader_PopupLayoutBegin and DockTrader_PopupLayoutEnd messages that
        /// name this panel's layout.
        /// </summary>
        bool IsPopup = false;

        #region 多版面
        /// <summary>
        /// Set by DockTrader_LayoutChanging; an Unloaded event arriving while it is set puts 1 into
        /// m_nDockLayoutChanging, and each Loaded event resets both fields.
        /// </summary>
        private bool IsDockLayoutChanging = false;
        private int m_nDockLayoutChanging = 0;
        /// <summary>
        /// Read once at construction; passed to Connect and compared with four system names to
        /// decide whether the night query button is shown.
        /// </summary>
        private string m_strTCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
        /// <summary>
        /// Dock layout that holds this panel, taken from the Tag chain of the parent grids or from
        /// a DockTrader_SetLayoutName message; visibility and popup messages are acted on only when
        /// their layout name equals this value.
        /// </summary>
        private string m_sMyLayoutName = "";
        #endregion

        /// <summary>
        /// Last itemCount logged per "dataType,AccMask" key, so LogOnAccountUpdate writes a line
        /// only when a count is new or has changed.
        /// </summary>
        Dictionary<string, int> dict_log = new Dictionary<string, int>();
        /// <summary>
        /// Account record for strCurAccountName, set on an account switch and by NightQueryMargin;
        /// it can stay null when the account is not in the map.
        /// </summary>
        ADIAccount m_NowAccount;
        /// <summary>
        /// Accounts with Status 2 from the latest type-1 update, keyed BrokerID-Account; each such
        /// update clears and rebuilds it.
        /// </summary>
        ConcurrentDictionary<string, ADIAccount> m_mapAcc2ADIAccount = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Latest day row per "BrokerID-Account,CurrencyToClient,OB" key; SetNightData compares
        /// night figures against these rows to set the change flags.
        /// </summary>
        ConcurrentDictionary<string, MarginData> dict_marginData = new ConcurrentDictionary<string, MarginData>();
        /// <summary>
        /// Night rows under the same key form as dict_marginData; cleared on the UI thread before
        /// each night result file is read.
        /// </summary>
        ConcurrentDictionary<string, MarginData> m_dicNightMarginData = new ConcurrentDictionary<string, MarginData>();
        /// <summary>
        /// Refresh requests; doGetCurAccMargin empties it completely before one refresh, so
        /// requests that arrive close together lead to a single refresh.
        /// </summary>
        ConcurrentQueue<string> GetCurAccMarginQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Created by the first refresh request and resumed by later ones; Dispose disposes it.
        /// </summary>
        Worker_GetCurAccMargin worker_GetCurAccMargin;

        /// <summary>
        /// Night-query request index per account key; TradeAPI_OnGeneralQueryReturn ignores any
        /// result whose index is not among these values.
        /// </summary>
        Dictionary<string, int> m_dicAccountIndex = new Dictionary<string, int>();
        /// <summary>
        /// Last index handed out; each new account increments it first, so the first account gets
        /// 1.
        /// </summary>
        int m_intIndex = 0;
        ConcurrentDictionary<string, MarginData> m_dicNightMargin = new ConcurrentDictionary<string, MarginData>();

        /// <summary>
        /// When false the night button opens the NightQueryMarginView dialog; when true it sends
        /// the night query at once.
        /// </summary>
        public bool m_bIsButtonOKClick = false;
        NightQueryMarginView NightQueryMarginWindow;
        #endregion

        /// <summary>
        /// Sets up the UI before any data exists: disables both buttons and shows the loading text,
        /// picks night-button visibility, applies the font size, reads the column settings, creates
        /// the collections and the sorted view, shares one context menu, builds the column titles
        /// and flags, and finally starts InitTradeAPI on a new thread. InitColumnName must run
        /// before RestoreColumnSetting, because the padding of the visibility flags is sized by the
        /// title counts.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();

            try
            {             
                // 將要取得資料的UI元件
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    Btn_Reload.IsEnabled = false;
                    Button_NightQuery.IsEnabled = false;
                    tbLoading.Text = Func.GetResource("TWQueryMargin.k04") as string;  // 載入中
                    border_loading.Visibility = Visibility.Visible;
                }));

                #region 頻道
                // The night query button is shown only for these four system names and collapsed
                // for every other name.
                if (m_strTCSystemName.Equals("PRIBETRO") || m_strTCSystemName.Equals("FBUAT")
                    || m_strTCSystemName.Equals("ICEDEV64") || m_strTCSystemName.Equals("ICEUAT64"))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        Button_NightQuery.Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        Button_NightQuery.Visibility = Visibility.Collapsed;
                    }));
                }
                #endregion

                // 當字體大小的設定開關為打開（EnableFontSize = 1）時
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1") == "1")
                {
                    // 取得字體大小設定值
                    // 1: 小; 2: 中; 3: 大
                    var mSize = Func.GetAppGlobalPermanentData("FontSize", "2");
                    // Setting 1, 2 or 3 picks the small, medium or large property, whose defaults
                    // are 11, 13 and 15; any other setting keeps 13.
                    var FS = 13.0;
                    if (mSize == "1")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out FS);
                    }
                    else if (mSize == "2")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out FS);
                    }
                    else if (mSize == "3")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out FS);
                    }
                    // The same size goes to the control, the grid, the currency box, the failure
                    // text and the night button.
                    this.FontSize = FS;
                    myDataGrid.FontSize = FS;
                    CBtn_Currency.FontSize = FS;
                    txt_QueryFailed.FontSize = FS;
                    Button_NightQuery.FontSize = FS;
                }

                // An empty property splits into one empty entry, which counts as shown for slot 1
                // only; all later slots are left out because the array is too short.
                marginColumnUserVisible = Func.GetAppCommonProperty("TWQueryMargin.UserColumnVisible", "").ToString().Split(',');  // 預設使用者欄位顯示
                marginColumnUserVisibleOB = Func.GetAppCommonProperty("TWQueryMargin.UserColumnVisibleOB", "").ToString().Split(',');   // 預設使用者欄位顯示

                // A missing or non-numeric resource leaves nColumnsize at 0.
                int.TryParse(Func.GetResource("TWQueryMargin.columnsize") as string, out nColumnsize);

                DictionaryMarginCount = new Dictionary<string, int>();
                MarginDataList = new ObservableCollection<MarginData>();
                // The view wraps MarginDataList, and DeferRefresh postpones sorting until both
                // sort keys are added.
                view = new ListCollectionView(MarginDataList);
                using (view.DeferRefresh())
                {
                    view.SortDescriptions.Add(new SortDescription("OB", ListSortDirection.Descending));
                    view.SortDescriptions.Add(new SortDescription("CurrencyToClient", ListSortDirection.Ascending));
                }
                // The combo box is bound to the sorted view, so SelectedIndex counts positions in
                // the view rather than in MarginDataList.
                CBtn_Currency.ItemsSource = view;

                ColumnMarginDataList = new ObservableCollection<ColumnMarginData>();

                myDataGrid.ItemsSource = ColumnMarginDataList;

                col_name = new List<string>();
                col_nameOB = new List<string>();

                col_showdata = new List<string>();
                col_showdataOB = new List<string>();

                col_different = new List<bool>();
                col_differentOB = new List<bool>();

                // One context menu serves the grid and both header texts, so its column-setting
                // item is reachable from each of them.
                myDataGrid.ContextMenu = this.CreateContentMenu();
                this.txt_ColumnHeader.ContextMenu = this.myDataGrid.ContextMenu;
                this.txt_CurrencyHeader.ContextMenu = this.myDataGrid.ContextMenu;

                // Titles first, then flags: RestoreColumnSetting pads the flag lists up to
                // col_name.Count and col_nameOB.Count.
                InitColumnName();
                RestoreColumnSetting();  //取得欄位設定

                // InitTradeAPI runs on a new thread, so the Connect call inside it happens off the
                // constructor's thread.
                if (TradeAPI == null)
                {
                    Thread th = new Thread(InitTradeAPI);
                    th.Start();
                }
             }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// For each slot from 1 to nColumnsize, adds the title resource
        /// "TWQueryMargin.column&lt;n&gt;" to the domestic list when the domestic setting shows
        /// that slot, and to the foreign list when the foreign setting does; both sides read the
        /// same title resource. Example: nColumnsize 3 with domestic setting "1,0,1" gives titles
        /// for slots 1 and 3.
        /// </summary>
        private void InitColumnName()
        {
            try
            {
                for (int wintop = 1; wintop <= nColumnsize; wintop++)
                {
                    // The length test comes first, so a short setting array drops the remaining
                    // slots instead of throwing.
                    if ((marginColumnUserVisible.Length >= wintop) && (marginColumnUserVisible[wintop - 1] != "0"))
                    {
                        string name = Func.GetResource("TWQueryMargin.column" + wintop.ToString()) as string;
                        col_name.Add(name);
                    }
                        

                    if ((marginColumnUserVisibleOB.Length >= wintop) && (marginColumnUserVisibleOB[wintop - 1] != "0"))
                    {
                        string ob_name = Func.GetResource("TWQueryMargin.column" + wintop.ToString()) as string;
                        col_nameOB.Add(ob_name);
                    }
                        
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #region UserControl 開關事件

        /// <summary>
        /// On the first load, registers for the framework messages; on every load, clears the
        /// layout-change state and, while the layout name is unknown, tries the parent grids and
        /// then asks the framework. DockTrader_SelectedAccount is registered before
        /// DockTrader_RequestSelectedAccount is sent.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded2 = true;
                if (!Isload)
                {
                    Isload = true;

                    #region 多版面
                    Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                    Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                    Func.SendMessage(this, MessageType.Set, null, "DockTrader_RequestSelectedAccount");
                    Func.RegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.RegisterMessage(this, "DockTrader_Visible");
                    Func.RegisterMessage(this, "DockTrader_Invisible");
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.RegisterMessage(this, "DockTrader_LayoutChanging");
                    #endregion
                }

                #region 多版面
                    // A new load ends any layout change that was in progress when the panel was
                    // unloaded.
                    m_nDockLayoutChanging = 0;
                    IsDockLayoutChanging = false;

                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        // The layout name is the Tag text of a Grid that sits in the Tag of the
                        // control holding this panel's parent Grid; any missing link leaves the
                        // name empty.
                        var m_FatherGrid = this.Parent as Grid;
                        if (m_FatherGrid != null)
                        {
                            var m_ParentParentGrid = (m_FatherGrid.Parent as Control)?.Tag as Grid;
                            if (m_ParentParentGrid != null)
                            {
                                var MyLayoutName = m_ParentParentGrid.Tag as string;
                                if (MyLayoutName != null)
                                {
                                    m_sMyLayoutName = MyLayoutName;
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            // OnFrameworkMessageEx accepts a name only from a
                            // DockTrader_SetLayoutName message that carries this control's hash
                            // code.
                            Func.SendMessage(this, MessageType.Set, null, "DockTrader_GetLayoutName");
                        }
                    }
                #endregion
            }
            catch(Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// Treats an unload with no parent as final: disposes timers and worker, releases the trade
        /// client on a new thread, and queues the unregistration and the clearing of every list to
        /// the dispatcher. An unload while a parent is still set keeps all state.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded2 = false;

                #region 多版面
                // Records that the unload happened during a layout change.
                if (IsDockLayoutChanging)
                {
                    m_nDockLayoutChanging = 1;
                }
                #endregion

                if (this.Parent == null)
                {
                    Dispose();
                    if (TradeAPI != null)
                    {
                        Thread th = new Thread(ReleaseTradeAPI);
                        th.Start();
                    }

                    // The clearing is queued to the dispatcher, so it runs after this handler has
                    // returned.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                            Func.UnRegisterMessage(this, "DockTrader_LastSymbol");

                            #region 多版面
                            Func.UnRegisterMessage(this, "DockTrader_Visible");
                            Func.UnRegisterMessage(this, "DockTrader_Invisible");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                            Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                            Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                            #endregion

                            // Data, flag and title lists are cleared together, since their indexes
                            // only line up with each other.
                            col_showdata.Clear();
                            col_showdataOB.Clear();
                            col_different.Clear();
                            col_differentOB.Clear();
                            col_name.Clear();
                            col_nameOB.Clear();

                            col_visible.Clear();
                            col_visibleOB.Clear();

                            // Clearing the grid rows and the currency rows empties both bound
                            // controls.
                            ColumnMarginDataList.Clear();
                            MarginDataList.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........1");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true);
                        }
                    }));
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
           
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Builds a menu with one item tagged 1, which subitem_Click maps to the column settings
        /// window; a failure is logged and the menu is still returned, possibly empty.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem subColumnitem = new MenuItem();
                subColumnitem.Header = Func.GetResource("TWQueryMargin.OpenColumnSetting", "Column Setting").ToString();
                // The tag is the number subitem_Click switches on.
                subColumnitem.Tag = 1;
                subColumnitem.FontSize = 14;
                subColumnitem.Click += new RoutedEventHandler(subitem_Click);
                contextMenu.Items.Add(subColumnitem);
            }
            catch(Exception ee)
            {   
                WriteLog(string.Format("{0}", ee), true);
            }
            return contextMenu;
        }

        /// <summary>
        /// Dispatches on the menu item's Tag: 1 opens the column settings window, 2 sends the
        /// selected row's SetCurrency as DockTrader_TitleCurrency when it is not empty. Only tag 1
        /// is created by CreateContentMenu; a sender that is not a MenuItem or a non-numeric tag
        /// throws and is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem Subitem = sender as MenuItem;
                int tab = int.Parse(Subitem.Tag.ToString());

                switch (tab)
                {
                    case 1:
                        // The mouse position relative to the item is converted to screen
                        // coordinates.
                        Point location = Mouse.GetPosition(Subitem);
                        Point point = Subitem.PointToScreen(location);
                        ShowSettingWindow(point);//欄位設定window
                        break;
                    case 2:
                        MarginData data = CBtn_Currency.SelectedItem as MarginData;
                        if (data != null)
                        {
                            if (!string.IsNullOrEmpty(data.SetCurrency))
                                Func.SendMessage(this, MessageType.Set, data.SetCurrency, "DockTrader_TitleCurrency");
                        }
                        break;
                }
            }
            catch(Exception ee)
            { 
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        #endregion

        #region 欄位調整視窗

        //欄位設定 開啟視窗
        private void ShowSettingWindow(Point point)
        {
            try
            {
                // The window is given this control and owned by its window; ShowDialog blocks
                // until it closes.
                ColumnSettingWindow win = new ColumnSettingWindow(this);
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            catch(Exception ee)
            {  
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        //使用欄位設定
        public void ModifyColumnSetting(ColumnSettingWindow win)
        {
            try
            {
                // Copies the window's check boxes in order onto the flags of the side now
                // selected: checked becomes "1", unchecked "0". Entry i of win.colDatas must match
                // entry i of col_visible or col_visibleOB; with more entries than flags the
                // indexer throws, earlier flags stay changed and nothing is saved.
                int index = 0;
                foreach (ColumnData data in win.colDatas)
                {
                    if (SelectMarginType == "OB")
                    {
                        if (data.Check)
                        {
                            col_visibleOB[index] = "1";
                        }
                        else
                        {
                            col_visibleOB[index] = "0";
                        }
                    }
                    else 
                    {
                        if (data.Check)
                        {
                            col_visible[index] = "1";
                        }
                        else
                        {
                            col_visible[index] = "0";
                        }
                    }
                    index++;
                }

                // Saves first, then rebuilds the grid rows from the new flags.
                SaveColumnSetting();
                ReloadColumns();
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region  欄位設定 儲存/還原

        //存使用者欄位設定
        private void SaveColumnSetting()
        {
            try
            {
                // Writes the current side's flags in two places: a DockTrader_WriteUserSetting
                // message of the form "<display currency>|<flags>" and the common property for
                // that side. Example: a selected row shown as "F-USD" with flags 1,0,1 sends
                // "F-USD|1,0,1"; with nothing selected the text before '|' is empty.
                string str = string.Empty;
                MarginData data = CBtn_Currency.SelectedItem as MarginData;
                if (data  != null)
                {
                    str = data.DisplayCurrency;
                }

                // A side other than "OB", including "", saves the domestic flags.
                if (SelectMarginType == "OB")
                {
                    //存使用者欄位設定到.ini
                    Func.SendMessage(this, MessageType.Set, (str + "|" + string.Join(",", col_visibleOB.ToArray())), "DockTrader_WriteUserSetting");
                    Func.SetAppCommonProperty("TWQueryMargin.ColumnVisibleOB", string.Join(",", col_visibleOB.ToArray()));
                }
                else
                {
                    Func.SendMessage(this, MessageType.Set, (str + "|" + string.Join(",", col_visible.ToArray())), "DockTrader_WriteUserSetting");
                    Func.SetAppCommonProperty("TWQueryMargin.ColumnVisible", string.Join(",", col_visible.ToArray()));
                }   
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        //還原欄位設定
        private void RestoreColumnSetting()
        {
            try
            {
                // When the parent grid's DataContext holds "currency|flags" text, only the part
                // before '|' is kept, and only when a '|' is present.
                if (this.Parent != null && this.Parent is Grid)
                {
                    string context = (this.Parent as Grid).DataContext as string;
                    string[] strContext = context.Split('|');
                    if (strContext.Length > 1)
                    {
                        strLastCurreny = strContext[0];
                    }
                }

                // Each side compares the stored flag text with the default text by length only; a
                // stored value of a different length is replaced by the default and written back.
                // Example: default "1,1,1" and stored "0,1,1" have equal length, so the stored
                // value is kept.
                string defaultStr = Func.GetAppCommonDefaultProperty("TWQueryMargin.ColumnVisible", "").ToString();
                string str = Func.GetAppCommonProperty("TWQueryMargin.ColumnVisible", "").ToString();
                if (defaultStr.Length != str.Length)
                {
                    str = defaultStr;
                    Func.SetAppCommonProperty("TWQueryMargin.ColumnVisible", str);
                }

                string defaultStrOB = Func.GetAppCommonDefaultProperty("TWQueryMargin.ColumnVisibleOB", "").ToString();
                string OBstr = Func.GetAppCommonProperty("TWQueryMargin.ColumnVisibleOB", "").ToString();
                if (defaultStrOB.Length != OBstr.Length)
                {
                    OBstr = defaultStrOB;
                    Func.SetAppCommonProperty("TWQueryMargin.ColumnVisibleOB", OBstr);
                }

                // An empty value means 14 flags all set to "1".
                if (str == "")
                {
                    str = "1,1,1,1,1,1,1,1,1,1,1,1,1,1";
                }
                if (OBstr == "")
                {
                    OBstr = "1,1,1,1,1,1,1,1,1,1,1,1,1,1";
                }

                string[] strSplit = str.Split(new char[] { ',' });
                col_visible = new List<string>(strSplit);
                // Pads with "0" so that every title has a flag. Example: 14 titles and a stored
                // "1,1,1" add 11 "0" entries, which hides the extra columns.
                if (col_visible.Count < col_name.Count)
                {
                    for (int fillsize = 1;fillsize<= col_name.Count - strSplit.Length; fillsize++)
                    {
                        col_visible.Add("0");
                    }
                }

                strSplit = OBstr.Split(new char[] { ',' });
                col_visibleOB = new List<string>(strSplit);
                // Same padding for the foreign flags, sized by the foreign title count.
                if (col_visibleOB.Count < (col_nameOB.Count))
                { 
                    for (int fillsize = 1; fillsize <= (col_nameOB.Count) - strSplit.Length; fillsize++)
                    {
                        col_visibleOB.Add("0");
                    }                    
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region Trade API

        /// <summary>
        /// Creates the panel's own trade client (as 042 creates its own), wires its account,
        /// command and query events and connects it to the trading core; the account list arrives
        /// at once, and each usable account's margin is then asked for.
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                // Events are attached before Connect is called.
                CTCTradeAPIEx api = new CTCTradeAPIEx();
                api.OnCommandMsg += TradeAPI_OnCommandMsg;
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                api.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                // The field is set before Connect, because TradeAPI_OnAccountUpdate reads it and
                // skips account rows while it is null.
                TradeAPI = api;
                // A positive result from Connect counts as connected.
                bTradeAPIconnect = api.Connect(".", m_strTCSystemName, TCoreAPI.Util.RSADecrypt(Prop.AppServiceKey), 0) > 0;
                // Asks for type-5 (margin) data once for each account already in the map when this
                // line runs.
                foreach (ADIAccount acc in m_mapAcc2ADIAccount.Values)
                {
                    api.QueryAccountData(5, acc.BrokerID, acc.Account);
                }
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>Detaches the trade client's events and logs it out.</summary>
        private void ReleaseTradeAPI()
        {
            // Events are detached before Logout, so no callback reaches this control while the
            // client shuts down.
            try
            {
                TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                TradeAPI.OnGeneralQueryReturn -= TradeAPI_OnGeneralQueryReturn;
                TradeAPI.Logout();
                bTradeAPIconnect = false;
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {

        }

        /// <summary>
        /// Writes a log line the first time a (dataType, AccMask) pair is seen and afterwards only
        /// when itemCount changes. Example: counts 3, 3 and 4 for type 5 and one account log the
        /// first 3 and the 4.
        /// </summary>
        private void LogOnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                int current;
                if (dict_log.TryGetValue(dataType.ToString() + "," + AccMask, out current))
                {
                    if (current != itemCount)
                    {
                        dict_log[dataType.ToString() + "," + AccMask] = itemCount;
                        Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "][TradeAPI_OnAccountUpdate] " + "dataType=" + dataType.ToString() + " AccMask=" + AccMask + " itemCount=" + itemCount.ToString());
                    }
                }
                else
                {
                    dict_log[dataType.ToString() + "," + AccMask] = itemCount;
                    Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "][TradeAPI_OnAccountUpdate] " + "dataType=" + dataType.ToString() + " AccMask=" + AccMask + " itemCount=" + itemCount.ToString());
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary> 
        /// 有Account相關資料更新時觸發本事件，請參考CoreAPI函式庫使用說明。
        /// </summary>
        /// <param name="dataType">
        /// 查詢的資料類別: 1.帳號; 5.權益數
        /// </param>
        /// <param name="AccMask">
        /// 當AccData的上下文狀況為一筆一筆資料，則此欄位表示為此筆資料的登入帳號+Mask。
        /// 當AccData上下文狀況為全部的資料，則此欄位表示為哪一組登入帳號+Mask查詢之資料。
        /// </param>
        /// <param name="itemCount">當AccData的上下文狀況為一筆一筆資料時，本欄位沒有任何意義；如果為全部的資料時，本欄位代表本次共傳送多少筆訊息出來。</param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                // Type 1 rebuilds the account map; type 5 brings either a negative code (-100,
                // -200 or -300) or a row count for one account, and a count for the current
                // account triggers a refresh. Other types are ignored.
                switch (dataType)
                {
                    //當帳號資料更新時(新/刪/改帳號)
                    case 1:
                        LogOnAccountUpdate(dataType, AccMask, itemCount);
                        // The map is cleared first, so an account missing from the new list
                        // disappears, and it is then rebuilt from rows 0 to itemCount-1.
                        m_mapAcc2ADIAccount.Clear();
                        for (int i = 0; i < itemCount; i++)
                        {
                            if (TradeAPI != null)
                            {
                                ADIAccount adiAcc = new ADIAccount();
                                // Only rows read with a return of 1 and Status 2 enter the map.
                                if (TradeAPI.GetAccountData(dataType, i, "", adiAcc) == 1)
                                {
                                    if (adiAcc.Status == 2)
                                    {
                                        m_mapAcc2ADIAccount[adiAcc.BrokerID + "-" + adiAcc.Account] = adiAcc;
                                    }
                                }
                            }
                        }

                        ///處理所有帳號更新狀況(帳號登入登出狀況等)
                        if (itemCount == 0)
                        {
                            // An empty account list clears the grid rows and the currency rows on
                            // the UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                try
                                {
                                    ColumnMarginDataList.Clear();
                                    MarginDataList.Clear();
                                    Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........2");
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERR, this, "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }

                        break;

                    case 5:

                        LogOnAccountUpdate(dataType, AccMask, itemCount);
                        // -100 is logged by the call above and otherwise ignored.
                        if (itemCount == -100)
                        {                          
                            return;
                        }
                        if (itemCount == -200)
                        {
                            // -200 re-enables both buttons and shows the k07 text, falling back to
                            // "查詢失敗", in the loading panel without changing whether the panel is
                            // shown.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                try
                                {
                                    Btn_Reload.IsEnabled = true;
                                    Button_NightQuery.IsEnabled = true;
                                    tbLoading.Text = Func.GetResource("TWQueryMargin.k07", "查詢失敗") as string;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERR, this, "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));                            
                            return;
                        }
                        if (itemCount == -300)
                        {
                            // -300 does the same with the k08 text, falling back to "不支援此功能".
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                try
                                {
                                    Btn_Reload.IsEnabled = true;
                                    Button_NightQuery.IsEnabled = true;
                                    tbLoading.Text = Func.GetResource("TWQueryMargin.k08", "不支援此功能") as string;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERR, this, "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));                             
                            return;
                        }


                        if (itemCount >= 0)
                        {
                            // The count is stored for every account, so a later switch to that
                            // account can read its rows without a new query.
                            DictionaryMarginCount[AccMask] = itemCount;

                            // Only an update for the current account starts a refresh.
                            if (!string.IsNullOrEmpty(strCurAccountName) && strCurAccountName == AccMask)
                            {
                                /// 帳號第一次顯示錯誤時開放
                                if (MarginDataList.Count == 0)
                                {
                                    // With no rows yet, the grid's source is put back (the reload
                                    // button sets it to null) and the loading panel is hidden,
                                    // synchronously, before the refresh is queued.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            if (myDataGrid.ItemsSource == null)
                                            {
                                                myDataGrid.ItemsSource = ColumnMarginDataList;
                                            }
                                            border_loading.Visibility = Visibility.Collapsed;
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteLog(string.Format("{0}", ex), true);
                                        }
                                    }));
                                }

                                // Each request adds a token; the worker is created once and
                                // resumed afterwards, and doGetCurAccMargin drains every token
                                // before a single refresh.
                                GetCurAccMarginQueue.Enqueue("GetCurAccMargin");
                                if (worker_GetCurAccMargin == null)
                                {
                                    worker_GetCurAccMargin = new Worker_GetCurAccMargin(this);
                                    worker_GetCurAccMargin.Start();
                                }
                                else
                                {
                                    worker_GetCurAccMargin.Resume();
                                }
                            }
                        }
                        break;
                }
            }
            catch(Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }


        #endregion

        #region 透過市值，初始化此帳號MarginDataList

        /// <summary>
        /// MarginDataList內有此帳號幣別市值
        /// </summary>

        private void InitMarginDataList()
        {
            try
            {
                // Runs off the UI thread: reads the current account's margin rows from the trade
                // client and turns each into a MarginData of display strings, posting UI changes
                // to the dispatcher. The record at index -1 is read first; its ErrorCode sets or
                // clears the failure text, and its success clears the currency list. Then rows 0
                // to count-1 are read.
                int count = 0;
                if (DictionaryMarginCount.ContainsKey(strCurAccountName))
                    count = DictionaryMarginCount[strCurAccountName];
                Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "] [InitMarginDataList] Name=" + strCurAccountName + " Count=" + count.ToString());

                // Taken from the foreign base-currency row and copied onto that row and every row
                // processed after it; rows processed before it carry 0.
                long curmargin = 0;
                long excessequity = 0;

                //存放這個帳號幣別報表
                List<ADIMargin> adiMarginlist = new List<ADIMargin>();

                ADIMargin senderMargin = new ADIMargin();
                // Returns without touching the UI when the trade client is not ready.
                if (TradeAPI == null)
                    return;
                // Only when the record at index -1 returns 1 are the buttons re-enabled, the
                // loading panel hidden and the currency list cleared.
                if (TradeAPI.GetAccountData(5, -1, strCurAccountName, senderMargin) == 1)
                {                    
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                         try
                            {
                            Btn_Reload.IsEnabled = true;
                            Button_NightQuery.IsEnabled = true;
                            border_loading.Visibility = Visibility.Collapsed;
                            // Invoke is synchronous, so the list is empty before any new row is
                            // posted further down.
                            MarginDataList.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........3");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true);
                        }
                    }));
                    
                    string strErrorCode = senderMargin.GetItemData("ErrorCode");
                    // -201 shows the domestic failure text, -202 the foreign one, and "0" hides
                    // the text; any other code leaves it as it was.
                    if (strErrorCode == "-201" || strErrorCode == "-202")
                    {
                        this.Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            if (strErrorCode == "-201")
                            {
                                txt_QueryFailed.Text = Func.GetResource("TWQueryMargin.QueryFailed",  "國內權益數查詢失敗!").ToString();   
                            }
                            else
                            {
                                txt_QueryFailed.Text = Func.GetResource("TWQueryMargin.QueryOBFailed",  "國外權益數查詢失敗!").ToString();  
                            }                            
                            txt_QueryFailed.Visibility = Visibility.Visible;
                        }));
                    }
                    else if (strErrorCode == "0")
                    {
                        this.Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            txt_QueryFailed.Text = "";
                            txt_QueryFailed.Visibility = Visibility.Collapsed;
                        }));
                    }
                }

                // Rows that cannot be read (return not 1) are skipped, so the list can be shorter
                // than count.
                for (int j = 0; j < count; j++)
                {
                    ADIMargin data = new ADIMargin();
                    if (TradeAPI.GetAccountData(5, j, strCurAccountName, data) == 1)  //取指定的資料
                        adiMarginlist.Add(data);
                }

                try
                {
                    // Saves the selection's display text for GetCurAccMarginData; this is a posted
                    // job, so it runs later on the UI thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            if (CBtn_Currency.SelectedItem != null)
                            {
                                strCurrencyBeforeUpdate = (CBtn_Currency.SelectedItem as MarginData).DisplayCurrency;  //, 先暫存更新前之DisplayCurrency
                            }
                        }
                        catch
                        { }


                    }));

                    List<MarginData> list_marginData = new List<MarginData>();

                    for (int i = 0; i < adiMarginlist.Count; i++)
                    {
                        ADIMargin item = adiMarginlist[i];
                        Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "] [InitMarginDataList] " + item.BrokerID + "-" + item.Account + "/" + item.CurrencyToClient + "/" + item.CurrencyToSystem + "/" + item.GetItemData("OB"));
                        // Rows belonging to another account are skipped.
                        if (strCurAccountName == (item.BrokerID + "-" + item.Account))
                        {
                            string currencytoclient = item.CurrencyToClient;
                            string currencytosystem = item.CurrencyToSystem;
                            string ob = item.GetItemData("OB");

                            #region KEY對應MarginData物件
                            MarginData myData = null;
                            // Example: broker 001, account 123, client currency USD and OB 1 give
                            // the key "001-123,USD,1".
                            string strkey = item.BrokerID + "-" + item.Account + "," + item.CurrencyToClient + "," + ob;
                            {
                                // A new object is made for each row, so the dictionary entry for a
                                // key always points at the newest row.
                                myData = new MarginData("", item.LoginID, item.Account, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                                    "", "");
                            }
                            dict_marginData[strkey] = myData;
                            myData.OB = ob;
                            list_marginData.Add(myData);
                            #endregion

                            myData.CurrencyToClient = currencytoclient;
                            myData.CurrencyToSystem = currencytosystem;

                            string isOB = "";
                            // OB "1" is the foreign side; any other value is treated as domestic.
                            if(ob == "1")
                            {
                                isOB = Func.GetResource("TWQueryMargin.Foreign") as string;
                            }
                            else
                            {
                                isOB = Func.GetResource("TWQueryMargin.Domestic") as string;
                            }

                            
                            // Base-currency rows read "<k05><side>-<system currency><k06>", other
                            // rows "<side>-<client currency>". Example: side text F, client
                            // currency USD and OB 1 give "F-USD", and SetCurrency below becomes
                            // "1,F,USD,USD".
                            if (currencytoclient == "BaseCurrency")
                            {
                                myData.DisplayCurrency = Func.GetResource("TWQueryMargin.k05")?.ToString() + isOB + "-" + currencytosystem + Func.GetResource("TWQueryMargin.k06")?.ToString();
                                // Only the foreign base-currency row supplies curmargin and
                                // excessequity.
                                if(ob == "1")
                                {
                                    curmargin = item.CurrMargin;
                                    excessequity = item.ExcessEquity;
                                }
                            }
                            else
                            {
                                myData.DisplayCurrency = isOB + "-" + currencytoclient;
                            }

                            // The last part is the text between the first and second '-' of
                            // DisplayCurrency.
                            myData.SetCurrency = ob + "," + isOB + ","+ myData.CurrencyToClient + "," + myData.DisplayCurrency.Split('-')[1];
                            #region

                            // BeginningBalance, EndingBalance and ExcessEquity fall back to the
                            // parsed Ori* item when their value is 0 or long.MinValue; if the Ori*
                            // text does not parse, the value stays as it was.
                            decimal BeginningBalance            = (decimal)item.BeginningBalance;

                            // 錯誤格式 or 沒有資料 -> BeginningBalance = long.MinValue

                            /// [錯誤格式時][改取原始期初權益數]
                            if (BeginningBalance == 0m || BeginningBalance == new decimal(long.MinValue))
                            {
                                decimal _validBeginningBalance;
                                if (decimal.TryParse(item.GetItemData("OriBeginningBalance"), out _validBeginningBalance))
                                {
                                    BeginningBalance = _validBeginningBalance;
                                }
                            }



                            // Figures read by name through GetItemData stay 0 when the text is
                            // missing or not a whole number, so they show as zero instead of
                            // blank.
                            long PreOpenTradeEquity = 0;     //S41 Pre-Open Trade Equity 前一日未沖銷之權益值
                            long.TryParse(item.GetItemData("PreOpenTradeEquity"), out PreOpenTradeEquity);

                            long CashActivity       = item.CashActivity;

                            long UPLForFuture = 0;           //S44 UPL For Future 期貨未結損益
                            long.TryParse(item.GetItemData("UPLForFuture"), out UPLForFuture);

                            long Commission         = item.Commissions;
                            long ExerciseIncome     = item.ExerciseIncome;
                            long ExchangeClearinigFee = item.ExchangeClearinigFee;

                            long S46 = 0;                    //S46 Misc / Adjustment
                            long.TryParse(item.GetItemData("S46"), out S46);

                            long OptionPremium = item.OptionPremium;



                            long FrozenMargin       = item.FrozenMargin;
                            long FrozenpPremium = 0;         //S50 Frozenp Premium
                            long.TryParse(item.GetItemData("FrozenpPremium"), out FrozenpPremium);

                            decimal GrossPL         = (decimal)item.GrossPL;

                            // 錯誤格式 or 沒有資料 -> GrossPL = long.MinValue

                            long S47 = 0;                    //S47 Net Option Value 選擇權淨值
                            long.TryParse(item.GetItemData("S47"), out S47);

                            decimal EndingBalance   = (decimal)item.EndingBalance;

                            // 錯誤格式 or 沒有資料 -> EndingBalance = long.MinValue

                            /// [錯誤格式時][改取原始結餘]
                            if (EndingBalance == 0m || EndingBalance == new decimal(long.MinValue))
                            {
                                decimal _validEndingBalance;
                                if (decimal.TryParse(item.GetItemData("OriEndingBalance"), out _validEndingBalance))
                                {
                                    EndingBalance = _validEndingBalance;
                                }
                            }


                            long S48 = 0;                    //S48 Net Liquidating Value 總 - 客戶權益總值
                            long.TryParse(item.GetItemData("S48"), out S48);

                            long S49 = 0;                    //S49 Account Value not beign decreased by withdrawal
                            long.TryParse(item.GetItemData("S49"), out S49);

                            long S50 = 0;                    //S50 Frozen Premium 平倉權利金凍結
                            long.TryParse(item.GetItemData("S50"), out S50);

                            long FPL = 0;                    //S51 Unliquidated P&L 期平倉持有部位損益
                            long.TryParse(item.GetItemData("FPL"), out FPL);

                            decimal ExcessEquity    = (decimal)item.ExcessEquity;

                            // 錯誤格式 or 沒有資料 -> ExcessEquity = long.MinValue

                            /// [錯誤格式時][改取原始可動用權益]
                            if (ExcessEquity == 0m || ExcessEquity == new decimal(long.MinValue))
                            {
                                decimal _validExcessEquity;
                                if (decimal.TryParse(item.GetItemData("OriExcessEquity"), out _validExcessEquity))
                                {
                                    ExcessEquity = _validExcessEquity;
                                }
                            }

                            long MsgEquity = 0;              //S52 Option Value 選擇權權益值
                            long.TryParse(item.GetItemData("MsgEquity"), out MsgEquity);

                            long S57 = 0;                    //S57 Net Premium Expenses 選擇權淨權利金Expenses
                            long.TryParse(item.GetItemData("S57"), out S57);

                            long CurrMargin = item.CurrMargin;


                            long UPLForOptions = 0;          //S64 UPL for Options 選擇權未結損益
                            long.TryParse(item.GetItemData("UPLForOptions"), out UPLForOptions);

                            long MaintenanceMarginRequirement = item.MaintenanceMarginRequirement;
                            long MsgTotalEquity = 0;         //S65 Msg Total Equity 擔保品價值
                            long.TryParse(item.GetItemData("MsgTotalEquity"), out MsgTotalEquity);

                            long MarginDeficit = 0;          //S61 Margin Deficit 保証金不足額
                            long.TryParse(item.GetItemData("MarginDeficit"), out MarginDeficit);

                            long MarginLevel = 0;            //MarginLevel Margin Level 追繳保證金(當日 - 期貨保證金)  推出為: 保證金水準度
                            long.TryParse(item.GetItemData("MarginLevel"), out MarginLevel);
                            // Multiplied by 100 before the shared division by 1000000 below.
                            // Example: a stored 500000 becomes 50000000 and shows as 50.00.
                            MarginLevel *= 100;

                            long S52 = 0;                    //S52 Option Value
                            long.TryParse(item.GetItemData("S52"), out S52);

                            long LongOptionNetMarketValue = 0; //S54 Long Option Net Market Value選擇權買方權利市值
                            long.TryParse(item.GetItemData("LongOptionNetMarketValue"), out LongOptionNetMarketValue);

                            long S53 = 0;                    //S53 Options Equity
                            long.TryParse(item.GetItemData("S53"), out S53);

                            long ShortOptionNetMarketValue = 0;//S55 Short Option Net Market Value選擇權賣方義務市值
                            long.TryParse(item.GetItemData("ShortOptionNetMarketValue"), out ShortOptionNetMarketValue);

                            long S54 = 0;                    //S54 S54 (Long Option Value MsgEquity)
                            long.TryParse(item.GetItemData("S54"), out S54);

                            long MarginExcess = 0;           //S56 Margin Excess 追繳保證金差額
                            long.TryParse(item.GetItemData("MarginExcess"), out MarginExcess);

                            long S55 = 0;                    //S55 Reserved For Lockout Maintenance Margin
                            long.TryParse(item.GetItemData("S55"), out S55);

                            long S56 = 0;                    //S56 (Long Option Market Value + S46) 期貨權利市值
                            long.TryParse(item.GetItemData("S56"), out S56);

                            long S58 = 0;                    //S58 Equity + OnOffParity 客戶權益總值加計海期優惠
                            long.TryParse(item.GetItemData("S58"), out S58);

                            long S61 = 0;                    //S61 (Total Unliquidated P&L)整戶未沖銷損益
                            long.TryParse(item.GetItemData("S61"), out S61);

                            long S59 = 0;                    //S59 Lockout Risk
                            long.TryParse(item.GetItemData("S59"), out S59);

                            long S62 = 0;                    //S62 Total Option Market Value
                            long.TryParse(item.GetItemData("S62"), out S62);

                            long S67 = 0;                    //S67 Max Order Exposure
                            long.TryParse(item.GetItemData("S67"), out S67);

                            long S66 = 0;                    //S66 Option Value For Lockout
                            long.TryParse(item.GetItemData("S66"), out S66);

                            long S64 = 0;                    //S64 OnOffParity
                            long.TryParse(item.GetItemData("S64"), out S64);

                            long S63 = 0;                    //S63 Future Market Value
                            long.TryParse(item.GetItemData("S63"), out S63);

                            long S65 = 0;                    //S65 True Up Amount Paid
                            long.TryParse(item.GetItemData("S65"), out S65);

                            long S68 = 0;                    //S68 Trial Accept Balance
                            long.TryParse(item.GetItemData("S68"), out S68);

                            long S69 = 0;                    //S69 Trial Release Balance
                            long.TryParse(item.GetItemData("S69"), out S69);

                            long S60 = 0;                    //S60 Trial Want Balance
                            long.TryParse(item.GetItemData("S60"), out S60);

                            long S70 = 0;                    //S70 Exchange Margin
                            long.TryParse(item.GetItemData("S70"), out S70);

                            long S71 = 0;                    //S71 Trial Pending Withdrawal Balance
                            long.TryParse(item.GetItemData("S71"), out S71);

                            long S72 = 0;                    //S72  Trial Withdrawal Balance
                            long.TryParse(item.GetItemData("S72"), out S72);

                            // S8 shows the same number as UPLForFuture.
                            long S8 = UPLForFuture;          //S8 UPLForFuture

                            long TransactTime       = item.TransactTime;
                            #endregion

                            #region Log
                            string strLog = "";
                            // Only EndingBalance is logged for each row.
                            strLog += "EndingBalance=" + item.EndingBalance.ToString() + "";
                            Func.SystemLogger(LogStatus.INFO, this, strLog);
                            #endregion

                            #region MarginData
                            // 期初權益數
                            myData.BeginningBalance = BeginningBalance == long.MinValue ? "" : (((decimal)BeginningBalance) / 1000000m).ToString("N");
                            //S41
                            myData.PreOpenTradeEquity = PreOpenTradeEquity == long.MinValue ? "" : (((decimal)PreOpenTradeEquity) / 1000000m).ToString("N");
                            // 期初權益數+所有現金入出金+所有手續費+所有交割手續費+所有交易稅+所有財務手續費(原CashActivity)
                            myData.CashActivity = CashActivity == long.MinValue ? "" : (((decimal)CashActivity) / 1000000m).ToString("N");
                            //S44
                            myData.UPLForFuture = UPLForFuture == long.MinValue ? "" : (((decimal)UPLForFuture) / 1000000m).ToString("N");
                            // 手續費(依nSerial從小到大)排除手續費分類加總
                            myData.Commission = Commission == long.MinValue ? "" : (((decimal)Commission) / 1000000m).ToString("N");
                            // Every figure is held in millionths: it is divided by 1000000 and
                            // formatted with "N" (group separators and, in most cultures, two
                            // decimals). Example: 12345678900 becomes 12,345.68. long.MinValue
                            // marks missing data and shows as "" for the fields above S58 and as
                            // "-" from S58 on.
                            myData.ExerciseIncome = ExerciseIncome == long.MinValue ? "" : (((decimal)ExerciseIncome) / 1000000m).ToString("N");
                            // 交割手續費
                            myData.ExchangeClearinigFee = ExchangeClearinigFee == long.MinValue ? "" : (((decimal)ExchangeClearinigFee) / 1000000m).ToString("N");
                            //S46
                            myData.S46 = S46 == long.MinValue ? "" : (((decimal)S46) / 1000000m).ToString("N");
                            // 權利金
                            myData.OptionPremium = OptionPremium == long.MinValue ? "" : (((decimal)OptionPremium) / 1000000m).ToString("N");
                            // 交易保證金+結算保證金
                            myData.FrozenMargin = FrozenMargin == long.MinValue ? "" : (((decimal)FrozenMargin) / 1000000m).ToString("N");
                            //S50
                            myData.FrozenpPremium = FrozenpPremium == long.MinValue ? "" : (((decimal)FrozenpPremium) / 1000000m).ToString("N");
                            // OptionPremium - OptionValue - GrossPlOffFuture + FPL
                            myData.GrossPL = GrossPL == long.MinValue ? "" : (((decimal)GrossPL) / 1000000m).ToString("N");
                            //S47
                            myData.S47 = S47 == long.MinValue ? "" : (((decimal)S47) / 1000000m).ToString("N");
                            // 總 - 客戶權益總值 = UPLForBalance + S48
                            myData.EndingBalance = EndingBalance == long.MinValue ? "" : (((decimal)EndingBalance) / 1000000m).ToString("N");
                            //S48
                            myData.S48 = S48 == long.MinValue ? "" : (((decimal)S48) / 1000000m).ToString("N");
                            //S49
                            myData.S49 = S49 == long.MinValue ? "" : (((decimal)S49) / 1000000m).ToString("N");
                            //S50
                            myData.S50 = S50 == long.MinValue ? "" : (((decimal)S50) / 1000000m).ToString("N");
                            //S51
                            myData.FPL = FPL == long.MinValue ? "" : (((decimal)FPL) / 1000000m).ToString("N");
                            // 追繳保證金合計[若為負值為超出證金差額] = 保證金 - 證金維持率檢查
                            myData.ExcessEquity = ExcessEquity == long.MinValue ? "" : (((decimal)ExcessEquity) / 1000000m).ToString("N");
                            // 期貨驗證總值[結合可動用權益與追繳保證金合計] = S52 +  ExcessEquity
                            myData.MsgEquity = MsgEquity == long.MinValue ? "" : (((decimal)MsgEquity) / 1000000m).ToString("N");
                            //S57
                            myData.S57 = S57 == long.MinValue ? "" : (((decimal)S57) / 1000000m).ToString("N");
                            // 合計交易保證金+結算保證金
                            myData.CurrMargin = CurrMargin == long.MinValue ? "" : (((decimal)CurrMargin) / 1000000m).ToString("N");
                            // 總 - 客戶持倉現值 = S14 + S15
                            myData.UPLForOptions = UPLForOptions == long.MinValue ? "" : (((decimal)UPLForOptions) / 1000000m).ToString("N");
                            // 合計維持保證金
                            myData.MaintenanceMarginRequirement = MaintenanceMarginRequirement == long.MinValue ? "" : (((decimal)MaintenanceMarginRequirement) / 1000000m).ToString("N");
                            // 期貨驗證可用值[結合期貨驗證總值與未沖銷損益] = MsgEquity+  S7
                            myData.MsgTotalEquity = MsgTotalEquity == long.MinValue ? "" : (((decimal)MsgTotalEquity) / 1000000m).ToString("N");
                            // 保證金不足額。與上一個欄位不太一樣，程式會判定是要補滿至maintenance(差異值)，還是補initial(等於目前最下面一個公式)
                            myData.MarginDeficit = MarginDeficit == long.MinValue ? "" : (((decimal)MarginDeficit) / 1000000m).ToString("N");
                            // 全戶證金維持率 = 整戶維持保證金 / 整戶親水區(可動用權益)
                            myData.MarginLevel = MarginLevel == long.MinValue ? "" : (((decimal)MarginLevel) / 1000000m).ToString("N");
                            //S52
                            myData.S52 = S52 == long.MinValue ? "" : (((decimal)S52) / 1000000m).ToString("N");
                            // 期貨選擇權Long 合計市值
                            myData.LongOptionNetMarketValue = LongOptionNetMarketValue == long.MinValue ? "" : (((decimal)LongOptionNetMarketValue) / 1000000m).ToString("N");
                            //S53
                            myData.S53 = S53 == long.MinValue ? "" : (((decimal)S53) / 1000000m).ToString("N");
                            // 期貨選擇權Short 合計市值
                            myData.ShortOptionNetMarketValue = ShortOptionNetMarketValue == long.MinValue ? "" : (((decimal)ShortOptionNetMarketValue) / 1000000m).ToString("N");
                            //S54
                            myData.S54 = S54 == long.MinValue ? "" : (((decimal)S54) / 1000000m).ToString("N");
                            // 可動用金額
                            myData.MarginExcess = MarginExcess == long.MinValue ? "" : (((decimal)MarginExcess) / 1000000m).ToString("N");
                            //S55
                            myData.S55 = S55 == long.MinValue ? "" : (((decimal)S55) / 1000000m).ToString("N");
                            //S56
                            myData.S56 = S56 == long.MinValue ? "" : (((decimal)S56) / 1000000m).ToString("N");
                            //S58
                            myData.S58 = S58 == long.MinValue ? "-" : (((decimal)S58) / 1000000m).ToString("N");
                            //S61
                            myData.S61 = S61 == long.MinValue ? "-" : (((decimal)S61) / 1000000m).ToString("N");
                            //S59
                            myData.S59 = S59 == long.MinValue ? "-" : (((decimal)S59) / 1000000m).ToString("N");
                            //S62
                            myData.S62 = S62 == long.MinValue ? "-" : (((decimal)S62) / 1000000m).ToString("N");
                            //S67
                            myData.S67 = S67 == long.MinValue ? "-" : (((decimal)S67) / 1000000m).ToString("N");
                            //S66
                            myData.S66 = S66 == long.MinValue ? "-" : (((decimal)S66) / 1000000m).ToString("N");
                            //S64
                            myData.S64 = S64 == long.MinValue ? "-" : (((decimal)S64) / 1000000m).ToString("N");
                            //S63
                            myData.S63 = S63 == long.MinValue ? "-" : (((decimal)S63) / 1000000m).ToString("N");
                            //S65
                            myData.S65 = S65 == long.MinValue ? "-" : (((decimal)S65) / 1000000m).ToString("N");
                            //S68
                            myData.S68 = S68 == long.MinValue ? "-" : (((decimal)S68) / 1000000m).ToString("N");
                            //S69
                            myData.S69 = S69 == long.MinValue ? "-" : (((decimal)S69) / 1000000m).ToString("N");
                            //S60
                            myData.S60 = S60 == long.MinValue ? "-" : (((decimal)S60) / 1000000m).ToString("N");
                            //S70
                            myData.S70 = S70 == long.MinValue ? "-" : (((decimal)S70) / 1000000m).ToString("N");
                            //S71
                            myData.S71 = S71 == long.MinValue ? "-" : (((decimal)S71) / 1000000m).ToString("N");
                            //S72
                            myData.S72 = S72 == long.MinValue ? "-" : (((decimal)S72) / 1000000m).ToString("N");


                            myData.S8 = S8 == long.MinValue ? "-" : (((decimal)S8) / 1000000m).ToString("N");

                            //MarginDate
                            myData.TransactTime = TransactTime == long.MinValue ? "-" : (string.Format("{0:000000}", Convert.ToInt64(TransactTime)));
                            // TransactDate and TransactTime, padded to six digits (93000 becomes
                            // 093000), are parsed as yyyyMMddHHmmss, treated as UTC and shown in
                            // local time. A value that does not parse throws, and the catch below
                            // then posts none of this call's rows.
                            DateTime dt = DateTime.SpecifyKind(DateTime.ParseExact(item.TransactDate.ToString() + item.TransactTime.ToString("000000"), "yyyyMMddHHmmss", null), DateTimeKind.Utc);
                            myData.QueryTime = dt.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");

                            // Broker and account come from the margin row itself.
                            myData.BrokerID = item.BrokerID;
                            myData.Account = item.Account;


                            // Both base figures use the values held in curmargin and excessequity
                            // at the moment this row is processed.
                            myData.CurrMarginBaseOB = curmargin == long.MinValue ? "" : (((decimal)curmargin) / 1000000m).ToString("N");
                            myData.ExcessEquityBaseOB = excessequity == long.MinValue ? "" : (((decimal)excessequity) / 1000000m).ToString("N");
                            #endregion
                        }
                    }

                    Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "] [InitMarginDataList] list_marginData.Count=" + list_marginData.Count.ToString());

                    #region [MarginDataList.Add(myData)]

                    // Each row is posted as its own dispatcher job and added unless the list
                    // already contains it.
                    foreach (MarginData myData in list_marginData)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            if (!MarginDataList.Contains(myData))
                            {
                                MarginDataList.Add(myData);
                                Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Add");
                            }
                        }));
                    }
                    #endregion
                }
                catch(Exception ee)
                {    
                    WriteLog(string.Format("{0}", ee), true);
                }
            }
            catch(Exception ee)
            {   
                WriteLog(string.Format("{0}", ee), true);
            }
            
        }

        #endregion
        /// <summary>
        /// Waits 100 ms so that requests arriving close together pile up, drains the whole queue,
        /// then runs one refresh for all of them.
        /// </summary>
        public void doGetCurAccMargin(object state)
        {
            try
            {
                Thread.Sleep(100);
                string info;
                while (GetCurAccMarginQueue.TryDequeue(out info)) ;
                GetCurAccMarginData();
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        /// <summary>
        /// Runs InitMarginDataList, then chooses the currency to select in this order: the reload's
        /// currency, the currency shown before the update, then the restored last currency. On the
        /// UI thread it selects that row, else the first base-currency row with OB "2", else the
        /// first with OB "1", else view index 0; with no rows it empties the grid and shows the k02
        /// text.
        /// </summary>
        void GetCurAccMarginData()
        {
            Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "]GetCurAccMarginData Begin");
            InitMarginDataList();
            try
            {
                string strSelDisplayCurrency = "";                

                if (strReloadCurreny != "")
                {
                    strSelDisplayCurrency = strReloadCurreny;
                    // Cleared at once, so the reload's choice is used for one refresh only.
                    strReloadCurreny = "";
                }
                else if (!string.IsNullOrWhiteSpace(strCurrencyBeforeUpdate))
                {
                    strSelDisplayCurrency = strCurrencyBeforeUpdate;
                }
                else
                {
                    strSelDisplayCurrency = strLastCurreny;
                }
                                
                // Posted after the row additions queued by InitMarginDataList at the same
                // priority, and the dispatcher runs same-priority jobs in order, so those rows are
                // in the list when this runs.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    if (MarginDataList.Count > 0)
                    {
                        bool find = false;
                        if (strSelDisplayCurrency != "")
                        {
                            foreach (MarginData data in MarginDataList)
                            {
                                if (data.DisplayCurrency == strSelDisplayCurrency)
                                {
                                    CBtn_Currency.SelectedItem = data;
                                    find = true;
                                    // Clearing the saved text means a later refresh falls back to
                                    // the last currency if nothing newer is saved.
                                    strCurrencyBeforeUpdate = "";
                                    // Column 1's header shows the selected row's query time.
                                    myDataGrid.Columns[1].Header = data.QueryTime;
                                    break;
                                }
                            }
                        }

                        if (!find)
                        {
                            // Walks the sorted view, so IndexOf gives the position the combo box
                            // uses.
                            foreach (MarginData item in view)
                            {
                                if (item.CurrencyToClient == "BaseCurrency" && item.OB == "2")
                                {
                                    find = true;
                                    CBtn_Currency.SelectedIndex = view.IndexOf(item);
                                    myDataGrid.Columns[1].Header = item.QueryTime;
                                    break;
                                }
                            }
                        }
                        if (!find)
                        {
                            foreach (MarginData item in view)
                            {
                                if (item.CurrencyToClient == "BaseCurrency" && item.OB == "1")
                                {
                                    find = true;
                                    CBtn_Currency.SelectedIndex = view.IndexOf(item);
                                    myDataGrid.Columns[1].Header = item.QueryTime;
                                    break;
                                }
                            }
                        }
                        if (!find && CBtn_Currency.Items.Count > 0)
                        {
                            CBtn_Currency.SelectedIndex = 0;
                            myDataGrid.Columns[1].Header = MarginDataList[0].QueryTime;
                        }
                        // The loading panel is hidden only when there is at least one row.
                        border_loading.Visibility = Visibility.Collapsed;
                        Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "]GetCurAccMarginData End");
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "][InitMarginDataList] 取不到該帳號資金");
                        ColumnMarginDataList.Clear();
                        // The k02 text is shown in the loading panel when the account has no rows.
                        tbLoading.Text = Func.GetResource("TWQueryMargin.k02") as string;
                        border_loading.Visibility = Visibility.Visible;
                    }
                }));
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// 送出查詢指令
        /// </summary>
        private void GetMarginData()
        {
            try
            {
                Func.SystemLogger(LogStatus.ERR, this, "[QueryAccountData] Broker = " + strCurBroker + " Account = " + strCurAccount);
                // The answer comes back as a type-5 TradeAPI_OnAccountUpdate call.
                TradeAPI.QueryAccountData(5, strCurBroker, strCurAccount);  //TradeAPI送出查詢命令
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #region 處理由Docktrader發送的Message

        /// <summary>
        /// Handles the framework messages this panel registered for, keyed by group name. Account
        /// messages switch the current account and queue a refresh once margin counts exist; layout
        /// messages learn the layout name and act only on messages that name this layout.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string strGroup = Group.ToString();
                switch (strGroup)
                {
                    case "DockTrader_ChangeAccount":
                        string strChangeAccount = MsgData as string;

                        // A message naming the current account changes nothing.
                        if (strCurAccountName != strChangeAccount)
                        {
                            MarginDataList.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........4");

                            #region 多版面
                                strCurAccountName = strChangeAccount;
                                //先存起來有需要再用
                                if (m_mapAcc2ADIAccount.ContainsKey(strCurAccountName))
                                {
                                    // The record is kept for NightQueryMargin, which looks it up
                                    // again itself.
                                    m_NowAccount = m_mapAcc2ADIAccount[strCurAccountName];
                                }

                                // Before any count has arrived, the next type-5 update for this
                                // account starts the refresh instead.
                                if (DictionaryMarginCount.Count > 0)
                                {
                                    GetCurAccMarginQueue.Enqueue("GetCurAccMargin");
                                    if (worker_GetCurAccMargin == null)
                                    {
                                        worker_GetCurAccMargin = new Worker_GetCurAccMargin(this);
                                        worker_GetCurAccMargin.Start();
                                    }
                                    else
                                    {
                                        worker_GetCurAccMargin.Resume();
                                    }
                                }
                            #endregion
                        }
                        break;
                    case "DockTrader_SelectedAccount":

                        ///單執行緒控制
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");

                        string strSelectAccount = MsgData as string;

                        if (strCurAccountName != strSelectAccount)
                        {
                            MarginDataList.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........5");

                            #region 多版面
                                strCurAccountName = strSelectAccount;

                                //先存起來有需要再用
                                if (m_mapAcc2ADIAccount.ContainsKey(strCurAccountName))
                                {
                                    m_NowAccount = m_mapAcc2ADIAccount[strCurAccountName];
                                }

                                if (DictionaryMarginCount.Count > 0)
                                {
                                    GetCurAccMarginQueue.Enqueue("GetCurAccMargin");
                                    if (worker_GetCurAccMargin == null)
                                    {
                                        worker_GetCurAccMargin = new Worker_GetCurAccMargin(this);
                                        worker_GetCurAccMargin.Start();
                                    }
                                    else
                                    {
                                        worker_GetCurAccMargin.Resume();
                                    }
                                }
                            #endregion
                        }
                        break;

                    #region 多版面
                    // Accepted only when no name is known yet, the panel has a parent, and the
                    // data is "name,hash" where hash is this control's GetHashCode text. Example:
                    // "Main,12345" sets the name to Main only in the control whose hash code text
                    // is 12345.
                    case "DockTrader_SetLayoutName":
                            if (!string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                break;
                            }
                            if (this.Parent == null)
                            {
                                break;
                            }
                            if (MsgData == null || !(MsgData is string))
                            {
                                break;
                            }
                            var mOneMargin = MsgData as string;
                            var mKindMargin = mOneMargin.Split(',');
                            if (mKindMargin.Length <= 1)
                            {
                                break;
                            }
                            if (mKindMargin[1] != this.GetHashCode().ToString())
                            {
                                break;
                            }
                            m_sMyLayoutName = mKindMargin[0];
                        break;
                    // Learns the layout name the same way as UserControl_Loaded; then a message
                    // naming this layout reloads the flags and rebuilds the grid rows.
                    case "DockTrader_Visible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            var m_FatherGrid = this.Parent as Grid;
                            if (m_FatherGrid != null)
                            {
                                var m_ParentParentGrid = (m_FatherGrid.Parent as Control)?.Tag as Grid;
                                if (m_ParentParentGrid != null)
                                {
                                    var MyLayoutName = m_ParentParentGrid.Tag as string;
                                    if (MyLayoutName != null)
                                    {
                                        m_sMyLayoutName = MyLayoutName;
                                    }
                                }
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.Set, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if (MsgData == null || !(MsgData is string))
                        {
                            break;
                        }
                        string mNewLayoutName = MsgData as string;
                        if (m_sMyLayoutName != mNewLayoutName)
                        {
                            break;
                        }
                        RestoreColumnSetting();
                        ReloadColumns();
                        break;
                    // Only learns the layout name; no data changes follow.
                    case "DockTrader_Invisible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            var m_FatherGrid = this.Parent as Grid;
                            if (m_FatherGrid != null)
                            {
                                var m_ParentParentGrid = (m_FatherGrid.Parent as Control)?.Tag as Grid;
                                if (m_ParentParentGrid != null)
                                {
                                    var MyLayoutName = m_ParentParentGrid.Tag as string;
                                    if (MyLayoutName != null)
                                    {
                                        m_sMyLayoutName = MyLayoutName;
                                    }
                                }
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.Set, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if (MsgData == null || !(MsgData is string))
                        {
                            break;
                        }
                        break;
                    // Both popup messages set or clear IsPopup only when they name this layout; an
                    // empty name is ignored.
                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData == null || !(MsgData is string))
                        {
                            break;
                        }
                        string mNewLayoutNamePopupLayoutBegin = MsgData as string;
                        if (string.IsNullOrWhiteSpace(mNewLayoutNamePopupLayoutBegin) == true
                            || mNewLayoutNamePopupLayoutBegin != m_sMyLayoutName)
                        {
                            break;
                        }
                        IsPopup = true;
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData == null || !(MsgData is string))
                        {
                            break;
                        }
                        string mNewLayoutNamePopupLayoutEnd = MsgData as string;
                        if (string.IsNullOrWhiteSpace(mNewLayoutNamePopupLayoutEnd) == true
                            || mNewLayoutNamePopupLayoutEnd != m_sMyLayoutName)
                        {
                            break;
                        }
                        IsPopup = false;
                        break;
                    // Marks a change in progress, refreshes the name from the parent grids and
                    // always asks the framework for it again.
                    case "DockTrader_LayoutChanging":
                        IsDockLayoutChanging = true;
                        var m_FatherGrid2 = this.Parent as Grid;
                        if (m_FatherGrid2 != null)
                        {
                            var m_ParentParentGrid = (m_FatherGrid2.Parent as Control)?.Tag as Grid;
                            if (m_ParentParentGrid != null)
                            {
                                var MyLayoutName = m_ParentParentGrid.Tag as string;
                                if (MyLayoutName != null)
                                {
                                    m_sMyLayoutName = MyLayoutName;
                                }
                            }
                        }
                        Func.SendMessage(this, MessageType.Set, null, "DockTrader_GetLayoutName");
                        break;
                    #endregion
                }
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        /// <summary>
        /// 選取的ComboBoxItem項目有更變之時
        /// </summary>
        private void CBtn_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Every selection change rebuilds the column lists and grid rows.
                SetData();
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        #region 設定資料
        /// <summary>
        /// For the selected row: sets the side from whether DisplayCurrency contains the Foreign
        /// resource text, sends the currency with that side's flags as DockTrader_WriteUserSetting,
        /// rebuilds the four data lists and the grid rows, and sets the header texts. The lists are
        /// cleared first because AddShowData only appends.
        /// </summary>
        private void SetData()
        {
            try
            {
                MarginData data = CBtn_Currency.SelectedItem as MarginData;
                if (data != null)
                {
                    strCurrencyBeforeUpdate = data.DisplayCurrency;  //,先暫存選取之幣別
                    // The side follows the display text, not the OB field.
                    if (data.DisplayCurrency.Contains(Func.GetResource("TWQueryMargin.Foreign").ToString()))
                    {
                        SelectMarginType = "OB";
                    }
                    else
                    {
                        SelectMarginType = "Domestic";
                    }
                        

                    if (SelectMarginType == "OB")
                    {
                        //存目前幣別設定到.ini
                        Func.SendMessage(this, MessageType.Set, (data.DisplayCurrency + "|" + string.Join(",", col_visibleOB.ToArray())), "DockTrader_WriteUserSetting");
                    }
                    else
                    {
                        //存目前幣別設定到.ini
                        Func.SendMessage(this, MessageType.Set, (data.DisplayCurrency + "|" + string.Join(",", col_visible.ToArray())), "DockTrader_WriteUserSetting");
                    }
                    
                    col_showdata.Clear();
                    col_showdataOB.Clear();
                    col_different.Clear();
                    col_differentOB.Clear();

                    AddShowData(data);   //資料顯示
                    ReloadColumns();  //欄重新配置必要資訊

                    txt_CurrencyHeader.Text = data.DisplayCurrency;
                    myDataGrid.Columns[1].Header = data.QueryTime;
                }
                else
                {
                    // With nothing selected, the grid rows are left as they are and only the side
                    // is cleared.
                    SelectMarginType = "";
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region 資料添加到表格
        /// <summary>
        /// For each offered slot, appends the display text and change flag of the figure named by
        /// resource "TWQueryMargin.columnData&lt;n&gt;", which must be a name GetMarginString
        /// knows. Both the domestic and the foreign lists are filled from the same row whichever
        /// side is selected, in the slot order InitColumnName used.
        /// </summary>
        private void AddShowData(MarginData data)
        {
            try
            {
                // 添加數據, 格式為: 欄位名稱, 顯示資料, 表格中的數據是否有更新
                for (int wintop = 1; wintop <= nColumnsize; wintop++)
                {
                    if ((marginColumnUserVisible.Length >= wintop) && (marginColumnUserVisible[wintop - 1] != "0"))
                    {
                        string match = Func.GetResource("TWQueryMargin.columnData" + wintop.ToString()) as string;

                        col_showdata.Add(GetMarginString(data, match));
                        col_different.Add(GetDifferentBool(data, match));
                    }

                    if ((marginColumnUserVisibleOB.Length >= wintop) && (marginColumnUserVisibleOB[wintop - 1] != "0"))
                    {
                        string matchOB = Func.GetResource("TWQueryMargin.columnData" + wintop.ToString()) as string;
                        col_showdataOB.Add(GetMarginString(data, matchOB));
                        col_differentOB.Add(GetDifferentBool(data, matchOB));
                    }
                }
            }
            catch(Exception ee)
            {   
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        /// <summary>
        /// Clears the grid rows and adds one for each shown figure whose flag is not "0", paired
        /// with the title at the same index. Example: 3 titles and flags "1,0,1" give rows for the
        /// first and third titles.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                ColumnMarginDataList.Clear();

                if (SelectMarginType == "OB")
                {
                    //international
                    int k = 0, l = 0;
                    for (; k < col_showdataOB.Count; k++, l++)
                    {
                        // The title index wraps to 0 when it reaches the title count, so it never
                        // runs past the title list.
                        if (l == col_nameOB.Count)
                            l = 0;

                        if (col_visibleOB[l] != "0")
                        {
                            ColumnMarginDataList.Add(new ColumnMarginData(col_nameOB[l], col_showdataOB[k], col_differentOB[k], false, true));
                        }
                    }
                }
                else
                {
                    //domestic
                    int j = 0,m = 0;
                    for (; j < col_showdata.Count; j++, m++)
                    {
                        if (m == col_name.Count)
                            m = 0;
                        if (col_visible[m] != "0")
                        {
                            ColumnMarginDataList.Add(new ColumnMarginData(col_name[m], col_showdata[j], col_different[j], false, true));
                        }
                    }
                }
                

            }
            catch(Exception ee)
            { 
                WriteLog(string.Format("{0}", ee), true);
            }
        }


        /// <summary>
        /// Posted to the UI thread: rewrites the data lists for the selected row and recolours the
        /// existing grid rows, adding or removing none.
        /// </summary>
        private void UpdateMarginShowData()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    MarginData data = CBtn_Currency.SelectedItem as MarginData;
                    if (data != null)
                    {
                        UpdateShowData(data);
                    }
                    UpdateColumns();

                }
                catch(Exception ee)
                {    
                    WriteLog(string.Format("{0}", ee), true);
                }
            }));
        }

        /// <summary>
        /// Maps a figure name from a columnData resource to the row's display text; an unknown name
        /// gives "" and an exception gives null.
        /// </summary>
        private string GetMarginString(MarginData data, string str)
        {
            try
            {
                switch (str)
                {
                    case "BeginningBalance":
                        return data.BeginningBalance;

                    case "PreOpenTradeEquity":
                        return data.PreOpenTradeEquity;

                    case "CashActivity":
                        return data.CashActivity;

                    case "UPLForFuture":
                        return data.UPLForFuture;

                    case "Commission":
                        return data.Commission;

                    case "ExerciseIncome":
                        return data.ExerciseIncome;

                    case "ExchangeClearinigFee":
                        return data.ExchangeClearinigFee;

                    case "S46":
                        return data.S46;

                    case "OptionPremium":
                        return data.OptionPremium;

                    case "FrozenMargin":
                        return data.FrozenMargin;

                    case "FrozenpPremium":
                        return data.FrozenpPremium;

                    case "GrossPL":
                        return data.GrossPL;

                    case "S47":
                        return data.S47;

                    case "EndingBalance":
                        return data.EndingBalance;

                    case "S48":
                        return data.S48;

                    case "S49":
                        return data.S49;

                    case "S50":
                        return data.S50;

                    case "FPL":
                        return data.FPL;

                    case "ExcessEquity":
                        return data.ExcessEquity;

                    case "MsgEquity":
                        return data.MsgEquity;

                    case "S57":
                        return data.S57;

                    case "CurrMargin":
                        return data.CurrMargin;

                    case "UPLForOptions":
                        return data.UPLForOptions;

                    case "MaintenanceMarginRequirement":
                        return data.MaintenanceMarginRequirement;

                    case "MsgTotalEquity":
                        return data.MsgTotalEquity;

                    case "MarginDeficit":
                        return data.MarginDeficit;

                    case "MarginLevel":
                        return data.MarginLevel;

                    case "S52":
                        return data.S52;

                    case "LongOptionNetMarketValue":
                        return data.LongOptionNetMarketValue;

                    case "S53":
                        return data.S53;

                    case "ShortOptionNetMarketValue":
                        return data.ShortOptionNetMarketValue;

                    case "S54":
                        return data.S54;

                    case "MarginExcess":
                        return data.MarginExcess;

                    case "S55":
                        return data.S55;

                    case "S56":
                        // S56 takes its change flag from the S46 field. S20, S25, S12 and
                        // S17 take their change flags from other fields.
                        return data.S56;

                    case "S58":
                        return data.S58;

                    case "S61":
                        return data.S61;

                    case "S59":
                        return data.S59;

                    case "S62":
                        return data.S62;

                    case "S67":
                        return data.S67;

                    case "S66":
                        return data.S66;

                    case "S64":
                        return data.S64;

                    case "S63":
                        return data.S63;

                    case "S65":
                        return data.S65;

                    case "S68":
                        return data.S68;

                    case "S69":
                        return data.S69;

                    case "S60":
                        return data.S60;

                    case "S20":
                        return data.S20;

                    case "S25":
                        return data.S25;

                    case "S70":
                        return data.S70;

                    case "S71":
                        return data.S71;

                    case "S72":
                        return data.S72;

                    case "S8":
                        return data.S8;

                    case "TransactTime":
                        return data.TransactTime;

                    case "S12":
                        return data.S12;

                    case "S17":
                        return data.S17;

                    case "CurrMarginBaseOB":
                        return data.CurrMarginBaseOB;
                    case "ExcessEquityBaseOB":
                        return data.ExcessEquityBaseOB;

                    case "GrossPLForOB":
                        return data.GrossPLForOB;

                    case "OptionValue":
                        return data.OptionValue;
                    case "QueryTime":
                        return data.QueryTime;
                    default:
                        return "";
                }
            }
            catch(Exception ee)
            {   
                WriteLog(string.Format("{0}", ee), true);
            }
            return null;
        }

        /// <summary>
        /// Maps a figure name to its change flag. S20, S25, S12, S17 and GrossPLForOB borrow the
        /// flags of UPLForOptions, FrozenMargin, FPL, MarginDeficit and GrossPL; OptionValue is
        /// flagged when either option market value changed; an unknown name gives false.
        /// </summary>
        private bool GetDifferentBool(MarginData data, string str)
        {
            try
            {
                switch (str)
                {
                    case "BeginningBalance":
                        return data.BeginningBalanceDifferent;

                    case "PreOpenTradeEquity":
                        return data.PreOpenTradeEquityDifferent;

                    case "CashActivity":
                        return data.CashActivityDifferent;

                    case "UPLForFuture":
                        return data.UPLForFutureDifferent;

                    case "Commission":
                        return data.CommissionDifferent;

                    case "ExerciseIncome":
                        return data.ExerciseIncomeDifferent;

                    case "ExchangeClearinigFee":
                        return data.ExchangeClearinigFeeDifferent;

                    case "S46":
                        return data.S46Different;

                    case "OptionPremium":
                        return data.OptionPremiumDifferent;

                    case "FrozenMargin":
                        return data.FrozenMarginDifferent;

                    case "FrozenpPremium":
                        return data.FrozenpPremiumDifferent;

                    case "GrossPL":
                        return data.GrossPLDifferent;

                    case "S47":
                        return data.S47Different;

                    case "EndingBalance":
                        return data.EndingBalanceDifferent;

                    case "S48":
                        return data.S48Different;

                    case "S49":
                        return data.S49Different;

                    case "S50":
                        return data.S50Different;

                    case "FPL":
                        return data.FPLDifferent;

                    case "ExcessEquity":
                        return data.ExcessEquityDifferent;

                    case "MsgEquity":
                        return data.MsgEquityDifferent;

                    case "S57":
                        return data.S57Different;

                    case "CurrMargin":
                        return data.CurrMarginDifferent;

                    case "UPLForOptions":
                        return data.UPLForOptionsDifferent;

                    case "MaintenanceMarginRequirement":
                        return data.MaintenanceMarginRequirementDifferent;

                    case "MsgTotalEquity":
                        return data.MsgTotalEquityDifferent;

                    case "MarginDeficit":
                        return data.MarginDeficitDifferent;

                    case "MarginLevel":
                        return data.MarginLevelDifferent;

                    case "S52":
                        return data.S52Different;

                    case "LongOptionNetMarketValue":
                        return data.LongOptionNetMarketValueDifferent;

                    case "S53":
                        return data.S53Different;

                    case "ShortOptionNetMarketValue":
                        return data.ShortOptionNetMarketValueDifferent;

                    case "S54":
                        return data.S54Different;

                    case "MarginExcess":
                        return data.MarginExcessDifferent;

                    case "S55":
                        return data.S55Different;

                    case "S56":
                        return data.S46Different;

                    case "S58":
                        return data.S58Different;

                    case "S61":
                        return data.S61Different;

                    case "S59":
                        return data.S59Different;

                    case "S62":
                        return data.S62Different;

                    case "S67":
                        return data.S67Different;

                    case "S66":
                        return data.S66Different;

                    case "S64":
                        return data.S64Different;

                    case "S63":
                        return data.S63Different;

                    case "S65":
                        return data.S65Different;

                    case "S68":
                        return data.S68Different;

                    case "S69":
                        return data.S69Different;

                    case "S60":
                        return data.S60Different;

                    case "S20":
                        return data.UPLForOptionsDifferent;

                    case "S25":
                        return data.FrozenMarginDifferent;

                    case "S70":
                        return data.S70Different;

                    case "S71":
                        return data.S71Different;

                    case "S72":
                        return data.S72Different;

                    case "S8":
                        return data.S8Different;

                    case "TransactTime":
                        return data.TransactTimeDifferent;

                    case "S12":
                        return data.FPLDifferent;

                    case "S17":
                        return data.MarginDeficitDifferent;

                    case "CurrMarginBaseOB":
                        return data.CurrMarginBaseOBDifferent;

                    case "ExcessEquityBaseOB":
                        return data.ExcessEquityBaseOBDifferent;

                    case "GrossPLForOB":
                        return data.GrossPLDifferent;   //警示用

                    case "OptionValue":
                        return data.LongOptionNetMarketValueDifferent || data.ShortOptionNetMarketValueDifferent;
                    case "QueryTime":
                        return data.QueryTimeDifferent;
                    default:
                        return false;
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
            return false;
        }

        #region 更新顯示數據
        /// <summary>
        /// Overwrites entries in place, indexing by slot number minus one, so each list needs an
        /// entry for every slot up to the last one offered.
        /// </summary>
        private void UpdateShowData(MarginData data)
        {
            try
            {
                // 添加數據, 格式為: 欄位名稱, 顯示資料, 表格中的數據是否有更新
                for (int wintop = 1; wintop <= nColumnsize; wintop++)
                {
                    if ((marginColumnUserVisible.Length >= wintop) && (marginColumnUserVisible[wintop - 1] != "0"))
                    {
                        string match = Func.GetResource("TWQueryMargin.columnData" + wintop.ToString()) as string;
                        col_showdata[wintop - 1] = GetMarginString(data, match);
                        col_different[wintop - 1] = GetDifferentBool(data, match);
                    }

                    if ((marginColumnUserVisibleOB.Length >= wintop) && (marginColumnUserVisibleOB[wintop - 1] != "0"))
                    {
                        string matchOB = Func.GetResource("TWQueryMargin.columnData" + wintop.ToString()) as string;
                        col_showdataOB[wintop - 1] = GetMarginString(data, matchOB);
                        col_differentOB[wintop - 1] = GetDifferentBool(data, matchOB);
                    }
                }
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region 更新表格中的數據
        /// <summary>
        /// Walks the data lists and copies value and colour into the next grid row for each entry
        /// whose flag is not "0", keeping the order ReloadColumns used; the loop stops when i
        /// reaches the number of grid rows.
        /// </summary>
        private void UpdateColumns()
        {
            try
            {
                int index = 0;

                if (SelectMarginType == "OB")
                {
                    //International
                    for (int i = 0; i < col_showdataOB.Count; i++)
                    {
                        if (i == ColumnMarginDataList.Count)    //index超過 col_show的話中斷for
                            break;

                        if (col_visibleOB[i] != "0")
                        {
                            ColumnMarginDataList[index].Value = col_showdataOB[i];
                            ColumnMarginDataList[index].Color = col_differentOB[i] ? TWQueryMarginModule.Foreground_Up : TWQueryMarginModule.Foreground_Par;

                            index++;
                        }
                    }
                }
                else
                {
                    //國內資訊
                    for (int i = 0; i < col_showdata.Count; i++)
                    {
                        if (i == ColumnMarginDataList.Count)    //index超過 col_show的話中斷for
                            break;

                        if (col_visible[i] != "0")
                        {
                            ColumnMarginDataList[index].Value = col_showdata[i];
                            ColumnMarginDataList[index].Color = col_different[i] ? TWQueryMarginModule.Foreground_Up : TWQueryMarginModule.Foreground_Par;

                            index++;
                        }
                    }
                }
                
            }
            catch(Exception ee)
            {    
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region 重新查詢
        /// <summary>
        /// 重新查詢的按鈕事件
        /// </summary>
        /// <param name="sender">按鈕</param>
        /// <param name="e">觸發事件</param>
        private void Btn_Reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //ShowLoading
                Btn_Reload.IsEnabled = false;
                Button_NightQuery.IsEnabled = false;
                // Saves the selected currency, detaches the grid and empties the currency list
                // before the query is sent; the next type-5 update for the current account puts
                // the grid back while the list is empty.
                MarginData data = CBtn_Currency.SelectedItem as MarginData;
                if (data != null)
                {
                    strReloadCurreny = data.DisplayCurrency;
                }

                myDataGrid.ItemsSource = null;
                MarginDataList.Clear();
                Func.SystemLogger(LogStatus.INFO, this, "MarginDataList.Clear...........6");

                tbLoading.Text = Func.GetResource("TWQueryMargin.k04") as string;
                border_loading.Visibility = Visibility.Visible;
                // The query-time header is blanked until new rows arrive.
                myDataGrid.Columns[1].Header = "";

                // Created on the first click and re-armed with the same 100000 ms on later clicks.
                if (reloadTimer == null)
                {
                    reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, 100000, 0);
                }
                else
                {
                    reloadTimer.Change(100000, 0);
                }            

                GetMarginData();
            }
            catch(Exception ee)
            { 
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the button and text changes are posted to the
        /// dispatcher.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    try
                    {
                        Btn_Reload.IsEnabled = true;
                        Button_NightQuery.IsEnabled = true;
                        tbLoading.Text = Func.GetResource("TWQueryMargin.k03", "查詢逾時") as string;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERR, this, "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                Func.SystemLogger(LogStatus.INFO, this, "重新查詢資金超過 10000 ms -> 顯示查詢逾時");
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion

        #region 夜盤登入
        /// <summary>
        /// 夜盤查詢按鈕事件
        /// </summary>
        /// <param name="sender">按鈕</param>
        /// <param name="e">觸發事件</param>
        private void Button_NightQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteLog("Button_NightQuery_Click");
                // Before the flag is set, the dialog opens first; afterwards the query is sent
                // directly.
                if (!m_bIsButtonOKClick)
                {
                    //建立查詢夜盤的視窗
                    NightQueryMarginWindow = new NightQueryMarginView(this);
                    Window parentWindow = Window.GetWindow(this);
                    NightQueryMarginWindow.Owner = parentWindow;
                    NightQueryMarginWindow.ShowDialog();
                }
                else
                {
                    NightQueryMargin();
                }
                
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// Sends the night-session margin query for the current account. A LoginID from the account
        /// map is required; without one both buttons are re-enabled and nothing is sent. The result
        /// is matched by index in TradeAPI_OnGeneralQueryReturn, and the timeout timer is armed
        /// last.
        /// </summary>
        public void NightQueryMargin()
        {
            try
            {
                Btn_Reload.IsEnabled = false;
                Button_NightQuery.IsEnabled = false;

                tbLoading.Text = Func.GetResource("TWQueryMargin.k04") as string;
                border_loading.Visibility = Visibility.Visible;


                string LoginID = null;
                if (m_mapAcc2ADIAccount.ContainsKey(strCurAccountName))
                {
                    m_NowAccount = m_mapAcc2ADIAccount[strCurAccountName];
                    LoginID = m_NowAccount.LoginID;
                }
                if (string.IsNullOrEmpty(LoginID))
                {
                    Btn_Reload.IsEnabled = true;
                    Button_NightQuery.IsEnabled = true;
                    WriteLog("ROCID is Null", true);
                    return;
                }

                // Today's local date in yyyyMMdd form is the start date of the query.
                string strNowDate = DateTime.Now.ToString("yyyyMMdd");


                int intIndex = 0;
                // Each account keeps one index. Example: account A asks first and gets 1, account
                // B then gets 2, and A asks again with 1.
                if (!m_dicAccountIndex.ContainsKey(strCurAccountName))
                {
                    m_intIndex++;
                    m_dicAccountIndex[strCurAccountName] = m_intIndex;
                    intIndex = m_intIndex;
                }
                else
                {
                    intIndex = m_dicAccountIndex[strCurAccountName];
                }

                // The query text holds the login ID, an empty password field, the account, the
                // start date and the broker, joined with '&'.
                string param = "ROC_ID=" + LoginID + "&CUST_PWD=" + "" + "&ACCOUNT=" + m_NowAccount.Account + "&START_DATE=" + strNowDate + "&BROKERID=" + m_NowAccount.BrokerID;
                if (TradeAPI == null)
                    return;
                TradeAPI.GeneralQuery(intIndex, "QueryMarginNight", param, 1, strCurAccountName);
                WriteLog("Index = " + intIndex + ", Param = " + param + ", AccountMask = " + strCurAccountName);

                // Same one-shot pattern as the reload timer: created once, re-armed on later
                // queries.
                if (nightTimer == null)
                {
                    nightTimer = new System.Threading.Timer(NightTimeOut, null, 100000, 0);
                }
                else
                {
                    nightTimer.Change(100000, 0);
                }
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        /// <summary>
        /// Acts only on results whose index belongs to an account asked here and whose name is
        /// QueryMarginNight. The result is the path of a text file; every line goes to
        /// SetNightData, then the file is closed and deleted and the first row is shown.
        /// </summary>
        public void TradeAPI_OnGeneralQueryReturn(int index, string queryName, ref object varQueryResult)
        {
            try
            {
                if (m_dicAccountIndex.Values.Contains(index))
                {
                    WriteLog($"QueryName = ${queryName}, Index = {index}, Param = {varQueryResult}");
                    if(queryName.Equals("QueryMarginNight"))
                    {
                        // An empty result re-enables both buttons and hides the loading panel.
                        if(varQueryResult == null || string.IsNullOrEmpty(varQueryResult.ToString()))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Btn_Reload.IsEnabled = true;
                                Button_NightQuery.IsEnabled = true;
                                border_loading.Visibility = Visibility.Collapsed;

                            }));
                            
                            WriteLog("varQueryResult is null", true);
                            return;
                        }

                        string filePath = varQueryResult.ToString();
                        
                        StreamReader reader = new StreamReader(filePath);
                        
                        string line = null;
                        // The panel's lists are cleared once before the lines are applied, so
                        // every line of the file is kept.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            m_dicNightMarginData.Clear();
                            MarginDataList.Clear();
                        }));
                        // Lines are read on the callback's thread; SetNightData adds each row
                        // through a synchronous Invoke.
                        while((line = reader.ReadLine()) != null)
                        {
                                SetNightData(line);      
                        }

                        reader.Close();
                        // The result file is deleted once it has been read.
                        File.Delete(filePath);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // SetData is called directly because assigning an index that is
                            // already 0 raises no SelectionChanged event.
                            CBtn_Currency.SelectedIndex = 0;
                            SetData();                          
                            Btn_Reload.IsEnabled = true;
                            Button_NightQuery.IsEnabled = true;
                            border_loading.Visibility = Visibility.Collapsed;
                        }));
                    }
                }
                
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        /// <summary>
        /// One line of the night-session result file: a JSON array with one object per account
        /// currency, keyed by the margin item names (BrokerID, Account, CurrencyToClient,
        /// CurrencyToSystem, OB and the figures, as display text). Each object becomes a row of the
        /// currency list; a figure that differs from the day row of the same account, currency and
        /// side is flagged.
        /// </summary>
        private void SetNightData(string line)
        {
            try
            {
                // Each line is parsed with Json.NET, and iterating the dynamic result yields its
                // elements one by one.
                foreach (dynamic dyReport in (dynamic)Newtonsoft.Json.JsonConvert.DeserializeObject(line))
                {
                    string account, brokerID, currencyToClient, currencyToSystem, ob;
                    IsExistInDynamic(dyReport, "Account", out account);
                    IsExistInDynamic(dyReport, "BrokerID", out brokerID);
                    IsExistInDynamic(dyReport, "CurrencyToClient", out currencyToClient);
                    IsExistInDynamic(dyReport, "CurrencyToSystem", out currencyToSystem);
                    IsExistInDynamic(dyReport, "OB", out ob);
                    // The login ID comes from the current account record and is null when none is
                    // set.
                    MarginData myData = new MarginData("", m_NowAccount?.LoginID, account, brokerID, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                        "", "");
                    myData.OB = ob;
                    myData.CurrencyToClient = currencyToClient;
                    myData.CurrencyToSystem = currencyToSystem;
                    string isOB = ob == "1" ? Func.GetResource("TWQueryMargin.Foreign") as string : Func.GetResource("TWQueryMargin.Domestic") as string;
                    myData.DisplayCurrency = currencyToClient == "BaseCurrency"
                        ? Func.GetResource("TWQueryMargin.k05")?.ToString() + isOB + "-" + currencyToSystem + Func.GetResource("TWQueryMargin.k06")?.ToString()
                        : isOB + "-" + currencyToClient;
                    myData.SetCurrency = ob + "," + isOB + "," + myData.CurrencyToClient + "," + myData.DisplayCurrency.Split('-')[1];

                    // Same key form as the day rows, so the matching day row can be looked up.
                    string strkey = brokerID + "-" + account + "," + currencyToClient + "," + ob;
                    MarginData dayData;
                    dict_marginData.TryGetValue(strkey, out dayData);
                    // Reflection pairs each property ending in "Different" with the property of
                    // the same name without the suffix, such as GrossPLDifferent with GrossPL. A
                    // figure missing from the JSON keeps its constructor value. Otherwise the text
                    // is copied, and the flag is true only when a day row exists and its text
                    // differs. Example: day "1,000.00" and night "1,200.00" set the flag; without
                    // a day row every flag is false.
                    foreach (System.Reflection.PropertyInfo flag in typeof(MarginData).GetProperties())
                    {
                        string value;
                        if (!flag.Name.EndsWith("Different")) continue;
                        System.Reflection.PropertyInfo figure = typeof(MarginData).GetProperty(flag.Name.Substring(0, flag.Name.Length - "Different".Length));
                        if (!IsExistInDynamic(dyReport, figure.Name, out value)) continue;
                        figure.SetValue(myData, value);
                        flag.SetValue(myData, dayData != null && (string)figure.GetValue(dayData) != value);
                    }
                    // Stored under the same key as the day rows.
                    m_dicNightMarginData[strkey] = myData;
                    Application.Current.Dispatcher.Invoke(new Action(() => MarginDataList.Add(myData)));
                }
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }

        /// <summary>
        /// Uses a synchronous Invoke from the timer thread to re-enable the buttons, show the k03
        /// text and hide the loading panel.
        /// </summary>
        private void NightTimeOut(object state)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        Btn_Reload.IsEnabled = true;
                        Button_NightQuery.IsEnabled = true;
                        tbLoading.Text = Func.GetResource("TWQueryMargin.k03") as string;

                        border_loading.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), true);
                    }

                }));
                WriteLog("重新查詢資金超過 10000 ms -> 顯示查詢逾時", true);
            }
            catch (Exception ee)
            {
                WriteLog(string.Format("{0}", ee), true);
            }
        }
        #endregion


        #region WriteLog
        /// <summary>
        /// Prefixes the message with the class name and the caller, which CallerMemberName fills
        /// in. Example: a call from NightQueryMargin starts with
        /// "[UserControl1][NightQueryMargin]".
        /// </summary>
        void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName]string strCaller = null)
        {
            TWQueryMarginModule.WriteLog("[UserControl1]["+strCaller+"]" + strMsg, this, bIsException);
        }
        #endregion

        #region 用Key Check MainGrid有無屬性
        /// <summary>
        /// Resets the out value, then asks TWQueryMarginModule.DoesPropertyExist whether the JSON
        /// object has the named property and gets its text.
        /// </summary>
        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
            property = null;
            return TWQueryMarginModule.DoesPropertyExist(dyReport, name, out property);
        }
        #endregion

        #region Dispose Method(實作IDisposable介面)

        /// <summary>
        /// Both timers are disposed and set to null, so a second call skips them; the worker is
        /// disposed but its field keeps the reference.
        /// </summary>
        public void Dispose()
        {
            if(reloadTimer != null)
            {
                reloadTimer.Dispose();
                reloadTimer = null;
            }
            if (nightTimer != null)
            {
                nightTimer.Dispose();
                nightTimer = null;
            }
            if (worker_GetCurAccMargin != null)
            {
                worker_GetCurAccMargin.Dispose();

            }
        }

        #endregion
    }
}
