/*
 * Hosts a docked panel that lists fund movement records for the selected trading account and lets
 * the user submit apply, pre-apply, transfer, exchange and cancel requests through its own trade
 * API connection. ConnectTradeAPI creates the API on a worker thread. Account pushes fill the
 * account cache, trigger bank-account queries and sync the four dialogs' combo boxes. Margin
 * pushes and QryFundMargin replies fill the balance cache. Each request gets an index recorded in
 * m_mapAccnQueryName2ID, and TradeAPI_OnGeneralQueryReturn accepts only those indices before
 * routing the reply by query name to the cache, grid or refresh code. Column visibility, order and
 * frozen count round-trip through the host as the text 'visible|order|frozen'.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace TWFundQuery
{
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        #region private variables
        /// <summary>
        /// Request-index seeds of every instance created in the process. The constructor checks
        /// this list so that two panels created within the same second start from different seeds.
        /// It is static and shared, and nothing here removes entries from it, so it keeps growing
        /// as panels are created.
        /// </summary>
        public static List<int> m_lFundQueryGlobalThreadID = new List<int>();
        /// <summary>
        /// Next request index to hand out. Each new request name takes the current value and then
        /// post-increments it, so one panel's indices run upward from its seed; for example, seed
        /// 93015 gives 93015, then 93016, then 93017 for the next three distinct names.
        /// </summary>
        int m_lFundQueryThreadID = 0;
        /// <summary>
        /// Enabled accounts from the latest account push, keyed by account number
        /// (ADIAccount.Account), not by broker plus account. The account combo boxes of all four
        /// dialogs are synced to these keys, and most lookups of ROC ID and broker go through this
        /// map.
        /// </summary>
        public ConcurrentDictionary<string, ADIAccount> m_mapAcc2ADIAccount = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Balance entries keyed 'account-regionText-currency', with '-BaseCurrency' appended when
        /// a margin row's CurrencyToClient is BaseCurrency. Margin pushes and QryFundMargin replies
        /// fill it, and the dialogs bind their balance text to its entries.
        /// </summary>
        public ConcurrentDictionary<string, MarginData> m_mapAcc2MarginData = new ConcurrentDictionary<string, MarginData>();
        /// <summary>
        /// Maps a request name, which is an account key followed by the query name, to the index
        /// the request was sent with. The values also act as the reply filter, because
        /// TradeAPI_OnGeneralQueryReturn drops any index not stored here, and QueryKeyOf turns a
        /// reply index back into its account key.
        /// </summary>
        ConcurrentDictionary<string, int> m_mapAccnQueryName2ID = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Used as a set of 'BrokerID-Account' keys whose bank-account query has already been sent.
        /// Each account is therefore queried once until the set is cleared by an account push with
        /// no enabled accounts or by teardown.
        /// </summary>
        Dictionary<string, string> m_mapAccount2Request = new Dictionary<string, string>();
        /// <summary>
        /// Bank accounts per account number, taken from QryFundAccountAll replies. The apply,
        /// pre-apply, exchange and cancel paths search these lists by bank code, currency and OB
        /// value.
        /// </summary>
        public ConcurrentDictionary<string, List<BankAccountQueryData>> m_mapAcc2ListBankAccountQueryData = new ConcurrentDictionary<string, List<BankAccountQueryData>>();
        /// <summary>
        /// Staging list that one fund-query reply fills on the UI thread. UpdateFundApplyData()
        /// then moves its rows into the bound collection and empties it.
        /// </summary>
        List<FundQueryData> m_listFundQueryDatastmp = new List<FundQueryData>();
        /// <summary>
        /// Collection bound to the grid. btnFundQuery_Click clears it before each query.
        /// </summary>
        ObservableCollection<FundQueryData> m_listFundQueryDatas = new ObservableCollection<FundQueryData>();
        /// <summary>
        /// Set of pair keys (the OB-side account followed by the incoming account) whose transfer
        /// bank-account query has already been sent.
        /// </summary>
        Dictionary<string, string> m_mapAccount2TransferBankAccountRequest = new Dictionary<string, string>();
        /// <summary>
        /// Bank accounts per account pair, taken from QryFundAccountTransfer replies and keyed like
        /// m_mapAccount2TransferBankAccountRequest. The transfer dialog's hide handler looks pairs
        /// up here by currency.
        /// </summary>
        public ConcurrentDictionary<string, List<BankAccountQueryData>> m_mapAccNAcc2ListBankAccountQueryData = new ConcurrentDictionary<string, List<BankAccountQueryData>>();

        /// <summary>
        /// Assigned on a worker thread in ConnectTradeAPI, so it is null until that thread runs.
        /// Most senders check it for null and return without sending.
        /// </summary>
        TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// The four dialogs are created in the constructor and again on first load. The hide
        /// handlers below read their public fields after the user finishes.
        /// </summary>
        FundApplyWindow m_FundApplyWindow;
        FundPreApplyWindow m_FundPreApplyWindow;
        FundTransferWindow m_FundTransferWindow;
        FundExchangeWindow m_FundExchangeWindow;


        /// <summary>
        /// Guards UserControl_Loaded, so registration and dialog setup run only on the first load
        /// even if the control is loaded again.
        /// </summary>
        bool m_bLoaded = false;
        /// <summary>
        /// This instance's hash code as text. A DockTrader_TWFundQuerySelf message that carries
        /// this value is ignored by this instance, and the layout-name message is matched against
        /// the same hash code.
        /// </summary>
        string m_strHashCode;
        /// <summary>
        /// Docked selection, split from 'BrokerID-Account' by UpdateSelectAccount. The fund query
        /// and QryFundMargin use these values rather than the dialogs' combo selection.
        /// </summary>
        string m_strDockTraderAccount = "";
        string m_strDockTraderBrokerID = "";
        /// <summary>
        /// LoginID of the selected account. It is sent as ROC_ID by the fund query and the margin
        /// query.
        /// </summary>
        string m_strROCID = "";

        /// <summary>
        /// Region texts from resources. strDomestic and strForeign also become part of margin and
        /// bank-account keys (OBCHT), so every key built from region text must use these same
        /// texts. The short forms only label accounts in combo boxes.
        /// </summary>
        string strDomestic = Func.GetResource("TWFundQuery.k01", "國內").ToString();
        string strForeign = Func.GetResource("TWFundQuery.k02", "國外").ToString();
        string strDomestic2 = Func.GetResource("TWFundQuery.k13", "內").ToString();
        string strForeign2 = Func.GetResource("TWFundQuery.k14", "外").ToString();
        string strALL = Func.GetResource("TWFundQuery.k15", "全").ToString();


        /// <summary>
        /// Query names passed to GeneralQuery and compared with the reply's query name. They are
        /// also appended to request names in m_mapAccnQueryName2ID, and QueryKeyOf strips them off
        /// again.
        /// </summary>
        public static string strQryFundAccountAll = "QryFundAccountAll";
        public static string strQryFundAccountTransfer = "QryFundAccountTransfer";
        public static string strQryFundQuery = "QryFundQuery";
        public static string strQryFundTransfer = "QryFundTransfer";
        public static string strQryFundTransferTORTEZO = "QryFundTransferTORTEZO";
        public static string strQryFundTransferC = "QryFundTransferC";
        public static string strQryFundPreTransfer = "QryFundPreTransfer";

        /// <summary>
        /// System name that selects the per-system request formats below. It is also passed to
        /// TradeAPI.Connect.
        /// </summary>
        string strTCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();

        /// <summary>
        /// Feature switches: the value '1' shows the matching button and lets the matching dialog
        /// receive refreshes, and any other value hides the button.
        /// </summary>
        string strShowTransferBtn = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowTransferBtn", "0").ToString();
        string strShowExchangeBtn = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowExchangeBtn", "0").ToString();
        string strShowPreApplyBtn = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowPreApplyBtn", "0").ToString();
        /// <summary>
        /// The region and account-type switches control how ADIAccount2AccountContent labels
        /// accounts. Region labels appear only when the global value is exactly '1'.
        /// </summary>
        string strShowAccountType = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowAccountType", "1").ToString();
        string strShowRegion = Func.GetAppGlobalPermanentData("EnableAccountOBType", "").ToString();
        string strShowAccountName = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowAccountName", "1").ToString();
        /// <summary>
        /// Number of days subtracted from today for the default start date. It is read with
        /// int.Parse, so the setting must be an integer string.
        /// </summary>
        string strBeginDateDays = Func.GetAppCommonDefaultProperty("TWFundQuery_BeginDateDays", "0").ToString();
        /// <summary>
        /// Largest allowed gap, in days, between the start and end dates. It is parsed with
        /// TryParse, so a bad value becomes 0 and then only same-day ranges pass.
        /// </summary>
        string strQueryMaxDays = Func.GetAppCommonDefaultProperty("TWFundQuery_QueryMaxDays", "90").ToString();
        /// <summary>
        /// Font size used for the controls and the context menu items. It stays 11 unless the
        /// font-size setting is enabled and its value parses.
        /// </summary>
        double dbFontsize = 11;
        /// <summary>
        /// Saved layout: 1 or 0 for the visibility of each column in Columns order, then each
        /// column's DisplayIndex, both comma-separated.
        /// </summary>
        string strColumnVisible = "";
        string strColumnOrder = "";
        /// <summary>
        /// Display index of the last right-clicked column, or -1 when there is none. The lock menu
        /// item freezes the columns up to and including this index.
        /// </summary>
        int iFrozenColumnIndex = -1;

        /// <summary>
        /// Set true when a bank-account reply for an account or a pair is stored. Reset to false
        /// when an account push leaves no enabled account.
        /// </summary>
        public bool IsQueryFinishedBankAccount = false;
        public bool IsQueryFinishedBankAccountTransfer = false;
        /// <summary>
        /// While true, the next combo sync preselects the docked account in the apply or pre-apply
        /// dialog. Reset to true when the account list becomes empty.
        /// </summary>
        bool m_bFirstAccountUpdate = true;
        bool m_bFirstAccountUpdateFundPreApplyWindow = true;

        /// <summary>
        /// Layout name given by a DockTrader_SetLayoutName message addressed to this instance's
        /// hash code. The popup begin and end messages are matched against it.
        /// </summary>
        string m_sMyLayoutName = "";
        Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Ten-second fallback timer. It re-enables the query button when no fund-query reply
        /// arrives.
        /// </summary>
        private DispatcherTimer tm_borderLoadingClose;
        /// <summary>
        /// Branch prefixes whose accounts are left out of the apply and transfer combos and out of
        /// QryFundMargin. Each entry is compared with the text before the first '-' of an account
        /// key.
        /// </summary>
        public string[] arrIgnoreBranch;
        /// <summary>
        /// Set by the popup-begin message and cleared by the popup-end message for this panel's
        /// layout name.
        /// </summary>
        private bool IsPopup;
        #endregion

        #region constructor

        /// <summary>
        /// Builds the UI from settings and resources, picks the request-index seed, creates the
        /// dialogs and starts the trade connection. Any exception is logged and skips the remaining
        /// steps. For example, a non-integer begin-days setting throws in int.Parse and leaves the
        /// API unconnected.
        /// </summary>
        public UserControl1()
        {
            try
            {
                InitializeComponent();
                // Stored once as text so that incoming messages can be compared with it cheaply.
                m_strHashCode = this.GetHashCode().ToString();

                // Each button follows its show switch. The same switches later decide whether
                // account syncs and margin refreshes reach that dialog.
                if (strShowPreApplyBtn == "1")
                {
                    btnFundPreApply.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFundPreApply.Visibility = Visibility.Collapsed;
                }

                if (strShowTransferBtn == "1")
                {
                    btnFundTransfer.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFundTransfer.Visibility = Visibility.Collapsed;
                }

                if (strShowExchangeBtn == "1")
                {
                    btnFundExchange.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFundExchange.Visibility = Visibility.Collapsed;
                }

                // The seed is the time of day read as an integer: a time text such as 093015
                // parses to 93015, with the leading zero dropped.
                int.TryParse(DateTime.Now.ToString("HHmmss"), out m_lFundQueryThreadID);
                // The first instance records its seed. A later instance whose seed is already in
                // the list uses the last recorded seed plus 1000; for example, a second panel in
                // the same second after seed 93015 starts at 94015. A fresh seed is recorded as it
                // is.
                if (m_lFundQueryGlobalThreadID.Count == 0)
                {
                    m_lFundQueryGlobalThreadID.Add(m_lFundQueryThreadID);
                }
                else if (m_lFundQueryGlobalThreadID.Contains(m_lFundQueryThreadID))
                {
                    m_lFundQueryThreadID = m_lFundQueryGlobalThreadID.Last() + 1000;
                    m_lFundQueryGlobalThreadID.Add(m_lFundQueryThreadID);
                }
                else
                {
                    m_lFundQueryGlobalThreadID.Add(m_lFundQueryThreadID);
                }


                // The grid is bound to the observable collection here. btnFundQuery_Click sets
                // ItemsSource to null, and UpdateFundApplyData() binds the collection again.
                myDataGrid1.ItemsSource = m_listFundQueryDatas;
                // The menu is built once. Its first item is relabelled each time the menu opens,
                // and column reorders save the layout straight away.
                myDataGrid1.ContextMenu = CreateContentMenu();
                myDataGrid1.ContextMenuOpening += new ContextMenuEventHandler(DataGrid_ContextMenuOpening);
                myDataGrid1.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(DataGrid_ColumnDisplayIndexChanged);

                // Font setting '1', '2' or '3' selects the small, medium or large size from common
                // properties (fallbacks 11, 13 and 15). Any other value keeps 11, and a value that
                // does not parse leaves 0 from TryParse.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string strFontsize = Func.GetAppGlobalPermanentData("FontSize", "2").ToString();
                    if (strFontsize == "1") double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    else if (strFontsize == "2") double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    else if (strFontsize == "3") double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);

                    // The same size is pushed to each labelled control and picker so that they
                    // match the grid.
                    this.FontSize = dbFontsize;
                    beginDate_title.FontSize = dbFontsize;
                    endDate_title.FontSize = dbFontsize;
                    btnFundQuery.FontSize = dbFontsize;
                    btnFundApply.FontSize = dbFontsize;
                    btnFundTransfer.FontSize = dbFontsize;
                    btnFundPreApply.FontSize = dbFontsize;
                    btnFundExchange.FontSize = dbFontsize;
                    myDataGrid1.FontSize = dbFontsize;
                    Loading.FontSize = dbFontsize;

                    beginDate.FontSize = dbFontsize;
                    endDate.FontSize = dbFontsize;
                }

                // The list is split on commas without trimming, so each entry is compared exactly
                // as written, including any spaces.
                arrIgnoreBranch = Func.GetAppCommonProperty("TWFundQuery_IgnoreBranch", "F000000,F000001,FUTSU00,FUTSU01").ToString().Split(',');
                DateTime dtStart = DateTime.Today;
                DateTime dtEnd = DateTime.Today;

                // The default range runs from today minus the configured days to today. With the
                // setting 0, both pickers show today.
                dtStart = dtStart.AddDays(-int.Parse(strBeginDateDays));

                // ToShortDateString follows the current culture. The pickers parse this text back.
                beginDate.Text = dtStart.ToShortDateString();
                endDate.Text = dtEnd.ToShortDateString();

                beginDate_title.Text = Func.GetResource("TWFundQuery.Title.k01", "起始日期").ToString();
                endDate_title.Text = Func.GetResource("TWFundQuery.Title.k02", "終止日期").ToString();

                btnFundQuery.Content = Func.GetResource("TWFundQuery.Button.k01", "查詢").ToString();
                btnFundApply.Content = Func.GetResource("TWFundQuery.Button.k02", "出金申請").ToString();
                btnFundTransfer.Content = Func.GetResource("TWFundQuery.Button.k06", "保證金互轉").ToString();
                btnFundPreApply.Content = Func.GetResource("TWFundQuery.Button.k07", "出金預約").ToString();
                btnFundExchange.Content = Func.GetResource("TWFundQuery.Button.k08", "保證金換匯").ToString();

                // Column headers come from resources. ModifyColumnSetting matches columns to
                // settings rows by this header text, so changing a resource text changes that
                // matching.
                Col0.Header = Func.GetResource("TWFundQuery.Header.k00", "取消").ToString();
                Col1.Header = Func.GetResource("TWFundQuery.Header.k01", "出入金").ToString();
                Col2.Header = Func.GetResource("TWFundQuery.Header.k02", "幣別").ToString();
                Col3.Header = Func.GetResource("TWFundQuery.Header.k03", "原幣金額").ToString();
                Col4.Header = Func.GetResource("TWFundQuery.Header.k04", "異動日期").ToString();
                Col5.Header = Func.GetResource("TWFundQuery.Header.k05", "異動時間").ToString();
                Col6.Header = Func.GetResource("TWFundQuery.Header.k06", "狀態").ToString();
                Col7.Header = Func.GetResource("TWFundQuery.Header.k07", "網路出金序號").ToString();
                Col8.Header = Func.GetResource("TWFundQuery.Header.k08", "WEBID").ToString();
                Col9.Header = Func.GetResource("TWFundQuery.Header.k09", "備註").ToString();
                Loading.Text = Func.GetResource("TWFundQuery.NoData", "無查詢資料可顯示").ToString();
                // The colour text is parsed by BrushConverter. An unparseable value throws and
                // skips the rest of the constructor.
                beginDate_title.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.Foreground", "#FFFFFF").ToString());
                endDate_title.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.Foreground", "#FFFFFF").ToString());
                Loading.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.Foreground", "#FFFFFF").ToString());
                // These dialogs get this control as their host. UserControl_Loaded replaces them
                // with new instances on first load and sets owner, icon, titles and hide handlers
                // there.
                m_FundApplyWindow = new FundApplyWindow(this);
                m_FundPreApplyWindow = new FundPreApplyWindow(this);
                m_FundTransferWindow = new FundTransferWindow(this);
                m_FundExchangeWindow = new FundExchangeWindow(this);
                // Starts the connection in the background. The buttons are enabled later, when
                // TradeAPI_OnCommandMsg receives the connected status.
                ConnectTradeAPI();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Relabels the first menu item before the menu shows: 'unlock' with the unlock icon when
        /// any column is frozen, and 'lock' with the lock icon otherwise. This relies on
        /// CreateContentMenu putting the lock item at index 0.
        /// </summary>
        private void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (sender is DataGrid)
                {
                    if (myDataGrid1.FrozenColumnCount > 0)
                    {
                        // The direct cast assumes Items[0] is a MenuItem. A separator at that
                        // position would throw and be logged.
                        System.Windows.Controls.MenuItem subitem = (System.Windows.Controls.MenuItem)myDataGrid1.ContextMenu.Items[0];
                        subitem.Header = Func.GetResource("TWFundQuery.Button.k032", "解鎖欄位").ToString();

                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        subitem.Icon = img;
                    }
                    else
                    {
                        System.Windows.Controls.MenuItem subitem = (System.Windows.Controls.MenuItem)myDataGrid1.ContextMenu.Items[0];
                        subitem.Header = Func.GetResource("TWFundQuery.Button.k031", "鎖定欄位").ToString();

                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        subitem.Icon = img;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid menu with three items and a separator. Each item's Tag (1 lock, 3
        /// export, 2 column settings) is the value subitem_Click switches on. Icon loading failures
        /// are logged, and the menu built so far is still returned.
        /// </summary>
        public System.Windows.Controls.ContextMenu CreateContentMenu()
        {
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
            try
            {
                System.Windows.Controls.MenuItem subitem = new System.Windows.Controls.MenuItem();
                subitem.Header = Func.GetResource("TWFundQuery.Button.k03", "鎖定欄位").ToString();
                // Tag 1 stays on the first item, because DataGrid_ContextMenuOpening reads
                // Items[0].
                subitem.Tag = 1;
                subitem.FontSize = dbFontsize;
                subitem.Click += new System.Windows.RoutedEventHandler(subitem_Click);
                var img = new System.Windows.Controls.Image();
                img.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                subitem.Icon = img;
                contextMenu.Items.Add(subitem);

                subitem = new System.Windows.Controls.MenuItem();
                subitem.Header = Func.GetResource("TWFundQuery.Button.k04", "匯出檔案").ToString();
                subitem.Tag = 3;
                subitem.FontSize = dbFontsize;
                subitem.Click += new System.Windows.RoutedEventHandler(subitem_Click);
                img = new System.Windows.Controls.Image();
                img.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                subitem.Icon = img;
                contextMenu.Items.Add(subitem);

                // The separator sits between export and column settings, so the settings item is
                // the fourth child.
                contextMenu.Items.Add(new System.Windows.Controls.Separator());

                subitem = new System.Windows.Controls.MenuItem();
                subitem.Header = Func.GetResource("TWFundQuery.Button.k05", "欄位設定").ToString();
                subitem.Tag = 2;
                subitem.FontSize = dbFontsize;
                subitem.Click += new System.Windows.RoutedEventHandler(subitem_Click);
                img = new System.Windows.Controls.Image();
                img.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                subitem.Icon = img;
                contextMenu.Items.Add(subitem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return contextMenu;
        }

        /// <summary>
        /// Runs the action chosen by the menu item's Tag. A Tag that does not parse as an integer
        /// throws and is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var subitem = sender as System.Windows.Controls.MenuItem;
                var n = int.Parse(subitem.Tag.ToString());
                switch (n)
                {
                    case 1:
                        // Toggle: when columns are frozen, the index is reset to -1 so the count
                        // becomes 0; otherwise the columns up to the last right-clicked one are
                        // frozen. Right-clicking display index 2 gives FrozenColumnCount 3, and
                        // with no right-click yet the count is 0.
                        if (myDataGrid1.FrozenColumnCount > 0)
                        {
                            iFrozenColumnIndex = -1;
                        }
                        myDataGrid1.FrozenColumnCount = iFrozenColumnIndex + 1;
                        // Only the frozen count changes here. The visibility and order strings are
                        // written as they were last saved.
                        WriteUserSetting();
                        break;
                    case 2:
                        // The mouse position relative to the item is converted to screen
                        // coordinates, and the settings dialog is placed near it.
                        Point p = Mouse.GetPosition(subitem);
                        Point p2 = subitem.PointToScreen(p);
                        ShowSettingWindow(p2);
                        break;
                    case 3:
                        // The suggested file name is a resource text followed by '.csv'.
                        ExportCsv(Func.GetResource("TWFundQuery.k12", "出金查詢").ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the visible text columns to a CSV file chosen by the user, in on-screen order.
        /// The output is built one column at a time: for each display position, the column at that
        /// position adds one field to the header and one field to every row line.
        /// </summary>
        public void ExportCsv(string name)
        {
            try
            {
                string strExport = "";
                List<string> myLines = new List<string>();
                // One empty line per grid item; each processed column appends to these lines.
                for (int i = 0; i < myDataGrid1.Items.Count; i++)
                {
                    string strExportDetail = "";
                    myLines.Add(strExportDetail);
                }
                // i walks the display positions, and the inner loop looks for the column shown at
                // position i. Template columns and hidden columns are skipped, so their positions
                // add nothing to the file.
                for (int i = 0; i < myDataGrid1.Columns.Count; i++)
                {
                    foreach (DataGridColumn column in myDataGrid1.Columns)
                    {
                        // Only DataGridTextColumn columns are exported, so template columns such
                        // as the cancel button never appear in the file.
                        if (column is DataGridTextColumn dataGridBoundColumn)
                        {
                            if (dataGridBoundColumn.Header != null && dataGridBoundColumn.Visibility == System.Windows.Visibility.Visible && dataGridBoundColumn.DisplayIndex == i)
                            {
                                // A comma comes before every field except the one at display
                                // position 0, in both the header and the rows.
                                if (i > 0)
                                {
                                    strExport += ",";
                                }
                                strExport += (dataGridBoundColumn.Header?.ToString()); var x = myDataGrid1.Columns.IndexOf(dataGridBoundColumn);
                                for (int j = 0; j < myDataGrid1.Items.Count; j++)
                                {
                                    string strExportDetail = myLines[j];
                                    if (i > 0)
                                    {
                                        strExportDetail += ",";
                                    }
                                    // Rows are read as FundQueryData. A row of another type gives
                                    // null, and the reflection call below then throws.
                                    FundQueryData c = myDataGrid1.Items[j] as FundQueryData;
                                    var bind = dataGridBoundColumn.Binding as System.Windows.Data.Binding;
                                    if (bind != null && bind.Path != null)
                                    {
                                        // The value is read by reflection through the binding
                                        // path, which must name a property of FundQueryData. A
                                        // nested or unknown path makes GetProperty return null,
                                        // and the exception ends the export.
                                        string strBindString = bind.Path.Path;
                                        object q = c.GetType().GetProperty(strBindString).GetValue(c, null);
                                        if (q != null)
                                        {
                                            // Commas inside a value are removed instead of quoted,
                                            // so a value of 1,000 is written as 1000.
                                            strExportDetail += q.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            // A null value leaves the field empty after its
                                            // separating comma.
                                            strExportDetail = strExportDetail ?? "";
                                        }
                                    }
                                    else
                                    {
                                        strExportDetail = strExportDetail ?? "";
                                    }
                                    myLines[j] = strExportDetail;
                                }
                                // Once the column for this display position is found, the search
                                // moves on to the next position.
                                break;//每row唯一column
                            }
                        }
                    }
                }
                // The dialog suggests '<name>.csv' in the user's documents folder. Processing
                // continues after ShowDialog whichever button was pressed, and stops only when
                // FileName is empty.
                using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
                {
                    saveFileDialog.Filter = "CSV File|*.csv";
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    saveFileDialog.Title = Func.GetResource("TWFundQuery.Button.k04", "匯出檔案").ToString(); //儲存檔案的標題文字
                    saveFileDialog.FileName = name + ".csv"; //定義文件名
                    saveFileDialog.ShowDialog();
                    string filePath = "";
                    if (saveFileDialog.FileName != "")
                    {
                        filePath = saveFileDialog.FileName; //儲存文件路徑
                    }
                    else
                    {
                        return;
                    }
                    try
                    {
                        // FileMode.Create overwrites an existing file. With Encoding.UTF8 the
                        // writer puts a byte-order mark at the start. Write errors are shown to
                        // the user in a message box and not logged.
                        FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                        //通過以上操作即可生成一個csv文件（.csv結尾）的文件
                        StreamWriter sw = new StreamWriter(fs, Encoding.UTF8); //文件中的內容轉存到文件中（轉換爲utf8的編碼格式）
                        sw.WriteLine(strExport); //文件第一行寫入標題
                        for (int i = 0; i < myLines.Count; i++)
                        {
                            sw.WriteLine(myLines[i]); //文件的第一行開始。寫入實際數據
                        }
                        sw.Close();//關閉sw文件流
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                };
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column settings dialog modally. It is owned by this control's window and
        /// placed 70 pixels left of and 100 pixels above the given screen point.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                var columnSettingWindow = new ColumnSettingWindow(this) { Owner = Window.GetWindow(this), Top = point.Y - 100, Left = point.X - 70 };
                columnSettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the checked state from ColumnSettingWindow.colDatas to each column whose header
        /// text equals an entry's Name, then saves the layout. Columns with no matching entry keep
        /// their visibility, and template columns without a header are left alone.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var column in myDataGrid1.Columns)
                {
                    var c = column as DataGridTextColumn;
                    if (c != null)
                    {
                        // The first entry with a matching name wins, so duplicate names in the
                        // settings list only use the first one.
                        foreach (var col in ColumnSettingWindow.colDatas)
                        {
                            if (c.Header.ToString() == col.Name)
                            {
                                c.Visibility = col.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }

                    var ctd = column as DataGridTemplateColumn;
                    if (ctd != null)
                    {
                        if (ctd.Header != null)
                        {
                            foreach (var col in ColumnSettingWindow.colDatas)
                            {
                                if (ctd.Header.ToString() == col.Name)
                                {
                                    ctd.Visibility = col.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saving also sends the frozen count, as it is, to the host.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every column reorder saves the layout straight away through SaveColumnSetting.
        /// </summary>
        private void DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the visibility (1/0) and DisplayIndex of every text or template column in
        /// Columns order, then sends them to the host. Returns false without saving when two
        /// columns report the same DisplayIndex. For example, three visible columns shown at
        /// positions 0, 2 and 1 give '1,1,1' and '0,2,1'.
        /// </summary>
        private bool SaveColumnSetting()
        {
            try
            {
                List<int> l = new List<int>();
                List<int> lDisplayIndex = new List<int>();
                foreach (DataGridColumn column in myDataGrid1.Columns)
                {
                    DataGridTextColumn dataGridBoundColumn = column as DataGridTextColumn;
                    if (dataGridBoundColumn != null)
                    {
                        // Position in this list is the column's index in Columns, and
                        // RestoreSetting reads it back by that same index.
                        l.Add(dataGridBoundColumn.Visibility == System.Windows.Visibility.Visible ? 1 : 0);

                        if (lDisplayIndex.Contains(dataGridBoundColumn.DisplayIndex))
                        {
                            return false;
                        }
                        lDisplayIndex.Add(dataGridBoundColumn.DisplayIndex);
                    }
                    DataGridTemplateColumn ctcolumn = column as DataGridTemplateColumn;
                    if (ctcolumn != null)
                    {
                        l.Add(ctcolumn.Visibility == System.Windows.Visibility.Visible ? 1 : 0);

                        if (lDisplayIndex.Contains(ctcolumn.DisplayIndex))
                        {
                            return false;
                        }
                        lDisplayIndex.Add(ctcolumn.DisplayIndex);
                    }
                }
                // Both strings are kept in the fields so that a later frozen-count change can
                // resend them unchanged.
                strColumnVisible = String.Join(",", l.ToArray());
                strColumnOrder = String.Join(",", lDisplayIndex.ToArray());
                WriteUserSetting();
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // After a logged exception the method still returns true, although nothing may have
            // been sent.
            return true;
        }

        /// <summary>
        /// Reads the saved layout 'visible|order|frozen' from the parent Grid's DataContext and
        /// applies it. Visibility entries match columns by index in Columns, and the order string
        /// gives each column's DisplayIndex. Missing parts leave the fields as they were.
        /// </summary>
        private void RestoreSetting()
        {
            try
            {
                if (this.Parent != null && this.Parent is System.Windows.Controls.Grid)
                {
                    // The DataContext must be a string. A null value throws on Split, and the
                    // catch then skips the whole restore.
                    var s = ((this.Parent as System.Windows.Controls.Grid).DataContext as string).Split('|');
                    if (s.Length > 0)
                    {
                        strColumnVisible = s[0];
                    }
                    if (s.Length > 1)
                    {
                        strColumnOrder = s[1];
                    }
                    // The third part sets FrozenColumnCount. A non-numeric value becomes 0, which
                    // unfreezes all columns.
                    if (s.Length > 2)
                    {
                        int FrozenColumnCount = 0;
                        int.TryParse(s[2],out FrozenColumnCount);
                        myDataGrid1.FrozenColumnCount = FrozenColumnCount;
                    }
                }
                string strVisible = strColumnVisible;
                string strOrder = strColumnOrder;
                if (!string.IsNullOrEmpty(strVisible))
                {
                    string[] ss = strVisible.Split(',');
                    var lst = new List<string>(ss);
                    // Columns added since the layout was saved are padded as hidden and appended
                    // to the order at the next positions. With 3 saved entries and 5 columns,
                    // '0','0' is added to the visibility list and ',3,4' to the order.
                    if (lst.Count < myDataGrid1.Columns.Count)
                    {
                        for (int i = 1; i <= (myDataGrid1.Columns.Count - ss.Length); i++)
                        {
                            lst.Add("0");
                            if (!string.IsNullOrEmpty(strOrder))
                            {
                                strOrder = strOrder + "," + (((ss.Length - 1) + i).ToString());
                            }
                        }
                    }
                    foreach (DataGridColumn column in myDataGrid1.Columns)
                    {
                        DataGridTextColumn dataGridBoundColumn = column as DataGridTextColumn;
                        if (dataGridBoundColumn != null)
                        {
                            // Visibility is matched by the column's index in Columns, not by
                            // header. An entry other than '0' shows the column.
                            int index = myDataGrid1.Columns.IndexOf(dataGridBoundColumn);
                            if (lst.Count > index)
                            {
                                if (lst[index] == "0")
                                {
                                    dataGridBoundColumn.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    dataGridBoundColumn.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                        DataGridTemplateColumn ctColumn = column as DataGridTemplateColumn;
                        if (ctColumn != null)
                        {
                            int index = myDataGrid1.Columns.IndexOf(ctColumn);
                            if (lst.Count > index)
                            {
                                if (lst[index] == "0")
                                {
                                    ctColumn.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    ctColumn.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                // ss[c] is the display position of column c, and rr inverts it so that rr[p] is
                // the column shown at position p. For '2,0,1', rr becomes [1,2,0], so columns 1, 2
                // and 0 get DisplayIndex 0, 1 and 2. A repeated or out-of-range value throws and
                // is logged.
                if (!string.IsNullOrEmpty(strOrder))
                {
                    string[] ss = strOrder.Split(',');
                    int[] rr = new int[ss.Length];
                    //ss[index1] = index2 , so rr[index2] = index1.
                    for (var i = 0; i < ss.Length; i++)
                    {
                        rr[int.Parse(ss[i])] = i;
                    }
                    for (var i = 0; i < rr.Length; i++)
                    {
                        myDataGrid1.Columns[rr[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends 'visible|order|frozenCount' to the host as DockTrader_WriteUserSetting.
        /// RestoreSetting reads the same three parts back from the parent's DataContext.
        /// </summary>
        private void WriteUserSetting()
        {
            try
            {
                string strVisible = strColumnVisible;
                string strOrder = strColumnOrder;
                string strLayoutTrader = strVisible + "|" + strOrder + "|" + myDataGrid1.FrozenColumnCount.ToString();
                Func.SendMessage(this, Define.MessageType.SETTING, strLayoutTrader, "DockTrader_WriteUserSetting");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On first load only: creates the loading timer, subscribes to the account and self
        /// messages, asks the host for the selected account, restores the layout, then recreates
        /// the four dialogs owned by the containing window and hooks their visibility changes. The
        /// submit logic lives in those visibility handlers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!m_bLoaded)
                {
                    tm_borderLoadingClose = new DispatcherTimer();
                    // Ten seconds after a query starts, the tick handler gives up waiting and
                    // re-enables the button.
                    tm_borderLoadingClose.Interval = TimeSpan.FromMilliseconds(10000);
                    tm_borderLoadingClose.Tick += borderLoadingClose;
                    m_bLoaded = true;
                    Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
                    Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
                    Func.RegisterMessage(this, "DockTrader_TWFundQuerySelf", false);
                    // The answer arrives as a DockTrader_SelectedAccount message and is handled in
                    // OnFrameworkMessageEx.
                    Func.SendMessage(this, Define.MessageType.SETTING, null, "DockTrader_RequestSelectedAccount");
                    RestoreSetting();
                    m_FundApplyWindow = new FundApplyWindow(this);
                    m_FundPreApplyWindow = new FundPreApplyWindow(this);
                    m_FundTransferWindow = new FundTransferWindow(this);
                    m_FundExchangeWindow = new FundExchangeWindow(this);
                    // Window.GetWindow returns null when the control is not inside a window.
                    // Reading window.Icon would then throw, and the remaining setup would be
                    // skipped.
                    Window window = Window.GetWindow(this);
                    m_FundApplyWindow.Owner = window;
                    m_FundApplyWindow.Icon = window.Icon;
                    m_FundApplyWindow.Title = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k00", "出金申請").ToString();
                    m_FundPreApplyWindow.Owner = window;
                    m_FundPreApplyWindow.Icon = window.Icon;
                    m_FundPreApplyWindow.Title = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k00", "出金申請").ToString();
                    m_FundTransferWindow.Owner = window;
                    m_FundTransferWindow.Icon = window.Icon;
                    m_FundExchangeWindow.Owner = window;
                    m_FundExchangeWindow.Icon = window.Icon;
                    m_FundExchangeWindow.Title = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k01", "保證金換匯").ToString();
                    // The handlers act when a dialog's Visibility becomes Hidden. They send the
                    // request when the dialog's isResult flag is set and then clear its fields.
                    m_FundApplyWindow.IsVisibleChanged += m_FundApplyWindow_IsVisibleChanged;
                    m_FundPreApplyWindow.IsVisibleChanged += m_FundPreApplyWindow_IsVisibleChanged;
                    m_FundTransferWindow.IsVisibleChanged += m_FundTransferWindow_IsVisibleChanged;
                    m_FundExchangeWindow.IsVisibleChanged += m_FundExchangeWindow_IsVisibleChanged;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tears down only when the control has no parent any more. An unload while a parent is
        /// still set keeps the dialogs, the subscriptions and the caches.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Parent == null)
            {

                // Posted at ContextIdle, so it runs after the dispatcher's pending work. Logout
                // runs on its own thread, and the UI continues without waiting for it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                    () =>
                    {
                        try
                        {
                            if (m_FundApplyWindow != null)
                            {
                                m_FundApplyWindow.Close();
                            }
                            if (m_FundPreApplyWindow != null)
                            {
                                m_FundPreApplyWindow.Close();
                            }
                            if (m_FundTransferWindow != null)
                            {
                                m_FundTransferWindow.Close();
                            }
                            if (m_FundExchangeWindow != null)
                            {
                                m_FundExchangeWindow.Close();
                            }
                            Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                            Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                            Func.UnRegisterMessage(this, "DockTrader_TWFundQuerySelf");

                            new Thread(new ThreadStart(delegate
                            {
                                if (TradeAPI != null)
                                {
                                    TradeAPI.Logout();
                                }
                            }))
                            .Start();
                            if (tm_borderLoadingClose != null && tm_borderLoadingClose.IsEnabled)
                            {
                                tm_borderLoadingClose.Stop();
                            }
                            // Every per-account cache and request set is cleared, so a later
                            // account push sends every query again. The static seed list keeps its
                            // entries.
                            m_mapAcc2MarginData.Clear();
                            m_mapAcc2ListBankAccountQueryData.Clear();
                            m_mapAcc2ADIAccount.Clear();
                            m_listFundQueryDatas.Clear();
                            m_listFundQueryDatastmp.Clear();
                            m_mapAccnQueryName2ID.Clear();
                            m_mapAccount2Request.Clear();
                            m_mapAccount2TransferBankAccountRequest.Clear();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }

        }

        /// <summary>
        /// Creates the trade API on a new thread, attaches the three event handlers before Connect
        /// so events raised during connection reach them, connects with the system name and the
        /// decrypted service key, then asks the host to log in with an empty login type. Does
        /// nothing if an API already exists.
        /// </summary>
        public void ConnectTradeAPI()
        {
            try
            {
                if (TradeAPI == null)
                {
                    new Thread(new ThreadStart(delegate
                    {
                        // TradeAPI is assigned on the worker thread. Until then, callers that
                        // check it see null and return early.
                        TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                        if (TradeAPI != null)
                        {
                            TradeAPI.OnCommandMsg += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler(TradeAPI_OnCommandMsg);
                            TradeAPI.OnGeneralQueryReturn += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler(TradeAPI_OnGeneralQueryReturn);
                            TradeAPI.OnAccountUpdate += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(TradeAPI_OnAccountUpdate);
                            TradeAPI.Connect(".", strTCSystemName, TCoreAPI.Util.RSADecrypt(Prop.AppServiceKey), 0);
                            string strLoginType = "";
                            Func.SendMessage(this, MessageType.REQUEST, strLoginType, "DockTrader_Login");
                        }
                    })).Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the API for the margin data of one broker and account on a background thread. The
        /// rows come back through TradeAPI_OnAccountUpdate with the margin data type. The request
        /// is logged at error level.
        /// </summary>
        public void QueryMargin(string strBroker, string strAccount)
        {
            try
            {
                if (TradeAPI != null)
                {
                    new Thread(() =>
                    {
                        try
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, "[QueryMargin] Broker = " + strBroker + " Account = " + strAccount);
                            TradeAPI.QueryAccountData((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, strBroker, strAccount);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles account-list and margin pushes from the API. Dialog refreshes are posted to each
        /// dialog's dispatcher at ContextIdle instead of being done here.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                switch ((Define.ACCOUNT_DATA_TYPE)dataType)
                {
                    // Account list: the cache is rebuilt from scratch. Then either the request
                    // state is reset (no enabled accounts) or the bank-account queries are sent,
                    // and finally the combos are synced.
                    case Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        {
                            Func.SystemLogger(LogStatus.INF, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount.ToString() + " AcctMask=" + accMask);
                            m_mapAcc2ADIAccount.Clear();
                            for (var n = 0; n < itemCount; n++)
                            {
                                if (TradeAPI != null)
                                {
                                    var acc = new TCTradeWrapperAPILib.ADIAccount();
                                    // GetAccountData fills acc and returns 1 on success. Only
                                    // accounts with Status 2 are kept, keyed by account number, so
                                    // a later row with the same number replaces an earlier one.
                                    if (TradeAPI.GetAccountData(dataType, n, "", acc) == 1)
                                    {
                                        if (acc.Status == 2)//啟用為2
                                        {
                                            m_mapAcc2ADIAccount[acc.Account] = acc;
                                        }
                                    }
                                }
                            }
                            // No enabled accounts: forget which queries were sent and which combos
                            // were preselected, so the next non-empty push queries and preselects
                            // again, and let the visible dialogs redraw their empty state.
                            if (itemCount <= 0 || m_mapAcc2ADIAccount.Count <= 0)
                            {
                                m_mapAccount2TransferBankAccountRequest.Clear();
                                m_mapAccount2Request.Clear();
                                m_bFirstAccountUpdate = true;
                                m_bFirstAccountUpdateFundPreApplyWindow = true;
                                IsQueryFinishedBankAccount = false;
                                IsQueryFinishedBankAccountTransfer = false;
                                m_FundApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                    new ThreadStart(() =>
                                    {
                                        m_FundApplyWindow.comboAccount_SelectionChanged(null, null);
                                    }));
                                if (strShowPreApplyBtn == "1")
                                {
                                    m_FundPreApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(() =>
                                        {
                                            m_FundPreApplyWindow.comboAccount_SelectionChanged(null, null);
                                        }));
                                }
                                if (strShowTransferBtn == "1")
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(() =>
                                        {
                                            m_FundTransferWindow.UpdateBankAccData();
                                        }));
                                }
                                if (strShowExchangeBtn == "1")
                                {
                                    m_FundExchangeWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(() =>
                                        {
                                            m_FundExchangeWindow.comboAccount_SelectionChanged(null, null);
                                        }));
                                }
                            }
                            else
                            {
                                // Bank-account queries go out for accounts not already recorded in
                                // m_mapAccount2Request. Pair queries for transfers are sent only
                                // for the two system names tested here.
                                QueryBankAccount();
                                if (strTCSystemName == "TORTEZO" || strTCSystemName == "JSUNUAT")
                                {
                                    QueryTransferBankAccount();
                                }
                            }
                            // The combos are synced in both branches, so removed accounts also
                            // disappear from the dialogs.
                            UpdateSelectAccount("", true);
                            break;
                        }
                    // Margin push: each row creates or updates a MarginData under its region and
                    // currency key. 'update' records whether any new key appeared.
                    case Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                        {
                            bool update = false;
                            for (var n = 0; n < itemCount; n++)
                            {
                                var pMargin = new TCTradeWrapperAPILib.ADIMargin();
                                // If the API has been released in the middle of the loop, the
                                // method stops without the dialog refreshes below.
                                if (TradeAPI == null)
                                {
                                    return;
                                }
                                if (TradeAPI.GetAccountData(dataType, n, accMask, pMargin) == 1)
                                {
                                    string strCurrencyToClient = pMargin.GetItemData("CurrencyToClient");
                                    string brokerID = pMargin.BrokerID;
                                    string strAccount = pMargin.Account;
                                    string strExcessEquity = pMargin.GetItemData("ExcessEquity");
                                    string strCurrencyToSystem = pMargin.GetItemData("CurrencyToSystem");
                                    string OB = pMargin.GetItemData("OB");
                                    // OB '1' maps to the foreign text, and any other value to the
                                    // domestic text.
                                    string OBCHT = OB == "1" ? strForeign : strDomestic;
                                    string strKEY;
                                    // Example: account 12345, OB 1, CurrencyToSystem USD and
                                    // CurrencyToClient BaseCurrency give the key '12345-<foreign
                                    // text>-USD-BaseCurrency'. With any other CurrencyToClient the
                                    // suffix is left off.
                                    if (strCurrencyToClient == "BaseCurrency")
                                    {
                                        strKEY = strAccount + "-" + OBCHT + "-" + strCurrencyToSystem + "-BaseCurrency";
                                    }
                                    else
                                    {
                                        strKEY = strAccount + "-" + OBCHT + "-" + strCurrencyToSystem;
                                    }
                                    MarginData marginData = null;
                                    decimal iExcessEquity = 0;
                                    decimal.TryParse(strExcessEquity, out iExcessEquity);
                                    // An existing entry is updated in place, so any dialog already
                                    // bound to it sees the new values.
                                    if (m_mapAcc2MarginData.ContainsKey(strKEY))
                                    {
                                        marginData = m_mapAcc2MarginData[strKEY];
                                    }
                                    else
                                    {
                                        marginData = new MarginData();
                                        update = true;
                                    }
                                    marginData.Account = strAccount;
                                    marginData.BrokerID = pMargin.BrokerID;
                                    marginData.CurrencyToClient = pMargin.CurrencyToClient;
                                    marginData.CurrencyToSystem = pMargin.CurrencyToSystem;
                                    marginData.OB = OB;
                                    marginData.OBCHT = OBCHT;
                                    // For these four system names the balance comes from
                                    // QryFundMargin (UpdateFundMargin). Here an empty balance only
                                    // gets the '--' placeholder, and an existing value is kept.
                                    if (strTCSystemName == "FB" || strTCSystemName == "FBUAT" || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))
                                    {
                                        //遠期相關資訊是可以動態改變的，因此不做banking account cache，餘額是直接參考Query的結果
                                        if (String.IsNullOrWhiteSpace(marginData.ExcessEquity))
                                        {
                                            marginData.ExcessEquity = "--";
                                        }
                                    }
                                    else
                                    {
                                        // For other systems the pushed value is divided by
                                        // 1,000,000, so '2500000000' becomes '2500'. An
                                        // unparseable value becomes '0'.
                                        marginData.ExcessEquity = (iExcessEquity / 1000000).ToString();
                                    }

                                    m_mapAcc2MarginData[strKEY] = marginData;
                                }
                            }
                            // New keys can add currencies, so the account-selection handlers run
                            // again. The currency, transfer and exchange refreshes below run on
                            // every margin push.
                            if (update)
                            {
                                m_FundApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                    new ThreadStart(() =>
                                    {
                                        m_FundApplyWindow.comboAccount_SelectionChanged(null, null);
                                    }));
                                if (strShowPreApplyBtn == "1")
                                {
                                    m_FundPreApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(() =>
                                        {
                                            m_FundPreApplyWindow.comboAccount_SelectionChanged(null, null);
                                        }));
                                }
                                if (strShowExchangeBtn == "1")
                                {
                                    m_FundExchangeWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(() =>
                                        {
                                            m_FundExchangeWindow.comboAccount_SelectionChanged(null, null);
                                        }));
                                }
                            }
                            m_FundApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    m_FundApplyWindow.comboCurrency_SelectionChanged(null, null);
                                }));
                            m_FundPreApplyWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    m_FundPreApplyWindow.comboCurrency_SelectionChanged(null, null);
                                }));
                            m_FundTransferWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    m_FundTransferWindow.comboAccountOut_SelectionChanged(null, null);
                                }));
                            m_FundExchangeWindow.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    m_FundExchangeWindow.UpdateBankAccData();
                                }));
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends QryFundAccountAll once per 'BrokerID-Account'. The docked account is sent first;
        /// the second pass sends every account not yet recorded. Replies reach
        /// UpdateFundApplyBankAccountData, which files the list under the account number.
        /// </summary>
        private void QueryBankAccount()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }

                //目前選擇的帳號優先查詢
                foreach (var acc in m_mapAcc2ADIAccount)
                {
                    // Without a docked broker and account there is no priority request, and the
                    // loop stops.
                    if (string.IsNullOrWhiteSpace(m_strDockTraderBrokerID) || string.IsNullOrWhiteSpace(m_strDockTraderAccount))
                    {
                        break;
                    }
                    string accKey = acc.Value.BrokerID + "-" + acc.Value.Account;
                    string selKey = m_strDockTraderBrokerID + "-" + m_strDockTraderAccount;
                    // The priority request is only sent when this cached account is the docked
                    // one.
                    if (!m_mapAccount2Request.ContainsKey(accKey) && accKey == selKey)
                    {
                        var strParam = "";
                        int iIndex = 0;

                        if (!m_mapAccount2Request.ContainsKey(accKey))
                        {
                            // Recorded before sending, so the second loop skips this account.
                            m_mapAccount2Request[accKey] = accKey;
                            strParam = string.Format("ROC_ID={0}&ACCOUNT={1}&BrokerID={2}", acc.Value.LoginID, acc.Value.Account, acc.Value.BrokerID);
                            string queryName = accKey + strQryFundAccountAll;
                            // A request name seen before reuses its old index, so replies to
                            // repeated queries still map back to the same key.
                            if (m_mapAccnQueryName2ID.ContainsKey(queryName))
                            {
                                iIndex = m_mapAccnQueryName2ID[queryName];
                            }
                            else
                            {
                                m_mapAccnQueryName2ID[queryName] = m_lFundQueryThreadID;
                                iIndex = m_lFundQueryThreadID++;
                            }
                            if (TradeAPI == null)
                            {
                                return;
                            }
                            // The reply arrives later through TradeAPI_OnGeneralQueryReturn with
                            // this index and query name.
                            TradeAPI.GeneralQuery(iIndex, strQryFundAccountAll, strParam, 1, accKey);
                            Func.SystemLogger(Define.LogStatus.INF, this, "[QueryBankAccount][GeneralQuery][1] QryFundAccountAll = " + strQryFundAccountAll + ", Index = " + iIndex.ToString() + ", Param = " + strParam + ", AccountMask = " + accKey);
                            break;
                        }
                    }
                }
                // The remaining accounts are sent in the dictionary's enumeration order, each at
                // most once.
                foreach (var acc in m_mapAcc2ADIAccount)
                {
                    string accKey = acc.Value.BrokerID + "-" + acc.Value.Account;

                    var strParam = "";
                    int iIndex = 0;

                    if (!m_mapAccount2Request.ContainsKey(accKey))
                    {
                        m_mapAccount2Request[accKey] = accKey;
                        strParam = string.Format("ROC_ID={0}&ACCOUNT={1}&BrokerID={2}", acc.Value.LoginID, acc.Value.Account, acc.Value.BrokerID);
                        string queryName = accKey + strQryFundAccountAll;
                        if (m_mapAccnQueryName2ID.ContainsKey(queryName))
                        {
                            iIndex = m_mapAccnQueryName2ID[queryName];
                        }
                        else
                        {
                            m_mapAccnQueryName2ID[queryName] = m_lFundQueryThreadID;
                            iIndex = m_lFundQueryThreadID++;
                        }
                        if (TradeAPI == null)
                        {
                            return;
                        }
                        TradeAPI.GeneralQuery(iIndex, strQryFundAccountAll, strParam, 1, accKey);
                        Func.SystemLogger(Define.LogStatus.INF, this, "[QueryBankAccount][GeneralQuery][2] QryFundAccountAll = " + strQryFundAccountAll + ", Index = " + iIndex.ToString() + ", Param = " + strParam + ", AccountMask = " + accKey);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends QryFundAccountTransfer once per account pair whose regions allow it. Regions 2, 4
        /// and 6 are labelled domestic, foreign and all in ADIAccount2AccountContent. A 2/4 pair is
        /// sent once with the region-4 account on the OB side, and two region-6 accounts are paired
        /// in both directions.
        /// </summary>
        private void QueryTransferBankAccount()//互轉用銀行帳戶查詢
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }

                // Snapshots of the concurrent map, so that the nested loops work on fixed lists.
                List<KeyValuePair<string, ADIAccount>> listADIAccount = m_mapAcc2ADIAccount.ToList();

                foreach (KeyValuePair<string, ADIAccount> AccIn in listADIAccount)
                {
                    List<KeyValuePair<string, ADIAccount>> listADIAccountOutOB = m_mapAcc2ADIAccount.ToList();

                    foreach (KeyValuePair<string, ADIAccount> AccOut in listADIAccountOutOB)
                    {
                        // Region values are read per pair. An account without a Region item gives
                        // whatever GetStringItem returns for a missing item.
                        string strAccInRegion = AccIn.Value.GetStringItem("Region");
                        string strAccOutRegion = AccOut.Value.GetStringItem("Region");
                        // Either the accounts differ, or the incoming account is in region 6, in
                        // which case it can also pair with itself.
                        if (AccIn.Value.Account != AccOut.Value.Account || strAccInRegion == "6")
                        {
                            string strAccountIn = AccIn.Value.Account;
                            string strParamFundAccountTransferBrokerID = "";
                            string strParamFundAccountTransfer_Account_OB = "";
                            // Equal regions other than 6 do not form a pair.
                            if (strAccOutRegion == strAccInRegion && strAccInRegion != "6")
                            {
                                continue;
                            }
                            // Both accounts in region 6: the outer account is incoming, the inner
                            // account is the OB side, and the mask uses the incoming account's
                            // broker and number.
                            if (strAccOutRegion == strAccInRegion && strAccInRegion == "6")
                            {   //狀況01 國內帳號查詢 A-1=內, B-1=內 ＝全部互轉
                                strAccountIn = AccIn.Value.Account;
                                strParamFundAccountTransferBrokerID = AccIn.Value.BrokerID + "-" + AccIn.Value.Account;
                                strParamFundAccountTransfer_Account_OB = AccOut.Value.Account;
                            }
                            else
                            {
                                // Inner account in region 2 or 6 with the outer account in region
                                // 4: the inner account becomes incoming, the outer one becomes the
                                // OB side, and the mask puts the outer account's broker in front
                                // of the inner account.
                                if (strAccOutRegion == "2" || strAccOutRegion == "6")
                                {
                                    if (strAccInRegion == "4")
                                    {
                                        //狀況02 國內帳號查詢 外 - 內 for [B-2/4,A-2]
                                        strAccountIn = AccOut.Value.Account;
                                        strParamFundAccountTransfer_Account_OB = AccIn.Value.Account;
                                        strParamFundAccountTransferBrokerID = AccIn.Value.BrokerID + "-" + AccOut.Value.Account;
                                    }
                                }

                                // Inner account in region 4 or 6 with the outer account in region
                                // 2: the outer account is incoming and the inner one is the OB
                                // side.
                                if (strAccOutRegion == "4" || strAccOutRegion == "6")
                                {
                                    if (strAccInRegion == "2")
                                    {
                                        //狀況02 國內帳號查詢 內 - 外 for [B-1/4,A-1]
                                        strAccountIn = AccIn.Value.Account;
                                        strParamFundAccountTransferBrokerID = AccIn.Value.BrokerID + "-" + AccIn.Value.Account;
                                        strParamFundAccountTransfer_Account_OB = AccOut.Value.Account;
                                    }
                                }
                            }

                            // Any other region combination fills neither value and is skipped.
                            if (strParamFundAccountTransferBrokerID == "" || strParamFundAccountTransfer_Account_OB == "")
                            {
                                continue;
                            }

                            string strParamFundAccountTransfer = "";
                            int iIndexFundAccountTransfer = 0;
                            // Pair key: the OB-side account followed by the incoming account. Both
                            // loop orders of a 2/4 pair produce the same key; for example, A in
                            // region 2 and B in region 4 both give 'BA', so only the first is
                            // sent.
                            string strSACCN = strParamFundAccountTransfer_Account_OB + strAccountIn;
                            if (!m_mapAccount2TransferBankAccountRequest.ContainsKey(strSACCN))
                            {
                                m_mapAccount2TransferBankAccountRequest[strSACCN] = strSACCN;
                                // ACCOUNT and ACCOUNT_MASK_IB both take the incoming account, and
                                // ROC ID and broker come from the outer account.
                                strParamFundAccountTransfer = string.Format("ROC_ID={0}&ACCOUNT={1}&BrokerID={2}&ACCOUNT_MASK_OB={3}&ACCOUNT_MASK_IB={1}",
                                    AccIn.Value.LoginID, strAccountIn, AccIn.Value.BrokerID, strParamFundAccountTransfer_Account_OB);
                                string queryName = strSACCN + strQryFundAccountTransfer;
                                if (m_mapAccnQueryName2ID.ContainsKey(queryName))
                                {
                                    iIndexFundAccountTransfer = m_mapAccnQueryName2ID[queryName];
                                }
                                else
                                {
                                    m_mapAccnQueryName2ID[queryName] = m_lFundQueryThreadID;
                                    iIndexFundAccountTransfer = m_lFundQueryThreadID++;
                                }
                                if (TradeAPI == null)
                                {
                                    return;
                                }
                                TradeAPI.GeneralQuery(iIndexFundAccountTransfer, strQryFundAccountTransfer, strParamFundAccountTransfer, 1, strParamFundAccountTransferBrokerID);
                                Func.SystemLogger(Define.LogStatus.INF, this, "[QueryTransferBankAccount] [GeneralQuery] Index = " + iIndexFundAccountTransfer.ToString() + ", QryFundAccountTransfer = " + strQryFundAccountTransfer + ", Param = " + strParamFundAccountTransfer + ", AccountMask = " + strParamFundAccountTransferBrokerID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the date range, shows the loading overlay and sends QryFundQuery for the docked
        /// account. The reply fills the grid through UpdateFundApplyData. It is also called with
        /// null arguments after submit replies and self messages.
        /// </summary>
        private void btnFundQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INF, this, "[btnFundQuery_Click]");
                // The grid is emptied before the API check, so with no API the grid stays blank.
                myDataGrid1.ItemsSource = null;
                m_listFundQueryDatas.Clear();

                if (TradeAPI == null)
                {
                    return;
                }
                // A picker with no date converts to DateTime.MinValue, which makes the span huge
                // or negative unless both pickers are empty.
                DateTime dateTimeStart = Convert.ToDateTime(beginDate.SelectedDate);
                DateTime dateTimeEnd = Convert.ToDateTime(endDate.SelectedDate);

                TimeSpan time = dateTimeEnd - dateTimeStart;

                double dbMaxDays = 0;
                double.TryParse(strQueryMaxDays, out dbMaxDays);

                // Span is end minus start, in days. With a 90-day limit a 91-day span is refused,
                // and so is an end before the start; the dialog says which rule failed.
                if (time.TotalDays > dbMaxDays || time.TotalDays < 0)
                {
                    TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                    dialogWindow.SizeToContent = SizeToContent.Manual;
                    dialogWindow.Height = 150;
                    dialogWindow.Width = 300;
                    dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                    dialogWindow.Owner = Window.GetWindow(this);
                    dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                    if (time.TotalDays > dbMaxDays)
                    {
                        // This message text is fixed in the code, while the reversed-range message
                        // comes from resources.
                        dialogWindow.txtBlock1.Text = string.Format("查詢區間不可超過 {0} 天", dbMaxDays);
                    }
                    else if (time.TotalDays < 0)
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("TWFundQuery.Error.k02", "查詢區間終止日期不可早於起始日期").ToString();
                    }
                    dialogWindow.Topmost = true;
                    dialogWindow.ShowDialog();
                    return;
                }

                // The ten-second timer re-enables the button if no reply arrives.
                if (tm_borderLoadingClose != null && !tm_borderLoadingClose.IsEnabled)
                {
                    tm_borderLoadingClose.Start();
                }

                border_loading.Visibility = System.Windows.Visibility.Visible;
                Loading.Text = Func.GetResource("TWFundQuery.Loading", "查詢中").ToString();

                // Re-enabled by UpdateFundApplyData() or by the timer tick.
                btnFundQuery.IsEnabled = false;

                var strAccount = m_strDockTraderAccount;
                var accKey = m_strDockTraderBrokerID + "-" + strAccount;
                var strBrokerID = m_strDockTraderBrokerID;
                // The ROC ID is taken from the account cache when accKey is one of its keys.
                // Otherwise the value set by UpdateSelectAccount stays.
                if (m_mapAcc2ADIAccount.ContainsKey(accKey))
                {
                    m_strROCID = m_mapAcc2ADIAccount[accKey].LoginID;
                }

                var strBeginDate = dateTimeStart.ToString("yyyyMMdd");
                var strEndDate = dateTimeEnd.ToString("yyyyMMdd");
                // Dates go out as yyyyMMdd, and the account is sent without the broker prefix.
                var strParam = string.Format("ROC_ID={0}&ACCOUNT={1}&START_DATE={2}&END_DATE={3}&BrokerID={4}", m_strROCID, strAccount, strBeginDate, strEndDate, strBrokerID);

                // The index is keyed by 'BrokerID-Account' plus the query name, and
                // UpdateFundApplyData(int, string) recovers that key from the reply index.
                int iIndex = 0;
                if (m_mapAccnQueryName2ID.ContainsKey(accKey + strQryFundQuery))
                {
                    iIndex = m_mapAccnQueryName2ID[accKey + strQryFundQuery];
                }
                else
                {
                    m_mapAccnQueryName2ID[accKey + strQryFundQuery] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                TradeAPI.GeneralQuery(iIndex, strQryFundQuery, strParam, 1, accKey);
                Func.SystemLogger(Define.LogStatus.INF, this, "[btnFundQuery_Click] [GeneralQuery] Index = " + iIndex.ToString() + ", QryFundQuery = " + strQryFundQuery + ", Param = " + strParam + ", AccountMask = " + accKey);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enables all five buttons on connect and disables them on disconnect, on the UI thread.
        /// Other message types and codes are ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                if (nMsgType == (int)Define.CMD_MSG_TYPE.CMD_MSG_TYPE_CONNECT)
                {
                    if (nMsgCode == (int)Define.CONNECTION_STATUS.CONNECTION_STATUS_DISCONNECTED)
                    {
                        Func.SystemLogger(LogStatus.INF, this, "[TradeAPI_OnCommandMsg] TC Disconnected");
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new ThreadStart(() =>
                        {
                            btnFundQuery.IsEnabled = false;
                            btnFundApply.IsEnabled = false;
                            btnFundTransfer.IsEnabled = false;
                            btnFundPreApply.IsEnabled = false;
                            btnFundExchange.IsEnabled = false;
                        }));
                    }
                    else if (nMsgCode == (int)Define.CONNECTION_STATUS.CONNECTION_STATUS_CONNECTED)
                    {
                        Func.SystemLogger(LogStatus.INF, this, "[TradeAPI_OnCommandMsg] TC Connected");
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new ThreadStart(() =>
                        {
                            btnFundQuery.IsEnabled = true;
                            btnFundApply.IsEnabled = true;
                            btnFundTransfer.IsEnabled = true;
                            btnFundPreApply.IsEnabled = true;
                            btnFundExchange.IsEnabled = true;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Routes API replies. Only indices issued by this panel are handled. For error replies,
        /// the failure banner is set or cleared first, and then the first comma field is removed
        /// before the query-specific handler runs.
        /// </summary>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString());
                if (m_mapAccnQueryName2ID.Values.Contains(lIndex))
                {
                    string strParam = null;
                    if (varQueryResult != null)
                    {
                        strParam = varQueryResult.ToString();
                        // Error replies start with 'ERROR'. A code starting with -201 shows the
                        // QueryFailed text, and -202 shows the QueryOBFailed text; other codes
                        // leave the banner as it was. A non-error reply hides the banner.
                        if (strParam.ToUpper().StartsWith("ERROR"))
                        {
                            string msg = strParam.ToString().ToUpper().Replace("ERROR:", "");
                            if (msg.StartsWith("-201"))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    tbQueryFailed.Text = Func.GetResource("TWFundQuery.QueryFailed", "國內查詢失敗!").ToString();
                                    tbQueryFailed.Visibility = Visibility.Visible;
                                }));

                            }
                            else if (msg.StartsWith("-202"))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    tbQueryFailed.Text = Func.GetResource("TWFundQuery.QueryOBFailed", "國外查詢失敗!").ToString();
                                    tbQueryFailed.Visibility = Visibility.Visible;
                                }));
                            }
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                tbQueryFailed.Text = "";
                                tbQueryFailed.Visibility = Visibility.Collapsed;
                            }));
                        }
                    }

                    if (varQueryResult == null)
                    {
                        return;
                    }
                    var strResult = varQueryResult.ToString();
                    // Drops the first comma field of an error reply: 'ERROR:-201,a,b' becomes
                    // 'a,b'.
                    if (strResult.ToUpper().StartsWith("ERROR"))
                    {
                        var ss = strResult.Split(',').ToList();
                        ss.RemoveAt(0);
                        strResult = String.Join(",", ss);
                    }
                    // Bank-account replies for a single account go to the per-account cache.
                    if (strQueryName == strQryFundAccountAll)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        UpdateFundApplyBankAccountData(lIndex, strResult);
                    }
                    else if (strQueryName == strQryFundAccountTransfer)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        UpdateFundTransferBankAccountData(lIndex, strResult);
                    }
                    else if (strQueryName == strQryFundQuery)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        // Fund records for the grid. Error replies still reach the parser with
                        // their first field removed.
                        UpdateFundApplyData(lIndex, strResult);
                    }
                    else if (strQueryName == strQryFundTransfer)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        // After a submit reply (transfer, pre-transfer or transfer-C), the dates
                        // are reset to the default range and the fund query runs again. The
                        // exchange/transfer query name below runs it again with the dates as they
                        // are.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            DateTime dateTimeStart = DateTime.Today;
                            DateTime dateTimeEnd = DateTime.Today;
                            dateTimeStart = dateTimeStart.AddDays(-int.Parse(strBeginDateDays));
                            beginDate.Text = dateTimeStart.ToShortDateString();
                            endDate.Text = dateTimeEnd.ToShortDateString();
                            btnFundQuery_Click(null, null);
                        }));
                    }
                    else if (strQueryName == strQryFundPreTransfer)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            DateTime dateTimeStart = DateTime.Today;
                            DateTime dateTimeEnd = DateTime.Today;
                            dateTimeStart = dateTimeStart.AddDays(-int.Parse(strBeginDateDays));
                            beginDate.Text = dateTimeStart.ToShortDateString();
                            endDate.Text = dateTimeEnd.ToShortDateString();
                            btnFundQuery_Click(null, null);
                        }));
                    }
                    else if (strQueryName == strQryFundTransferTORTEZO)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        // This reply name is shared by the pair transfer and the currency
                        // exchange.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            btnFundQuery_Click(null, null);
                        }));
                    }
                    else if (strQueryName == strQryFundTransferC)
                    {
                        if (varQueryResult == null)
                        {
                            return;
                        }
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            DateTime dateTimeStart = DateTime.Today;
                            DateTime dateTimeEnd = DateTime.Today;
                            dateTimeStart = dateTimeStart.AddDays(-int.Parse(strBeginDateDays));
                            beginDate.Text = dateTimeStart.ToShortDateString();
                            endDate.Text = dateTimeEnd.ToShortDateString();
                            btnFundQuery_Click(null, null);
                        }));
                    }
                    else if (strQueryName == "QryFundMargin")
                    {
                        Func.SystemLogger(Define.LogStatus.INF, this, "[GeneralQueryReturn] QueryName = " + strQueryName + ", Index = " + lIndex.ToString() + ", Param = " + varQueryResult.ToString());
                        UpdateFundMargin(lIndex,strResult);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer tick: stop the timer, show the no-data text and re-enable the query button. The
        /// overlay stays visible with that text.
        /// </summary>
        private void borderLoadingClose(object sender, EventArgs e)
        {
            try
            {
                if (tm_borderLoadingClose != null && tm_borderLoadingClose.IsEnabled)
                {
                    tm_borderLoadingClose.Stop();
                }
                Loading.Text = Func.GetResource("TWFundQuery.NoData", "無查詢資料可顯示").ToString();
                btnFundQuery.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for framework messages. The group name selects the action. The
        /// selected-account message is handled once and then unregistered, while change-account
        /// messages keep updating the selection.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as string;

            if (strGroup == "DockTrader_SelectedAccount")
            {
                try
                {
                    if (MsgData == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, this, "account = null");
                        return;
                    }
                    var strAcc = MsgData.ToString();
                    Func.SystemLogger(Define.LogStatus.INF, this, "DockTrader_SelectedAccount account = " + strAcc);

                    // Unregistered before the empty check, so even an empty first answer ends this
                    // subscription.
                    Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                    //不使用預設值，直接讓User選。
                    if (strAcc == "" || strAcc == "-")
                    {
                        return;
                    }
                    // A non-empty answer becomes the docked selection and moves the unlocked
                    // dialogs' combos.
                    UpdateSelectAccount(strAcc);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            // This check is not chained with else, so it also runs after the selected-account
            // branch; the group cannot match both.
            if (strGroup == "DockTrader_ChangeAccount")
            {
                try
                {
                    if (MsgData == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, this, "account = null");
                        return;
                    }
                    var strAcc = MsgData.ToString();
                    Func.SystemLogger(Define.LogStatus.INF, this, "DockTrader_ChangeAccount account = " + strAcc);

                    //不使用預設值，直接讓User選。
                    if (strAcc == "" || strAcc == "-")
                    {
                        return;
                    }
                    UpdateSelectAccount(strAcc);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            else if (strGroup == "DockTrader_TWFundQuerySelf")
            {
                try
                {
                    if (MsgData == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, this, "strHashCode = null");
                        return;
                    }
                    var strHashCode = MsgData.ToString();
                    // A self message carrying this instance's own hash code is ignored. Other
                    // instances' messages reset the dates and run the query again.
                    if (strHashCode == m_strHashCode)
                    {
                        return;
                    }

                    Func.SystemLogger(Define.LogStatus.INF, this, "DockTrader_TWFundQuerySelf strHashCode = " + strHashCode);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(() =>
                    {
                        DateTime dateTimeStart = DateTime.Today;
                        DateTime dateTimeEnd = DateTime.Today;
                        dateTimeStart = dateTimeStart.AddDays(-int.Parse(strBeginDateDays));
                        beginDate.Text = dateTimeStart.ToShortDateString();
                        endDate.Text = dateTimeEnd.ToShortDateString();

                        btnFundQuery_Click(null, null);
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            else if (strGroup == "DockTrader_SetLayoutName")
            {
                // The layout name is taken once, from the first message whose second field equals
                // this instance's hash code; for example, 'LayoutA,12345678' for hash 12345678.
                if (!string.IsNullOrWhiteSpace(m_sMyLayoutName) || this.Parent == null || MsgData == null || !(MsgData is string))
                    return;

                string[] strValue = (MsgData as string).Split(',');
                if (strValue.Length > 1 && strValue[1] == this.GetHashCode().ToString())
                {
                    m_sMyLayoutName = strValue[0];
                }
            }
            else if (strGroup == "DockTrader_PopupLayoutBegin")
            {
                if (MsgData == null || !(MsgData is string))
                    return;

                string strLayoutName = MsgData as string;
                // Only begin and end messages for this panel's own layout name change IsPopup.
                if (string.IsNullOrWhiteSpace(strLayoutName) || strLayoutName != m_sMyLayoutName)
                    return;
                IsPopup = true;
            }
            else if (strGroup == "DockTrader_PopupLayoutEnd")
            {
                if (MsgData == null || !(MsgData is string))
                    return;

                string strLayoutName = MsgData as string;
                if (string.IsNullOrWhiteSpace(strLayoutName) || strLayoutName != m_sMyLayoutName)
                    return;


                IsPopup = false;
            }
        }

        /// <summary>
        /// Builds a combo label: region tag, account-type letters, account number and optional
        /// name. With every switch on, type 'SF', region 6 and name X for account 123 give
        /// '(&lt;all text&gt;)&lt;S text&gt;/&lt;F text&gt; 123 (X)'. The switches are read from
        /// the class fields.
        /// </summary>
        public System.String ADIAccount2AccountContent(ADIAccount aDIAccount, string ShowRegion, string ShowAccountType)
        {
            string rtAccountContent = "";
            try
            {
                rtAccountContent = aDIAccount.Account;
                string accountType = "";
                string region = "";
                string accountName = "";
                string strAccount = aDIAccount.Account;

                if (strShowAccountType == "1")
                {
                    // S, F and O are replaced by their resource texts, and the loop then puts '/'
                    // between characters. A replacement text longer than one character would be
                    // split by the same loop.
                    accountType = aDIAccount.AccountType.Replace("S", Func.GetResource("TWFundQuery.AccountType.S", "證").ToString()).Replace("F", Func.GetResource("TWFundQuery.AccountType.F", "期").ToString()).Replace("O", Func.GetResource("TWFundQuery.AccountType.O", "權").ToString());
                    string strTemp = "";
                    for (int n = 0; n < accountType.Count(); n++)
                    {
                        if (n == 0)
                        {
                            strTemp = accountType[n].ToString();
                        }
                        else
                        {
                            strTemp = strTemp + "/" + accountType[n].ToString();
                        }
                    }
                    accountType = strTemp;
                }
                // Region tags are added only when the global region switch is '1'. Regions other
                // than 2, 4 and 6 get no tag.
                if (strShowRegion == "1")
                {
                    if (aDIAccount.GetStringItem("Region") == "4")
                    {
                        region = "(" + strForeign2 + ")";
                    }
                    else if (aDIAccount.GetStringItem("Region") == "2")
                    {
                        region = "(" + strDomestic2 + ")";
                    }
                    else if (aDIAccount.GetStringItem("Region") == "6")
                    {
                        region = "(" + strALL + ")";
                    }
                }
                if (strShowAccountName == "1")
                {
                    accountName = " (" + aDIAccount.AccountName + ")";
                }
                // With every switch off, the label is a space followed by the account number.
                rtAccountContent = region + accountType + " " + strAccount + accountName;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return rtAccountContent;
        }

        /// <summary>
        /// Two modes. With isOnAccountUpdate, each dialog's account combo is synced to the account
        /// cache on that combo's dispatcher. Otherwise strAcc ('BrokerID-Account') becomes the
        /// docked selection, and each unlocked combo selects the matching item.
        /// </summary>
        private void UpdateSelectAccount(string strAcc = "", bool isOnAccountUpdate = false)
        {
            try
            {
                if (isOnAccountUpdate)
                {
                    m_FundApplyWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            // Accounts are added in key order. Accounts already present (matched
                            // by Tag) and accounts whose prefix is in arrIgnoreBranch are skipped.
                            foreach (var key in m_mapAcc2ADIAccount.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value).Keys.ToList())
                            {
                                bool isAdd = true;

                                if (!string.IsNullOrWhiteSpace(key) && arrIgnoreBranch.Count() > 0 && arrIgnoreBranch.Contains(key.Split('-')[0]))
                                {
                                    isAdd = false;
                                }

                                foreach (var item in m_FundApplyWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (item.Tag.ToString() == key)
                                    {
                                        isAdd = false;
                                    }
                                }

                                if (isAdd)
                                {
                                    var item = new ComboBoxItem();
                                    item.Content = ADIAccount2AccountContent(m_mapAcc2ADIAccount[key], strShowRegion, strShowAccountType);
                                    item.Tag = key;
                                    Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Add = " + item.Content);
                                    m_FundApplyWindow.comboAccount.Items.Add(item);
                                }
                            }
                            // Items whose account is gone are removed. A locked dialog first drops
                            // its selection if the removed item was selected.
                            foreach (var item in m_FundApplyWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                            {
                                bool isRemove = true;
                                foreach (var key in m_mapAcc2ADIAccount.Keys.ToList())
                                {
                                    if (item.Tag.ToString() == key)
                                    {
                                        isRemove = false;
                                    }
                                }
                                if (isRemove)
                                {
                                    if (m_FundApplyWindow.isLocked && item == m_FundApplyWindow.comboAccount.SelectedItem)
                                    {
                                        m_FundApplyWindow.comboAccount.SelectedIndex = -1;
                                    }
                                    Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Remove = " + item.Content);
                                    m_FundApplyWindow.comboAccount.Items.Remove(item);
                                }
                            }
                            // On the first sync after an empty list, the docked account is
                            // selected, or the first item if it is not listed. A locked dialog
                            // keeps its choice, and the flag stays set until a later unlocked
                            // sync.
                            if (!m_FundApplyWindow.isLocked && m_bFirstAccountUpdate)
                            {
                                m_bFirstAccountUpdate = false;
                                foreach (ComboBoxItem item in m_FundApplyWindow.comboAccount.Items)
                                {
                                    if (item.Tag.ToString() == m_strDockTraderAccount)
                                    {
                                        m_FundApplyWindow.comboAccount.SelectedItem = item;
                                    }
                                }
                                if (m_FundApplyWindow.comboAccount.SelectedItem == null)
                                {
                                    m_FundApplyWindow.comboAccount.SelectedIndex = 0;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    if (strShowPreApplyBtn == "1")
                    {
                        m_FundPreApplyWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                // The pre-apply combo takes every account except region 4 and does
                                // not apply the ignore-branch filter.
                                foreach (var key in m_mapAcc2ADIAccount.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value).Keys.ToList())
                                {
                                    if (m_mapAcc2ADIAccount[key].GetStringItem("Region") != "4")
                                    {
                                        bool isAdd = true;
                                        foreach (var item in m_FundPreApplyWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                                        {
                                            if (item.Tag.ToString() == key)
                                            {
                                                isAdd = false;
                                            }
                                        }
                                        if (isAdd)
                                        {
                                            var item = new ComboBoxItem();
                                            item.Content = ADIAccount2AccountContent(m_mapAcc2ADIAccount[key], strShowRegion, strShowAccountType);
                                            item.Tag = key;
                                            Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Add = " + item.Content);
                                            m_FundPreApplyWindow.comboAccount.Items.Add(item);
                                        }


                                    }
                                }
                                foreach (var item in m_FundPreApplyWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    bool isRemove = true;
                                    foreach (var key in m_mapAcc2ADIAccount.Keys.ToList())
                                    {
                                        if (item.Tag.ToString() == key)
                                        {
                                            isRemove = false;
                                        }
                                    }
                                    if (isRemove)
                                    {
                                        if (m_FundPreApplyWindow.isLocked && item == m_FundPreApplyWindow.comboAccount.SelectedItem)
                                        {
                                            m_FundPreApplyWindow.comboAccount.SelectedIndex = -1;
                                        }
                                        Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Remove = " + item.Content);
                                        m_FundPreApplyWindow.comboAccount.Items.Remove(item);
                                    }
                                }
                                // Preselection follows the same rule as the apply dialog, using
                                // its own first-update flag.
                                if (!m_FundPreApplyWindow.isLocked && m_bFirstAccountUpdateFundPreApplyWindow)
                                {
                                    m_bFirstAccountUpdateFundPreApplyWindow = false;
                                    foreach (ComboBoxItem item in m_FundPreApplyWindow.comboAccount.Items)
                                    {
                                        if (item.Tag.ToString() == m_strDockTraderAccount)
                                        {
                                            m_FundPreApplyWindow.comboAccount.SelectedItem = item;
                                        }
                                    }
                                    if (m_FundPreApplyWindow.comboAccount.SelectedItem == null)
                                    {
                                        m_FundPreApplyWindow.comboAccount.SelectedIndex = 0;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    if (strShowTransferBtn == "1")
                    {
                        // Posted through comboAccountIn's dispatcher, but it syncs
                        // comboAccountOut. Afterwards an empty selection goes to index 0, and an
                        // existing selection runs the selection handler again so that dependent
                        // fields refresh.
                        m_FundTransferWindow.comboAccountIn.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                foreach (var key in m_mapAcc2ADIAccount.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value).Keys.ToList())
                                {
                                    bool isAdd = true;

                                    if (!string.IsNullOrWhiteSpace(key) && arrIgnoreBranch.Count() > 0 && arrIgnoreBranch.Contains(key.Split('-')[0]))
                                    {
                                        isAdd = false;
                                    }

                                    foreach (var item in m_FundTransferWindow.comboAccountOut.Items.Cast<ComboBoxItem>().ToList())
                                    {
                                        if (item.Tag.ToString() == key)
                                        {
                                            isAdd = false;
                                        }
                                    }
                                    if (isAdd)
                                    {
                                        var item = new ComboBoxItem();
                                        item.Content = ADIAccount2AccountContent(m_mapAcc2ADIAccount[key], strShowRegion, strShowAccountType);
                                        item.Tag = key;
                                        m_FundTransferWindow.comboAccountOut.Items.Add(item);
                                    }
                                }
                                foreach (var item in m_FundTransferWindow.comboAccountOut.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    bool isRemove = true;
                                    foreach (var key in m_mapAcc2ADIAccount.Keys.ToList())
                                    {
                                        if (item.Tag.ToString() == key)
                                        {
                                            isRemove = false;
                                        }
                                    }
                                    if (isRemove)
                                    {
                                        var sKey = item.Tag.ToString();
                                        // The transfer combo clears a removed item's selection
                                        // whether or not the dialog is locked.
                                        if (item == m_FundTransferWindow.comboAccountOut.SelectedItem)
                                        {
                                            m_FundTransferWindow.comboAccountOut.SelectedIndex = -1;
                                        }
                                        m_FundTransferWindow.comboAccountOut.Items.Remove(item);
                                    }
                                }
                                if (m_FundTransferWindow.comboAccountOut.SelectedItem == null)
                                {
                                    m_FundTransferWindow.comboAccountOut.SelectedIndex = 0;
                                }
                                else
                                {
                                    m_FundTransferWindow.comboAccountOut_SelectionChanged(null, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    if (strShowExchangeBtn == "1")
                    {
                        m_FundExchangeWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                // The exchange combo takes every account except region 2 and does
                                // not preselect.
                                foreach (var key in m_mapAcc2ADIAccount.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value).Keys.ToList())
                                {
                                    if (m_mapAcc2ADIAccount[key].GetStringItem("Region") != "2")
                                    {
                                        bool isAdd = true;
                                        foreach (var item in m_FundExchangeWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                                        {
                                            if (item.Tag.ToString() == key)
                                            {
                                                isAdd = false;
                                            }
                                        }
                                        if (isAdd)
                                        {
                                            var item = new ComboBoxItem();
                                            item.Content = ADIAccount2AccountContent(m_mapAcc2ADIAccount[key], strShowRegion, strShowAccountType);
                                            item.Tag = key;
                                            Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Add = " + item.Content);
                                            m_FundExchangeWindow.comboAccount.Items.Add(item);
                                        }
                                    }
                                }
                                foreach (var item in m_FundExchangeWindow.comboAccount.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    bool isRemove = true;
                                    foreach (var key in m_mapAcc2ADIAccount.Keys.ToList())
                                    {
                                        if (item.Tag.ToString() == key)
                                        {
                                            isRemove = false;
                                        }
                                    }
                                    if (isRemove)
                                    {
                                        if (m_FundExchangeWindow.isLocked && item == m_FundExchangeWindow.comboAccount.SelectedItem)
                                        {
                                            m_FundExchangeWindow.comboAccount.SelectedIndex = -1;
                                        }
                                        Func.SystemLogger(Define.LogStatus.ERR, this, "[comboAccount] Remove = " + item.Content);
                                        m_FundExchangeWindow.comboAccount.Items.Remove(item);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
                else
                {
                    try
                    {
                        // 'F1-12345' gives broker 'F1' and account '12345'. With no '-', both
                        // become the whole text.
                        m_strDockTraderBrokerID = strAcc.Split('-')[0];
                        m_strDockTraderAccount = strAcc.Replace(m_strDockTraderBrokerID + "-", "");
                        // The cache is keyed by account number, so the ROC ID is refreshed when
                        // the account is known.
                        if (m_mapAcc2ADIAccount.ContainsKey(m_strDockTraderAccount))
                        {
                            m_strROCID = m_mapAcc2ADIAccount[m_strDockTraderAccount].LoginID;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    m_FundApplyWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            // Locked dialogs keep their selection, and unlocked ones follow the
                            // docked account by Tag.
                            if (!m_FundApplyWindow.isLocked)
                            {
                                foreach (ComboBoxItem item in m_FundApplyWindow.comboAccount.Items)
                                {
                                    if (item.Tag.ToString() == m_strDockTraderAccount)
                                    {
                                        m_FundApplyWindow.comboAccount.SelectedItem = item;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    if (strShowPreApplyBtn == "1")
                    {
                        m_FundPreApplyWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                if (!m_FundPreApplyWindow.isLocked)
                                {
                                    foreach (ComboBoxItem item in m_FundPreApplyWindow.comboAccount.Items)
                                    {
                                        if (item.Tag.ToString() == m_strDockTraderAccount)
                                        {
                                            m_FundPreApplyWindow.comboAccount.SelectedItem = item;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    if (strShowExchangeBtn == "1")
                    {
                        m_FundExchangeWindow.comboAccount.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                if (!m_FundExchangeWindow.isLocked)
                                {
                                    foreach (ComboBoxItem item in m_FundExchangeWindow.comboAccount.Items)
                                    {
                                        if (item.Tag.ToString() == m_strDockTraderAccount)
                                        {
                                            m_FundExchangeWindow.comboAccount.SelectedItem = item;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the apply dialog hides with isResult set, collects the bank and margin details for
        /// the chosen account and sends the request in the current system's format. In every case
        /// the dialog's fields are cleared and the button is re-enabled afterwards.
        /// </summary>
        private void m_FundApplyWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (m_FundApplyWindow.Visibility == Visibility.Hidden)
                {
                    if (m_FundApplyWindow.isResult)
                    {
                        var strCurrnecy = "";
                        var strOB = "";
                        var strOther_Bank_Account = "";
                        var strOther_Bank_Code = "";
                        if (m_mapAcc2ListBankAccountQueryData.ContainsKey(m_FundApplyWindow.strAccount))
                        {
                            foreach (var item in m_mapAcc2ListBankAccountQueryData[m_FundApplyWindow.strAccount])
                            {
                                // strCurrency has the form 'regionText-currency'. The entry must
                                // match the bank code and account, the currency after the dash and
                                // the full region-currency text, and its OB must not be 3.
                                if (item.BankCode + "-" + item.BankAccount == m_FundApplyWindow.strBankAccount && item.Currency == m_FundApplyWindow.strCurrency.Split('-')[1] && item.OBCHT + "-" + item.Currency == m_FundApplyWindow.strCurrency && item.OB != "3")//選擇股票帳號時排除遠期銀行帳號
                                {
                                    strCurrnecy = item.Currency;
                                    strOB = item.OB;
                                    strOther_Bank_Account = item.BrokerBankAccount;
                                    strOther_Bank_Code = item.BrokerBankCode;
                                    break;
                                }
                            }
                        }

                        var rocID = "";
                        var brokerID = "";
                        if (m_mapAcc2ADIAccount.ContainsKey(m_FundApplyWindow.strAccount))
                        {
                            rocID = m_mapAcc2ADIAccount[m_FundApplyWindow.strAccount].LoginID;
                            brokerID = m_mapAcc2ADIAccount[m_FundApplyWindow.strAccount].BrokerID;
                            // Precondition: a margin entry exists for the account plus
                            // strCurrency, the same key shape the margin push builds. The indexer
                            // throws if it is missing, and the catch then skips the field reset
                            // below.
                            strCurrnecy = m_mapAcc2MarginData[m_FundApplyWindow.strAccount + "-" + m_FundApplyWindow.strCurrency].CurrencyToClient;
                        }

                        // An OB chosen in the dialog overrides the OB of the matched bank entry.
                        if (!string.IsNullOrWhiteSpace(m_FundApplyWindow.strOB))
                        {
                            strOB = m_FundApplyWindow.strOB;
                        }

                        // Per-system request builders, chosen by system name. The final branch
                        // uses the generic FundApply with FLAG 1.
                        if (strTCSystemName == "QUANERA" || strTCSystemName == "DCNUAT")
                        {
                            FundApplyQUANERA(rocID, brokerID, m_FundApplyWindow.strAccount, strCurrnecy, strOB, m_FundApplyWindow.strBankAccount, m_FundApplyWindow.dMoney, m_FundApplyWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, m_FundApplyWindow.textblockDateTime.Text);
                        }
                        else if (strTCSystemName == "TORTEZO" || strTCSystemName == "JSUNUAT")
                        {
                            FundApplyTORTEZO(rocID, brokerID, m_FundApplyWindow.strAccount, strCurrnecy, strOB, m_FundApplyWindow.strBankAccount, m_FundApplyWindow.dMoney, m_FundApplyWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, "0", m_FundApplyWindow.textblockDateTime.Text);
                        }
                        else if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                        {
                            // These two formats take the bank code and account of the first entry
                            // whose OB equals the dialog's OB, not the bank account chosen in the
                            // dialog.
                            var strBankCode = "";
                            var strBankAccount = "";
                            if (m_mapAcc2ListBankAccountQueryData.ContainsKey(m_FundApplyWindow.strAccount))
                            {
                                foreach (var item in m_mapAcc2ListBankAccountQueryData[m_FundApplyWindow.strAccount])
                                {
                                    if (item.OB == m_FundApplyWindow.strOB)
                                    {
                                        strBankCode = item.BankCode;
                                        strBankAccount = item.BankAccount;
                                        break;
                                    }
                                }
                            }
                            FundApplyHN(rocID, brokerID, m_FundApplyWindow.strAccount, strCurrnecy, m_FundApplyWindow.strOB, strBankCode, strBankAccount, m_FundApplyWindow.dMoney, m_FundApplyWindow.textblockDateTime.Text, "1", "", m_FundApplyWindow.strPassword);
                        }
                        else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                        {
                            FundApplyEVTAVIK(rocID, brokerID, m_FundApplyWindow.strAccount, strCurrnecy, strOB, m_FundApplyWindow.strBankAccount, m_FundApplyWindow.dMoney, m_FundApplyWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, m_FundApplyWindow.textblockDateTime.Text, "1");
                        }
                        else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT")
                        {
                            FundApplySyralor(rocID, brokerID, m_FundApplyWindow.strAccount, strCurrnecy, strOB, m_FundApplyWindow.strBankAccount, m_FundApplyWindow.dMoney, m_FundApplyWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, m_FundApplyWindow.textblockDateTime.Text, "1", "");
                        }

                        else
                        {
                            var strBankCode = "";
                            var strBankAccount = "";
                            if (m_mapAcc2ListBankAccountQueryData.ContainsKey(m_FundApplyWindow.strAccount))
                            {
                                foreach (var item in m_mapAcc2ListBankAccountQueryData[m_FundApplyWindow.strAccount])
                                {
                                    if (item.OB == m_FundApplyWindow.strOB)
                                    {
                                        strBankCode = item.BankCode;
                                        strBankAccount = item.BankAccount;
                                        break;
                                    }
                                }
                            }
                            // The generic format sends FLAG 1 and FUNCTION 1, with no incoming
                            // account, incoming currency or sequence number.
                            FundApply(brokerID, rocID, m_FundApplyWindow.strPassword, "1", "1", m_FundApplyWindow.textblockDateTime.Text, m_FundApplyWindow.strAccount, strOB, strCurrnecy, m_FundApplyWindow.dMoney, strBankCode, strBankAccount, "", "", "");
                        }
                    }
                    // The reset runs whether or not a request was sent, so a cancelled dialog also
                    // starts empty next time.
                    m_FundApplyWindow.strAccount = "";
                    m_FundApplyWindow.strCurrency = "";
                    m_FundApplyWindow.strBankAccount = "";
                    m_FundApplyWindow.dMoney = 0;
                    m_FundApplyWindow.strPassword = "PWD";
                    m_FundApplyWindow.strPassword = "";
                    m_FundApplyWindow.isResult = false;
                    // A locked dialog is unlocked by calling its lock-image handler.
                    if (m_FundApplyWindow.isLocked)
                    {
                        m_FundApplyWindow.acclockimage_MouseLeftButtonDown(null, null);
                    }
                    btnFundApply.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as the apply handler, for the pre-apply dialog. Only OB 3 bank entries match.
        /// The request goes out as a pre-transfer for the two system names tested here, and as
        /// FundApply with FLAG 4 otherwise.
        /// </summary>
        private void m_FundPreApplyWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (m_FundPreApplyWindow.Visibility == Visibility.Hidden)
                {
                    if (m_FundPreApplyWindow.isResult)
                    {
                        var strCurrnecy = "";
                        var strOB = "";
                        var strOther_Bank_Account = "";
                        var strOther_Bank_Code = "";
                        var strAccount = m_FundPreApplyWindow.strAccount;
                        if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAccount))
                        {
                            foreach (var item in m_mapAcc2ListBankAccountQueryData[strAccount])
                            {
                                // The currency after the dash of 'regionText-currency' must match,
                                // and the bank entry's OB must be 3.
                                if (item.BankCode + "-" + item.BankAccount == m_FundPreApplyWindow.strBankAccount && item.Currency == m_FundPreApplyWindow.strCurrency.Split('-')[1] && item.OB == "3")//遠期銀行帳號
                                {
                                    strCurrnecy = item.Currency;
                                    strOB = item.OB;
                                    strOther_Bank_Account = item.BrokerBankAccount;
                                    strOther_Bank_Code = item.BrokerBankCode;
                                    break;
                                }
                            }
                        }
                        var rocID = "";
                        var brokerID = "";
                        if (m_mapAcc2ADIAccount.ContainsKey(strAccount))
                        {
                            rocID = m_mapAcc2ADIAccount[strAccount].LoginID;
                            brokerID = m_mapAcc2ADIAccount[strAccount].BrokerID;
                        }
                        if (strTCSystemName == "TORTEZO" || strTCSystemName == "JSUNUAT")
                        {
                            FundApplyTORTEZO(rocID, brokerID, m_FundPreApplyWindow.strAccount, strCurrnecy, strOB, m_FundPreApplyWindow.strBankAccount, m_FundPreApplyWindow.dMoney, m_FundPreApplyWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, "1", m_FundPreApplyWindow.textblockDateTime.Text);
                        }
                        else
                        {
                            // The broker bank code and account of the matched entry are sent in
                            // the BANKCODE and BANKACCOUNT slots.
                            FundApply(brokerID, rocID, m_FundPreApplyWindow.strPassword, "4", "1", m_FundPreApplyWindow.textblockDateTime.Text, m_FundPreApplyWindow.strAccount, strOB, strCurrnecy, m_FundPreApplyWindow.dMoney, strOther_Bank_Code, strOther_Bank_Account, "", "", "");
                        }
                    }
                    m_FundPreApplyWindow.strAccount = "";
                    m_FundPreApplyWindow.strCurrency = "";
                    m_FundPreApplyWindow.strBankAccount = "";
                    m_FundPreApplyWindow.dMoney = 0;
                    m_FundPreApplyWindow.strPassword = "PWD";
                    m_FundPreApplyWindow.strPassword = "";
                    m_FundPreApplyWindow.isResult = false;
                    if (m_FundPreApplyWindow.isLocked)
                    {
                        m_FundPreApplyWindow.acclockimage_MouseLeftButtonDown(null, null);
                    }
                    btnFundPreApply.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the transfer dialog hides with isResult set, finds the bank details for the account
        /// pair and currency and sends the transfer in the current system's format. Transfer type
        /// '1' becomes direction 'O', and any other type becomes 'I'.
        /// </summary>
        private void m_FundTransferWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (m_FundTransferWindow.Visibility == Visibility.Hidden)
                {
                    if (m_FundTransferWindow.isResult)
                    {
                        // OB starts as '1'. Only the system-specific transfer builders receive it.
                        var strOB = "1";
                        var strBankAccount = "";
                        var strBankCode = "";
                        var strOther_Bank_Account = "";
                        var strOther_Bank_Code = "";
                        var strBrokerBankAccountOB = "";
                        var strBankAccountOB = "";
                        var strBrokerBankCodeOB = "";
                        var strBankCodeOB = "";
                        var strTransferType = m_FundTransferWindow.strTransferType;
                        var strAccountIn = m_FundTransferWindow.strAccountIn;
                        var strAccountOut = m_FundTransferWindow.strAccountOut;
                        var strCurrency = m_FundTransferWindow.strCurrency;
                        var strCurrencyIn = m_FundTransferWindow.strCurrencyIn;

                        // Pair keys are the OB-side account followed by the incoming account. Type
                        // 1 treats the outgoing account as the OB side, and other types treat the
                        // incoming account as the OB side.
                        if (strTransferType == "1")
                        {
                            if (m_mapAccNAcc2ListBankAccountQueryData.ContainsKey(strAccountOut + strAccountIn))
                            {
                                foreach (var item in m_mapAccNAcc2ListBankAccountQueryData[strAccountOut + strAccountIn])
                                {
                                    if (item.Currency == strCurrency)
                                    {
                                        strBankAccountOB = item.BankAccountOB;
                                        strBankCodeOB = item.BankCodeOB;
                                        strBrokerBankAccountOB = item.BrokerBankAccountOB;
                                        strBrokerBankCodeOB = item.BrokerBankCodeOB;

                                        strBankAccount = item.BankAccount;
                                        strBankCode = item.BankCode;
                                        strOther_Bank_Account = item.BrokerBankAccount;
                                        strOther_Bank_Code = item.BrokerBankCode;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (m_mapAccNAcc2ListBankAccountQueryData.ContainsKey(strAccountIn + strAccountOut))
                            {
                                foreach (var item in m_mapAccNAcc2ListBankAccountQueryData[strAccountIn + strAccountOut])
                                {
                                    if (item.Currency == strCurrency)
                                    {
                                        strBankAccountOB = item.BankAccountOB;
                                        strBankCodeOB = item.BankCodeOB;
                                        strBrokerBankAccountOB = item.BrokerBankAccountOB;
                                        strBrokerBankCodeOB = item.BrokerBankCodeOB;

                                        strBankAccount = item.BankAccount;
                                        strBankCode = item.BankCode;
                                        strOther_Bank_Account = item.BrokerBankAccount;
                                        strOther_Bank_Code = item.BrokerBankCode;
                                        break;
                                    }
                                }
                            }
                        }

                        var rocID = "";
                        var brokerID = "";
                        // ROC ID and broker come from the outgoing account.
                        if (m_mapAcc2ADIAccount.ContainsKey(strAccountOut))
                        {
                            rocID = m_mapAcc2ADIAccount[strAccountOut].LoginID;
                            brokerID = m_mapAcc2ADIAccount[strAccountOut].BrokerID;
                        }

                        if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                        {
                            FundTransferHN(rocID, brokerID, strAccountOut + "," + strAccountOut, strCurrency, strOB, m_FundTransferWindow.dMoney, m_FundTransferWindow.strPassword, m_FundTransferWindow.textblockDateTime.Text, (strTransferType == "1") ? "O" : "I", /*清資金序號:*/"1", "", strCurrencyIn);
                        }
                        else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                        {
                            FundTransferEVTAVIK(rocID, brokerID, strAccountOut, strCurrency, strOB, m_FundTransferWindow.dMoney, m_FundTransferWindow.strPassword, m_FundTransferWindow.textblockDateTime.Text, (strTransferType == "1") ? "O" : "I", /*清資金序號:*/"1", "", strCurrencyIn);
                        }
                        else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT")
                        {
                            FundTransferSyralor(rocID, brokerID, strAccountOut, strCurrency, strOB, m_FundTransferWindow.dMoney, m_FundTransferWindow.strPassword, m_FundTransferWindow.textblockDateTime.Text, (strTransferType == "1") ? "O" : "I", /*清資金序號:*/"1", "", strCurrencyIn);
                        }
                        else if (strTCSystemName == "TORTEZO" || strTCSystemName == "JSUNUAT")
                        {
                            // The two accounts are sent as 'outgoing,incoming', and the bank
                            // values are joined as 'code,account'.
                            FundTransferTORTEZO(rocID, brokerID, strAccountOut + "," + strAccountIn, strCurrency, strOB, strBankAccount, strBankCode, m_FundTransferWindow.dMoney, m_FundTransferWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, strBankCodeOB + "," + strBankAccountOB, strBrokerBankCodeOB + "," + strBrokerBankAccountOB, m_FundTransferWindow.textblockDateTime.Text, (strTransferType == "1") ? "O" : "I");
                        }
                        else
                        {
                            // Generic format: FLAG 2, OB 1 for type 1 and OB 2 otherwise, with the
                            // incoming account and currency filled in.
                            FundApply(brokerID, rocID, m_FundTransferWindow.strPassword, "2", "1", m_FundTransferWindow.textblockDateTime.Text, strAccountOut, (strTransferType == "1") ? "1" : "2", strCurrency, m_FundTransferWindow.dMoney, strBankCode, strBankAccount, strAccountIn, strCurrencyIn, "");
                        }
                    }
                    m_FundTransferWindow.strAccountIn = "";
                    m_FundTransferWindow.strAccountOut = "";
                    m_FundTransferWindow.strCurrency = "";
                    m_FundTransferWindow.dMoney = 0;
                    m_FundTransferWindow.strPassword = "PWD";
                    m_FundTransferWindow.strPassword = "";
                    m_FundTransferWindow.strTransferType = "";
                    m_FundTransferWindow.isResult = false;

                    // For the four system names that use QryFundMargin, the outgoing selection
                    // handler is not run again here.
                    if (!strTCSystemName.Equals("FB") && !strTCSystemName.Equals("FBUAT") && !strTCSystemName.Equals("CYVEMEX") && !strTCSystemName.Equals("CATHAYUAT"))
                    {
                        m_FundTransferWindow.comboAccountOut_SelectionChanged(null, null);
                    }
                    btnFundTransfer.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the exchange dialog hides with isResult set, finds the OB 1 bank entry matching the
        /// dialog's bank account and sends FundExchange. The same entry supplies both the normal
        /// and the OB-side bank values.
        /// </summary>
        private void m_FundExchangeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (m_FundExchangeWindow.Visibility == Visibility.Hidden)
                {
                    if (m_FundExchangeWindow.isResult)
                    {
                        var strOB = "1";
                        var strBankAccount = "";
                        var strBankCode = "";
                        var strOther_Bank_Account = "";
                        var strOther_Bank_Code = "";
                        var strBrokerBankAccountOB = "";
                        var strBankAccountOB = "";
                        var strBrokerBankCodeOB = "";
                        var strBankCodeOB = "";
                        var strTransferType = m_FundExchangeWindow.strTransferType;
                        var strAccount = m_FundExchangeWindow.strAccount;
                        var strCurrencyOut = m_FundExchangeWindow.strCurrencyOut;
                        var strCurrencyIn = m_FundExchangeWindow.strCurrencyIn;
                        var strCurrencySeq = m_FundExchangeWindow.strCurrencySeq;
                        // With no matching entry, all bank values stay empty and are still sent.
                        if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAccount))
                        {
                            foreach (var item in m_mapAcc2ListBankAccountQueryData[strAccount])
                            {
                                if (item.BankCode + "-" + item.BankAccount == m_FundExchangeWindow.bankAccountData.BankCode + "-" + m_FundExchangeWindow.bankAccountData.BankAccount && item.OB == strOB)
                                {
                                    strBankAccountOB = item.BankAccount;
                                    strBankCodeOB = item.BankCode;
                                    strBrokerBankAccountOB = item.BrokerBankAccount;
                                    strBrokerBankCodeOB = item.BrokerBankCode;

                                    strBankAccount = item.BankAccount;
                                    strBankCode = item.BankCode;
                                    strOther_Bank_Account = item.BrokerBankAccount;
                                    strOther_Bank_Code = item.BrokerBankCode;
                                    break;
                                }
                            }
                        }
                        var rocID = "";
                        var brokerID = "";
                        if (m_mapAcc2ADIAccount.ContainsKey(strAccount))
                        {
                            rocID = m_mapAcc2ADIAccount[strAccount].LoginID;
                            brokerID = m_mapAcc2ADIAccount[strAccount].BrokerID;
                        }

                        // The OB-side bank values go out joined as 'code,account'.
                        FundExchange(rocID, brokerID, strAccount, strCurrencyOut, strCurrencyIn, strCurrencySeq, strOB, strBankAccount, strBankCode, m_FundExchangeWindow.dMoneyOut, m_FundExchangeWindow.dMoneyIn, m_FundExchangeWindow.strPassword, strOther_Bank_Code, strOther_Bank_Account, strBankCodeOB + "," + strBankAccountOB, strBrokerBankCodeOB + "," + strBrokerBankAccountOB, m_FundExchangeWindow.textblockDateTime.Text, strTransferType);
                    }
                    m_FundExchangeWindow.strAccount = "";
                    m_FundExchangeWindow.strCurrencyOut = "";
                    m_FundExchangeWindow.strCurrencyIn = "";
                    m_FundExchangeWindow.dMoneyOut = 0;
                    m_FundExchangeWindow.dMoneyIn = 0;
                    m_FundExchangeWindow.strPassword = "PWD";
                    m_FundExchangeWindow.strPassword = "";
                    m_FundExchangeWindow.strTransferType = "";
                    m_FundExchangeWindow.isResult = false;

                    btnFundExchange.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds and sends an apply request in one system format. A 'Y/M/D' date text becomes
        /// eight digits, with month and day zero-padded (3 and 5 become 03 and 05); other shapes
        /// pass through. OB 2 omits FLAG, OB 1 adds FLAG=A, and any other OB sends empty
        /// parameters.
        /// </summary>
        private void FundApplyQUANERA(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strDate)
        {
            try
            {
                // strBankAcc must be 'code-account'. Without a dash the [1] index throws and
                // nothing is sent.
                var strCode = strBankAcc.Split('-')[0];
                var strAccount = strBankAcc.Split('-')[1];

                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    // {1:00} pads after Convert.ToInt32, so '3' and '03' both give '03'. A
                    // non-numeric part throws.
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                if (strOB == "2")
                {
                    // AMOUNT uses decimal multiplication, which keeps the input's decimals: 12.5
                    // gives 12500000.0, and 100 gives 100000000.
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&BROKERID={12}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, 1, strOB, strBrokerBankCode, strBrokerBankAcc, strBrokerID);
                }
                else if (strOB == "1")
                {
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&FLAG={12}&BROKERID={13}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, 1, strOB, strBrokerBankCode, strBrokerBankAcc, "A", strBrokerID);
                }

                int iIndex = 0;

                // The index is keyed by the bare account plus the query name. The reply is routed
                // by query name only, so this key is never looked up again.
                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strQryFundTransfer, strParam, 1, accountMask);
                // In the logged copy of the parameters, the second '&' field, which is CUST_PWD in
                // this format, is replaced before logging.
                strPassword = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplyQUANERA] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same shape as the previous builder, plus PreType. '1' sends a pre-transfer under its own
        /// query name, with OB passed through and no FLAG; otherwise OB decides the format as
        /// before. The index key uses whichever query name is sent.
        /// </summary>
        private void FundApplyTORTEZO(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string PreType, string strDate)
        {
            try
            {
                var strCode = strBankAcc.Split('-')[0];
                var strAccount = strBankAcc.Split('-')[1];

                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                var iFunction = 1;
                // The pre-transfer case is checked first, so its format applies whatever the OB
                // value is.
                if (PreType == "1")
                {
                    strFNUC = strQryFundPreTransfer;
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&BROKERID={12}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, iFunction, strOB, strBrokerBankCode, strBrokerBankAcc, strBrokerID);
                }
                else if (strOB == "2")
                {
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&BROKERID={12}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, iFunction, strOB, strBrokerBankCode, strBrokerBankAcc, strBrokerID);
                }
                else if (strOB == "1")
                {
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&FLAG={12}&BROKERID={13}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, iFunction, strOB, strBrokerBankCode, strBrokerBankAcc, "A", strBrokerID);
                }

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, accountMask);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplyTORTEZO] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Receives the bank code and account already split. strCode becomes FUNCTION, and CNLSEQ
        /// is sent as both CNLSEQ and SEQNO. The apply handler passes code 1 with an empty
        /// sequence; the cancel path passes code 2 with the row's sequence number.
        /// </summary>
        private void FundApplyHN(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankID, string strBankAcc, decimal dMoney, string strDate, string strCode, string strCNLSEQ, string strPassword)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                // FLAG is always A in this format, and the amount is scaled by 1,000,000 like the
                // other builders.
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&CNLSEQ={9}&SEQNO={10}&OB={11}&FLAG={12}&BROKERID={13}",
                            strRocid, strPassword, strAcc, strCur, strBankID, strBankAcc, dMoney * 1000000, strDate, strCode, strCNLSEQ, strCNLSEQ, strOB, "A", strBrokerID);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strQryFundTransfer, strParam, 1, accountMask);
                strPassword = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplyHN] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Sends empty bank code, bank account and broker bank fields. Only FUNCTION varies: '1'
        /// from the apply handler and '2' from the cancel path.
        /// </summary>
        private void FundApplyEVTAVIK(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strDate, string strFunction)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&FLAG={12}&BROKERID={13}",
                            strRocid, strPassword, strAcc, strCur, "", "", dMoney * 1000000, strDate, strFunction, strOB, "", "", "A", strBrokerID);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strQryFundTransfer, strParam, 1, accountMask);
                strPassword = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplyEVTAVIK] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The bank text 'code-account' is split with checks: a missing dash or an empty part
        /// leaves that value empty. SEQNO carries strCNLSEQ, which is empty for a new apply and the
        /// row's sequence number for a cancel.
        /// </summary>
        private void FundApplySyralor(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strDate, string strFunction, string strCNLSEQ)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                var strCurcode = "";
                var strAccount = "";
                var str = strBankAcc.Split('-');
                if (str.Length > 1)
                {
                    if (!string.IsNullOrEmpty(str[0]))
                    {
                        strCurcode = str[0];
                    }
                    if (!string.IsNullOrEmpty(str[1]))
                    {
                        strAccount = str[1];
                    }
                }
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&FLAG={12}&BROKERID={13}&SEQNO={14}",
                            strRocid, strPassword, strAcc, strCur, strCurcode, strAccount, dMoney * 1000000, strDate, strFunction, strOB, "", "", "A", strBrokerID, strCNLSEQ);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strQryFundTransfer, strParam, 1, accountMask);
                strPassword = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplySyralor] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same parameters and query as the builder above, and its log line uses the same tag.
        /// </summary>
        private void FundApplyCyvemex(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strDate, string strFunction, string strCNLSEQ)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                var strCurcode = "";
                var strAccount = "";
                var str = strBankAcc.Split('-');
                if (str.Length > 1)
                {
                    if (!string.IsNullOrEmpty(str[0]))
                    {
                        strCurcode = str[0];
                    }
                    if (!string.IsNullOrEmpty(str[1]))
                    {
                        strAccount = str[1];
                    }
                }
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&FLAG={12}&BROKERID={13}&SEQNO={14}",
                            strRocid, strPassword, strAcc, strCur, strCurcode, strAccount, dMoney * 1000000, strDate, strFunction, strOB, "", "", "A", strBrokerID, strCNLSEQ);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strQryFundTransfer, strParam, 1, accountMask);
                strPassword = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApplySyralor] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Transfer between the two accounts in strAcc 'A,B'. For 'I', A is incoming and B is
        /// outgoing; for 'O' the roles are reversed. In both directions the mask is A with no
        /// broker prefix. OB is fixed to '1' and FLAG to C. Any other direction sends empty
        /// parameters.
        /// </summary>
        private void FundTransferTORTEZO(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, string strBankAcc, string strBankcode, decimal dMoney, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strBrokerBankAccountOB, string strBankAccountOB, string strDate, string InOut)
        {
            try
            {
                var strCode = strBankcode;
                var strAccount = strBankAcc;

                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransferTORTEZO;
                var strParam = "";
                var iFunction = 1;
                var strBroker_OB = strBrokerID + "-" + strAcc;
                var strFunctionCode = "1";
                if (InOut == "I")
                {
                    var strAccounttIn = strAcc.Split(',')[0];
                    var strAccountOut = strAcc.Split(',')[1];
                    strBroker_OB = strAccounttIn;
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&BANKACCOUNT_OB={12}&BROKER_BANKACCOUNT_OB={13}&&IN_OUT={14}&&FLAG={15}&BROKERID={16}&ACCOUNT_MASK_OB={17}&ACCOUNT_MASK_IB={18}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, iFunction, strFunctionCode, strBrokerBankCode, strBrokerBankAcc, strBankAccountOB, strBrokerBankAccountOB, InOut, "C", strBrokerID, strAccountOut, strAccounttIn);
                }
                else if (InOut == "O")
                {
                    var strAccounttIn = strAcc.Split(',')[1];
                    var strAccountOut = strAcc.Split(',')[0];
                    strBroker_OB = strAccountOut;
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&BANKCODE={4}&BANKACCOUNT={5}&AMOUNT={6}&APPLYDATE={7}&FUNCTION={8}&OB={9}&BROKER_BANKCODE={10}&BROKER_BANKACCOUNT={11}&BANKACCOUNT_OB={12}&BROKER_BANKACCOUNT_OB={13}&&IN_OUT={14}&&FLAG={15}&BROKERID={16}&ACCOUNT_MASK_OB={17}&ACCOUNT_MASK_IB={18}",
                            strRocid, strPassword, strAcc, strCur, strCode, strAccount, dMoney * 1000000, strDate, iFunction, strFunctionCode, strBrokerBankCode, strBrokerBankAcc, strBankAccountOB, strBrokerBankAccountOB, InOut, "C", strBrokerID, strAccountOut, strAccounttIn);
                }

                // The index key uses the whole 'A,B' text plus the query name.
                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, strBroker_OB);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundTransferTORTEZO] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + strBroker_OB);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cross-account transfer with a target currency. FUNCTION2 depends on direction and
        /// currency: 'I' gives 1 when both currencies are TWD and 5 otherwise; 'O' gives 2 or 6 in
        /// the same way. For example, O from USD to TWD gives 6. The mask is the broker plus the
        /// first account of strAcc.
        /// </summary>
        private void FundTransferHN(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, decimal dMoney, string strPassword, string strDate, string InOut, string strCode, string strCNLSEQ, string strCurIn)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransferC;
                var strParam = "";
                var strBroker_OB = strBrokerID + "-" + strAcc;
                var strFunctionCode = "1";
                var strFunctionCode2 = "";
                var strAccounttOB = "";
                var strAccountIB = "";
                if (InOut == "I")
                {
                    strAccounttOB = strAcc.Split(',')[0];
                    strAccountIB = strAcc.Split(',')[1];
                    strBroker_OB = strBrokerID + "-" + strAccounttOB;
                    if (strCur == strCurIn && strCur == "TWD")
                    {
                        strFunctionCode2 = "1";
                    }
                    else
                    {
                        strFunctionCode2 = "5";
                    }
                }
                else if (InOut == "O")
                {
                    strAccounttOB = strAcc.Split(',')[1];
                    strAccountIB = strAcc.Split(',')[0];
                    strBroker_OB = strBrokerID + "-" + strAccountIB;
                    if (strCur == strCurIn && strCur == "TWD")
                    {
                        strFunctionCode2 = "2";
                    }
                    else
                    {
                        strFunctionCode2 = "6";
                    }
                }

                // FUNCTION carries strCode, and OB is fixed to '1'. The caller's OB argument is
                // not used in this format.
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&AMOUNT={4}&APPLYDATE={5}&FUNCTION={6}&OB={7}&IN_OUT={8}&FLAG={9}&BROKERID={10}&ACCOUNT_MASK_OB={11}&ACCOUNT_MASK_IB={12}&CURRENCY_TARGET={13}&FUNCTION2={14}&CNLSEQ={15}&SEQNO={16}",
                            strRocid, strPassword, strAcc, strCur, dMoney * 1000000, strDate, strCode, strFunctionCode, InOut, "C", strBrokerID, strAccountIB, strAccounttOB, strCurIn, strFunctionCode2, strCNLSEQ, strCNLSEQ);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, strBroker_OB);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundTransferHN][GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + strBroker_OB);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-account transfer: strAcc is used as it is for ACCOUNT and for the mask, strCode
        /// becomes FUNCTION, and the caller's OB is passed through. The sequence number goes into
        /// both CNLSEQ and SEQNO.
        /// </summary>
        private void FundTransferEVTAVIK(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, decimal dMoney, string strPassword, string strDate, string InOut, string strCode, string strCNLSEQ, string strCurIn)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransferC;
                var strParam = "";
                var strBroker_OB = strBrokerID + "-" + strAcc;
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&AMOUNT={4}&APPLYDATE={5}&FUNCTION={6}&OB={7}&IN_OUT={8}&FLAG={9}&BROKERID={10}&CNLSEQ={11}&SEQNO={12}",
                            strRocid, strPassword, strAcc, strCur, dMoney * 1000000, strDate, strCode, strOB, InOut, "C", strBrokerID, strCNLSEQ, strCNLSEQ);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, strBroker_OB);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundTransferEVTAVIK][GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + strBroker_OB);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same request as the previous method, sent under the same transfer-C query name.
        /// </summary>
        private void FundTransferSyralor(string strRocid, string strBrokerID, string strAcc, string strCur, string strOB, decimal dMoney, string strPassword, string strDate, string InOut, string strCode, string strCNLSEQ, string strCurIn)
        {
            try
            {
                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransferC;
                var strParam = "";
                var strBroker_OB = strBrokerID + "-" + strAcc;
                strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&AMOUNT={4}&APPLYDATE={5}&FUNCTION={6}&OB={7}&IN_OUT={8}&FLAG={9}&BROKERID={10}&CNLSEQ={11}&SEQNO={12}",
                            strRocid, strPassword, strAcc, strCur, dMoney * 1000000, strDate, strCode, strOB, InOut, "C", strBrokerID, strCNLSEQ, strCNLSEQ);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, strBroker_OB);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundTransferSyralor][GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + strBroker_OB);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Generic request. Callers use FLAG 1 for apply, 4 for pre-apply and 2 for transfer, and
        /// FUNCTION 2 for cancel. The date is reformatted like the other builders, and the amount
        /// is scaled by 1,000,000.
        /// </summary>
        private void FundApply(String BROKERID, String ROCID, String CUST_PWD, String FLAG, String FUNCTION, String APPLYDATE, String ACCOUNT, String OB, String CURRENCY, decimal AMOUNT, String BANKCODE, String BANKACCOUNT, String ACCOUNT_IN, String CURRENCY_IN, String SEQNO)
        {
            try
            {
                var dates = APPLYDATE.Split('/');
                if (dates.Length > 2)
                {
                    APPLYDATE = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransfer;
                var strParam = "";
                var strCurcode = "";
                var strAccount = "";
                var str = BANKACCOUNT.Split('-');
                if (str.Length > 1)
                {
                    if (!string.IsNullOrEmpty(str[0]))
                    {
                        strCurcode = str[0];
                    }
                    if (!string.IsNullOrEmpty(str[1]))
                    {
                        strAccount = str[1];
                    }
                }
                // BaseCurrency is sent as '***'.
                if (CURRENCY.Equals("BaseCurrency"))
                {
                    CURRENCY = "***";
                }
                strParam = string.Format("BROKERID={0}&ROCID={1}&CUST_PWD={2}&FLAG={3}&FUNCTION={4}&APPLYDATE={5}&ACCOUNT={6}&OB={7}&CURRENCY={8}&AMOUNT={9}&BANKCODE={10}&BANKACCOUNT={11}&ACCOUNT_IN={12}&CURRENCY_IN={13}&SEQNO={14}",
                            BROKERID, ROCID, CUST_PWD, FLAG, FUNCTION, APPLYDATE, ACCOUNT, OB, CURRENCY, AMOUNT * 1000000, BANKCODE, BANKACCOUNT, ACCOUNT_IN, CURRENCY_IN, SEQNO);

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(ACCOUNT + strQryFundTransfer))
                {
                    iIndex = m_mapAccnQueryName2ID[ACCOUNT + strQryFundTransfer];
                }
                else
                {
                    m_mapAccnQueryName2ID[ACCOUNT + strQryFundTransfer] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                // The mask is 'BROKERID-ACCOUNT', and the index is keyed by the bare account plus
                // the query name.
                var accountMask = BROKERID + "-" + ACCOUNT;
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, accountMask);
                CUST_PWD = "PWD";
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundApply] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Currency exchange within one account. InOut '1' sends CURRENCY = incoming currency with
        /// the outgoing currency as EXCHANGE_CURRENCY_SEQ, the outgoing amount and EXCHANGE_FLAG B.
        /// '2' sends the currency sequence, the incoming amount and EXCHANGE_FLAG A. Both send FLAG
        /// B, OB 1 and the same account on both mask sides.
        /// </summary>
        private void FundExchange(string strRocid, string strBrokerID, string strAcc, string strCurOut, string strCurIn, string strCurSeq, string strOB, string strBankAcc, string strBankcode, decimal dMoneyOut, decimal dMoneyIn, string strPassword, string strBrokerBankCode, string strBrokerBankAcc, string strBrokerBankAccountOB, string strBankAccountOB, string strDate, string InOut)
        {
            try
            {
                var strCode = strBankcode;
                var strAccount = strBankAcc;

                var dates = strDate.Split('/');
                if (dates.Length > 2)
                {
                    strDate = string.Format("{0}{1:00}{2:00}", dates[0], Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                }

                var strFNUC = strQryFundTransferTORTEZO;
                var strParam = "";
                var iFunction = 1;
                var strFunctionCode = "1";
                // Commas are removed from the sequence text, so 'a,b' becomes 'ab'.
                strCurSeq = strCurSeq.Replace(",", "");
                if (InOut == "1")
                {
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&EXCHANGE_CURRENCY_SEQ={4}&BANKCODE={5}&BANKACCOUNT={6}&AMOUNT={7}&APPLYDATE={8}&FUNCTION={9}&OB={10}&BROKER_BANKCODE={11}&BROKER_BANKACCOUNT={12}&BANKACCOUNT_OB={13}&BROKER_BANKACCOUNT_OB={14}&&IN_OUT={15}&&FLAG={16}&BROKERID={17}&ACCOUNT_MASK_OB={18}&ACCOUNT_MASK_IB={19}&EXCHANGE_FLAG={20}",
                            strRocid, strPassword, strAcc, strCurIn, strCurOut, strCode, strAccount, dMoneyOut * 1000000, strDate, iFunction, strFunctionCode, strBrokerBankCode, strBrokerBankAcc, strBankAccountOB, strBrokerBankAccountOB, "", "B", strBrokerID, strAcc, strAcc, "B");
                }
                else if (InOut == "2")
                {
                    strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&CURRENCY={3}&EXCHANGE_CURRENCY_SEQ={4}&BANKCODE={5}&BANKACCOUNT={6}&AMOUNT={7}&APPLYDATE={8}&FUNCTION={9}&OB={10}&BROKER_BANKCODE={11}&BROKER_BANKACCOUNT={12}&BANKACCOUNT_OB={13}&BROKER_BANKACCOUNT_OB={14}&&IN_OUT={15}&&FLAG={16}&BROKERID={17}&ACCOUNT_MASK_OB={18}&ACCOUNT_MASK_IB={19}&EXCHANGE_FLAG={20}",
                            strRocid, strPassword, strAcc, strCurIn, strCurSeq, strCode, strAccount, dMoneyIn * 1000000, strDate, iFunction, strFunctionCode, strBrokerBankCode, strBrokerBankAcc, strBankAccountOB, strBrokerBankAccountOB, "", "B", strBrokerID, strAcc, strAcc, "A");
                }

                int iIndex = 0;

                if (m_mapAccnQueryName2ID.ContainsKey(strAcc + strFNUC))
                {
                    iIndex = m_mapAccnQueryName2ID[strAcc + strFNUC];
                }
                else
                {
                    m_mapAccnQueryName2ID[strAcc + strFNUC] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }
                if (TradeAPI == null)
                {
                    return;
                }
                // Any InOut other than '1' or '2' leaves the parameters empty, and the query is
                // still sent.
                var accountMask = strBrokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, accountMask);
                var password = strParam.Split('&')[1];
                strParam = strParam.Replace(password, "CUST_PWD=PWD");
                Func.SystemLogger(Define.LogStatus.INF, this, "[FundExchange] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The cancel button's Tag holds its grid row. The cancel format follows the system name.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as System.Windows.Controls.Button;
                if (button.Tag == null)
                {
                    return;
                }
                var ttt = button.Tag as FundQueryData;

                if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                {
                    CancelFundOutHN(ttt);
                }
                else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                {
                    CancelFundOutEVTAVIK(ttt);
                }
                else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT")
                {
                    CancelFundOutSyralor(ttt);
                }
                else if (strTCSystemName == "TORTEZO" || strTCSystemName == "JSUNUAT" || strTCSystemName == "QUANERA" || strTCSystemName == "DCNUAT")
                {
                    CancelFundOutTORTEZO(ttt);
                }
                else
                {
                    CancelFundOut(ttt);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a cancel request from a grid row. CDTYPE P uses FUNCTION 3, the OB 3 bank entry
        /// for the currency and the pre-transfer query. I, O or B use the OB 1 bank entry, the
        /// exchange/transfer query and OB forced to 1. Other types use FUNCTION 2 and the generic
        /// transfer query with no bank details.
        /// </summary>
        private void CancelFundOutTORTEZO(FundQueryData fundQueryData)
        {
            try
            {
                var rocID = "";
                var brokerID = "";
                var strBankCode = "";
                var strBankAcc = "";
                var strBrokerBankCode = "";
                var strBrokerBankAcc = "";

                var strAcc = fundQueryData.Account;
                var strCur = fundQueryData.CURRENCY;
                var strDate = fundQueryData.ApplyDate;
                var strQuery = fundQueryData.SLIPNO; //現金序號
                var strWEBCODE = fundQueryData.WEBCODE;
                // SEQNO is trimmed; a null SEQNO throws here, and nothing is sent.
                var strSEQNO = fundQueryData.SEQNO.Trim();
                var strType = fundQueryData.CDTYPE;
                var strOB = fundQueryData.OB;

                var strAmount = fundQueryData.ORGINAMT;

                var strParam = "";
                var strFNUC = strQryFundTransfer;
                var strFunction = 2;

                if (strType == "P")
                {
                    strFunction = 3;
                    // Precondition for type P: the account has a bank-account list. The indexer
                    // throws otherwise, and nothing is sent.
                    foreach (var item in m_mapAcc2ListBankAccountQueryData[strAcc])
                    {
                        if (item.OB == "3" && item.Currency == strCur) //遠期銀行代碼和帳戶
                        {
                            strBankAcc = item.BankAccount;
                            strBankCode = item.BankCode;
                            strBrokerBankAcc = item.BrokerBankAccount;
                            strBrokerBankCode = item.BrokerBankCode;
                            break;
                        }
                    }
                    strFNUC = strQryFundPreTransfer;
                }
                else if (strType == "I" || strType == "O" || strType == "B")
                {
                    if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAcc))
                    {
                        foreach (var item in m_mapAcc2ListBankAccountQueryData[strAcc])
                        {
                            if (item.OB == "1" && item.Currency == strCur) //國外銀行代碼和帳戶
                            {
                                strBankAcc = item.BankAccount;
                                strBankCode = item.BankCode;
                                strBrokerBankAcc = item.BrokerBankAccount;
                                strBrokerBankCode = item.BrokerBankCode;
                                break;
                            }
                        }
                    }
                    strFNUC = strQryFundTransferTORTEZO;
                    strOB = "1";
                }

                if (m_mapAcc2ADIAccount.ContainsKey(strAcc))
                {
                    rocID = m_mapAcc2ADIAccount[strAcc].LoginID;
                    brokerID = m_mapAcc2ADIAccount[strAcc].BrokerID;
                }
                // No password field is sent here, so the parameters are logged as they are.
                strParam = string.Format("ROC_ID={0}&ACCOUNT={1}&CURRENCY={2}&APPLYDATE={3}&WEBCODE={4}&SEQNO={5}&AMOUNT={6}&OB={7}&IN_OUT={8}&BANKCODE={9}&BANKACCOUNT={10}&BROKER_BANKCODE={11}&BROKER_BANKACCOUNT={12}&FUNCTION={13}&strBrokerID={14}",
                            rocID, strAcc, strCur, strDate, strWEBCODE, strSEQNO, strAmount, strOB, strType, strBankCode, strBankAcc, strBrokerBankCode, strBrokerBankAcc, strFunction, brokerID);

                // The index comes from the account's QryFundAccountAll slot, keyed by the bare
                // account. The reply is accepted because it is one of this panel's indices, and it
                // is routed by the query name that was sent.
                int iIndex = 0;
                var queryName = strAcc + strQryFundAccountAll;
                if (m_mapAccnQueryName2ID.ContainsKey(queryName))
                {
                    iIndex = m_mapAccnQueryName2ID[queryName];
                }
                else
                {
                    m_mapAccnQueryName2ID[queryName] = m_lFundQueryThreadID;
                    iIndex = m_lFundQueryThreadID++;
                }

                if (TradeAPI == null)
                {
                    return;
                }
                var strLOG = strAcc + "," + strCur + "," + strDate + "," + strQuery + "," + strSEQNO;
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutTORTEZO] Begin " + strLOG);
                var accountMask = brokerID + "-" + strAcc;
                TradeAPI.GeneralQuery(iIndex, strFNUC, strParam, 1, accountMask);
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutTORTEZO] [GeneralQuery] Index = " + iIndex.ToString() + ", Fnuc = " + strFNUC + ", Param = " + strParam + ", AccountMask = " + accountMask);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancels through the per-system apply builder with FUNCTION 2 and the row's sequence
        /// number, using the first bank entry whose OB matches the row. The amount is scaled down
        /// here and up again in the builder: '3000000' becomes 3 and is sent as 3000000.
        /// </summary>
        private void CancelFundOutHN(FundQueryData fundQueryData)
        {
            try
            {
                var rocID = "";
                var brokerID = "";

                var strAcc = fundQueryData.Account;
                var strCur = fundQueryData.CURRENCY;
                var strDate = fundQueryData.ApplyDate;
                var strCNLSEQ = fundQueryData.SLIPNO; //現金序號
                var strWEBCODE = fundQueryData.WEBCODE;
                var strSEQNO = fundQueryData.SEQNO.Trim();
                var strType = fundQueryData.CDTYPE;
                var strOB = fundQueryData.OB;

                var strAmount = fundQueryData.ORGINAMT;

                if (m_mapAcc2ADIAccount.ContainsKey(strAcc))
                {
                    rocID = m_mapAcc2ADIAccount[strAcc].LoginID;
                    brokerID = m_mapAcc2ADIAccount[strAcc].BrokerID;
                }
                var strBankCode = "";
                var strBankAcc = "";
                if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAcc))
                {
                    foreach (var item in m_mapAcc2ListBankAccountQueryData[strAcc])
                    {
                        if (item.OB == strOB)
                        {
                            strBankCode = item.BankCode;
                            strBankAcc = item.BankAccount;
                            break;
                        }
                    }
                }
                // 'YYYYMMDD' becomes 'YYYY/MM/DD'. The second insert is at 7 because the first
                // slash has shifted the text. The builder turns it back into eight digits.
                if (strDate.Length == 8 && !strDate.Contains("/"))
                {
                    strDate = strDate.Insert(4, "/");
                    strDate = strDate.Insert(7, "/");
                }
                var strLOG = strAcc + "," + strCur + "," + strDate + "," + strCNLSEQ + "," + strSEQNO;
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutHN] Begin " + strLOG);
                // An unparseable amount becomes 0, and the cancel is still sent.
                decimal iAmount = 0;
                decimal.TryParse(strAmount, out iAmount);
                iAmount = iAmount / 1000000;
                FundApplyHN(rocID, brokerID, strAcc, strCur, strOB, strBankCode, strBankAcc, iAmount, strDate, /*刪除出金申請:*/"2", strSEQNO, "");

                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutHN] End " + strLOG);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancels through the builder that sends no bank details, with FUNCTION 2, an empty
        /// password and the row's date and amount.
        /// </summary>
        private void CancelFundOutEVTAVIK(FundQueryData fundQueryData)
        {
            try
            {
                var rocID = "";
                var brokerID = "";

                var strAcc = fundQueryData.Account;
                var strCur = fundQueryData.CURRENCY;
                var strDate = fundQueryData.ApplyDate;
                var strCNLSEQ = fundQueryData.SLIPNO; //現金序號
                var strWEBCODE = fundQueryData.WEBCODE;
                var strSEQNO = fundQueryData.SEQNO.Trim();
                var strType = fundQueryData.CDTYPE;
                var strOB = fundQueryData.OB;

                var strAmount = fundQueryData.ORGINAMT;

                if (m_mapAcc2ADIAccount.ContainsKey(strAcc))
                {
                    rocID = m_mapAcc2ADIAccount[strAcc].LoginID;
                    brokerID = m_mapAcc2ADIAccount[strAcc].BrokerID;
                }
                if (strDate.Length == 8 && !strDate.Contains("/"))
                {
                    strDate = strDate.Insert(4, "/");
                    strDate = strDate.Insert(7, "/");
                }
                var strLOG = strAcc + "," + strCur + "," + strDate + "," + strCNLSEQ + "," + strSEQNO;
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutEVTAVIK] Begin " + strLOG);
                decimal iAmount = 0;
                decimal.TryParse(strAmount, out iAmount);
                iAmount = iAmount / 1000000;
                FundApplyEVTAVIK(rocID, brokerID, strAcc, strCur, strOB, "", iAmount, "", "", "", strDate, /*刪除出金申請:*/"2");

                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutEVTAVIK] End " + strLOG);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the first bank entry of the account and OB 2. First() throws when the list is
        /// empty, and the cancel is then not sent.
        /// </summary>
        private void CancelFundOutSyralor(FundQueryData fundQueryData)
        {
            try
            {
                var rocID = "";
                var brokerID = "";

                var strAcc = fundQueryData.Account;
                var strCur = fundQueryData.CURRENCY;
                var strDate = fundQueryData.ApplyDate;
                var strCNLSEQ = fundQueryData.SLIPNO; //現金序號
                var strWEBCODE = fundQueryData.WEBCODE;
                var strSEQNO = fundQueryData.SEQNO.Trim();
                var strType = fundQueryData.CDTYPE;
                var strOB = fundQueryData.OB;

                var strAmount = fundQueryData.ORGINAMT;

                if (m_mapAcc2ADIAccount.ContainsKey(strAcc))
                {
                    rocID = m_mapAcc2ADIAccount[strAcc].LoginID;
                    brokerID = m_mapAcc2ADIAccount[strAcc].BrokerID;
                }
                var strBankCode = "";
                var strBankAcc = "";
                if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAcc))
                {
                    var o = m_mapAcc2ListBankAccountQueryData[strAcc].First();
                    strBankCode = o.BankCode;
                    strBankAcc = o.BankAccount;
                }
                if (strDate.Length == 8 && !strDate.Contains("/"))
                {
                    strDate = strDate.Insert(4, "/");
                    strDate = strDate.Insert(7, "/");
                }
                var strLOG = strAcc + "," + strCur + "," + strDate + "," + strCNLSEQ + "," + strSEQNO;
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutSyralor] Begin " + strLOG);
                decimal iAmount = 0;
                decimal.TryParse(strAmount, out iAmount);
                iAmount = iAmount / 1000000;
                FundApplySyralor(rocID, brokerID, strAcc, strCur, "2", strBankCode + "-" + strBankAcc, iAmount, "", "", "", strDate, /*刪除出金申請:*/"2", strSEQNO);

                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOutSyralor] End " + strLOG);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Generic cancel: FundApply with FLAG 1 and FUNCTION 2, no password, the first bank entry
        /// and the row's sequence number as SEQNO.
        /// </summary>
        private void CancelFundOut(FundQueryData fundQueryData)
        {
            try
            {
                var rocID = "";
                var brokerID = "";

                var strAcc = fundQueryData.Account;
                var strCur = fundQueryData.CURRENCY;
                var strDate = fundQueryData.ApplyDate;
                var strQuery = fundQueryData.SLIPNO; //現金序號
                var strWEBCODE = fundQueryData.WEBCODE;
                var strSEQNO = fundQueryData.SEQNO.Trim();
                var strType = fundQueryData.CDTYPE;
                var strOB = fundQueryData.OB;

                var strAmount = fundQueryData.ORGINAMT;

                if (m_mapAcc2ADIAccount.ContainsKey(strAcc))
                {
                    rocID = m_mapAcc2ADIAccount[strAcc].LoginID;
                    brokerID = m_mapAcc2ADIAccount[strAcc].BrokerID;
                }
                var strBankCode = "";
                var strBankAcc = "";
                if (m_mapAcc2ListBankAccountQueryData.ContainsKey(strAcc))
                {
                    // First() throws when the account's list is empty, so a cancel for such an
                    // account is logged as an error and not sent.
                    var o = m_mapAcc2ListBankAccountQueryData[strAcc].First();
                    strBankCode = o.BankCode;
                    strBankAcc = o.BankAccount;
                }
                if (strDate.Length == 8 && !strDate.Contains("/"))
                {
                    strDate = strDate.Insert(4, "/");
                    strDate = strDate.Insert(7, "/");
                }
                var strLOG = strAcc + "," + strCur + "," + strDate + "," + strQuery + "," + strSEQNO;
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOut] Begin " + strLOG);
                decimal iAmount = 0;
                decimal.TryParse(strAmount, out iAmount);
                iAmount = iAmount / 1000000;
                FundApply(brokerID, rocID, /*PWD*/"", /*BOR_withdrawal*/"1", /*delete*/"2", strDate, strAcc, strOB, strCur, iAmount, strBankCode, strBankAcc, "", "", /*跟MIS申請時的現金序號串起來:*/strSEQNO);
                Func.SystemLogger(Define.LogStatus.INF, this, "[CancelFundOut] End " + strLOG);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the display index of the right-clicked cell or header by walking up the visual
        /// tree from the clicked element. The lock menu item uses it. A click outside any cell or
        /// header leaves the previous value.
        /// </summary>
        private void DataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            #region 從OriginalSource開始往上層尋找
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    var columnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    iFrozenColumnIndex = columnHeader.DisplayIndex;
                }
                if (dep is System.Windows.Controls.DataGridCell)
                {
                    DataGridCell dataGridCell = dep as DataGridCell;
                    iFrozenColumnIndex = dataGridCell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            #endregion
        }

        /// <summary>
        /// Refreshes balances. With needRequestMargin set, asks the API for all margin data, which
        /// arrives through TradeAPI_OnAccountUpdate; this call has no null check, so with no API it
        /// throws and is logged. For the four QryFundMargin system names it also sends that query
        /// for the given account or the docked one.
        /// </summary>
        public void QueryMargin(string strAccountParam = "", bool needRequestMargin = false)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INF, this, "[QueryMargin] Begin");
                if (needRequestMargin)
                {
                    this.TradeAPI.QueryAccountData((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, "", "");
                }
                if (strTCSystemName == "FB" || strTCSystemName == "FBUAT" || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))//遠期查詢帳號餘額改成query方式
                {
                    // The query asks for today's balance, with an empty password field.
                    string strToday = DateTime.Now.ToString("yyyyMMdd");
                    string strCurAccount = strAccountParam;
                    if (String.IsNullOrWhiteSpace(strCurAccount))
                    {
                        strCurAccount = m_strDockTraderAccount;
                    }
                    // An empty account text has the prefix '', which matches only when the ignore
                    // list contains an empty entry.
                    if (arrIgnoreBranch.Contains(strCurAccount.Split('-')[0]))
                    {
                        Func.SystemLogger(Define.LogStatus.INF, this, "[QueryMargin]ignore Account = " + strAccountParam);
                        return;
                    }
                    // The mask always uses the docked broker, even when a different account is
                    // passed in.
                    var accKey = m_strDockTraderBrokerID + "-" + strCurAccount;
                    var strParam = string.Format("ROC_ID={0}&CUST_PWD={1}&ACCOUNT={2}&START_DATE={3}&BROKERID={4}", m_strROCID, "", strCurAccount, strToday, m_strDockTraderBrokerID);
                    int iIndex = 0;
                    // The key is the bare account plus the query name, and UpdateFundMargin
                    // recovers the account from it.
                    String strQueryName = strCurAccount + "QryFundMargin";
                    if (m_mapAccnQueryName2ID.ContainsKey(strQueryName))
                    {
                        iIndex = m_mapAccnQueryName2ID[strQueryName];
                    }
                    else
                    {
                        m_mapAccnQueryName2ID[strQueryName] = m_lFundQueryThreadID;
                        iIndex = m_lFundQueryThreadID++;
                    }
                    if (TradeAPI == null)
                    {
                        return;
                    }
                    TradeAPI.GeneralQuery(iIndex, "QryFundMargin", strParam, 1, accKey);
                    Func.SystemLogger(Define.LogStatus.INF, this, "[QueryMargin][GeneralQuery][1] QryFundMargin = " + "" + ", Index = " + iIndex.ToString() + ", Param = " + strParam + ", AccountMask = " + accKey);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region method handler

        /// <summary>
        /// Opens the apply dialog. For the four QryFundMargin system names, the balance cache is
        /// cleared and '--' is shown until the margin reply arrives; other systems request a margin
        /// push. The button and the main grid are disabled while the dialog is open, and the hide
        /// handler re-enables the button.
        /// </summary>
        private void btnFundApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (strTCSystemName.Equals("FB") || strTCSystemName.Equals("FBUAT") || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))//遠期剩餘額度會變，每次要刷新
                {
                    m_mapAcc2MarginData.Clear();
                    MarginData emptyMarginData = new MarginData();
                    emptyMarginData.ExcessEquity = "--";
                    m_FundApplyWindow.Textblk_ExcessEquity.DataContext = emptyMarginData;
                    QueryMargin("", false);
                }
                else
                {
                    QueryMargin("", true);
                }
                btnFundApply.IsEnabled = false;
                m_FundApplyWindow.textblockDateTime.Text = DateTime.Today.ToShortDateString();
                m_FundApplyWindow.Owner = Window.GetWindow(this);
                m_FundApplyWindow.Show();
                m_FundApplyWindow.Activate();
                MainGrid.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as the apply button, for the transfer dialog. For the four names, no margin query
        /// is sent from here.
        /// </summary>
        private void btnFundTransfer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (strTCSystemName.Equals("FB") || strTCSystemName.Equals("FBUAT") || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))//遠期剩餘額度會變，每次要刷新
                {
                    m_mapAcc2MarginData.Clear();
                    MarginData emptyMarginData = new MarginData();
                    emptyMarginData.ExcessEquity = "--";
                    m_FundTransferWindow.ValueMargin.DataContext = emptyMarginData;
                }
                else
                {
                    QueryMargin("", true);
                }
                m_FundTransferWindow.textblockDateTime.Text = DateTime.Today.ToShortDateString();
                btnFundTransfer.IsEnabled = false;
                m_FundTransferWindow.Owner = Window.GetWindow(this);
                m_FundTransferWindow.Show();
                m_FundTransferWindow.Activate();
                MainGrid.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as the apply button, for the pre-apply dialog.
        /// </summary>
        private void btnFundPreApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (strTCSystemName.Equals("FB") || strTCSystemName.Equals("FBUAT") || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))//遠期剩餘額度會變，每次要刷新
                {
                    m_mapAcc2MarginData.Clear();
                    MarginData emptyMarginData = new MarginData();
                    emptyMarginData.ExcessEquity = "--";
                    m_FundPreApplyWindow.Textblk_ExcessEquity.DataContext = emptyMarginData;
                    QueryMargin("", false);
                }
                else
                {
                    QueryMargin("", true);
                }
                btnFundPreApply.IsEnabled = false;
                m_FundPreApplyWindow.textblockDateTime.Text = DateTime.Today.ToShortDateString();
                m_FundPreApplyWindow.Owner = Window.GetWindow(this);
                m_FundPreApplyWindow.Show();
                m_FundPreApplyWindow.Activate();
                MainGrid.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as the apply button, for the exchange dialog. Its balance display is reset to '--'
        /// for the four names.
        /// </summary>
        private void btnFundExchange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (strTCSystemName.Equals("FB") || strTCSystemName.Equals("FBUAT") || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))//遠期剩餘額度會變，每次要刷新
                {
                    m_mapAcc2MarginData.Clear();
                    MarginData emptyMarginData = new MarginData();
                    emptyMarginData.ExcessEquity = "--";
                    m_FundExchangeWindow.ValueMargin.DataContext = emptyMarginData;
                    QueryMargin("", false);
                }
                else
                {
                    QueryMargin("", true);
                }
                btnFundExchange.IsEnabled = false;
                m_FundExchangeWindow.textblockDateTime.Text = DateTime.Today.ToShortDateString();
                m_FundExchangeWindow.Owner = Window.GetWindow(this);
                m_FundExchangeWindow.Show();
                m_FundExchangeWindow.Activate();
                MainGrid.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region public

        /// <summary>
        /// Region texts for the dialogs. They are the same texts used in margin and bank-account
        /// keys.
        /// </summary>
        public string CurrencyNameDomestic()
        {
            return strDomestic;
        }

        public string CurrencyNameForeign()
        {
            return strForeign;
        }
        #endregion

        #region update

        /// <summary>
        /// Hides the dialog's loading overlay and runs its account handler again, so that it reads
        /// the new bank lists.
        /// </summary>
        private void UpdateFundApplyBank()
        {
            m_FundApplyWindow.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            m_FundApplyWindow.comboAccount_SelectionChanged(null, null);
        }

        private void UpdateFundPreApplyBank()
        {
            m_FundPreApplyWindow.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            m_FundPreApplyWindow.comboAccount_SelectionChanged(null, null);
        }

        private void UpdateFundExchangeBank()
        {
            m_FundExchangeWindow.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            m_FundExchangeWindow.comboAccount_SelectionChanged(null, null);
        }

        /// <summary>
        /// The transfer dialog reloads its pair bank data instead of running an account handler.
        /// </summary>
        private void UpdateFundTransferBank()
        {
            m_FundTransferWindow.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            m_FundTransferWindow.UpdateBankAccData();
        }

        /// <summary>
        /// Moves the staged rows into the bound collection, rebinds the grid, re-enables the query
        /// button and shows the no-data overlay when no row arrived. The fallback timer is stopped.
        /// </summary>
        private void UpdateFundApplyData()
        {
            try
            {
                foreach (var l in m_listFundQueryDatastmp)
                {
                    m_listFundQueryDatas.Add(l);
                }

                myDataGrid1.ItemsSource = m_listFundQueryDatas;
                m_listFundQueryDatastmp.Clear();
                btnFundQuery.IsEnabled = true;

                if (m_listFundQueryDatas.Count <= 0)
                {
                    Loading.Text = Func.GetResource("TWFundQuery.NoData", "無查詢資料可顯示").ToString();
                    border_loading.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Loading.Text = Func.GetResource("TWFundQuery.Loading", "查詢中").ToString();
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (tm_borderLoadingClose != null && tm_borderLoadingClose.IsEnabled)
                {
                    tm_borderLoadingClose.Stop();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The account key (or account pair) a reply answers: the name this panel gave the reply's
        /// index, less the query's own name; null when the index is not one of this query's.
        /// </summary>
        private string QueryKeyOf(int lIndex, string strQueryName)
        {
            // EndsWith keeps a name from another query that shares the index from matching. For
            // example, 'F1-123QryFundAccountAll' stored with index 93015 and a QryFundAccountAll
            // reply with 93015 give 'F1-123'.
            string name = m_mapAccnQueryName2ID.FirstOrDefault(q => q.Value == lIndex && q.Key.EndsWith(strQueryName)).Key;
            return name == null ? null : name.Substring(0, name.Length - strQueryName.Length);
        }

        /// <summary>QryFundAccountAll reply: the bank accounts of one account ("BrokerID-Account" request), kept under the account; the apply windows then re-read them.</summary>
        private void UpdateFundApplyBankAccountData(int lIndex, string strResult)
        {
            string accKey = QueryKeyOf(lIndex, strQryFundAccountAll);
            if (accKey == null)
            {
                return;
            }
            List<BankAccountQueryData> list = new List<BankAccountQueryData>();
            // One BankAccountQueryData per record read from the reply.
            foreach (Dictionary<string, string> record in FundRecords.Read(strResult))
            {
                BankAccountQueryData data = new BankAccountQueryData(record);
                // OB '1' gets the foreign text and any other value the domestic text. The apply
                // handler matches entries by this text plus currency.
                data.OBCHT = data.OB == "1" ? strForeign : strDomestic;
                list.Add(data);
            }
            // The key is the part after the first dash, so 'F1-123' gives '123'. A key without a
            // dash is kept whole, as for the cancel path's bare-account slot.
            m_mapAcc2ListBankAccountQueryData[accKey.Substring(accKey.IndexOf('-') + 1)] = list;
            IsQueryFinishedBankAccount = true;
            // The dialogs are refreshed on the UI thread after the cache has been replaced.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                UpdateFundApplyBank();
                UpdateFundPreApplyBank();
                UpdateFundExchangeBank();
            }));
        }

        /// <summary>QryFundAccountTransfer reply: the bank accounts of an account pair, kept under the pair (outgoing + incoming account); the transfer window then re-reads them.</summary>
        private void UpdateFundTransferBankAccountData(int lIndex, string strResult)
        {
            string strSACCN = QueryKeyOf(lIndex, strQryFundAccountTransfer);
            if (strSACCN == null)
            {
                return;
            }
            // Each reply replaces the whole list for the pair.
            m_mapAccNAcc2ListBankAccountQueryData[strSACCN] = FundRecords.Read(strResult).Select(r => new BankAccountQueryData(r)).ToList();
            IsQueryFinishedBankAccountTransfer = true;
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(UpdateFundTransferBank));
        }

        /// <summary>QryFundQuery reply: the account's fund records for the grid.</summary>
        private void UpdateFundApplyData(int lIndex, string strResult)
        {
            // An unmatched index gives an empty key, and rows without an account then get ''.
            string accKey = QueryKeyOf(lIndex, strQryFundQuery) ?? "";
            List<FundQueryData> list = FundRecords.Read(strResult).Select(r => new FundQueryData(r)).ToList();
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                foreach (FundQueryData data in list)
                {
                    // Rows without an account take the account part of the request key.
                    if (data.Account == "")
                    {
                        data.Account = accKey.Substring(accKey.IndexOf('-') + 1);
                    }
                    m_listFundQueryDatastmp.Add(data);
                }
                UpdateFundApplyData();
            }));
        }

        /// <summary>
        /// QryFundMargin reply (systems whose balance comes from this query): each record's
        /// CURRENCY, OB ("1" foreign) and EXCESSEQUITY (x1,000,000) becomes the withdrawable balance
        /// of that margin entry of the account; the windows then re-read it.
        /// </summary>
        private void UpdateFundMargin(int lIndex, string strResult)
        {
            string strAccount = QueryKeyOf(lIndex, "QryFundMargin");
            if (strAccount == null)
            {
                return;
            }
            foreach (Dictionary<string, string> record in FundRecords.Read(strResult))
            {
                string strCurrency = FundRecords.Field(record, "CURRENCY");
                string OB = FundRecords.Field(record, "OB");
                string OBCHT = OB == "1" ? strForeign : strDomestic;
                decimal dExcessEquity;
                decimal.TryParse(FundRecords.Field(record, "EXCESSEQUITY"), out dExcessEquity);
                // The key is account-region-currency, without the BaseCurrency suffix. An existing
                // entry from a margin push is updated in place. EXCESSEQUITY '5000000' becomes
                // '5'.
                MarginData marginData = m_mapAcc2MarginData.GetOrAdd(strAccount + "-" + OBCHT + "-" + strCurrency, k => new MarginData());
                marginData.Account = strAccount;
                marginData.OB = OB;
                marginData.OBCHT = OBCHT;
                marginData.CurrencyToClient = strCurrency;
                marginData.CurrencyToSystem = strCurrency;
                marginData.ExcessEquity = (dExcessEquity / 1000000).ToString();
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(UpdateFundMarginData));
        }

        /// <summary>
        /// Points the apply and transfer dialogs' balance displays at the entry for their current
        /// selection. The apply key is the account tag plus the currency tag, so the currency tag
        /// must hold 'regionText-currency'. The transfer key uses fixed region words chosen by the
        /// radio buttons, which match only while strDomestic and strForeign resolve to those same
        /// words.
        /// </summary>
        private void UpdateFundMarginData()
        {
            try
            {
                ComboBoxItem cbiAccount = m_FundApplyWindow.comboAccount.SelectedItem as ComboBoxItem;
                ComboBoxItem cbiCurrency = m_FundApplyWindow.comboCurrency.SelectedItem as ComboBoxItem;
                if (cbiAccount != null && cbiCurrency != null)
                {
                    string keyMarginData = cbiAccount.Tag.ToString() + "-" + cbiCurrency.Tag.ToString();
                    if (m_mapAcc2MarginData.ContainsKey(keyMarginData))
                    {
                        m_FundApplyWindow.Textblk_ExcessEquity.DataContext = m_mapAcc2MarginData[keyMarginData];
                    }
                }
                cbiAccount = m_FundTransferWindow.comboAccountOut.SelectedItem as ComboBoxItem;
                cbiCurrency = m_FundTransferWindow.comboCurrency.SelectedItem as ComboBoxItem;
                if (cbiAccount != null && cbiCurrency != null)
                {
                    string Region = "";

                    if (m_FundTransferWindow.RadioBtnIn2Out.IsChecked == true)
                    {
                        Region = cbiAccount.Tag.ToString() + "-國內" + "-" + cbiCurrency.Tag.ToString();
                    }
                    else if (m_FundTransferWindow.RadioBtnOut2In.IsChecked == true)
                    {
                        Region = cbiAccount.Tag.ToString() + "-國外" + "-" + cbiCurrency.Tag.ToString();
                    }

                    // A missing key leaves the previous balance binding in place.
                    if (m_mapAcc2MarginData.ContainsKey(Region))
                    {
                        m_FundTransferWindow.ValueMargin.DataContext = m_mapAcc2MarginData[Region];
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
